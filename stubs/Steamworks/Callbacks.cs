// Stand-in for the Steamworks.NET callback system (Callback<T>, CallResult<T>, SteamAPI). Not the real library.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamAPI
    {
        internal static bool Initialized { get; private set; }
        private static bool hooked;

        // Signs the local user in (name from SELVINIA_USER) and loads the stored platform data.
        // Callbacks are delivered at the start of each frame of the player loop; an engine reset signs out.
        public static bool Init()
        {
            if (!hooked)
            {
                hooked = true;
                UnityEngine.EngineLoop.PreUpdate += RunCallbacks;
                UnityEngine.EngineLoop.OnReset += ResetState;
            }
            if (!Initialized)
            {
                SteamService.SignIn();
                Initialized = true;
            }
            return true;
        }

        // Everything was already written when it changed; the data folder may differ after a reset.
        private static void ResetState()
        {
            SteamService.SignOut();
            SteamDispatch.Clear();
            Initialized = false;
        }

        public static void Shutdown()
        {
            if (!Initialized)
            {
                return;
            }
            SteamService.Save();
            SteamService.SignOut();
            SteamDispatch.Clear();
            Initialized = false;
        }

        // Delivers the callbacks and call results posted on earlier frames.
        public static void RunCallbacks()
        {
            if (Initialized)
            {
                SteamDispatch.Run();
            }
        }
    }

    internal interface ISteamCallback
    {
        // Returns false when the handler's owner is gone, so the registration is dropped.
        bool Dispatch(object payload);
    }

    internal interface ISteamCallResult
    {
        bool Dispatch(ulong apiCall, object payload, bool ioFailure);
    }

    internal static class SteamDispatch
    {
        private class Pending
        {
            public int frame;
            public Type type;
            public object payload;
            public bool asCallback;
            public ulong apiCall;
        }

        private static readonly List<Pending> pending = new List<Pending>();
        private static readonly Dictionary<Type, List<ISteamCallback>> callbacks = new Dictionary<Type, List<ISteamCallback>>();
        private static readonly Dictionary<ulong, ISteamCallResult> callResults = new Dictionary<ulong, ISteamCallResult>();
        private static ulong nextApiCall = 1;

        private static int Frame => UnityEngine.Time.frameCount;

        public static SteamAPICall_t NewCall() => new SteamAPICall_t(nextApiCall++);

        // Posts a payload to the Callback<T> handlers, and to the CallResult<T> set on apiCall when it is valid.
        public static void Post<T>(T payload, bool asCallback, SteamAPICall_t apiCall = default) where T : struct
        {
            pending.Add(new Pending { frame = Frame, type = typeof(T), payload = payload, asCallback = asCallback, apiCall = apiCall.m_SteamAPICall });
        }

        public static void Register(Type type, ISteamCallback callback)
        {
            if (!callbacks.TryGetValue(type, out var list))
            {
                callbacks[type] = list = new List<ISteamCallback>();
            }
            if (!list.Contains(callback))
            {
                list.Add(callback);
            }
        }

        public static void SetCallResult(ulong apiCall, ISteamCallResult callResult)
        {
            callResults[apiCall] = callResult;
        }

        public static void CancelCallResult(ulong apiCall, ISteamCallResult callResult)
        {
            if (callResults.TryGetValue(apiCall, out var current) && current == callResult)
            {
                callResults.Remove(apiCall);
            }
        }

        public static void Run()
        {
            int frame = Frame;
            List<Pending> due = pending.FindAll(p => p.frame < frame);
            if (due.Count == 0)
            {
                return;
            }
            pending.RemoveAll(p => p.frame < frame);
            foreach (Pending p in due)
            {
                // A handler's exception is logged, as the engine does, and the other handlers still run.
                if (p.apiCall != 0 && callResults.TryGetValue(p.apiCall, out var callResult))
                {
                    callResults.Remove(p.apiCall);
                    try
                    {
                        callResult.Dispatch(p.apiCall, p.payload, false);
                    }
                    catch (Exception e)
                    {
                        UnityEngine.Debug.LogException(e);
                    }
                }
                if (p.asCallback && callbacks.TryGetValue(p.type, out var list))
                {
                    foreach (ISteamCallback callback in list.ToArray())
                    {
                        try
                        {
                            if (!callback.Dispatch(p.payload))
                            {
                                list.Remove(callback);
                            }
                        }
                        catch (Exception e)
                        {
                            UnityEngine.Debug.LogException(e);
                        }
                    }
                }
            }
        }

        public static void Clear()
        {
            pending.Clear();
            callResults.Clear();
        }

        // A handler whose target is a destroyed engine object no longer runs (its owner is gone).
        public static bool IsTargetAlive(Delegate d)
        {
            if (d == null)
            {
                return false;
            }
            foreach (Delegate single in d.GetInvocationList())
            {
                if (single.Target is UnityEngine.Object o && o == null)
                {
                    return false;
                }
            }
            return true;
        }
    }

    public sealed class Callback<T> : ISteamCallback where T : struct
    {
        public delegate void DispatchDelegate(T param);

        private readonly DispatchDelegate m_Func;

        public static Callback<T> Create(DispatchDelegate func)
        {
            return new Callback<T>(func);
        }

        // Stays registered until its handler's owner is destroyed.
        public Callback(DispatchDelegate func)
        {
            m_Func = func;
            SteamDispatch.Register(typeof(T), this);
        }

        bool ISteamCallback.Dispatch(object payload)
        {
            if (!SteamDispatch.IsTargetAlive(m_Func))
            {
                return false;
            }
            m_Func((T)payload);
            return true;
        }
    }

    public sealed class CallResult<T> : ISteamCallResult where T : struct
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        private APIDispatchDelegate m_Func;
        private SteamAPICall_t m_hAPICall = SteamAPICall_t.Invalid;

        public CallResult(APIDispatchDelegate func = null)
        {
            m_Func = func;
        }

        // Waits for the result of hAPICall (a later frame) and hands it to func; a second Set replaces the first.
        public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
        {
            if (func != null)
            {
                m_Func = func;
            }
            if (m_hAPICall != SteamAPICall_t.Invalid)
            {
                SteamDispatch.CancelCallResult(m_hAPICall.m_SteamAPICall, this);
            }
            m_hAPICall = hAPICall;
            if (hAPICall != SteamAPICall_t.Invalid)
            {
                SteamDispatch.SetCallResult(hAPICall.m_SteamAPICall, this);
            }
        }

        bool ISteamCallResult.Dispatch(ulong apiCall, object payload, bool ioFailure)
        {
            m_hAPICall = SteamAPICall_t.Invalid;
            if (SteamDispatch.IsTargetAlive(m_Func))
            {
                m_Func((T)payload, ioFailure);
            }
            return true;
        }
    }
}
