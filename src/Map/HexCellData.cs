using System;
using UnityEngine;

namespace SelviNia.Configs
{
    /// <summary>
    /// Everything that makes up one cell: saved with the map, sent to other players and copied for
    /// undo. A cell is underwater while its water level is above its elevation; the default water
    /// level 1 makes every cell at elevation 0 or below water.
    /// </summary>
    [Serializable]
    public class HexCellData
    {
        public HexCoordinates coordinates;
        public int cellNumber;
        public int chunkNumber;

        public int elevation;
        public int waterLevel = 1;
        public bool isGhostCell;
        public bool isHalfOrThirdCell;

        public HexCellBiome biome;
        public HexCellBiome currentBiome;
        public HexCellBiome previewBiome;
        public Color vertexColor;

        public BuildingType buildingType;
        public MergedBuildingType mergedBuildingType;
        public ExtraCardType extraType;

        public HexCellFeature featureType;
        public HexCellFeature currentFeatureType;
        public HexCellFeature blockerType;

        public bool hasIncomingRiver;
        public bool hasOutgoingRiver;
        public HexDirection incomingRiver;
        public HexDirection outgoingRiver;
        public HexDirection? mountainRidgeDirection;

        public HexCellTransition[] transitionTypes = new HexCellTransition[6];
        public MapMarkerType mapMarkerType;

        public bool IsUnderwater => waterLevel > elevation;

        public HexCellData()
        {
        }

        public HexCellData(HexCellData other)
        {
            coordinates = other.coordinates;
            cellNumber = other.cellNumber;
            chunkNumber = other.chunkNumber;
            elevation = other.elevation;
            waterLevel = other.waterLevel;
            isGhostCell = other.isGhostCell;
            isHalfOrThirdCell = other.isHalfOrThirdCell;
            biome = other.biome;
            currentBiome = other.currentBiome;
            previewBiome = other.previewBiome;
            vertexColor = other.vertexColor;
            buildingType = other.buildingType;
            mergedBuildingType = other.mergedBuildingType;
            extraType = other.extraType;
            featureType = other.featureType;
            currentFeatureType = other.currentFeatureType;
            blockerType = other.blockerType;
            hasIncomingRiver = other.hasIncomingRiver;
            hasOutgoingRiver = other.hasOutgoingRiver;
            incomingRiver = other.incomingRiver;
            outgoingRiver = other.outgoingRiver;
            mountainRidgeDirection = other.mountainRidgeDirection;
            transitionTypes = other.transitionTypes != null && other.transitionTypes.Length == 6
                ? (HexCellTransition[])other.transitionTypes.Clone()
                : new HexCellTransition[6];
            mapMarkerType = other.mapMarkerType;
        }
    }

    /// <summary>
    /// Size of a map in chunks per side; every chunk holds 4 x 4 cells.
    /// </summary>
    [Serializable]
    public struct MapChunkSize
    {
        public int chunkCount;
    }

    /// <summary>
    /// The three terrain textures of a biome, handed to cliff and border assets.
    /// </summary>
    [Serializable]
    public class BiomeTextures
    {
        public Texture baseMap;
        public Texture maskMap;
        public Texture normalMap;
    }
}
