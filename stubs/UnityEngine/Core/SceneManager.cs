// Stand-in for UnityEngine.SceneManagement: scenes loaded from a table of root components that the start registers. Not the real engine.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene : IEquatable<Scene>
    {
        internal int m_Handle;

        internal Scene(int handle) { m_Handle = handle; }

        public int handle => m_Handle;
        public string name => SceneManager.Data(m_Handle)?.name;
        public int buildIndex => SceneManager.Data(m_Handle)?.buildIndex ?? -1;
        public bool isLoaded => SceneManager.Data(m_Handle)?.loaded ?? false;
        public bool IsValid() => SceneManager.Data(m_Handle) != null;

        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
        public bool Equals(Scene o) => m_Handle == o.m_Handle;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => m_Handle;
    }

    public static class SceneManager
    {
        internal class SceneData
        {
            public int handle;
            public string name;
            public int buildIndex;
            public bool loaded;
        }

        class PendingLoad
        {
            public AsyncOperation op;
            public int tableIndex;
            public LoadSceneMode mode;
            public int frames;
        }

        internal const int DontDestroyOnLoadHandle = -1;
        const int UntitledHandle = 1;

        // How far scene loading fills null engine-object fields (child objects under a root).
        public static int FillDepth = 3;

        static readonly List<KeyValuePair<string, Type[]>> s_Table = new List<KeyValuePair<string, Type[]>>();
        static readonly Dictionary<int, SceneData> s_Scenes = new Dictionary<int, SceneData>();
        static readonly List<PendingLoad> s_Pending = new List<PendingLoad>();
        static int s_NextHandle = 2;
        static int s_ActiveHandle = UntitledHandle;
        static int s_LoadingHandle;
        static int s_InLoad;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        static SceneManager()
        {
            ResetState();
        }

        internal static int CurrentSceneHandleForNewObjects => s_LoadingHandle != 0 ? s_LoadingHandle : s_ActiveHandle;

        internal static SceneData Data(int handle)
        {
            if (handle == DontDestroyOnLoadHandle) return s_DontDestroy;
            s_Scenes.TryGetValue(handle, out SceneData d);
            return d;
        }

        static readonly SceneData s_DontDestroy = new SceneData { handle = DontDestroyOnLoadHandle, name = "DontDestroyOnLoad", buildIndex = -1, loaded = true };

        internal static Scene SceneFromHandle(int handle) => new Scene(handle);

        static List<GameObject> RootsOf(int handle)
        {
            List<GameObject> r = new List<GameObject>();
            foreach (GameObject go in ObjectSystem.s_GameObjects)
                if (!go.m_Destroyed && go.m_SceneHandle == handle && go.m_Transform.m_Parent == null) r.Add(go);
            return r;
        }

        // ------------------------------------------------------------ the table (the start registers it)

        public static void RegisterScene(string name, params Type[] rootComponentTypes)
        {
            int i = s_Table.FindIndex(kv => kv.Key == name);
            var entry = new KeyValuePair<string, Type[]>(name, rootComponentTypes ?? Type.EmptyTypes);
            if (i >= 0) s_Table[i] = entry;
            else s_Table.Add(entry);
        }

        public static void ClearRegisteredScenes() => s_Table.Clear();

        // Whether some registered scene holds this type as a root component.
        internal static bool IsRootType(Type type) => s_Table.Exists(kv => Array.IndexOf(kv.Value, type) >= 0);

        public static bool IsRegistered(string name) => s_Table.FindIndex(kv => kv.Key == name) >= 0;

        internal static void ResetState()
        {
            s_Scenes.Clear();
            s_Pending.Clear();
            s_Scenes[UntitledHandle] = new SceneData { handle = UntitledHandle, name = "", buildIndex = -1, loaded = true };
            s_ActiveHandle = UntitledHandle;
            s_LoadingHandle = 0;
            s_InLoad = 0;
        }

        // ------------------------------------------------------------ queries

        public static Scene GetActiveScene() => new Scene(s_ActiveHandle);

        public static Scene GetSceneByName(string name)
        {
            foreach (SceneData d in s_Scenes.Values)
                if (d.loaded && d.name == name) return new Scene(d.handle);
            return new Scene(0);
        }

        // ------------------------------------------------------------ loading

        static int IndexOf(string name)
        {
            int i = s_Table.FindIndex(kv => kv.Key == name);
            if (i < 0) i = s_Table.FindIndex(kv => string.Equals(kv.Key, name, StringComparison.OrdinalIgnoreCase) || kv.Key.EndsWith("/" + name));
            if (i < 0) throw new ArgumentException("Scene '" + name + "' couldn't be loaded because it has not been registered (SceneManager.RegisterScene).");
            return i;
        }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);

        public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadScene(IndexOf(sceneName), mode);

        // Outside a frame the scene loads at once; inside a frame (or a load) it loads after the frame's Update.
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= s_Table.Count) throw new ArgumentException("Scene index " + sceneBuildIndex + " is not registered.");
            if (EngineLoop.IsRunningFrame || s_InLoad > 0)
                s_Pending.Add(new PendingLoad { op = new AsyncOperation(), tableIndex = sceneBuildIndex, mode = mode, frames = 99 });
            else
                Load(sceneBuildIndex, mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(IndexOf(sceneName), LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => LoadSceneAsync(IndexOf(sceneName), mode);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);

        // Completes over a few frames of the player loop.
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= s_Table.Count) throw new ArgumentException("Scene index " + sceneBuildIndex + " is not registered.");
            PendingLoad p = new PendingLoad { op = new AsyncOperation(), tableIndex = sceneBuildIndex, mode = mode };
            s_Pending.Add(p);
            return p.op;
        }

        internal static void StepAsyncLoads()
        {
            foreach (PendingLoad p in s_Pending.ToArray())
            {
                p.frames++;
                if (p.frames < 3)
                {
                    p.op.m_Progress = 0.3f * p.frames;
                    continue;
                }
                p.op.m_Progress = 0.9f;
                s_Pending.Remove(p);
                Load(p.tableIndex, p.mode);
                p.op.Complete();
            }
        }

        static void Unload(Scene scene)
        {
            SceneData d = Data(scene.m_Handle);
            if (d == null || !d.loaded || scene.m_Handle == DontDestroyOnLoadHandle) return;
            foreach (GameObject go in RootsOf(scene.m_Handle)) Object.DestroyImmediate(go);
            d.loaded = false;
            s_Scenes.Remove(scene.m_Handle);
            if (s_ActiveHandle == scene.m_Handle)
            {
                s_ActiveHandle = UntitledHandle;
                foreach (SceneData o in s_Scenes.Values) if (o.loaded && o.handle != UntitledHandle) { s_ActiveHandle = o.handle; break; }
                if (!s_Scenes.ContainsKey(s_ActiveHandle))
                    s_Scenes[UntitledHandle] = new SceneData { handle = UntitledHandle, name = "", buildIndex = -1, loaded = true };
            }
        }

        static void Load(int tableIndex, LoadSceneMode mode)
        {
            s_InLoad++;
            try
            {
                LoadNow(tableIndex, mode);
            }
            finally
            {
                s_InLoad--;
            }
        }

        static void LoadNow(int tableIndex, LoadSceneMode mode)
        {
            var entry = s_Table[tableIndex];
            EngineLoop.RunInitializers(false, entry.Value);
            if (mode == LoadSceneMode.Single)
            {
                foreach (int h in new List<int>(s_Scenes.Keys)) Unload(new Scene(h));
                s_Scenes.Remove(UntitledHandle);
                ObjectSystem.ProcessDestroyQueue(true);
            }
            SceneData data = new SceneData { handle = s_NextHandle++, name = entry.Key, buildIndex = tableIndex, loaded = true };
            s_Scenes[data.handle] = data;
            if (mode == LoadSceneMode.Single) s_ActiveHandle = data.handle;
            Scene scene = new Scene(data.handle);
            List<GameObject> roots = new List<GameObject>();
            int prevLoading = s_LoadingHandle;
            s_LoadingHandle = data.handle;
            ObjectSystem.s_DeferActivation++;
            try
            {
                SceneFiller filler = new SceneFiller(FillDepth);
                foreach (Type t in entry.Value)
                {
                    GameObject go = new GameObject(t.Name);
                    if (RequiresRectTransform(t)) ObjectSystem.AddComponent(go, typeof(RectTransform), false);
                    ObjectSystem.AddComponent(go, t, false);
                    Newtonsoft.Json.Linq.JObject description = PrefabData.DescriptionOf(t);
                    if (description != null) PrefabData.Apply(go, description, filler, 0, false);
                    roots.Add(go);
                    filler.Enqueue(go, 0);
                }
                filler.Run();
            }
            finally
            {
                ObjectSystem.s_DeferActivation--;
                s_LoadingHandle = prevLoading;
            }
            s_LoadingHandle = data.handle;
            try
            {
                foreach (GameObject go in roots) ObjectSystem.ActivateTree(go);
            }
            finally
            {
                s_LoadingHandle = prevLoading;
            }
            if (sceneLoaded != null)
                foreach (UnityAction<Scene, LoadSceneMode> h in sceneLoaded.GetInvocationList())
                {
                    try { h(scene, mode); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            EngineLoop.RunInitializers(true, entry.Value);
        }

        internal static bool RequiresRectTransform(Type t)
        {
            foreach (RequireComponent rc in t.GetCustomAttributes(typeof(RequireComponent), true))
                if (rc.m_Type0 == typeof(RectTransform) || rc.m_Type1 == typeof(RectTransform) || rc.m_Type2 == typeof(RectTransform)) return true;
            return false;
        }
    }
}
