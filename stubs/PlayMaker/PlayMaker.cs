// Stand-in for PlayMaker (an outside visual state-machine library): an FSM of named states, each with
// its actions and its event transitions, global transitions and bool variables, and three of the
// library's standard actions (SendMessage, NextFrameEvent, BoolTest). The graph comes from a
// template (json) that the host sets on the component, as the prefab or scene held it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActionCategoryAttribute : Attribute
    {
        public ActionCategoryAttribute(string category) { }
    }

    public class FsmEvent
    {
        public static readonly FsmEvent Finished = new FsmEvent("FINISHED");

        public FsmEvent(string name) { Name = name; }

        public string Name { get; private set; }
    }

    public class FsmBool { public bool Value; }

    public class FsmString { public string Value; }

    public class FsmVariables
    {
        internal readonly Dictionary<string, object> variables = new Dictionary<string, object>();

        public FsmBool FindFsmBool(string name) { return Find<FsmBool>(name); }

        public FsmString FindFsmString(string name) { return Find<FsmString>(name); }

        T Find<T>(string name) where T : class, new()
        {
            object v;
            if (!variables.TryGetValue(name, out v)) variables[name] = v = new T();
            return v as T;
        }
    }

    public abstract class FsmStateAction
    {
        internal bool finished;
        internal FsmState state;

        public Fsm Fsm { get; internal set; }
        public GameObject Owner { get { return Fsm.Owner.gameObject; } }

        public virtual void Awake() { }
        public virtual void OnEnter() { }
        public virtual void OnUpdate() { }
        public virtual void OnExit() { }

        /// <summary>This action is done; when every action of the state is, the state sends FINISHED.</summary>
        public void Finish()
        {
            finished = true;
            if (Fsm.ActiveState == state) Fsm.CheckFinished();
        }

        public Coroutine StartCoroutine(IEnumerator routine) { return Fsm.Owner.StartCoroutine(routine); }
    }

    public class FsmState
    {
        public string Name { get; internal set; }
        public FsmStateAction[] Actions { get; internal set; }
        internal Dictionary<string, string> transitions = new Dictionary<string, string>();
    }

    public class Fsm
    {
        internal readonly List<FsmState> states = new List<FsmState>();
        internal readonly Dictionary<string, string> globalTransitions = new Dictionary<string, string>();
        internal string startState;
        string m_pendingEvent;
        bool m_transitioning;

        public PlayMakerFSM Owner { get; internal set; }
        public string Name { get; internal set; }
        public FsmVariables Variables { get; } = new FsmVariables();
        public FsmState ActiveState { get; private set; }
        public string ActiveStateName { get { return ActiveState == null ? null : ActiveState.Name; } }

        /// <summary>Sends the event to the active state; its transition, if any, is taken at once.</summary>
        public void Event(FsmEvent fsmEvent) { Event(fsmEvent.Name); }

        public void Event(string eventName)
        {
            if (ActiveState == null && !m_transitioning) Start();
            // The first event a state sends is the one it leaves by (a Finish after it changes nothing).
            if (m_transitioning && m_pendingEvent != null) return;
            m_pendingEvent = eventName;
            if (!m_transitioning) Run(null);
        }

        /// <summary>Enters the start state (once; an event sent before then starts the graph first).</summary>
        internal void Start() { if (startState != null && ActiveState == null) Run(startState); }

        void Run(string firstState)
        {
            m_transitioning = true;
            try
            {
                if (firstState != null) Enter(firstState);
                while (m_pendingEvent != null)
                {
                    string e = m_pendingEvent;
                    m_pendingEvent = null;
                    string next;
                    if (ActiveState != null && ActiveState.transitions.TryGetValue(e, out next)) Enter(next);
                    else if (globalTransitions.TryGetValue(e, out next)) Enter(next);
                }
            }
            finally { m_transitioning = false; }
        }

        void Enter(string stateName)
        {
            if (ActiveState != null)
                foreach (FsmStateAction a in ActiveState.Actions) a.OnExit();
            ActiveState = states.First(s => s.Name == stateName);
            FsmState entered = ActiveState;
            foreach (FsmStateAction a in entered.Actions) a.finished = false;
            foreach (FsmStateAction a in entered.Actions)
            {
                a.OnEnter();
                if (ActiveState != entered || m_pendingEvent != null) return;
            }
            CheckFinished();
        }

        internal void CheckFinished()
        {
            if (ActiveState.Actions.All(a => a.finished)) Event(FsmEvent.Finished);
        }

        internal void Update()
        {
            FsmState current = ActiveState;
            if (current == null) return;
            foreach (FsmStateAction a in current.Actions)
            {
                if (!a.finished) a.OnUpdate();
                if (ActiveState != current) return;
            }
        }
    }
}

public class PlayMakerFSM : MonoBehaviour
{
    static readonly List<PlayMakerFSM> s_all = new List<PlayMakerFSM>();

    /// <summary>The graph as the prefab held it: json with a name, a start state and states, each with
    /// its actions (type and field values) and transitions (event to state).</summary>
    public TextAsset template;

    [NonSerialized] Fsm m_fsm;

    public static List<PlayMakerFSM> FsmList { get { return s_all.Where(f => f).ToList(); } }

    public Fsm Fsm { get { return m_fsm ?? (m_fsm = Build()); } }
    public string FsmName { get { return Fsm.Name; } }
    public FsmVariables FsmVariables { get { return Fsm.Variables; } }
    public string ActiveStateName { get { return Fsm.ActiveStateName; } }

    public void SendEvent(string eventName) { Fsm.Event(eventName); }

    void Awake() { s_all.Add(this); }

    void Start() { Fsm.Start(); }

    void Update() { Fsm.Update(); }

    void OnDestroy() { s_all.Remove(this); }

    Fsm Build()
    {
        var fsm = new Fsm { Owner = this };
        if (template == null) return fsm;
        using (JsonDocument doc = JsonDocument.Parse(template.text))
        {
            JsonElement root = doc.RootElement;
            fsm.Name = root.GetProperty("name").GetString();
            fsm.startState = root.GetProperty("start").GetString();
            JsonElement extra;
            if (root.TryGetProperty("globalTransitions", out extra))
                foreach (JsonProperty t in extra.EnumerateObject()) fsm.globalTransitions[t.Name] = t.Value.GetString();
            if (root.TryGetProperty("boolVariables", out extra))
                foreach (JsonProperty v in extra.EnumerateObject()) fsm.Variables.FindFsmBool(v.Name).Value = v.Value.GetBoolean();
            foreach (JsonElement s in root.GetProperty("states").EnumerateArray())
            {
                var state = new FsmState { Name = s.GetProperty("name").GetString() };
                var actions = new List<FsmStateAction>();
                JsonElement list;
                if (s.TryGetProperty("actions", out list))
                    foreach (JsonElement a in list.EnumerateArray()) actions.Add(Action(fsm, state, a));
                state.Actions = actions.ToArray();
                if (s.TryGetProperty("transitions", out list))
                    foreach (JsonProperty t in list.EnumerateObject()) state.transitions[t.Name] = t.Value.GetString();
                fsm.states.Add(state);
            }
        }
        foreach (FsmStateAction a in fsm.states.SelectMany(s => s.Actions)) a.Awake();
        return fsm;
    }

    static FsmStateAction Action(Fsm fsm, FsmState state, JsonElement a)
    {
        string typeName = a.GetProperty("type").GetString();
        Type type = AppDomain.CurrentDomain.GetAssemblies().Select(asm => asm.GetType(typeName)).FirstOrDefault(t => t != null);
        if (type == null) throw new InvalidOperationException("No FSM action type " + typeName);
        var action = (FsmStateAction)Activator.CreateInstance(type);
        action.Fsm = fsm;
        action.state = state;
        JsonElement fields;
        if (a.TryGetProperty("fields", out fields))
        {
            foreach (JsonProperty p in fields.EnumerateObject())
            {
                var f = type.GetField(p.Name);
                object value;
                if (f.FieldType == typeof(FsmString)) value = new FsmString { Value = p.Value.GetString() };
                else if (f.FieldType == typeof(FsmBool)) value = new FsmBool { Value = p.Value.GetBoolean() };
                else if (f.FieldType == typeof(FsmEvent)) value = new FsmEvent(p.Value.GetString());
                // An object (a prefab or asset) is named by its Resources path.
                else if (typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType)) value = Resources.Load(p.Value.GetString(), f.FieldType);
                else value = JsonSerializer.Deserialize(p.Value.GetRawText(), f.FieldType, new JsonSerializerOptions { IncludeFields = true });
                f.SetValue(action, value);
            }
        }
        return action;
    }
}

namespace HutongGames.PlayMaker.Actions
{
    /// <summary>
    /// Standard action: calls the method on every behaviour that has it, on the FSM's object or on
    /// the object of the given name, then finishes.
    /// </summary>
    public class SendMessage : FsmStateAction
    {
        public FsmString gameObject;
        public FsmString functionName;

        public override void OnEnter()
        {
            UnityEngine.GameObject target = gameObject == null ? Owner : UnityEngine.GameObject.Find(gameObject.Value);
            if (target != null) target.SendMessage(functionName.Value, UnityEngine.SendMessageOptions.DontRequireReceiver);
            Finish();
        }
    }

    /// <summary>Standard action: sends the event on the next frame.</summary>
    public class NextFrameEvent : FsmStateAction
    {
        public FsmEvent sendEvent;

        public override void OnUpdate() { Fsm.Event(sendEvent); }
    }

    /// <summary>Standard action: sends isTrue or isFalse by the FSM's bool variable of that name.</summary>
    public class BoolTest : FsmStateAction
    {
        public FsmString boolVariable;
        public FsmEvent isTrue;
        public FsmEvent isFalse;

        public override void OnEnter()
        {
            Fsm.Event(Fsm.Variables.FindFsmBool(boolVariable.Value).Value ? isTrue : isFalse);
        }
    }
}
