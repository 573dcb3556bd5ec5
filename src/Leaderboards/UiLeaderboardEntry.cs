/*
 * Shows one leaderboard row built from a LeaderboardUserData: name, formatted rank, score and
 * optional extra stat slots. When highlighted, each of the three text fields that gets set is also
 * drawn bold in the highlight color. The row's button opens the Steam leaderboard overlay. The int
 * overload fills in only the rank text and the button.
 */
using UnityEngine;
using TMPro;
using Steamworks;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Loca;
using UnityEngine.UI;

namespace SelviNia.Leaderboards
{
    public class UiLeaderboardEntry : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI nameField = null;

        [SerializeField]
        private TextMeshProUGUI rankField = null;

        [SerializeField]
        private TextMeshProUGUI scoreField = null;

        [SerializeField]
        private Button button = null;

        /// <summary>
        /// Slot i shows details[i], labelled by the i-th stat from
        /// GameStatsHelper.GetLeaderboardStats.
        /// </summary>
        [SerializeField]
        private AdditionalUserData[] additionalUserData;

        [SerializeField]
        private Color highlightColor = Color.white;

        [Header("Rank Formatting")]
        [SerializeField]
        private string rankPrefix = "#";

        [SerializeField]
        private string noRank = "-";

        /// <summary>
        /// Returns whatever SetName wrote, which SteamLeaderboardReader compares against the local
        /// Steam name.
        /// </summary>
        public string GetUserName => nameField.text;

        /// <summary>
        /// Read by the Set methods, so it must be assigned before they run, as Initialize does.
        /// </summary>
        private bool highlight;

        public void Initialize(LeaderboardUserData userData, bool highlight = false)
        {
            this.highlight = highlight;
            SetName(userData);
            SetRank(userData);
            SetScore(userData);
            SetAdditionalUserdata(userData);
            SetButton();
        }

        private void SetButton()
        {
            if (button != null)
            {
                // Clearing first keeps repeated Initialize calls from stacking several open
                // actions on one click.
                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(() => SteamLeaderboard.OpenLeaderboard());
            }
        }

        private void SetName(LeaderboardUserData userData)
        {
            if (nameField != null)
            {
                nameField.text = userData.username;

                if (highlight)
                {
                    nameField.fontStyle = FontStyles.Bold;
                    nameField.color = highlightColor;
                }
            }
        }

        private void SetScore(LeaderboardUserData userData)
        {
            if (scoreField != null)
            {
                scoreField.text = userData.score.ToString();

                if (highlight)
                {
                    scoreField.fontStyle = FontStyles.Bold;
                    scoreField.color = highlightColor;
                }
            }
        }

        private void SetRank(LeaderboardUserData userData)
        {
            if (rankField != null)
            {
                // For example, rank 12 shows "#12" with the default prefix; a rank of 0 or less
                // shows the noRank text.
                if (userData.rank > 0)
                {
                    rankField.text = $"{rankPrefix}{userData.rank}";
                }
                else
                {
                    rankField.text = noRank;
                }

                if (highlight)
                {
                    rankField.fontStyle = FontStyles.Bold;
                    rankField.color = highlightColor;
                }
            }
        }

        private void SetAdditionalUserdata(LeaderboardUserData userData)
        {
            if (additionalUserData == null)
            {
                return;
            }

            LeaderboardStat[] leaderboardStats = GameStatsHelper.GetLeaderboardStats();

            for (int i = 0; i < additionalUserData.Length; i++)
            {
                // Slots beyond the supplied details are hidden; for example, with 3 slots and 2
                // details, slots 0 and 1 show values and slot 2 is hidden.
                if (userData.details != null && i < userData.details.Length)
                {
                    additionalUserData[i].SetState(true);
                    additionalUserData[i].SetValues(leaderboardStats[i].LocaID(), userData.details[i].ToString());
                }
                else
                {
                    additionalUserData[i].SetState(false);
                }
            }
        }

        /// <summary>
        /// Fills in only the rank and the button; name, score, detail slots and highlight are left
        /// as they are.
        /// </summary>
        public void Initialize(int rank)
        {
            if (rankField != null)
            {
                if (rank > 0)
                {
                    rankField.text = $"{rankPrefix}{rank}";
                }
				else
				{
                    rankField.text = noRank;
                }
            }

            if (button != null)
            {
                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(() => SteamLeaderboard.OpenLeaderboard());
            }
        }

        [System.Serializable]
        private sealed class AdditionalUserData
        {
            [SerializeField]
            private GameObject container;

            [SerializeField]
            private TMPLocalization textField;

            [SerializeField]
            private TextMeshProUGUI valueField;

            
            public void SetValues(string locaID, string value)
            {
                // The label is resolved from a localization ID rather than set as plain text.
                textField.SetLoca(locaID);
                valueField.text = value;
            }

            public void SetState(bool state)
            {
                // Calls SetActive only when the state actually changes.
                if (container.activeSelf != state)
                {
                    container.SetActive(state);
                }
            }
        }
    }
}
