/*
 * Runs the map rating panel: it tracks which rating (medal) or tier the local player's points have
 * reached, shows that on a progress bar and banner, and opens an end-of-round panel with
 * statistics and game-over buttons. Init subscribes LateInit to the game's late local start event.
 * LateInit fills the rating thresholds, picks the current and highest rating, sets tier data and
 * markers, creates statistics entries and finally listens for points changes. Each points change
 * runs TryUpdateRatingAndOpenPanel, which re-derives the rating from current points and, on
 * improvement, awards medals, saves the highscore and may open the panel. Almost every step
 * branches on the current game mode, and the shared fields currentMapRating, highestMapRating and
 * currentReachedTier carry state between these calls.
 */
using DG.Tweening;
using MyBox;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using SelviNia.Audio;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Loca;
using SelviNia.Objectives;
using SelviNia.Utilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SelviNia.UI
{
    /// <summary>
    /// Panel subclass that uses base members isActive, ActivateContent, SetPanelInteractable,
    /// IsPanelInteractable, DoTweenMaxAnimationTime and forcedRebuildTransforms; Init must be
    /// called from outside, because it runs base.Start itself.
    /// </summary>
    public class MapRatingPanel : Panel
    {
        #region Fields

        #region Serialized Fields

        [Header("Map Points")]
        [SerializeField] private GameObject scoreContainerGameObject;
        /// <summary>
        /// Only DisableScore touches this object.
        /// </summary>
        [SerializeField] private GameObject scoreGameObject = null;
        [SerializeField] private TMPro.TextMeshProUGUI currentPointsTextfield = null;
        /// <summary>
        /// Filled per mode by InitializeTargetPoints and again by UpdatePoints on every OpenPanel,
        /// so the later call decides what is shown.
        /// </summary>
        [SerializeField] private TMPro.TextMeshProUGUI targetPointsTextfield = null;
        [Header("Map Rating Settings")]
        [SerializeField, Tooltip("The map tiers, should match the settings.")] List<MapRating> mapRatings = new List<MapRating>();
        /// <summary>
        /// Fallback whenever no tier threshold is met; UpdateMapRating and InitMapRating put it in
        /// place of a null currentMapRating.
        /// </summary>
        [SerializeField, Tooltip("The default rating settings used when the lowest tier was not reached.")] MapRating defaultMapRating = null;
        /// <summary>
        /// Its threshold is overwritten in MultiplayerVS with the loaded multiplayer goal and
        /// stored as Gold.
        /// </summary>
        [SerializeField, Tooltip("The map tiers in multiplayer - we only have none or gold here.")] MapRating multiplayerMapRating = null;
        /// <summary>
        /// When false, TryUpdateRatingAndOpenPanel still records the new rating and fires events
        /// but never opens the panel.
        /// </summary>
        [SerializeField] bool openPanelOnRatingReached = true;
        [SerializeField] TMPro.TextMeshProUGUI bannerTextfield = null;
        [SerializeField] TMPLocalization bannerLoca = null;
        [SerializeField] TMPLocalization descriptionLoca = null;
        [Header("Tiers")]
        [SerializeField] GameObject tierContainer;
        /// <summary>
        /// Optional; SetTierData skips it when unassigned, unlike tierContainer.
        /// </summary>
        [SerializeField] Image tierImage;
        [SerializeField] Image tierBackground;
        [Header("Custom Markers")]
        [SerializeField] RectTransform markerContainer;
        [SerializeField] ProgressBarMarker markerPrefab;
        [Header("Statistics")]
        [SerializeField] List<StatisticsContainer> statisticsContainers = new List<StatisticsContainer>();
        [SerializeField] GameObject statisticsPanel = null;
        /// <summary>
        /// Picks which of the three toggle helpers reacts in ToggleStatistics; every helper returns
        /// at once unless its mode is selected.
        /// </summary>
        [SerializeField] StatisticsMode statisticsMode = StatisticsMode.ToggleFull;
        /// <summary>
        /// Seconds used by AnimateContainer to grow or shrink a scroll view in ToggleAdditional
        /// mode.
        /// </summary>
        [SerializeField] float statisticsAnimationTime = 0.5f;
        /// <summary>
        /// Its sizeDelta.x is added to the progress bar container's width to give the span that
        /// markers are spread over.
        /// </summary>
        [SerializeField, Tooltip("Used for width to place markers.")] RectTransform mapPointsContainer = null;
        [SerializeField, Tooltip("The left-right values are used to calculate an offset")] RectTransform progressbarContainer = null;
        [Header("Progressbar Marker")]
        [SerializeField, Tooltip("Whether you want progress markers or not. With the current systemt Gold is always the Max Valuewhich means it should be disabled")]
        private bool showMarker = true;

        [Header("Game Over Conditions")]
        [SerializeField] GameOverCondition[] gameOverConditions;
        /// <summary>
        /// Every element here is turned off by DisableAllGameOverElements before any mode-specific
        /// content is switched on.
        /// </summary>
        [SerializeField] List<GameObject> allGameOverButtons = new List<GameObject>();
        /// <summary>
        /// Switched on in Challenge mode while the game is still running, after all game-over
        /// buttons were hidden.
        /// </summary>
        [SerializeField] List<GameObject> activatedChallengeNoRatingElements = new List<GameObject>();
        /// <summary>
        /// Shared by MultiplayerVS and MultiplayerCoop for the running state.
        /// </summary>
        [SerializeField] List<GameObject> activatedMultiplayerNoRatingElements = new List<GameObject>();
        [SerializeField] Button nextChallengeButton = null;
        [SerializeField] Button finishGameButton = null;

        [Header("Notifications")]
        [SerializeField] private bool pauseNotificationsOnOpen = true;

        [Header("Locas")]
        [SerializeField] private string multiplayerBannerLocaId = "ui_multiplayer";
        [SerializeField] private string sandboxBannerLocaId = "ui_creative_mode";

        [Header("Events")]
        [SerializeField] private bool showEvents = true;
        [ConditionalField(nameof(showEvents))] public UnityEvent onRatingReached = null;
        [ConditionalField(nameof(showEvents))] public UnityEvent onOpenPanel = null;
        [ConditionalField(nameof(showEvents))] public UnityEvent onClosePanel = null;
        [ConditionalField(nameof(showEvents))] public UnityEvent onOpenStatistics = null;
        [ConditionalField(nameof(showEvents))] public UnityEvent onCloseStatistics = null;
        [ConditionalField(nameof(showEvents))] public UnityEvent onOpenGameOver = null;

        #endregion

        #region Other Fields

        /// <summary>
        /// Used in free Terra and Coop games; UpdateTier compares against it to detect that a new
        /// tier was reached and SetTierMarker uses it to list the passed tiers.
        /// </summary>
        private TierType currentReachedTier;
        /// <summary>
        /// Rating that matches the current points; it drives banner colour, loca and activated
        /// elements when the panel opens.
        /// </summary>
        private MapRating currentMapRating;
        /// <summary>
        /// Best rating known for this map, either reached this session or restored from the
        /// player's stored highest medal; null until LateInit runs InitMapRating.
        /// </summary>
        private MapRating highestMapRating;

        /// <summary>
        /// Markers instantiated by CreateCustomMarker, kept so SetTierMarker can destroy them
        /// before building a new set.
        /// </summary>
        private List<ProgressBarMarker> currentCustomMarkers = new List<ProgressBarMarker>();

        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// Throws if read before InitMapRating has assigned highestMapRating.
        /// </summary>
        public MapRanking HighestMapRanking { get { return highestMapRating.mapRanking; } }

        /// <summary>
        /// Set to true by InitMapRating when the highest rating is already Gold.
        /// </summary>
        public bool ShownGameOverPanel { get; set; }

        #endregion

        #region Init

        /// <summary>
        /// With rating enabled the real setup waits for the late local start event; without it
        /// every medal marker is just switched off and nothing else is prepared.
        /// </summary>
        public void Init(bool enableRating = true)
        {
            base.Start();

            if (enableRating)
            { 
                // Removing before adding keeps a single handler even when Init is called more than
                // once.
                Game.currentGame.onLateStartLocalGame -= LateInit;
                Game.currentGame.onLateStartLocalGame += LateInit;
            }
            else
            {
                // custom score not needed
                foreach (MapRating mapRating in mapRatings)
                {
                    mapRating.marker.gameObject.SetActive(false);
                }
            }
        }

        protected override void OnDestroy()
        {
            // Removing a handler that was never added is harmless for C# events, so this runs
            // whether or not rating was enabled.
            Game.currentGame.onLateStartLocalGame -= LateInit;

            // UpdateTier is only added to this static event in free Terra and Coop games; removing
            // it here keeps the static event from calling into a destroyed panel.
            PointsManager.onTargetTierChanged -= UpdateTier;

            base.OnDestroy();
        }

        /// <summary>
        /// Order matters: thresholds must be written before InitMapRating reads them, InitTier must
        /// set currentReachedTier before InitMarker builds tier markers from it, statistics entries
        /// must exist before any SetStats call, and the points listener comes last so no rating
        /// update runs on a half-built panel.
        /// </summary>
        private void LateInit()
        {
            CacheReferences();

            InitializeTargetPoints();

            InitMapRating();

            InitDisableGameOverElements();

            InitTier();

            InitMarker();

            InitStatistics();

            InitPointsChange();
        }

        private void CacheReferences()
        {
        }

        private void InitPointsChange()
        {
            // The PointsManager is taken from mapPointsContainer; from now on each points change
            // ends in TryUpdateRatingAndOpenPanel.
            mapPointsContainer.GetComponent<PointsManager>().onMapPointsChange.AddListener(OnPointsChanged);
        }

        private void InitDisableGameOverElements()
        {
            // Free games reuse the regular condition handling with the running state, which also
            // hides all buttons first; the other modes hide the buttons here and show their own
            // running-state elements.
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free)
            {
                SetContentOnConditionChange(GameOverState.running);
            }
            else if (GameData.loadedData.GetCurrentGameMode() == GameMode.Challenge)
            {
                // because checkpoint could happen
                DisableAllGameOverElements();

                activatedChallengeNoRatingElements.ForEach(x => x.SetActive(true));

                SetNextChallengeButton();
            }
            else if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS)
            {
                DisableAllGameOverElements();

                activatedMultiplayerNoRatingElements.ForEach(x => x.SetActive(true));
            }
            else if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
            {
                DisableAllGameOverElements();

                activatedMultiplayerNoRatingElements.ForEach(x => x.SetActive(true));
            }

            // Uses the player's real game-over state rather than running, so a restored finished
            // game still gets the right finish button.
            SetFinishGameButton(Game.currentGame.localPlayer.GetGameOverState());
        }

        /// <summary>
        /// Only active objects are switched off; already inactive ones are left as they are.
        /// </summary>
        private void DisableAllGameOverElements()
        {
            for (int i = 0; i < allGameOverButtons.Count; i++)
            {
                if (allGameOverButtons[i].activeSelf)
                {
                    allGameOverButtons[i].SetActive(false);
                }
            }
        }

        /// <summary>
        /// When a global objective with win requirements is active, the current rating is left
        /// unset here so that the default rating takes its place below. Example for a challenge:
        /// points reach Silver but the stored highest medal is Gold; Silver's value is not greater,
        /// so the loop searches the list and makes the Gold entry the highest rating.
        /// </summary>
        private void InitMapRating()
        {
            // get if global objective is present -> otherwise we will calculate the ranking based on the current points
            // which we do not want when one objective is still active
            if (!GlobalObjectiveManager.HasActiveWinMapRequirementsData())
            {
                // for multiplayer coop - otherwise, we will update the rating before the game actually starts
                currentMapRating = GetMapCurrentRanking();
            }

            // This check runs before highestMapRating is assigned below, so it only sees a value
            // left from an earlier run of this method.
            if (highestMapRating != null && highestMapRating.mapRanking == MapRanking.Gold)
            {
                ShownGameOverPanel = true;
            }

            // Both fields fall back to the default rating together, so later code can read their
            // ranking and points.
            if (currentMapRating == null)
            {
                currentMapRating = defaultMapRating;
                highestMapRating = defaultMapRating;
            }

            // history does include "normal" map - sandbox does not support medals or history
            if ((GameData.loadedData.GetCurrentGameMode() == GameMode.Free && Game.currentGame.currentMapInfo.IsScenarioTerra) ||
                GameData.loadedData.GetCurrentGameMode() == GameMode.Challenge)
            {
                // if current ranking is greater (should be the case if this is not equal to the method in which we initialize the panel - changed previously
                if ((int)currentMapRating.mapRanking > Game.currentGame.localPlayer.GetGameStats().highestMedalValue)
                {
                    highestMapRating = currentMapRating;
                }
                else
                {
                    // if we did not reach a higher rating, check which one was reached
                    MapRanking ranking = (MapRanking)Game.currentGame.localPlayer.GetGameStats().highestMedalValue;

                    // No break, so if several entries share the stored ranking the last one wins;
                    // if none matches, highestMapRating keeps its earlier value.
                    for (int i = 0; i < mapRatings.Count; i++)
                    {
                        if (mapRatings[i].mapRanking == ranking)
                        {
                            highestMapRating = mapRatings[i];
                        }
                    }
                }
            }
            else if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS && Game.currentGame.localPlayer.GetCurrentPoints() >= GameOver.multiplayerMapGoal)
            {
                // in multiplayer we have at max only one rating - we set it because it could have been lost
                highestMapRating = multiplayerMapRating;
            }
            else if(GameData.loadedData.GetCurrentGameMode() == GameMode.Sandbox)
            {
                scoreContainerGameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Only free Terra maps and Coop games use tiers; other modes leave currentReachedTier at
        /// its default and never subscribe to tier changes.
        /// </summary>
        private void InitTier()
        {
            if ((GameData.loadedData.GetCurrentGameMode() == GameMode.Free && Game.currentGame.currentMapInfo.IsFreeTerra) || GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
            {
                // The reached tier is derived from the current points, so a restored game starts
                // with the right tier.
                currentReachedTier = Game.currentGame.currentMapInfo.GetCurrentReachedTierFromPoints(Game.currentGame.localPlayer.GetCurrentPoints()).tierType;

                SetTierData(currentReachedTier);

                // From here on UpdateTier runs on each target tier change; OnDestroy removes it
                // again.
                PointsManager.onTargetTierChanged += UpdateTier;
            }
        }

        /// <summary>
        /// For a real tier it sets icon, background colour and makes the tier container visible;
        /// for None only the banner changes. The banner is written only in Free and Coop modes, the
        /// only modes that call InitTier.
        /// </summary>
        public void SetTierData(TierType currentTier)
        {
            if (currentTier != TierType.None)
            {
                // The tier config is used without a null check, so every tier type passed here
                // must exist in the tier configuration.
                Tier tier = Configurations._configs.tiers.GetTierByType(currentTier);

                if (tierImage != null)
                {
                    tierImage.sprite = tier.Icon;
                }

                if (tierBackground != null)
                {
                    tierBackground.color = tier.BackgroundColor;
                }

                tierContainer.SetActive(true);

                if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free)
                {
                    bannerLoca.SetLoca(tier.TierLoca);
                }
                else if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
                {
                    bannerLoca.SetLoca(tier.TierLoca);
                }
            }
            else
            {
                if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free)
                {
                    bannerLoca.SetLoca(Configurations._configs.tiers.NoTierLoca);
                }
                else if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
                {
                    bannerLoca.SetLoca(Configurations._configs.tiers.NoTierLoca);
                }
            }
        }

        /// <summary>
        /// Width passed to the markers is the sum of both container widths. Scenario maps and
        /// challenges position the medal markers; free Terra maps and Coop hide them and build tier
        /// markers instead; MultiplayerVS keeps only the multiplayer marker; Sandbox hides all.
        /// Free maps that are neither scenario nor free Terra get no change.
        /// </summary>
        private void InitMarker()
        {
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free)
            {
                if (Game.currentGame.currentMapInfo.IsScenarioTerra)
                {
                    mapRatings.ForEach(x => x.SetMarker(showMarker, mapPointsContainer.sizeDelta.x + progressbarContainer.sizeDelta.x));
                }
                else if (Game.currentGame.currentMapInfo.IsFreeTerra)
                {
                    mapRatings.ForEach(x => x.SetMarker(false, 0));

                    // The target tier is the next tier above the current points, which becomes the
                    // first custom marker.
                    MapTier currentTargetTier = GameHelper.GetCurrentTargetTierFromPoints(Game.currentGame.localPlayer.GetCurrentPoints());

                    SetTierMarker(currentTargetTier);
                }
            }
            else if (GameData.loadedData.GetCurrentGameMode() == GameMode.Challenge)
            {
                mapRatings.ForEach(x => x.SetMarker(showMarker, mapPointsContainer.sizeDelta.x + progressbarContainer.sizeDelta.x));
            }
            else if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS)
            {
                mapRatings.ForEach(x => x.SetMarker(false, 0));

                // The list markers are hidden first, and the multiplayer marker is positioned
                // against the same width as the medal markers in other modes.
                multiplayerMapRating.SetMarker(showMarker, mapPointsContainer.sizeDelta.x + progressbarContainer.sizeDelta.x);
            }
            else if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
            {
                mapRatings.ForEach(x => x.SetMarker(false, 0));

                MapTier currentTargetTier = GameHelper.GetCurrentTargetTierFromPoints(Game.currentGame.localPlayer.GetCurrentPoints());

                SetTierMarker(currentTargetTier);
            }
            else if (GameData.loadedData.GetCurrentGameMode() == GameMode.Sandbox)
            {
                mapRatings.ForEach(x => x.SetMarker(false, 0));
            }
        }

        /// <summary>
        /// Returns the marker of the first rating with the given ranking, or null when none
        /// matches.
        /// </summary>
        public ProgressBarMarker GetMedalMarker(MapRanking ranking)
        {
            for (int i = 0; i < mapRatings.Count; i++)
            {
                if (mapRatings[i].mapRanking == ranking)
                {
                    return mapRatings[i].marker;
                }
            }

            return null;
        }

        /// <summary>
        /// Rebuilds all custom markers: the old ones are destroyed, then the target tier, every
        /// passed tier and each keep-upgrade step inside the target tier range get a new marker.
        /// Because each marker is a new child of markerContainer, the creation order decides which
        /// marker is drawn above another where they overlap.
        /// </summary>
        private void SetTierMarker(MapTier currentTargetTier)
        {
            for (int i = 0; i < currentCustomMarkers.Count; i++)
            {
                // Unity's overloaded null check also treats markers already destroyed elsewhere as
                // null, so they are skipped.
                if (currentCustomMarkers[i] != null)
                {
                    Destroy(currentCustomMarkers[i].gameObject);
                }
            }

            // Clearing after destruction keeps the list in step with the markers actually present.
            currentCustomMarkers.Clear();

            // current target
            Tier currentTier = Configurations._configs.tiers.GetTierByType(currentTargetTier.tierType);

            // A missing tier config only skips the target marker; passed tiers and keep steps are
            // still built.
            if (currentTier != null)
            {
                CreateCustomMarker(currentTier.IconSmall, currentTier.BackgroundColor, currentTier.TierLoca, currentTargetTier.playerLevel, mapPointsContainer.sizeDelta.x + progressbarContainer.sizeDelta.x);
            }

            // add first to not override reached tier
            List<MapTier> passedTiers = GameHelper.GetAllReachedMapTiersFromCurrentTier(currentReachedTier);

            for (int i = 0; i < passedTiers.Count; i++)
            {
                // None stands for no tier and has no config or marker.
                if (passedTiers[i].tierType != TierType.None)
                {
                    Tier passedTier = Configurations._configs.tiers.GetTierByType(passedTiers[i].tierType);

                    if (passedTier != null)
                    {
                        CreateCustomMarker(passedTier.IconSmall, passedTier.BackgroundColor, passedTier.TierLoca, passedTiers[i].playerLevel, mapPointsContainer.sizeDelta.x + progressbarContainer.sizeDelta.x);
                    }
                }
            }

            // keep upgrade
            List<KeepUpgradeStep> keepUpgradeStepsInCurrentRange = GameHelper.GetKeepUpgradeStepsWihtinCurrentTierRange(currentTargetTier.tierType);

            for (int i = 0; i < keepUpgradeStepsInCurrentRange.Count; i++)
            {
                // Steps without a positive player level get no marker.
                if (keepUpgradeStepsInCurrentRange[i].playerLevel > 0)
                {
                    CreateCustomMarker(Configurations._configs.tiers.KeepUpgradeIcon, Color.white, Configurations._configs.tiers.KeepUpgradeLoca, keepUpgradeStepsInCurrentRange[i].playerLevel, mapPointsContainer.sizeDelta.x + progressbarContainer.sizeDelta.x);
                }
            }
        }

        /// <summary>
        /// The previous target tier is treated as the tier just reached. Example: the target moves
        /// from T2 to T3 while currentReachedTier is T1; reachedTier becomes T2, which differs from
        /// T1, so the sound plays, the highscore is saved, markers are rebuilt around T3 and the
        /// banner shows T2.
        /// </summary>
        private void UpdateTier(TierType previousTargetTierType, TierType currentTargetTierType)
        {
            TierType reachedTier = previousTargetTierType;

            MapTier currentTargetTier = GameHelper.GetMapTierByType(currentTargetTierType);

            if (reachedTier != currentReachedTier)
            {
                // fire rating
                float volume;
                // The config returns both the clip and its volume; the volume comes back through
                // the out parameter.
                AudioClip clip = Configurations._configs.tiers.GetTierReachedClip(out volume);
                AudioSystem.Spawn2DSourceOneShot(clip, volume, AudioChannel.UI);

                currentReachedTier = reachedTier;

                // add high score
                GameManager.AddCurrentHighscoreAndSave();

                SetTierMarker(currentTargetTier);

                SetTierData(reachedTier);
            }

            // The notice is shown on every call, also when the reached tier did not change.
            Game.currentGame.gameMenu.ShowTierNotice(reachedTier);
        }

        /// <summary>
        /// The x position is (progressBarWidth + parentWidth) * markerPoints / TargetMapPoints.
        /// Example: widths 600 + 400 = 1000 and a threshold of 250 out of 1000 give x = 250; a
        /// threshold equal to the target with a 40 wide marker shrinks the width to 980 and puts
        /// the marker at x = 980 so it stays inside the bar.
        /// </summary>
        private void CreateCustomMarker(Sprite icon, Color backgroundColor, string locaId, int playerLevel, float progressBarWidth)
        {
            // The marker is placed by the points threshold for the given player level, not by the
            // level itself.
            int markerPoints = GameHelper.GetDeckThreshholdForLevel(playerLevel);

            ProgressBarMarker marker = Instantiate(markerPrefab, markerContainer);
            marker.SetImageSprite(icon);
            marker.SetBackgroundColor(backgroundColor);

            // The prefab is instantiated under markerContainer, so this is that container's width.
            float parentWidth = marker.rectTransform.parent.GetComponent<RectTransform>().sizeDelta.x;

            // adjust for the last medal, as it would be cut off
            if (markerPoints == PointsManager.TargetMapPoints)
            {
                parentWidth -= ((1f / 2f) * marker.rectTransform.sizeDelta.x);
            }

            // set the position - x in UI
            Vector2 initialPosition = marker.rectTransform.anchoredPosition;

            float currentPointsPercentage = (float)markerPoints / (float)PointsManager.TargetMapPoints;
            float markerPosition = (progressBarWidth + parentWidth) * currentPointsPercentage;

            // Only x changes; the prefab's y position is kept.
            marker.rectTransform.anchoredPosition = new Vector2(markerPosition, initialPosition.y);
            marker.tooltipTrigger.OverrideLocaId(locaId);
            // Tooltip shows the same points value that was used for placement.
            marker.tooltipTrigger.OverridePoints(markerPoints);

            currentCustomMarkers.Add(marker);
        }

        /// <summary>
        /// The button is shown only in a challenge that has a next challenge and is not periodic;
        /// it can then be pressed only if that next challenge is unlocked. Every other case hides
        /// it.
        /// </summary>
        private void SetNextChallengeButton()
        {
            // set next challenge button -> only if a specific condition is met
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Challenge &&
                GameManager.HasNextChallenge(GameData.loadedData.challengeData.challengeId) &&
                !GameData.loadedData.IsPeriodicChallenge)
            {
                if (!nextChallengeButton.gameObject.activeSelf)
                {
                    nextChallengeButton.gameObject.SetActive(true);
                }

                // interactable
                bool interactable = GameManager.HasNextUnlockedChallenge(GameData.loadedData.challengeData.challengeId);

                nextChallengeButton.interactable = interactable;
            }
            else
            {
                if (nextChallengeButton.gameObject.activeSelf)
                {
                    nextChallengeButton.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// The finish button exists only in Free games: it shows while running, after SPWon or
        /// SPMapFullWon, and after SPCannotBuildWon only while the player still has selectable
        /// buildings or extra cards.
        /// </summary>
        private void SetFinishGameButton(GameOverState gameOverState)
        {
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free)
            {
                finishGameButton.gameObject.SetActive(gameOverState == GameOverState.running ||
                                                      gameOverState == GameOverState.SPWon ||
                                                      gameOverState == GameOverState.SPMapFullWon ||
                                                      (gameOverState == GameOverState.SPCannotBuildWon && Game.currentGame.localPlayer.HasCurrentSelectableBuildingsOrExtraCards()));
            }
            else
            {
                finishGameButton.gameObject.SetActive(false);
            }
        }

        #endregion

        #region Panels

        public void ShowPanel(bool show = true)
        {
            if (show)
            {
                OpenPanel();
            }
            else
            {
                ClosePanel();
            }
        }

        /// <summary>
        /// Chooses open or close from the base panel's isActive flag.
        /// </summary>
        public void TogglePanel()
        {
            if (isActive)
            {
                ClosePanel();
            }
            else
            {
                OpenPanel();
            }
        }

        public void DisableScore()
        {
            scoreGameObject.SetActive(false);
        }

        /// <summary>
        /// Both rating and points are refreshed before SetDetails, so banner, description and
        /// activated elements use the rating just derived. Layouts are rebuilt last because text
        /// and element visibility changed.
        /// </summary>
        public void OpenPanel()
        {
            // Calls made while the panel is not interactable are dropped without any change.
            if (!IsPanelInteractable())
            {
                return;
            }

            if (pauseNotificationsOnOpen)
            {
                Game.currentGame.gameMenu.PauseNotifications(true);
            }

            // When the panel is already open the preview is deselected one frame later through
            // DeselectNextFrame; otherwise it happens at once.
            if (isActive)
            {
                StartCoroutine(DeselectNextFrame());
            }
            else
            {
                Game.currentGame.DeselectCurrentPreview();
            }

            onOpenPanel?.Invoke();

            UpdateMapRating();

            UpdatePoints();

            SetDetails();

            ActivateContent(true, null, true);
            SetPanelInteractable(false, true);

            Helper.ForceRebuildLayouts(forcedRebuildTransforms);
        }

        /// <summary>
        /// Mirror of OpenPanel: same interactable guard, and notifications resume only when
        /// OpenPanel paused them.
        /// </summary>
        public void ClosePanel()
        {
            if (!IsPanelInteractable())
            {
                return;
            }

            if (pauseNotificationsOnOpen)
            {
                Game.currentGame.gameMenu.PauseNotifications(false);
            }

            SetPanelInteractable(false, true);

            onClosePanel?.Invoke();

            ActivateContent(false, null, true);
        }

        /// <summary>
        /// Deactivating before activating means an object listed in both lists of the rating ends
        /// up active.
        /// </summary>
        private void SetDetails()
        {
            // reset all elements specific for map ratings
            currentMapRating.DeactivateElements();

            // all elements specific for map ratings
            currentMapRating.ActivateElements();

            SetLoca();

            SetStatisticsOnOpenPanel();
        }

        /// <summary>
        /// Returns true only when a different, non-null rating is found and no winning requirement
        /// is active. The default rating is put in place first, so later code always has a rating.
        /// Medals are added by the difference of the two enum values: a new rating two values above
        /// the current one passes 2. The code checks for a different rating, not for a higher one.
        /// </summary>
        private bool UpdateMapRating()
        {
            // this should happen after points changed - or when the board changes - we update the medal if needed in the panel
            MapRating mapRating = GetMapCurrentRanking();

            if (currentMapRating == null)
            {
                currentMapRating = defaultMapRating;
            }

            // if a map objective like survived x turns is active, return and don't update as we are not finished yet
            if (GlobalObjectiveManager.HasActiveWinningRequirement())
            {
                return false;
            }

            // if a new map rating was reached
            if (mapRating != null && !currentMapRating.Equals(mapRating))
            {
                // only for improvements 
                if (GameData.loadedData.GetCurrentGameMode() == GameMode.Challenge)
                {
                    // Refreshes the next challenge button whenever the challenge rating changes.
                    SetNextChallengeButton();
                }

                int previousLevel = (int)mapRating.mapRankingPoints.mapRanking - (int)currentMapRating.mapRankingPoints.mapRanking;

                // add medals
                if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free && Game.currentGame.currentMapInfo.IsScenarioTerra)
                {
                    // Only scenario maps in Free mode award medals; free Terra maps do not.
                    GameManager.AddNewMedals(previousLevel);
                }

                if (GameData.loadedData.GetCurrentGameMode() == GameMode.Challenge)
                {
                    // add medals
                    if (!GameData.loadedData.IsPeriodicChallenge)
                    {
                        GameManager.AddNewMedals(previousLevel);
                    }

                    // The reward check runs on every rating change in a challenge, periodic or
                    // not.
                    GameOver.TryAddRewardForNewChallengeHighscore(Game.currentGame.localPlayer.GetCurrentPoints(), PlayerProfile.ThemeType.Default);

                    if (ReachedNewRankingFirstTimeInSession())
                    {
                        highestMapRating = mapRating;
                        Game.currentGame.localPlayer.AddGameStatsHighestMedal((int)highestMapRating.mapRanking);
                    }
                }
                else if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS)
                {
                    // multiplayer handled on game over
                    if (Game.currentGame.localPlayer.GetGameOverState() == GameOverState.MPWon)
                    {
                        highestMapRating = multiplayerMapRating;
                    }
                }

                // The highscore is saved before currentMapRating changes, for every mode that
                // reached this branch.
                GameManager.AddCurrentHighscoreAndSave();
                currentMapRating = mapRating;

                if ((GameData.loadedData.GetCurrentGameMode() == GameMode.Free && Game.currentGame.currentMapInfo.IsScenarioTerra) ||
                     GameData.loadedData.GetCurrentGameMode() == GameMode.Challenge)
                {
                    // The medal notice is limited to modes that have medals: scenario maps and
                    // challenges.
                    Game.currentGame.gameMenu.ShowMedalNotice(currentMapRating.mapRanking);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// The banner colour always comes from the current rating; the texts are chosen per mode.
        /// Free Terra and Coop games show the reached tier, VS shows the multiplayer banner, and
        /// Sandbox has its own banner with an empty description.
        /// </summary>
        private void SetLoca()
        {
            bannerTextfield.color = currentMapRating.bannerColor;

            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free)
            {
                if (Game.currentGame.currentMapInfo.IsScenarioTerra)
                {
                    bannerLoca.SetLoca(currentMapRating.bannerLocaId);

                    // On scenario maps the description changes only while the game runs or after
                    // SPWon; other end states keep what SetContentOnConditionChange wrote.
                    if (Game.currentGame.localPlayer.GetGameOverState() == GameOverState.running ||
                        Game.currentGame.localPlayer.GetGameOverState() == GameOverState.SPWon)
                    {
                        descriptionLoca.SetLoca(currentMapRating.descriptionLocaId);
                    }
                }
                else if (Game.currentGame.currentMapInfo.IsFreeTerra)
                {
                    if (currentReachedTier != TierType.None)
                    {
                        Tier tier = Configurations._configs.tiers.GetTierByType(currentReachedTier);
                        bannerLoca.SetLoca(tier.TierLoca);
                    }
                    else
                    {
                        bannerLoca.SetLoca(Configurations._configs.tiers.NoTierLoca);
                    }
                }
            }
            else if (GameData.loadedData.GetCurrentGameMode() == GameMode.Challenge)
            {
                bannerLoca.SetLoca(currentMapRating.bannerLocaId);
                descriptionLoca.SetLoca(currentMapRating.descriptionLocaId);
            }
            else if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS)
            {
                // In VS the multiplayer banner is set first and only replaced by the multiplayer
                // rating banner once the match is won.
                bannerLoca.SetLoca(multiplayerBannerLocaId);

                if (Game.currentGame.localPlayer.GetGameOverState() != GameOverState.MPWon)
                {
                    descriptionLoca.SetLoca(currentMapRating.descriptionLocaId);
                }
                else
                {
                    bannerLoca.SetLoca(multiplayerMapRating.bannerLocaId);
                }
            }
            else if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
            {
                if (currentReachedTier != TierType.None)
                {
                    Tier tier = Configurations._configs.tiers.GetTierByType(currentReachedTier);
                    bannerLoca.SetLoca(tier.TierLoca);
                }
                else
                {
                    bannerLoca.SetLoca(Configurations._configs.tiers.NoTierLoca);
                }
            }
            else if (GameData.loadedData.GetCurrentGameMode() == GameMode.Sandbox)
            {
                bannerLoca.SetLoca(sandboxBannerLocaId);
                // Passing null resets the description in Sandbox.
                descriptionLoca.SetLoca(null);
            }
        }

        /// <summary>
        /// Runs on each points change. A new rating counts as reached only when its points exceed
        /// those of the highest rating; it is then recorded in the player's stats, added as a
        /// notification and its events fire. The panel opens by itself only when allowed, shown in
        /// this mode, below Gold and while the game still runs.
        /// </summary>
        public void TryUpdateRatingAndOpenPanel()
        {
            if (UpdateMapRating())
            {
                if (ReachedNewRankingFirstTimeInSession())
                {
                    highestMapRating = currentMapRating;
                    Game.currentGame.localPlayer.AddGameStatsHighestMedal((int)highestMapRating.mapRanking);

                    currentMapRating.CreateNotificationEntry();

                    onRatingReached?.Invoke();
                    highestMapRating.onRatingReached?.Invoke();

                    if (openPanelOnRatingReached && highestMapRating.IsRatingShownInMode() && 
                        highestMapRating.mapRanking != MapRanking.Gold &&
                        Game.currentGame.localPlayer.GetGameOverState() == GameOverState.running)
                    {
                        // Audio plays only when the panel opens automatically; the notification
                        // and events above happen anyway.
                        highestMapRating.PlayAudio();

                        OpenPanel();
                    }
                }
            }
        }

        private void OnPointsChanged()
        {
            TryUpdateRatingAndOpenPanel();
        }

        /// <summary>
        /// Yielding null waits one frame before deselecting.
        /// </summary>
        private IEnumerator DeselectNextFrame()
        {
            yield return null;

            Game.currentGame.DeselectCurrentPreview();
        }

        /// <summary>
        /// Strictly greater points are required: with current 500 and highest 300 this is true,
        /// with both at 300 it is false.
        /// </summary>
        private bool ReachedNewRankingFirstTimeInSession()
        {
            if (currentMapRating.mapRankingPoints.points > highestMapRating.mapRankingPoints.points)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Scenario maps copy the map's rankings into mapRatings by position; challenges place each
        /// ranking by its enum value minus one; MultiplayerVS sets a single Gold threshold from the
        /// loaded goal; free Terra and Coop only write the target text.
        /// </summary>
        private void InitializeTargetPoints()
        {
            // set the target points to three star value
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free)
            {

                if (Game.currentGame.currentMapInfo.IsScenarioTerra)
                {
                    Configs.Map scenarioMap = Game.currentGame.currentMapInfo;

                    // The loop is driven by the map's ranking count, so mapRatings needs at least
                    // that many entries.
                    for (int i = 0; i < scenarioMap.MapRankings.Count; i++)
                    {
                        mapRatings[i].mapRanking = scenarioMap.MapRankings[i].mapRanking;
                        mapRatings[i].mapRankingPoints = scenarioMap.MapRankings[i];
                    }
                }
                else if (Game.currentGame.currentMapInfo.IsFreeTerra)
                {
                    targetPointsTextfield.text = PointsManager.TargetMapPoints.ToString();
                }
            }
            else if (GameData.loadedData.GetCurrentGameMode() == GameMode.Challenge)
            {
                var challengeRankings = GameData.loadedData.challengeData.GetChallengeRankings();

                foreach (ChallengeRanking ranking in challengeRankings)
                {
                    // A ranking whose enum value is 1 fills mapRatings[0], value 2 fills
                    // mapRatings[1], and so on.
                    int index = (int)ranking.mapRanking - 1;
                    mapRatings[index].mapRanking = ranking.mapRanking;
                    // A fresh MapRankingPoints is built from the challenge ranking, so both
                    // ranking fields of the entry agree.
                    mapRatings[index].mapRankingPoints = new MapRankingPoints() { mapRanking = ranking.mapRanking, points = ranking.points };
                }
            }
            else if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS)
            {
                // Only the points of the multiplayer rating change here; its mapRanking field
                // keeps its serialized value.
                multiplayerMapRating.mapRankingPoints = new MapRankingPoints() { mapRanking = MapRanking.Gold, points = GameData.loadedData.GetMultiplayerMapGoal() };
            }
            else if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
            {
                targetPointsTextfield.text = PointsManager.TargetMapPoints.ToString();
            }

            return;
        }

        /// <summary>
        /// Current points are written in every mode; the target depends on the mode and map kind,
        /// and Sandbox keeps whatever target text it had.
        /// </summary>
        private void UpdatePoints()
        {
            currentPointsTextfield.text = Game.currentGame.localPlayer.GetCurrentPoints().ToString();

            // set the target points to three star value
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free)
            {
                if (Game.currentGame.currentMapInfo.IsScenarioTerra)
                {
                    targetPointsTextfield.text = GameOver.threeStarMapRankingPoints.ToString();
                }
                else if (Game.currentGame.currentMapInfo.IsFreeTerra)
                {
                    targetPointsTextfield.text = PointsManager.TargetMapPoints.ToString();
                }
            }
            else if (GameData.loadedData.GetCurrentGameMode() == GameMode.Challenge)
            {
                targetPointsTextfield.text = GameOver.threeStarMapRankingPoints.ToString();
            }
            else if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS)
            {
                targetPointsTextfield.text = GameOver.multiplayerMapGoal.ToString();
            }
            else if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
            {
                targetPointsTextfield.text = PointsManager.TargetMapPoints.ToString();
            }
        }

        // Call only in context where current points are updated
        private MapRating GetMapCurrentRanking()
        {
            int currentPoints = Game.currentGame.localPlayer.GetCurrentPoints();

            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free)
            {
                if (Game.currentGame.currentMapInfo.IsScenarioTerra)
                {
                    
                    return mapRatings.LastOrDefault(x => currentPoints >= x.mapRankingPoints.points);
                }
            }
            else if (GameData.loadedData.GetCurrentGameMode() == GameMode.Challenge)
            {
                return mapRatings.LastOrDefault(x => currentPoints >= x.mapRankingPoints.points);
            }
            else if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS)
            {
                // VS has only the one multiplayer rating: below its threshold there is no rating
                // at all.
                if (currentPoints < multiplayerMapRating.mapRankingPoints.points)
                {
                    return null;
                }
                else
                {
                    return multiplayerMapRating;
                }
            }

            return null;
        }

        /// <summary>
        /// The new state is the inverse of the statistics panel's visibility; all three helpers are
        /// called, but only the one matching statisticsMode does anything.
        /// </summary>
        public void ToggleStatistics()
        {
            bool toggleState = !statisticsPanel.activeSelf;

            if (toggleState)
            {
                onOpenStatistics?.Invoke();
            }
            else
            {
                onCloseStatistics?.Invoke();
            }

            StatisticsToggleFull(toggleState);
            StatisticsToggleAdditional(toggleState);
            StatisticsToggleStepwise(toggleState);

            Helper.ForceRebuildLayouts(forcedRebuildTransforms);
        }

        private void InitStatistics()
        {
            // Must run before any SetStats, since SetStats fills the entries created here by
            // index.
            statisticsContainers.ForEach(x => x.Initialze());
        }

        /// <summary>
        /// In ToggleAdditional mode the panel is forced visible and only the main container and the
        /// first visible extra container are refreshed; every other mode refreshes all containers.
        /// </summary>
        private void SetStatisticsOnOpenPanel()
        {
            if (statisticsMode == StatisticsMode.ToggleAdditional)
            {
                if (!statisticsPanel.activeSelf)
                {
                    statisticsPanel.SetActive(true);
                }

                StatisticsContainer mainContainer = statisticsContainers.Find(x => x.isMainContent);
                mainContainer?.SetStats();      

                StatisticsContainer activeContainer = statisticsContainers.Find(x => !x.isMainContent && x.IsActive());
                activeContainer?.SetStats();
            }
            else
            {
                statisticsContainers.ForEach(x => x.SetStats());
            }
        }

        /// <summary>
        /// Shows or hides the whole panel and refreshes or hides all containers with it.
        /// </summary>
        private void StatisticsToggleFull(bool state)
        {
            if (statisticsMode == StatisticsMode.ToggleFull)
            {
                statisticsPanel.SetActive(state);
                if (state)
                {
                    statisticsContainers.ForEach(x => x.SetStats());
                }
                else
                {
                    statisticsContainers.ForEach(x => x.HideStats());
                }
            }
        }

        /// <summary>
        /// Each extra container that is not animating gets a height animation; the main container
        /// and containers still animating are toggled at once through ToggleAdditional instead.
        /// </summary>
        private void StatisticsToggleAdditional(bool state)
        {
            if (statisticsMode == StatisticsMode.ToggleAdditional)
            {
                for (int i = 0; i < statisticsContainers.Count; i++)
                {
                    // do not animate the main - animate only during original closed state
                    if (!statisticsContainers[i].isMainContent && !statisticsContainers[i].isAnimating)
                    {
                        StartCoroutine(AnimateContainer(statisticsContainers[i], statisticsAnimationTime));
                    }
                    else
                    {
                        statisticsContainers[i].ToggleAdditional();
                    }
                }
            }
        }

        /// <summary>
        /// Each call reveals one more step: first the panel with the main container, then the first
        /// hidden container per call, and once every container is visible everything is hidden.
        /// Example with three containers: the main one visible gives a sum of 1, not 3, so the
        /// second container is shown next.
        /// </summary>
        private void StatisticsToggleStepwise(bool state)
        {
            if (statisticsMode == StatisticsMode.ToggleStepwise)
            {
                // open main content first
                if (!statisticsPanel.activeSelf)
                {
                    statisticsPanel.SetActive(true);
                    // Find returns the main container; this line relies on one container having
                    // isMainContent set.
                    statisticsContainers.Find(x => x.isMainContent).SetStats();
                    return;
                }

                // close all
                if (statisticsPanel.activeSelf)
                {
                    // IsActiveBinary turns each container into 0 or 1, so the sum equals the count
                    // only when all are visible.
                    if (statisticsContainers.Sum(x => x.IsActiveBinary()) == statisticsContainers.Count)
                    {
                        statisticsContainers.ForEach(x => x.HideStats());
                        statisticsPanel.SetActive(false);
                        return;
                    }
                }

                statisticsContainers.FirstOrDefault(x => !x.IsActive()).SetStats();
            }
        }

        /// <summary>
        /// Direction comes from the container's visibility at the start: a hidden container is
        /// filled and shown, then grown from 0 to its default height; a visible one shrinks to 0
        /// and is hidden only after the loop. Example: time 0.5 with frames of 0.1 gives heights at
        /// 20%, 40% up to 100%; Mathf.Lerp clamps t, so an overshooting last frame still ends at
        /// the target. isAnimating blocks a second animation meanwhile.
        /// </summary>
        private IEnumerator AnimateContainer(StatisticsContainer statisticsContainer, float time)
        {
            statisticsContainer.isAnimating = true;

            RectTransform container = statisticsContainer.scrollviewRoot;

            bool state = !statisticsContainer.IsActive();
            float defaultHeight = statisticsContainer.ScrollviewDefaultHeight;
            float target = state ? defaultHeight : 0;
            float start = state ? 0 : defaultHeight;

            // Width is kept fixed while only the height changes.
            float width = container.sizeDelta.x;

            float timer = 0;

            if (state)
            {
                statisticsContainer.SetStats();
                statisticsContainer.container.gameObject.SetActive(state);
            }

            while (timer < time)
            {
                timer += Time.deltaTime;

                float height = Mathf.Lerp(start, target, timer / time);

                container.sizeDelta = new Vector2(width, height);

                // Layouts are rebuilt each frame so the surrounding layout follows the changing
                // height.
                Helper.ForceRebuildLayouts(forcedRebuildTransforms);

                yield return null;
            }

            if (!state)
            {
                statisticsContainer.container.gameObject.SetActive(state);
            }

            statisticsContainer.isAnimating = false;
        }

        /// <summary>
        /// In Free mode the panel is not closed here; DisableAfterWait is started without being
        /// awaited, so GameManager.Continue runs before its delay ends. Sandbox only calls
        /// GameManager.Continue.
        /// </summary>
        public void Continue()
        {
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free)
            {
                DisableAfterWait();
            }
            else if (GameData.loadedData.GetCurrentGameMode() == GameMode.Challenge)
            {
                ClosePanel();
            }
            else if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS)
            {
                ClosePanel();
            }
            else if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
            {
                ClosePanel();
            }

            GameManager.Continue();
        }

        /// <summary>
        /// Waits for the longest tween time, then restores the running-state game-over elements
        /// through InitDisableGameOverElements.
        /// </summary>
        private async Task DisableAfterWait()
        {
            await TaskHelper.WaitOrCancel(TaskHelper.DelayTask(DoTweenMaxAnimationTime));

            InitDisableGameOverElements();
        }

        public void Retry()
        {
            EscMenuPanel.Instance.SelectRetry();
        }

        public void NextChallenge()
        {
            GameManager.NextChallenge();
        }

        public void FinishGame()
        {
            // The panel is closed before the game menu starts the finish sequence.
            ShowPanel(false);

            Game.currentGame.gameMenu.SelectFinishGame();
        }

        public void MainMenu()
        {
            EscMenuPanel.Instance.SelectMainMenu();
        }

        /// <summary>
        /// Always hides every game-over button first, then shows the condition content per mode:
        /// Free uses the condition for any state, challenges also restore running-state elements,
        /// VS shows content for every state except MPGameOver, and Coop only for MPGameOver.
        /// </summary>
        public void SetContentOnConditionChange(GameOverState gameOverState)
        {
            DisableAllGameOverElements();

            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free)
            {
                if (Game.currentGame.currentMapInfo.IsScenarioTerra)
                {
                    GetGameOverConditionByState(gameOverState).SetContent(descriptionLoca);
                }
                else if (Game.currentGame.currentMapInfo.IsFreeTerra)
                {
                    GetGameOverConditionByState(gameOverState).SetContent(descriptionLoca);
                }
            }
            else if (GameData.loadedData.GetCurrentGameMode() == GameMode.Challenge)
            {
                if (gameOverState == GameOverState.running)
                {
                    activatedChallengeNoRatingElements.ForEach(x => x.SetActive(true));
                }

                GetGameOverConditionByState(gameOverState).SetContent(descriptionLoca);

                SetNextChallengeButton();
            }
            else if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS)
            {
                if (gameOverState == GameOverState.running)
                {
                    activatedMultiplayerNoRatingElements.ForEach(x => x.SetActive(true));
                }

                if (gameOverState != GameOverState.MPGameOver)
                {
                    GetGameOverConditionByState(gameOverState).SetContent(descriptionLoca);
                }
            }
            else if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
            {
                if (gameOverState == GameOverState.running)
                {
                    activatedMultiplayerNoRatingElements.ForEach(x => x.SetActive(true));
                }

                if (gameOverState == GameOverState.MPGameOver)
                {
                    GetGameOverConditionByState(gameOverState).SetContent(descriptionLoca);
                }
            }

            SetFinishGameButton(gameOverState);
        }

        /// <summary>
        /// Linear search by state, first match wins; null when no condition is set up for the
        /// state.
        /// </summary>
        private GameOverCondition GetGameOverConditionByState(GameOverState gameOverState)
        {
            for (int i = 0; i < gameOverConditions.Length; i++)
            {
                if (gameOverConditions[i].gameOverState == gameOverState)
                {
                    return gameOverConditions[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Game-over content is applied first; the panel itself opens only when the highest rating
        /// is shown in the current mode.
        /// </summary>
        public void OpenPanelGameOver()
        {
            SetContentOnConditionChange(Game.currentGame.localPlayer.GetGameOverState());

            if (highestMapRating.IsRatingShownInMode())
            {
                onOpenGameOver?.Invoke();

                // Interactability is set before OpenPanel, whose first check would otherwise drop
                // the call.
                SetPanelInteractable(true, false);

                OpenPanel();

                highestMapRating.PlayAudio();

                // we need to set this for the game over sequence
                isActive = false;
            }
        }

        #endregion

        #region Fields and enums

        /// <summary>
        /// Inspector settings for one rating: its thresholds, marker, the elements it switches,
        /// banner and description texts, audio and the modes in which it is shown.
        /// </summary>
        [System.Serializable]
        protected class MapRating
        {
            public string name = "";
            public MapRanking mapRanking = MapRanking.None;
            /// <summary>
            /// Holds the points threshold that GetMapCurrentRanking and the marker position use;
            /// filled at runtime by InitializeTargetPoints.
            /// </summary>
            public MapRankingPoints mapRankingPoints;
            [Header("Marker")]
            public ProgressBarMarker marker = null;
            /// <summary>
            /// When set, SetMarker keeps the marker where it was placed in the scene and only
            /// updates colour and tooltip.
            /// </summary>
            public bool keepMarkerPosition;
            [Header("On Rating Reached")]
            public UnityEvent onRatingReached = null;
            public AudioClip clipOnReachingRating;
            public List<GameObject> activatedElements = new List<GameObject>();
            public List<GameObject> deActivatedElements = new List<GameObject>();
            public string bannerLocaId = string.Empty;
            /// <summary>
            /// Used for both the banner text colour and the marker image colour.
            /// </summary>
            public Color bannerColor = Color.white;
            public string descriptionLocaId = string.Empty;
            public float volume = 1;
            public bool deselectOnRatingReached = true;
            public ActiveInGameMode ratingShownInMode = ActiveInGameMode.None;

            // to prevent activation of ratings if checkpoints were restored for example -> we need to know when win or game over came
            public bool IsRatingShownInMode()
            {
                // Free checks Scape, VS checks Multiplayer and challenges check Challenge, with
                // All passing in each. Otherwise Free and VS still pass unless their own win state
                // is set, while challenges pass only for ChallengeCannotBuildWon, ChallengeLost or
                // SPLost. Coop and Sandbox always give false.
                GameOverState gameOverState = Game.currentGame.localPlayer.GetGameOverState();
                
                // show game over rating only if it is active in current game mode
                if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free)
                {
                    if (ratingShownInMode == ActiveInGameMode.All || ratingShownInMode == ActiveInGameMode.Scape)
                    {
                        return true;
                    }
                    else
                    {
                        if (gameOverState != GameOverState.SPWon)
                        {
                            return true;
                        }
                    }
                }

                if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS)
                {
                    if (ratingShownInMode == ActiveInGameMode.All || ratingShownInMode == ActiveInGameMode.Multiplayer)
                    {
                        return true;
                    }
                    else
                    {
                        if (gameOverState != GameOverState.MPWon)
                        {
                            return true;
                        }
                    }
                }

                if (GameData.loadedData.GetCurrentGameMode() == GameMode.Challenge)
                {
                    if (ratingShownInMode == ActiveInGameMode.All || ratingShownInMode == ActiveInGameMode.Challenge)
                    {
                        return true;
                    }
                    else
                    {
                        // special case for normal rating
                        if (gameOverState == GameOverState.ChallengeCannotBuildWon || gameOverState == GameOverState.ChallengeLost ||
                            // no rating SP not possible
                            gameOverState == GameOverState.SPLost)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }

            /// <summary>
            /// Only switches objects on; turning the listed objects off is left to
            /// DeactivateElements.
            /// </summary>
            public void ActivateElements()
            {
                activatedElements.ForEach(x => x.SetActive(true));
            }

            public void DeactivateElements()
            {
                deActivatedElements.ForEach(x => x.SetActive(false));
            }

            /// <summary>
            /// Ratings without a clip play nothing.
            /// </summary>
            public void PlayAudio()
            {
                if (clipOnReachingRating == null)
                {
                    return;
                }

                AudioSystem.Spawn2DSourceOneShot(clipOnReachingRating, volume, AudioChannel.UI);
            }

            /// <summary>
            /// True colours the marker, moves it unless keepMarkerPosition is set and updates its
            /// tooltip, but does not re-activate a hidden marker; false hides it. Position is
            /// (width + parentWidth) * points / threeStarMapRankingPoints, so with a width sum of
            /// 1000 and 150 of 300 points the marker sits at x = 500.
            /// </summary>
            public void SetMarker(bool state, float width)
            {
                if (marker == null)
                {
                    return;
                }

                if (state)
                {
                    marker.SetImageColor(bannerColor);

                    if (!keepMarkerPosition)
                    {
                        float parentWidth = marker.rectTransform.parent.GetComponent<RectTransform>().sizeDelta.x;

                        // set the position - x in UI
                        Vector2 initialPosition = marker.rectTransform.anchoredPosition;

                        float currentPointsPercentage = (float)mapRankingPoints.points / (float)GameOver.threeStarMapRankingPoints;
                        float markerPosition = (width + parentWidth) * currentPointsPercentage;

                        marker.rectTransform.anchoredPosition = new Vector2(markerPosition, initialPosition.y);
                    }

                    marker.tooltipTrigger.OverridePoints(mapRankingPoints.points);
                }
                else
                {
                    marker.gameObject.SetActive(false);
                }
            }

            /// <summary>
            /// The notification uses the banner loca with no tags.
            /// </summary>
            public void CreateNotificationEntry()
            {
                Game.currentGame.gameMenu.AddNotificationEntry(NotificationType.General, bannerLocaId, new LocaTag[0]);
            }
        }

        /// <summary>
        /// Inspector settings for one game-over state: texts, audio and objects to switch on when
        /// that state is shown.
        /// </summary>
        [System.Serializable]
        public class GameOverCondition
        {
            public string name = string.Empty;
            public GameOverState gameOverState = GameOverState.SPLost;
            public string locaID = string.Empty;
            public string tierLocaID = string.Empty;
            public float volume = 1;
            public AudioClip audioClip;
            public List<GameObject> activatedElements = new List<GameObject>();

            /// <summary>
            /// Writes locaID, switches the passed lists on and off and plays the sound; the list
            /// parameters hide the field of the same name inside this method.
            /// </summary>
            public void SetContent(TMPLocalization textLoca, ref List<GameObject> activatedElements, ref List<GameObject> deactivatedElements)
            {
                textLoca.SetLoca(locaID);

                activatedElements.ForEach(x => x.SetActive(true));
                deactivatedElements.ForEach(x => x.SetActive(false));

                PlaySound();
            }

            /// <summary>
            /// Free Terra maps get the tier text, all other maps the normal text; the null check
            /// guards against a game without map info.
            /// </summary>
            public void SetContent(TMPLocalization textLoca)
            {
                if (Game.currentGame.currentMapInfo != null && Game.currentGame.currentMapInfo.IsFreeTerra)
                {
                    textLoca.SetLoca(tierLocaID);
                }
                else
                {
                    textLoca.SetLoca(locaID);
                }

                // Only inactive objects are switched on; nothing is switched off here.
                for (int j = 0; j < activatedElements.Count; j++)
                {
                    if (!activatedElements[j].activeSelf)
                    {
                        activatedElements[j].SetActive(true);
                    }
                }

                PlaySound();
            }

            public void PlaySound()
            {
                if (audioClip == null)
                {
                    return;
                }

                AudioSystem.Spawn2DSourceOneShot(audioClip, volume, AudioChannel.UI);
            }
        }

        /// <summary>
        /// One block of statistics: its stat types, the entries created for them and an optional
        /// scroll view that can be animated in ToggleAdditional mode.
        /// </summary>
        [System.Serializable]
        public class StatisticsContainer
        {
            [Header("Base")]
            public bool isMainContent = false;
            public RectTransform container;
            public GameObject entryPrefab;

            [Header("Stats")]
            public List<GameStatType> gameStats = new List<GameStatType>();
            public LocaTagStyle[] styleTags;
            public bool showTooltips;
            /// <summary>
            /// Parallel to gameStats: entry i shows stat i, so both lists must keep the same order
            /// and length after Initialze.
            /// </summary>
            private List<StatisticEntry> entries = new List<StatisticEntry>();

            [Header("Scroll View")]
            public bool useScrollview = false;
            public RectTransform scrollviewRoot;
            public RectTransform scrollviewContainer;
            /// <summary>
            /// Height of the scroll view root taken in Initialze; AnimateContainer uses it as the
            /// open height.
            /// </summary>
            public float ScrollviewDefaultHeight { get; private set; }
            public bool isAnimating = false;

            [Header("Locas")]
            public string bronzeRatingLocaID = string.Empty;
            public string silverRatingLocaID = string.Empty;
            public string goldRatingLocaID = string.Empty;

            /// <summary>
            /// Stat types dropped from the list in challenge games before any entry is created.
            /// </summary>
            private List<GameStatType> nonValidChallengeStats = new List<GameStatType>
            {
                GameStatType.DecksDrawnTotal,
                GameStatType.MostDrawnDeck,
                GameStatType.KeepLevelReached
            };

            /// <summary>
            /// Stats not valid in challenges are removed before entries are created, so entries and
            /// stat types stay aligned by index. Each entry goes under the scroll view content when
            /// the scroll view is used, else under the container.
            /// </summary>
            public void Initialze()
            {
                if (scrollviewRoot != null)
                {
                    scrollviewRoot.gameObject.SetActive(useScrollview);
                    ScrollviewDefaultHeight = scrollviewRoot.sizeDelta.y;
                }

                RemoveChallengeStats();

                for (int i = 0; i < gameStats.Count; i++)
                {
                    Transform parent = useScrollview ? scrollviewContainer : container;

                    GameObject entryGameObj = Instantiate(entryPrefab, parent);
                    StatisticEntry entry = entryGameObj.GetComponent<StatisticEntry>();

                    entry.SetTooltip(Helper.ToTooltipLocaId(gameStats[i]), showTooltips);

                    entries.Add(entry);
                }
            }

            /// <summary>
            /// List.Remove drops only the first occurrence of each listed stat type.
            /// </summary>
            private void RemoveChallengeStats()
            {
                if (GameData.loadedData.GetCurrentGameMode() == GameMode.Challenge)
                {
                    for (int i = 0; i < nonValidChallengeStats.Count; i++)
                    {
                        if (gameStats.Contains(nonValidChallengeStats[i]))
                        {
                            gameStats.Remove(nonValidChallengeStats[i]);
                        }
                    }
                }
            }

            /// <summary>
            /// Only the main container is hidden; for other containers this does nothing.
            /// </summary>
            public void HideStats()
            {
                if (isMainContent)
                {
                    container.gameObject.SetActive(false);
                }
            }

            /// <summary>
            /// A visible non-main container goes to HideStats; every other case refreshes through
            /// SetStats.
            /// </summary>
            public void ToggleAdditional()
            {
                if (container.gameObject.activeSelf && !isMainContent)
                {
                    HideStats();
                }
                else
                {
                    SetStats();
                }
            }

            public bool IsActive()
            {
                return container.gameObject.activeSelf;
            }

            /// <summary>
            /// Returns 1 or 0 so StatisticsToggleStepwise can count visible containers with Sum.
            /// </summary>
            public int IsActiveBinary()
            {
                if (container.gameObject.activeSelf)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }

            /// <summary>
            /// Only the main container is made visible here. Each stat type is formatted by its own
            /// helper; a type without a case gets an empty value but still gets its label.
            /// </summary>
            public void SetStats()
            {
                if (isMainContent)
                {
                    container.gameObject.SetActive(true);
                }

                // This local shadows the stat type list, which is therefore read through
                // this.gameStats below.
                GameStats gameStats = Game.currentGame.localPlayer.GetGameStats();

                for (int i = 0; i < this.gameStats.Count; i++)
                {
                    string value = string.Empty;

                    switch (this.gameStats[i])
                    {
                        case GameStatType.PlayTime:
                            value = GetTime((int)gameStats.playTime);
                            break;

                        case GameStatType.KeepLevelReached:
                            value = GetKeepLevel();
                            break;

                        case GameStatType.BuildingsBuiltTotal:
                            value = GetBuiltBuildingsCount(gameStats.GetStatByType(GameStatType.BuildingsBuiltTotal));
                            break;

                        case GameStatType.MostPointsBuilding:
                            value = GetMostPointsBuilding(gameStats);
                            break;

                        case GameStatType.DecksDrawnTotal:
                            value = GetDecksDrawnTotal(gameStats.GetStatByType(GameStatType.DecksDrawnTotal));
                            break;

                        case GameStatType.MostDrawnDeck:
                            value = GetMostDrawnDeck(gameStats);
                            break;

                        case GameStatType.MostPointsDeck:
                            value = GetMostPointsDeck(gameStats);
                            break;

                        case GameStatType.MergedBuildings:
                            value = GetMergedBuidingsCount(gameStats.GetStatByType(GameStatType.MergedBuildings));
                            break;

                        case GameStatType.BuildingsRating:
                            value = GetBuildingRating(gameStats);
                            break;

                        case GameStatType.TerraCoverage:
                            // Coverage is printed with two decimals.
                            value = Game.currentGame.GetCoverage().ToString("0.00");
                            break;

                        case GameStatType.AverageBuildingPoints:
                            value = GetAverageBuildingRating(gameStats);
                            break;

                        case GameStatType.MostPointsBuildingType:
                            value = GetMostPointsBuildingType(gameStats);
                            break;

                        case GameStatType.ExtraCardsBuiltTotal:
                            value = GetExtrasCardCount(gameStats.GetStatByType(GameStatType.ExtraCardsBuiltTotal));
                            break;

                        case GameStatType.MostBuiltBuilding:
                            value = GetMostBuiltBuilding(gameStats);
                            break;
                    }

                    // set stat text
                    string locaId = Helper.ToLocaId(this.gameStats[i]);

                    // Relies on Initialze having created one entry per stat at the same index.
                    entries[i].SetValues(locaId, value, styleTags);
                }
            }

            private string GetExtrasCardCount(int count)
            {
                return count.ToString();
            }

            private string GetBuiltBuildingsCount(int count)
            {
                return count.ToString();
            }

            private string GetMergedBuidingsCount(int count)
            {
                return count.ToString();
            }

            /// <summary>
            /// Example: 3725 seconds gives 1 hour, 2 minutes and 5 seconds, printed as 01:02:05; D2
            /// pads to two digits but does not cut larger hour counts.
            /// </summary>
            private string GetTime(int secs)
            {
                int hours = secs / (int)(60 * 60);
                int mins = (secs - hours * 60 * 60) / 60;
                secs = (int)(secs - hours * 60 * 60 - mins * 60);

                return string.Format("{0:D2}:{1:D2}:{2:D2}", hours, mins, secs);
            }

            /// <summary>
            /// Shows the player's current keep level against the map's highest keep upgrade step.
            /// </summary>
            string GetKeepLevel()
            {
                var currentKeepLevel = Game.currentGame.localPlayer.GetCurrentKeepUpgradeStep().keepLevel;
                var highestKeepLevel = Game.currentGame.currentMapInfo.GetHighestKeepUpgradeStep().keepLevel;

                return $"{currentKeepLevel} / {highestKeepLevel}";
            }

            /// <summary>
            /// Basic decks are skipped, and ties keep the deck found first because the comparison
            /// is strict. The name is shown only when the winner's deck type is not None; otherwise
            /// "-" is returned.
            /// </summary>
            private string GetMostDrawnDeck(GameStats gameStats)
            {
                if (gameStats.drawnDecks.Count > 0)
                {
                    DeckCount mostDrawnDeck = new DeckCount();

                    // only scape has a stack
                    for (int i = 0; i < gameStats.drawnDecks.Count; i++)
                    {
                        if (gameStats.drawnDecks[i].deckType != DeckType.Basic)
                        {
                            if (mostDrawnDeck.count < gameStats.drawnDecks[i].count)
                            {
                                mostDrawnDeck = gameStats.drawnDecks[i];
                            }
                        }
                    }

                    if (mostDrawnDeck.deckType != DeckType.None)
                    {
                        return LocaDB.Get(Configurations._configs.decks.GetDeckByType(mostDrawnDeck.deckType).DeckLoca, Settings.CurrentSettings.currentLanguage);
                    }
                }

                return "-";
            }

            /// <summary>
            /// A count of zero or below is shown as "0".
            /// </summary>
            private string GetDecksDrawnTotal(int count)
            {
                if (count > 0)
                {
                    return count.ToString();
                }

                return "0";
            }

            /// <summary>
            /// Keep buildings are skipped; the name of the building with the single highest score
            /// is followed by that score in parentheses, and an empty result gives "-".
            /// </summary>
            private string GetMostPointsBuilding(GameStats gameStats)
            {
                if (gameStats.builtBuildings.Count > 0)
                {
                    BuildingCount buildingWithMostPoints = new BuildingCount();

                    for (int i = 0; i < gameStats.builtBuildings.Count; i++)
                    {
                        if (gameStats.builtBuildings[i].buildingType != BuildingType.Keep)
                        {
                            if (gameStats.builtBuildings[i].highestPoints > buildingWithMostPoints.highestPoints)
                            {
                                buildingWithMostPoints = gameStats.builtBuildings[i];
                            }
                        }
                    }

                    if (buildingWithMostPoints.buildingType != BuildingType.None)
                    {
                        return LocaDB.Get(Configurations._configs.buildings.GetBuildingByType(buildingWithMostPoints.buildingType).BuildingLoca, Settings.CurrentSettings.currentLanguage) +
                               " (" + buildingWithMostPoints.highestPoints + ")";
                    }
                }

                return "-";
            }

            /// <summary>
            /// Like GetMostDrawnDeck but ranked by overall points, which are appended in
            /// parentheses.
            /// </summary>
            private string GetMostPointsDeck(GameStats gameStats)
            {
                if (gameStats.drawnDecks.Count > 0)
                {
                    DeckCount mostPointsDeck = new DeckCount();

                    // only scape has a stack
                    for (int i = 0; i < gameStats.drawnDecks.Count; i++)
                    {
                        if (gameStats.drawnDecks[i].deckType != DeckType.Basic)
                        {
                            if (gameStats.drawnDecks[i].overallPoints > mostPointsDeck.overallPoints)
                            {
                                mostPointsDeck = gameStats.drawnDecks[i];
                            }
                        }
                    }

                    if (mostPointsDeck.deckType != DeckType.None)
                    {
                        return LocaDB.Get(Configurations._configs.decks.GetDeckByType(mostPointsDeck.deckType).DeckLoca, Settings.CurrentSettings.currentLanguage) +
                               " (" + mostPointsDeck.overallPoints + ")";
                    }
                }

                return "-";
            }

            /// <summary>
            /// Ranked by how often each non-Keep building was built; only the name is returned.
            /// </summary>
            private string GetMostBuiltBuilding(GameStats gameStats)
            {
                if (gameStats.builtBuildings.Count > 0)
                {
                    BuildingCount mostBuiltBuilding = new BuildingCount();
    
                    for (int i = 0; i < gameStats.builtBuildings.Count; i++)
                    {
                        if (gameStats.builtBuildings[i].buildingType != BuildingType.Keep)
                        {
                            if (gameStats.builtBuildings[i].count > mostBuiltBuilding.count)
                            {
                                mostBuiltBuilding = gameStats.builtBuildings[i];
                            }
                        }
                    }

                    if (mostBuiltBuilding.buildingType != BuildingType.None)
                    {
                        return LocaDB.Get(Configurations._configs.buildings.GetBuildingByType(mostBuiltBuilding.buildingType).BuildingLoca, Settings.CurrentSettings.currentLanguage);
                    }
                }

                return "-";
            }

            /// <summary>
            /// Ranked by the summed points of each non-Keep building type, which are appended in
            /// parentheses.
            /// </summary>
            private string GetMostPointsBuildingType(GameStats gameStats)
            {
                if (gameStats.builtBuildings.Count > 0)
                {
                    BuildingCount buildingWithMostOverallPoints = new BuildingCount();

                    for (int i = 0; i < gameStats.builtBuildings.Count; i++)
                    {
                        if (gameStats.builtBuildings[i].buildingType != BuildingType.Keep)
                        {
                            if (gameStats.builtBuildings[i].overallPoints > buildingWithMostOverallPoints.overallPoints)
                            {
                                buildingWithMostOverallPoints = gameStats.builtBuildings[i];
                            }
                        }
                    }

                    if (buildingWithMostOverallPoints.buildingType != BuildingType.None)
                    {
                        return LocaDB.Get(Configurations._configs.buildings.GetBuildingByType(buildingWithMostOverallPoints.buildingType).BuildingLoca, Settings.CurrentSettings.currentLanguage) +
                               " (" + buildingWithMostOverallPoints.overallPoints + ")";
                    }
                }

                return "-";
            }

            /// <summary>
            /// Averages overall points over all built non-Keep buildings. Example: counts 1 and 3
            /// with 10 and 20 points give 30 / 4, shown as 7.5; no such buildings give "0".
            /// </summary>
            private string GetAverageBuildingRating(GameStats gameStats)
            {
                if (gameStats.builtBuildings.Count > 0)
                {
                    float count = 0;
                    float overallPoints = 0;

                    for (int i = 0; i < gameStats.builtBuildings.Count; i++)
                    {
                        if (gameStats.builtBuildings[i].buildingType != BuildingType.Keep)
                        {
                            count += gameStats.builtBuildings[i].count;
                            overallPoints += gameStats.builtBuildings[i].overallPoints;
                        }
                    }

                    if (count > 0)
                    {
                        return (overallPoints / count).ToString("0.0");
                    }
                }

                return "0";
            }

            // for graphical output
            private string GetBuildingRating(GameStats gameStats)
            {
                int grayBuildingsCount = GetBuildingQualityByPointsQuality(gameStats, PointsQuality.Bad).count;
                int averageBuidingsCount = GetBuildingQualityByPointsQuality(gameStats, PointsQuality.Average).count;
                int goldBuildingsCount = GetBuildingQualityByPointsQuality(gameStats, PointsQuality.Good).count;

                var goldLoca = LocaDB.Get(goldRatingLocaID, Settings.CurrentSettings.currentLanguage);
                var silverLoca = LocaDB.Get(silverRatingLocaID, Settings.CurrentSettings.currentLanguage);
                var bronzeLoca = LocaDB.Get(bronzeRatingLocaID, Settings.CurrentSettings.currentLanguage);

                var builder = new StringBuilder();
                builder.Append(goldBuildingsCount);
                builder.Append(" ");
                builder.Append(goldLoca);
                builder.Append(" / ");
                builder.Append(averageBuidingsCount);
                builder.Append(" ");
                builder.Append(silverLoca);
                builder.Append(" / ");
                builder.Append(grayBuildingsCount);
                builder.Append(" ");
                builder.Append(bronzeLoca);

                return builder.ToString();
            }

            /// <summary>
            /// First entry with the requested quality; a new BuildingQuality stands in when none
            /// exists, which keeps GetBuildingRating from failing on a missing quality.
            /// </summary>
            private BuildingQuality GetBuildingQualityByPointsQuality(GameStats gameStats, PointsQuality pointsQuality)
            {
                for (int i = 0; i < gameStats.buildingQualities.Count; i++)
                {
                    if (gameStats.buildingQualities[i].quality == pointsQuality)
                    {
                        return gameStats.buildingQualities[i];
                    }
                }

                return new BuildingQuality();
            }
        }

        /// <summary>
        /// Read by MapRating.IsRatingShownInMode, where All passes in each mode it checks.
        /// </summary>
        public enum ActiveInGameMode
        {
            None,
            Scape,
            Challenge,
            Multiplayer,
            All = 99
        }

        /// <summary>
        /// Selects which toggle helper reacts in ToggleStatistics and how SetStatisticsOnOpenPanel
        /// refreshes containers.
        /// </summary>
        public enum StatisticsMode
        {
            ToggleFull,
            ToggleAdditional,
            ToggleStepwise
        }

        #endregion
    }
}
