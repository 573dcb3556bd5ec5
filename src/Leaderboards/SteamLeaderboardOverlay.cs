/*
 * Gives a scene object a public method that opens the leaderboard page in the Steam overlay.
 */
using UnityEngine;

namespace SelviNia.Leaderboards
{
    public class SteamLeaderboardOverlay : MonoBehaviour
    {
        public void OpenSteamLeaderboard()
        {
            SteamLeaderboard.OpenLeaderboard();
        }
    }
}
