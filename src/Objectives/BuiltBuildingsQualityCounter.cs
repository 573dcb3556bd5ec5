/*
 * Checks the local player's game stats for how many buildings reached a configured points quality.
 * In all-same-quality mode it checks instead that every building has that quality and the player's
 * points reach a configured tier. Initialize caches the local player. CanCreate rules out scenario
 * terras, sandbox or co-op where flagged, and terras that no parameter accepts. ReachedCounter
 * first refreshes Progress through GetCurrentValue, which also recounts otherQualityCount as a
 * side effect; only then does the tier check read that count, so the two steps must stay in this
 * order.
 */
using MyBox;
using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Loca;
using SelviNia.Networking;
using SelviNia.Utilities;
using UnityEngine;

namespace SelviNia.Objectives
{
    public class BuiltBuildingsQualityCounter : ObjectiveCounter
    {
        [SerializeField] private PointsQuality quality = PointsQuality.All;
        [ConditionalField(nameof(allBuildingsSameQuality)), SerializeField, Tooltip("The ranking this counter in all same quality mode will complete at.")]
        private TierType tier = TierType.Twilight;
        [Header("Works only for free terras with tiers!")]
        [SerializeField] private TerraCounterParamter[] terraCounterParameter = null;
        /// <summary>
        /// When set, requiredAmount is ignored and completion depends only on
        /// AllBuiltBuildingsOnSameTierAndWon.
        /// </summary>
        [SerializeField, Tooltip("Ignore amount and check all buildings.")] private bool allBuildingsSameQuality = false;

        /// <summary>
        /// Sum of the counts of every quality entry other than quality. It is rebuilt on each
        /// GetBuildingQualityByPointsQuality call that finds stats.
        /// </summary>
        private int otherQualityCount = 0;
        private int qualityCountCorrection = 0;
        private NetworkPlayer localPlayer;

        public override ObjectiveCounter Initialize()
        {
            if (Game.currentGame != null)
            {
                localPlayer = Game.currentGame.localPlayer;
            }

            return base.Initialize();
        }

        public override bool CanCreate()
        {
            if (Game.currentGame == null)
            {
                return false;
            }

            if (Game.currentGame.currentMapInfo != null && Game.currentGame.currentMapInfo.IsScenarioTerra)
            {
                return false;
            }

            if (dontUseInSandbox && GameData.loadedData.GetCurrentGameMode() == GameMode.Sandbox)
            {
                return false;
            }

            if (dontUseInMultiplayer && GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
            {
                return false;
            }

            // With no parameters configured, any game that got this far passes; otherwise one
            // accepting parameter is enough.
            if (terraCounterParameter == null || terraCounterParameter.Length == 0)
            {
                return true;
            }

            for (int i = 0; i < terraCounterParameter.Length; i++)
            {
                if (terraCounterParameter[i].CanCreate())
                {
                    return true;
                }
            }

            return false;
        }

        protected override int GetCurrentValue()
        {
            // Without a running game, the last stored Progress is kept.
            if (Game.currentGame == null)
            {
                return Progress;
            }

            return GetBuildingQualityByPointsQuality(localPlayer.GetGameStats()).count;
        }

        public override bool ReachedCounter()
        {
            Progress = GetCurrentValue();

            if (allBuildingsSameQuality)
            {
                return AllBuiltBuildingsOnSameTierAndWon();
            }

            return Progress >= requiredAmount;
        }

        /// <summary>
        /// Fails as soon as any building of another quality exists. Example: a matching entry of
        /// count 5 and other entries of 1 and 2 give otherQualityCount 3, so the result is false
        /// whatever the tier.
        /// </summary>
        private bool AllBuiltBuildingsOnSameTierAndWon()
        {
            if ((otherQualityCount + qualityCountCorrection) > 0)
            {
                return false;
            }

            TierType currentReachedTier = GameHelper.GetCurrentReachedTierFromPoints(localPlayer.GetCurrentPoints()).tierType;
            return currentReachedTier == tier;
        }

        /// <summary>
        /// Returns the last entry whose quality equals the configured one, or an empty
        /// BuildingQuality when none matches. When the list is null it returns early, and
        /// otherQualityCount keeps its previous value.
        /// </summary>
        private BuildingQuality GetBuildingQualityByPointsQuality(GameStats gameStats)
        {
            if (gameStats.buildingQualities == null)
            {
                return new BuildingQuality();
            }

            otherQualityCount = 0;
            BuildingQuality currentQuality = new BuildingQuality();

            for (int i = 0; i < gameStats.buildingQualities.Count; i++)
            {
                if (gameStats.buildingQualities[i].quality == quality)
                {
                    currentQuality = gameStats.buildingQualities[i];
                }
                else
                {
                    otherQualityCount += gameStats.buildingQualities[i].count;
                }
            }

            return currentQuality;
        }

        public override List<LocaTag> GetLocaTags()
        {
            List<LocaTag> tags = base.GetLocaTags();
            tags.Add(LocaTags.CreateLocaTagStyle(quality.ToLocaId(), LocaTagType.PointsQualityText));
            tags.Add(LocaTags.CreateLocaTagStyle(Configurations._configs.tiers.GetTierByType(tier).TierLoca, LocaTagType.TierText));
            return tags;
        }
    }
}
