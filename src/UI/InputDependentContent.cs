/*
 * Drives a group of UI elements from one boolean. ShowAndEnableContent activates or deactivates
 * GameObjects, sets Selectables interactable, switches Toggles on or off, and swaps text and image
 * colours between their originals and a tint. Subclasses decide when to call it, for example from
 * a checkbox or from their own enable state. Awake captures the original colours into lists that
 * line up by index with the tintable lists, and each shown call restores from them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace SelviNia.UI
{
    public abstract class InputDependentContent : MonoBehaviour
    {
        [SerializeField] private List<GameObject> gameObjects = new List<GameObject>();
        /// <summary>
        /// UnityEngine.UI.Selectable is written out because this namespace declares its own
        /// Selectable class.
        /// </summary>
        [SerializeField, Tooltip("They are en/disabled")] private List<UnityEngine.UI.Selectable> selectables = new List<UnityEngine.UI.Selectable>();
        [SerializeField, Tooltip("They are tunr on/off")] private List<Toggle> toggles = new List<Toggle>();
        [SerializeField] private List<TextMeshProUGUI> tintableTmpTexts = new List<TextMeshProUGUI>();
        [SerializeField] private List<Image> tintableImages = new List<Image>();

        [SerializeField] private Color tintTmpColor;
        [SerializeField] private Color tintImageColor;

        [SerializeField] private bool inverted = false;

        /// <summary>
        /// These lists run parallel to tintableTmpTexts and tintableImages; a Count of zero tells
        /// Awake that nothing has been captured yet.
        /// </summary>
        private List<Color> previousTmpTextColors = new List<Color>();
        private List<Color> previousImageColors = new List<Color>();

        protected virtual void Awake()
        {
            // Original colours are captured in Awake, before the first OnEnable can restore them,
            // and only once, so a list filled before Awake is not overwritten with tinted colours.
            if (previousTmpTextColors.Count == 0)
            {
                for (int i = 0; i < tintableTmpTexts.Count; i++)
                {
                    // Entries are stored by index, so each colour lines up with
                    // tintableTmpTexts[i]. The list must not be reordered after Awake.
                    previousTmpTextColors.Insert(i, tintableTmpTexts[i].color);
                }
            }

            if (previousImageColors.Count == 0)
            {
                for (int i = 0; i < tintableImages.Count; i++)
                {
                    previousImageColors.Insert(i, tintableImages[i].color);
                }
            }
        }

        protected virtual void Start()
        {

        }

        protected virtual void ShowAndEnableContent(bool show = true)
        {
            // A subclass may also flip the value before calling here; GameObjectDependentContent
            // with both invert and inverted set ends up with the original value.
            if (inverted) show = !show;

            for (int i = 0; i < gameObjects.Count; i++)
            {
                if (gameObjects[i] != null)
                    gameObjects[i].SetActive(show);
            }

            for (int i = 0; i < selectables.Count; i++)
            {
                if (selectables[i] != null)
                    selectables[i].interactable = show;
            }

            for (int i = 0; i < toggles.Count; i++)
            {
                // Setting isOn raises each toggle's onValueChanged, so listeners on these toggles
                // react in turn.
                if (toggles[i] != null)
                    toggles[i].isOn = show;
            }

            for (int i = 0; i < tintableTmpTexts.Count; i++)
            {
                var tmpText = tintableTmpTexts[i];

                if (show)
                {
                    // Restoring reads previousTmpTextColors[i], stored in Awake.
                    tmpText.color = previousTmpTextColors[i];
                }
                else
                {
                    // Hiding paints every text the same tint, while showing restores each text's
                    // own stored colour.
                    tmpText.color = tintTmpColor;
                }
            }

            for (int i = 0; i < tintableImages.Count; i++)
            {
                var image = tintableImages[i];

                if (show)
                {
                    image.color = previousImageColors[i];
                }
                else
                {
                    image.color = tintImageColor;
                }
            }
        }
    }
}
