/*
 * Rotates a UI element every frame to follow the main camera's rotation, keeping its starting
 * rotation as a fixed offset.
 */
using UnityEngine;

namespace SelviNia.UI
{
    public class Billboard : MonoBehaviour
    {
        private Camera cam;
        private Quaternion initialRotation;

        void Start()
        {
            cam = Camera.main;
            initialRotation = transform.rotation;
        }

        void Update()
        {
            var rect = GetComponent<RectTransform>();
            // The -90 degree X tilt is applied in the element's starting frame, and the camera
            // rotation is then applied on top of that combined offset.
            rect.rotation = cam.transform.rotation * (initialRotation * Quaternion.Euler(-90, 0, 0));
        }
    }
}
