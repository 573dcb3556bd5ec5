/*
 * Counts merged buildings the local player has built in the current game, either summed over all
 * merged building types or for one configured type. In the single-type case it also adds that
 * type's name to the localization tags. Creation is decided by an active optional terra parameter
 * first, then by an active challenge map parameter, and otherwise by the base check. OnValidate
 * keeps the main parameter active and lets at most one of the two optional parameters stay active.
 */
using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Loca;
using UnityEngine;

namespace SelviNia.Objectives
{
    public class MergedBuildingCounter : ObjectiveCounter
    {
        [SerializeField] MergedBuildingCounterParameter mergedBuildingParameter;

        [SerializeField] TerraCounterParamter optionalTerraCounterParameter;

        [SerializeField] ChallengeMapCounterParameter optionalChallengeMapParameter;

        public override bool CanCreate()
        {
            if (Game.currentGame == null)
                return false;

            if (optionalTerraCounterParameter != null && optionalTerraCounterParameter.Active)
                return optionalTerraCounterParameter.CanCreate();

            if (optionalChallengeMapParameter != null && optionalChallengeMapParameter.Active)
                return optionalChallengeMapParameter.CanCreate();

            return base.CanCreate();
        }

        protected override int GetCurrentValue()
        {
            // Every option but Any is treated as a specific type.
            if (mergedBuildingParameter.GetOption == Option.Any)
            {
                return GetAllMergedBuildingsCount();
            }
            else
            {
                return GetSpecificMergedBuildingCount();
            }
        }

        int GetAllMergedBuildingsCount()
        {
            // Sums the count of every entry; for example, counts 2, 0 and 5 give 7. Without a game
            // or a local player the result is 0.
            int count = 0;

            if (Game.currentGame != null && Game.currentGame.localPlayer != null)
            {
                GameStats localPlayerStats = Game.currentGame.localPlayer.GetGameStats();

                for (int i = 0; i < localPlayerStats.builtMergedBuildings.Count; i++)
                {
                    count += localPlayerStats.builtMergedBuildings[i].count;
                }
            }

            return count;
        }

        private int GetSpecificMergedBuildingCount()
        {
            if (Game.currentGame != null && Game.currentGame.localPlayer != null)
            {
                GameStats localPlayerStats = Game.currentGame.localPlayer.GetGameStats();

                // Returns the count of the first entry whose type matches, and 0 when no entry
                // matches or no game or local player exists.
                for (int i = 0; i < localPlayerStats.builtMergedBuildings.Count; i++)
                {
                    if (localPlayerStats.builtMergedBuildings[i].buildingType == mergedBuildingParameter.GetMergedBuildingType)
                    {
                        return localPlayerStats.builtMergedBuildings[i].count;
                    }
                }
            }

            return 0;
        }

        private void OnValidate()
        {
            // Runs in the Unity editor when values change; the main parameter is forced active
            // since GetCurrentValue and GetLocaTags both read it on every call.
            if (mergedBuildingParameter != null && !mergedBuildingParameter.Active)
            {
                mergedBuildingParameter.Active = true;
            }

            // If both optional parameters are active, the terra one wins and the challenge map one
            // is switched off, which matches the order CanCreate checks them in.
            if (optionalTerraCounterParameter != null && optionalTerraCounterParameter.Active)
            {
                optionalChallengeMapParameter.Active = false;
            }
            else if (optionalChallengeMapParameter != null && optionalChallengeMapParameter.Active)
            {
                optionalTerraCounterParameter.Active = false;
            }
        }

        public override List<LocaTag> GetLocaTags()
        {
            List<LocaTag> allTags = base.GetLocaTags();

            if (mergedBuildingParameter.GetOption == Option.Specific)
            {
                // Only the specific option needs the building name in the text; the Any option
                // adds no tag.
                string mergedBuildingLoca = Configurations._configs.mergedBuildings.GetMergedBuildingByType(mergedBuildingParameter.GetMergedBuildingType).MergedBuildingLoca;
                allTags.Add(LocaTags.CreateLocaTagStyle(mergedBuildingLoca, LocaTagType.MergedBuildingName));
            }

            return allTags;
        }
    }
}
