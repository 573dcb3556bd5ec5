/*
 * Tracks destroyed map features for an objective, using the game-stats lookup: all features when
 * the parameter is None, otherwise just one. CanCreate requires a running game and, if a challenge
 * map parameter is active, that parameter's approval. Initialize finds the BaseObjective on the
 * same object and hooks its completion. Initialize must therefore run before the objective
 * completes for the state change in OnComplete to happen.
 */
using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.GameEvents;
using SelviNia.Loca;
using SelviNia.Utilities;

namespace SelviNia.Objectives
{
    public class DontDestroyFeatureCounter : ObjectiveCounter
    {
        #region VARIABLES
        [UnityEngine.SerializeField] private FeatureCounterParameter featureCounterParameter;
        [UnityEngine.SerializeField] private ChallengeMapCounterParameter challengeMapCounterParameter;

        /// <summary>
        /// Found in Initialize; OnComplete writes the objective's state through it.
        /// </summary>
        private BaseObjective baseObjective = null;
        #endregion
        #region CALCULATION
        public override bool CanCreate()
        {
            if (Game.currentGame == null)
            {
                return false;
            }

            if (challengeMapCounterParameter.Active)
            {
                return challengeMapCounterParameter.CanCreate();
            }

            return base.CanCreate();
        }

        public override ObjectiveCounter Initialize()
        {
            baseObjective = GetComponent<BaseObjective>();
            baseObjective.onComplete += OnComplete;
            return base.Initialize();
        }

        /// <summary>
        /// Runs on the owning objective's completion event and leaves its event state as
        /// WasObjective.
        /// </summary>
        private void OnComplete()
        {
            baseObjective.GameEventState = GameEventState.WasObjective;
        }

        protected override int GetCurrentValue()
        {
            if (Game.currentGame == null)
            {
                return 0;
            }

            if (featureCounterParameter.GetHexCellFeature == HexCellFeature.None)
            {
                return GetAny();
            }

            return GetSpecific();
        }

        /// <summary>
        /// Returns the count of the first matching entry, or 0 when the feature is absent from the
        /// stats.
        /// </summary>
        private int GetSpecific()
        {
            GameStats gameStats = Game.currentGame.localPlayer.GetGameStats();
            for (int i = 0; i < gameStats.destroyedFeatures.Count; i++)
            {
                if (featureCounterParameter.GetHexCellFeature == gameStats.destroyedFeatures[i].featureType)
                {
                    return gameStats.destroyedFeatures[i].count;
                }
            }
            return 0;
        }

        /// <summary>
        /// Total across all destroyed-feature entries; 0 when the list is empty.
        /// </summary>
        private int GetAny()
        {
            GameStats gameStats = Game.currentGame.localPlayer.GetGameStats();

            int count = 0;
            for (int i = 0; i < gameStats.destroyedFeatures.Count; i++)
            {
                count += gameStats.destroyedFeatures[i].count;
            }

            return count;
        }

        public override List<LocaTag> GetLocaTags()
        {
            List<LocaTag> tags = base.GetLocaTags();

            if (featureCounterParameter.GetHexCellFeature != HexCellFeature.None)
            {
                tags.Add(LocaTags.CreateLocaTagStyle(featureCounterParameter.GetHexCellFeature.ToLocaId(), LocaTagType.FeatureText));
            }

            return tags;
        }
        #endregion
    }
}
