/*
 * Start screen for a periodic challenge. Once initialization completes, it fills in the
 * description, the personal best with its coin display, and the remaining-time label. It refreshes
 * the leaderboard both on enable and on initialization. The countdown pulls the time from
 * GlobalTime into the challenge before reading the remaining time, and the start action hands off
 * to the challenge's own LoadMap.
 */
using SelviNia.Configs;
using SelviNia.Loca;
using SelviNia.Utilities;
using UnityEngine;
using TMPro;
using SelviNia.Leaderboards;

namespace SelviNia.Gameplay
{
    public class PeriodicChallengeStartPanel : PeriodicChallengePanel
    {
        //--- Weekly Start Panel ---------------------------------------------

        [Header("Weekly Start Panel")]
        [SerializeField] private TMPLocalization remainingTimeLocaField;
        [SerializeField] private TextMeshProUGUI daysField;
        [SerializeField] private TMPLocalization descriptionLocaField;
        [SerializeField] private TextMeshProUGUI personalBestScoreField;
        [SerializeField] private GameObject[] coins;
        [SerializeField] private SteamLeaderboardReader steamLeaderboardReader;

        //--- Initialization -------------------------------------------------

        protected override void OnEnable()
        {
            base.OnEnable();
            // The challenge may not be assigned yet when the panel is enabled, and
            // UpdateLeaderboard guards against that.
            UpdateLeaderboard();
        }

        protected override void OnInitializationComplete()
        {
            base.OnInitializationComplete();

            SetDescription();
            SetCoinsAndPbs();
            SetRemainingTimeLocaID();
            UpdateLeaderboard();
        }

        private void SetCoinsAndPbs()
        {
            // The personal best is looked up by challenge ID in saved progression.
            int personalBestScore = MetaProgression.GetData.PeriodicChallengeData.GetScore(periodicChallenge.ID);
            personalBestScoreField.text = personalBestScore.ToString();

            MapRanking ranking = periodicChallenge.GetMapRanking(personalBestScore);

            for (int index = 0; index < coins.Length; index++)
            {
                // This lights the first N coins, where N is the ranking's integer value; a ranking
                // that casts to 2 turns on coins 0 and 1 and hides the rest.
                if (index < (int)ranking)
                    coins[index].SetActive(true);
                else
                    coins[index].SetActive(false);
            }
        }

        private void UpdateLeaderboard()
        {
            if(periodicChallenge is not null)
            {
                steamLeaderboardReader.UpdateElements(periodicChallenge.GetLeaderboardName());
            }
        }

        private void SetDescription()
        {
            descriptionLocaField.SetLoca(periodicChallengesData.WeeklyDescriptionLocaID_01);
        }
        private void SetRemainingTimeLocaID()
        {
            remainingTimeLocaField.SetLoca(periodicChallengesData.RemainingTimeLocaID);
        }

        //--- Countdown ---------------------------------------------------

        protected override void SetCountdown()
        {
            // The remaining values depend on the challenge's stored current time, so it must be
            // set before RemainingDays is read.
            periodicChallenge.SetCurrentDateTime((System.DateTime)GlobalTime.GetTime());
            int remainingDays = periodicChallenge.RemainingDays;

            // From two days remaining, the day count sits in its own field and the clock drops the
            // days. Below that, days are folded into the hours, so 1 day 5 h 3 min shows as
            // 29:03:00.
            if (remainingDays >= 2)
            {
                daysField.text = periodicChallengesData.GetRemainingDaysText(remainingDays) + ",";
                countdownField.text = periodicChallenge.RemainingTime;
            }
            else
            {
                countdownField.text = periodicChallenge.FullRemainingTime;

                // Nothing in this panel turns the field back on.
                if (daysField.gameObject.activeSelf)
                    daysField.gameObject.SetActive(false);
            }  
        }

        //--- Start ---------------------------------------------------

        public void StartMap()
        {
            periodicChallenge.LoadMap();
        }
    }
}
