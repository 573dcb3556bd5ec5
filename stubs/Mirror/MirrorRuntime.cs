// Stand-in for Mirror (networking library): clears the static network state when the engine stand-in resets (tests).
using UnityEngine;

namespace Mirror
{
    internal static class MirrorRuntime
    {
        static MirrorRuntime()
        {
            EngineLoop.OnReset += Reset;
        }

        // Called by the entry points that set static state, so the reset hook is in place first.
        internal static void Touch() { }

        private static void Reset()
        {
            NetworkServer.ResetStatics();
            NetworkClient.ResetStatics();
            NetworkManager.ResetStatics();
            Transport.active = null;
        }
    }
}
