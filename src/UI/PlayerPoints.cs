/*
 * A panel row for one player in a match. It shows the name, title and banner, the points in versus
 * mode or the deck icons in coop mode, elements that depend on the player's role, and a background
 * color that follows the turn and lost state. SetData applies everything at once, while the single
 * setters allow partial updates. The turn and lost flags are stored so that each setter can choose
 * the right background color again.
 */
#region

using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Loca;
using SelviNia.PlayerProfile;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace SelviNia.UI {
    public class PlayerPoints : Panel {
        #region Inspector

        [SerializeField]
        private TextMeshProUGUI playerNameText;

        [SerializeField]
        private TMPLocalization playerTitleLoca;

        [SerializeField]
        private PlayerBanner2D playerBanner;

        [SerializeField]
        private TextMeshProUGUI currentPoints;

        [SerializeField]
        private RectTransform decksContainer;

        [SerializeField]
        private DeckIcon deckIconPrefab;

        [SerializeField]
        private List<RectTransform> showIfLocalPlayer = new();

        [SerializeField]
        private List<RectTransform> showIfHost = new();

        [SerializeField]
        private List<RectTransform> showIfHasTurn = new();

        [SerializeField]
        private Image backgroundImage;

        [SerializeField]
        private Color turnColor;

        [SerializeField]
        private Color hasLostColor;

        [SerializeField]
        private GameObject wonElement;

        #endregion

        #region Private Fields

        /// <summary>
        /// Tracks the spawned icons so SetDecks adds only the decks that have no icon yet.
        /// </summary>
        private List<DeckIcon> currentDeckIcons = new();
        public         string  playerId;

        private bool hasTurn;
        private bool hasLost;
        private bool hasWon;

        /// <summary>
        /// Captured once from the background at the first Awake or SetData, whichever runs first,
        /// so later tints never replace the original. The turn and lost setters read .Value, so one
        /// of those two must have run before them.
        /// </summary>
        private Color? defaultColor;

        #endregion



        #region Private / Protected

        public void Awake() {
            if (!defaultColor.HasValue) {
                defaultColor = backgroundImage.color;
            }

            // The mode is checked only in Awake; points show in MultiplayerVS, decks in
            // MultiplayerCoop.
            currentPoints.gameObject.SetActive(GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS);
            decksContainer.gameObject.SetActive(GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop);
        }

        #endregion

        #region Public

        public void SetData(string playerId, string playerName, string titleLocaId, MetaBannerData bannerData,
            int points, List<DeckType> unlockedDecks, bool isLocalPlayer, bool isHost, bool hasLost = false) {
            if (!defaultColor.HasValue) {
                defaultColor = backgroundImage.color;
            }

            this.playerId = playerId;

            // A null or empty name keeps the text already shown.
            if (!string.IsNullOrEmpty(playerName)) {
                playerNameText.text = playerName;
            }

            foreach (var element in showIfLocalPlayer) {
                element.gameObject.SetActive(isLocalPlayer);
            }

            foreach (var element in showIfHost) {
                element.gameObject.SetActive(isHost);
            }

            SetTitle(titleLocaId);
            SetBanner(bannerData);
            SetPoints(points);
            SetDecks(unlockedDecks);
            // Applied last, so the background reflects the lost state passed in here.
            SetLost(hasLost);
        }

        public void SetTitle(string titleLocaId) {
            playerTitleLoca.SetLoca(titleLocaId);
            RebuildLayout();
        }

        public void SetBanner(MetaBannerData bannerData) {
            playerBanner.SetBannerData(bannerData);
        }

        public void SetPoints(int points) {
            currentPoints.text = points.ToString();

            RebuildLayout();
        }

        public void SetDecks(List<DeckType> decks) {
            // Make copy to remove existing decks
            var decksToAdd = new List<DeckType>(decks);

            // Clear out unnecessary decks
            for (var i = 0; i < currentDeckIcons.Count; i++) {
                if (decksToAdd.Contains(currentDeckIcons[i].DeckType)) {
                    decksToAdd.Remove(currentDeckIcons[i].DeckType);
                }
            }

            // Add decks necessary
            for (var i = 0; i < decksToAdd.Count; i++) {
                var deck = Instantiate(deckIconPrefab, decksContainer);
                deck.SetDeck(decksToAdd[i]);

                currentDeckIcons.Add(deck);
            }

            // The rect update runs only when something was added.
            if (decksToAdd.Count > 0) {
                decksContainer.ForceUpdateRectTransforms();
            }
        }

        /// <summary>
        /// Acts only on a change, and the stored flag starts false, so a first call with false does
        /// nothing. The color priority is turn, then lost, then default.
        /// </summary>
        public void SetTurnHighlight(bool hasTurn) {
            if (this.hasTurn != hasTurn) {
                foreach (var element in showIfHasTurn) {
                    element.gameObject.SetActive(hasTurn);
                }

                backgroundImage.color = hasTurn ? turnColor : hasLost ? hasLostColor : defaultColor.Value;

                this.hasTurn = hasTurn;
            }
        }

        public void SetLost(bool hasLost = true) {
            if (this.hasLost != hasLost) {
                // The priority here is lost, then turn, so when both are set the most recent
                // change wins. For example, with the turn already set, SetLost(true) shows
                // hasLostColor, and a later SetTurnHighlight(true) would show turnColor.
                backgroundImage.color = hasLost ? hasLostColor : hasTurn ? turnColor : defaultColor.Value;

                this.hasLost = hasLost;
            }
        }

        public void SetWon(bool hasWon = true) {
            if (this.hasWon != hasWon) {
                // wonElement may be left unassigned; the flag is still stored.
                if (wonElement != null) {
                    wonElement.SetActive(hasWon);
                }

                this.hasWon = hasWon;
            }
        }

        #endregion
    }
}
