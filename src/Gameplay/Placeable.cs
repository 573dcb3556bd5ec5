using System.Collections.Generic;
using SelviNia.Map;
using UnityEngine;

namespace SelviNia.Gameplay
{
    /// <summary>
    /// Marks an object placed on a cell: loose props, and buildings that clear the props under
    /// them when they are built. A preview in preview mode is never gathered.
    /// </summary>
    public class Placeable : MonoBehaviour
    {
        public HexCell hexCell;

        private bool isInPreviewMode;

        public void InitializePreviewMode()
        {
            isInPreviewMode = true;
        }

        public void ResetPreviewMode()
        {
            isInPreviewMode = false;
        }

        /// <summary>
        /// Destroys the placeable props on the given cells (not this object, not previews) and
        /// tells each changed cell.
        /// </summary>
        public void GatherAndDestroyPlaceables(List<HexCell> cells)
        {
            if (cells == null)
            {
                return;
            }
            foreach (HexCell cell in cells)
            {
                if (cell == null)
                {
                    continue;
                }
                bool changed = false;
                for (int i = cell.props.Count - 1; i >= 0; i--)
                {
                    GameObject prop = cell.props[i];
                    if (prop == null)
                    {
                        cell.props.RemoveAt(i);
                        continue;
                    }
                    Placeable placeable = prop.GetComponent<Placeable>();
                    if (placeable != null && placeable != this && !placeable.isInPreviewMode)
                    {
                        cell.props.RemoveAt(i);
                        Destroy(prop);
                        changed = true;
                    }
                }
                if (changed)
                {
                    cell.onChangeProps?.Invoke(cell);
                }
            }
        }
    }
}
