/*
 * Keeps a running tally of placed buildings whose points reach a configured quality, optionally
 * limited to one building type. Initialize seeds LastValue from the stored Progress and subscribes
 * to the current game's build and undo events. Each build that passes both filters adds one to
 * LastValue and Progress, and each matching undo takes one away. GetCurrentValue just returns that
 * tally, so the count lives only in these two fields between events. OnDestroy removes the same
 * two handlers.
 */
using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Loca;
using SelviNia.Utilities;
using UnityEngine;

namespace SelviNia.Objectives
{
    public class BuildingPointsQualityCounter : ObjectiveCounter
    {
        /// <summary>
        /// Minimum quality a placement must reach. UpdateProgress compares with &gt;=, so a
        /// placement counts when its quality sits at or after this member in enum order.
        /// </summary>
        [SerializeField] private PointsQuality quality = PointsQuality.All;
        [SerializeField] private TerraCounterParamter optionalTerraCounterParameter;
        [SerializeField] private ChallengeMapCounterParameter optionalChallengeMapParameter;
        /// <summary>
        /// None means buildings of every type count.
        /// </summary>
        [SerializeField] private BuildingType buildingType = BuildingType.None;

        public override ObjectiveCounter Initialize()
        {
            LastValue = Progress;

            if (Game.currentGame != null)
            {
                Game.currentGame.onPlayerBuildingBuilt += OnPlayerBuildingBuilt;
                Game.currentGame.onPlayerUndoBuilding += OnPlayerUndoBuilding;
            }
            return this;
        }

        private void OnDestroy()
        {
            if (Game.currentGame != null)
            {
                Game.currentGame.onPlayerBuildingBuilt -= OnPlayerBuildingBuilt;
                Game.currentGame.onPlayerUndoBuilding -= OnPlayerUndoBuilding;
            }
        }

        /// <summary>
        /// Needs base approval and a running game. If neither optional parameter is active, that is
        /// enough; otherwise at least one active parameter must itself allow creation.
        /// </summary>
        public override bool CanCreate()
        {
            if (!base.CanCreate() || Game.currentGame == null)
            {
                return false;
            }

            if (!optionalTerraCounterParameter.Active && !optionalChallengeMapParameter.Active)
            {
                return true;
            }

            if (optionalTerraCounterParameter.Active && optionalTerraCounterParameter.CanCreate())
            {
                return true;
            }
            if (optionalChallengeMapParameter.Active && optionalChallengeMapParameter.CanCreate())
            {
                return true;
            }

            return false;
        }

        protected override int GetCurrentValue()
        {
            return LastValue;
        }

        private void OnPlayerBuildingBuilt(Building building, int points)
        {
            UpdateProgress(building, points, true);
        }

        private void OnPlayerUndoBuilding(Building building, int points)
        {
            UpdateProgress(building, points, false);
        }

        /// <summary>
        /// The type filter and the quality threshold apply the same way to builds and undos, so an
        /// undo only removes a point that the matching build would have added. The building configs
        /// derive the quality from the points scored and the building's QualityPoints.
        /// </summary>
        private void UpdateProgress(Building building, int points, bool add)
        {
            if (buildingType == BuildingType.None || building.BuildingType == buildingType)
            {
                if (Configurations._configs.buildings.GetPointsQuality(points, building.QualityPoints) >= quality)
                {
                    if (add)
                    {
                        LastValue++;
                        Progress++;
                    }
                    else
                    {
                        LastValue--;
                        Progress--;
                    }
                }
            }
        }

        /// <summary>
        /// The building name tag is added only when a type filter is set; the quality text tag is
        /// always added.
        /// </summary>
        public override List<LocaTag> GetLocaTags()
        {
            List<LocaTag> tags = base.GetLocaTags();

            if (buildingType != BuildingType.None)
            {
                tags.Add(LocaTags.CreateLocaTagStyle(Configurations._configs.buildings.GetBuildingByType(buildingType).BuildingLoca, LocaTagType.BuildingText));
            }

            tags.Add(LocaTags.CreateLocaTagStyle(quality.ToLocaId(), LocaTagType.PointsQualityText));
            return tags;
        }
    }
}
