/*
 * Turns the local player's built-building statistics into objective progress, either for all
 * building types or for one configured type. The parameter's flags choose the measure: placed
 * count, summed overall points, or highest points. With UseHighestPoints, ReachedCounter keeps
 * Progress as a high-water mark, so a lower later reading never reduces it. An active optional
 * terra map parameter replaces the base creation check. The specific option adds the building's
 * name to the localization tags.
 */
using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Loca;
using SelviNia.Utilities;
using UnityEngine;

namespace SelviNia.Objectives
{
    public class PlaceBuildingCounter : ObjectiveCounter
    {
        [SerializeField]
        BuildingCounterParameter buildingCounterParameter;

        [SerializeField] TerraCounterParamter optionalTerraMapParameter;

        public override bool CanCreate()
        {
            if (Game.currentGame == null)
                return false;

            if (optionalTerraMapParameter != null && optionalTerraMapParameter.Active)
                return optionalTerraMapParameter.CanCreate();
            
            return base.CanCreate();
        }

        protected override int GetCurrentValue()
        {
            if (Game.currentGame == null)
                return 0;

            if (buildingCounterParameter.GetOption == Option.Any)
            {
                return GetAllBuildingPoints();
            }
            else
            {
                return GetSpecificBuildingPoints();
            }
        }

        public override bool ReachedCounter()
        {
            // Progress is raised only when the current reading is higher; for example, Progress 12
            // and a reading of 9 leave 12, which is then compared against RequiredAmount.
            if (buildingCounterParameter.UseHighestPoints)
            {
                int currentValue = GetCurrentValue();

                if (GetCurrentValue() > Progress)
                {
                    Progress = currentValue;
                }

                return Progress >= RequiredAmount;
            }

            return base.ReachedCounter();
        }

        int GetSpecificBuildingPoints()
        {
            GameStats localPlayerStats = Game.currentGame.localPlayer.GetGameStats();

            if (localPlayerStats.builtBuildings.Count == 0)
            {
                return 0;
            }

            // Only the first matching entry is used. Overall points take precedence over highest
            // points, and the count is the fallback when neither flag is set; UseCountAsPoints is
            // not consulted here.
            for (int i = 0; i < localPlayerStats.builtBuildings.Count; i++)
            {
                if (localPlayerStats.builtBuildings[i].buildingType == buildingCounterParameter.GetBuildingType)
                {
                    if (buildingCounterParameter.UseOverallPoints)
                    {
                        return localPlayerStats.builtBuildings[i].overallPoints;
                    }
                    else if (buildingCounterParameter.UseHighestPoints)
                    {
                        return localPlayerStats.builtBuildings[i].highestPoints;
                    }
                    else
                    {
                        return localPlayerStats.builtBuildings[i].count;
                    }
                }
            }

            return 0;
        }

        int GetAllBuildingPoints()
        {
            GameStats localPlayerStats = Game.currentGame.localPlayer.GetGameStats();

            // A null or empty list yields 0 before any flag is read.
            if (localPlayerStats.builtBuildings == null || localPlayerStats.builtBuildings.Count == 0)
            {
                return 0;
            }

            int newProgress = 0;

            // The flags are checked in this order: count, then overall points, then highest
            // points.
            if (buildingCounterParameter.UseCountAsPoints)
            {
                for (int i = 0; i < localPlayerStats.builtBuildings.Count; i++)
                {
                    newProgress += localPlayerStats.builtBuildings[i].count;
                }

                return newProgress;
            }
            else if (buildingCounterParameter.UseOverallPoints)
            {
                for (int i = 0; i < localPlayerStats.builtBuildings.Count; i++)
                {
                    newProgress += localPlayerStats.builtBuildings[i].overallPoints;
                }

                return newProgress;
            }
            else
            {
                newProgress = 0;
                // Takes the single largest value rather than a sum; for example, highest points of
                // 5, 9 and 7 give 9. Values at or below 0 leave the result at 0.
                for (int i = 0; i < localPlayerStats.builtBuildings.Count; i++)
                {
                    if (localPlayerStats.builtBuildings[i].highestPoints > newProgress)
                    {
                        newProgress = localPlayerStats.builtBuildings[i].highestPoints;
                    }
                }

                return newProgress;
            }
        }

        public override List<LocaTag> GetLocaTags()
        {
            List<LocaTag> allTags = base.GetLocaTags();

            // The Any option adds no building name tag.
            if (buildingCounterParameter.GetOption == Option.Specific)
            {
                string buildingLoca = Configurations._configs.buildings.GetBuildingByType(buildingCounterParameter.GetBuildingType).BuildingLoca;
                allTags.Add(LocaTags.CreateLocaTagStyle(buildingLoca, LocaTagType.BuildingName));
            }

            return allTags;
        }
    }
}
