/*
 * Fills one coop player row with the player's name, title and banner, plus one deck icon for each
 * unlocked deck. The layout rebuild is deferred to the end of the frame through a coroutine.
 */
#region

using System.Collections;
using System.Collections.Generic;
using SelviNia.Loca;
using SelviNia.Networking;
using SelviNia.PlayerProfile;
using SelviNia.Utilities;
using TMPro;
using UnityEngine;

#endregion

namespace SelviNia.UI {
    public class MPCoopPlayerEntry : MonoBehaviour {
        #region Inspector

        [SerializeField]
        private TextMeshProUGUI playerNameText;

        [SerializeField]
        private TMPLocalization playerTitleLoca;

        [SerializeField]
        private PlayerBanner2D playerBanner;

        [SerializeField]
        private RectTransform decksContainer;

        [SerializeField]
        private DeckIcon deckIconPrefab;

        #endregion

        #region Private Fields

        /// <summary>
        /// Holds the rects set in the Inspector plus the RectTransform of every deck icon spawned
        /// by SetPlayerData, which adds them in order.
        /// </summary>
        [SerializeField]
        private List<RectTransform> rebuildRects = new();

        #endregion



        #region Public

        public void SetPlayerData(NetworkPlayer.NetworkPlayerData playerData,
            NetworkPlayer.PlayerGameData playerGameData) {
            playerNameText.text = playerData.displayName;
            playerTitleLoca.SetLoca(playerData.playerTitleID);
            playerBanner.SetBannerData(playerData.metaBannerData);

            // New icons are added next to anything already in decksContainer; this method removes
            // nothing.
            for (var i = 0; i < playerGameData.unlockedDecks.Count; i++) {
                var deck = Instantiate(deckIconPrefab, decksContainer);
                deck.SetDeck(playerGameData.unlockedDecks[i]);

                rebuildRects.Add(deck.GetComponent<RectTransform>());
            }

            // Deferring the rebuild lets it run after the rest of this frame's work, with the new
            // icons present. StartCoroutine requires this GameObject to be active.
            StartCoroutine(RebuildLayoutAtEndOfFrameCoroutine());
        }

        private IEnumerator RebuildLayoutAtEndOfFrameCoroutine() {
            yield return new WaitForEndOfFrame();
            RebuildLayout();
        }

        public void RebuildLayout() {
            rebuildRects.ForceRebuildLayouts();
        }

        #endregion
    }
}
