/*
 * Front for the in-game multiplayer HUD. Player score, deck, win and loss updates are passed on
 * unchanged to playersPointsPanel. This class itself keeps the own-turn, other-players'-turn and
 * last-turn overlays consistent and controls the next-turn button. The two turn-overlay methods
 * always switch off one of the own-turn and last-turn overlays and set the other-players overlay
 * opposite to the one they show. ShowMultiplayerGameOverPanel hides all three overlays before
 * choosing the versus or coop game-over panel from the current game mode.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using SelviNia.Networking;
using System.Collections.Generic;
using SelviNia.Gameplay;
using SelviNia.Configs;

namespace SelviNia.UI
{
    public class IngameMultiplayerPanel: Panel
    {
        [SerializeField] PlayersPointsPanel playersPointsPanel;

        /// <summary>
        /// Keeps values that were serialized under the field name gameOverPanel.
        /// </summary>
        [FormerlySerializedAs("gameOverPanel")]
        [SerializeField] MultiplayerVSGameOverPanel multiplayerVSGameOverPanel;
        [SerializeField] MultiplayerCoopGameOverPanel multiplayerCoopGameOverPanel;

        [SerializeField] Panel waitingForOtherPlayersPanel;
        [SerializeField] Panel otherPlayersTurnOverlay;
        [SerializeField] Panel ownTurnOverlay;
        [SerializeField] Panel lastTurnOverlay;
        [SerializeField] Button nextTurnButton;
        [SerializeField] bool autoDisableNextTurnButtonAtStart = true;

        public void ShowWaitingForOtherPlayersPanel(bool show = true)
        {
            waitingForOtherPlayersPanel.ActivateContent(show);
        }
        public void CreateOrUpdateUpdatePlayerPoints(NetworkPlayer.NetworkPlayerData playerData, NetworkPlayer.PlayerGameData playerGameData, int currentPoints, bool isLocalPlayer, bool hasLost)
        {
            playersPointsPanel.CreateOrUpdatePlayerPoints(playerData, playerGameData, currentPoints, isLocalPlayer, hasLost);
        }

        public void UpdatePlayers(List<NetworkPlayer> players)
        {
            playersPointsPanel.UpdatePlayers(players);
        }

        public void SetPlayerDecks(string playerId, List<DeckType> decks)
        {
            playersPointsPanel.SetPlayerDecks(playerId, decks);
        }

        public void SetPlayerHasLost(string playerId, bool hasLost)
        {
            playersPointsPanel.SetPlayerHasLost(playerId, hasLost);
        }

        public void SetPlayerHasWon(string playerId, bool hasWon)
        {
            playersPointsPanel.SetPlayerHasWon(playerId, hasWon);
        }

        /// <summary>
        /// Example: show true with isLastTurn false turns the other-players overlay on and both own
        /// and last-turn overlays off; show false with isLastTurn true turns it off and shows the
        /// last-turn overlay instead.
        /// </summary>
        public void ShowOthersPlayersTurnOverlay(bool show = true, bool isLastTurn = false)
        {
            otherPlayersTurnOverlay.ActivateContent(show);
            if (isLastTurn)
            {
                ownTurnOverlay.ActivateContent(false);
                lastTurnOverlay.ActivateContent(!show);
            }
            else
            {
                lastTurnOverlay.ActivateContent(false);
                ownTurnOverlay.ActivateContent(!show);
            }
        }

        public void ShowOwnTurnOverlay(bool show = true, bool isLastTurn = false)
        {
            if (isLastTurn)
            {
                ownTurnOverlay.ActivateContent(false);
                lastTurnOverlay.ActivateContent(show);
            }
            else
            {
                lastTurnOverlay.ActivateContent(false);
                ownTurnOverlay.ActivateContent(show);
            }

            otherPlayersTurnOverlay.ActivateContent(!show);
            // With this flag set, each start of the local turn locks the next-turn button;
            // SetNextTurnButtonInteractable(true) makes it usable again.
            if (autoDisableNextTurnButtonAtStart)
            {
                nextTurnButton.interactable = false;
            }
        }

        public void SetPlayersTurn(string playerId)
        {
            playersPointsPanel.SetPlayersTurn(playerId);
        }

        public void SetNextTurnButtonInteractable(bool interactible = true)
        {
            // Enabling also activates the button's GameObject; disabling only clears interactable
            // and leaves the active state as it is.
            if (interactible)
            {
                SetNextTurnButtonActive(true);
            }
            nextTurnButton.interactable = interactible;
        }

        public void SetNextTurnButtonActive(bool active = true)
        {
            nextTurnButton.gameObject.SetActive(active);
        }

        public void OnEndTurnButtonClicked()
        {
            Game.currentGame.OnEndTurnButtonClicked();
        }

        public void ShowMultiplayerGameOverPanel(List<NetworkPlayer> players)
        {
            ownTurnOverlay.ActivateContent(false);
            lastTurnOverlay.ActivateContent(false);
            otherPlayersTurnOverlay.ActivateContent(false);

            // Game modes other than MultiplayerVS and MultiplayerCoop open no game-over panel,
            // though the overlays are still hidden.
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS)
            {
                multiplayerVSGameOverPanel.ShowMultiplayerGameOverPanel(players);
            }
            else if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
            {
                multiplayerCoopGameOverPanel.ShowMultiplayerGameOverPanel(players);
            }
        }
    }
}
