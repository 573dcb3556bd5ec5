using SelviNia.Map;
using TMPro;
using UnityEngine;

namespace SelviNia.UI
{
    /// <summary>
    /// A screen marker over a pinged cell. Several pings of one cell share the marker and raise
    /// its count.
    /// </summary>
    public class PositionHint : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI countText;

        private HexCell hexCell;
        private int hintCount;

        public void Initialize(HexCell hexCell)
        {
            this.hexCell = hexCell;
            hintCount = 1;
            UpdateCountText();
        }

        /// <summary>
        /// Places the marker at the cell's screen position.
        /// </summary>
        public void SetCellPosition(Vector3 cellLocalPosition, Vector2 screenPosition)
        {
            transform.position = new Vector3(screenPosition.x, screenPosition.y, 0f);
        }

        public void IncreaseHintCount()
        {
            hintCount++;
            UpdateCountText();
        }

        /// <summary>
        /// Returns the pings left.
        /// </summary>
        public int DecreaseHintCount()
        {
            hintCount = Mathf.Max(0, hintCount - 1);
            UpdateCountText();
            return hintCount;
        }

        private void UpdateCountText()
        {
            if (countText != null)
            {
                countText.text = hintCount > 1 ? hintCount.ToString() : string.Empty;
            }
        }
    }
}
