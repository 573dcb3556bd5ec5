using SelviNia.GameEvents;
using SelviNia.Gameplay;
using UnityEngine;

namespace SelviNia.Objectives
{
    /// <summary>
    /// Shown only in Challenge mode when the challenge parameter is active, otherwise only in
    /// Free mode when the terra parameter accepts the loaded map.
    /// </summary>
    public class DescriptiveMapGoalObjective : DisplayedObjective, ICanCreateGameEvent
    {
        [SerializeField] private ChallengeMapCounterParameter challengeMapParameter;
        [SerializeField] protected TerraCounterParamter terraCounterParamter;

        public override void Initialize()
        {
            DisplayObjective = true;

            base.Initialize();
        }

        public bool CanCreate()
        {
            // The challenge parameter takes precedence; the terra parameter is consulted only when
            // it is inactive.
            if (challengeMapParameter.Active)
            {
                return challengeMapParameter.CanCreate();
            }         
            return terraCounterParamter.CanCreate();
        }
    }
}
