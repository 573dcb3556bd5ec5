using System;
using System.Collections.Generic;
using System.IO;
using SelviNia.Configs;
using SelviNia.Map;
using SelviNia.Settings;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace SelviNia.Utilities
{
    /// <summary>
    /// Shared helpers: files and JSON, random rolls drawn from UnityEngine.Random (so a seeded
    /// InitState replays them), unique ids, loca ids and layout rebuilds.
    /// </summary>
    public static class Helper
    {
        #region Files
        /// <summary>
        /// Joins directory, name and appendix. A name that already carries a directory is used as
        /// it is, and an appendix already present is not added twice.
        /// </summary>
        public static string FilenameToPath(this string directory, string filename, string appendix)
        {
            if (string.IsNullOrEmpty(filename))
            {
                filename = string.Empty;
            }
            if (!string.IsNullOrEmpty(appendix) && !filename.EndsWith(appendix))
            {
                filename += appendix;
            }
            if (string.IsNullOrEmpty(directory) || Path.IsPathRooted(filename) || filename.Contains("/") || filename.Contains("\\"))
            {
                return filename;
            }
            return Path.Combine(directory, filename);
        }

        /// <summary>
        /// The file name of a path, with the appendix removed from its end when given.
        /// </summary>
        public static string PathToFilename(this string path, string appendixToRemove = "")
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }
            string filename = Path.GetFileName(path);
            if (!string.IsNullOrEmpty(appendixToRemove) && filename.EndsWith(appendixToRemove))
            {
                filename = filename.Substring(0, filename.Length - appendixToRemove.Length);
            }
            return filename;
        }

        public static string PathToDirectory(string path)
        {
            return string.IsNullOrEmpty(path) ? null : Path.GetDirectoryName(path);
        }

        public static bool FileExists(this string path)
        {
            return !string.IsNullOrEmpty(path) && File.Exists(path);
        }

        /// <summary>
        /// Writes the object as JSON (JsonUtility rules) and reports the result through the
        /// callback; a missing directory is created first.
        /// </summary>
        public static void SaveAsJson<T>(T data, string path, bool prettyPrint, Action<bool> callback = null)
        {
            bool success;
            try
            {
                string directory = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                File.WriteAllText(path, JsonUtility.ToJson(data, prettyPrint));
                success = true;
            }
            catch (Exception e)
            {
                Debug.LogError("Could not save " + path + ": " + e.Message);
                success = false;
            }
            callback?.Invoke(success);
        }

        /// <summary>
        /// Reads the file at once: the data is handed to onSuccess and returned; a missing or
        /// unreadable file calls onFailure and returns default.
        /// </summary>
        public static T ReadFromJson<T>(this string path, Action<T> onSuccess = null, Action onFailure = null)
        {
            T data = default;
            try
            {
                if (path.FileExists())
                {
                    data = JsonUtility.FromJson<T>(File.ReadAllText(path));
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Could not read " + path + ": " + e.Message);
                data = default;
            }

            if (data == null)
            {
                onFailure?.Invoke();
                return default;
            }
            onSuccess?.Invoke(data);
            return data;
        }
        #endregion Files

        #region Random
        /// <summary>
        /// The upper bound is exclusive, so the result can index a list of that length.
        /// </summary>
        public static int RandomRange(int min, int maxExclusive)
        {
            return Random.Range(min, maxExclusive);
        }

        /// <summary>
        /// A value other than exclude, when the range holds more than one value.
        /// </summary>
        public static int RandomRange(int min, int maxExclusive, int exclude)
        {
            if (maxExclusive - min <= 1 || exclude < min || exclude >= maxExclusive)
            {
                return Random.Range(min, maxExclusive);
            }
            int value = Random.Range(min, maxExclusive - 1);
            return value >= exclude ? value + 1 : value;
        }

        public static float RandomRange(float min, float max)
        {
            return Random.Range(min, max);
        }

        /// <summary>
        /// chance from 0 to 1.
        /// </summary>
        public static bool ChanceNormalizedToBool(float chance)
        {
            return Random.value < chance;
        }

        /// <summary>
        /// chance from 0 to 100.
        /// </summary>
        public static bool ChancePercentageToBool(float chance)
        {
            return Random.value * 100f < chance;
        }

        public static T GetRandomObjectFromList<T>(this List<T> list)
        {
            if (list == null || list.Count == 0)
            {
                return default;
            }
            return list[Random.Range(0, list.Count)];
        }

        public static string GenerateRandomSeed()
        {
            return Random.Range(10000000, 100000000).ToString();
        }

        public static string GetUniqueId()
        {
            return Guid.NewGuid().ToString();
        }
        #endregion Random

        #region Text
        public static string GetIndentationStr(int indentation)
        {
            return new string(' ', Math.Max(0, indentation) * 4);
        }

        public static string ExtendWidth(this string text, int width, char fill)
        {
            return (text ?? string.Empty).PadRight(width, fill);
        }
        #endregion Text

        #region Loca ids
        private static string LocaName(Enum value)
        {
            return value.ToString().ToLowerInvariant();
        }

        public static string ToLocaId(this GameStatType type) => "ui_stat_" + LocaName(type);
        public static string ToTooltipLocaId(this GameStatType type) => ToLocaId(type) + "_tooltip";
        public static string ToLocaId(this MapRanking ranking) => "ui_ranking_" + LocaName(ranking);
        public static string ToLocaId(this PointsQuality quality) => "ui_quality_" + LocaName(quality);
        public static string ToLocaId(this HexCellFeature feature) => "feature_" + LocaName(feature);
        public static string ToTooltipLocaId(this HexCellFeature feature) => ToLocaId(feature) + "_tooltip";
        public static string ToLocaId(this HexCellBiome biome) => "biome_" + LocaName(biome);
        public static string ToTooltipLocaId(this HexCellBiome biome) => ToLocaId(biome) + "_tooltip";
        public static string ToLocaId(this MultiplayerTargetScoreType type) => "ui_multiplayer_target_" + LocaName(type);
        public static string ToLocaId(this LocaLanguage language) => "ui_language_" + LocaName(language);
        public static string ToLocaId(this FullScreenMode mode) => "ui_window_mode_" + LocaName(mode);
        public static string ToLocaId(this HDAdditionalCameraData.AntialiasingMode mode) => "ui_antialiasing_" + LocaName(mode);
        #endregion Loca ids

        #region Layout
        public static void ForceRebuildLayout(RectTransform rectTransform)
        {
            if (rectTransform != null)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
            }
        }

        /// <summary>
        /// Rebuilt in list order, so children should come before their parents.
        /// </summary>
        public static void ForceRebuildLayouts(this List<RectTransform> rectTransforms)
        {
            if (rectTransforms == null)
            {
                return;
            }
            for (int i = 0; i < rectTransforms.Count; i++)
            {
                ForceRebuildLayout(rectTransforms[i]);
            }
        }
        #endregion Layout
    }
}
