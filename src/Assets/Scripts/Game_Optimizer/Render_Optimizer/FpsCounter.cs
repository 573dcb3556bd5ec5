/*
 * Counts rendered frames in one-second windows, then publishes the count and the average frame
 * time through read-only properties and, if one is assigned, a text field.
 */
using UnityEngine;
using TMPro;

namespace Assets.Scripts.Game_Optimizer.Render_Optimizer {
    public class FpsCounter : MonoBehaviour {
        [SerializeField]
        private TextMeshProUGUI fpsField;
        private float frameTimer;
        private int ticks;
        public float CurrentFrameTime { get; private set; }
        public int CurrentFPS { get; private set; }

        void Update() {
            FrameTimerUpdate();
        }

        void FrameTimerUpdate() {
            frameTimer += Time.deltaTime;

            ticks++;
            if (frameTimer >= 1) {
                // Subtracting one second instead of resetting to zero keeps the overshoot, so the
                // next window starts on time.
                frameTimer -= 1;
                CurrentFPS = ticks;
                CurrentFrameTime = 1f / ticks;
                ticks = 0;
                if (fpsField != null) {
                    fpsField.text = CurrentFPS.ToString();
                }
            }
        }
    }
}
