/*
 * Counts highscore entries, terra and challenge, whose medal ranking is at least the configured
 * mapRanking. The count can be narrowed to the entries an active terra or challenge map parameter
 * accepts. Initialize fetches the shared highscore data, subscribes to its new-medal event to
 * refresh Progress, and sets Progress right away; ReachedCounter also recomputes before comparing.
 * ReachedValidation fetches the data itself, so it works even if Initialize has not run. OnDestroy
 * removes the medal subscription.
 */
using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Loca;
using SelviNia.Utilities;
using UnityEngine;
using UnityEngine.Events;

namespace SelviNia.Objectives
{
    public class HighscoreMedalCounter : ObjectiveCounter
    {
        #region VARIABLES
        [SerializeField] private MapRanking mapRanking = MapRanking.Bronze;
        [SerializeField] private TerraCounterParamter optionalTerraCounterParameter;
        [SerializeField] private ChallengeMapCounterParameter optionalChallengeMapParameter;

        private HighscoreData highscore;
        #endregion
        #region CALCULATION
        public override ObjectiveCounter Initialize()
        {
            highscore = GameManager.highscores;
            highscore.onAddNewMedal += OnAddNewMedal;
            Progress = GetCurrentValue();
            return base.Initialize();
        }

        private void OnDestroy()
        {
            highscore.onAddNewMedal -= OnAddNewMedal;
        }

        /// <summary>
        /// Without a running game the counter is always allowed. With one, an active terra
        /// parameter wins over an active challenge parameter, and otherwise base.CanCreate decides.
        /// </summary>
        public override bool CanCreate()
        {
            if (!Game.currentGame)
            {
                return true;
            }

            if (optionalTerraCounterParameter != null && optionalTerraCounterParameter.Active)
            {
                return optionalTerraCounterParameter.CanCreate();
            }

            if (optionalChallengeMapParameter != null && optionalChallengeMapParameter.Active)
            {
                return optionalChallengeMapParameter.CanCreate();
            }

            return base.CanCreate();
        }

        public override bool ReachedCounter()
        {
            Progress = GetCurrentValue();
            return Progress >= requiredAmount;
        }

        private void OnAddNewMedal()
        {
            Progress = GetCurrentValue();
        }

        /// <summary>
        /// Uses the same precedence as CanCreate: the terra filter first, then the challenge
        /// filter. With neither active, the unfiltered challenge and terra counts are added
        /// together.
        /// </summary>
        protected override int GetCurrentValue()
        {
            if (optionalTerraCounterParameter.Active)
            {
                return GetTerraCount(optionalTerraCounterParameter);
            }

            if (optionalChallengeMapParameter.Active)
            {
                return GetChallengeCount(optionalChallengeMapParameter);
            }

            return GetChallengeCount() + GetTerraCount();
        }

        /// <summary>
        /// A null parameter counts all challenge entries; otherwise only the entries the
        /// parameter's filter returns are counted. Rankings are compared as ints: if mapRanking
        /// casts to 2 and the entries cast to 1, 2 and 3, the count is 2.
        /// </summary>
        private int GetChallengeCount(ChallengeMapCounterParameter optionalChallengeMapParameter = null)
        {
            int count = 0;
            if(optionalChallengeMapParameter == null)
            {
                for (int i = 0; i < highscore.challengeDatas.Count; i++)
                {
                    if ((int)highscore.challengeDatas[i].ranking >= (int)mapRanking)
                    {
                        count++;
                    }
                }
            }
            else
            {
                List<ChallengeEntryData> datas = optionalChallengeMapParameter.GetFilteredChallengeDatas(highscore.challengeDatas);

                for (int i = 0; i < datas.Count; i++)
                {
                    if ((int)datas[i].ranking >= (int)mapRanking)
                    {
                        count++;
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Terra counterpart of GetChallengeCount, with the same null and threshold rules,
        /// filtering highscoreDatas through the terra parameter.
        /// </summary>
        private int GetTerraCount(TerraCounterParamter optionalTerraCounterParameter = null)
        {
            int count = 0;
            if (optionalTerraCounterParameter == null)
            {
                for (int i = 0; i < highscore.highscoreDatas.Count; i++)
                {
                    if ((int)highscore.highscoreDatas[i].ranking >= (int)mapRanking)
                    {
                        count++;
                    }
                }
            }
            else
            {
                List<HighscoreEntryData> datas = optionalTerraCounterParameter.GetFilteredChallengeDatas(highscore.highscoreDatas);

                for (int i = 0; i < datas.Count; i++)
                {
                    if ((int)datas[i].ranking >= (int)mapRanking)
                    {
                        count++;
                    }
                }
            }
            
            return count;
        }

        /// <summary>
        /// Returns false when no highscore data is loaded; otherwise returns whether the current
        /// count meets requiredAmount, without changing Progress.
        /// </summary>
        public override bool ReachedValidation()
        {
            highscore = GameManager.highscores;
            if (highscore != null)
            {
                if (GetCurrentValue() >= requiredAmount)
                {
                    return true;
                }
            }
            return false;
        }

        public override List<LocaTag> GetLocaTags()
        {
            List<LocaTag> tags = base.GetLocaTags();
            tags.Add(LocaTags.CreateLocaTagStyle(mapRanking.ToLocaId(), LocaTagType.MapRankingText));
            return tags;
        }
        #endregion
    }
}
