/*
 * Turns pointer enter, exit and click events into delayed OnHover calls for subclasses, and passes
 * each event on to the fetched component and to the UnityEvents set in the Inspector. The
 * immediate handlers and the delayed callbacks share the pointerHover flag: enter sets it, exit
 * clears it, and click sets it to keepHoverOnClick, so a delayed exit can tell whether the pointer
 * came back. Delays run as coroutines on this MonoBehaviour, so deactivating the GameObject drops
 * pending callbacks.
 */
using SelviNia.Utilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

namespace SelviNia.UI
{
    /// <summary>
    /// Base for UI elements that react to pointer hover with configurable delays. T is fetched from
    /// the same GameObject in Awake and receives enter and exit events from the EventSystem when it
    /// implements the matching handler.
    /// </summary>
    public abstract class Hoverable<T> : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler where T : Component
    {
        private T component;

        [SerializeField, FormerlySerializedAs("waitForSeconds")] protected float waitForSecondsOnEnter = 0.0f;
        [SerializeField] protected float waitForSecondsOnExit = 0.0f;
        [SerializeField] protected float waitForSecondsOnHoverExit = 0.0f;
        [SerializeField] protected bool keepHoverOnClick = false;
        [SerializeField] protected UnityEvent onPointerEnter = null;
        [SerializeField] protected UnityEvent onPointerExit = null;
        [SerializeField] protected UnityEvent onPointerClick = null;

        protected bool pointerHover = false;

        private void Awake()
        {
            component = GetComponent<T>();
        }

        protected abstract void OnHover(bool hover, PointerEventData eventData);

        private async System.Threading.Tasks.Task StartCountdownTask(float waitForSeconds, System.Action callback)
        {
            await TaskHelper.WaitOrCancel(TaskHelper.DelayTask(waitForSeconds));
            callback?.Invoke();
        }

        private System.Collections.IEnumerator StartCountdownCoroutine(float waitForSeconds, System.Action callback)
        {
            yield return new WaitForSeconds(waitForSeconds);
            callback?.Invoke();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            pointerHover = true;
            // The enter callback does not re-check pointerHover, so OnHover(true) still fires
            // after the delay even if the pointer already left; subclasses that care check
            // pointerHover themselves, as TooltipTrigger does.
            StartCoroutine(StartCountdownCoroutine(waitForSecondsOnEnter, () => OnHover(true, eventData)));

            // Forwarding is skipped when the component sits on this GameObject, and the is check
            // means a T without the handler is ignored.
            if (component is IPointerEnterHandler && component.gameObject != gameObject)
            {
                ((IPointerEnterHandler)component).OnPointerEnter(eventData);
            }

            onPointerEnter?.Invoke();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            pointerHover = false;

            // Exit waits waitForSecondsOnHoverExit and then waitForSecondsOnExit in sequence, so
            // 0.2 and 0.3 give 0.5 seconds; it reports OnHover(false) only if pointerHover is
            // still false, so re-entering within that time cancels the exit.
            StartCoroutine(StartCountdownCoroutine(waitForSecondsOnHoverExit, () =>
                StartCoroutine(StartCountdownCoroutine(waitForSecondsOnExit, () => {
                    if (!pointerHover) OnHover(false, eventData);
                }))
            ));

            if (component is IPointerExitHandler && component.gameObject != gameObject)
            {
                ((IPointerExitHandler)component).OnPointerExit(eventData);
            }

            onPointerExit?.Invoke();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // A click reports hover at once, with no delay: false unless keepHoverOnClick is set.
            pointerHover = keepHoverOnClick;

            OnHover(pointerHover, eventData);

            if (component.gameObject != gameObject && component is IPointerClickHandler)
            {
                ((IPointerClickHandler)component).OnPointerClick(eventData);
            }

            onPointerClick?.Invoke();
        }
    }
}
