using UnityEngine;

namespace SelviNia.Gameplay
{
    /// <summary>
    /// The on-screen cursor shown while a gamepad drives the pointer, and the edge margin in
    /// which that cursor scrolls the map.
    /// </summary>
    public class GamepadCursor : MonoBehaviour
    {
        [SerializeField] private RectTransform cursorGraphic;
        [SerializeField] private float edgeScrollPadding = 30f;

        private static GamepadCursor instance;
        public static GamepadCursor Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<GamepadCursor>();
                }
                return instance;
            }
        }

        public float EdgeScrollPadding => edgeScrollPadding;

        private void Awake()
        {
            instance = this;
        }

        /// <summary>
        /// Shows or hides the cursor graphic, e.g. hidden while a key is being rebound.
        /// </summary>
        public static void ShowCursor(bool show)
        {
            GamepadCursor cursor = Instance;
            if (cursor == null)
            {
                return;
            }
            if (cursor.cursorGraphic != null)
            {
                cursor.cursorGraphic.gameObject.SetActive(show);
            }
        }
    }
}
