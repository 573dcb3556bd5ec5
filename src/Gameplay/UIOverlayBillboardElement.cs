/*
 * Turns shown overlay elements to face the main camera through one shared tick subscription. The
 * first instance to wake registers its OnUpdate with TimeTickSystem at Highest priority. Each
 * tick, every transform in the static billboards list is turned toward that instance's cached
 * camera. Show adds or removes the element's transform from the list, and instanceCount tracks
 * living instances so the last one destroyed removes the tick.
 */
using System.Collections.Generic;
using SelviNia.TickSystem;
using UnityEngine;

namespace SelviNia.Gameplay
{
    public class UIOverlayBillboardElement : UIOverlayCellElement
    {
        /// <summary>
        /// Static state shared by every instance of this class.
        /// </summary>
        private static bool activeTickSystem = false;
        private static int instanceCount = 0;
        /// <summary>
        /// The instance whose OnUpdate was registered. Removal must pass that same delegate, and
        /// its cameraTransform is the one all billboards look at.
        /// </summary>
        private static UIOverlayBillboardElement tickOwner;
        private static List<Transform> billboards = new List<Transform>();

        private Transform cameraTransform;

        private void Awake()
        {
            // Camera.main is read once here; a camera change after Awake is not picked up by the
            // owner's OnUpdate.
            cameraTransform = Camera.main.transform;

            instanceCount++;
            AddToTickSystem();
        }

        private void OnDestroy()
        {
            // A destroyed instance takes only its own transform out of the shared list; the tick
            // is removed once the last instance is gone.
            billboards.RemoveAll(t => t == transform);
            instanceCount--;
            if (instanceCount <= 0)
            {
                RemoveFromTickSystem();
            }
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
                // Each Show(true) appends an entry, and Show(false) removes one entry, while
                // OnDestroy removes every entry for this transform.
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
                // The delegate is taken from tickOwner because the last instance destroyed may not
                // be the one that registered it.
                TimeTickSystem.Instance.Remove(TickType.Highest, tickOwner.OnUpdate);
                tickOwner = null;
            }
        }

        private void AddToTickSystem()
        {
            if (!activeTickSystem)
            {
                activeTickSystem = true;
                tickOwner = this;
                TimeTickSystem.Instance.Add(TickType.Highest, OnUpdate);
            }
        }
    }
}
