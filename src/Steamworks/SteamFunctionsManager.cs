/*
 * Keeps a single SteamFunctionsManager that survives scene loads.
 */
using UnityEngine;

namespace Selvinia.Steamworks
{
    public class SteamFunctionsManager : MonoBehaviour
    {
        protected static SteamFunctionsManager s_instance;

#pragma warning disable IDE1006 // Naming Styles
        protected static SteamFunctionsManager Instance
#pragma warning restore IDE1006 // Naming Styles
        {
            get
            {
                if (s_instance == null)
                {
                    // AddComponent runs Awake right away, which stores the new component in
                    // s_instance, so later reads return that same instance.
                    return new GameObject("Steam Functions Manager").AddComponent<SteamFunctionsManager>();
                }

                return s_instance;
            }
        }

        void Awake()
        {
            // A second copy destroys its whole GameObject and keeps the first instance.
            if (s_instance != null)
            {
                Debug.Log("Destroy existing SteamFunction Manager instance");
                Destroy(gameObject);
                return;
            }

            s_instance = this;

            DontDestroyOnLoad(gameObject);
        }
    }
}
