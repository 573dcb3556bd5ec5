/*
 * Counts every completed terra map goal known to the global objective manager, and is created only
 * in the free game mode with a running game.
 */
using SelviNia.Gameplay;

namespace SelviNia.Objectives
{
    public class GlobalCompletedTerraMapGoalCounter : ObjectiveCounter
    {
        #region CALCULATION
        public override bool CanCreate()
        {
            if (Game.currentGame == null)
            {
                return false;
            }

            return GameData.loadedData.GetCurrentGameMode() == GameMode.Free;
        }

        protected override int GetCurrentValue()
        {
            return GlobalObjectiveManager.GetAllCompletedMapGoals().Count;
        }
        #endregion
    }
}
