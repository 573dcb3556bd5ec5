/*
 * Reports the player profile's overall level from meta progression as the counter value, after
 * raising Progress to LastValue if it had fallen below it.
 */
using SelviNia.Gameplay;

namespace SelviNia.Objectives
{
    public class PlayerLevelCounter : ObjectiveCounter
    {
        protected override int GetCurrentValue()
        {
            if(Progress < LastValue)
            {
                Progress = LastValue;
            }

            return MetaProgression.GetPlayerProfileData().OverallLevel;
        }
    }
}
