/*
 * Moves a single highlight rectangle to a hex cell, using either an anchored or a local position,
 * and shows or hides it by changing only the alpha of its image colour.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.UI
{
    public class HexCellHighlight : MonoBehaviour
    {
        [SerializeField] private RectTransform highlight;

        [SerializeField] private Image highlightImage;

        public float fadeTime = 0.0002f;

        private bool breakCoroutine;

        private IEnumerator FadeHighlightCoroutine;

        public void SetPosition(Vector2 position)
        {
            highlight.anchoredPosition = position;
        }

        public void SetLocalPosition(Vector3 position)
        {
            highlight.localPosition = position;
        }

        public void Highlight(bool showHighlight, Color color)
        {
            // Hiding keeps the RGB values and sets alpha to zero, while showing uses the alpha of
            // the colour passed in.
            color.a = showHighlight ? color.a : 0;
            highlightImage.color = color;
        }

        public Vector3 GetLocalPosition()
        {
            return highlight.localPosition;
        }
    }
}
