/*
 * Sets the Image's alpha hit-test threshold in Start, so pixels with alpha below it do not receive
 * pointer events; the default 1.0 counts only fully opaque pixels.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.UI
{
    [RequireComponent(typeof(Image))]
    public class ImageAlphaThreshholdSettings : MonoBehaviour
    {
        [Header("Image MUST me read/write enabled !!")]

        [SerializeField, Range(0.0f, 1.0f)]
        [Tooltip("Specifies the minimum alpha a pixel must have for the event to considered a \"hit\" on the Image.")]
        private float alphaHitTestThreshhold = 1.0f;

        private void Start()
        {
            GetComponent<Image>().alphaHitTestMinimumThreshold = alphaHitTestThreshhold;
        }
    }
}
