using System.Collections.Generic;
using SelviNia.TickSystem;
using UnityEngine;

namespace SelviNia.Gameplay
{
    /// <summary>
    /// Turns shown icons toward the main camera. All instances share one static list and one tick
    /// registration.
    /// </summary>
    public class UIOverlayBillboardElement : UIOverlayCellElement
    {
        private static bool activeTickSystem = false;
        private static List<Transform> billboards = new List<Transform>();

        private Transform cameraTransform;

        private void Awake()
        {
            // Camera.main is read once, at Awake.
            cameraTransform = Camera.main.transform;

            AddToTickSystem();
        }

        private void OnDestroy()
        {
            RemoveFromTickSystem();
            // Any single instance being destroyed empties the whole shared list and removes the
            // tick for all instances.
            billboards.Clear();
        }
        private void OnUpdate()
        {
            for (int i = 0; i < billboards.Count; i++)
            {
                billboards[i].LookAt(cameraTransform);
            }
        }

        public override void Show(bool state)
        {
            base.Show(state);

            if (state)
            {
                // Each call with true adds the transform again, so repeated calls can list it more
                // than once. Remove takes out only one copy.
                billboards.Add(transform);
            }
            else
            {
                billboards.Remove(transform);
            }
        }

        public override void Show(bool state, Color color)
        {
            base.Show(state, color);

            if (state)
            {
                billboards.Add(transform);
            }
            else
            {
                billboards.Remove(transform);
            }
        }

        private void RemoveFromTickSystem()
        {
            if (activeTickSystem)
            {
                activeTickSystem = false;
                TimeTickSystem.Instance.Remove(TickType.Highest, OnUpdate);
            }
        }

        private void AddToTickSystem()
        {
            // The static flag makes sure OnUpdate is registered with the tick system only once,
            // whichever instance asks.
            if (!activeTickSystem)
            {
                activeTickSystem = true;
                TimeTickSystem.Instance.Add(TickType.Highest, OnUpdate);
            }
        }
    }
}
