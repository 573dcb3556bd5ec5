using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SelviNia.Connection;
using SelviNia.Loca;
using SelviNia.Settings;
using UnityEngine;

namespace SelviNia.Gameplay
{
    /// <summary>
    /// The periodic challenges system with handling the date-time of the challenge.
    /// Currently the only periodic challenge is the weekly one which is a week long active level specially designed and played by all the users.
    /// </summary>
    [CreateAssetMenu(fileName = "PeriodicChallenges", menuName = "SelviNia/Challenges/Periodic", order = 2)]
    public class PeriodicChallenges : ScriptableObject
    {
        public string RemainingTimeLocaID => remainingTimeLocaID;
        public string WeeklyTitleLocaID => weeklyTitleLocaID;
        public string WeeklyDescriptionLocaID_01 => weeklyDescriptionLocaID_01;

        [Header("Localization")]
        [SerializeField]
        private string remainingTimeLocaID = string.Empty;
        [SerializeField]
        private string remainingDaysLocaID = string.Empty;
        [SerializeField]
        private string weeklyTitleLocaID = string.Empty;
        [SerializeField]
        private string weeklyDescriptionLocaID_01 = string.Empty;
        [SerializeField]
        private string weeklyDesciptionLocaID_02 = string.Empty;

        [Header("Challenges")]
        [SerializeField]
        private List<WeeklyChallenge> weeklyChallenges = new List<WeeklyChallenge>();

        /// <summary>
        /// Built once on first use from weeklyChallenges; later edits to that list are not
        /// reflected.
        /// </summary>
        private List<PeriodicChallenge> allChallenges;

        /// <summary>
        /// Returns an active weekly challenge locally without checking for web connectivity for valid date.
        /// </summary>
        public WeeklyChallenge GetCurrentWeeklyChallengeLocal()
        {
            for (int i = 0; i < weeklyChallenges.Count; i++)
            {
                if (weeklyChallenges[i].IsActiveLocal())
                {
                    return weeklyChallenges[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Gets an active weekly challenge depending on the date-time and the given type.
        /// Is synchronous and ignores any web time-date.
        /// </summary>
        public PeriodicChallenge GetCurrentActiveChallenge(DateTime currentDateTime, PeriodicChallengeType type)
        {
            var periodicChallenges = GetPeriodicChallengesByType(type);
            for (int i = 0; i < periodicChallenges.Count; i++)
            {
                if (periodicChallenges[i].IsActive(currentDateTime))
                {
                    return periodicChallenges[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Gets an active weekly challenge and uses the date-time from the web to compare with the weekly challenges.
        /// </summary>
        public async Task<PeriodicChallenge> GetCurrentActiveChallengeAsync(PeriodicChallengeType type)
        {
            // A null web time yields null, the same result as no active challenge.
            var dateTime = await Connectivity.GetNistTimeAsync();
            var periodicChallenges = GetPeriodicChallengesByType(type);

            if (dateTime.HasValue)
            {
                for (int i = 0; i < periodicChallenges.Count; i++)
                {
                    if (periodicChallenges[i].IsActive(dateTime.Value))
                    {
                        return periodicChallenges[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Only the weekly challenge is available for now.
        /// </summary>
        public List<PeriodicChallenge> GetPeriodicChallengesByType(PeriodicChallengeType type)
        {
            switch (type)
            {
                case PeriodicChallengeType.Weekly:
                    // Returns a fresh list on each call. Any other type returns null, which
                    // callers iterate without checking.
                    return weeklyChallenges.ConvertAll(x => (PeriodicChallenge)x);
            }
            return null;
        }

        public PeriodicChallenge GetPeriodicChallenge(string id)
        {
            if (allChallenges == null)
            {
                allChallenges = new List<PeriodicChallenge>();
                allChallenges.AddRange(weeklyChallenges);
            }

            for (int i = 0; i < allChallenges.Count; i++)
            {
                if (allChallenges[i].ID == id)
                    return allChallenges[i];
            }
            return null;
        }

        /// <summary>
        /// Gets all periodic challenges for now only the weekly challenges.
        /// </summary>
        public List<PeriodicChallenge> GetPeriodicChallenges()
        {
            if (allChallenges == null)
            {
                allChallenges = new List<PeriodicChallenge>();
                allChallenges.AddRange(weeklyChallenges);
            }

            return allChallenges;
        }

        /// <summary>
        /// Gets an active weekly challenge and uses the date-time from the web to compare with the weekly challenges.
        /// </summary>
        public async Task<WeeklyChallenge> GetCurrentWeeklyChallengeAsync()
        {
            var dateTime = await Connectivity.GetNistTimeAsync();
            if (dateTime.HasValue)
            {
                for (int i = 0; i < weeklyChallenges.Count; i++)
                {
                    if (weeklyChallenges[i].IsActive(dateTime.Value))
                    {
                        return weeklyChallenges[i];
                    }
                }
            }
            return null;
        }

        public string GetRemainingDaysText(int days)
        {
            // Inserts the day count into the localized text for the current language;
            // GetWeeklyTitleText does the same with the challenge number.
            return LocaTags.ReplaceWithCustomText(LocaDB.Get(remainingDaysLocaID, CurrentSettings.currentLanguage), days.ToString());
        }

        public string GetWeeklyTitleText(int number)
        {
            return LocaTags.ReplaceWithCustomText(LocaDB.Get(weeklyTitleLocaID, CurrentSettings.currentLanguage), number.ToString());
        }
    }
}
