// Stand-in for the Unity engine: the world and player loop. The host (the example or a test) resets
// the world, registers scenes and prefabs, starts the player and steps it one frame at a time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        /// <summary>Above zero while the host builds prefabs: objects made then are assets, outside every scene.</summary>
        internal static int buildingAssets;
        /// <summary>Above zero while a scene or a clone is being put together: messages wait until it is whole.</summary>
        static int s_suspended;
        static bool s_inFrame;
        static string s_pendingScene;
        static AsyncOperation s_pendingSceneOperation;

        static readonly List<GameObject> s_objects = new List<GameObject>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> s_destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, Action> s_scenes = new Dictionary<string, Action>();
        internal static readonly Dictionary<string, Object> prefabs = new Dictionary<string, Object>();
        static readonly Dictionary<string, MethodInfo> s_messages = new Dictionary<string, MethodInfo>();

        /// <summary>Where Resources.Load finds data files; the game's build copies src/Resources next to it.</summary>
        public static string resourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>Where Debug writes.</summary>
        public static TextWriter log = Console.Error;

        /// <summary>Drops every object, scene, prefab and coroutine and starts the clock again, with player
        /// data under the given folder.</summary>
        public static void Reset(string persistentDataPath)
        {
            foreach (GameObject go in s_objects)
            {
                go.destroyed = true;
                foreach (Component c in go.components) c.destroyed = true;
            }
            s_objects.Clear();
            s_coroutines.Clear();
            s_destroyQueue.Clear();
            s_scenes.Clear();
            prefabs.Clear();
            s_suspended = buildingAssets = 0;
            s_inFrame = false;
            s_pendingScene = null;
            s_pendingSceneOperation = null;
            Time.Reset();
            // Unity seeds its random numbers differently on each launch; here every reset seeds
            // with 0, so runs repeat the same sequence.
            Random.InitState(0);
            Input.Reset();
            // The screen is always set to 1080 by 1920 here, where Unity reports the device's own
            // resolution.
            Screen.SetResolution(1080, 1920, true);
            SceneManager.Reset();
            Purchasing.StoreController.Reset();
            GoogleMobileAds.Api.RewardBasedVideoAd.Reset();
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            NativeShare.shared.Clear();
            ZDKUI.HostClose();
            Directory.CreateDirectory(persistentDataPath);
            Application.persistentDataPath = persistentDataPath;
            PlayerPrefs.Load();
        }

        public static void RegisterScene(string name, Action build) { s_scenes[name] = build; }

        public static void RegisterPrefab(string resourcePath, Object prefab) { prefabs[resourcePath] = prefab; }

        /// <summary>Builds an asset (a prefab): its objects get no messages and belong to no scene.</summary>
        public static T Asset<T>(Func<T> build)
        {
            buildingAssets++;
            try { return build(); }
            finally { buildingAssets--; }
        }

        /// <summary>Starts the player: the game's [RuntimeInitializeOnLoadMethod] methods around the first scene (none when null).</summary>
        public static void Start(Assembly game, string firstScene)
        {
            var methods = game.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Select(m => new { m, a = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() })
                .Where(x => x.a != null).ToList();
            foreach (var x in methods.Where(x => x.a.loadType == RuntimeInitializeLoadType.BeforeSceneLoad)) Invoke(x.m, null);
            if (firstScene != null) LoadSceneNow(firstScene);
            foreach (var x in methods.Where(x => x.a.loadType == RuntimeInitializeLoadType.AfterSceneLoad)) Invoke(x.m, null);
        }

        /// <summary>Runs one frame of the player loop, <paramref name="deltaTime"/> seconds long.</summary>
        public static void Step(float deltaTime)
        {
            s_inFrame = true;
            // Each frame lasts exactly the deltaTime the host passes, where Unity measures the
            // real time between frames.
            Time.BeginFrame(deltaTime);
            while (Time.TakeFixedStep())
            {
                // Fixed steps run before the Start pass below, and Broadcast skips behaviours not
                // yet started, so a behaviour gets no FixedUpdate in the frame it starts in; Unity
                // calls Start first and then that frame's FixedUpdate.
                Broadcast("FixedUpdate");
                Resume(Phase.Fixed);
            }
            foreach (Behaviour b in LiveBehaviours())
            {
                if (!b.started && b.awoken && b.isActiveAndEnabled && !b.destroyed)
                {
                    b.started = true;
                    object r = Call(b, "Start");
                    if (r is IEnumerator routine && b is MonoBehaviour mb) mb.StartCoroutine(routine);
                }
            }
            Broadcast("Update");
            Resume(Phase.Update);
            Broadcast("LateUpdate");
            Resume(Phase.EndOfFrame);
            foreach (var pair in s_destroyQueue.ToArray())
            {
                if (pair.Value > Time.time) continue;
                s_destroyQueue.Remove(pair);
                DestroyNow(pair.Key);
            }
            Input.EndFrame();
            s_inFrame = false;
            // A scene asked for during a frame is swapped in at the end of that frame, and its
            // operation completes at once, so a load never spans several frames as an asynchronous
            // load can in Unity.
            if (s_pendingScene != null)
            {
                string scene = s_pendingScene;
                AsyncOperation op = s_pendingSceneOperation;
                s_pendingScene = null;
                s_pendingSceneOperation = null;
                LoadSceneNow(scene);
                if (op != null) op.Complete();
            }
        }

        /// <summary>Runs frames of the given length until <paramref name="seconds"/> of game time have passed.</summary>
        public static void Run(float seconds, float frameTime)
        {
            for (float t = 0; t < seconds - frameTime / 2; t += frameTime) Step(frameTime);
        }

        /// <summary>Tells every live behaviour that the application was paused or resumed.</summary>
        public static void ApplicationPause(bool paused) { Broadcast("OnApplicationPause", paused); }

        public static void ApplicationQuit()
        {
            // Only broadcasts and saves here; Unity goes on to disable and destroy every object,
            // sending OnDisable and OnDestroy.
            Broadcast("OnApplicationQuit");
            PlayerPrefs.Save();
        }

        // ---- scenes

        internal static AsyncOperation LoadScene(string name)
        {
            if (!s_scenes.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            var op = new AsyncOperation();
            if (s_inFrame)
            {
                s_pendingScene = name;
                s_pendingSceneOperation = op;
            }
            else
            {
                LoadSceneNow(name);
                op.Complete();
            }
            return op;
        }

        static void LoadSceneNow(string name)
        {
            Scene old = SceneManager.GetActiveScene();
            foreach (GameObject go in Objects().Where(g => g.transform.parent == null && !g.keptOnLoad).ToList()) DestroyNow(go);
            if (old.IsValid()) SceneManager.RaiseUnloaded(old);
            Scene scene = SceneManager.SetActive(name);
            s_suspended++;
            try { s_scenes[name]?.Invoke(); }
            finally { s_suspended--; }
            foreach (GameObject go in Objects().Where(g => g.transform.parent == null)) Activate(go);
            SceneManager.RaiseLoaded(scene);
        }

        // ---- objects

        internal static void Register(GameObject go) { s_objects.Add(go); }

        /// <summary>Every object of the loaded scenes (assets left out), active or not.</summary>
        public static IEnumerable<GameObject> Objects() { return s_objects.Where(g => g.live).ToList(); }

        static IEnumerable<Behaviour> LiveBehaviours()
        {
            return Objects().SelectMany(g => g.components.OfType<Behaviour>()).ToList();
        }

        internal static IEnumerable<Object> FindLive(Type type)
        {
            var active = Objects().Where(g => g.activeInHierarchy);
            if (type == typeof(GameObject)) return active;
            return active.SelectMany(g => g.components).Where(c => !c.destroyed && type.IsInstanceOfType(c));
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is Behaviour b) ActivateBehaviour(b);
        }

        internal static void HierarchyActiveChanged(GameObject go)
        {
            if (go.activeInHierarchy)
            {
                Activate(go);
                return;
            }
            foreach (Behaviour b in go.GetComponentsInChildren<Behaviour>(true))
            {
                Disable(b);
                if (b is MonoBehaviour mb) StopCoroutines(mb, c => !c.invoke);
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.enabled) ActivateBehaviour(b);
            else Disable(b);
        }

        /// <summary>Wakes and enables every behaviour under <paramref name="go"/> that is now active.</summary>
        static void Activate(GameObject go)
        {
            foreach (Behaviour b in go.GetComponentsInChildren<Behaviour>(true)) ActivateBehaviour(b);
        }

        static void ActivateBehaviour(Behaviour b)
        {
            if (s_suspended > 0 || b.destroyed || !b.gameObject.live || !b.gameObject.activeInHierarchy) return;
            if (!b.awoken)
            {
                b.awoken = true;
                Call(b, "Awake");
            }
            if (b.enabled && !b.onEnableCalled && !b.destroyed && b.gameObject.activeInHierarchy)
            {
                b.onEnableCalled = true;
                Call(b, "OnEnable");
            }
        }

        static void Disable(Behaviour b)
        {
            if (!b.onEnableCalled) return;
            b.onEnableCalled = false;
            Call(b, "OnDisable");
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            s_destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToArray()) DestroyComponent(c);
                go.destroyed = true;
                go.transform.SetParent(null, false);
                s_objects.Remove(go);
            }
            else if (obj is Transform t)
            {
                DestroyNow(t.gameObject);
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else
            {
                // Other objects are only marked destroyed; Unity also sends a destroyed
                // ScriptableObject OnDisable and OnDestroy.
                obj.destroyed = true;
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c is Behaviour b)
            {
                Disable(b);
                if (b is MonoBehaviour mb) StopCoroutines(mb, x => true);
                if (b.awoken) Call(b, "OnDestroy");
            }
            c.destroyed = true;
        }

        // ---- instantiate

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (ReferenceEquals(original, null) || original.destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<Object, Object>();
            if (source == null)
            {
                // A copy that is not part of a game object gets no Awake or OnEnable here, which
                // Unity sends to an instantiated ScriptableObject.
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                map[original] = copy;
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            s_suspended++;
            GameObject root;
            try
            {
                root = CloneTree(source, map);
                foreach (var pair in map.ToList())
                    if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map);
                root.name = source.name + "(Clone)";
                if (position.HasValue)
                {
                    root.transform.SetParent(parent, false);
                    root.transform.position = position.Value;
                    root.transform.rotation = rotation.Value;
                }
                else
                {
                    root.transform.SetParent(parent, worldPositionStays);
                }
            }
            finally { s_suspended--; }
            if (s_suspended == 0) Activate(root);
            return map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = source.transform is RectTransform ? new GameObject(source.name, typeof(RectTransform)) : new GameObject(source.name);
            // Of a RectTransform only sizeDelta is carried over, with the local position, rotation
            // and scale below, since CopyFields skips transforms; Unity copies its anchors and
            // pivot too.
            if (go.transform is RectTransform) ((RectTransform)go.transform).sizeDelta = ((RectTransform)source.transform).sizeDelta;
            map[source] = go;
            map[source.transform] = go.transform;
            go.SetActive(source.activeSelf);
            go.layer = source.layer;
            go.tag = source.tag;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.AttachComponent(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children)
                CloneTree(child.gameObject, map).transform.SetParent(go.transform, false);
            return go;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || f.Name == "m_gameObject") continue;
                    bool engineField = t.Assembly == typeof(Object).Assembly;
                    if (!engineField && !((f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serializable(f.FieldType))) continue;
                    f.SetValue(to, Copy(f.GetValue(from), map));
                }
            }
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // Any array or List whose element type passes is accepted, so jagged arrays,
            // multidimensional arrays and nested lists are copied into clones, which Unity leaves
            // out of serialization.
            if (t.IsArray) return Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (t.Assembly == typeof(object).Assembly) return false;
            return t.IsSerializable || (t.IsValueType && t.Assembly == typeof(Object).Assembly);
        }

        static object Copy(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string _: return value;
                case Array a:
                    Array arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(Copy(a.GetValue(i), map), i);
                    return arr;
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) newList.Add(Copy(item, map));
                    return newList;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || type.Assembly == typeof(object).Assembly || type.IsSubclassOf(typeof(Delegate))) return value;
            object copy = type.IsValueType ? value : Activator.CreateInstance(type, true);
            CopyFields(value, copy, map);
            return copy;
        }

        // ---- messages

        internal static object Call(object target, string message, params object[] args)
        {
            MethodInfo m = FindMessage(target.GetType(), message, args.Length);
            return m == null ? null : Invoke(m, target, args);
        }

        internal static bool HasMessage(object target, string message) { return FindMessage(target.GetType(), message, 0) != null; }

        static object Invoke(MethodInfo m, object target, params object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        static MethodInfo FindMessage(Type type, string message, int argCount)
        {
            string key = type.FullName + ":" + message + ":" + argCount;
            if (s_messages.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; found == null && t != null && t != typeof(Behaviour); t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == argCount);
            return s_messages[key] = found;
        }

        static void Broadcast(string message, params object[] args)
        {
            foreach (Behaviour b in LiveBehaviours())
                if (!b.destroyed && b.isActiveAndEnabled && (b.started || message.StartsWith("OnApplication")))
                    Call(b, message, args);
        }

        // ---- coroutines

        enum Phase { Fixed, Update, EndOfFrame }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, routine = routine };
            s_coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in s_coroutines.Where(c => c.owner == owner && which(c)).ToList())
            {
                c.done = true;
                s_coroutines.Remove(c);
            }
        }

        static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                bool more;
                try { more = c.routine.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); more = false; }
                if (c.done) return;
                if (!more)
                {
                    c.done = true;
                    s_coroutines.Remove(c);
                    if (c.waiter != null && c.waiter.waitingFor == c) Advance(c.waiter);
                    return;
                }
                object y = c.routine.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction))
                {
                    y = StartCoroutine(c.owner, nested);
                    if (y == null) continue;
                }
                if (y is Coroutine child)
                {
                    if (child.done) continue;
                    child.waiter = c;
                }
                c.waitingFor = y;
                c.yieldFrame = Time.frameCount;
                if (y is WaitForSeconds w) c.resumeTime = Time.time + w.seconds;
                return;
            }
        }

        static void Resume(Phase phase)
        {
            foreach (Coroutine c in s_coroutines.ToList())
                if (!c.done && Ready(c, phase)) Advance(c);
        }

        static bool Ready(Coroutine c, Phase phase)
        {
            object y = c.waitingFor;
            if (y is Coroutine) return false;
            if (phase == Phase.Fixed) return y is WaitForFixedUpdate;
            if (phase == Phase.EndOfFrame) return y is WaitForEndOfFrame;
            if (y is WaitForFixedUpdate || y is WaitForEndOfFrame || Time.frameCount <= c.yieldFrame) return false;
            if (y is WaitForSeconds) return Time.time >= c.resumeTime;
            if (y is CustomYieldInstruction custom) return !custom.keepWaiting;
            if (y is AsyncOperation op) return op.isDone;
            return true;
        }
    }
}
