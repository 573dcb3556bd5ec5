/*
 * Base panel for map marker buttons: on Start each button receives SelectMarker as its callback,
 * and the virtual SelectMarker reports the chosen marker type to the current game.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;
using SelviNia.Configs;
using SelviNia.Gameplay;

namespace SelviNia.UI
{
    public class MapMarkerPanel: Panel
    {
        [SerializeField] protected MapMarkerButton[] mapMarkerButtons;

        public override void Start()
        {
            base.Start();
            Initialize();
        }

        void Initialize()
        {
            for (int i = 0; i < mapMarkerButtons.Length; i++)
            {
                mapMarkerButtons[i].Initialize(SelectMarker);
            }
        }

        public virtual void SelectMarker(MapMarkerType markerType)
        {
            Game.currentGame.OnMapMarkerSelected(markerType);
        }
    }
}
