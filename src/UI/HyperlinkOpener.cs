/*
 * When this text is clicked, opens the URL stored as the link ID of the TextMeshPro link under the
 * mouse.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SelviNia.UI
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class HyperlinkOpener : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private bool inScreenSpaceOverlayRenderMode = true;

        private TextMeshProUGUI tmpComponent;
        private Camera _sceneCamera;
        private Camera sceneCamera
        {
            get
            {
                if (_sceneCamera == null) _sceneCamera = Camera.main;
                return _sceneCamera;
            }
        }

        void Start()
        {
            tmpComponent = GetComponent<TextMeshProUGUI>();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            int linkIndex = -1;

            if (inScreenSpaceOverlayRenderMode)
            {
                // Screen Space Overlay canvases need no camera for the hit test; other render
                // modes use the main camera, looked up once and cached. The position comes from
                // Input rather than from eventData.
                linkIndex = TMP_TextUtilities.FindIntersectingLink(tmpComponent, UnityEngine.Input.mousePosition, null);
            }
            else
            {
                linkIndex = TMP_TextUtilities.FindIntersectingLink(tmpComponent, UnityEngine.Input.mousePosition, sceneCamera);
            }

            // FindIntersectingLink returns -1 when no link is under the pointer, and the click is
            // then ignored.
            if (linkIndex != -1)
            {
                TMP_LinkInfo linkInfo = tmpComponent.textInfo.linkInfo[linkIndex];
                Application.OpenURL(linkInfo.GetLinkID());
            }
        }
    }
}
