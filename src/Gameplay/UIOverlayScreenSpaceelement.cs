/*
 * Places a canvas-group element by world-space transform position instead of anchoredPosition.
 */
using UnityEngine;

namespace SelviNia.Gameplay
{
    public class UIOverlayScreenSpaceElement : UIOverlayCanvasGroupElement
    {
        public override void SetPosition(Vector2 position)
        {
            transform.position = position;
        }
    }
}
