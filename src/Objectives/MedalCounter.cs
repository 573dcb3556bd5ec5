/*
 * Counts the first time the local player's best medal value reaches a configured map ranking, read
 * from the current game's stats. Initialize seeds LastValue from the stored highest medal and
 * marks the ranking as reached if it already is. Because of that, GetCurrentValue adds one step
 * only on the first crossing. Creation is gated first by an active optional terra parameter, then
 * by an active challenge map parameter, and otherwise by the base check.
 */
using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Loca;
using SelviNia.Utilities;
using UnityEngine;

namespace SelviNia.Objectives
{
    public class MedalCounter : ObjectiveCounter
    {
        [SerializeField]
        MapRanking mapRanking;
        [SerializeField]
        bool keepLevelOne;

        [SerializeField] TerraCounterParamter optionalTerraCounterParameter;

        [SerializeField] ChallengeMapCounterParameter optionalChallengeMapParameter;

        bool reachedMedal;

        public override ObjectiveCounter Initialize()
        {
            LastValue = Game.currentGame.localPlayer.GetGameStats().highestMedalValue;
            // Compares against the enum's integer value; for example, a highest medal of 3 against
            // a ranking cast to 2 starts reachedMedal as true, so no step is added later.
            reachedMedal = LastValue >= (int)mapRanking;

            // Initialize returns itself without running base initialization.
            OnlyAdditive = true;

            return this;
        }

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
            // With keepLevelOne set, progress stays frozen at LastValue whenever the keep level is
            // above one.
            if (keepLevelOne && Game.currentGame.localPlayer.GetCurrentKeepLevel() > 1)
            {
                return LastValue;
            }
            else if (mapRanking == MapRanking.None)
            {
                // None is the lowest rank, so the raw highest medal value is returned instead of
                // a one-step increment.
                return Game.currentGame.localPlayer.GetGameStats().highestMedalValue;
            }
            else
            {
                int achievedMedalValue = Game.currentGame.localPlayer.GetGameStats().highestMedalValue;

                // Example: ranking value 3, LastValue 2 and a new highest medal of 3 returns 3
                // once and sets reachedMedal; later calls return LastValue again.
                if (!reachedMedal && achievedMedalValue >= (int)mapRanking)
                {
                    reachedMedal = true;
                    return LastValue + 1;
                }

                return LastValue;
            }
        }

        public override List<LocaTag> GetLocaTags()
        {
            List<LocaTag> allTags = base.GetLocaTags();
            allTags.Add(LocaTags.CreateLocaTagStyle(mapRanking.ToLocaId(), LocaTagType.TerraMedal));
            return allTags;
        }
    }
}
