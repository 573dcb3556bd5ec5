/*
 * Base overlay element behind IOverlayCell. It shows or hides by activating its GameObject, tints
 * and swaps the sprite of the image at childIndex, and stores its creation and job indices.
 * isActive is the lasting visibility; SetTempState changes visibility without touching it, so
 * RestoreState can return to it. Initialize caches the transform, so it has to run before
 * SetParent.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SelviNia.Gameplay
{
    public class UIOverlayCellElement : MonoBehaviour, IOverlayCell
    {
        [SerializeField] protected Image[] images;
        [SerializeField] protected RectTransform rectTransform;

        protected bool isActive;
        protected int childIndex;
        private int creationIndex;
        private int jobIndex;
        private Transform cachedTransform;
        
        public void Initialize(int creationIndex)
        {
            cachedTransform = transform;
            this.creationIndex = creationIndex;
            // isActive is set true first so that the change check in Show passes and the
            // GameObject really is deactivated.
            isActive = true;
            Show(false);
        }

        public Vector3 GetLocalPosition() => rectTransform.localPosition;

        public void SetLocalPosition(Vector3 position) => rectTransform.localPosition = position;
        public virtual void SetPosition(Vector2 position)
        {
            rectTransform.anchoredPosition = position;
        }

        public virtual void Show(bool state)
        {
            // The check relies on isActive matching the GameObject's real state; SetTempState
            // deliberately leaves it unchanged.
            if(isActive != state)
            {
                isActive = state;
                gameObject.SetActive(state);
            }
        }

        public virtual void Show(bool state, Color color)
        {
            if (isActive != state)
            {
                isActive = state;
                gameObject.SetActive(state);
            }

            // The color is applied even when visibility did not change.
            images[childIndex].color = color;
        }

        public virtual void Show(bool state, Color color, int childIndex)
        {
            // Stored for later calls too, so SwitchIcon and later tints also target this image.
            this.childIndex = childIndex;
            Show(state, color);
        }

        public GameObject GetGameObject() => gameObject;

        public void SwitchIcon(Sprite sprite)
        {
            images[childIndex].sprite = sprite;
        }

        public virtual bool IsIconVisible() => gameObject.activeSelf;

        public virtual void SetTempState(bool state)
        {
            gameObject.SetActive(state);
        }

        public virtual void RestoreState()
        {
            gameObject.SetActive(isActive);
        }

        public virtual void Show(bool state, int index)
        {
            childIndex = index;
            Show(state);
        }

        public int GetCreationIndex() => creationIndex;

        public void SetJobIndex(int index)
        {
            jobIndex = index;
        }

        public int GetJobIndex() => jobIndex;

        public int GetChildIndex() => childIndex;

        public void SetParent(Transform parent)
        {
            cachedTransform.SetParent(parent);
        }

        public virtual Vector3 GetWorldPosition()
        {
            // Subclasses that track a world position override this.
            return Vector3.zero;
        }
    }
}
