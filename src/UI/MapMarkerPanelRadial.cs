/*
 * Radial marker panel whose marker selection only calls the base behaviour.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;
using SelviNia.Configs;
using SelviNia.Gameplay;

namespace SelviNia.UI
{
    public class MapMarkerPanelRadial: MapMarkerPanel
    {
        public override void SelectMarker(MapMarkerType markerType)
        {
            base.SelectMarker(markerType);
        }
    }
}
