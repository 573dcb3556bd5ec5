/*
 * One row in a save list. It stores a save path and the select and delete handlers, shows a name
 * at once, then fills in the date, description, icon, background, medals or tier from
 * SaveLoadManager's basic infos a frame later. The public Initialize sets the path and handlers
 * first, then SetInfo clears the old text and starts the SetGameInfo coroutine. The buttons call
 * OnSelect and OnDelete, which pass the stored path back to the list's handlers.
 */
using System;
using System.Collections;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Loca;
using SelviNia.Settings;
using SelviNia.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace SelviNia.Save
{
    public class SaveSlot : MonoBehaviour
    {
        [SerializeField]
        private Image background;
        [SerializeField]
        private bool tintBackground = true;
        [SerializeField]
        private Image icon;
        [SerializeField]
        private TextMeshProUGUI nameText;
        [SerializeField]
        private TMPLocalization descriptionTextLoca;
        [SerializeField]
        private TextMeshProUGUI dateText;

        [SerializeField]
        private TMPLocalization buttonTextLoca;
        [SerializeField]
        private GameObject additionalIcon;
        [SerializeField]
        private GameObject InfoIfInvalid;
        [SerializeField]
        private Button selectButton;
        [SerializeField]
        private Button deleteButton;

        /// <summary>
        /// medals[i] is shown when the ranking's integer value is greater than i. For example, a
        /// ranking of 2 shows medals 0 and 1.
        /// </summary>
        [Tooltip("MUST be in correct order")]
        [SerializeField]
        private GameObject[] medals;

        [SerializeField]
        protected GameObject tierContainer = default;
        [SerializeField]
        protected GameObject sandboxContainer = default;
        [SerializeField]
        [FormerlySerializedAs("tier")]
        private Image tierImage = null;
        [SerializeField]
        private Image tierBackground = null;
        [SerializeField]
        private bool useLongTimeFormat = false;

        /// <summary>
        /// Passed to both handlers, so the list knows which save a button refers to.
        /// </summary>
        private string path = "";

        private Action<string> onSelect;
        private Action<string> onDelete;

        /// <summary>
        /// Clearing the handlers drops this slot's references to the panel that created it.
        /// </summary>
        private void OnDestroy()
        {
            onSelect = null;
            onDelete = null;
        }

        public void Initialize(string path, string name, string buttonLoca, Action<string> onSelect, Action<string> onDelete, bool isAutoSave = false, bool selectableOnlyWhenValid = false)
        {
            Initialize(path, buttonLoca, onSelect, onDelete, isAutoSave);

            SetInfo(path, isAutoSave, selectableOnlyWhenValid);
        }

        private void Initialize(string path, string buttonLoca, Action<string> onSelect, Action<string> onDelete, bool isAutosave = false)
        {
            this.path = path;
            // Handlers are replaced, not added, so calling Initialize again on one slot keeps only
            // the latest handlers.
            this.onSelect = onSelect;
            this.onDelete = onDelete;

            // A button stays hidden when no handler was given for it.
            selectButton.gameObject.SetActive(onSelect != null);
            deleteButton.gameObject.SetActive(onDelete != null);

            // The extra icon marks an autosave row.
            additionalIcon.SetActive(isAutosave);

            buttonTextLoca.SetLoca(buttonLoca);
        }

        public void SetInfo(string path, bool isAutoSave = false, bool selectableOnlyWhenValid = false)
        {
            if (isAutoSave)
            {
                nameText.text = LocaDB.Get(SaveLoadManager.Instance.autosaveNameLoca, CurrentSettings.currentLanguage);
            }
            else
            {
                // A first name taken from the file name without its suffix, shown until the stored
                // name loads.
                nameText.text = Helper.PathToFilename(path, GameData.saveAppendix);
            }

            // Cleared so a reused slot does not show stale date or description while loading.
            dateText.text = "";
            descriptionTextLoca.SetLoca("");

            StartCoroutine(SetGameInfo(path, isAutoSave, selectableOnlyWhenValid));
        }

        public IEnumerator SetGameInfo(string path, bool isAutoSave = false, bool selectableOnlyWhenValid = false)
        {
            if (selectableOnlyWhenValid)
            {
                // Selection stays disabled until the info reports a valid save version. When no
                // info comes back, the button stays disabled.
                selectButton.interactable = false;
            }

            yield return 0;

            SaveLoadManager.Instance.GetBasicInfosFrom(path, (basicInfos) => {
                // Without info, the file name stays and the date and description remain empty.
                if (basicInfos.HasValue)
                {
                    if (selectableOnlyWhenValid)
                    {
                        selectButton.interactable = basicInfos.Value.isValidSaveGameVersion;
                        InfoIfInvalid.SetActive(!basicInfos.Value.isValidSaveGameVersion);
                    }

                    if (isAutoSave)
                    {
                        nameText.text = LocaDB.Get(SaveLoadManager.Instance.autosaveNameLoca, CurrentSettings.currentLanguage);
                    }
                    else
                    {
                        // The name stored inside the save replaces the file-based name.
                        nameText.text = basicInfos.Value.name;
                    }

                    // The localized string is used as a .NET date format. The medium format
                    // applies unless useLongTimeFormat is set.
                    string dateFormat = LocaDB.Get(Timestamp.datetimeMediumLocaId, CurrentSettings.currentLanguage);
                    if (useLongTimeFormat)
                    {
                        dateFormat = LocaDB.Get(Timestamp.datetimeLongLocaId, CurrentSettings.currentLanguage);
                    }
                    dateText.text = basicInfos.Value.timestamp.dateTime.ToString(dateFormat);

                    Configs.Map map = SelviNia.Configs.Configurations._configs.mapInfos.GetMapBySizeAndShape(basicInfos.Value.mapSize, basicInfos.Value.mapShape);
                    // When no map matches the size and shape, the icon, background and description
                    // stay unchanged.
                    if (map != null)
                    {
                        // Default text is map name and points, for example "Map - 1200".
                        string descriptionText = $"{map.Loca} - {basicInfos.Value.currentPoints}";

                        if (tintBackground)
                        {
                            background.color = map.Color;
                        }
                        icon.sprite = map.MapIcon;

                        if (basicInfos.Value.gameMode == GameMode.Sandbox)
                        {
                            // Sandbox rows show the prefix and map name without points.
                            descriptionText = $"{LocaDB.Get(SaveLoadManager.Instance.sanboxPrefixLoca, CurrentSettings.currentLanguage)} - {map.Loca}";

                            sandboxContainer.gameObject.SetActive(true);
                        }
                        else
                        {
                            sandboxContainer.gameObject.SetActive(false);

                            if (map.IsScenarioTerra)
                            {
                                MapRanking medal = map.GetMapRakingFromPoints(basicInfos.Value.currentPoints);
                                // When the ranking is None, the medals are left as they were.
                                if (medal != MapRanking.None)
                                {
                                    for (int i = 0; i < medals.Length; i++)
                                    {
                                        medals[i].SetActive(i <= ((int)medal - 1));
                                    }
                                }

                                tierContainer.gameObject.SetActive(false);
                                // Scenario rows show points against the gold threshold, for
                                // example "Map - 800/1000".
                                descriptionText = $"{map.Loca} - {basicInfos.Value.currentPoints}/{map.GoldMedalPoints}";
                            }
                            else if (map.IsFreeTerra)
                            {
                                // Free maps derive a level from points and a tier from that level.
                                // All medals are hidden first, because tiers replace medals here.
                                int level = map.GetLevelFromPoints_CorrectCalc_CurrentlyUseForTiersOnly(basicInfos.Value.currentPoints);

                                for (int medal = 0; medal < medals.Length; medal++)
                                {
                                    medals[medal].SetActive(false);
                                }

                                MapTier mapTier = map.GetCurrentReachedTierFromLevel(level);
                                if (mapTier.tierType != TierType.None)
                                {
                                    var activeTier = SelviNia.Configs.Configurations._configs.tiers.GetTierByType(mapTier.tierType);
                                    if (activeTier != null)
                                    {
                                        if (tierImage != null)
                                        {
                                            tierImage.sprite = activeTier.Icon;
                                        }
                                        if (tierBackground != null)
                                        {
                                            tierBackground.color = activeTier.BackgroundColor;
                                        }
                                    }
                                    tierContainer.gameObject.SetActive(true);
                                }
                            }
                        }

                        descriptionTextLoca.SetLoca(descriptionText);
                    }
                }
            });
        }

        public void OnSelect()
        {
            // When the slot was initialized without a handler, the press does nothing.
            onSelect?.Invoke(path);
        }

        public void OnDelete()
        {
            onDelete?.Invoke(path);
        }
    }
}
