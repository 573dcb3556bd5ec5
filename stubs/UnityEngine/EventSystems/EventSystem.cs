// Stand-in for UnityEngine.EventSystems: the event system, event data, handler interfaces and ExecuteEvents. Not the real engine.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    // Base of the UI components: the engine messages as protected virtual methods.
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }

        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

    public abstract class AbstractEventData
    {
        protected bool m_Used;
        public virtual bool used => m_Used;
        public virtual void Use() { m_Used = true; }
    }

    public class BaseEventData : AbstractEventData
    {
        /// <summary>
        /// The event system argument is dropped in this stub, whereas Unity's BaseEventData keeps
        /// it for its currentInputModule and selectedObject properties.
        /// </summary>
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public InputButton button { get; set; }
        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
    }

    // Calls a handler interface on the enabled components of an object that implement it.
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, d) => h.OnPointerEnter((PointerEventData)d);
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, d) => h.OnPointerExit((PointerEventData)d);
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, d) => h.OnPointerDown((PointerEventData)d);
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, d) => h.OnPointerUp((PointerEventData)d);
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick((PointerEventData)d);
        public static EventFunction<ISelectHandler> selectHandler { get; } = (h, d) => h.OnSelect(d);
        public static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, d) => h.OnDeselect(d);

        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null)
                return false;
            var handled = false;
            foreach (var component in target.GetComponents<Component>())
            {
                if (!(component is T handler))
                    continue;
                if (component is Behaviour behaviour && !behaviour.isActiveAndEnabled)
                    continue;
                // An exception thrown by a handler leaves Execute here and skips the remaining
                // components, unlike Unity, which catches and logs it and goes on.
                functor(handler, eventData);
                handled = true;
            }
            return handled;
        }

        // The first object from root up through its parents that handles the event gets it.
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            for (var t = root != null ? root.transform : null; t != null; t = t.parent)
            {
                if (Execute(t.gameObject, eventData, callbackFunction))
                    return t.gameObject;
            }
            return null;
        }
    }

    // Keeps the selected object and the object under the pointer. Nothing is drawn or ray cast:
    // SetPointerOverGameObject and ClickGameObject stand in for the mouse on UI.
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();

        private GameObject m_CurrentSelected;
        private GameObject m_PointerOver;
        private bool m_SelectionGuard;

        public static EventSystem current
        {
            get => s_EventSystems.Count > 0 ? s_EventSystems[0] : null;
            set
            {
                var index = s_EventSystems.IndexOf(value);
                // An event system that is not in the list is ignored here without a message,
                // whereas Unity logs an error for it.
                if (index > 0)
                {
                    s_EventSystems.RemoveAt(index);
                    s_EventSystems.Insert(0, value);
                }
            }
        }

        public GameObject currentSelectedGameObject => m_CurrentSelected;
        public bool alreadySelecting => m_SelectionGuard;

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            if (selected == m_CurrentSelected)
                return;
            m_SelectionGuard = true;
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
            m_CurrentSelected = selected;
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            m_SelectionGuard = false;
        }

        public bool IsPointerOverGameObject() => IsPointerOverGameObject(-1);

        /// <summary>
        /// pointerId is ignored in this stub. The answer is only whether the object last passed to
        /// SetPointerOverGameObject is active in the hierarchy, whereas Unity asks the current
        /// input module.
        /// </summary>
        public bool IsPointerOverGameObject(int pointerId) => m_PointerOver != null && m_PointerOver.activeInHierarchy;

        // Moves the pointer onto target (null: off the UI): exit on the old object and its
        // parents, enter on the new one and its parents, except the parents both share.
        public void SetPointerOverGameObject(GameObject target, Vector2 position = default)
        {
            var eventData = new PointerEventData(this) { position = position, pointerEnter = target };
            if (m_PointerOver == target)
                return;
            var shared = new HashSet<Transform>();
            for (var t = target != null ? target.transform : null; t != null; t = t.parent)
                shared.Add(t);
            Transform common = null;
            for (var t = m_PointerOver != null ? m_PointerOver.transform : null; t != null; t = t.parent)
            {
                if (shared.Contains(t))
                {
                    common = t;
                    break;
                }
                ExecuteEvents.Execute(t.gameObject, eventData, ExecuteEvents.pointerExitHandler);
            }
            m_PointerOver = target;
            for (var t = target != null ? target.transform : null; t != null && t != common; t = t.parent)
                ExecuteEvents.Execute(t.gameObject, eventData, ExecuteEvents.pointerEnterHandler);
        }

        // A left click on target: the pointer moves there, then down, up and click go to the
        // first handler in target and its parents.
        public void ClickGameObject(GameObject target, Vector2 position = default)
        {
            SetPointerOverGameObject(target, position);
            var eventData = new PointerEventData(this)
            {
                position = position,
                pointerEnter = target,
                button = PointerEventData.InputButton.Left
            };
            var pressed = ExecuteEvents.ExecuteHierarchy(target, eventData, ExecuteEvents.pointerDownHandler);
            eventData.pointerPress = pressed ?? target;
            ExecuteEvents.ExecuteHierarchy(target, eventData, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.ExecuteHierarchy(target, eventData, ExecuteEvents.pointerClickHandler);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            s_EventSystems.Add(this);
        }

        protected override void OnDisable()
        {
            s_EventSystems.Remove(this);
            base.OnDisable();
        }
    }

    // Base of the input modules.
    public abstract class BaseInputModule : UIBehaviour
    {
    }

    /// <summary>
    /// Empty in this stub, unlike Unity's EventTrigger, which keeps a list of entries and
    /// implements the handler interfaces. Here it holds no entries and Execute never calls it.
    /// </summary>
    public class EventTrigger : MonoBehaviour
    {
    }
}
