/*
 * Arranges the children of a layout group on a circle of radius radialDistance, fanning them out
 * evenly around startAngle. Layout recalculation runs on enable and whenever Unity asks for
 * horizontal or vertical layout input. Positions are written straight into each child's
 * RectTransform, so the SetLayout methods have nothing left to do.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.UI
{
    /// <summary>
    /// Controls the placement of children in a radial form around this GameObject.
    /// </summary>
    public class RadialLayout : LayoutGroup
    {
        [SerializeField]
        private float radialDistance = 0f;
        [SerializeField]
        [Range(0, 360)]
        private float startAngle = 0f;
        [SerializeField]
        [Range(0, 180)]
        private float maxAngleOffset = 0f;
        [SerializeField]
        [Range(0, 180)]
        private float maxElementDistanceAngle = 0f;
        [SerializeField]
        private bool invertedChildOrder = false;

        protected override void OnEnable()
        {
            base.OnEnable();
            CalculateRadial();
        }

        public override void SetLayoutHorizontal()
        {

        }

        public override void SetLayoutVertical()
        {

        }

        public override void CalculateLayoutInputVertical()
        {
            CalculateRadial();
        }

        public override void CalculateLayoutInputHorizontal()
        {
            CalculateRadial();
        }

        /// <summary>
        /// Gap between neighbours is the smaller of maxElementDistanceAngle and 2 * maxAngleOffset
        /// / (n - 1), and the first child starts half the total span before startAngle. Example: 3
        /// children, maxAngleOffset 60, maxElementDistanceAngle 45 gives gaps of 45 and angles
        /// startAngle - 45, startAngle, startAngle + 45. A single child sits exactly on startAngle.
        /// </summary>
        private void CalculateRadial()
        {
            // Releases earlier drives before re-adding them, so children removed since the last
            // pass are no longer locked.
            m_Tracker.Clear();
            int childCount = transform.childCount;
            if (childCount > 0)
            {
                var childDivider = Mathf.Max(1, childCount - 1);
                var calculatedElementDistanceAngle = Mathf.Min(maxElementDistanceAngle, (maxAngleOffset * 2) / childDivider);
                var currentAngle = startAngle - (childCount > 1 ? (childDivider * calculatedElementDistanceAngle) / 2 : 0); ;
                for (int i = 0; i < childCount; i++)
                {
                    var childIndex = invertedChildOrder ? childCount - 1 - i : i;
                    RectTransform child = (RectTransform)transform.GetChild(childIndex);
                    if (child != null)
                    {
                        // Marks anchors, anchored position and pivot as driven, so the editor
                        // shows them as controlled by this layout.
                        m_Tracker.Add(this, child, DrivenTransformProperties.Anchors |
                            DrivenTransformProperties.AnchoredPosition |
                            DrivenTransformProperties.Pivot);

                        // Sine for x and cosine for y put 0 degrees straight up, with angles
                        // growing clockwise.
                        Vector3 offset = new Vector3(Mathf.Sin(currentAngle * Mathf.Deg2Rad), Mathf.Cos(currentAngle * Mathf.Deg2Rad), 0f);
                        child.localPosition = offset * radialDistance;
                        child.anchorMin = child.anchorMax = child.pivot = new Vector2(0.5f, 0.5f);
                        currentAngle += calculatedElementDistanceAngle;
                    }
                }
            }
        }
    }
}
