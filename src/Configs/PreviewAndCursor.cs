/*
 * Holds serialized settings for the building preview, the build-mode overlays and the cursor
 * icons. BuildingPreviewSettings is plain data with default values. GameCursorIcons keeps runtime
 * state: SetHardwareCursor records the requested type and copies the matching configured icon into
 * currentIcon, where other code can read it.
 */
using System;
using UnityEngine;

namespace SelviNia.Configs
{
    // Colours and behaviour of the building preview and the build-mode overlays.
    [Serializable]
    public class BuildingPreviewSettings
    {
        public bool hidePreviewIfNotBuildable;
        public bool colorizePreview = true;
        public float previewPositioningLerpFactor = 0.5f;
        public MergedBuildingPointsPosition mergedBuildingPointsPosition;

        /// <summary>
        /// Every colour defaults to white, so a colour left unset in the config comes out white.
        /// </summary>
        public Color colorOverlayBiomePositive = Color.white;
        public Color colorOverlayBiomePositiveHighlight = Color.white;
        public Color colorOverlayBlockerPositive = Color.white;
        public Color colorOverlayBlockerPositiveHighlight = Color.white;
        public Color colorOverlayBuildingPositive = Color.white;
        public Color colorOverlayBuildingPositiveHighlight = Color.white;
        public Color colorOverlayFeaturePositive = Color.white;
        public Color colorOverlayFeaturePositiveHighlight = Color.white;
        public Color colorOverlayMergedBuilding = Color.white;
        public Color colorOverlayNegative = Color.white;
        public Color colorPreviewBuildable = Color.white;
        public Color colorPreviewBuildableBiomeNegative = Color.white;
        public Color colorPreviewBuildableBiomePositive = Color.white;
        public Color colorPreviewExtra = Color.white;
        public Color colorPreviewMarker = Color.white;
        public Color colorPreviewNotBuildable = Color.white;
        public Color colorRange = Color.white;
        public Color colorRangeBuildingNegative = Color.white;
        public Color colorRangeBuildingNeutral = Color.white;
        public Color colorRangeBuildingPositive = Color.white;
        public Color colorRangeBuildingPositiveHighlighted = Color.white;
        public Color colorRangeMapNegative = Color.white;
        public Color colorRangeMapNeutral = Color.white;
        public Color colorRangeMapPositive = Color.white;
        public Color colorRangeMapPositiveHighlight = Color.white;
        public Color colorRangeMergedBuildingNegative = Color.white;
        public Color colorRangeMergedBuildingNeutral = Color.white;
        public Color colorRangeMergedBuildingPositive = Color.white;
        public Color uiDefaultTotalPointsColor = Color.white;
        public Color uiNegativePreviewPointsColor = Color.white;
        public Color uiNegativeTotalPointsColor = Color.white;
        public Color uiPositivePreviewPointsColor = Color.white;
    }

    // Hardware cursor icons by cursor type.
    [Serializable]
    public class GameCursorIcons
    {
        /// <summary>
        /// The explicit values keep serialized cursor types stable if members are reordered.
        /// </summary>
        public enum CursorType
        {
            Default = 0,
            Interact = 1
        }

        [Serializable]
        public struct CursorIcon
        {
            public CursorType cursorType;
            public Texture2D texture;
            public Vector2 hotspot;
        }

        /// <summary>
        /// Empty by default; with no entries SetHardwareCursor finds no icon and leaves currentIcon
        /// as it was.
        /// </summary>
        public CursorIcon[] icons = new CursorIcon[0];
        /// <summary>
        /// Not serialized, so after loading it holds its default, CursorType.Default.
        /// </summary>
        [NonSerialized] public CursorType currentCursorType;

        // The engine has no hardware cursor here: the chosen icon is kept as the current cursor.
        [NonSerialized] public CursorIcon currentIcon;

        /// <summary>
        /// If several icons share the type, the last one wins. If none matches, currentCursorType
        /// still changes while currentIcon keeps the previous icon, so the two can disagree.
        /// </summary>
        public void SetHardwareCursor(CursorType type)
        {
            currentCursorType = type;
            foreach (CursorIcon icon in icons)
                if (icon.cursorType == type)
                    currentIcon = icon;
        }
    }
}
