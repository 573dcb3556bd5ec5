/*
 * Reports how many buildings the local player has demolished, read from the player's game stats on
 * every GetCurrentValue call. The count is either a total or limited to one building type chosen
 * by the building parameter. CanCreate needs a running game and then defers to an active terra
 * parameter or the base class. GetLocaTags adds the building name when a specific type is set.
 */
using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Loca;

namespace SelviNia.Objectives
{
    public class DestroyBuildingCounter : ObjectiveCounter
    {
        #region VARIABLES
        [UnityEngine.SerializeField] private BuildingCounterParameter buildingCounterParameter;
        [UnityEngine.SerializeField] private TerraCounterParamter optionalTerraCounterParameter;
        #endregion
        #region CALCULATION
        public override bool CanCreate()
        {
            if (Game.currentGame == null)
            {
                return false;
            }

            // As in DemolishCounter, an active terra parameter decides alone.
            if (optionalTerraCounterParameter.Active)
            {
                return optionalTerraCounterParameter.CanCreate();
            }

            return base.CanCreate();
        }

        protected override int GetCurrentValue()
        {
            if(Game.currentGame == null)
            {
                return 0;
            }

            // Only Option.Specific narrows the count; every other option falls to the default
            // branch and sums all types.
            switch(buildingCounterParameter.GetOption)
            {
                default:
                    return GetAllDemolishedBuildings();
                case Option.Specific:
                    return GetSpecificDemolishedBuilding();
            }
        }

        /// <summary>
        /// Returns the count of the first entry with the wanted type, or 0 when that type was never
        /// demolished.
        /// </summary>
        private int GetSpecificDemolishedBuilding()
        {
            GameStats gameStats = Game.currentGame.localPlayer.GetGameStats();
            for (int i = 0; i < gameStats.demolishedBuildings.Count; i++)
            {
                if (gameStats.demolishedBuildings[i].buildingType == buildingCounterParameter.GetBuildingType)
                {
                    return gameStats.demolishedBuildings[i].count;
                }
            }
            return 0;
        }

        /// <summary>
        /// Example: entries with counts 2 and 3 give 5, and an empty list gives 0.
        /// </summary>
        private int GetAllDemolishedBuildings()
        {
            GameStats gameStats = Game.currentGame.localPlayer.GetGameStats();

            int count = 0;
            for (int i = 0; i < gameStats.demolishedBuildings.Count; i++)
            {
                count += gameStats.demolishedBuildings[i].count;
            }

            return count;
        }

        public override List<LocaTag> GetLocaTags()
        {
            List<LocaTag> tags = base.GetLocaTags();

            if (buildingCounterParameter.GetOption == Option.Specific)
            {
                string tag = Configurations._configs.buildings.GetBuildingByType(buildingCounterParameter.GetBuildingType).BuildingLoca;
                tags.Add(LocaTags.CreateLocaTagStyle(tag, LocaTagType.BuildingText));
            }

            return tags;
        }
        #endregion
    }
}
