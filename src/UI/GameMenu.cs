/*
 * Connects gameplay code to the in-game UI. Most public methods forward directly to one serialized
 * panel, such as points, deck selection and choice, buildings, notifications, multiplayer or map
 * rating, or to a singleton such as EscMenuPanel, CardInfoPanel, DialogPanel or SaveLoadManager.
 * Start replaces the overlay, notice manager and pooling system references with their singleton
 * instances, so these three are only dependable after Start has run. Escape input closes one open
 * layer per press before it toggles pause. Whether in-game panels are shown depends on the local
 * showAllUIElements flag and on CurrentSettings.isOver, and once the game is over
 * ToggleIngamePanels leaves every panel unchanged.
 */
using System;
using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.HintSystem;
using SelviNia.Save;
using SelviNia.Settings;
using SelviNia.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Configurations = SelviNia.Configs.Configurations;
using DeckButtonPanel = SelviNia.UI.DeckButtonPanel;
using IngameMultiplayerPanel = SelviNia.UI.IngameMultiplayerPanel;
using SelviNia.Map;
using SelviNia.Networking;
using SelviNia.Notice;
using SelviNia.Loca;
using SelviNia.Objectives;
using NetworkPlayer = SelviNia.Networking.NetworkPlayer;
using System.Linq;
using SelviNia.Utilities;
using static SelviNia.Gameplay.Game;
using Game = SelviNia.Gameplay.Game;
using GameManager = SelviNia.Gameplay.GameManager;
using MainMenuPanel = SelviNia.UI.MainMenuPanel;
using MapOverlayManager = SelviNia.Gameplay.MapOverlayManager;
using NotificationType = SelviNia.Gameplay.NotificationType;

namespace SelviNia.UI
{
  /// <summary>
  ///  MonoBehaviour. Connection to all game UI panels to game instances. Like points, play control, and decks.
  /// </summary>
  [RequireComponent(typeof(Canvas))]
  [RequireComponent(typeof(CanvasGroup))]
  public class GameMenu : MonoBehaviour
  {
    /// <summary>
    /// Used only by GetCanvasScaleFactor and never looked up in code, so it must be assigned in the
    /// Inspector even though RequireComponent guarantees a Canvas on this object.
    /// </summary>
    [SerializeField] private Canvas canvas;
    [SerializeField] private ConsolePanel consolePanel;
    [SerializeField] private PointsManager pointsManager;
    [SerializeField] private IngameMultiplayerPanel ingameMultiplayerPanel;
    /// <summary>
    /// FormerlySerializedAs lets Unity load a value saved under the older field name, so the
    /// attribute has to stay for existing scenes to keep their reference.
    /// </summary>
    [SerializeField, FormerlySerializedAs("decksPanel")] private DeckSelectionPanel deckSelectionPanel;
    [SerializeField] private DeckChoicePanel deckChoicePanel;
    [SerializeField] private BuildingsPanel buildingsPanel;
    [SerializeField] private DeckProgressPanel deckProgressPanel;
    [SerializeField] private GlossaryPanel glossaryPanel;
    [SerializeField, FormerlySerializedAs("challengeNamePanel")] private ChallengeInfoPanel challengeInfoPanel;
    [SerializeField] private WorldTooltipPanel worldTooltipPanel;
    [SerializeField] private WorldTooltipSystem worldTooltipSystem;
    [SerializeField] private TutorialPanel tutorialPanel;
    [SerializeField, FormerlySerializedAs("unlockDeckNotification")]
    private UnlockDeckAndBuildingNotification unlockDeckAndBuildigNotification;
    [SerializeField] private UpgradeKeepNotification upgradeKeepNotification;
    /// <summary>
    /// Any Inspector value is overwritten with OverlayPanel.Instance in SetReferences.
    /// </summary>
    [SerializeField] private OverlayPanel overlay;
    [SerializeField] private NotificationHistory notificationHistory;
    [SerializeField] private NoticeManager noticeManager;
    [SerializeField] private MapRatingPanel mapRatingPanel;
    [SerializeField] private DeckButtonPanel deckButtonPanel;
    /// <summary>
    /// Public and reassigned in SetReferences, so other code reading it before Start may see the
    /// Inspector value instead of the shared pooling system.
    /// </summary>
    [SerializeField, FormerlySerializedAs("pointsLabelPoolingSystem")] public InWorldUiPoolingSystem inWorldUiPoolingSystem;
    [SerializeField] private Objectives.ObjectivePanel objectivePanel;
    [SerializeField] private EOGRecyclingPanel eogRecyclingPanel;
    [SerializeField] private Button undoButton;
    [SerializeField] private Button finishGameButton;
    /// <summary>
    /// Localisation IDs for the heading and question of the confirmation dialog opened by
    /// SelectFinishGame.
    /// </summary>
    [SerializeField] private string finishGameDialogHeadingLocaId = "ui_finish_game";
    [SerializeField] private string finishGameDialogDescriptionLocaId = "ui_finish_game_question";
    
    /// <summary>
    /// Objects switched on and off together by ToggleShowAllUIElements; null entries are skipped,
    /// so empty slots in the array are harmless.
    /// </summary>
    [SerializeField] private RectTransform[] toggableUIContent;

    #region Properties
    
    #region public
    public float GetCanvasScaleFactor => canvas.scaleFactor;
    
    public bool isConsoleActive => consolePanel.isActive;
    
    #endregion
    #endregion

    /// <summary>
    /// Starts true and is flipped only by ToggleShowAllUIElements; while it is false, the next Esc
    /// press restores the UI and does nothing else.
    /// </summary>
    private bool showAllUIElements = true;
    // Start is called before the first frame update
    #region Initialization etc
    void Start()
    {
      // Must run first, because the overlay call below uses the singleton that SetReferences
      // assigns rather than the serialized field.
      SetReferences();

      overlay.ActivateContent(true, null, true);
    }

    private void SetReferences()
    {
      // All three assignments discard whatever was set in the Inspector in favour of the shared
      // instances.
      overlay = OverlayPanel.Instance;
      noticeManager = NoticeManager.Instance;
      inWorldUiPoolingSystem = InWorldUiPoolingSystem.pointsLabelPoolingSystem;
    }

    #endregion


    /// <summary>
    /// Not called from Start in this class, so the glossary and the settings panel stay
    /// uninitialized until some other code calls this.
    /// </summary>
    public void Initialize()
    {
      glossaryPanel.Initialize();
      EscMenuPanel.Instance.SettingsPanel.Intitialize();
    }

    public void OnClick()
    {
    }

    /// <summary>
    /// Closes exactly one layer per press, in this priority order: hidden UI, console, esc dialog,
    /// save or load panel, settings panel, and only then pause. For example, with the console open
    /// and the settings panel open, the first press closes the console, the second closes settings,
    /// and the third toggles pause.
    /// </summary>
    public void OnEsc()
    {
      if (!showAllUIElements)
      {
        // The early return keeps this press from also closing a panel or pausing.
        ToggleShowAllUIElements();
        return;
      }

      // hide console before showing esc menu
      if (consolePanel.isActive)
      {
        ToggleConsoleView(ConsoleView.inactive);
        return;
      }

      // An open dialog is closed before the save and load panels, so a dialog shown over them is
      // dismissed first.
      if (EscMenuPanel.Instance.isDialogActive)
      {
        EscMenuPanel.Instance.HideDialog();
        return;
      }

      if (SaveLoadManager.Instance.IsSaveOrLoadPanelActive)
      {
        SaveLoadManager.Instance.HideAllContent();
        return;
      }

      // Reached only when no dialog or save or load panel is open.
      if (EscMenuPanel.Instance.isSettingsPanelActive)
      {
        EscMenuPanel.Instance.ActivateSettingsPanel(false);
        return;
      }

      // Only reached when no other layer was open.
      TogglePause();
    }

    public void TogglePause()
    {
      GameManager.TogglePause();
    }

    /// <summary>
    /// Sets the game to paused or not. 
    /// </summary>
    /// <param name="paused">Should the game be paused?</param>
    /// <param name="controlEscPanel">Should the esc panel be opened too? Can be off for socket calls.</param>
    public void SetPaused(bool paused = true, bool controlEscPanel = true)
    {
      // Passing false leaves the esc menu as it is and only updates the in-game panels.
      if (controlEscPanel)
        EscMenuPanel.Instance.ActivateMenuPanel(paused);
      
      // Panels are shown only when unpaused and the game is not over. With paused false and isOver
      // true this passes false, but ToggleIngamePanels returns at once when isOver is set, so
      // after game over this call changes nothing.
      ToggleIngamePanels(!paused && !CurrentSettings.isOver);
    }

    /// <summary>
    /// Opens the rating panel in its game-over form and disables the finish button so it cannot be
    /// pressed again. The ToggleIngamePanels call has no effect if CurrentSettings.isOver is
    /// already set.
    /// </summary>
    public void ShowGameOverPanel(bool show = true)
    {
      mapRatingPanel.OpenPanelGameOver();
      ToggleIngamePanels(show);
      SetFinishGameInteractable(false);
    }

    /// <summary>
    /// Hides panel content through ActivateContent and HideNotification, whereas ShowIngamePanels
    /// switches whole GameObjects. Unlike ToggleIngamePanels, it does not check
    /// CurrentSettings.isOver, so it also works after game over.
    /// </summary>
    public void HideInGamePanels()
    {
      buildingsPanel.ActivateContent(false, null, true);
      deckProgressPanel.ActivateContent(false, null, true);
      unlockDeckAndBuildigNotification.HideNotification();
      upgradeKeepNotification.HideNotification();
      
      mapRatingPanel.ShowPanel(false);
      deckSelectionPanel.ShowSelectionPanel(false, false);
      GlobalHintManager.SetTooltipPanelState(false);
    }

    /// <summary>
    /// Show all ingame panels if active is true. Show none of them if active is false.
    /// </summary>
    /// <param name="active">Show ingame panels?</param>
    public void ToggleIngamePanels(bool active)
    {
      // After game over, neither showing nor hiding is done here, which leaves the game-over
      // layout untouched.
      if
      (CurrentSettings.isOver)
        return;
      
      // Both notifications are hidden even when active is true; this method never re-shows them.
      unlockDeckAndBuildigNotification.HideNotification();
      upgradeKeepNotification.HideNotification();
      // When active is true, deck selection reappears only if the current game has triggered a
      // selection; otherwise it is hidden.
      deckSelectionPanel.ShowSelectionPanel(active && Game.currentGame.deckSelectionTriggered, false);
      // The rating panel can only stay open here. It is never opened by this call if it was not
      // already active.
      mapRatingPanel.ShowPanel(active && mapRatingPanel.isActive);

      // override local settings and activate/deactivate all tooltips
      GlobalHintManager.SetTooltipPanelState(active);
    }

    /// <summary>
    /// Switches the panel GameObjects themselves; MapOverlayManager takes the inverse flag because
    /// its parameter means hide.
    /// </summary>
    public void ShowIngamePanels(bool active)
    {
      glossaryPanel.gameObject.SetActive(active);
      notificationHistory.gameObject.SetActive(active);
      buildingsPanel.gameObject.SetActive(active);
      deckProgressPanel.gameObject.SetActive(active);
      MapOverlayManager.HideUI(!active);
    }

    /// <summary>
    /// Flips the shared flag and applies it to every configured element, plus the map overlay UI.
    /// OnEsc calls this to undo a hidden state before handling anything else.
    /// </summary>
    public void ToggleShowAllUIElements()
    {
      showAllUIElements = !showAllUIElements;
      foreach (var refe in toggableUIContent)
      {
        if (refe != null)
          refe.gameObject.SetActive(showAllUIElements);
      }

      MapOverlayManager.HideUI(!showAllUIElements);
    }

    #region menu calls

    /// <summary>
    /// Interactability is read back from the panel after the switch, so deck selection and
    /// buildings stay locked exactly while the console is visible.
    /// </summary>
    public void ToggleNextConsoleView()
    {
      consolePanel.ToggleNextView();
      SetComponentsInteractable(!consolePanel.isActive);
    }

    public void ToggleConsoleView(ConsoleView view)
    {
      // we only have one console view yet, so this is ok.
      consolePanel.ToggleView(ConsoleView.inactive);
      // Reads the state after the toggle, so the panels are unlocked again once the console has
      // closed.
      SetComponentsInteractable(!consolePanel.isActive);
    }

    public void ProcessConsoleInput() => consolePanel.ProcessConsoleInput();

    public void ClearConsole() => consolePanel.ClearConsole();

    public void AppendToConsoleOutput(string text) => consolePanel.AppendToConsoleOutput(text);

    /// <summary>
    /// The Yes and No callbacks are optional and are handed to the console panel unchanged.
    /// </summary>
    public void WaitForYNInput(string text, Action callbackYes = null, Action callbackNo = null) =>
      consolePanel.WaitForYNInput(text, callbackYes, callbackNo);

    public void NavigateTroughConsoleHistory(ConsoleHistoryNavigation direction)
    {
      consolePanel.NavigateTroughHistory(direction);
    }
    #endregion

    #region NotificationPanel

    public NotificationHistoryPanel GetNotificationHistoryPanel() => notificationHistory.GetNotificationHistoryPanel;
    
    /// <summary>
    /// Hides at most one notification per call, checking deck and building unlock first. If both
    /// are hideable, a second call is needed to hide the keep upgrade notification.
    /// </summary>
    public void OnHideNotification() 
    {
      if (unlockDeckAndBuildigNotification.isHideable)
        unlockDeckAndBuildigNotification.HideNotification();
      else if (upgradeKeepNotification.isHideable) 
        upgradeKeepNotification.HideNotification();
    }

    public void OnHideNotificationFilters() => notificationHistory.HideNotificationFilters();

    /// <summary>
    /// Sets the history's IsPaused property directly; the effect of pausing is decided by
    /// NotificationHistory.
    /// </summary>
    public void PauseNotifications(bool state) => notificationHistory.IsPaused = state;
    
    public void AddKeepHasBeenUpgradedNotificationEntry(int level) =>
      upgradeKeepNotification.KeepHasBeenUpgradedNotificationEntry(level);
    public void TriggerDeckUnlockNotification(DeckType newlyUnlockedDeck)
    {
      notificationHistory.TriggerDeckUnlockNotification(newlyUnlockedDeck);
    }
    
    public void TriggerBuildingUnlockNotification(DeckType deckType, int deckLevel, List<BuildingType> newlyUnlockedBuildings)
    {
      notificationHistory.TriggerBuildingUnlockNotification(deckType, deckLevel, newlyUnlockedBuildings);
    }
    
    public void TriggerKeepUpgradeNotification(KeepUpgradeStep keepUpgradeStep)
    {
      notificationHistory.TriggerKeepUpgradeNotification(keepUpgradeStep);
    }
    
    public void TriggerQuestCompletedNotification(QuestObjective questObjective)
    {
      notificationHistory.TriggerQuestCompletedNotification(questObjective);
    }
      
    public int GetUpgradeKeepNotificationLevel() => upgradeKeepNotification.KeepUpgradeNotificationLevel;

    /// <summary>
    /// True if either the deck and building unlock notification or the keep upgrade notification is
    /// active.
    /// </summary>
    public bool IsAnyNotificationActive()
    {
      return unlockDeckAndBuildigNotification.isActive || upgradeKeepNotification.isActive;
    }

    /// <summary>
    /// Any type other than 0, 1 or 2 falls through to false.
    /// </summary>
    public bool IsNotificationActive(int type)
    {
      // 0 = anyNotification; 1 = deckUnlock; 2 = keepUpgrage
      if (type == 0)
        return IsAnyNotificationActive();
      else if (type == 1)
        return unlockDeckAndBuildigNotification.isActive;
      else if (type == 2)
        return upgradeKeepNotification.isActive;

      return false;
    }

    public void SetUpgradeKeepNotificationPanelLevel(int level) => upgradeKeepNotification.KeepUpgradeNotificationLevel = level;
    
    public void AddNotificationEntry(NotificationType notificationType, string locaID, LocaTag[] locaParams)
    {
      notificationHistory.AddNotificationEntry(notificationType, locaID, locaParams);
    }

    /// <summary>
    /// Logs the count first, so a null list throws there before any entry is added. Entries are
    /// added one by one in list order.
    /// </summary>
    public void AddNotificationsEntries(List<Gameplay.NotificationEntryData> notificationEntryDatas)
    {
      Debug.Log("Notification Entries Loading Instance: " + notificationEntryDatas.Count);
      foreach (var entryData in notificationEntryDatas)
      {
        notificationHistory.AddNotificationEntry(entryData);
      }
    }

    #endregion NotificationPanel

    public void InitNotificationPanel() => notificationHistory.GetNotificationHistoryPanel.Init();

    public void ToggleNotificationPanel()
    {
      notificationHistory.ToggleNotificationPanel();
    }

    /// <summary>
    /// Builds a general notification whose single parameter is a white sprite tag built from the
    /// merged building's localisation.
    /// </summary>
    public void AddMergedBuildingNotificationEntry(MergedBuilding mergedBuilding)
    {
      AddNotificationEntry(NotificationType.General, Configurations._configs.mergedBuildings.MergeNotificationLocaID, new LocaTag[]
          { new LocaTagStyle(mergedBuilding.MergedBuildingLoca, LocaTagType.SPRITE, Color.white, true) });
    }

    #region Nofice
    
    public void ShowMedalNotice(MapRanking ranking)
    {
      noticeManager.ShowMedalNotice(ranking);
    }

    public void ShowTierNotice(TierType tierType)
    {
      noticeManager.ShowTierNotice(tierType);
    }

    /// <summary>
    /// These three slot notices are positioned at the keep level element of the points panel.
    /// </summary>
    public void ShowDeckSelectionSlotNotice()
    {
      noticeManager.ShowDeckSelectionSlotNotice(pointsManager.KeepLevelTransform);
    }
    
    public void ShowExtraSelectionSlotNotice()
    {
      noticeManager.ShowExtraSelectionSlotNotice(pointsManager.KeepLevelTransform);
    }
    
    public void ShowExtraSelectionSlotNoticeWithDelay()
    {
      noticeManager.ShowExtraSelectionSlotNoticeWithDelay(pointsManager.KeepLevelTransform);
    }

    public void ShowMergedBuildingNotice(MergedBuilding mergedBuilding, Gameplay.MergedBuildingFormationOnMap formationOnMap, Vector3 mergedBuildingCenterPosition)
    {
      noticeManager.ShowMergedBuildingNotice(mergedBuilding, formationOnMap, mergedBuildingCenterPosition);
    }

    public void ShowRecyclingNoticeAtCard(BuildingType buildingType, int points)
    {
      noticeManager.ShowRecyclingNoticeAtCard(buildingType, points);
    }

    /// <summary>
    /// Overload for extra cards, with the same forwarding as the building version.
    /// </summary>
    public void ShowRecyclingNoticeAtCard(ExtraCardType cardType, int points)
    {
      noticeManager.ShowRecyclingNoticeAtCard(cardType, points);
    }
    #endregion Notice

    /// <summary>
    /// Only deck selection and buildings are affected; the console toggles use this to lock them
    /// while it is open.
    /// </summary>
    public void SetComponentsInteractable(bool interactible)
    {
      deckSelectionPanel.SetInteractable(interactible);
      buildingsPanel.SetInteractable(interactible);
    }

    /// <summary>
    /// Applies one flag to both the keep upgrade button and the deck selection button.
    /// </summary>
    public void SetDeckAndKeepButtonActive(bool enabled = true)
    {
      SetKeepUpgradeButtonActive(enabled);
      SetDeckSelectionButtonActive(enabled);
    }
    
    public void SetDeckSelectionButtonActive(bool enabled = true)
    {
      pointsManager.SetDeckButtonActive(enabled);
    }
    
    public void SetLeftDeckSelections(int leftDeckSelections)
    {
      pointsManager.SetDeckButtonCount(leftDeckSelections);
    }

    public void SetKeepUpgradeButtonActive(bool enabled = true, Action onClicked = null)
    {
      pointsManager.SetKeepButtonActive(enabled);
    }

    
    public bool IsKeepButtonActive() => pointsManager.IsKeepButtonActive();

    public void SetKeepLevelButton(int level)
    {
      pointsManager.SetKeepButtonCounter(level);
    }

    public void SetKeepFocusButton(bool enabled = true)
    {
      pointsManager.SetKeepFocusButton(enabled);
    }

    public void SetKeepCurrentProgress(int points)
    {
      pointsManager.SetKeepCurrentProgress(points);
    }

    public void SetKeepProgress(float progress)
    {
      pointsManager.SetKeepProgress(progress);
    }
    
    #region Logic for deck selection
    
    /// <summary>
    /// Does nothing if the choice panel is already open or the list is null or empty, so a second
    /// call while the panel is open adds no further choices.
    /// </summary>
    public void ShowDeckChoice(List<DeckType> unlockableDecks)
    {
      if (!deckChoicePanel.isActive && unlockableDecks != null && unlockableDecks.Count > 0)
      {
        deckChoicePanel.ShowChoicePanel(true, true);
        deckChoicePanel.AddDeckChoice(unlockableDecks);
      }
    }

    public void HideDeckChoice()
    {
      deckChoicePanel.ShowChoicePanel(false, true);
    }

    public bool IsDeckChoiceActive() => deckChoicePanel.isActive;

    public void SetChoiceDecksToNotInteractable() => deckChoicePanel.SetDecksToNotInteractable();

    /// <summary>
    /// Only decks is checked for null and empty; the other lists are forwarded as they are. Unlike
    /// ShowDeckChoice, this does not check whether the panel is already open.
    /// </summary>
    public void ShowDeckSelection(List<DeckType> decks, List<DeckType> newlyUnlockedDecks, List<DeckType> newlyUnlockedBuildingDecks, List<DeckType> currentNewlyUnlockedDecks, List<DeckType> currentNewlyUnlockedBuildingDecks, List<CardStack> currentSelectableExtraCardStacks)
    {
      if (decks != null && decks.Count > 0)
      {
        deckSelectionPanel.ShowSelectionPanel(true, true);
        deckSelectionPanel.AddDeckSelection(decks, newlyUnlockedDecks, newlyUnlockedBuildingDecks, currentNewlyUnlockedDecks, currentNewlyUnlockedBuildingDecks, currentSelectableExtraCardStacks);
      }
    }

    /// <summary>
    /// Also makes the deck button panel non-interactable, which HideDeckChoice does not do.
    /// </summary>
    public void HideNewDeckSelection()
    {
      deckSelectionPanel.ShowSelectionPanel(false, true);
      deckButtonPanel.SetInteractable(false);
    }

    public void SelectDeck(int index)
    {
      deckSelectionPanel.SelectDeck(index);
    }

    public void SetSelectionDecksToNotInteractable() => deckSelectionPanel.SetDecksToNotInteractable();

    public void DeckButtonPanelSelect() => deckButtonPanel.SelectButton();

    public bool IsDeckSelectionActive() => deckSelectionPanel.isActive;

    #endregion
    
    #region Logic for buildings panel
    
    /// <summary>
    /// The type is used only to confirm that a deck configuration exists. If GetDeckByType returns
    /// null, no buildings are added and the panel is not activated.
    /// </summary>
    public void AddDeck(DeckType type, int previousDeckThreshhold, int currentDeckThreshhold, List<BuildingStack> deckBuildings, 
      bool isNewlyUnlockedDeck = false, List<BuildingType> newlyUnlockedBuildingsInDeck = null)
    {
      Deck deck = Configurations._configs.decks.GetDeckByType(type);

      if (deck != null)
      {
        buildingsPanel.AddDeckBuildings(deckBuildings, isNewlyUnlockedDeck, newlyUnlockedBuildingsInDeck);
        buildingsPanel.ActivateContent(true, null, true);
      }
    }

    /// <summary>
    /// Each add or set method in this region activates the buildings panel afterwards, so adding
    /// cards always makes the panel content visible.
    /// </summary>
    public void AddBuilding(BuildingStack deckBuilding)
    {
      buildingsPanel.AddDeckBuilding(deckBuilding);
      buildingsPanel.ActivateContent(true, null, true);
    }

    public void AddBuildings(List<BuildingStack> deckBuildings)
    {
      buildingsPanel.AddDeckBuildings(deckBuildings);
      buildingsPanel.ActivateContent(true, null, true);
    }

    public void SetCurrentSelectableBuildings(List<BuildingStack> buildings)
    {
      buildingsPanel.SetCurrentSelectableBuildings(buildings);
      buildingsPanel.ActivateContent(true, null, true);
    }

    public void SetCurrentSelectableExtraCards(List<CardStack> extraCards)
    {
      buildingsPanel.SetCurrentSelectableExtraCards(extraCards);
      buildingsPanel.ActivateContent(true, null, true);
    }

    public void AddExtraCards(List<CardStack> extraCards)
    {
      buildingsPanel.AddExtraCards(extraCards);
      buildingsPanel.ActivateContent(true, null, true);
    }

    public void SetCardsInteractable(bool interactable = true)
    {
      buildingsPanel.SetCardsInteractable(interactable);
    }

    /// <summary>
    /// Hides deck selection together with the buildings, so neither remains usable after game over.
    /// </summary>
    public void HideBuildingsPanelOnGameOver()
    {
      deckSelectionPanel.ShowSelectionPanel(false, true);
      buildingsPanel.HideOnGameOver();
    }
    
    public CardButton GetBuildingCardButtonBySortedIndex(int index) => buildingsPanel.GetCardButtonBySortedIndex(index);
    public CardButton GetBuildingButtonCardByType(BuildingType type) => buildingsPanel.GetBuildingButtonCardByType(type);
    public CardButton GetExtraButtonCardByType(ExtraCardType type) => buildingsPanel.GetExtraButtonCardByType(type);

    /// <summary>
    /// Returns the buildings panel's result unchanged; count defaults to a single card.
    /// </summary>
    public bool ReduceBuildingCount(BuildingType type, int count = 1, bool useDisappearVFX = false) => buildingsPanel.ReduceBuildingCount(type, count, useDisappearVFX);

    public bool ReduceExtraCardCount(ExtraCardType type, int count = 1, bool useDisappearVFX = false) => buildingsPanel.ReduceExtraCardCount(type, count, useDisappearVFX);

    public void DeselectCurrentCardButton() => buildingsPanel.DeselectCurrentButtonCard();

    public void SelectBuildingCardButtonByType(BuildingType type, bool selected = true)
    {
      buildingsPanel.SelectBuildingButtonCardByType(type, selected);
    }

    public void SelectExtraCardButtonByType(ExtraCardType type, bool selected = true)
    {
      buildingsPanel.SelectExtraButtonCardByType(type, selected);
    }
    
    #endregion
    
    #region Logic for card info panel

    /// <summary>
    /// The card info methods use the CardInfoPanel singleton instead of a serialized reference.
    /// </summary>
    public void ShowBuildingInfo(BuildingType type, Vector3 position)
    {
      CardInfoPanel.Instance.ShowBuildingInfo(type, position);
    }
    
    public void ShowExtraCardInfo(ExtraCardType type, Vector3 position)
    {
      CardInfoPanel.Instance.ShowExtraCardInfo(type, position);
    }

    public void ShowDeckInfo(DeckType type, Vector3 position, bool showInfluencesInsteadOfBuildings = false)
    {
      CardInfoPanel.Instance.ShowDeckCategoryInfo(type, position, showInfluencesInsteadOfBuildings);
    }

    public void HideBuildingInfo(BuildingType type)
    {
      CardInfoPanel.Instance.HideBuildingInfo(type);

      foreach (var cardButton in buildingsPanel.BuildingCardButtons)
      {
        if (cardButton.button.isSelected || cardButton.button.isCardInfoHoverableHovered)
          return;
      }
    }
    
    public void HideExtraCardInfo(ExtraCardType type)
    {
      CardInfoPanel.Instance.HideExtraCardInfo(type);
    }
    
    public void HideDeckInfo(DeckType type)
    {
      CardInfoPanel.Instance.HideDeckInfo(type);
    }

    public void HideInfo()
    {
      CardInfoPanel.Instance.HideInfo();
    }

    public void TryHideInfo()
    {
      CardInfoPanel.Instance.TryHideInfo();
    }

    #endregion
    
    /// <summary>
    /// Both callbacks take an int and are optional; they and the sandbox flag are handed to the
    /// points manager unchanged.
    /// </summary>
    public void InitializePointsPanel(int startPoints, Action<int> onProgressBarFilledCallback = null, Action<int> onKeepProgressBarFilledCallback = null, bool isSandboxMode = false)
    {
      pointsManager.Initialize(startPoints, onProgressBarFilledCallback, onKeepProgressBarFilledCallback, isSandboxMode);
    }

    public void SetTargetMapPoints(int points) => pointsManager.SetTargetMapPoints(points);
    
    public void InitializeTargetMapTier(int startPoints, MapTier targetMapTier)
    {
      pointsManager.InitializeTargetMapTier(startPoints, targetMapTier);
    }
    
    /// <summary>
    /// Sets the player's current points.
    /// </summary>
    /// <param name="points">Current points.</param>
    /// <param name="animate">Animates the points label.</param>
    /// <param name="callback"></param>
    public void SetCurrentPoints(int points, bool animate = true, Action callback = null)
    {
      pointsManager.SetCurrentPoints(points, animate, callback);
    }

    public void UpdateKeepPoints(int points) => pointsManager.UpdateKeepProgressBar(points);

    /// <summary>
    /// The same current and preview pair is applied to both the deck progress and the keep progress
    /// displays.
    /// </summary>
    public void SetPreviewPoints(int currentPoints, int previewPoints)
    {
      pointsManager.SetDeckPreviewPoints(currentPoints, previewPoints);
      pointsManager.SetKeepPreviewPoints(currentPoints, previewPoints);
    }

    /// <summary>
    /// Returns the DeckProgress entry the panel creates, so the caller can keep a handle to it.
    /// </summary>
    public DeckProgress AddDeckProgress(DeckLevel deckLevel)
    {
      return deckProgressPanel.AddDeckProgress(deckLevel);
    }

    public DeckProgress GetDeckProgressByType(DeckType deckType) => deckProgressPanel.GetDeckProgressByType(deckType);
    public DeckProgress GetActiveDeckProgressByType(DeckType deckType) => deckProgressPanel.GetActiveDeckProgressByType(deckType);
    public List<DeckProgress> GetActiveDeckProgresses() => deckProgressPanel.GetActiveDeckProgresses();
    
    public void UpdateDeckProgress(DeckLevel deckLevel, bool withAnimation = true)
    {
      deckProgressPanel.UpdateDeckProgress(deckLevel, withAnimation);
    }

    public bool IsDeckButtonProgressUpdating() => deckButtonPanel.IsProgressBarUpdating;

    #region Tooltip & Map Highlight
    /// <summary>
    /// The tooltip panel shows prepared tooltip instances at a screen position, while the two
    /// methods after it go through the tooltip system for a hex cell and its map highlight.
    /// </summary>
    public void ShowWorldTooltip(List<WorldTooltipSystem.TooltipInstance> tooltipInstances, Vector2 position)
    {
      worldTooltipPanel.ShowTooltip(tooltipInstances, position);
    }

    public void HideWorldTooltip()
    {
      worldTooltipPanel.HideTooltip();
    }

    public void ShowWorldTooltipAndHighlight(HexCell hexCell, bool activeState)
    {
      worldTooltipSystem.ShowTooltipAndHighlight(hexCell, activeState);
    }

    public void HideWorldTooltipAndHighlight(HexCell hexCell, bool activeState)
    {
      worldTooltipSystem.HideTooltipAndHighlight(hexCell, activeState);
    }

    #endregion


    #region Multiplayer

    /// <summary>
    /// Everything in this region forwards to the in-game multiplayer panel; players are identified
    /// by their string ID.
    /// </summary>
    public void ShowMultiplayerPanel(bool show = true)
    {
      ingameMultiplayerPanel.SetContentActive(show);
    }

    public void ShowWaitingForOtherPlayersPanel(bool show = true)
    {
      ingameMultiplayerPanel.ShowWaitingForOtherPlayersPanel(show);
    }

    public void ShowOthersPlayersTurnOverlay(bool show = true, bool isLastTurn = false)
    {
      ingameMultiplayerPanel.ShowOthersPlayersTurnOverlay(show, isLastTurn);
    }

    public void ShowOwnTurnOverlay(bool show = true, bool isLastTurn = false)
    {
      ingameMultiplayerPanel.ShowOwnTurnOverlay(show, isLastTurn);
    }

    public void SetPlayersTurn(string playerId)
    {
      ingameMultiplayerPanel.SetPlayersTurn(playerId);
    }

    public void SetNextTurnButtonInteractable(bool interactible = true)
    {
      ingameMultiplayerPanel.SetNextTurnButtonInteractable(interactible);
    }

    public void SetNextTurnButtonActive(bool active = true)
    {
      ingameMultiplayerPanel.SetNextTurnButtonActive(active);
    }

    public void SetPlayerHasLost(string playerId, bool hasLost)
    {
      ingameMultiplayerPanel.SetPlayerHasLost(playerId, hasLost);
    }

    public void SetPlayerHasWon(string playerId, bool hasWon)
    {
      ingameMultiplayerPanel.SetPlayerHasWon(playerId, hasWon);
    }

    public void SetPlayerDecks(string playerId, List<DeckType> decks)
    {
      ingameMultiplayerPanel.SetPlayerDecks(playerId, decks);
    }

    /// <summary>
    /// Creates the player's entry or updates an existing one; hasLost defaults to false.
    /// </summary>
    public void CreateOrUpdatePlayersPoints(NetworkPlayer.NetworkPlayerData playerData, NetworkPlayer.PlayerGameData playerGameData, int currentPoints, bool isLocalPlayer, bool hasLost = false)
    {
      ingameMultiplayerPanel.CreateOrUpdateUpdatePlayerPoints(playerData, playerGameData, currentPoints, isLocalPlayer, hasLost);
    }

    public void UpdatePlayers(List<NetworkPlayer> players)
    {
      ingameMultiplayerPanel.UpdatePlayers(players);
    }

    public void ShowMultiplayerGameOverPanel(List<NetworkPlayer> players)
    {
      ingameMultiplayerPanel.ShowMultiplayerGameOverPanel(players);
    }

    #endregion Multiplayer

    #region Logic for map rating panel

    /// <summary>
    /// Initializes the map rating panel.
    /// </summary>
    /// <param name="enableRating">Should the rating panel be initialized from start?</param>
    public void InitializeMapRatingPanel(bool enableRating = true)
    {
      mapRatingPanel.Init(enableRating);
    }

    public void ShowMapRatingPanel(bool show = true) => mapRatingPanel.ShowPanel(show);

    public MapRanking HighestMapRanking() => mapRatingPanel.HighestMapRanking;

    public bool GetMapRatingPanelState() => mapRatingPanel.isActive;

    public void TryUpdateAndOpenMapRatingPanel()
    {
      mapRatingPanel.TryUpdateRatingAndOpenPanel();
    }

    public bool ShownGameOverPanel() => mapRatingPanel.ShownGameOverPanel;

    /// <summary>
    /// The shown flag is stored on the rating panel itself, so it follows that panel rather than
    /// this menu.
    /// </summary>
    public void SetShownGameOverPanel(bool state) => mapRatingPanel.ShownGameOverPanel = state;

    public void SetGameOverCondition(SelviNia.Gameplay.GameOverState gameOverState) => mapRatingPanel.SetContentOnConditionChange(gameOverState);

    public ProgressBarMarker GetMedalMarker(MapRanking ranking) => mapRatingPanel.GetMedalMarker(ranking);

    #endregion Logic for rating panel

    public ObjectivePanel GetObjectivePanel() => objectivePanel;
    
    #region ChallengeInfo
    public void SetChallengeInfo(Gameplay.Challenge challenge)
    {
      challengeInfoPanel.SetChallengeInfo(challenge);
    }
    #endregion

    public void SetUndoInteractable(bool interactable)
    {
      undoButton.interactable = interactable;
    }

    /// <summary>
    /// The button always starts non-interactable, and SetUndoInteractable enables it later. A
    /// listener is attached only when enable is true and a callback is given, and calling again
    /// adds a further listener alongside any earlier one.
    /// </summary>
    public void InitializeUndoButton(bool enable, Action undoCallback = null)
    {
      undoButton.interactable = false;
      if (enable && undoCallback != null)
        undoButton.onClick.AddListener(() =>
        {
          undoCallback?.Invoke();
        });
    }

    public void SetFinishGameInteractable(bool interactable) => finishGameButton.interactable = interactable;

    public void InitRecyclePointsAnimation() => eogRecyclingPanel.InitRecyclePointsAnimation();

    public void SetRecyclePoints(int allPoints, int cardPoints, int keepPoints, int drawPoints) =>
      eogRecyclingPanel.SetRecyclePoints(allPoints, cardPoints, keepPoints, drawPoints);


    /// <summary>
    /// Asks for confirmation first; any option other than Positive leaves the game unchanged.
    /// </summary>
    public void SelectFinishGame()
    {
      DialogPanel.Instance.ShowDialog(DialogType.YesNo, finishGameDialogHeadingLocaId, finishGameDialogDescriptionLocaId, (option, inputValue) =>
      {
        if (option == DialogOption.Positive)
        {
          // Disabled before recycling starts, so the finish action cannot be triggered a second
          // time.
          SetFinishGameInteractable(false);
          Game.currentGame.RecycleAll();
        }
      });
    }

    public bool GetGlossaryPanelState() => glossaryPanel.isActive;
  }
}
