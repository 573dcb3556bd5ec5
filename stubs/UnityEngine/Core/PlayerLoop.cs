// Stand-in for UnityEngine (engine core): the player loop (message methods by reflection, coroutines, Invoke, Time). Not the real engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Runs message methods, coroutines and Invoke calls by hand against a simulated clock. Message
    /// methods are found by reflection and cached per type and name. Each coroutine keeps a stack
    /// of nested enumerators, steps at once when started, and then resumes in Pass whenever the
    /// wait it yielded is met. Invoke entries fire in their own Pass. Time moves only when Advance
    /// is called with a step.
    /// </summary>
    internal static class PlayerLoopMethods
    {
        static readonly Dictionary<(Type, string), MethodInfo> s_Cache = new Dictionary<(Type, string), MethodInfo>();

        // The most derived parameterless instance method of that name (any access), as the engine finds message methods.
        internal static MethodInfo Get(Type type, string name)
        {
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue((type, name), out MethodInfo m)) return m;
                m = FindMethod(type, name, false);
                s_Cache[(type, name)] = m;
                return m;
            }
        }

        internal static MethodInfo FindMethod(Type type, string name, bool withArgument)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    int n = m.GetParameters().Length;
                    if (n == 0 || (withArgument && n == 1)) return m;
                }
            }
            return null;
        }

        internal static void Invoke(object target, MethodInfo m)
        {
            try
            {
                object r = m.Invoke(target, null);
                if (r is IEnumerator e && target is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogException(ex.InnerException ?? ex);
            }
        }
    }

    internal static class CoroutineRunner
    {
        static readonly List<Coroutine> s_All = new List<Coroutine>();
        static readonly object s_NextFrame = new object();

        internal static void Clear() => s_All.Clear();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (owner.m_Destroyed || owner.m_GameObject == null || !owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine { m_Owner = owner, m_Routine = routine };
            co.m_Stack.Push(routine);
            owner.m_Coroutines.Add(co);
            s_All.Add(co);
            Step(co);
            return co;
        }

        static void Finish(Coroutine co)
        {
            co.m_Done = true;
            co.m_Stack.Clear();
            s_All.Remove(co);
            co.m_Owner?.m_Coroutines.Remove(co);
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return;
            foreach (Coroutine co in owner.m_Coroutines.ToArray())
                if (ReferenceEquals(co.m_Routine, routine)) Finish(co);
        }

        internal static void Stop(MonoBehaviour owner, Coroutine co)
        {
            if (co == null) return;
            if (co.m_Owner == owner || owner.m_Coroutines.Contains(co)) Finish(co);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine co in owner.m_Coroutines.ToArray()) Finish(co);
        }

        static void Step(Coroutine co)
        {
            co.m_Wait = null;
            while (!co.m_Done)
            {
                if (co.m_Owner.m_Destroyed) { Finish(co); return; }
                IEnumerator top = co.m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    Finish(co);
                    return;
                }
                if (co.m_Done) return;
                if (!moved)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                object cur = top.Current;
                switch (cur)
                {
                    case null:
                        co.m_Wait = s_NextFrame;
                        co.m_WaitUntilTime = Time.frameCount;
                        return;
                    case WaitForSeconds ws:
                        co.m_Wait = ws;
                        co.m_WaitUntilTime = Time.time + ws.m_Seconds;
                        co.m_WaitFrame = Time.frameCount;
                        return;
                    case WaitForEndOfFrame _:
                    case WaitForFixedUpdate _:
                        co.m_Wait = cur;
                        co.m_WaitFrame = Time.frameCount;
                        return;
                    case Coroutine other:
                        if (other.m_Done) continue;
                        co.m_Wait = other;
                        return;
                    case AsyncOperation op:
                        if (op.isDone) continue;
                        co.m_Wait = op;
                        return;
                    case IEnumerator nested:
                        co.m_Stack.Push(nested);
                        continue;
                    default:
                        co.m_Wait = s_NextFrame;
                        co.m_WaitUntilTime = Time.frameCount;
                        return;
                }
            }
        }

        static bool Ready(Coroutine co, bool endOfFrame, bool fixedStep)
        {
            object w = co.m_Wait;
            if (fixedStep) return w is WaitForFixedUpdate && Time.frameCount > co.m_WaitFrame;
            if (endOfFrame) return w is WaitForEndOfFrame;
            if (w == s_NextFrame) return Time.frameCount > co.m_WaitUntilTime;
            if (w is WaitForSeconds) return Time.frameCount > co.m_WaitFrame && Time.time >= co.m_WaitUntilTime;
            if (w is Coroutine other) return other.m_Done;
            if (w is AsyncOperation op) return op.isDone;
            return false;
        }

        // One pass over all waiting coroutines: after Update, at the end of the frame, or at the fixed step.
        internal static void Pass(bool endOfFrame, bool fixedStep)
        {
            foreach (Coroutine co in s_All.ToArray())
            {
                if (co.m_Done) continue;
                if (co.m_Owner == null || co.m_Owner.m_Destroyed) { Finish(co); continue; }
                if (Ready(co, endOfFrame, fixedStep)) Step(co);
            }
        }
    }

    internal static class InvokeRunner
    {
        class Entry
        {
            public MonoBehaviour owner;
            public string method;
            public float due;
            public float repeat;
        }

        static readonly List<Entry> s_Entries = new List<Entry>();

        internal static void Clear() => s_Entries.Clear();

        internal static void Add(MonoBehaviour owner, string method, float time, float repeat)
        {
            s_Entries.Add(new Entry { owner = owner, method = method, due = Time.time + time, repeat = repeat });
        }

        internal static void Cancel(MonoBehaviour owner, string method)
        {
            s_Entries.RemoveAll(e => e.owner == (object)owner && (method == null || e.method == method));
        }

        internal static void Pass()
        {
            foreach (Entry e in s_Entries.ToArray())
            {
                if (e.owner.m_Destroyed) { s_Entries.Remove(e); continue; }
                if (Time.time < e.due || !e.owner.m_GameObject.activeInHierarchy) continue;
                if (e.repeat > 0f) e.due += e.repeat;
                else s_Entries.Remove(e);
                MethodInfo m = PlayerLoopMethods.Get(e.owner.GetType(), e.method);
                if (m == null) Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called.");
                else PlayerLoopMethods.Invoke(e.owner, m);
            }
        }
    }

    public static class Time
    {
        internal static float s_Time, s_DeltaTime, s_UnscaledTime, s_UnscaledDeltaTime, s_Realtime;
        internal static int s_FrameCount;
        static float s_TimeScale = 1f;

        public static float time => s_Time;
        public static float deltaTime => s_DeltaTime;
        public static float unscaledTime => s_UnscaledTime;
        public static float unscaledDeltaTime => s_UnscaledDeltaTime;
        /// <summary>
        /// Here this grows by the same step as each simulated frame and ignores timeScale, whereas
        /// Unity's realtimeSinceStartup reads the real clock.
        /// </summary>
        public static float realtimeSinceStartup => s_Realtime;
        public static int frameCount => s_FrameCount;

        public static float timeScale
        {
            get { return s_TimeScale; }
            set
            {
                // Values above 100 are kept here, though Unity keeps timeScale within 0 to 100.
                if (value < 0f) throw new ArgumentException("Time.timeScale is out of range. Needs to be between 0 and 100.");
                s_TimeScale = value;
            }
        }

        internal static void Reset()
        {
            s_Time = s_DeltaTime = s_UnscaledTime = s_UnscaledDeltaTime = s_Realtime = 0f;
            s_FrameCount = 0;
            s_TimeScale = 1f;
        }

        internal static void Advance(float step)
        {
            s_FrameCount++;
            s_UnscaledDeltaTime = step;
            s_DeltaTime = step * s_TimeScale;
            s_Time += s_DeltaTime;
            s_UnscaledTime += step;
            s_Realtime += step;
        }
    }
}
