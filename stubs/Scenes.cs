// Stand-in for Unity's UnityEngine.SceneManagement and AsyncOperation, written from the game's calls.
// The host gives the build list; an additive load finishes on a later frame (held while allowSceneActivation is false,
// and, as in Unity, holding the loads queued behind it), then sceneLoaded lets the host put the scene's objects into it.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal string sceneName;
        internal SceneManagement.LoadSceneMode mode;
        internal int frame;
        internal bool stale;

        public bool isDone { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }

}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        readonly int _handle;

        internal Scene(int handle) { _handle = handle; }

        public int handle { get { return _handle; } }
        public string name { get { return SceneManager.Data(_handle)?.name; } }
        public int buildIndex { get { return SceneManager.Data(_handle)?.buildIndex ?? -1; } }
        public bool isLoaded { get { return SceneManager.IsLoaded(_handle); } }

        public bool IsValid() { return SceneManager.Data(_handle) != null; }

        /// <summary>
        /// On a scene that is not valid or not loaded this gives an empty array, whereas Unity
        /// throws an ArgumentException.
        /// </summary>
        public GameObject[] GetRootGameObjects()
        {
            var roots = new List<GameObject>();
            foreach (GameObject go in Engine.Objects())
                if (go.transform.parent == null && go._scene == _handle) roots.Add(go);
            return roots.ToArray();
        }

        public override bool Equals(object o) { return o is Scene s && s._handle == _handle; }
        public override int GetHashCode() { return _handle; }
    }

    public static class SceneManager
    {
        internal class SceneData
        {
            public string name;
            public int buildIndex;
            public bool loaded;
        }

        const int dontDestroyHandle = 1;
        static readonly Dictionary<int, SceneData> _scenes = new Dictionary<int, SceneData>();
        static readonly List<string> _build = new List<string>();
        static readonly List<AsyncOperation> _pending = new List<AsyncOperation>();
        static int _nextHandle;
        static int _active;
        static int _loading;

        // Raised when a load finishes; objects created in the handler go into the loaded scene.
        public static event System.Action<Scene, LoadSceneMode> sceneLoaded;

        internal static Scene dontDestroyOnLoadScene { get { return new Scene(dontDestroyHandle); } }

        internal static int creationScene { get { return _loading != 0 ? _loading : _active; } }

        internal static SceneData Data(int handle)
        {
            _scenes.TryGetValue(handle, out SceneData d);
            return d;
        }

        internal static bool IsLoaded(int handle)
        {
            return _scenes.TryGetValue(handle, out SceneData d) && d.loaded;
        }

        internal static void Reset()
        {
            _scenes.Clear();
            _build.Clear();
            // A load the game still holds (its Scene objects are static) outlives the reset, without holding the new ones.
            foreach (AsyncOperation op in _pending)
            {
                op.stale = true;
                op.frame = -1;
            }
            sceneLoaded = null;
            _loading = 0;
            _scenes[dontDestroyHandle] = new SceneData { name = "DontDestroyOnLoad", buildIndex = -1, loaded = true };
            _nextHandle = dontDestroyHandle + 1;
            _active = 0;
            SetBuildScenes("Main");
        }

        // Host side: the build list; index 0 is loaded at once and made active, as Unity does at launch.
        public static void SetBuildScenes(params string[] names)
        {
            foreach (var s in new List<KeyValuePair<int, SceneData>>(_scenes))
                if (s.Key != dontDestroyHandle) Drop(s.Key);
            _build.Clear();
            _build.AddRange(names);
            _active = Create(names[0]);
        }

        static int Create(string name)
        {
            if (!_build.Contains(name)) _build.Add(name);
            int handle = _nextHandle++;
            _scenes[handle] = new SceneData { name = name, buildIndex = _build.IndexOf(name), loaded = true };
            return handle;
        }

        static void Drop(int handle)
        {
            foreach (GameObject go in new Scene(handle).GetRootGameObjects()) Engine.DestroyNow(go);
            _scenes[handle].loaded = false;
            _scenes.Remove(handle);
            if (_active == handle)
            {
                _active = 0;
                foreach (var s in _scenes)
                    if (s.Key != dontDestroyHandle) { _active = s.Key; break; }
            }
        }

        public static Scene GetActiveScene() { return new Scene(_active); }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded || scene.handle == dontDestroyHandle) return false;
            _active = scene.handle;
            return true;
        }

        public static Scene GetSceneByName(string name)
        {
            foreach (var s in _scenes)
                if (s.Value.name == name && s.Key != dontDestroyHandle) return new Scene(s.Key);
            return new Scene(0);
        }

        public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode)
        {
            // The name is not checked against the build list, so an unknown name still loads once
            // Create appends it there, whereas Unity logs an error and returns null.
            var op = new AsyncOperation { sceneName = name, mode = mode, frame = Time.frameCount };
                        _pending.Add(op);
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string name)
        {
            return UnloadSceneAsync(GetSceneByName(name));
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            // The scene and its root objects are dropped at once and the returned operation is
            // already done, whereas Unity unloads the scene over later frames.
            if (!scene.isLoaded) return null;
            Drop(scene.handle);
            return new AsyncOperation { isDone = true };
        }

        // Called by the frame loop: finishes the loads that were asked on an earlier frame, in order.
        internal static void Process()
        {
            for (int i = 0; i < _pending.Count;)
            {
                AsyncOperation op = _pending[i];
                if (op.frame >= Time.frameCount) return;
                if (!op.allowSceneActivation)
                {
                    if (!op.stale) return;
                    i++;
                    continue;
                }
                _pending.RemoveAt(i);
                if (op.mode == LoadSceneMode.Single)
                    foreach (var s in new List<KeyValuePair<int, SceneData>>(_scenes))
                        if (s.Key != dontDestroyHandle) Drop(s.Key);
                int handle = Create(op.sceneName);
                if (_active == 0) _active = handle;
                _loading = handle;
                try
                {
                    sceneLoaded?.Invoke(new Scene(handle), op.mode);
                }
                finally
                {
                    _loading = 0;
                }
                op.isDone = true;
            }
        }
    }
}
