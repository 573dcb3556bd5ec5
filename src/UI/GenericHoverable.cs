/*
 * A Hoverable bound to the required Button, whose OnHover override does nothing.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SelviNia.UI
{
    [UnityEngine.RequireComponent(typeof(Button))]
    public class GenericHoverable : Hoverable<Button>
    {
        protected override void OnHover(bool hover, PointerEventData eventData)
        {
        }
    }
}
