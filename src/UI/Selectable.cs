/*
 * Gives the Button on this GameObject selection focus in Awake, in Start, or in both, depending on
 * two Inspector flags; without a Button nothing is selected.
 */
using UnityEngine;

namespace SelviNia.UI
{
    [RequireComponent(typeof(Selectable))]
    public class Selectable : MonoBehaviour
    {
        [SerializeField] private bool autoSelectOnAwake = false;
        [SerializeField] private bool autoSelectOnStart = false;

        private Selectable selectable;
        private UnityEngine.UI.Button button;

        void Awake()
        {
            if (selectable == null)
            {
                selectable = GetComponent<Selectable>();
                button = GetComponent<UnityEngine.UI.Button>();
            }

            if (autoSelectOnAwake && button != null)
            {
                button.Select();
            }
        }

        void Start()
        {
            // Selecting in Start happens after the scene objects' Awake calls, so it can override
            // a selection made there.
            if (autoSelectOnStart && button != null)
            {
                button.Select();
            }
        }
    }
}
