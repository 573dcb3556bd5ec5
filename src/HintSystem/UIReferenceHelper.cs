using UnityEngine;

namespace SelviNia.HintSystem
{
    /// <summary>
    /// Marks a UI element that hint tooltips can point at, and highlights it while a hint is
    /// shown. Registers itself with the hint manager on Start.
    /// </summary>
    public class UIReferenceHelper : MonoBehaviour
    {
        public enum UiElementType
        {
            DefaultCenter,
        }

        [SerializeField] private UiElementType uiElementType;
        [SerializeField] private GameObject highlightPrefab;

        private GameObject highlight;

        public UiElementType GetUiElementType => uiElementType;

        public RectTransform GetRectTransform => transform as RectTransform;

        private void Start()
        {
            if (GlobalHintManager.Instance != null)
            {
                GlobalHintManager.AddUiReferenceHelper(this);
            }
        }

        public void CreateHighlight()
        {
            if (highlight == null && highlightPrefab != null)
            {
                highlight = Instantiate(highlightPrefab, transform);
            }
        }

        public void RemoveHighlight()
        {
            if (highlight != null)
            {
                Destroy(highlight);
                highlight = null;
            }
        }
    }
}
