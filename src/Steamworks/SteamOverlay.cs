/*
 * Pauses the current game when the Steam overlay opens and unpauses it when the overlay closes,
 * registering the overlay callback only when Steam is initialized and this is a Steam project.
 */
using Steamworks;
using SelviNia.Gameplay;
using SelviNia.Settings;
using UnityEngine;

namespace Selvinia.Steamworks {
    public class SteamOverlay : MonoBehaviour {
        protected Callback<GameOverlayActivated_t> m_GameOverlayActivated;
        private void OnEnable() {
            if (!SteamManager.Initialized || !SteamManager.IsSteamProject) { return; }

            m_GameOverlayActivated = Callback<GameOverlayActivated_t>.Create(OnGameOverlayActivated);
        }
        private void OnGameOverlayActivated(GameOverlayActivated_t pCallback) {
            if (pCallback.m_bActive != 0) {
                // Checking the pause flag first makes the toggle fire only when the state must
                // change.
                if (Game.currentGame != null && !CurrentSettings.isPaused) {
                    Game.currentGame.gameMenu.TogglePause();
                }
            } else if (Game.currentGame != null && CurrentSettings.isPaused) {
                Game.currentGame.gameMenu.TogglePause();
            }
        }
    }
}
