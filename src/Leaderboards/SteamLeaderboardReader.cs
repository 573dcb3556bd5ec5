/*
 * Fills a leaderboard panel with the player's rank, the player's score and a list of row prefabs
 * read from Steam leaderboards. The board name comes from a serialized field or from the map
 * preset last picked in a sibling NewGamePanel. Setup waits for GameManager's initialization event
 * when SteamLeaderboard is not yet initialized. Each refresh hands rank, score and entry fetches
 * to SteamLeaderboard.AddRequest, and the results come back through callbacks. GetEntries rebuilds
 * the row list from those results. For the global view, OnGetPlayerData then appends the player's
 * own row if it is not already listed.
 */
using System.Collections.Generic;
using UnityEngine;
using Steamworks;
using TMPro;
using MyBox;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Loca;
using SelviNia.UI;

namespace SelviNia.Leaderboards
{
    public class SteamLeaderboardReader : MonoBehaviour
    {
        [Header("Leaderboard")]
        [SerializeField]
        private bool updateOnEnable = true;

        [SerializeField]
        private bool useMapLeaderboardName;

        [SerializeField]
        [ConditionalField(nameof(useMapLeaderboardName), true)]
        private string leaderboardName = "Test";

        /// <summary>
        /// The map's name wins only when the flag is set and OnPresetSelected has stored a map;
        /// otherwise the serialized name is used, so before any preset is picked the serialized
        /// name applies even with the flag on.
        /// </summary>
        public string LeaderboardName
        {
            get
            {
                if (useMapLeaderboardName && mapConfig != null)
                {
                    return mapConfig.LeaderboardName;
                }

                return leaderboardName;
            }
        }

        [Header("Player")]
        [SerializeField]
        private TextMeshProUGUI rankField = null;

        [SerializeField]
        private TextMeshProUGUI scoreField = null;

        [SerializeField]
        private RectTransform entriesContainer = null;

        [SerializeField]
        private GameObject entryPefab = null;

        [Header("Entries")]
        [SerializeField]
        private EntriesType entriesType = EntriesType.Global;

        /// <summary>
        /// Number of rows requested per fetch; the inspector limits it to 0 to 100.
        /// </summary>
        [SerializeField]
        [MinValue(0)]
        [MaxValue(100)]
        private int entries = 3;

        [SerializeField]
        private bool showExtraDetails;

        [SerializeField]
        [ConditionalField(nameof(showExtraDetails))]
        private GameObject entryWithDetailsPefab;

        [Header("Filter")]
        [SerializeField]
        private LocalizedDropdown filterDropdown;

        [SerializeField]
        private List<string> filterLocas;

        private string userName = string.Empty;

        /// <summary>
        /// Set only through OnPresetSelected; stays null until a preset is chosen.
        /// </summary>
        private Configs.Map mapConfig;

        /// <summary>
        /// The rows currently instantiated under entriesContainer; ClearEntries destroys exactly
        /// these.
        /// </summary>
        private List<UiLeaderboardEntry> uiEntries = new List<UiLeaderboardEntry>();

        #region Init

        private void Awake()
        {
            // If Steam is not ready yet, setup is deferred to the GameManager event instead of
            // running with no user name.
            if (!SteamLeaderboard.Initialized)
            {
                GameManager.onInitializationComplete += LateInitialize;
                return;
            }

            Initialize();
        }

        private void LateInitialize(GameManager gameManager)
        {
            // Unsubscribing first makes Initialize run once even if the event fires again.
            GameManager.onInitializationComplete -= LateInitialize;
            Initialize();
        }

        private void Initialize()
        {
            InitializeName();
            InitializePresetSelection();
            InitializeFilters();
        }

        private void InitializeName()
        {
            // Stored so rows can be matched against the local player for highlighting and for the
            // duplicate check in OnGetPlayerData.
            userName = SteamLeaderboard.GetSteamName();
        }

        private void InitializePresetSelection()
        {
            if (TryGetComponent(out NewGamePanel newGamePanel))
            {
                // Plain assignment replaces any handler already stored on the panel rather than
                // adding to it.
                newGamePanel.onPresetSelectedExternal = OnPresetSelected;
            }
        }

        private void InitializeFilters()
        {
            if (filterDropdown != null)
            {
                filterDropdown.Init(filterLocas);
                // The dropdown index is cast to the enum, so filterLocas must follow its declared
                // order: index 0 AroundPlayer, 1 Friends, 2 Global.
                filterDropdown.value = (int)entriesType;
                filterDropdown.onValueChanged.AddListener(OnFilterChange);
            }
        }

        #endregion

        private void OnFilterChange(int value)
        {
            // Picking the already active filter does not start another fetch.
            if (entriesType != (EntriesType)value)
            {
                entriesType = (EntriesType)value;
                RequestLeaderboardEntries();
            }
        }

        private void OnPresetSelected(Configs.Map mapConfig)
        {
            if (this.mapConfig != mapConfig)
            {
                this.mapConfig = mapConfig;
                UpdateElements();
            }
        }

        private void OnEnable()
        {
            if (updateOnEnable)
            {
                UpdateElements();
            }
        }

        public void UpdateElements(string leaderboardName)
        {
            // If a map leaderboard name is active, LeaderboardName ignores this value and the
            // refresh still reads the map's board.
            this.leaderboardName = leaderboardName;
            UpdateElements();
        }

        public void UpdateElements()
        {
            RequestPlayerRank();
            RequestPlayerScore();
            RequestLeaderboardEntries();
        }

        #region Player

        /// <summary>
        /// Both field checks are repeated here because this method is public and can be called
        /// without going through RequestPlayerRank.
        /// </summary>
        public void GetLeaderboardRank()
        {
            if (rankField == null)
            {
                return;
            }

            SteamLeaderboard.GetPlayerRank(LeaderboardName, OnLeaderboardGetPlayerRank);
        }

        public void GetLeaderboardScore()
        {
            if (scoreField == null)
            {
                return;
            }

            SteamLeaderboard.GetPlayerScore(LeaderboardName, OnLeaderboardGetPlayerScore, null);
        }

        #endregion

        public void GetLeaderboardEntries(EntriesType entriesType, int entries)
        {
            if (entriesContainer == null || entryPefab == null)
            {
                return;
            }

            switch (entriesType)
            {
                case EntriesType.Global:
                    GetLeaderboardGlobalEntries(entries);
                    break;

                case EntriesType.AroundPlayer:
                    GetLeaderboardEntriesAroundPlayer(entries);
                    break;

                case EntriesType.Friends:
                    GetLeaderboardFriendsEntries(entries);
                    break;
            }
        }

        public void GetLeaderboardGlobalEntries(int entries)
        {
            SteamLeaderboard.AddRequest(() =>
            {
                // The trailing true is passed to SteamLeaderboard; what it controls lives there.
                SteamLeaderboard.GetLeaderboardGlobalEntries(LeaderboardName, entries, GetEntries, true);
            });

            // Only the global view queues this second step, which adds the player's own row when
            // they rank outside the fetched top entries.
            SteamLeaderboard.AddRequest(() =>
            {
                GetPlayerData();
            });
        }

        public void GetLeaderboardEntriesAroundPlayer(int entries)
        {
            SteamLeaderboard.AddRequest(() =>
            {
                SteamLeaderboard.GetLeaderboardLocalEntries(LeaderboardName, entries, GetEntries, true);
            });
        }

        public void GetLeaderboardFriendsEntries(int entries)
        {
            SteamLeaderboard.AddRequest(() =>
            {
                SteamLeaderboard.GetLeaderboardFriendEntries(LeaderboardName, entries, GetEntries, true);
            });
        }

        #region General

        public void OpenLeaderboard()
        {
            SteamLeaderboard.OpenLeaderboard();
        }

        #endregion

        #region Update

        private void RequestPlayerRank()
        {
            if (rankField != null)
            {
                SteamLeaderboard.AddRequest(GetLeaderboardRank);
            }
        }

        private void RequestPlayerScore()
        {
            if (scoreField != null)
            {
                SteamLeaderboard.AddRequest(GetLeaderboardScore);
            }
        }

        private void RequestLeaderboardEntries()
        {
            if (entriesContainer != null && entryPefab != null)
            {
                // Old rows are removed at once so stale results are not shown while the new fetch
                // is pending; GetEntries clears again when results arrive.
                ClearEntries();
                SteamLeaderboard.AddRequest(() =>
                {
                    GetLeaderboardEntries(entriesType, entries);
                });
            }
        }

        private void OnLeaderboardGetPlayerRank(int rank)
        {
            // Writes the raw number, without the row prefab's rank prefix or no-rank text.
            rankField.text = rank.ToString();
        }

        private void OnLeaderboardGetPlayerScore(int score)
        {
            scoreField.text = score.ToString();
        }

        #endregion

        private void GetEntries(List<LeaderboardUserData> userDatas)
        {
            // Unity's overloaded equality reports a destroyed component as null, so a callback
            // that arrives after this panel is gone returns here instead of touching destroyed
            // objects.
            if (this == null)
            {
                return;
            }

            ClearEntries();

            for (int i = 0; i < userDatas.Count; i++)
            {
                // A score of -1 is skipped, so such users get no row.
                if (userDatas[i].score != -1)
                {
                    uiEntries.Add(CreateLeaderboardEntry(userDatas[i]));
                    // The row for the local player is highlighted by comparing Steam names.
                    uiEntries[uiEntries.Count - 1].Initialize(userDatas[i], userDatas[i].username == userName);
                }
            }
        }

        private void GetPlayerData()
        {
            SteamLeaderboard.GetPlayerScore(LeaderboardName, null, OnGetPlayerData);
        }

        private void OnGetPlayerData(LeaderboardUserData userData, int[] details)
        {
            // A score of -1 adds no row for the player.
            if (userData.score == -1)
            {
                return;
            }

            bool inList = false;

            // Matches on the name text shown in each row; for example, with the top 3 fetched and
            // the player ranked 57, no row matches and the player is appended as a fourth,
            // highlighted row.
            for (int i = 0; i < uiEntries.Count; i++)
            {
                if (uiEntries[i].GetUserName == userName)
                {
                    inList = true;
                    break;
                }
            }

            if (!inList)
            {
                uiEntries.Add(CreateLeaderboardEntry(userData));
                uiEntries[uiEntries.Count - 1].Initialize(userData, true);
            }
        }

		private UiLeaderboardEntry CreateLeaderboardEntry(LeaderboardUserData userData)
		{
            // The details prefab is used only when the option is on and the first detail value is
            // positive; for example, details {0, 5} still gets the plain prefab.
            if (showExtraDetails && userData.details != null && userData.details.Length > 0 && userData.details[0] > 0)
            {
                return Instantiate(entryWithDetailsPefab, entriesContainer).GetComponent<UiLeaderboardEntry>();
            }

            return Instantiate(entryPefab, entriesContainer).GetComponent<UiLeaderboardEntry>();
        }

		private void ClearEntries()
        {
            for (int i = 0; i < uiEntries.Count; i++)
            {
                // Destroying the GameObject removes the whole row, not just its component.
                Destroy(uiEntries[i].gameObject);
            }

            uiEntries.Clear();
        }

        /// <summary>
        /// Member order fixes the integer values used by the filter dropdown.
        /// </summary>
        public enum EntriesType
        {
            AroundPlayer,
            Friends,
            Global
        }
	}
}
