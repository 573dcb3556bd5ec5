/*
 * On each call, destroys and recreates every row from the prefab instead of reusing rows. It then
 * moves the content to the given screen point and opens the panel only when there is at least one
 * row.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelviNia.UI
{
    /// <summary>
    /// Screen panel of the world tooltip: one text-and-icon row per tooltip instance, placed at a
    /// screen position.
    /// </summary>
    public class WorldTooltipPanel : Panel
    {
        [SerializeField] private SimpleTextAndImage rowPrefab;
        [SerializeField] private RectTransform rowContainer;

        private readonly List<SimpleTextAndImage> rows = new List<SimpleTextAndImage>();

        public void ShowTooltip(List<WorldTooltipSystem.TooltipInstance> tooltipInstances, Vector2 position)
        {
            ClearRows();
            foreach (WorldTooltipSystem.TooltipInstance instance in tooltipInstances)
            {
                SimpleTextAndImage row = Instantiate(rowPrefab, rowContainer);
                row.gameObject.SetActive(true);
                row.SetLoca(instance.locaId);
                row.SetImage(instance.icon);
                rows.Add(row);
            }

            // Only x and y follow the given point; the content keeps its own z.
            if (content != null)
                content.position = new Vector3(position.x, position.y, content.position.z);

            // An empty list closes the content after the old rows are cleared, so no empty frame
            // stays visible.
            ActivateContent(tooltipInstances.Count > 0, null, false);
            RebuildLayout();
        }

        public void HideTooltip()
        {
            // ActivateContent is skipped when the panel is already hidden.
            if (isActive)
                ActivateContent(false, null, false);
        }

        private void ClearRows()
        {
            foreach (SimpleTextAndImage row in rows)
            {
                if (row != null)
                    Destroy(row.gameObject);
            }
            rows.Clear();
        }
    }
}
