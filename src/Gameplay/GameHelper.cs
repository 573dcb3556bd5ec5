/*
 * Static gameplay helpers. Most methods pass level, tier, keep-upgrade and deck-threshold queries
 * to Game.currentGame.currentMapInfo, and return a neutral fallback when no game or map info is
 * loaded. Others split enum values at the numeric boundary of 100, pick or step rotations counted
 * in 30 degree units, and build one PlayerData for each player connected through
 * NetworkManager._networkManager. The class holds no state of its own; it reads the shared
 * Game.currentGame, GameData.loadedData and network manager singletons at call time.
 */
using System;
using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.Networking;
using UnityEngine;

namespace SelviNia.Gameplay
{
    public static class GameHelper
    {
        public static int GetLevelFromPoints_WrongCalc(int points)
        {
            // The same null guard is used by every map-info wrapper down to the keep-upgrade
            // queries; here the fallback is 0, so a caller cannot tell a real level 0 from a
            // missing game.
            if (Game.currentGame != null && Game.currentGame.currentMapInfo != null)
            {
                return Game.currentGame.currentMapInfo.GetLevelFromPoints_WrongCalc(points);
            }
            else
            {
                return 0;
            }
        }

        public static MapTier GetMapTierByType(TierType tier)
        {
            if (Game.currentGame != null && Game.currentGame.currentMapInfo != null)
            {
                return Game.currentGame.currentMapInfo.GetMapTierByType(tier);
            }
            else
            {
                // Without map info the result is the default value of MapTier, not a lookup
                // result.
                return default(MapTier);
            }
        }

        public static MapTier GetCurrentReachedTierFromPoints(int points)
        {
            if (Game.currentGame != null && Game.currentGame.currentMapInfo != null)
            {
                return Game.currentGame.currentMapInfo.GetCurrentReachedTierFromPoints(points);
            }
            else
            {
                return default(MapTier);
            }
        }

        public static MapTier GetCurrentTargetTierFromPoints(int points)
        {
            if (Game.currentGame != null && Game.currentGame.currentMapInfo != null)
            {
                return Game.currentGame.currentMapInfo.GetCurrentTargetTierFromPoints(points);
            }
            else
            {
                return default(MapTier);
            }
        }

        public static List<MapTier> GetAllReachedMapTiersFromPoints(int points)
        {
            if (Game.currentGame != null && Game.currentGame.currentMapInfo != null)
            {
                return Game.currentGame.currentMapInfo.GetAllReachedMapTiersFromPoints(points);
            }
            else
            {
                // The list fallbacks hand back a new empty list on each call, so callers can
                // iterate without a null check.
                return new List<MapTier>();
            }
        }

        public static List<MapTier> GetAllReachedMapTiersFromCurrentTier(TierType tier)
        {
            if (Game.currentGame != null && Game.currentGame.currentMapInfo != null)
            {
                // This passes the TierType straight to a map-info overload of
                // GetAllReachedMapTiersFromPoints.
                return Game.currentGame.currentMapInfo.GetAllReachedMapTiersFromPoints(tier);
            }
            else
            {
                return new List<MapTier>();
            }
        }

        public static List<KeepUpgradeStep> GetKeepUpgradeStepsWihtinPointsRange(int points)
        {
            if (Game.currentGame != null && Game.currentGame.currentMapInfo != null)
            {
                return Game.currentGame.currentMapInfo.GetKeepUpgradeStepsWihtinPointsRange(points);
            }
            else
            {
                return new List<KeepUpgradeStep>();
            }
        }

        public static List<KeepUpgradeStep> GetKeepUpgradeStepsWihtinCurrentTierRange(TierType tier)
        {
            if (Game.currentGame != null && Game.currentGame.currentMapInfo != null)
            {
                return Game.currentGame.currentMapInfo.GetKeepUpgradeStepsWihtinCurrentTierRange(tier);
            }
            else
            {
                return new List<KeepUpgradeStep>();
            }
        }

        public static int GetDeckThreshholdForLevel(int level)
        {
            // Unlike the wrappers above, this and GetDeckBudgetForLevel read currentMapInfo
            // without a guard, so a current game with map info must exist before calling.
            return Game.currentGame.currentMapInfo.GetDeckThreshholdForLevel(level);
        }

        public static int GetDeckBudgetForLevel(int level)
        {
            return Game.currentGame.currentMapInfo.GetDeckBudgetForLevel(level);
        }

        public static float CalculateHighestDeckProgress(int points)
        {
            // In Challenge mode deck progress is always reported as 0, before map info is
            // consulted.
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Challenge)
            {
                return 0;
            }

            return Game.currentGame.currentMapInfo.CalculateHighestDeckProgress(points);
        }

        /// <summary>
        /// Computes the fraction of the way from the previous deck threshold to the current one.
        /// For example, points 150, previous 100 and current 200 give 50 / 100 = 0.5. Points 80
        /// give -0.2, which is clamped to 0, and points 260 clamp to 1.
        /// </summary>
        public static float CalculateHighestDeckProgress(int points, int currentDeckThreshhold, int previousDeckThreshhold)
        {
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Challenge)
            {
                return 0;
            }

            float progress = 0.0f;
            // Negative points skip the calculation and report 0 progress.
            if (points >= 0)
            {
                int requiredTileset = currentDeckThreshhold - previousDeckThreshhold;
                int multipliedPoints = points - previousDeckThreshhold;

                // Equal thresholds would divide by zero, so progress stays 0 in that case.
                if (requiredTileset != 0)
                {
                    progress = (float)multipliedPoints / (float)requiredTileset;
                    progress = Mathf.Clamp(progress, 0, 1);
                }
            }

            return progress;
        }

        /// <summary>
        /// Features valued below 100 count as plain features, and the blocker list below takes
        /// those above 99. None passes both filters, so it appears in both lists.
        /// </summary>
        public static List<HexCellFeature> GetHexCellFeatureEnums()
        {
            List<HexCellFeature> hexCellFeatures = new List<HexCellFeature>();

            foreach (HexCellFeature feature in Enum.GetValues(typeof(HexCellFeature)))
            {
                if (feature == HexCellFeature.None || (int)feature < 100)
                {
                    hexCellFeatures.Add(feature);
                }
            }

            return hexCellFeatures;
        }

        public static List<HexCellBiome> GetHexCellBiomeEnums()
        {
            List<HexCellBiome> hexCellBiomes = new List<HexCellBiome>();

            // Biomes use the same below-100 rule as features; None is always kept.
            foreach (HexCellBiome feature in Enum.GetValues(typeof(HexCellBiome)))
            {
                if (feature == HexCellBiome.None || (int)feature < 100)
                {
                    hexCellBiomes.Add(feature);
                }
            }

            return hexCellBiomes;
        }

        public static List<HexCellFeature> GetHexCellBlockerEnums()
        {
            List<HexCellFeature> hexCellBlockers = new List<HexCellFeature>();

            foreach (HexCellFeature blocker in Enum.GetValues(typeof(HexCellFeature)))
            {
                if (blocker == HexCellFeature.None || (int)blocker > 99)
                {
                    hexCellBlockers.Add(blocker);
                }
            }

            return hexCellBlockers;
        }

        public static Rotation GetRandomRotation(RotationStep? buildingRotationStep)
        {
            // With no step, or a step value not handled below, the rotation stays Unrotated.
            Rotation rotation = Rotation.Unrotated;

            if (buildingRotationStep.HasValue)
            {
                switch (buildingRotationStep.Value)
                {
                    case RotationStep.R60:
                        // Each step's random index is scaled by that step's size in 30 degree
                        // units: 2 for 60 degrees, 3 for 90 and 4 for 120. The result therefore
                        // always lands on a multiple of the step.
                        rotation = (Rotation)(SelviNia.Utilities.Helper.RandomRange(0, 6) * 2);
                        break;
                    case RotationStep.R90:
                        rotation = (Rotation)(SelviNia.Utilities.Helper.RandomRange(0, 4) * 3);
                        break;
                    case RotationStep.R120:
                        rotation = (Rotation)(SelviNia.Utilities.Helper.RandomRange(0, 3) * 4);
                        break;
                }
            }

            return rotation;
        }

        /// <summary>
        /// Moves currentRotation by direction steps of the building's rotation step. A positive
        /// direction adds units and a negative one subtracts them, so R90 with direction 1 from
        /// Unrotated gives 3.
        /// </summary>
        public static Rotation GetRotatedRotation(Rotation currentRotation, int direction, RotationStep buildingRotationStep)
        {
            int multiplicant = 0;

            // A step value not listed leaves multiplicant at 0, so the rotation is only reduced
            // modulo 12 and is not turned.
            switch (buildingRotationStep)
            {
                case RotationStep.R60:
                    multiplicant = 2;
                    break;
                case RotationStep.R90:
                    multiplicant = 3;
                    break;
                case RotationStep.R120:
                    multiplicant = 4;
                    break;
            }

            // Adding 12 before the modulo keeps the sum non-negative for a single backward step,
            // since C# % keeps the sign of the left operand: from Unrotated turning back one 60 degree
            // step gives (0 + 12 - 2) % 12 = 10. A direction below -12 / multiplicant can still
            // produce a negative value.
            Rotation rotation = (Rotation)(((int)currentRotation + 12 + (direction * multiplicant)) % 12);
            return rotation;
        }

        public static int GetDegreeFromRotation(Rotation rotation)
        {
            // One Rotation unit is 30 degrees, so a value of 3 gives 90 and 10 gives 300.
            return (int)rotation * 30;
        }

        public static Color RandomColor()
        {
            // The channels of a random colour are fed back to HSVToRGB as hue, saturation and
            // value, and its RGB result is returned.
            Color randColor = UnityEngine.Random.ColorHSV();
            return Color.HSVToRGB(randColor.r, randColor.g, randColor.b);
        }

        /// <summary>
        /// Collects a PlayerData for each entry in connectedPlayers, in the order the collection
        /// enumerates them; with no connected players the list is empty.
        /// </summary>
        public static List<PlayerData> GetPlayerDatas()
        {
            List<PlayerData> playerDatas = new List<PlayerData>();

            foreach (SelviNia.Networking.NetworkPlayer player in SelviNia.Networking.NetworkManager._networkManager.connectedPlayers)
            {
                // Each value is read from the player's getters when this call runs. The order of
                // the constructor arguments must match the PlayerData constructor's parameter
                // order.
                playerDatas.Add(new PlayerData(player.GetPlayerId(), player.GetCurrentPoints(), player.GetPreviousDeckThreshhold(), player.GetCurrentDeckThreshhold(), player.GetCurrentLevel(), player.GetCurrentKeepLevel(), player.GetPreviousKeepLevel(), player.GetCurrentSelectableBuildings(), player.GetCurrentSelectableExtraCards(), player.GetCurrentSelectableDeckTypes(), player.GetCurrentSelectableExtraCardStacks(), player.GetGameOverState(), player.HasDeckChoice(), player.GetUnlockedDecks(), player.GetDeckLevels(), player.GetNewlyUnlockedBuildings(), player.GetNewlyUnlockedDecks(), player.GetGameStats(), player.GetNotificationEntryData(), player.GetDeckDeterministics(), player.GetBuildingDeterministics(), player.GetDeckBudgetDeterministics(), player.GetExtraCategoryDeterministics(), player.GetExtraDeterministics(), player.GetObjectives()));
            }

            return playerDatas;
        }
    }
}
