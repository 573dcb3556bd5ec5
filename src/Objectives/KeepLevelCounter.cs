/*
 * Measures the local player's keep level for objectives on terras that the terra parameter
 * accepts. Normally base.ReachedCounter does the comparison; in exact mode, Progress only ever
 * rises to the highest level seen.
 */
using SelviNia.Gameplay;

namespace SelviNia.Objectives
{
    public class KeepLevelCounter : ObjectiveCounter
    {
        #region VARIABLES
        [UnityEngine.SerializeField] private TerraCounterParamter terraCounterParamter;
        [UnityEngine.SerializeField, UnityEngine.Tooltip("When a meta objective should track the specific keep level rather than increasing the counter every time the keep is leveled")]
        private bool exactKeepLevel = false;
        #endregion
        #region CALCULATION
        public override bool CanCreate()
        {
            if (Game.currentGame == null)
            {
                return false;
            }

            return terraCounterParamter.CanCreate();
        }

        protected override int GetCurrentValue()
        {
            if(Game.currentGame == null)
            {
                return 0;
            }

            int level = Game.currentGame.localPlayer.GetCurrentKeepLevel();

            // Negative levels are reported as 0.
            if(level >= 0)
            {
                return level;
            }

            return 0;
        }

        /// <summary>
        /// In exact mode Progress keeps its maximum: with Progress 3 and the keep now at level 2 it
        /// stays 3, and at level 4 it becomes 4.
        /// </summary>
        public override bool ReachedCounter()
        {
            if (exactKeepLevel)
            {
                int count = GetCurrentValue();
                Progress = (count > Progress) ? count : Progress;
                return Progress >= requiredAmount;
            }
            return base.ReachedCounter();
        }
        #endregion
    }
}
