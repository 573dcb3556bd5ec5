// Stand-in for UnityEngine (engine core): the frame driver that the start and the tests call. Not the real engine.
using System;
using System.Threading;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        // Seconds of unscaled time per frame.
        public static float FrameStep = 1f / 60f;

        // Hooks for other stand-ins (tweens, platform callbacks...). Kept across Reset.
        public static event Action PreUpdate;
        public static event Action PostUpdate;
        public static event Action PostLateUpdate;
        public static event Action OnReset;

        public static bool IsRunningFrame { get; private set; }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++) RunFrame();
        }

        // Runs frames until the condition holds or maxFrames have run; returns whether it holds.
        public static bool RunUntil(Func<bool> condition, int maxFrames = 10000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                RunFrame();
            }
            return condition();
        }

        public static void RunFrame()
        {
            if (IsRunningFrame) throw new InvalidOperationException("EngineLoop.RunFrame called from inside a frame.");
            IsRunningFrame = true;
            // As in the engine, awaited tasks continue on the thread that runs the frames, within a frame.
            if (SynchronizationContext.Current != s_Context) SynchronizationContext.SetSynchronizationContext(s_Context);
            try
            {
                // Time advances by the fixed FrameStep on every frame instead of by measured wall
                // time as in the engine, which keeps frame-based tests repeatable.
                Time.Advance(FrameStep);
                Raise(PreUpdate);
                // Unity runs zero or more FixedUpdate steps per frame, depending on the fixed time
                // that has built up. Here there is exactly one step per frame whenever timeScale
                // is above zero, and none when it is zero or below.
                RunFixedSteps();
                RunStarts();
                foreach (MonoBehaviour mb in ObjectSystem.s_Behaviours.ToArray())
                    if (mb.m_Running && mb.m_Started && !mb.m_Destroyed) Call(mb, "Update");
                CoroutineRunner.Pass(false, false);
                s_Context.RunPosted();
                InvokeRunner.Pass();
                SceneManagement.SceneManager.StepAsyncLoads();
                Raise(PostUpdate);
                foreach (MonoBehaviour mb in ObjectSystem.s_Behaviours.ToArray())
                    if (mb.m_Running && mb.m_Started && !mb.m_Destroyed) Call(mb, "LateUpdate");
                Raise(PostLateUpdate);
                CoroutineRunner.Pass(true, false);
                ObjectSystem.ProcessDestroyQueue(false);
            }
            finally
            {
                IsRunningFrame = false;
            }
        }

        static readonly MainThreadContext s_Context = new MainThreadContext();

        sealed class MainThreadContext : SynchronizationContext
        {
            readonly System.Collections.Concurrent.ConcurrentQueue<(SendOrPostCallback, object)> m_Posted = new System.Collections.Concurrent.ConcurrentQueue<(SendOrPostCallback, object)>();

            /// <summary>
            /// Send is not overridden, so the base class runs a Send callback at once on the
            /// calling thread. Unity's context instead queues a Send made from another thread and
            /// blocks that thread until the main thread has run it.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) => m_Posted.Enqueue((d, state));

            public override SynchronizationContext CreateCopy() => this;

            internal void RunPosted()
            {
                int count = m_Posted.Count;
                for (int i = 0; i < count && m_Posted.TryDequeue(out var work); i++)
                {
                    try { work.Item1(work.Item2); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }

        static void Raise(Action hook)
        {
            if (hook == null) return;
            foreach (Action h in hook.GetInvocationList())
            {
                try { h(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        static void RunFixedSteps()
        {
            if (Time.timeScale <= 0f) return;
            CoroutineRunner.Pass(false, true);
            foreach (MonoBehaviour mb in ObjectSystem.s_Behaviours.ToArray())
                if (mb.m_Running && mb.m_Started && !mb.m_Destroyed) Call(mb, "FixedUpdate");
        }

        static void RunStarts()
        {
            // Start for every running behaviour that has not started; new ones enabled by a Start run too.
            for (int pass = 0; pass < 8; pass++)
            {
                bool any = false;
                foreach (MonoBehaviour mb in ObjectSystem.s_Behaviours.ToArray())
                {
                    if (!mb.m_Running || mb.m_Started || mb.m_Destroyed) continue;
                    mb.m_Started = true;
                    any = true;
                    Call(mb, "Start");
                }
                if (!any) break;
            }
        }

        static void Call(MonoBehaviour mb, string method)
        {
            var m = PlayerLoopMethods.Get(mb.GetType(), method);
            if (m != null) PlayerLoopMethods.Invoke(mb, m);
        }

        // Fresh engine state: destroys every object, forgets scenes, time, coroutines, resources, input.
        public static void Reset()
        {
            ObjectSystem.ResetAll();
            CoroutineRunner.Clear();
            InvokeRunner.Clear();
            Time.Reset();
            SceneManagement.SceneManager.ResetState();
            Resources.ResetCache();
            PrefabData.Reset();
            AssetFiller.Reset();
            Input.Reset();
            Application.ResetState();
            Random.InitState(0);
            s_InitBeforeDone = false;
            s_InitAfterDone = false;
            OnReset?.Invoke();
        }

        // [RuntimeInitializeOnLoadMethod] statics: the "before" kinds run before the first scene load after start/Reset,
        // AfterSceneLoad ones after it (as the engine does once per start).
        static bool s_InitBeforeDone, s_InitAfterDone;

        internal static void RunInitializers(bool afterSceneLoad, IEnumerable<Type> sceneTypes)
        {
            if (afterSceneLoad ? s_InitAfterDone : s_InitBeforeDone) return;
            if (afterSceneLoad) s_InitAfterDone = true;
            else s_InitBeforeDone = true;
            HashSet<Assembly> assemblies = new HashSet<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            foreach (Type t in sceneTypes) assemblies.Add(t.Assembly);
            List<KeyValuePair<RuntimeInitializeLoadType, MethodInfo>> found = new List<KeyValuePair<RuntimeInitializeLoadType, MethodInfo>>();
            foreach (Assembly asm in assemblies)
            {
                if (asm == typeof(EngineLoop).Assembly || asm.IsDynamic || !References(asm)) continue;
                foreach (Type t in ObjectSystem.SafeTypes(asm))
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var a = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                        if (a == null || m.GetParameters().Length != 0 || m.ContainsGenericParameters) continue;
                        bool after = a.loadType == RuntimeInitializeLoadType.AfterSceneLoad;
                        if (after == afterSceneLoad) found.Add(new KeyValuePair<RuntimeInitializeLoadType, MethodInfo>(a.loadType, m));
                    }
            }
            int Rank(RuntimeInitializeLoadType l) => l == RuntimeInitializeLoadType.SubsystemRegistration ? 0 : l == RuntimeInitializeLoadType.AfterAssembliesLoaded ? 1 : l == RuntimeInitializeLoadType.BeforeSplashScreen ? 2 : 3;
            found.Sort((x, y) => Rank(x.Key).CompareTo(Rank(y.Key)));
            foreach (var kv in found)
            {
                try { kv.Value.Invoke(null, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
        }

        static bool References(Assembly asm)
        {
            string me = typeof(EngineLoop).Assembly.GetName().Name;
            foreach (AssemblyName n in asm.GetReferencedAssemblies())
                if (n.Name == me) return true;
            return false;
        }

        // Test helpers: the first / all loaded objects of a type, inactive ones included.
        public static T Find<T>() where T : Object => Object.FindObjectOfType<T>(true);
        public static T[] FindAll<T>() where T : Object => Object.FindObjectsOfType<T>(true);
    }
}
