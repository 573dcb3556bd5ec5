/*
 * Hidden meta objective keyed to a GlobalStatType. LateInitialize sets the required amount after
 * base.LateInitialize runs, so the 999999999 target overrides whatever the base set.
 */
using SelviNia.Configs;

namespace SelviNia.Objectives
{
    public class GlobalStatObjective : MetaObjective
    {
        public GlobalStatType GlobalStatType => globalStatType;

        [UnityEngine.SerializeField] private GlobalStatType globalStatType;

        protected override void LateInitialize()
        {
            DisplayObjective = false;

            base.LateInitialize();

            objectiveCounter.RequiredAmount = 999999999;
        }

        public override bool CanCreateEvent() { return base.CanCreateEvent(); }
    }
}
