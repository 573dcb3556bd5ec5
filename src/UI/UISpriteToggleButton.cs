/*
 * Two-state button look: SetState swaps the image's sprite and tint between active and inactive
 * and stores the state, and OnToggle flips it. Start applies defaultState so the visuals match the
 * serialized default.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.UI
{
    public class UISpriteToggleButton : MonoBehaviour
    {
        [SerializeField] private bool defaultState = false;
        [SerializeField] private Button button;
        [SerializeField] private Image image;
        [SerializeField] private Sprite activeSprite;
        [SerializeField] private Sprite optinalInActiveSprite;
        [SerializeField] private Color activeColor = Color.white;
        [SerializeField] private Color inactiveColor = Color.gray;
        /// <summary>
        /// Mirrors the last SetState call; OnToggle inverts it.
        /// </summary>
        private bool state = false;

        private void Start()
        {
            SetState(defaultState);
        }

        public void SetState(bool state)
        {
            if (state)
            {
                SetSprite(activeSprite);
                SetColor(activeColor);
            }
            else
            {
                SetSprite(optinalInActiveSprite);
                SetColor(inactiveColor);
            }
            this.state = state;
        }

        /// <summary>
        /// Subclasses override this and call the base to keep the visuals in step.
        /// </summary>
        public virtual void OnToggle()
        {
            SetState(!state);
        }

        public Button GetButton()
        {
            return button;
        }

        private void SetSprite(Sprite sprite)
        {
            // A null sprite leaves the current one in place, so without an inactive sprite only
            // the tint marks the off state.
            if (image != null && sprite != null) 
            { 
                image.sprite = sprite; 
            }
        }

        private void SetColor(Color color)
        {
            image.color = color;
        }
    }
}
