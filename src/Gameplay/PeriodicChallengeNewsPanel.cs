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
            // a challenge is active. Hidden, the panel gets no OnEnable, so a panel created after
            // the game manager's initialization starts it here.
            SetState(false);

            base.Awake();
            if (GameManager._gameManager != null)
                Initialize(GameManager._gameManager);
        }

        protected override void OnInitializationComplete()
        {
            base.OnInitializationComplete();
        }
    }
}
