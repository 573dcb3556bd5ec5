/*
 * Records one map marker placed by a player: its type, its hex position and its id.
 */
using System;
using SelviNia.Configs;
using SelviNia.Map;
using SelviNia.Utilities;

namespace SelviNia.Gameplay
{
    /// <summary>
    ///     Data class to identify which map marker configs have been used and where
    /// </summary>
    [Serializable]
    public struct PlacedMapMarker
    {
        public string playerId;
        public string markerId;
        public MapMarkerType markerType;
        public HexCoordinates coordinates;

        public PlacedMapMarker(string playerId, string markerId, MapMarkerType markerType, HexCoordinates coordinates)
        {
            this.playerId = playerId;
            // A null or empty markerId is replaced by a generated id here.
            this.markerId = !string.IsNullOrEmpty(markerId) ? markerId : Helper.GetUniqueId();
            this.markerType = markerType;
            this.coordinates = coordinates;
        }

        public PlacedMapMarker(PlacedMapMarker placedMarker)
        {
            this.playerId = placedMarker.playerId;
            // Unlike the other constructor, this one copies the id as given, so an empty source id
            // stays empty in the copy.
            this.markerId = placedMarker.markerId;
            this.markerType = placedMarker.markerType;
            this.coordinates = placedMarker.coordinates;
        }
    }
}
