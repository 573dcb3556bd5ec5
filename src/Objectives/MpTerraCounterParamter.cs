/*
 * Decides whether a multiplayer map objective applies. It needs a multiplayer mode, and then
 * either accepts any map or requires the loaded map's size, shape and landscape to equal the
 * configured ones.
 */
using SelviNia.Configs;
using MyBox;
using SelviNia.Gameplay;
using UnityEngine;

namespace SelviNia.Objectives
{
    [System.Serializable]
    public class MpTerraCounterParamter : CounterParameter
    {
        [SerializeField] private Option mapCounterType;

        /// <summary>
        /// These public fields default to Medium, Sphere and EarthLike, so a Specific counter left
        /// unedited matches only that map.
        /// </summary>
        [SerializeField, ConditionalField(nameof(mapCounterType), false, Option.Specific)] public MapSize mapSize = MapSize.Medium;
        [SerializeField, ConditionalField(nameof(mapCounterType), false, Option.Specific)] public MapShape mapShape = MapShape.Sphere;
        [SerializeField, ConditionalField(nameof(mapCounterType), false, Option.Specific)] public LandscapeType landscape = LandscapeType.EarthLike;

        public override bool CanCreate()
        {
            if (GameData.loadedData.IsCurrentGameModeMultiplayer() == false) { return false; }

            // Any accepts every map; otherwise all three map settings must match.
            if (mapCounterType == Option.Any)
            {
                return true;
            }

            MapData mapData = GameData.loadedData.mapData;

            if (mapSize == mapData.mapSize && mapShape == mapData.mapShape && landscape == mapData.landscape)
            {
                return true;
            }

            return false;
        }
    }
}
