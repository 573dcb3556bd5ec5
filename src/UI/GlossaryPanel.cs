/*
 * Builds and refreshes the glossary UI. It has three parts: a list of merged-building entries
 * built from the merged-building config, a detail view, and a parent panel that sets the glossary
 * heading for each tab. The detail view shows the selected entry's name, icon, six-slot formation
 * and rewards. An entry counts as discovered once MetaProgression reports its UnlockID objective
 * as completed; undiscovered entries show lockedLocaId and a locked icon instead. Initialize
 * builds the list and hooks LateInit, which subscribes to objective completion and to building and
 * deck unlock events. Those events put affected entries into a pending set, whose list-button
 * indicator stays on until the entry is opened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Loca;

namespace SelviNia.UI
{
    public class GlossaryMergedBuildingsPanel: TabPanel
    {
        [SerializeField] public string headingLocaId = "ui_merged_building_reward_points";
        [SerializeField] public string lockedLocaId = "ui_locked_merged_building";

        [SerializeField] public Sprite lockedMergedBuildigIcon;
        [SerializeField] TMPLocalization buildingNameLoca;
        [SerializeField] Image mergedBuildingIcon;
        [SerializeField] BuildingIcon centerBuildingIcon;
        /// <summary>
        /// SetFormationIcons always fills indexes 0 to 5, so this inspector array must hold six
        /// assigned icons.
        /// </summary>
        [SerializeField] BuildingIcon[] outerBuildingIcons = new BuildingIcon[6];
        [SerializeField] GameObject rewardRootObject;
        [SerializeField] GameObject rewardUnrevealedContainer;
        [SerializeField] RectTransform rewardPointsContainer;
        [SerializeField] TMPLocalization rewardPointsLoca;
        /// <summary>
        /// Loca id for the points line; the reward amount is inserted into it as a Number tag.
        /// </summary>
        [SerializeField] string pointsRewardLocaId = "";
        [SerializeField] RectTransform rewardCardContainer;
        [SerializeField] ExtraCardButton rewardExtraCardPrefab;
        [SerializeField] BuildingCardButton rewardBuildingCardPrefab;
        [SerializeField] MergedBuildingSpawnReward rewardSpawnPrefab;

        [SerializeField] RectTransform mergedBuildingListContainer;
        [SerializeField] GlossaryScrollEntry mergedBuildingButtonPrefab;
        [SerializeField] GameObject listSeperatorPrefab;

        /// <summary>
        /// When true, LateInit subscribes each undiscovered entry to its unlock objective, so the
        /// list updates as soon as the objective completes.
        /// </summary>
        [SerializeField] bool showOnlyIfDiscovered = true;
        /// <summary>
        /// When true, a formation building that is itself unlocked is drawn revealed even if the
        /// merged building is undiscovered, and building and deck unlock events are listened to.
        /// </summary>
        [SerializeField] bool showFormationBuildingAlreadyWhenUnlocked = true;

        private MergedBuildingSpawnReward currentSpawnReward;
        private List<ExtraCardButton> currentExtraCards = new List<ExtraCardButton>();
        private List<BuildingCardButton> currentDeckBuildings = new List<BuildingCardButton>();

        /// <summary>
        /// List buttons in config order; they are found again by GameObject name, not by index.
        /// </summary>
        private List<GlossaryScrollEntry> locaTextButtons = new List<GlossaryScrollEntry>();

        /// <summary>
        /// Entry shown last, possibly null; OnActivate redraws it so the detail view reflects
        /// unlocks that happened while the tab was hidden.
        /// </summary>
        private MergedBuilding lastMergedBuilding = null;

        /// <summary>
        /// Types whose formation gained an unlocked building since the entry was last opened; each
        /// type is held at most once and drives that button's indicator.
        /// </summary>
        private List<MergedBuildingType> mergedBuildingsWithNewUnlocks = new List<MergedBuildingType>();

        /// <summary>
        /// Refreshes whenever the GameObject is enabled, in addition to the onActivated hook
        /// registered in Start.
        /// </summary>
        private void OnEnable()
        {
            OnActivate();
        }

        public override void Start()
        {
            base.Start();
            onActivated += OnActivate;
        }

        private void OnActivate()
        {
            UpdateMergedBuildingButtons();
            ShowMergedBuilding(lastMergedBuilding);
        }

        public void Initialize()
        {
            // Removing before adding keeps LateInit subscribed once, even if Initialize is called
            // repeatedly.
            Game.currentGame.onLateStartLocalGame -= LateInit;
            Game.currentGame.onLateStartLocalGame += LateInit;
            CreateMergedBuildingsList();
        }

        protected override void OnDestroy() {
            Game.currentGame.onLateStartLocalGame -= LateInit;
            Game.currentGame.onLocalPlayerInitialized -= CreateMergedBuildingsList;
            Game.currentGame.onBuildingUnlocked -= OnBuildingUnlocked;
            Game.currentGame.onDeckUnlocked -= OnDeckUnlocked;
            base.OnDestroy();
        }

        private void LateInit()
        {
            // MergedBuilding als freigeschaltet anzeigen, wenn das Objective abgeschlossen wird
            if (showOnlyIfDiscovered)
            {
                List<MergedBuilding> mergedBuildings = Configurations._configs.mergedBuildings.GetAllMergedBuildings();
                for (int i = 0; i < mergedBuildings.Count; i++)
                {
                    // Entries that are already discovered need no listener, because they are drawn
                    // as unlocked from the start.
                    if (!MergedBuildingIsDiscovered(mergedBuildings[i]))
                    {
                        Objectives.BaseObjective objective = Objectives.GlobalObjectiveManager.GetObjective(mergedBuildings[i].UnlockID, Objectives.ObjectiveType.Unlock);
                        if (objective != null)
                        {
                            // Copies the element because a lambda capturing i would read the
                            // loop's final value, one past the last index, by the time the
                            // objective completes.
                            MergedBuilding temp = mergedBuildings[i];
                            objective.onComplete += () => OnMergedBuildingUnlocked(temp);
                        }
                    }
                }
            }
            if (showFormationBuildingAlreadyWhenUnlocked)
            {
                Game.currentGame.onBuildingUnlocked += OnBuildingUnlocked;
                Game.currentGame.onDeckUnlocked += OnDeckUnlocked;
            }
        }

        public void CreateMergedBuildingsList()
        {
            List<MergedBuilding> mergedBuildings = Configurations._configs.mergedBuildings.GetAllMergedBuildings();
            if (mergedBuildings.Count > 0)
            {
                TabBar tabBar = mergedBuildingListContainer.GetComponent<TabBar>();
                for (int i = 0; i < mergedBuildings.Count; i++)
                {
                    MergedBuildingType mergedBuildingType = mergedBuildings[i].MergedBuildingType;

                    GlossaryScrollEntry mergedBuildingButton = Instantiate(mergedBuildingButtonPrefab, mergedBuildingListContainer);
                    // Added to the list before SetButtonText runs, so the name lookup inside it
                    // can find this button.
                    locaTextButtons.Add(mergedBuildingButton);
                    // This name is the key GetMergedBuildingButton searches for, so both places
                    // must build it the same way.
                    mergedBuildingButton.name = "MergedBuildingButton_" + mergedBuildings[i].MergedBuildingType.ToString();
                    SetButtonText(mergedBuildings[i], MergedBuildingIsDiscovered(mergedBuildings[i]));
                    // mergedBuildingType is declared inside the loop, so each click handler
                    // captures its own entry's type.
                    mergedBuildingButton.onClick += () => { ShowMergedBuilding(mergedBuildingType); };

                    if (tabBar != null)
                    {
                        TabButton tabButton = mergedBuildingButton.GetComponent<TabButton>();
                        if (tabButton != null)
                        {
                            tabBar.AddTabButton(tabButton);
                            // Only the first entry's tab is selected, matching the first entry
                            // shown at the end of this method.
                            if (i == 0)
                            {
                                tabButton.SelectAndShow(true);
                            }
                        }
                    }
                    
                    // Separators go only between entries: three entries get two separators.
                    if (i < mergedBuildings.Count - 1)
                    {
                        Instantiate(listSeperatorPrefab, mergedBuildingListContainer);
                    }
                }
            }
            if (mergedBuildings.Count > 0)
            {
                ShowMergedBuilding(mergedBuildings[0]);
            }
        }

        /// <summary>
        /// Recomputes every button's label and indicator from current discovery and the pending
        /// set; this covers updates that the event handlers skip while the tab is inactive.
        /// </summary>
        private void UpdateMergedBuildingButtons()
        {
            List<MergedBuilding> mergedBuildings = Configurations._configs.mergedBuildings.GetAllMergedBuildings();
            if (mergedBuildings.Count > 0)
            {
                for (int i = 0; i < mergedBuildings.Count; i++)
                {
                    SetButtonText(mergedBuildings[i], MergedBuildingIsDiscovered(mergedBuildings[i]));
                }
            }
        }

        public void ShowMergedBuilding(MergedBuildingType mergedBuildingType, bool showAllInfos = false)
        {
            // If the config returns null for this type, the overload below stores null and returns
            // without drawing.
            MergedBuilding mergedBuilding = Configurations._configs.mergedBuildings.GetMergedBuildingByType(mergedBuildingType);
            ShowMergedBuilding(mergedBuilding, showAllInfos);
        }

        public void ShowMergedBuilding(MergedBuilding mergedBuilding, bool showAllInfos = false)
        {
            // Stored before the null check, so a null request also clears what OnActivate will
            // redraw.
            lastMergedBuilding = mergedBuilding;

            if (mergedBuilding == null)
            {
                return;
            }

            // Callers can force full info, but a discovered entry is always shown in full.
            showAllInfos |= MergedBuildingIsDiscovered(mergedBuilding);

            SetText(mergedBuilding, showAllInfos);
            SetMergedBuildingIcon(mergedBuilding, showAllInfos);
            SetFormationIcons(mergedBuilding);
            SetRewards(mergedBuilding, showAllInfos);

            // Opening an entry acknowledges its pending unlock and turns off its list indicator.
            if (mergedBuildingsWithNewUnlocks.Contains(mergedBuilding.MergedBuildingType))
            {
                mergedBuildingsWithNewUnlocks.Remove(mergedBuilding.MergedBuildingType);
                GetMergedBuildingButton(mergedBuilding.MergedBuildingType).SetIndicatorVisible(false);
            }

            RebuildLayout();
        }

        private void SetText(MergedBuilding mergedBuilding, bool showAllInfos = false)
        {
            if (showAllInfos)
            {
                buildingNameLoca.SetLoca(mergedBuilding.MergedBuildingLoca);
            }
            else
            {
                buildingNameLoca.SetLoca(lockedLocaId);
            }
        }

        private void SetMergedBuildingIcon(MergedBuilding mergedBuilding, bool showAllInfos = false)
        {
            if (showAllInfos)
            {
                mergedBuildingIcon.sprite = mergedBuilding.Image;
                mergedBuildingIcon.gameObject.SetActive(true);
            }
            else
            {
                // Without a locked sprite assigned, the icon is hidden rather than showing the
                // real image.
                if (lockedMergedBuildigIcon != null)
                {
                    mergedBuildingIcon.sprite = lockedMergedBuildigIcon;
                    mergedBuildingIcon.gameObject.SetActive(true);
                }
                else
                {
                    mergedBuildingIcon.gameObject.SetActive(false);
                }
            }
        }

        private void SetButtonText(MergedBuilding mergedBuilding, bool showInfo)
        {
            // The indicator comes from the pending set, independent of whether the name is
            // revealed.
            bool newUnlock = mergedBuildingsWithNewUnlocks.Contains(mergedBuilding.MergedBuildingType);
            if (showInfo)
            {
                // Null-conditional because no button carries this name before
                // CreateMergedBuildingsList has run.
                GetMergedBuildingButton(mergedBuilding.MergedBuildingType)?.SetLocaAndIndicator(mergedBuilding.MergedBuildingLoca, newUnlock);
            }
            else
            {
                GetMergedBuildingButton(mergedBuilding.MergedBuildingType)?.SetLocaAndIndicator(lockedLocaId, newUnlock);
            }
        }

        private GlossaryScrollEntry GetMergedBuildingButton(MergedBuildingType mergedBuildingType)
        {
            string nameToSearch = "MergedBuildingButton_" + mergedBuildingType.ToString();
            // Linear scan by name; returns null when no button matches.
            for (int i = 0; i < locaTextButtons.Count; i++)
            {
                if (locaTextButtons[i].name == nameToSearch)
                {
                    return locaTextButtons[i];
                }
            }
            return null;
        }

        private void SetRewards(MergedBuilding mergedBuilding, bool showAllInfos = false)
        {
            // Extra-card buttons and the spawn reward of the previous entry are destroyed on every
            // call, whether the new entry is revealed or not.
            for (int i = 0; i < currentExtraCards.Count; i++)
            {
                Destroy(currentExtraCards[i].gameObject);
            }
            currentExtraCards.Clear();

            if (currentSpawnReward != null)
            {
                Destroy(currentSpawnReward.gameObject);
            }

            showAllInfos |= MergedBuildingIsDiscovered(mergedBuilding);

            if (showAllInfos)
            {
                // Extra Cards add
                for (int i = 0; i < mergedBuilding.ExtraCardReward.Count; i++)
                {
                    ExtraCardButton extraCardButton = Instantiate(rewardExtraCardPrefab, rewardCardContainer);
                    extraCardButton.SetExtraCard(mergedBuilding.ExtraCardReward[i]);
                    currentExtraCards.Add(extraCardButton);
                }

                // Building Cards add
                for (int i = 0; i < currentDeckBuildings.Count; i++)
                {
                    Destroy(currentDeckBuildings[i].gameObject);
                }
                currentDeckBuildings.Clear();
                for (int i = 0; i < mergedBuilding.BuildingReward.Count; i++)
                {
                    BuildingCardButton buildingCardButton = Instantiate(rewardBuildingCardPrefab, rewardCardContainer);
                    buildingCardButton.SetDeckBuilding(mergedBuilding.BuildingReward[i]);
                    currentDeckBuildings.Add(buildingCardButton);
                }

                // A spawn reward appears only for a positive range whose feature is not None and
                // lies below EndOfBlockerRange; a range of 0 shows nothing.
                if (mergedBuilding.RangeReward.range > 0 && mergedBuilding.RangeReward.feature < HexCellFeature.EndOfBlockerRange && mergedBuilding.RangeReward.feature != HexCellFeature.None)
                {
                    currentSpawnReward = Instantiate(rewardSpawnPrefab, rewardCardContainer);
                    currentSpawnReward.Initialize(mergedBuilding.RangeReward);
                }

                if (mergedBuilding.PointsReward > 0)
                {
                    // The amount is passed as a Number tag, so a PointsReward of 50 becomes the
                    // text 50 inside the pointsRewardLocaId string.
                    LocaTagStyle[] locaTags =
                    {
                        new LocaTagStyle() { locaID = mergedBuilding.PointsReward.ToString(), locaTagType = LocaTagType.Number },
                    };
                    rewardPointsLoca.SetLoca(pointsRewardLocaId, locaTags);
                    rewardPointsContainer.gameObject.SetActive(true);
                }
                else
                {
                    // A points reward of zero or less clears the text and hides the points
                    // container.
                    rewardPointsLoca.SetLoca("");
                    rewardPointsContainer.gameObject.SetActive(false);
                }

                rewardUnrevealedContainer.SetActive(false);
                rewardCardContainer.gameObject.SetActive(true);
            }
            else
            {
                // Undiscovered entries show only the unrevealed placeholder.
                rewardUnrevealedContainer.SetActive(true);
                rewardPointsContainer.gameObject.SetActive(false);
                rewardCardContainer.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Draws the center slot and six outer slots. A building slot is revealed if the merged
        /// building is discovered or, with showFormationBuildingAlreadyWhenUnlocked, if that
        /// building type is unlocked. Blocker slots are always drawn as blockers.
        /// </summary>
        private void SetFormationIcons(MergedBuilding mergedBuilding)
        {
            bool showLocalInfo = MergedBuildingIsDiscovered(mergedBuilding);
            bool showInfo = showLocalInfo;

            if (mergedBuilding.Formation.centerElement.IsValidBuilding())
            {
                if (showFormationBuildingAlreadyWhenUnlocked)
                {
                    showInfo |= mergedBuilding.Formation.centerElement.buildingType.isUnlocked();
                }
                centerBuildingIcon.SetBuilding(mergedBuilding.Formation.centerElement.buildingType, !showInfo);
            }
            else if (mergedBuilding.Formation.centerElement.IsValidBlocker())
            {
                centerBuildingIcon.SetBlocker(mergedBuilding.Formation.centerElement.blockerType);
            }
            else
            {
                // Slots that hold neither a valid building nor a valid blocker are drawn as
                // BuildingType.None.
                centerBuildingIcon.SetBuilding(BuildingType.None, !showInfo);
            }

            for (int i = 0; i < 6; i++)
            {
                // Reset for each slot, so one unlocked building does not reveal the slots after
                // it.
                showInfo = showLocalInfo;
                if (mergedBuilding.Formation.outerElements[i].IsValidBuilding())
                {
                    if (showFormationBuildingAlreadyWhenUnlocked)
                    {
                        showInfo |= mergedBuilding.Formation.outerElements[i].buildingType.isUnlocked();
                    }
                    outerBuildingIcons[i].SetBuilding(mergedBuilding.Formation.outerElements[i].buildingType, !showInfo);
                }
                else if (mergedBuilding.Formation.outerElements[i].IsValidBlocker())
                {
                    outerBuildingIcons[i].SetBlocker(mergedBuilding.Formation.outerElements[i].blockerType);
                }
                else
                {
                    outerBuildingIcons[i].SetBuilding(BuildingType.None, !showInfo);
                }
            }
        }

        /// <summary>
        /// Runs on an Unlock objective's onComplete and does nothing while the tab is inactive;
        /// OnActivate refreshes the buttons on the next activation.
        /// </summary>
        private void OnMergedBuildingUnlocked(MergedBuilding mergedBuilding)
        {
            if (isActive)
            {
                List<MergedBuilding> mergedBuildings = Configurations._configs.mergedBuildings.GetAllMergedBuildings();
                for (int i = 0; i < mergedBuildings.Count; i++)
                {
                    // The completed entry is forced to show its name, whatever
                    // MergedBuildingIsDiscovered returns at this moment.
                    bool showInfo = (mergedBuildings[i].MergedBuildingType == mergedBuilding.MergedBuildingType) || MergedBuildingIsDiscovered(mergedBuildings[i]);
                    SetButtonText(mergedBuildings[i], showInfo);
                }

                if (lastMergedBuilding.MergedBuildingType == mergedBuilding.MergedBuildingType)
                {
                    // Passes true so the open entry is drawn in full right away.
                    ShowMergedBuilding(lastMergedBuilding, true);
                }
            }
        }

        /// <summary>
        /// Forwards each building of the unlocked deck that reports itself unlocked to
        /// OnBuildingUnlocked, one call per building.
        /// </summary>
        void OnDeckUnlocked(DeckType deck)
        {
            foreach (DeckBuilding deckBuilding in Configurations._configs.decks.GetDeckByType(deck).DeckBuildings)
            {
                if (deckBuilding.buildingType.isUnlocked())
                {
                    OnBuildingUnlocked(deckBuilding.buildingType);
                }
            }
        }

        void OnBuildingUnlocked(BuildingType building)
        {
            Debug.LogFormat("%% OnBuildingUnlocked: {0}", building);
            // BuildingType.None is ignored before any config lookup.
            if (building == BuildingType.None) return;
            List<MergedBuilding> mergedBuildings = Configurations._configs.mergedBuildings.GetAllMergedBuildings();
            for (int i = 0; i < mergedBuildings.Count; i++)
            {
                if (mergedBuildings[i].ContainsBuildingType(building))
                {
                    Debug.LogFormat("%% OnBuildingUnlocked in MB: {0}", mergedBuildings[i].MergedBuildingType);
                    // This check keeps each type in the pending set at most once, even when
                    // several of its buildings unlock.
                    if (!mergedBuildingsWithNewUnlocks.Contains(mergedBuildings[i].MergedBuildingType))
                    {
                        mergedBuildingsWithNewUnlocks.Add(mergedBuildings[i].MergedBuildingType);
                    }
                    // While inactive, only the pending set changes; UpdateMergedBuildingButtons
                    // applies it on activation.
                    if (isActive)
                    {
                        bool showInfo = MergedBuildingIsDiscovered(mergedBuildings[i]);
                        SetButtonText(mergedBuildings[i], showInfo);
                    }
                }
            }

            
            // Redraws the open entry so a newly unlocked formation building appears revealed.
            if (isActive && lastMergedBuilding.ContainsBuildingType(building))
            {
                ShowMergedBuilding(lastMergedBuilding);
            }
        }

        /// <summary>
        /// Discovery means the MetaProgression objective named by UnlockID is completed.
        /// </summary>
        private bool MergedBuildingIsDiscovered(MergedBuilding mergedBuilding)
        {
            return IsUnlocked(mergedBuilding.UnlockID);
        }

        private bool IsUnlocked(string id)
        {
            return MetaProgression.IsObjectiveCompleted(id);
        }

        /// <summary>
        /// Returns true when every non-None building in the formation reports isUnlocked; a
        /// formation with no buildings yields true.
        /// </summary>
        private bool AllBuildingsAreUnlocked(MergedBuilding mergedBuilding)
        {
            bool allBuildingsUnlocked = true;
            BuildingType[] buildingsInFormation = mergedBuilding.GetBuildingsInFormation();
            for (int i = 0; i < buildingsInFormation.Length; i++)
            {
                if (buildingsInFormation[i] != BuildingType.None)
                {
                    allBuildingsUnlocked &= buildingsInFormation[i].isUnlocked();
                }
            }
            return allBuildingsUnlocked;
        }
    }

    /// <summary>
    /// Hosts the three glossary tabs and sets the shared heading to the headingLocaId of whichever
    /// tab was activated last.
    /// </summary>
    public class GlossaryPanel: Panel
    {
        [SerializeField] TMPLocalization glossaryHeading;
        [SerializeField] GlossaryMergedBuildingsPanel mergedBuildingsPanel;
        [SerializeField] GlossaryDecksPanel decksPanel;
        [SerializeField] GlossaryHintsPanel hintsPanel;

        public override void Start()
        {
            base.Start();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            decksPanel.DeleteCallbacks();
            mergedBuildingsPanel.DeleteCallbacks();
            hintsPanel.DeleteCallbacks();
        }

        /// <summary>
        /// Wires the tabs: it initializes the merged-buildings and decks panels and hooks each
        /// tab's activation to the heading. The hints panel is hooked but not initialized here, and
        /// each call adds another set of heading handlers.
        /// </summary>
        public void Initialize()
        {
            mergedBuildingsPanel.Initialize();
            mergedBuildingsPanel.onActivated += () => {
                SetGlossaryHeading(mergedBuildingsPanel.headingLocaId);
            };
            decksPanel.Initialize();
            decksPanel.onActivated += () => {
                SetGlossaryHeading(decksPanel.headingLocaId);
            };
            hintsPanel.onActivated += () => {
                SetGlossaryHeading(hintsPanel.headingLocaId);
            };
        }

        public void SetGlossaryHeading(string locaId)
        {
            glossaryHeading.SetLoca(locaId);
        }
    }

    /// <summary>
    /// List entry for a glossary button: passes the Button's clicks on to the onClick action and
    /// shows a label plus a new-unlock indicator.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class GlossaryScrollEntry: MonoBehaviour
    {
        [SerializeField] TMPLocalization loca;
        [SerializeField] GameObject indicator;

        public Action onClick;

        private void Start()
        {
            // Routes the Unity Button click into onClick, which CreateMergedBuildingsList assigns.
            GetComponent<Button>().onClick.AddListener(OnClick);
        }

        private void Destroy()
        {
            // Removes the listener that Start added.
            GetComponent<Button>().onClick.RemoveListener(OnClick);
        }

        public void SetLoca(string locaId)
        {
            loca.SetLoca(locaId);
        }

        public void SetLocaAndIndicator(string locaId, bool showIndicator)
        {
            loca.SetLoca(locaId);
            indicator.SetActive(showIndicator);
        }

        public void SetIndicatorVisible(bool show)
        {
            indicator.SetActive(show);
        }

        private void OnClick()
        {
            // Null-conditional, so a click before any handler is assigned does nothing.
            onClick?.Invoke();
        }
    }
}
