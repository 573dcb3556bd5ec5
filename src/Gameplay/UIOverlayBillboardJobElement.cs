/*
 * Registers the element's transform with BillboardJobManager while it is shown and removes it when
 * hidden. The activejob flag keeps these calls paired, so repeated Show calls with the same state
 * neither register twice nor remove an element that is not registered.
 */
using SelviNia.Optimizations;
using UnityEngine;

namespace SelviNia.Gameplay
{
    public class UIOverlayBillboardJobElement : UIOverlayCellElement
    {
        private bool activejob;

        public override void Show(bool state)
        {
            base.Show(state);

            if(!state)
            {
                RemoveJob();
            }
            else
            {
                AddJob();
            }
        }

        public override void Show(bool state, Color color)
        {
            base.Show(state, color);

            if (!state)
            {
                RemoveJob();
            }
            else
            {
                AddJob();
            }
        }

        private void RemoveJob()
        {
            if (activejob)
            {
                activejob = false;
                BillboardJobManager.RemoveElement(transform);
            }
        }

        private void AddJob()
        {
            if (!activejob)
            {                
                activejob = true;
                BillboardJobManager.AddElement(transform);
            }
        }
    }
}
