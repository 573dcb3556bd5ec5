using UnityEngine;

namespace SelviNia.Gameplay
{
    /// <summary>
    /// The news panel where users can see the news about the periodic challenges.
    /// </summary>
    public class PeriodicChallengeNewsPanel : PeriodicChallengePanel
    {
        protected override void Awake()
        {
            // Hidden until initialization succeeds; the base class calls SetState(true) only when
            // a challenge is active.
            SetState(false);

            base.Awake();
        }

        protected override void OnInitializationComplete()
        {
            base.OnInitializationComplete();
        }
    }
}
