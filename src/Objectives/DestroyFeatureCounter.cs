/*
 * Reports how many map features the local player has destroyed, read from game stats on each
 * GetCurrentValue call. The count covers either all features or only the one set in the feature
 * parameter. CanCreate requires a running game, then lets an active terra parameter decide before
 * falling back to the base class.
 */
using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Loca;
using SelviNia.Utilities;

namespace SelviNia.Objectives
{
    public class DestroyFeatureCounter : ObjectiveCounter
    {
        #region VARIABLES
        [UnityEngine.SerializeField] private FeatureCounterParameter featureCounterParameter;
        [UnityEngine.SerializeField] private TerraCounterParamter optionalTerraCounterParameter;
        #endregion
        #region CALCULATION
        public override bool CanCreate()
        {
            if (Game.currentGame == null)
            {
                return false;
            }

            // The null check lets a missing parameter fall through to base.CanCreate.
            if (optionalTerraCounterParameter != null && optionalTerraCounterParameter.Active)
            {
                return optionalTerraCounterParameter.CanCreate();
            }

            return base.CanCreate();
        }

        protected override int GetCurrentValue()
        {
            if (Game.currentGame == null)
            {
                return 0;
            }

            // HexCellFeature.None acts as the wildcard for any feature; GetLocaTags likewise adds
            // a feature tag only for a concrete feature.
            if (featureCounterParameter.GetHexCellFeature == HexCellFeature.None)
            {
                return GetAny();
            }

            return GetSpecific();
        }

        /// <summary>
        /// A null stats list gives 0; otherwise the first entry with the configured feature gives
        /// the result.
        /// </summary>
        private int GetSpecific()
        {
            GameStats gameStats = Game.currentGame.localPlayer.GetGameStats();
            if (gameStats.destroyedFeatures != null)
            {
                for (int i = 0; i < gameStats.destroyedFeatures.Count; i++)
                {
                    if (featureCounterParameter.GetHexCellFeature == gameStats.destroyedFeatures[i].featureType)
                    {
                        return gameStats.destroyedFeatures[i].count;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Sums the counts over every entry, so entries of 1 and 4 give 5.
        /// </summary>
        private int GetAny()
        {
            GameStats gameStats = Game.currentGame.localPlayer.GetGameStats();

            int count = 0;

            if (gameStats.destroyedFeatures != null)
            {
                for (int i = 0; i < gameStats.destroyedFeatures.Count; i++)
                {
                    count += gameStats.destroyedFeatures[i].count;
                }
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
