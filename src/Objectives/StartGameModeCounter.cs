/*
 * Adds one step the first time its value is read and records the prior Progress in LastValue;
 * later reads return Progress unchanged. Creation depends only on the game mode parameter, and
 * Initialize returns itself without running base initialization.
 */
using SelviNia.Configs;

namespace SelviNia.Objectives
{
    public class StartGameModeCounter : ObjectiveCounter
    {
        [UnityEngine.SerializeField]
        GameModeCounterParameter gameModeCounterParameter;

        bool started;

        public override bool CanCreate()
        {
            return gameModeCounterParameter.CanCreate();
        }

        public override ObjectiveCounter Initialize()
        {
            return this;
        }

        protected override int GetCurrentValue()
        {
            if(!started)
            {
                started = true;
                LastValue = Progress;
                return Progress + 1;
            }

            return Progress;
        }
    }
}
