// Stand-in for UnityEngine.UI: layout groups, LayoutRebuilder, ScrollRect. They keep their settings; nothing is measured or drawn. Not the real engine.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    // Records which properties of which RectTransforms a layout drives.
    public struct DrivenRectTransformTracker
    {
        private List<RectTransform> m_Tracked;

        public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties)
        {
            if (m_Tracked == null)
                m_Tracked = new List<RectTransform>();
            // driver and drivenProperties are ignored; the real tracker marks those properties as
            // driven so that they cannot be edited in the Inspector.
            m_Tracked.Add(rectTransform);
        }

        public void Clear()
        {
            m_Tracked?.Clear();
        }
    }
}

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
    }

    public interface ILayoutController
    {
        void SetLayoutHorizontal();
        void SetLayoutVertical();
    }

    public interface ILayoutGroup : ILayoutController { }

    // Layout passes run through LayoutRebuilder: inputs bottom-up, then the controllers top-down.
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
    {
        protected DrivenRectTransformTracker m_Tracker;

        protected RectTransform rectTransform => transform as RectTransform;

        public virtual void CalculateLayoutInputHorizontal() { }
        public abstract void CalculateLayoutInputVertical();
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();

        protected override void OnEnable()
        {
            base.OnEnable();
            SetDirty();
        }

        protected override void OnDisable()
        {
            m_Tracker.Clear();
            base.OnDisable();
        }

        protected void SetDirty()
        {
            if (IsActive())
                LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;

        public float spacing
        {
            get => m_Spacing;
            set
            {
                m_Spacing = value;
                SetDirty();
            }
        }

        /// <summary>
        /// The real group sizes and places its children in these passes, using spacing; here they
        /// do nothing, so setting spacing only leads to an empty rebuild.
        /// </summary>
        public override void CalculateLayoutInputVertical() { }
        public override void SetLayoutHorizontal() { }
        public override void SetLayoutVertical() { }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public static class LayoutRebuilder
    {
        // Runs the layout passes on the object and its active children at once.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null)
                return;
            var elements = new List<ILayoutElement>();
            var controllers = new List<ILayoutController>();
            Collect(layoutRoot, elements, controllers);
            for (var i = elements.Count - 1; i >= 0; --i)
                elements[i].CalculateLayoutInputHorizontal();
            foreach (var controller in controllers)
                controller.SetLayoutHorizontal();
            for (var i = elements.Count - 1; i >= 0; --i)
                elements[i].CalculateLayoutInputVertical();
            foreach (var controller in controllers)
                controller.SetLayoutVertical();
        }

        // Nothing waits for a drawn frame, so the rebuild happens at once.
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
            // The real call walks up to the topmost enabled layout group above rect and queues the
            // rebuild for the next canvas update; here only rect and what lies below it are
            // rebuilt.
            ForceRebuildLayoutImmediate(rect);
        }

        private static void Collect(Transform t, List<ILayoutElement> elements, List<ILayoutController> controllers)
        {
            if (!t.gameObject.activeInHierarchy)
                return;
            foreach (var component in t.GetComponents<Component>())
            {
                if (component is Behaviour behaviour && !behaviour.isActiveAndEnabled)
                    continue;
                if (component is ILayoutElement element)
                    elements.Add(element);
                if (component is ILayoutController controller)
                    controllers.Add(controller);
            }
            for (var i = 0; i < t.childCount; ++i)
                Collect(t.GetChild(i), elements, controllers);
        }
    }

    // Holds the scroll position of its content (normalized, 0..1 on each axis).
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        [SerializeField] private RectTransform m_Content;
        private float m_HorizontalNormalizedPosition;
        private float m_VerticalNormalizedPosition = 1f;

        public RectTransform content { get => m_Content; set => m_Content = value; }

        public float horizontalNormalizedPosition
        {
            get => m_HorizontalNormalizedPosition;
            set => m_HorizontalNormalizedPosition = Mathf.Clamp01(value);
        }

        public float verticalNormalizedPosition
        {
            get => m_VerticalNormalizedPosition;
            set => m_VerticalNormalizedPosition = Mathf.Clamp01(value);
        }
    }
}
