/*
 * Initialize binds the entry to a DisplayedObjective and hooks two events: the static language
 * change re-runs SetText, and the objective's progress change runs ForceUpdate. ForceUpdate then
 * refreshes the text and icon and may tear the entry down. Both Destroy and OnDestroy unhook the
 * events, so neither event keeps a reference to a removed entry.
 */
using System.Collections.Generic;
using SelviNia.Configs.Objectives;
using SelviNia.Settings;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.Objectives
{
    /// <summary>
    /// On-screen entry of a displayed objective: title, description, progress and icon. It
    /// follows the objective's progress and completion, and removes itself when finished if
    /// destroyOnCompletionOrFailed is set.
    /// </summary>
    public class UiObjective : MonoBehaviour, IUiObjective
    {
        /// <summary>
        /// Pairs an icon type with its sprite in the inspector list. SetIcon takes the first pair
        /// whose type matches, so a later duplicate is never used.
        /// </summary>
        [System.Serializable]
        protected class IconSprite
        {
            public ObjectiveIconType iconType;
            public Sprite sprite;
        }

        [SerializeField] protected TextMeshProUGUI titleField;
        [SerializeField] protected TextMeshProUGUI descriptionField;
        [SerializeField] protected TextMeshProUGUI progressField;
        [SerializeField] protected Image iconImage;
        [SerializeField] protected Image customIconImage;
        [SerializeField] protected Image customBackgroundImage;
        [SerializeField] protected GameObject completedMarker;
        [SerializeField] protected List<IconSprite> iconSprites = new List<IconSprite>();
        [SerializeField] protected bool destroyOnCompletionOrFailed;

        public DisplayedObjective Objective { get; protected set; }
        public GameObject GameObject => gameObject;
        public bool DestroyOnCompletionOrFailed => destroyOnCompletionOrFailed;

        /// <summary>
        /// Each call adds both handlers again. Unsubscribe removes one of each, and only for the
        /// objective held at that time.
        /// </summary>
        public virtual void Initialize(DisplayedObjective objective)
        {
            Objective = objective;
            CurrentSettings.languageChangeEvent += SetText;
            objective.onProgressChanged += ForceUpdate;

            ForceUpdate();
        }

        public void SetText()
        {
            if (Objective == null)
            {
                return;
            }

            if (titleField != null)
            {
                titleField.text = Objective.GetTitle;
            }
            if (descriptionField != null)
            {
                descriptionField.text = Objective.GetDesciption;
            }
            if (progressField != null)
            {
                // With progress 3 and a required amount of 5 this shows "3/5". A required amount
                // of 0 or less leaves the field empty.
                progressField.text = Objective.GetRequiredAmount > 0 ? Objective.GetProgress + "/" + Objective.GetRequiredAmount : string.Empty;
            }
        }

        public virtual void SetIcon(ObjectiveIconType objectiveIconType, bool completed = false)
        {
            if (iconImage != null)
            {
                IconSprite icon = iconSprites.Find(x => x.iconType == objectiveIconType);
                iconImage.sprite = icon == null ? null : icon.sprite;
                // Visibility depends only on the type. None hides the image even if a sprite is
                // listed for it. A type with no list entry stays visible with a null sprite.
                iconImage.gameObject.SetActive(objectiveIconType != ObjectiveIconType.None);
            }
            if (completedMarker != null)
            {
                completedMarker.SetActive(completed);
            }
        }

        /// <summary>
        /// A null sprite hides the custom icon.
        /// </summary>
        public void SetCustomIcon(Sprite sprite)
        {
            if (customIconImage != null)
            {
                customIconImage.sprite = sprite;
                customIconImage.gameObject.SetActive(sprite != null);
            }
        }

        public void SetCustomBackgroundColor(Color color)
        {
            if (customBackgroundImage != null)
            {
                customBackgroundImage.color = color;
            }
        }

        public void RebuildLayout()
        {
            RectTransform rectTransform = GetComponent<RectTransform>();
            if (rectTransform != null)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
            }
        }

        /// <summary>
        /// Refreshes text and icon; a finished objective removes its entry when so configured.
        /// </summary>
        public virtual void ForceUpdate()
        {
            if (Objective == null)
            {
                return;
            }

            SetText();
            SetIcon(Objective.GetIconType, Objective.IsCompleted);

            // A failed objective is removed as well, but only completion turns the marker on.
            if (destroyOnCompletionOrFailed && (Objective.IsCompleted || Objective.IsFailed))
            {
                Destroy();
            }
        }

        public void Destroy()
        {
            // Unity destroys the object at the end of the frame, so the handlers are removed
            // first. OnDestroy repeats the removal, and removing a handler that is no longer
            // subscribed does nothing.
            Unsubscribe();
            Destroy(gameObject);
        }

        /// <summary>
        /// Open objectives first, then by title.
        /// </summary>
        public int CompareTo(IUiObjective other)
        {
            // A missing objective on either side compares equal, so such entries keep no defined
            // place.
            if (other == null || other.Objective == null || Objective == null)
            {
                return 0;
            }

            // Completed counts as 1, so an open objective sorts first: 0.CompareTo(1) is -1. The
            // failed state plays no part.
            int finished = (Objective.IsCompleted ? 1 : 0).CompareTo(other.Objective.IsCompleted ? 1 : 0);
            // Compares title IDs ordinally rather than the translated titles, so the order stays
            // the same when the language changes.
            return finished != 0 ? finished : string.CompareOrdinal(Objective.GetTitleID, other.Objective.GetTitleID);
        }

        private void Unsubscribe()
        {
            CurrentSettings.languageChangeEvent -= SetText;
            if (Objective != null)
            {
                Objective.onProgressChanged -= ForceUpdate;
            }
        }

        /// <summary>
        /// Covers destruction that bypasses Destroy, such as a parent being destroyed or a scene
        /// unloading. Without it the static language event would keep this entry.
        /// </summary>
        protected virtual void OnDestroy()
        {
            Unsubscribe();
        }
    }
}
