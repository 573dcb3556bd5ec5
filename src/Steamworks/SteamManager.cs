using System;
using Steamworks;
using UnityEngine;

namespace Selvinia.Steamworks
{
    /// <summary>
    /// The game's wrapper around the platform API. The first access creates one persistent instance, which
    /// initialises the API, runs its callbacks every frame and shuts it down when destroyed.
    /// </summary>
    [DisallowMultipleComponent]
    public class SteamManager : MonoBehaviour
    {
        protected static SteamManager s_instance;
        protected bool m_bInitialized = false;

        /// <summary>
        /// Whether this build uses the platform. The setting SELVINIA_PLATFORM=none (or 0/off) gives a build
        /// without it; the game then falls back to its own names and the direct transport.
        /// </summary>
        public static bool IsSteamProject
        {
            get
            {
                string platform = Environment.GetEnvironmentVariable("SELVINIA_PLATFORM");
                return !(platform == "none" || platform == "0" || platform == "off");
            }
        }

        protected static SteamManager Instance
        {
            get
            {
                // Creating the object runs Awake, which sets s_instance.
                if (s_instance == null)
                {
                    return new GameObject("SteamManager").AddComponent<SteamManager>();
                }
                return s_instance;
            }
        }

        /// <summary>
        /// True once the platform API answered its initialisation.
        /// </summary>
        public static bool Initialized => IsSteamProject && Instance.m_bInitialized;

        protected virtual void Awake()
        {
            // A second copy destroys itself, so only the first instance stays.
            if (s_instance != null)
            {
                Destroy(gameObject);
                return;
            }
            s_instance = this;
            DontDestroyOnLoad(gameObject);

            if (!IsSteamProject)
            {
                return;
            }
            m_bInitialized = SteamAPI.Init();
            if (!m_bInitialized)
            {
                Debug.LogError("[Steamworks] SteamAPI.Init() failed.");
            }
        }

        protected virtual void OnDestroy()
        {
            if (s_instance != this)
            {
                return;
            }
            s_instance = null;
            if (m_bInitialized)
            {
                SteamAPI.Shutdown();
                m_bInitialized = false;
            }
        }

        /// <summary>
        /// Callbacks and call results are only delivered here, once per frame.
        /// </summary>
        protected virtual void Update()
        {
            if (m_bInitialized)
            {
                SteamAPI.RunCallbacks();
            }
        }
    }
}
