// Stand-in for Unity's player loop and Time: the host (example/ or a test) calls Engine.Frame() to run one frame.
// Each frame lasts a fixed 0.02 s (scaled by Time.timeScale), so runs are repeatable.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Time
    {
        internal static bool _inFixed;
        static float _time, _deltaTime;

        public const float frameStep = 0.02f;

        public static float time { get { return _inFixed ? fixedTime : _time; } }
        public static float deltaTime { get { return _inFixed ? fixedDeltaTime : _deltaTime; } }
        public static float fixedTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        /// <summary>
        /// realtimeSinceStartup is Unity's wall-clock time, which keeps running whatever the
        /// timeScale or the frame length; this stub returns unscaledTime instead, so it grows by
        /// exactly 0.02 s per Frame.
        /// </summary>
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        /// <summary>
        /// Unity refuses a timeScale outside 0 to 100 and logs an error; this stub stores any
        /// value, and Advance multiplies the 0.02 s step by it as given.
        /// </summary>
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }

        internal static void Reset()
        {
            _time = _deltaTime = 0f;
            fixedTime = unscaledTime = unscaledDeltaTime = 0f;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
            frameCount = 0;
            _inFixed = false;
        }

        internal static void Advance()
        {
            frameCount++;
            unscaledDeltaTime = frameStep;
            unscaledTime += frameStep;
            _deltaTime = frameStep * timeScale;
            _time += _deltaTime;
        }
    }

    public static class Engine
    {
        static readonly List<GameObject> _objects = new List<GameObject>();
        static readonly List<KeyValuePair<Object, float>> _toDestroy = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<(Type, string, int), MethodInfo> _methods = new Dictionary<(Type, string, int), MethodInfo>();

        // Unity logs an exception thrown by a message and goes on; the host may prefer it thrown (tests do).
        public static bool rethrow = true;

        // Destroys every object, forgets the scenes and restarts the clock; PlayerPrefs are read again from their file.
        public static void Reset()
        {
            DestroyAll();
            _objects.Clear();
            _toDestroy.Clear();
            Time.Reset();
            Input.Reset();
            Physics2D.Reset();
            AudioListener.Reset();
            Steamworks.SteamAPI.Reset();
            PlayerPrefs.Reload();
            Application.Reset();
            SceneManager.Reset();
        }

        // Every object disabled and destroyed, as when the application quits.
        internal static void DestroyAll()
        {
            foreach (GameObject go in _objects.ToArray())
                if (go.transform == null || go.transform.parent == null) DestroyNow(go);
        }

        public static void Frames(int count)
        {
            for (int n = 0; n < count; ++n) Frame();
        }

        public static void Frame()
        {
            Time.Advance();
            Input.NewFrame();
            SceneManager.Process();

            foreach (MonoBehaviour mb in Behaviours())
            {
                if (!mb._startCalled && mb.isActiveAndEnabled)
                {
                    mb._startCalled = true;
                    Call(mb, "Start", null);
                }
            }

            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 0.0001f && Time.timeScale > 0f)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                Time._inFixed = true;
                Each("FixedUpdate");
                Physics2D.Simulate(Time.fixedDeltaTime);
                Time._inFixed = false;
            }

            Each("Update");
            foreach (MonoBehaviour mb in Behaviours())
            {
                // Unity keeps running a MonoBehaviour's coroutines after its enabled flag is set
                // to false, and stops them only when its GameObject goes inactive or it is
                // destroyed; here a disabled behaviour keeps its coroutines but none of them
                // advances until it is enabled again.
                foreach (Coroutine co in mb._coroutines.ToArray())
                    if (mb.isActiveAndEnabled) co.Advance();
                mb._coroutines.RemoveAll(c => c.done);
            }
            Each("LateUpdate");

            float now = Time.time;
            foreach (var pair in _toDestroy.ToArray())
            {
                if (pair.Value <= now)
                {
                    _toDestroy.Remove(pair);
                    DestroyNow(pair.Key);
                }
            }
        }

        // Marks a GameObject as an asset (a prefab): out of every scene, it gets no message; Instantiate makes live copies.
        public static GameObject Prefab(GameObject go)
        {
            bool was = go.activeInHierarchy;
            go._asset = true;
            go._scene = 0;
            if (was) Activation(go, false);
            return go;
        }

        // Sends a message to every active MonoBehaviour, as Unity does with OnApplicationFocus or OnApplicationQuit.
        public static void Broadcast(string message, params object[] args)
        {
            foreach (MonoBehaviour mb in Behaviours())
                if (mb.isActiveAndEnabled) Call(mb, message, args);
        }

        static void Each(string message)
        {
            foreach (MonoBehaviour mb in Behaviours())
                if (mb._startCalled && mb.isActiveAndEnabled) Call(mb, message, null);
        }

        static List<MonoBehaviour> Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in Objects())
                foreach (Component c in go._components)
                    if (c is MonoBehaviour mb && !mb._destroyed) list.Add(mb);
            return list;
        }

        internal static void Register(GameObject go) { _objects.Add(go); }

        // The live GameObjects of the loaded scenes, in creation order.
        internal static List<GameObject> Objects()
        {
            var list = new List<GameObject>();
            foreach (GameObject go in _objects)
            {
                if (go._destroyed) continue;
                GameObject root = go.transform.root.gameObject;
                if (!root._asset && SceneManager.IsLoaded(root._scene)) list.Add(go);
            }
            return list;
        }

        internal static IEnumerable<T> Live<T>()
        {
            foreach (GameObject go in Objects())
            {
                if (go is T self) yield return self;
                foreach (Component c in go._components.ToArray())
                    if (!c._destroyed && c is T t) yield return t;
            }
        }

        internal static void Call(MonoBehaviour mb, string message, object[] args)
        {
            int count = args == null ? 0 : args.Length;
            var key = (mb.GetType(), message, count);
            if (!_methods.TryGetValue(key, out MethodInfo method))
            {
                for (Type t = mb.GetType(); t != null && method == null; t = t.BaseType)
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.Name == message && m.GetParameters().Length == count) { method = m; break; }
                _methods[key] = method;
            }
            if (method == null) return;
            try
            {
                method.Invoke(mb, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                if (rethrow) ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        // A component comes into play: Awake once, then OnEnable if enabled.
        internal static void Appear(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb._destroyed) return;
            if (!mb._awoken)
            {
                mb._awoken = true;
                Call(mb, "Awake", null);
            }
            if (mb.enabled && mb.isActiveAndEnabled) Call(mb, "OnEnable", null);
        }

        internal static void Toggle(Behaviour b, bool on)
        {
            if (!(b is MonoBehaviour mb)) return;
            if (on) Appear(mb);
            else if (mb._awoken) Call(mb, "OnDisable", null);
        }

        static void Subtree(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform child in go.transform._children)
                if (child.gameObject._activeSelf) Subtree(child.gameObject, list);
        }

        // The object and its active children came into or out of play.
        internal static void Activation(GameObject go, bool active)
        {
            var list = new List<GameObject>();
            Subtree(go, list);
            foreach (GameObject o in list)
            {
                foreach (Component c in o._components.ToArray())
                {
                    if (active)
                    {
                        if (o.activeInHierarchy) Appear(c);
                    }
                    else if (c is MonoBehaviour mb && !mb._destroyed)
                    {
                        mb._coroutines.Clear();
                        if (mb._awoken && mb.enabled) Call(mb, "OnDisable", null);
                    }
                }
            }
        }

        internal static void DestroyLater(Object o, float t)
        {
            _toDestroy.Add(new KeyValuePair<Object, float>(o, Time.time + t));
        }

        internal static void DestroyNow(Object o)
        {
            if (o == null) return;
            if (o is GameObject go)
            {
                var list = new List<GameObject>();
                Collect(go, list);
                foreach (GameObject g in list)
                    foreach (Component c in g._components.ToArray())
                        if (c is MonoBehaviour mb && mb._awoken && mb.enabled && g.activeInHierarchy) Call(mb, "OnDisable", null);
                foreach (GameObject g in list)
                    foreach (Component c in g._components.ToArray())
                        if (c is MonoBehaviour mb && mb._awoken) Call(mb, "OnDestroy", null);
                if (go.transform._parent != null) go.transform._parent._children.Remove(go.transform);
                foreach (GameObject g in list)
                {
                    foreach (Component c in g._components) c._destroyed = true;
                    g._destroyed = true;
                    _objects.Remove(g);
                }
            }
            else if (o is Component c)
            {
                if (c is MonoBehaviour mb && mb._awoken)
                {
                    if (mb.isActiveAndEnabled) Call(mb, "OnDisable", null);
                    Call(mb, "OnDestroy", null);
                }
                c._destroyed = true;
                c.gameObject._components.Remove(c);
            }
            else o._destroyed = true;
        }

        static void Collect(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform child in go.transform._children) Collect(child.gameObject, list);
        }

        // Instantiate: copies the tree with its serialized fields (public or [SerializeField]; every field for the stand-ins'
        // own components), references inside the tree pointing at the copies, then brings the copy into play.
        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                CopyFields(so, copy, new Dictionary<Object, Object>());
                copy.name = so.name + "(Clone)";
                return copy;
            }
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject clone = CloneTree(source, map);
            foreach (var pair in map)
                if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
            clone.name = source.name + "(Clone)";
            if (parent != null) clone.transform.SetParent(parent, false);
            if (position.HasValue) clone.transform.position = position.Value;
            if (rotation.HasValue) clone.transform.rotation = rotation.Value;
            if (clone.activeInHierarchy) Activation(clone, true);
            return original is GameObject ? clone : map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, (Type)null);
            go.tag = source.tag;
            go.layer = source.layer;
            go._activeSelf = source._activeSelf;
            map[source] = go;
            foreach (Component c in source._components)
            {
                if (c._destroyed) continue;
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform._children)
            {
                GameObject childCopy = CloneTree(child.gameObject, map);
                childCopy.transform._parent = go.transform;
                go.transform._children.Add(childCopy.transform);
            }
            return go;
        }

        static readonly HashSet<string> _internalFields = new HashSet<string> { "_gameObject", "_parent", "_awoken", "_startCalled" };

        static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            Assembly stubs = typeof(Engine).Assembly;
            for (Type t = from.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || _internalFields.Contains(f.Name)) continue;
                    bool stub = t.Assembly == stubs;
                    if (!stub && !f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
                    f.SetValue(to, Remap(f.GetValue(from), map, stub));
                }
            }
        }

        /// <summary>
        /// Only Objects found in the map are redirected to their copies; an instance of a
        /// [Serializable] class, whether held in a field or as an element of an array or list,
        /// comes back as the same reference, so original and copy share it, whereas Unity's
        /// Instantiate gives the copy its own instance.
        /// </summary>
        static object Remap(object value, Dictionary<Object, Object> map, bool deep)
        {
            if (value is Object o) return o != null && map.TryGetValue(o, out Object mapped) ? mapped : value;
            if (value is Array array)
            {
                Array copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; ++i) copy.SetValue(Remap(copy.GetValue(i), map, false), i);
                return copy;
            }
            if (value is System.Collections.IList list && value.GetType().IsGenericType)
            {
                var copy = (System.Collections.IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) copy.Add(Remap(item, map, false));
                return copy;
            }
            if (value is Events.UnityEvent || value != null && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(Events.UnityEvent<>))
                return Activator.CreateInstance(value.GetType());
            if (deep && value != null && value.GetType().IsGenericType && value is System.Collections.IEnumerable && !(value is string))
                return Activator.CreateInstance(value.GetType(), value);
            return value;
        }
    }
}
