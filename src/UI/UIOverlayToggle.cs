/*
 * Sprite toggle that also flips a map overlay on each toggle. Initialize must supply the overlay
 * before the first toggle.
 */
using SelviNia.Gameplay;

namespace SelviNia.UI
{
    public class UIOverlayToggle : UISpriteToggleButton
    {
        private MapOverlay mapOverlay;

        public void Initialize(MapOverlay mapOverlay)
        {
            this.mapOverlay = mapOverlay;
        }

        public override void OnToggle()
        {
            base.OnToggle();
            mapOverlay.ToggleOverlay();
        }
    }
}
