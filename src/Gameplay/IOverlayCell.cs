/*
 * Contract for an overlay marker that is positioned in 2D, local or parent space and shown or
 * hidden with an optional color and child index. It can swap its icon, reports its world and local
 * position, and keeps a creation index and a job index.
 */
using SelviNia.Map;
using UnityEngine;

namespace SelviNia.Gameplay
{
    public interface IOverlayCell
    {
        void Initialize(int creationIndex);
        void SetPosition(Vector2 position);
        void SetLocalPosition(Vector3 position);
        void Show(bool state);
        /// <summary>
        /// Show has four overloads: state alone, with a child index, with a color, or with both
        /// color and child index.
        /// </summary>
        void Show(bool state, int index);
        void Show(bool state, Color color);
        void Show(bool state, Color color, int childIndex);

        Vector3 GetLocalPosition();
        GameObject GetGameObject();
        void SwitchIcon(Sprite sprite);
        bool IsIconVisible();
        void SetTempState(bool state);
        void RestoreState();
        int GetCreationIndex();
        void SetJobIndex(int index);
        int GetJobIndex();
        int GetChildIndex();
        void SetParent(Transform parent);
        Vector3 GetWorldPosition();
    }
}
