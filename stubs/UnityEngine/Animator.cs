// Stand-in for the Unity engine: an Animator keeps its parameters and its current state. The states
// and the parameters that lead to them come from its controller, which the host builds as the
// animation asset held them; a state ends after its length and the animator goes back to the default state.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        public string defaultState = "Idle";
        /// <summary>Parameter name to the state that it starts.</summary>
        public Dictionary<string, string> transitions = new Dictionary<string, string>();
        public float stateLength = 1f;
        /// <summary>The parameters the controller declares.</summary>
        public string[] parameters = new string[0];
    }

    public class AnimatorControllerParameter
    {
        public string name;
    }

    public struct AnimatorStateInfo
    {
        internal string name;
        public int shortNameHash { get { return Animator.StringToHash(name); } }
        public int fullPathHash { get { return Animator.StringToHash("Base Layer." + name); } }
    }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        [NonSerialized] string m_state;
        [NonSerialized] readonly Dictionary<string, object> m_values = new Dictionary<string, object>();
        [NonSerialized] float m_stateTime;
        /// <summary>What the animator was told, in order: "> State" when it starts in its default state, "Name"
        /// for a trigger, "Name=value" for another parameter, marked "(inactive)" when it was off and ignored it.</summary>
        [NonSerialized] public readonly List<string> history = new List<string>();

        public static int StringToHash(string name) { return name == null ? 0 : name.GetHashCode(); }

        string defaultState { get { return runtimeAnimatorController != null ? runtimeAnimatorController.defaultState : "Idle"; } }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { name = m_state ?? defaultState };
        }

        public AnimatorControllerParameter[] parameters
        {
            get
            {
                string[] names = runtimeAnimatorController != null ? runtimeAnimatorController.parameters : new string[0];
                return Array.ConvertAll(names, n => new AnimatorControllerParameter { name = n });
            }
        }

        public int GetInteger(string name) { object v; return m_values.TryGetValue(name, out v) && v is int ? (int)v : 0; }
        public bool GetBool(string name) { object v; return m_values.TryGetValue(name, out v) && v is bool && (bool)v; }
        public void ResetTrigger(string name) { m_values.Remove(name); }

        public void SetTrigger(string name) { Set(name, true, name); }
        public void SetBool(string name, bool value) { Set(name, value, name + "=" + value); }
        public void SetInteger(string name, int value) { Set(name, value, name + "=" + value); }
        public void SetFloat(string name, float value) { Set(name, value, name + "=" + value.ToString(System.Globalization.CultureInfo.InvariantCulture)); }

        void Set(string name, object value, string entry)
        {
            if (!isActiveAndEnabled)
            {
                history.Add(entry + " (inactive)");
                return;
            }
            history.Add(entry);
            m_values[name] = value;
            string next;
            if (runtimeAnimatorController != null && !Equals(value, false) && runtimeAnimatorController.transitions.TryGetValue(name, out next))
            {
                m_state = next;
                m_stateTime = 0f;
            }
        }

        void OnEnable()
        {
            m_state = null;
            history.Add("> " + defaultState);
        }

        void Update()
        {
            if (m_state == null) return;
            m_stateTime += Time.deltaTime;
            if (runtimeAnimatorController == null || m_stateTime >= runtimeAnimatorController.stateLength) m_state = null;
        }
    }
}
