// Stand-in for Unity's UnityEngine.SceneManagement: scenes as named lists of root objects; async loads/unloads finish on a later frame.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    internal sealed class SceneData
    {
        public int handle;
        public string name;
        public bool isLoaded;
        public readonly List<GameObject> roots = new List<GameObject>();
    }

    public struct Scene : IEquatable<Scene>
    {
        readonly int sceneHandle;

        internal Scene(int handle) { sceneHandle = handle; }

        internal SceneData Data { get { return SceneManager.FindData(sceneHandle); } }

        public int handle { get { return sceneHandle; } }
        public string name { get { return Data?.name; } }
        public bool isLoaded { get { return Data?.isLoaded ?? false; } }

        public bool IsValid() { return Data != null; }

        /// <summary>
        /// Here a scene that is still loading gives its stored roots, and an invalid one gives an
        /// empty array; Unity throws ArgumentException for a scene that is not loaded.
        /// </summary>
        public GameObject[] GetRootGameObjects()
        {
            return Data?.roots.ToArray() ?? new GameObject[0];
        }

        public bool Equals(Scene other) { return sceneHandle == other.sceneHandle; }
        public override bool Equals(object obj) { return obj is Scene s && Equals(s); }
        public override int GetHashCode() { return sceneHandle; }
        public static bool operator ==(Scene a, Scene b) { return a.sceneHandle == b.sceneHandle; }
        public static bool operator !=(Scene a, Scene b) { return a.sceneHandle != b.sceneHandle; }
    }

    public static class SceneManager
    {
        // The scene that exists before anything is loaded (the host puts the first scene's objects here).
        public const string FirstSceneName = "Main";

        sealed class Operation
        {
            public AsyncOperation op;
            public SceneData scene;
            public bool load;
            public LoadSceneMode mode;
            public int frame;
        }

        static readonly List<SceneData> scenes = new List<SceneData>();
        static readonly List<Operation> operations = new List<Operation>();
        static SceneData active;
        static SceneData dontDestroy;
        static int lastHandle;

        // Raised when a load finishes; a host creates the loaded scene's objects here (they start empty).
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;

        static SceneManager()
        {
            active = NewScene(FirstSceneName, true);
        }

        static SceneData NewScene(string name, bool loaded)
        {
            var data = new SceneData { handle = ++lastHandle, name = name, isLoaded = loaded };
            scenes.Add(data);
            return data;
        }

        internal static SceneData FindData(int handle)
        {
            if (handle == 0)
            {
                return null;
            }
            foreach (var s in scenes)
            {
                if (s.handle == handle)
                {
                    return s;
                }
            }
            return dontDestroy != null && dontDestroy.handle == handle ? dontDestroy : null;
        }

        public static Scene GetActiveScene() { return new Scene(active.handle); }

        public static bool SetActiveScene(Scene scene)
        {
            var data = scene.Data;
            if (data == null || !data.isLoaded || data == dontDestroy)
            {
                Debug.LogError("SceneManager.SetActiveScene failed; scene '" + scene.name + "' is not loaded and therefore cannot be set active");
                return false;
            }
            active = data;
            return true;
        }

        public static Scene GetSceneByName(string name)
        {
            foreach (var s in scenes)
            {
                if (s.name == name)
                {
                    return new Scene(s.handle);
                }
            }
            return default(Scene);
        }

        /// <summary>
        /// Any name is accepted and gets a new scene here; Unity logs an error and returns null for
        /// a scene missing from the build settings.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new Operation { op = new AsyncOperation(), scene = NewScene(sceneName, false), load = true, mode = mode, frame = Time.frameCount };
            operations.Add(op);
            return op.op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            return UnloadSceneAsync(GetSceneByName(sceneName));
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var data = scene.Data;
            if (data == null || !data.isLoaded || data == dontDestroy)
            {
                Debug.LogError("Scene to unload is invalid");
                return null;
            }
            var op = new Operation { op = new AsyncOperation(), scene = data, load = false, frame = Time.frameCount };
            operations.Add(op);
            return op.op;
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            var data = scene.Data;
            if (go.transform.parent != null || data == null)
            {
                Debug.LogError("Gameobject is not a root in a scene, or the scene is invalid");
                return;
            }
            RemoveRoot(go);
            AddRoot(go, data);
        }

        // ---- used by the object model and the frame loop ----

        internal static void AddRoot(GameObject go, SceneData scene)
        {
            go.sceneData = scene ?? active;
            go.sceneData.roots.Add(go);
        }

        internal static void RemoveRoot(GameObject go)
        {
            go.sceneData?.roots.Remove(go);
            go.sceneData = null;
        }

        internal static int RootIndex(GameObject go)
        {
            return go.sceneData?.roots.IndexOf(go) ?? 0;
        }

        internal static void SetRootIndex(GameObject go, int index)
        {
            var roots = go.sceneData?.roots;
            if (roots != null)
            {
                roots.Remove(go);
                roots.Insert(Math.Clamp(index, 0, roots.Count), go);
            }
        }

        internal static void MoveToDontDestroyOnLoad(GameObject go)
        {
            if (go.sceneData == null)
            {
                return;
            }
            if (dontDestroy == null)
            {
                dontDestroy = new SceneData { handle = ++lastHandle, name = "DontDestroyOnLoad", isLoaded = true };
            }
            RemoveRoot(go);
            AddRoot(go, dontDestroy);
        }

        internal static List<GameObject> AllRootObjects()
        {
            var list = new List<GameObject>();
            foreach (var s in scenes)
            {
                list.AddRange(s.roots);
            }
            if (dontDestroy != null)
            {
                list.AddRange(dontDestroy.roots);
            }
            return list;
        }

        // Finishes the loads and unloads started on an earlier frame (called by UnityPlayer.Frame).
        internal static void ProcessOperations()
        {
            foreach (var o in operations.ToArray())
            {
                if (o.frame >= Time.frameCount)
                {
                    continue;
                }
                operations.Remove(o);
                if (o.load)
                {
                    if (o.mode == LoadSceneMode.Single)
                    {
                        foreach (var s in scenes.ToArray())
                        {
                            if (s != o.scene && s.isLoaded)
                            {
                                Unload(s);
                            }
                        }
                    }
                    o.scene.isLoaded = true;
                    if (o.mode == LoadSceneMode.Single)
                    {
                        active = o.scene;
                    }
                    UnityPlayer.Invoke(sceneLoaded, new Scene(o.scene.handle), o.mode);
                }
                else if (o.scene.isLoaded)
                {
                    Unload(o.scene);
                }
                o.op.Complete();
            }
        }

        static void Unload(SceneData s)
        {
            foreach (var go in s.roots.ToArray())
            {
                Object.DestroyImmediate(go);
            }
            s.isLoaded = false;
            scenes.Remove(s);
            if (active == s)
            {
                // Unloading the last loaded scene leaves a fresh, empty first scene active here;
                // Unity refuses to unload the last loaded scene.
                active = scenes.Find(x => x.isLoaded) ?? NewScene(FirstSceneName, true);
            }
            UnityPlayer.Invoke(sceneUnloaded, new Scene(s.handle));
        }

        // Destroys every object and leaves one empty first scene (UnityPlayer.Reset).
        internal static void Reset()
        {
            foreach (var go in AllRootObjects())
            {
                Object.DestroyImmediate(go);
            }
            scenes.Clear();
            operations.Clear();
            dontDestroy = null;
            active = NewScene(FirstSceneName, true);
        }
    }
}
