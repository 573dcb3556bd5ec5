/*
 * Builds a grid of selectable map preset buttons from the configured free and terra map lists. The
 * grid has a free section and a terra section, each headed by a separator and laid out in rows of
 * columCount entries. CreatePresets creates every row and preset under the toggle group and gives
 * each preset its map config and highscore data. It also records locked presets and picks one
 * default toggle to switch on. OnEnable later reselects that default and rechecks the recorded
 * locked presets, so it depends on CreatePresets having filled that state.
 */
using System;
using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.UI
{
    public class MapPresetPanel : Panel
    {
        /// <summary>
        /// Chooses which sections CreatePresets builds: All builds both sections, while Free and
        /// Terra each build only their own.
        /// </summary>
        public enum PresetDisplayMode
        {
            All,
            Free,
            Terra,
        }

        //
        // Layout
        //
        [SerializeField]
        private int columCount = 3;

        [SerializeField]
        private MapPreset presetPrefab;
        [SerializeField]
        private ToggleGroup toggleGroup;
        [SerializeField]
        private Transform rowDummy;

        //
        // Loca
        //
        [Header("Loca")]
        [SerializeField]
        private string categoryFreeLocaId = "ui_presets_category_free";
        [SerializeField]
        private string categoryTerraLocaId = "ui_presets_category_terra";

        [SerializeField]
        private SimpleTextAndImage seperatorDummy;

        /// <summary>
        /// When false, the first free preset becomes the default selection; when true, the first
        /// terra preset does.
        /// </summary>
        [SerializeField, Tooltip("Select first relaxed terra instead")]
        private bool selectFirstScenario;

        /// <summary>
        /// Presets that were locked when CreatePresets ran. Entries stay in the list after they
        /// unlock, and OnEnable skips those by their stored flag.
        /// </summary>
        private List<MapPreset> lockedPresets = new();
        /// <summary>
        /// Only assigned while still null, and nothing in this class clears it, so the first preset
        /// picked stays the default across calls.
        /// </summary>
        private MapPreset defaultSelectedPrefab;

        public void CreatePresets(
            Action<Configs.Map> onPresetSelected,
            PresetDisplayMode mode = PresetDisplayMode.All,
            bool allowSelectLockedPresets = true)
        {
            Configs.Map[] freeMaps = Configurations._configs.mapInfos.GetOrderedFreePresets();
            Configs.Map[] terraMaps = Configurations._configs.mapInfos.GetOrderedTerraPresets();
            HighscoreData highscoreData = GameManager.highscores;
            List<Toggle> toggles = new List<Toggle>();
            // Index into toggles of the toggle switched on at the end. It stays 0 when no default
            // is picked in this call, for example in Terra mode with selectFirstScenario false, so
            // the first toggle built is switched on.
            int toggleToSelect = 0;

            // The separator is created before the list check, so the section heading appears even
            // when the section has no maps.
            if (mode == PresetDisplayMode.All || mode == PresetDisplayMode.Free)
            {
                // seperator
                var seperator = Instantiate(seperatorDummy, toggleGroup.transform);
                seperator.SetLoca(categoryFreeLocaId);
                seperator.gameObject.SetActive(true);

                if (freeMaps != null && freeMaps.Length > 0)
                {
                    // Rounds up so a partial last row is still created: 7 maps with 3 columns
                    // gives ceil(2.33) = 3 rows.
                    int rowCount = (int)Math.Ceiling((float)freeMaps.Length / columCount);

                    for (int j = 0; j < rowCount; j++)
                    {
                        var row = Instantiate(rowDummy, toggleGroup.transform);
                        row.gameObject.SetActive(true);
                        forcedRebuildTransforms.Add(row.GetComponent<RectTransform>());

                        for (int i = 0; i < columCount; i++)
                        {
                            // Row-major index: row 2, column 1 gives 2 * 3 + 1 = 7. With 7 maps,
                            // indices 7 and 8 fail the check below, so the last row holds only
                            // index 6.
                            int index = j * columCount + i;

                            if (index < freeMaps.Length)
                            {
                                var config = freeMaps[index];
                                var preset = Instantiate(presetPrefab, row);
                                // Scenario maps get plain highscore data and free-terra maps get
                                // tier data. A config that is neither skips Initialize but still
                                // gets unlock state and toggle setup.
                                if (config.IsScenarioTerra)
                                {
                                    var highscoreEntryData = highscoreData.GetHighscoreDataForMap(config.MapSize, config.MapShape);
                                    preset.Initialize(config, highscoreEntryData, onPresetSelected);
                                }
                                else if (config.IsFreeTerra)
                                {
                                    var highscoreEntryData = highscoreData.GetTierHighscoreDataForMap(config.MapSize, config.MapShape);
                                    preset.Initialize(config, highscoreEntryData, onPresetSelected);
                                }
                                bool unlocked = preset.IsUnlocked(config.UnlockID);
                                preset.SetUnlocked(unlocked, config.UnlockID);
                                if (!unlocked)
                                {
                                    lockedPresets.Add(preset);
                                }
                                preset.toggle.group = toggleGroup;
                                // Assigned after SetUnlocked, so this value replaces whatever
                                // interactable state that call left. With allowSelectLockedPresets
                                // true, even locked presets can be clicked.
                                preset.toggle.interactable = allowSelectLockedPresets || unlocked;
                                if (defaultSelectedPrefab == null && !selectFirstScenario)
                                {
                                    defaultSelectedPrefab = preset;
                                    // The count before the Add below equals this toggle's index in
                                    // toggles.
                                    toggleToSelect = toggles.Count;
                                }
                                toggles.Add(preset.toggle);
                            }
                        }
                    }
                }
            }

            if (mode == PresetDisplayMode.All || mode == PresetDisplayMode.Terra)
            {
                // seperator
                var seperator = Instantiate(seperatorDummy, toggleGroup.transform);
                seperator.SetLoca(categoryTerraLocaId);
                seperator.gameObject.SetActive(true);

                if (terraMaps != null && terraMaps.Length > 0)
                {
                    // Same rounding as the free section: any remainder gets its own partially
                    // filled row.
                    int rowCount = (int)Math.Ceiling((float)terraMaps.Length / columCount);

                    for (int j = 0; j < rowCount; j++)
                    {
                        var row = Instantiate(rowDummy, toggleGroup.transform);
                        row.gameObject.SetActive(true);
                        forcedRebuildTransforms.Add(row.GetComponent<RectTransform>());
                        for (int i = 0; i < columCount; i++)
                        {
                            int index = j * columCount + i;

                            if (index < terraMaps.Length)
                            {
                                var config = terraMaps[index];
                                var preset = Instantiate(presetPrefab, row);
                                if (config.IsScenarioTerra)
                                {
                                    var highscoreEntryData = highscoreData.GetHighscoreDataForMap(config.MapSize, config.MapShape);
                                    preset.Initialize(config, highscoreEntryData, onPresetSelected);
                                }
                                else if (config.IsFreeTerra)
                                {
                                    var highscoreEntryData = highscoreData.GetTierHighscoreDataForMap(config.MapSize, config.MapShape);
                                    preset.Initialize(config, highscoreEntryData, onPresetSelected);
                                }
                                bool unlocked = preset.IsUnlocked(config.UnlockID);
                                preset.SetUnlocked(unlocked, config.UnlockID);
                                if (!unlocked)
                                {
                                    lockedPresets.Add(preset);
                                }
                                preset.toggle.group = toggleGroup;
                                preset.toggle.interactable = allowSelectLockedPresets || unlocked;
                                // Only taken when selectFirstScenario is true, the mirror of the
                                // free section's check, which needs it false.
                                if (defaultSelectedPrefab == null && selectFirstScenario)
                                {
                                    defaultSelectedPrefab = preset;
                                    toggleToSelect = toggles.Count;
                                }
                                toggles.Add(preset.toggle);
                            }
                        }
                    }
                }
            }

            // All toggles are switched off first and then only the chosen one is switched on, so
            // the group ends with exactly one selected. Nothing is touched when no preset was
            // built.
            if (toggles.Count > 0)
            {
                for (int i = 0; i < toggles.Count; i++)
                {
                    toggles[i].isOn = false;
                }
                toggles[toggleToSelect].isOn = true;
            }
        }

        /// <summary>
        /// On each enable, reselects the default preset and re-queries unlock state for presets
        /// that were locked. Presets unlocked since creation then update without rebuilding the
        /// grid.
        /// </summary>
        private void OnEnable()
        {
            if (defaultSelectedPrefab != null)
            {
                defaultSelectedPrefab.Select();
            }
            for (int i = 0; i < lockedPresets.Count; ++i)
            {
                // Presets already flagged unlocked are skipped; the rest are queried again with
                // their stored unlock id.
                if (!lockedPresets[i].IsSetUnlocked)
                {
                    bool unlocked = lockedPresets[i].IsUnlocked(lockedPresets[i].UnlockID);
                    lockedPresets[i].SetUnlocked(unlocked, lockedPresets[i].UnlockID);
                }
            }
        }
    }
}
