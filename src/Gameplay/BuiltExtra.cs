/*
 * Records one placed extra card: its owner, type, points, rotation and hex position, with an id
 * that both constructors fill with a generated one when none is given.
 */
using System;
using SelviNia.Configs;
using SelviNia.Utilities;

namespace SelviNia.Gameplay
{
    /// <summary>
    ///     Data class to identify which extra configs have been used and where
    /// </summary>
    [Serializable]
    public struct BuiltExtra
    {
        public string playerId;
        public string extraId;
        public ExtraCardType extraType;
        public int points;
        public Rotation rotation;
        public HexCoordinates coordinates;

        public BuiltExtra(string playerId, string extraId, ExtraCardType extraType, int points, Rotation rotation, HexCoordinates coordinates)
        {
            this.playerId = playerId;
            // A null or empty extraId is replaced by Helper.GetUniqueId(), so every value built
            // through this constructor has a non-empty id.
            this.extraId = !string.IsNullOrEmpty(extraId) ? extraId : Helper.GetUniqueId();
            this.extraType = extraType;
            this.points = points;
            this.rotation = rotation;
            this.coordinates = coordinates;
        }

        public BuiltExtra(BuiltExtra builtExtra)
        {
            this.playerId = builtExtra.playerId;
            // Copies every field; an empty id in the source gets a freshly generated id, so the
            // copy then no longer shares its identity with the source.
            this.extraId = !string.IsNullOrEmpty(builtExtra.extraId) ? builtExtra.extraId : Helper.GetUniqueId();
            this.extraType = builtExtra.extraType;
            this.points = builtExtra.points;
            this.rotation = builtExtra.rotation;
            this.coordinates = builtExtra.coordinates;
        }
    }
}
