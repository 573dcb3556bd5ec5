/*
 * Plain serializable config data for map generation and map display: shape outlines, landscape
 * height curves, biomes, features with their variants and spawn rules, transitions, decorations
 * and markers. Each container class holds a list filled by serialization and offers lookups by
 * enum type. Most lookups return the first entry in list order or null, and the variant queries
 * return an empty list instead. Landscape lookups build a new AnimationCurve from the stored keys
 * on each call. Transition and decoration lookups pick variants through
 * SelviNia.Utilities.Helper.RandomRange, and GetBiomeVertexColor is the only static member,
 * reading the loaded configuration held in Configurations._configs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SelviNia.Map;

namespace SelviNia.Configs
{
    #region Shapes and landscapes
    // Outline of a map shape: a radial gradient between edge0 and edge1 times Perlin noise,
    // cut at maskThreshold.
    [Serializable]
    public struct MapShapeConfigurations
    {
        public MapShape mapShape;
        public float edge0;
        public float edge1;
        public bool addMiddleLandmass;
        public float maskThreshold;
        public float perlinOffset;
        public float perlinScale;
        public float perlinThreshold;
    }

    // Height profile of a landscape from the map's center (time 0) to its edge (time 1).
    [Serializable]
    public struct LandscapeConfigurations
    {
        public LandscapeType landscapeType;
        public List<Vector2> curveKeys;
        /// <summary>
        /// Not serialized and only set on the copy returned by
        /// GetLandscapeConfigurationsByLandscapeType, so the struct stored in the list keeps a null
        /// curve.
        /// </summary>
        [NonSerialized] public AnimationCurve curve;
    }

    [Serializable]
    public class MapShapes
    {
        public List<MapShapeConfigurations> mapShapes = new List<MapShapeConfigurations>();
        public List<LandscapeConfigurations> landscapes = new List<LandscapeConfigurations>();

        /// <summary>
        /// Returns the first entry of that shape in list order, or null when none is configured.
        /// </summary>
        public MapShapeConfigurations? GetMapShapeConfigurationsByMapShape(MapShape shape)
        {
            foreach (MapShapeConfigurations config in mapShapes)
                if (config.mapShape == shape)
                    return config;
            return null;
        }

        // Auto (or a landscape without entry) takes the first landscape.
        public LandscapeConfigurations? GetLandscapeConfigurationsByLandscapeType(LandscapeType type)
        {
            if (landscapes.Count == 0)
                return null;
            // With no entry of that type, FirstOrDefault yields a default struct whose curveKeys
            // is null, which sends the lookup to the first landscape; an entry that exists but has
            // null keys falls back the same way.
            LandscapeConfigurations config = landscapes.FirstOrDefault(x => x.landscapeType == type);
            if (config.curveKeys == null)
                config = landscapes[0];
            List<Vector2> keys = config.curveKeys ?? new List<Vector2>();
            // An entry with no keys gets a straight line from height 1 at the center (time 0) to 0
            // at the edge (time 1).
            if (keys.Count == 0)
                keys = new List<Vector2> { new Vector2(0f, 1f), new Vector2(1f, 0f) };
            // Each Vector2 becomes a keyframe with x as time and y as value; because config is a
            // local copy of the struct, the curve is rebuilt on every call and never written back
            // into the list.
            config.curve = new AnimationCurve(keys.Select(k => new Keyframe(k.x, k.y)).ToArray());
            return config;
        }
    }
    #endregion

    #region Biomes
    [Serializable]
    public class MapBiome
    {
        public HexCellBiome BiomeType;
        public string Name;
        public Sprite Image;
        public Sprite BakedImage;
        public Color VertexColor = Color.white;
        public BiomeTextures Textures = new BiomeTextures();
    }

    [Serializable]
    public class MapBiomes
    {
        public List<MapBiome> biomes = new List<MapBiome>();

        /// <summary>
        /// Linear search in which the first biome of that type wins; null when there is none.
        /// </summary>
        public MapBiome GetBiomeByType(HexCellBiome type)
        {
            for (int i = 0; i < biomes.Count; i++)
                if (biomes[i].BiomeType == type)
                    return biomes[i];
            return null;
        }

        public BiomeTextures GetBiomeTexturesByType(HexCellBiome type)
        {
            MapBiome biome = GetBiomeByType(type);
            // Null both for an unknown biome and for one whose Textures field was set to null.
            return biome != null ? biome.Textures : null;
        }

        // The terrain colour of a biome; white when no configuration is loaded or it has no entry.
        public static Color GetBiomeVertexColor(HexCellBiome type)
        {
            // Returns white while no configuration is loaded, so callers get a neutral colour
            // rather than a lookup on a missing config.
            if (Configurations._configs == null || Configurations._configs.mapBiomes == null)
                return Color.white;
            MapBiome biome = Configurations._configs.mapBiomes.GetBiomeByType(type);
            return biome != null ? biome.VertexColor : Color.white;
        }
    }
    #endregion

    #region Features
    [Serializable]
    public class MapFeatureVariant
    {
        public HexCellFeatureVariant variantType;
        // Biomes the variant grows in; empty means every biome.
        public List<HexCellBiome> biomes = new List<HexCellBiome>();
        // Used when no variant fits the biome.
        public bool isFallback;
        public GameObject Prefab;
        public float MinObjectScale = 1f;
        public float MaxObjectScale = 1f;
        public string LocaID;
        public Sprite OverrideImage;
        public bool IsUnlockable;
        public string UnlockID;

        public bool FitsBiome(HexCellBiome biome)
        {
            // A null list is treated like an empty one, so a variant without biome restrictions
            // fits every biome; otherwise the biome must be listed.
            return biomes == null || biomes.Count == 0 || biomes.Contains(biome);
        }
    }

    // Where a feature may spawn during generation: on a biome with the given blocker (None: no
    // blocker), higher priorities are tried first.
    [Serializable]
    public struct MapFeatureSpawnRule
    {
        public HexCellBiome biome;
        public HexCellFeature blocker;
        public int priority;
    }

    [Serializable]
    public class MapFeature
    {
        public HexCellFeature FeatureType;
        public string Name;
        public string TooltipLocaCached;
        public Sprite Image;
        public Sprite BakedImage;
        public bool IsBlocker;
        // Chance (0..1) of a prop per spawn position.
        public float SpawnDensitiy = 0.5f;
        public List<MapFeatureSpawnRule> SpawnRules = new List<MapFeatureSpawnRule>();
        public List<MapFeatureVariant> Variants = new List<MapFeatureVariant>();
    }

    [Serializable]
    public class MapFeatures
    {
        public List<MapFeature> features = new List<MapFeature>();
        public GameObject SpawnFeatureVfx;
        public string MetaRewardUnlockTooltipLocaID;

        public List<MapFeature> GetAllMapFeatures()
        {
            // Returns a new list, so callers can add, remove or sort without changing the
            // configured features; the MapFeature objects themselves are shared.
            return new List<MapFeature>(features);
        }

        public MapFeature GetMapFeatureByType(HexCellFeature type)
        {
            for (int i = 0; i < features.Count; i++)
                if (features[i].FeatureType == type)
                    return features[i];
            return null;
        }

        // The features that may spawn on the biome with the blocker, grouped by priority.
        public Dictionary<int, List<MapFeature>> GetSpawnableFeaturesTypesForBiomeAndBlocker(HexCellBiome biome, HexCellFeature blocker)
        {
            // Keys are rule priorities and values are the features with a rule matching both biome
            // and blocker exactly. A feature with two matching rules of the same priority is
            // listed once; with different priorities it appears under each. Enumerating a
            // Dictionary does not give keys in priority order.
            Dictionary<int, List<MapFeature>> result = new Dictionary<int, List<MapFeature>>();
            foreach (MapFeature feature in features)
            {
                foreach (MapFeatureSpawnRule rule in feature.SpawnRules)
                {
                    // The blocker is matched exactly, so a rule with None only applies when the
                    // cell has no blocker.
                    if (rule.biome == biome && rule.blocker == blocker)
                    {
                        if (!result.TryGetValue(rule.priority, out List<MapFeature> list))
                            result[rule.priority] = list = new List<MapFeature>();
                        if (!list.Contains(feature))
                            list.Add(feature);
                    }
                }
            }
            return result;
        }

        public List<MapFeatureVariant> GetFeatureVariantsForBiomeByType(HexCellFeature type, HexCellBiome biome, HexCellFeatureVariant variant = HexCellFeatureVariant.None, bool forceSpawnFallback = true)
        {
            // An unknown feature type gives a null feature and therefore an empty list.
            return GetFeatureVariantsForBiomeByType(GetMapFeatureByType(type), biome, variant, forceSpawnFallback);
        }

        // Variants of the feature (of the variant type, None: any) that fit the biome; with
        // forceSpawnFallback the fallback variants when none fits.
        public List<MapFeatureVariant> GetFeatureVariantsForBiomeByType(MapFeature feature, HexCellBiome biome, HexCellFeatureVariant variant, bool forceSpawnFallback)
        {
            List<MapFeatureVariant> result = new List<MapFeatureVariant>();
            if (feature == null)
                return result;
            // This lazy filter is reused by both queries below. Example: with variants A (forest)
            // and C (desert, isFallback) and biome tundra, none fits. With forceSpawnFallback the
            // result is C even though C does not fit tundra; without it the result is empty.
            IEnumerable<MapFeatureVariant> ofType = feature.Variants.Where(x => variant == HexCellFeatureVariant.None || x.variantType == variant);
            result = ofType.Where(x => x.FitsBiome(biome)).ToList();
            if (result.Count == 0 && forceSpawnFallback)
                result = ofType.Where(x => x.isFallback).ToList();
            return result;
        }

        public List<MapFeatureVariant> GetFeatureVariantForBiome(MapFeature feature, HexCellBiome biome, List<HexCellFeatureVariant> variants)
        {
            if (feature == null)
                return new List<MapFeatureVariant>();
            // Unlike the overload above, several variant types are accepted and there is no
            // fallback; the result is an empty list when nothing fits.
            return feature.Variants.Where(x => variants.Contains(x.variantType) && x.FitsBiome(biome)).ToList();
        }

        public MapFeatureVariant GetMapFeatureVariant(HexCellFeature type, HexCellFeatureVariant variant)
        {
            MapFeature feature = GetMapFeatureByType(type);
            // Null when the feature is unknown or has no variant of that type; the biome is not
            // checked.
            return feature?.Variants.FirstOrDefault(x => x.variantType == variant);
        }

        public MapFeatureVariant GetMapFeatureVariantByUnlockID(HexCellFeature type, string unlockID)
        {
            MapFeature feature = GetMapFeatureByType(type);
            // Only unlockable variants are matched, so an equal UnlockID on a non-unlockable
            // variant is ignored.
            return feature?.Variants.FirstOrDefault(x => x.IsUnlockable && x.UnlockID == unlockID);
        }
    }
    #endregion

    #region Transitions and decorations
    [Serializable]
    public class MapTransitionVariant
    {
        public GameObject prefab;
        public int weight = 1;
    }

    [Serializable]
    public class MapTransition
    {
        public HexCellTransition Transition;
        // Chance (0..1) that the transition is placed where it may be.
        public float SpawnChance = 1f;
        public List<MapTransitionVariant> Variants = new List<MapTransitionVariant>();

        public MapTransitionVariant GetRandomVariant()
        {
            if (Variants == null || Variants.Count == 0)
                return null;
            // Weights below 1 count as 1, so every variant keeps a chance. Example: weights 3, 1
            // and 0 give a total of 5. A roll of 0 to 2 returns the first variant, 3 returns the
            // second, and 4 returns the third (4-3-1-1 = -1).
            int total = Variants.Sum(x => Mathf.Max(x.weight, 1));
            int roll = SelviNia.Utilities.Helper.RandomRange(0, total);
            foreach (MapTransitionVariant variant in Variants)
            {
                roll -= Mathf.Max(variant.weight, 1);
                if (roll < 0)
                    return variant;
            }
            // Reached only when the roll is not below the total; the last variant covers that
            // case.
            return Variants[Variants.Count - 1];
        }
    }

    [Serializable]
    public class MapTransitions
    {
        public List<MapTransition> transitions = new List<MapTransition>();
        public List<MapTransition> borderCliffs = new List<MapTransition>();

        public MapTransition GetMapTransition(HexCellTransition type)
        {
            // Returns the first entry of that transition type or null; GetBorderCliff searches the
            // separate borderCliffs list the same way.
            return transitions.FirstOrDefault(x => x.Transition == type);
        }

        public MapTransition GetBorderCliff(HexCellTransition type)
        {
            return borderCliffs.FirstOrDefault(x => x.Transition == type);
        }

        public MapTransitionVariant GetRandomCellTransition(HexCellTransition type)
        {
            MapTransition transition = GetMapTransition(type);
            // Null for an unconfigured transition type or for one without variants.
            return transition != null ? transition.GetRandomVariant() : null;
        }
    }

    [Serializable]
    public class MapDecorationVariant
    {
        public string name;
        public GameObject prefab;
        public float minObjectScale = 1f;
        public float maxObjectScale = 1f;
        public bool spawnMaxOncePerCell;
    }

    // Props scattered on the cells of a biome.
    [Serializable]
    public class MapDecoration
    {
        public HexCellBiome biome;
        public float SpawnDensitiy = 0.3f;
        public List<MapDecorationVariant> variants = new List<MapDecorationVariant>();
    }

    [Serializable]
    public class MapDecorations
    {
        public List<MapDecoration> decorations = new List<MapDecoration>();

        public MapDecoration GetDecorationByBiome(HexCellBiome biome)
        {
            return decorations.FirstOrDefault(x => x.biome == biome);
        }

        public MapDecorationVariant GetRandomMapDecorationVariant(MapDecoration decoration)
        {
            // Null for a missing decoration or for one with no variants.
            if (decoration == null || decoration.variants.Count == 0)
                return null;
            // Uniform pick among the variants; the decoration's SpawnDensitiy and each variant's
            // spawnMaxOncePerCell are not applied here.
            return decoration.variants[SelviNia.Utilities.Helper.RandomRange(0, decoration.variants.Count)];
        }
    }
    #endregion

    #region Markers
    [Serializable]
    public class MapMarker
    {
        public MapMarkerType MarkerType;
        public GroundType GroundType = GroundType.Anywhere;
        public Sprite Image;
        public GameObject Prefab;
    }

    [Serializable]
    public class MapPing
    {
        public GameObject Prefab;
        public GameObject PreviewPrefab;
        public AudioClip PingSfx;
        public float PlaceSfxVolumeScale = 1f;
    }

    [Serializable]
    public class MapMarkers
    {
        public List<MapMarker> markers = new List<MapMarker>();
        public MapPing MapPing = new MapPing();
        public AudioClip PlaceSfx;
        public AudioClip PlaceSfxDenied;
        public float PlaceSfxVolumeScale = 1f;

        public MapMarker GetMarkerByType(MapMarkerType type)
        {
            // First marker of that type in list order, or null.
            for (int i = 0; i < markers.Count; i++)
                if (markers[i].MarkerType == type)
                    return markers[i];
            return null;
        }
    }
    #endregion
}
