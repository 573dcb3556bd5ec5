/*
 * Fills one versus-mode ranking row with the name, title, banner, ranking label, points text and
 * the medal for the player's place. The data container is revealed only after all of these are
 * set.
 */
#region

using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.Loca;
using SelviNia.Networking;
using SelviNia.PlayerProfile;
using SelviNia.Utilities;
using TMPro;
using UnityEngine;

#endregion

namespace SelviNia.UI {
    public class MPVSPlayerEntry : MonoBehaviour {
        #region Inspector

        [SerializeField]
        private GameObject playerDataContainer;

        [SerializeField]
        private TMPLocalization rankingText;

        [SerializeField]
        private TextMeshProUGUI playerNameText;

        [SerializeField]
        private TMPLocalization pointsText;

        [SerializeField]
        private string pointsLocaId = "ui_multiplayer_score";
        
        [SerializeField]
        private TMPLocalization playerTitleLoca;

        [SerializeField]
        private PlayerBanner2D playerBanner;

        /// <summary>
        /// Indexed directly by rankingIndex, so index 0 means first place and the defaults cover
        /// indices 0 to 3.
        /// </summary>
        [SerializeField]
        [Tooltip("MUST be in order first -> last")]
        private List<string> rankingLocaIds = new() {
            "ui_multiplayer_ranking1", "ui_multiplayer_ranking2", "ui_multiplayer_ranking3", "ui_multiplayer_ranking4"
        };

        /// <summary>
        /// Exactly the medal at rankingIndex is shown. If the index is past the end of the list,
        /// every medal is hidden; for example, with three medals, index 3 shows none.
        /// </summary>
        [SerializeField]
        [Tooltip("MUST be in order gold -> nothing")]
        private List<GameObject> rankingMedals = new();

        #endregion



        #region Public

        public void SetPlayerData(NetworkPlayer.NetworkPlayerData playerData, int rankingIndex) {
            playerNameText.text = playerData.displayName;
            playerTitleLoca.SetLoca(playerData.playerTitleID);
            playerBanner.SetBannerData(playerData.metaBannerData);
            rankingText.SetLoca(rankingLocaIds[rankingIndex]);

            // The score is passed as a Points tag into the pointsLocaId template.
            var tags = new LocaTag[] {
                new() {
                    locaID = playerData.points.ToString(), locaTagType = LocaTagType.Points
                }
            };

            pointsText.SetLoca(pointsLocaId, tags);

            for (var i = 0; i < rankingMedals.Count; i++) {
                rankingMedals[i].SetActive(i == rankingIndex);
            }

            // Turned on last so the row only appears once it is completely filled.
            playerDataContainer.SetActive(true);
        }

        #endregion
    }
}
