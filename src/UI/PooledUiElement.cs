using SelviNia.Map;
using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.UI
{
    /// <summary>
    /// A screen element that belongs to a hex cell and follows it on screen. Elements are reused
    /// by InWorldUiPoolingSystem: an inactive element is free.
    /// </summary>
    public abstract class PooledUiElement : MonoBehaviour
    {
        protected HexCell _hexCell;

        /// <summary>
        /// A position in the cells' space (like HexCell.Position) used instead of the cell's own.
        /// </summary>
        public Vector3? customPosition;

        [SerializeField] private Vector3 worldOffset = new Vector3(0f, 1f, 0f);

        public abstract HexCell GetHexCell();

        public abstract void SetHexCell(HexCell hexCell);

        public virtual void Start()
        {
            UpdatePosition();
        }

        public void SetCustomPosition(Vector3 position)
        {
            customPosition = position;
            UpdatePosition();
        }

        /// <summary>
        /// Leaves the cell and goes back to the pool.
        /// </summary>
        public virtual void HidePooledObject()
        {
            SetHexCell(null);
            customPosition = null;
            gameObject.SetActive(false);
            Hide();
        }

        /// <summary>
        /// Clears what the element shows when it goes back to the pool.
        /// </summary>
        protected abstract void Hide();

        protected void RebuildLayout()
        {
            if (transform is RectTransform rectTransform)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
            }
        }

        protected virtual void LateUpdate()
        {
            UpdatePosition();
        }

        private void UpdatePosition()
        {
            HexCell cell = GetHexCell();
            Camera camera = Camera.main;
            if (cell == null || camera == null)
            {
                return;
            }
            Vector3 worldPosition = cell.WorldPosition;
            if (customPosition.HasValue)
            {
                Transform space = cell.transform.parent;
                worldPosition = space != null ? space.TransformPoint(customPosition.Value) : customPosition.Value;
            }
            Vector3 screenPosition = camera.WorldToScreenPoint(worldPosition + worldOffset);
            transform.position = new Vector3(screenPosition.x, screenPosition.y, 0f);
        }
    }
}
