/*
 * Shows the currently active periodic challenge of the configured type. After the game manager is
 * ready, it checks internet and platform connectivity and waits for GlobalTime. It then looks up
 * the active challenge and fills the title, screenshot, countdown and top players. It deactivates
 * its own object when any check fails. Once initialized, the countdown refreshes every second and
 * initialization reruns when it reaches zero.
 */
using System;
using System.Threading.Tasks;
using SelviNia.Connection;
using SelviNia.Leaderboards;
using SelviNia.Settings;
using SelviNia.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.Gameplay
{
    /// <summary>
    /// The general segment of a periodic challenge UI element that might appear like in the main menu or periodic challenge news.
    /// </summary>
    public class PeriodicChallengePanel : MonoBehaviour
    {
        [SerializeField, Header("Periodic Challenge Panel")]
        private PeriodicChallengeType type = default;
        [SerializeField]
        protected TextMeshProUGUI titleTextField = null;
        [SerializeField]
        protected TextMeshProUGUI countdownField = null;
        [SerializeField]
        protected Image screenshot = null;
        /// <summary>
        /// The array length is both the number of rows filled and the number of leaderboard entries
        /// requested.
        /// </summary>
        [SerializeField]
        private TopPlayersConfig[] topPlayersConfigs = new TopPlayersConfig[0];

        protected PeriodicChallenges periodicChallengesData;
        protected PeriodicChallenge periodicChallenge;

        private float timer;
        /// <summary>
        /// Gates Update so the countdown only runs after a challenge was found.
        /// </summary>
        protected bool initialized;

        protected virtual void Awake()
        {
            // Subscribed in Awake so a panel that exists before the game manager still initializes
            // when it is ready.
            GameManager.onInitializationComplete += Initialize;
        }

        protected virtual void OnEnable()
        {
            CurrentSettings.languageChangeEvent += OnLanguageChange;
            // Every enable restarts the lookup, so a panel shown again picks up the current
            // challenge.
            TryInitialize();
        }

        protected virtual void OnDisable()
        {
            CurrentSettings.languageChangeEvent -= OnLanguageChange;
        }

        private void TryInitialize()
        {
            if (GameManager._gameManager != null)
            {
                // Cleared so Update stops ticking the countdown until the asynchronous lookup has
                // finished again.
                initialized = false;
                Initialize(GameManager._gameManager);
            }
        }

        protected virtual void Initialize(GameManager gameManager)
        {
            // Unsubscribed so the initialization event triggers this panel only once.
            GameManager.onInitializationComplete -= Initialize;
            InitializeAsync();
        }

        private async Task InitializeAsync()
        {
            bool hasInternet = await Connectivity.CheckForInternetConnectionAsync();
            bool hasPlatform = Connectivity.PlatformConnectivity();
            // Either check failing hides the panel, which also disables its Update.
            if (!hasInternet || !hasPlatform)
            {
                SetState(false);
                return;
            }
            if (!GlobalTime.Initialized)
            {
                await GlobalTime.WaitForInitalization();
            }
            if (!GlobalTime.HasValue)
            {
                SetState(false);
                return;
            }

            periodicChallengesData = GameManager.GetPeriodicChallengesData();
            // The cast relies on the HasValue check above.
            periodicChallenge = periodicChallengesData.GetCurrentActiveChallenge((DateTime)GlobalTime.GetTime(), type);
            if (periodicChallenge == null)
            {
                SetState(false);
                return;
            }

            OnInitializationComplete();
            // Set only after all fields are filled, so Update never counts down with missing data.
            initialized = true;
        }

        protected virtual void OnInitializationComplete()
        {
            RequestAndUpdateTopPlayers();
            SetTitle();
            SetScreenshot();
            SetCountdown();
            SetState(true);
        }

        protected void OnLanguageChange()
        {
            SetTitle();
        }

        protected void SetTitle()
        {
            if (periodicChallenge == null || periodicChallengesData == null)
                return;

            titleTextField.text = periodicChallengesData.GetWeeklyTitleText(periodicChallenge.Number);
        }

        protected void SetScreenshot()
        {
            if(screenshot != null)
                screenshot.sprite = periodicChallenge.Screenshot;
        }

        protected void SetState(bool state)
        {
            // Deactivating the whole object stops Update and runs OnDisable, which removes the
            // language listener.
            gameObject.SetActive(state);
        }

        protected virtual void SetCountdown()
        {
            periodicChallenge.SetCurrentDateTime((DateTime)GlobalTime.GetTime());
            
            // More than one day remaining shows the localized days text; otherwise the full
            // remaining time is shown.
            if(periodicChallenge.RemainingDays > 1)
                countdownField.text = periodicChallengesData.GetRemainingDaysText(periodicChallenge.RemainingDays);
            else
                countdownField.text = periodicChallenge.FullRemainingTime;
        }

        private void SetTopPlayers(System.Collections.Generic.List<LeaderboardUserData> leaderboardUsers)
        {
            for (int i = 0; i < topPlayersConfigs.Length; i++)
            {
                if (i < leaderboardUsers.Count)
                {
                    TopPlayersConfig config = topPlayersConfigs[i];
                    // Ranks are 1-based, e.g. the first entry reads "1. name"; rows beyond the
                    // returned entries get dash placeholders.
                    config.Set((i + 1) + ". " + leaderboardUsers[i].username, leaderboardUsers[i].score + "");
                }
                else
                    topPlayersConfigs[i].Set((i + 1) + ".  - ", " - ");
            }
        }

        protected void RequestAndUpdateTopPlayers()
        {
            // The lookup is queued through SteamLeaderboard.AddRequest, and SetTopPlayers fills
            // the rows when the entries arrive.
            SteamLeaderboard.AddRequest(() =>
            {
                SteamLeaderboard.GetLeaderboardGlobalEntries(periodicChallenge.GetLeaderboardName(), topPlayersConfigs.Length, SetTopPlayers, true);
            });
        }

        protected void UpdateCountdown()
        {
            timer += Time.deltaTime;
            if (timer >= 1f)
            {
                // Keeps the fractional remainder so ticks stay one second apart on average.
                timer--;
                SetCountdown();
                // Runs after SetCountdown so it checks the freshly updated remaining time.
                CountDownDone();
            }
        }

        protected virtual void Update()
        {
            if (!initialized)
                return;

            UpdateCountdown();
        }

        private void CountDownDone()
        {
            // Only when days, hours, minutes and seconds are all zero or below is the current
            // challenge over, so initialization reruns to find the next one or hide the panel.
            if(periodicChallenge.RemainingDays <= 0 && periodicChallenge.RemainingHours <= 0 
                && periodicChallenge.RemainingMinutes <= 0 && periodicChallenge.RemainingSeconds <= 0)
            {
                TryInitialize();
            }
        }

        /// <summary>
        /// Players score UI element used in the leaderboard part of the challenge UI.
        /// </summary>
        [Serializable]
        public class TopPlayersConfig
        {
            [SerializeField]
            private TextMeshProUGUI nameField = null;
            [SerializeField]
            private TextMeshProUGUI scoreField = null;

            public void Set(string name, string score)
            {
                nameField.text = name;
                scoreField.text = score;
            }
        }
    }
}
