/*
 * Shows a hover panel for a building, extra card or deck category near a given screen position,
 * filling its name, icon, range and description and adding one InfluenceIcon per shown influence.
 * Each Show method first rejects None and the type already shown, then clears the previous content
 * through RemoveInfluences, fills the containers, rebuilds the layout and only reveals the content
 * after an end-of-frame layout rebuild. The three current-type fields are the shared state: they
 * make a repeated Show a no-op, let the Hide methods pick what to hide, and are all reset to None
 * on every clear. A NotificationHover keeps the panel open while the pointer is over it, and its
 * exit callback triggers the hide.
 */
using MyBox;
using System;
using System.Collections.Generic;
using System.Linq;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Loca;
using SelviNia.UI;
using SelviNia.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace SelviNia.UI
{
    /// <summary>
    /// Panel used as a scene singleton, with static access through Instance.
    /// </summary>
    public class CardInfoPanel : Panel
    {
        [SerializeField, FormerlySerializedAs("tooltipName")] private TMPLocalization cardName;
        [SerializeField] private TMPLocalization cardDescription;
        [SerializeField] private UnityEngine.UI.Image cardIcon;

        [SerializeField] private RectTransform rangeTextTransform;
        [SerializeField] private TMPLocalization rangeText;
        [SerializeField] private RectTransform cardNameLayout;
        [SerializeField] private RectTransform descriptionContainer;

        [SerializeField] private bool showOnlyUnlockedBuildings = true;
        [SerializeField] private RectTransform influenceContainer;
        [SerializeField] private RectTransform allInfluencesContainer;
        [SerializeField] private RectTransform biomeInfluenceContainer;
        [SerializeField] private RectTransform featureInfluenceContainer;
        [SerializeField] private RectTransform buildingInfluenceContainer;
        [SerializeField] private RectTransform mergedBuildingInfluenceContainer;
        [SerializeField] private RectTransform deckInfluenceContainer;
        [SerializeField] private RectTransform buildingCardContainer;
        [SerializeField] private InfluenceIcon influenceIconPrefab;
        [SerializeField, ConditionalField(nameof(showOnlyUnlockedBuildings), true)] private bool showLockedBuildings = true;
        [SerializeField, ConditionalField(nameof(showOnlyUnlockedBuildings), true)] private bool showLockedMergedBuildings = false;

        /// <summary>
        /// Fraction of the canvas width that decides which side of the position the panel opens on;
        /// see SetPosition.
        /// </summary>
        [SerializeField, Range(0f, 1f)] private float leftFromMouseScreenRatio = 0.6f;
        /// <summary>
        /// Added to the horizontal anchor and pivot in SetPosition, pushing the panel away from the
        /// position by this fraction of its own width.
        /// </summary>
        [SerializeField, Range(0f, 0.2f), Tooltip("Distance from mouse")] private float offset_X;
        [SerializeField, Range(0f, 1f), Tooltip("Pivot Alignment: Bottom == 1; Center == 0.5; Top == 0")] private float offset_Y;

        [SerializeField] private RectTransform infoRectTransform;
        [SerializeField] private RectTransform positionRectTransform;
        [SerializeField] private NotificationHover hover;
        [SerializeField] private bool sortByCategory;
        [SerializeField, ConditionalField(nameof(sortByCategory), false)] private bool sortOnlyByBiome;

        [SerializeField] private bool keepShowingOnHover = true;

        public bool isHideable { get; protected set; }

        /// <summary>
        /// Every icon instantiated for the current content, so RemoveInfluences can destroy them
        /// all.
        /// </summary>
        List<InfluenceIcon> icons = new List<InfluenceIcon>();
        /// <summary>
        /// With currentDeckType and currentExtraCardType, records what is on show; None means
        /// nothing of that kind, and RemoveInfluences sets all three to None.
        /// </summary>
        BuildingType currentBuildingType;
        DeckType currentDeckType;
        ExtraCardType currentExtraCardType;
        /// <summary>
        /// Set by OnHover from the NotificationHover callback; while true and keepShowingOnHover is
        /// set, HideInfo does nothing.
        /// </summary>
        bool isHovering;

        [SerializeField] private Canvas canvas;
        private RectTransform rect;
        static CardInfoPanel instance;
        public static CardInfoPanel Instance
        {
            get
            {
                // The lookup only runs when no instance is set yet, for example before Awake or
                // after OnDestroy has cleared it.
                if (instance == null)
                {
                    instance = FindObjectOfType<CardInfoPanel>();
                }
                return instance;
            }
        }

        private void Awake()
        {
            // A later Awake replaces the reference, so the most recently woken panel wins.
            instance = this;
        }
        public override void Start()
        {
            base.Start();
            // The canvas RectTransform size is what SetPosition compares the screen position
            // against.
            rect = canvas.GetComponent<RectTransform>();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Clearing the static lets Instance search the scene again instead of returning a
            // destroyed object.
            instance = null;
        }

        /// <summary>
        /// Showing the same building again returns early, so position and content stay as they are
        /// until something resets currentBuildingType to None.
        /// </summary>
        public void ShowBuildingInfo(BuildingType type, Vector3 position)
        {
            if (type == BuildingType.None)
            {
                HideInfo();
                return;
            }

            if (type == currentBuildingType)
            {
                return;
            }

            // Position and hover callback are set before the config lookup, so they change even
            // when the lookup fails and HideInfo follows.
            SetPosition(position);
            hover.Initialize(OnHover);

            Building building = Configurations._configs.buildings.GetBuildingByType(type);
            if (building != null)
            {
                SetContentActive(false);
                // RemoveInfluences resets currentBuildingType to None, so the new type must be
                // stored after this call.
                RemoveInfluences();
                currentBuildingType = type;
                SetInfos(building.BuildingLoca, building.Image, building.Range);
                ActivateContent(true);

                // The four lists are fetched separately so they can go to separate containers when
                // sortByCategory is set.
                List<InfluenceInfo> biomeInfos = building.GetBiomeInfluences();
                List<InfluenceInfo> featureInfos = building.GetFeatureInfluences();
                List<InfluenceInfo> buildingInfos = building.GetBuildingInfluences(showOnlyUnlockedBuildings);
                List<InfluenceInfo> mergedBuildingInfos = building.GetMergedBuildingInfluences(showOnlyUnlockedBuildings);

                // Three layouts: biomes apart and everything else merged, one container per
                // category, or all four categories merged.
                if (sortByCategory)
                {
                    if (sortOnlyByBiome)
                    {
                        List<InfluenceInfo> allInfos = new List<InfluenceInfo>();
                        allInfos.AddRange(featureInfos);
                        allInfos.AddRange(buildingInfos);
                        allInfos.AddRange(mergedBuildingInfos);
                        // The sort puts highlighted entries first, then higher points, then
                        // unlocked before locked. For example, an entry with points 5 comes before
                        // one with points 8 if only the first is highlighted.
                        allInfos = allInfos.OrderByDescending(x => x.isHighlighted).ThenByDescending(x => x.points).ThenByDescending(x => x.isUnlocked).ToList();
                        // Biome entries get no unlocked key here.
                        biomeInfos = biomeInfos.OrderByDescending(x => x.isHighlighted).ThenByDescending(x => x.points).ToList();


                        ShowInfluences(allInfos, allInfluencesContainer);
                        ShowInfluences(biomeInfos, biomeInfluenceContainer);
                        biomeInfluenceContainer.gameObject.SetActive(biomeInfos.Count > 0);
                        featureInfluenceContainer.gameObject.SetActive(false);
                        buildingInfluenceContainer.gameObject.SetActive(false);
                        mergedBuildingInfluenceContainer.gameObject.SetActive(false);
                        deckInfluenceContainer.gameObject.SetActive(false);
                    }
                    else
                    {
                        biomeInfos = biomeInfos.OrderByDescending(x => x.isHighlighted).ThenByDescending(x => x.points).ToList();
                        featureInfos = featureInfos.OrderByDescending(x => x.isHighlighted).ThenByDescending(x => x.points).ToList();
                        buildingInfos = buildingInfos.OrderByDescending(x => x.isHighlighted).ThenByDescending(x => x.points).ThenByDescending(x => x.isUnlocked).ToList();
                        mergedBuildingInfos = mergedBuildingInfos.OrderByDescending(x => x.isHighlighted).ThenByDescending(x => x.points).ThenByDescending(x => x.isUnlocked).ToList();

                        ShowInfluences(biomeInfos, biomeInfluenceContainer);
                        ShowInfluences(featureInfos, featureInfluenceContainer);
                        ShowInfluences(buildingInfos, buildingInfluenceContainer);
                        ShowInfluences(mergedBuildingInfos, mergedBuildingInfluenceContainer);
                        // The deck container is not touched in this branch because
                        // RemoveInfluences already hid it.
                        allInfluencesContainer.gameObject.SetActive(false);
                    }
                }
                else
                {
                    List<InfluenceInfo> allInfos = new List<InfluenceInfo>();
                    allInfos.AddRange(biomeInfos);
                    allInfos.AddRange(featureInfos);
                    allInfos.AddRange(buildingInfos);
                    allInfos.AddRange(mergedBuildingInfos);
                    allInfos = allInfos.OrderByDescending(x => x.isHighlighted).ThenByDescending(x => x.points).ThenByDescending(x => x.isUnlocked).ToList();

                    ShowInfluences(allInfos, allInfluencesContainer);
                    biomeInfluenceContainer.gameObject.SetActive(false);
                    featureInfluenceContainer.gameObject.SetActive(false);
                    buildingInfluenceContainer.gameObject.SetActive(false);
                    mergedBuildingInfluenceContainer.gameObject.SetActive(false);
                    deckInfluenceContainer.gameObject.SetActive(false);
                }

                RebuildLayout();

                // SetInfos switched the content on, so it is hidden again until the end-of-frame
                // rebuild has sized the new layout.
                SetContentActive(false);
                RebuildLayoutAtEndOfFrame(() =>
                {
                    ActivateContent(true);
                });
            }
            else
            {
                HideInfo();
            }
        }

        public void ShowExtraCardInfo(ExtraCardType type, Vector3 position)
        {

            if (type == ExtraCardType.None)
            {
                HideInfo();
                return;
            }

            if (type == currentExtraCardType)
            {
                return;
            }

            // Unlike ShowBuildingInfo, position and hover are only set after the config lookup
            // succeeds.
            ExtraCard extra = Configurations._configs.extraCards.GetExtraByType(type);
            if (extra != null)
            {
                SetContentActive(false);
                RemoveInfluences();
                currentExtraCardType = type;
                SetPosition(position);
                hover.Initialize(OnHover);
                var name = extra.CardLoca;
                // Range 0 keeps the range text hidden; see SetInfos.
                SetInfos(name, extra.Image, 0);
                // Extra cards are the only show path that fills the description, since
                // RemoveInfluences hides that container on every clear.
                ShowDescription(extra.CardTooltip);

                RebuildLayout();

                SetContentActive(false);
                RebuildLayoutAtEndOfFrame(() =>
                {
                    ActivateContent(true);
                });
            }
            else
            {
                HideInfo();
            }
        }


        public void ShowDeckCategoryInfo(DeckType type, Vector3 position, bool showInfluencesInsteadOfBuildings = false)
        {

            if (type == DeckType.None)
            {
                HideInfo();
                return;
            }

            if (type == currentDeckType)
            {
                return;
            }

            Deck deck = Configurations._configs.decks.GetDeckByType(type);
            if (deck != null)
            {
                SetContentActive(false);
                RemoveInfluences();
                currentDeckType = type;
                SetPosition(position);
                hover.Initialize(OnHover);

                SetInfos(deck.DeckLoca, deck.Image, 0);

                // Callers choose between the deck's biome and feature synergies and the list of
                // buildings the deck currently deals.
                if (showInfluencesInsteadOfBuildings)
                {
                    ShowDeckInfluences(deck);
                }
                else
                {
                    ShowDeckBuildings(deck);
                }

                RebuildLayout();


                SetContentActive(false);
                RebuildLayoutAtEndOfFrame(() =>
                {
                    ActivateContent(true);
                });
            }
            else
            {
                HideInfo();
            }
        }

        void ShowDescription(string locaId)
        {
            // A null or empty id hides the whole description block instead of showing an empty
            // text.
            if (!string.IsNullOrEmpty(locaId))
            {
                cardDescription.SetLoca(locaId);
                descriptionContainer.gameObject.SetActive(true);
            }
            else
            {
                descriptionContainer.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Adds icons to the container for entries that pass the lock rules, with all icons
        /// recorded in the icons list. Unlocked entries always show. Locked deck buildings show
        /// when they carry a deckLocaId and are otherwise only counted. Locked merged buildings
        /// show only when showLockedMergedBuildings is set. Any other locked entry is skipped.
        /// </summary>
        private void ShowInfluences(List<InfluenceInfo> influences, RectTransform container)
        {
            int shownInfluences = 0;
            int disabledDeckBuilding = 0;
            foreach (InfluenceInfo inf in influences)
            {
                if (inf.isUnlocked)
                {
                    InfluenceIcon newIco = Instantiate(influenceIconPrefab, container);
                    newIco.ShowInfluence(inf);
                    icons.Add(newIco);
                    shownInfluences++;
                }
                else
                {
                    if (inf.type == InfluenceType.DeckBuilding)
                    {
                        if (inf.deckLocaId != null)
                        {
                            InfluenceIcon newIco = Instantiate(influenceIconPrefab, container);
                            newIco.ShowInfluence(inf);
                            icons.Add(newIco);
                            shownInfluences++;
                            continue;
                        }
                        else
                        {
                            disabledDeckBuilding++;
                            continue;
                        }
                    }

                    if (inf.type == InfluenceType.MergedBuilding && showLockedMergedBuildings)
                    {
                        InfluenceIcon newIco = Instantiate(influenceIconPrefab, container);
                        newIco.ShowInfluence(inf);
                        icons.Add(newIco);
                        shownInfluences++;
                    }
                }
            }

            // All counted deck buildings collapse into a single summary icon placed last. For
            // example, three locked deck buildings without deckLocaId produce one icon built with
            // the count 3.
            if (disabledDeckBuilding > 0)
            {
                InfluenceIcon newIco = Instantiate(influenceIconPrefab, container);
                newIco.ShowAdditionalInfluences(disabledDeckBuilding);
                icons.Add(newIco);
            }

            // Activation follows the input count, not the shown count, so a list of only skipped
            // locked entries still leaves an empty container visible.
            container.gameObject.SetActive(influences.Count > 0);
        }

        private void ShowDeckBuildings(Deck deck)
        {
            // For a deck the local player has not unlocked, nothing is added and
            // buildingCardContainer stays hidden from RemoveInfluences.
            if (Game.currentGame.localPlayer.GetUnlockedDecks().Contains(deck.DeckType))
            {
                int level = Game.currentGame.localPlayer.GetCurrentDeckLevel(deck.DeckType);
                List<DeckBuilding> buildingsToDeck = deck.GetUnlockedMainDeckWeightedBuildings(level);
                List<InfluenceInfo> list = new List<InfluenceInfo>();
                foreach (DeckBuilding deckBuilding in buildingsToDeck)
                {
                    Building build = Configurations._configs.buildings.GetBuildingByType(deckBuilding.buildingType);
                    // Each entry is built unlocked, with 0 points, not highlighted and with no
                    // deckLocaId, so ShowInfluences shows every building returned for the player's
                    // current deck level.
                    InfluenceInfo info = new InfluenceInfo(InfluenceType.DeckBuilding, build.BuildingLoca, build.TooltipLoca, build.Image, 0, false, true, null);
                    list.Add(info);
                }
                ShowInfluences(list, buildingCardContainer);
            }
        }

        private void ShowDeckInfluences(Deck deck)
        {
            List<InfluenceInfo> allInfluences = new List<InfluenceInfo>();

            // Biome synergies are listed before feature synergies, and neither is sorted.
            foreach (HexCellBiome biome in deck.DeckBiomeSynergies)
            {
                MapBiome mapBiome = Configurations._configs.mapBiomes.GetBiomeByType(biome);
                allInfluences.Add(new InfluenceInfo(InfluenceType.Biome, mapBiome.BiomeType.ToLocaId(), mapBiome.BiomeType.ToTooltipLocaId(), mapBiome.Image, 0));
            }

            foreach (HexCellFeature feature in deck.DeckFeaturesSynergies)
            {
                MapFeature mapFeature = Configurations._configs.mapFeatures.GetMapFeatureByType(feature);
                allInfluences.Add(new InfluenceInfo(InfluenceType.Feature, mapFeature.FeatureType.ToLocaId(), mapFeature.FeatureType.ToTooltipLocaId(), mapFeature.Image, 0));
            }

            for (int i = 0; i < allInfluences.Count; i++)
            {
                InfluenceInfo inf = allInfluences[i];
                InfluenceIcon newIco = Instantiate(influenceIconPrefab, deckInfluenceContainer);
                // These icons go straight into deckInfluenceContainer with the flagged
                // ShowInfluence overload, skipping the lock rules of ShowInfluences.
                newIco.ShowInfluence(inf, true, false, false, true, false, false, true);
                icons.Add(newIco);
            }

            deckInfluenceContainer.gameObject.SetActive(allInfluences.Count > 0);
        }

        void SetInfos(string name, Sprite icon, int range)
        {
            cardName.SetLoca(name);
            cardIcon.sprite = icon;

            // The range text is optional. When its transform is assigned, it is only shown for
            // ranges above zero, so callers that pass 0 hide it.
            if (rangeTextTransform != null)
            {
                rangeText.SetLoca(range.ToString());
                rangeTextTransform.gameObject.SetActive(range > 0);
            }
            ActivateContent(true);
        }

        void SetPosition(Vector3 position)
        {
            infoRectTransform.position = position;
            // The position is in screen pixels, so the canvas width is scaled by scaleFactor to
            // match. For example, with a 1920 wide canvas, ratio 0.6 and scale 1, the threshold is
            // 1152. An x of 1300 puts the pivot at the right edge and the panel opens to the left
            // of the position.
            bool right = position.x > rect.sizeDelta.x * leftFromMouseScreenRatio * canvas.scaleFactor;
            float x = right ? 1 : 0;
            // On the right side the offset raises the pivot above 1, and on the left side it
            // lowers it below 0. Both leave a gap between the panel and the position.
            float offset = right ? offset_X : -offset_X;
            positionRectTransform.anchorMin = new Vector2(x + offset, offset_Y);
            positionRectTransform.anchorMax = new Vector2(x + offset, offset_Y);
            // Anchor and pivot are set to the same point so the panel's edge lines up with
            // infoRectTransform, which sits at the position.
            positionRectTransform.pivot = new Vector2(x + offset, offset_Y);

            RebuildLayout();
        }

        public void HideBuildingInfo(BuildingType type)
        {
            // Hides when nothing of this kind is current or the given type matches it, so hiding a
            // type that is not shown has no effect.
            if (currentBuildingType == BuildingType.None || currentBuildingType == type)
            {
                HideInfo();
            }
        }

        public void HideExtraCardInfo(ExtraCardType type)
        {
            if (currentExtraCardType == ExtraCardType.None || currentExtraCardType == type)
            {
                HideInfo();
            }
        }
        public void HideDeckInfo(DeckType type)
        {
            if (currentDeckType == DeckType.None || currentDeckType == type)
            {
                HideInfo();
            }
        }
        public void HideInfo()
        {
            // While the pointer is over the panel the hide request is dropped. OnHover retries the
            // hide when the pointer leaves.
            if (keepShowingOnHover && isHovering)
            {
                return;
            }
            // RemoveInfluences is handed to ActivateContent as a callback, so the content and
            // current types are cleared as part of hiding.
            ActivateContent(false, RemoveInfluences);
        }

        public void TryHideInfo()
        {
            // Passes whenever any one of the three types is None, and RemoveInfluences sets the
            // other two to None on every show.
            if (currentBuildingType == BuildingType.None || currentDeckType == DeckType.None || currentExtraCardType == ExtraCardType.None)
            {
                HideInfo();
            }
        }

        private void OnHover(bool hover)
        {
            isHovering = hover;
            if (!hover)
            {
                // Leaving the panel tries the hide that may have been dropped while hovering.
                TryHideInfo();
            }
        }

        public void RemoveInfluences()
        {
            // Resetting all three types lets the next Show of any type pass its same-type check.
            currentBuildingType = BuildingType.None;
            currentDeckType = DeckType.None;
            currentExtraCardType = ExtraCardType.None;

            foreach (InfluenceIcon icon in icons)
            {
                Destroy(icon.gameObject);
            }
            icons.Clear();
            // Every container is switched off, so each Show only turns on the ones it fills.
            descriptionContainer.gameObject.SetActive(false);
            allInfluencesContainer.gameObject.SetActive(false);
            biomeInfluenceContainer.gameObject.SetActive(false);
            featureInfluenceContainer.gameObject.SetActive(false);
            buildingInfluenceContainer.gameObject.SetActive(false);
            mergedBuildingInfluenceContainer.gameObject.SetActive(false);
            buildingCardContainer.gameObject.SetActive(false);
            deckInfluenceContainer.gameObject.SetActive(false);
            RebuildLayout();
        }
    }

    /// <summary>
    /// Data for one influence icon: what it refers to, its points and its lock and highlight state,
    /// which drive both sorting and ShowInfluences filtering.
    /// </summary>
    public struct InfluenceInfo
    {
        public InfluenceType type;
        public string locaId;
        /// <summary>
        /// A null deckLocaId marks a locked deck building that ShowInfluences folds into the
        /// summary icon instead of showing.
        /// </summary>
        public string deckLocaId;
        public string tooltipLocaId;
        public Sprite image;
        public int points;
        public bool isUnlocked;
        public bool isHighlighted;

        /// <summary>
        /// Defaults give an unlocked, non-highlighted entry with no deckLocaId. The last parameter
        /// is stored in deckLocaId.
        /// </summary>
        public InfluenceInfo(InfluenceType type, string locaId, string tooltipLocaId, Sprite image, int points, bool isHighlighted = false, bool isUnlocked = true, string infoLocaId = null)
        {
            this.type = type;
            this.locaId = locaId;
            this.deckLocaId = infoLocaId;
            this.tooltipLocaId = tooltipLocaId;
            this.image = image;
            this.points = points;
            this.isUnlocked = isUnlocked;
            this.isHighlighted = isHighlighted;
        }
    }
}
