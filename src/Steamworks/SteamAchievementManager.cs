/*
 * Asks Steam for the current user's stats once at startup, but only when Steam is initialized for
 * this project.
 */
using Steamworks;
using UnityEngine;

namespace Selvinia.Steamworks
{
    public class SteamAchievementManager : MonoBehaviour
    {
        private void Start()
        {
            if (!SteamManager.IsSteamProject || !SteamManager.Initialized)
            {
                return;
            }

            if (SteamUserStats.RequestCurrentStats())
            {
                Debug.Log("Received Steam User Data & Achievements");
            }
        }
    }
}
