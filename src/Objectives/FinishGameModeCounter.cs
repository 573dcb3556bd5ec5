/*
 * Completes once the local player's game ends in one of the listed game-over states, by reporting
 * Progress plus one a single time. Initialize only returns the instance and subscribes to nothing.
 */
using SelviNia.Gameplay;
using System.Collections.Generic;

namespace SelviNia.Objectives
{
    public class FinishGameModeCounter : ObjectiveCounter
    {
        #region VARIABLES
        [UnityEngine.SerializeField]
        private GameModeCounterParameter gameModeCounterParameter;
        [UnityEngine.SerializeField]
        private List<GameOverState> gameOverStates;

        private bool finished = false;
        #endregion
        #region CALCULATION
        /// <summary>
        /// Supplies MPGameOver and MPMapFull as the default list; Unity replaces it with serialized
        /// data when the component is loaded.
        /// </summary>
        public FinishGameModeCounter()
        {
            gameOverStates = new List<GameOverState>() { GameOverState.MPGameOver, GameOverState.MPMapFull};
        }

        public override bool CanCreate()
        {
            return gameModeCounterParameter.CanCreate();
        }

        public override ObjectiveCounter Initialize()
        {
            return this;
        }

        /// <summary>
        /// The finished flag makes the extra one appear only once: with Progress 0, the first
        /// matching call returns 1, and later calls return Progress as it stands. LastValue records
        /// Progress as it was before this call.
        /// </summary>
        protected override int GetCurrentValue()
        {
            if (!finished && gameOverStates.Contains(Game.currentGame.localPlayer.GetGameOverState()))
            {
                finished = true;
                LastValue = Progress;
                return Progress + 1;
            }

            LastValue = Progress;
            return Progress;
        }
        #endregion
    }
}
