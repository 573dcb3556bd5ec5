/*
 * Keeps the score HUD in step with the local player's points: the map score text and tier-based
 * map progress bar, and in Free, MultiplayerVS and MultiplayerCoop modes the deck and keep button
 * panels. Initialize resets every display and should run before point updates. SetCurrentPoints
 * then either writes values at once or starts panel animations whose step and finish callbacks
 * write the texts back as the bars move. The counting fields hold the last value each display
 * showed and become the start of the next animation. The map target tier moves on when shown
 * points reach TargetMapPoints.
 */
using System;
using SelviNia.Audio;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using DG.Tweening;
using SelviNia.Configs;
using SelviNia.Gameplay;

namespace SelviNia.UI
{
    public class PointsManager : MonoBehaviour
    {
        [SerializeField] private DeckButtonPanel deckButtonPanel;
        [SerializeField] private KeepButtonPanel keepButtonPanel;

        [SerializeField]
        private Button scoreMRPButton;
        [SerializeField] 
        private GameObject scorePointsContainer;
        [SerializeField] 
        private TextMeshProUGUI currentPoints;
        [SerializeField] 
        [FormerlySerializedAs("mapPoints")] 
        private TextMeshProUGUI targetPoints;
        
        [SerializeField] private GameObject sandboxInfoContainer;

        [SerializeField] private MapPointsProgressBar mapProgressBar;
        [SerializeField] private MapPreviewPointsProgressBar mapPreviewProgressBar;

        /// <summary>
        /// Raised by SetMapScore whenever the shown map score changes, and by SetCurrentPoints as
        /// soon as an animated update starts.
        /// </summary>
        [SerializeField] [FormerlySerializedAs("onCurrentPointsChange")]
        public UnityEvent onMapPointsChange;
        /// <summary>
        /// Raised only from SetDeckScore, by comparing the points being shown with the local
        /// player's points; change fires on any difference, then exactly one of increase or
        /// decrease.
        /// </summary>
        [SerializeField] [FormerlySerializedAs("onScoreChangeStep")]
        public UnityEvent onDeckScoreChangeStep;
        [SerializeField] [FormerlySerializedAs("onScoreIncreaseStep")]
        public UnityEvent onDeckScoreIncreaseStep;
        [SerializeField] [FormerlySerializedAs("onScoreDecreaseStep")]
        public UnityEvent onDeckScoreDecreaseStep;

        /// <summary>
        /// Holds only the callback of the latest SetCurrentPoints call. It runs from
        /// OnDeckUpdateFinished in deck modes, from the map bar's finish callback otherwise, or at
        /// once on the non-animated and exception paths.
        /// </summary>
        private Action onScoreAnimationFinished;

        /// <summary>
        /// Static, so any listener hears map score changes without a reference to this component;
        /// it gets the new point value.
        /// </summary>
        public static Action<int> onMapPointsChanged;
        /// <summary>
        /// Raised with the previous target tier type, or TierType.None when there was none, and the
        /// newly chosen target tier type.
        /// </summary>
        public static Action<TierType, TierType> onTargetTierChanged;

        public RectTransform KeepLevelTransform => keepButtonPanel.keepLevelTransform;
        
        /// <summary>
        /// Absolute point threshold of the current target tier's player level; UpdateMapProgressBar
        /// divides by it and TryUpdateTargetMapTier compares against it. Static, so it is shared by
        /// all instances and reset to 0 by Initialize.
        /// </summary>
        public static int TargetMapPoints { get; private set; }
        
        /// <summary>
        /// currentMapTier is always the previous value of targetMapTier: SetTargetMapTier shifts
        /// one into the other before storing the new target.
        /// </summary>
        private MapTier? currentMapTier;
        private MapTier? targetMapTier;
        
        /// <summary>
        /// Last value each display showed; passed to the panels' UpdateProgressBar as the value the
        /// count-up animation starts from.
        /// </summary>
        private int countingMapPoints;
        private int countingDeckPoints;
        private int countingKeepPoints;

        /// <summary>
        /// Shared by the deck and keep preview setters; OnDeckUpdateFinished reuses it to redraw
        /// the deck preview after a level change.
        /// </summary>
        private int currentPreviewPoints;
        
        /// <summary>
        /// Resets targets, texts and bars to zero, then applies startPoints to the map display and,
        /// in Free and multiplayer modes, to the deck and keep panels. Sandbox mode hides the score
        /// container, shows the sandbox info and disables the score button.
        /// </summary>
        public void Initialize(int startPoints, Action<int> onDeckProgressBarFilledCallback = null, Action<int> onKeepProgressBarFilledCallback = null, bool isSandboxMode = false)
        {
            scorePointsContainer.SetActive(!isSandboxMode);
            
            sandboxInfoContainer.SetActive(isSandboxMode);

            scoreMRPButton.interactable = !isSandboxMode;
            
            // Clearing the target tier first means the TryUpdateTargetMapTier call inside
            // UpdateMapScoreAndProgress does nothing here; InitializeTargetMapTier sets the real
            // target afterwards.
            TargetMapPoints = 0;
            targetMapTier = null;
            
            SetMapScore(0);

            mapProgressBar.SetFillValue(0f);
            mapPreviewProgressBar.SetFillValue(0f);

            // SetMapScore(0) just before sets countingMapPoints to 0, so this call always differs
            // and raises the map change events when startPoints is not 0.
            UpdateMapScoreAndProgress(startPoints);
            
            // deck mode might not be enabled, reset anyways just to be sure
            deckButtonPanel.RemoveCallbacks();
            
            // Zeroes the texts first so modes without deck points still show a defined state; the
            // mode check below then fills in real values.
            SetDeckScore(0, 0, 0);
            deckButtonPanel.InitializeValues(0, 0, 0, 0, 0);
            deckButtonPanel.SetProgressBar(startPoints);
            
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free
                || GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS
                || GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
            {
                InitilaizeDeckPoints(startPoints);
            }
            
            // keep mode might not be enabled, reset anyways just to be sure
            keepButtonPanel.RemoveCallbacks();
            
            SetKeepScore(0, 0, 0);
            keepButtonPanel.InitializeValues(0, 0, 0, 0, 0);
            keepButtonPanel.SetProgresBar(startPoints);

            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free
                || GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS
                || GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
            {
                InitilaizeKeepPoints(startPoints);
            }
            
            // Set after the panel setup, so the next animation of every bar counts up from
            // startPoints rather than from whatever the setters left.
            countingMapPoints = startPoints;
            countingDeckPoints = startPoints;
            countingKeepPoints = startPoints;

            // Added last, after RemoveCallbacks, so the callbacks given here are the ones attached
            // when a bar fills completely.
            deckButtonPanel.onProgressbarFilledCompletely += onDeckProgressBarFilledCallback;
            keepButtonPanel.onProgressbarFilledCompletely += onKeepProgressBarFilledCallback;
        }

        /// <summary>
        /// Deck modes compute the deck window between the thresholds of two neighbouring levels and
        /// the keep window from the current and next keep upgrade steps. With animate set, deck
        /// modes animate the deck and keep bars and other modes animate the map bar; without it,
        /// every text and bar is written directly and the callback runs immediately.
        /// </summary>
        public void SetCurrentPoints(int points, bool animate = true, Action callback = null)
        {
            // Replaces any earlier pending callback rather than adding to it, so an update that
            // interrupts another drops the older callback.
            onScoreAnimationFinished = null;
            onScoreAnimationFinished += callback;

            int thresholdForDeckLevel = 0;
            int lastThresholdForDeckLevel = 0;

            int currentDeckPointsForThreshold = 0;
            int targetDeckPointsForThreshold = 0;
            
            int currentKeepPointsForThreshold = 0;
            int targetKeepPointsForThreshold = 0;

            // Deck calculation
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free || 
                GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS || 
                GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
            {
                // Level and the thresholds of that level and the one below define the deck window;
                // these values are only used on the non-animated path and in the exception
                // fallback.
                var level = GameHelper.GetLevelFromPoints_WrongCalc(points);
                thresholdForDeckLevel = GameHelper.GetDeckThreshholdForLevel(level);
                lastThresholdForDeckLevel = GameHelper.GetDeckThreshholdForLevel(level - 1);

                var tempCurrent = thresholdForDeckLevel - lastThresholdForDeckLevel;
                var tempTarget = thresholdForDeckLevel - lastThresholdForDeckLevel;

                currentDeckPointsForThreshold = tempCurrent;
                targetDeckPointsForThreshold = tempTarget;
                
                // Keep values come from the player's current and next keep upgrade steps,
                // converted to points with the same threshold lookup as deck levels.
                var keepThresholdCurrent = GameHelper.GetDeckThreshholdForLevel(Game.currentGame.localPlayer.GetCurrentKeepUpgradeStep().playerLevel);
                var keepThresholdTarget = GameHelper.GetDeckThreshholdForLevel(Game.currentGame.localPlayer.GetNextKeepUpgradeStep().playerLevel);

                currentKeepPointsForThreshold = points - keepThresholdCurrent;
                targetKeepPointsForThreshold = keepThresholdTarget;
            }
            
            if (animate)
            {
                if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free
                    || GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS
                    || GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
                {
                    // If starting the animation throws, the catch writes final values directly and
                    // still runs the callback, so a caller waiting on it is not left hanging.
                    try
                    {
                        UpdateDeckProgressBar(points, thresholdForDeckLevel, lastThresholdForDeckLevel);
                        UpdateKeepProgressBar(points);
                        onMapPointsChange?.Invoke();
                    }
                    catch (Exception)
                    {
                        SetDeckScore(points, currentDeckPointsForThreshold, targetDeckPointsForThreshold);
                        SetKeepScore(points, currentKeepPointsForThreshold, targetKeepPointsForThreshold);
                        onScoreAnimationFinished?.Invoke();
                    }
                }
                else
                {
                    try
                    {
                        UpdateMapProgressBar(points);
                        onMapPointsChange?.Invoke();
                    }
                    catch (Exception)            
                    {
                        SetMapScore(points);
                        onScoreAnimationFinished?.Invoke();
                    }
                }
            }
            else
            {
                // SetDeckScore and SetKeepScore return without effect outside deck modes, so for
                // map-only modes this branch comes down to SetMapScore and the callback.
                SetDeckScore(points, currentDeckPointsForThreshold, targetDeckPointsForThreshold);
                SetKeepScore(points, currentKeepPointsForThreshold, targetKeepPointsForThreshold);
                var progress = GameHelper.CalculateHighestDeckProgress(points, thresholdForDeckLevel, lastThresholdForDeckLevel);
                deckButtonPanel.SetProgressBarValue(progress);
                onScoreAnimationFinished?.Invoke();
                SetMapScore(points);
            }
        }
        
        /// <summary>
        /// Fires the change events unless points equals both the player's current points and the
        /// last shown value. Example: player at 50, last shown 40, points 50 raises them through
        /// the second branch; player at 50, last shown 50, points 50 raises nothing.
        /// </summary>
        private void SetMapScore(int points)
        {
            if (points != Game.currentGame.localPlayer.GetCurrentPoints())
            {
                onMapPointsChange?.Invoke();
                onMapPointsChanged?.Invoke(points);
            }
            else if (countingMapPoints != points)
            {
                onMapPointsChange?.Invoke();
                onMapPointsChanged?.Invoke(points);
            }

            currentPoints.text = points.ToString();
            countingMapPoints = points;
        }

        /// <summary>
        /// Seeds targetMapTier with the tier already reached at startPoints before calling
        /// SetTargetMapTier, which moves it into currentMapTier; that reached tier then picks the
        /// bar colours.
        /// </summary>
        public void InitializeTargetMapTier(int startPoints, MapTier targetMapTier)
        {
            this.targetMapTier = GameHelper.GetCurrentReachedTierFromPoints(startPoints);
            
            SetTargetMapTier(targetMapTier);

            mapProgressBar.SetProgress(startPoints);
        }

        /// <summary>
        /// Sets the target as raw points without touching the tier fields, so
        /// TryUpdateTargetMapTier still compares against whatever tier was last set.
        /// </summary>
        public void SetTargetMapPoints(int points)
        {
            TargetMapPoints = points;
            targetPoints.SetText(TargetMapPoints.ToString(), true);
            targetPoints.gameObject.SetActive(true);
        }

        public void SetTargetMapTier(MapTier targetMapTier)
        {
            // Order matters: the old target must be saved before it is overwritten, both for the
            // colour lookup below and for the tier passed to onTargetTierChanged.
            currentMapTier = this.targetMapTier;
            
            this.targetMapTier = targetMapTier;

            if (currentMapTier != null)
            {
                // The bar keeps its previous colours when there is no current tier or the configs
                // have no entry for its type.
                var tier = Configurations._configs.tiers.GetTierByType(currentMapTier.Value.tierType);
                if (tier != null)
                {
                    mapProgressBar.SetFillImageColors(tier.ProgressBarColor1, tier.ProgressBarColor2);
                }
            }
            
            // The target is the deck threshold for the tier's player level, so map targets and
            // deck levels share one point scale.
            TargetMapPoints = GameHelper.GetDeckThreshholdForLevel(targetMapTier.playerLevel);
            targetPoints.SetText(TargetMapPoints.ToString(), true);
            targetPoints.gameObject.SetActive(true);
        }
        
        /// <summary>
        /// Moves the target only when one exists, points have reached TargetMapPoints, and the
        /// current tier is missing or of a different type than the target.
        /// </summary>
        public void TryUpdateTargetMapTier(int currentPlayerPoints)
        {
            if (targetMapTier != null &&
                currentPlayerPoints >= TargetMapPoints)
            {
                if (currentMapTier == null || currentMapTier.Value.tierType != targetMapTier.Value.tierType)
                {
                    var newTargetMapTier = GameHelper.GetCurrentTargetTierFromPoints(currentPlayerPoints);

                    SetTargetMapTier(newTargetMapTier);
                    
                    // By now SetTargetMapTier has moved the reached target into currentMapTier, so
                    // the first argument is the tier just reached, not the tier before it.
                    onTargetTierChanged?.Invoke(currentMapTier != null ? currentMapTier.Value.tierType : TierType.None, newTargetMapTier.tierType);
                }
            }
        }

        private void UpdateMapScoreAndProgress(int points)
        {
            SetMapScore(points);
            
            TryUpdateTargetMapTier(points);
            
            mapProgressBar.SetProgress(points);
        }

        /// <summary>
        /// Updates the target tier first so the ratio below uses the new TargetMapPoints. Example:
        /// 30 points against a target of 120 gives 0.25. A zero target or zero points leaves
        /// progress at 0 instead of dividing.
        /// </summary>
        public void UpdateMapProgressBar(int points)
        {
            TryUpdateTargetMapTier(points);

            var newProgress = 0f;

            if (points != 0 && TargetMapPoints != 0)
            {
                newProgress = (float)points / TargetMapPoints;
            }
            
            // The bar counts from countingMapPoints to points; each step goes through
            // OnMapPointsChanged, which writes the text and moves countingMapPoints along, and the
            // finish runs the stored callback.
            mapProgressBar.UpdateProgressBar(newProgress, countingMapPoints, points, null, null,
                finishedPoints => onScoreAnimationFinished?.Invoke(), OnMapPointsChanged);
        }

        public void SetDeckButtonActive(bool interactable)
        {
            deckButtonPanel.SetDeckButtonActive(interactable);
        }

        public void SetDeckButtonCount(int count)
        {
            // Negative counts are clamped to 0 before reaching the panel.
            if (count < 0)
            {
                count = 0;
            }

            deckButtonPanel.SetCount(count);
        }

        public void InitilaizeDeckPoints(int points)
        {
            // first calculate correct deck threshold for updated points
            var level = GameHelper.GetLevelFromPoints_WrongCalc(points);
            var thresholdForDeckLevel = GameHelper.GetDeckThreshholdForLevel(level);
            var lastThresholdForDeckLevel = GameHelper.GetDeckThreshholdForLevel(level - 1);

            // Deck text shows points within the current level window. Example: thresholds 200
            // below and 300 above with 250 points gives 50 of 100.
            var currentDeckPointsForThreshold = points - lastThresholdForDeckLevel;
            var targetDeckPointsForThreshold = thresholdForDeckLevel - lastThresholdForDeckLevel;

            SetDeckScore(points, currentDeckPointsForThreshold, targetDeckPointsForThreshold);
            
            // Clears any deck preview left over from earlier input.
            SetDeckPreviewPoints(0, 0);
        }

        /// <summary>
        /// The panel animates from countingDeckPoints to points and reports each step to
        /// OnDeckProgressChanged, which also drives the map score and tier.
        /// </summary>
        public void UpdateDeckProgressBar(int points, int currentDeckThreshhold, int previousDeckThreshhold)
        {
            var progress = GameHelper.CalculateHighestDeckProgress(points, currentDeckThreshhold, previousDeckThreshhold);

            deckButtonPanel.UpdateProgressBar(progress, countingDeckPoints, points, OnDeckProgressBarFilledCompletely, OnDeckProgressBarEmptied, OnDeckUpdateFinished, OnDeckProgressChanged);
        }

        /// <summary>
        /// Updates nothing outside Free and multiplayer modes, including countingDeckPoints.
        /// </summary>
        private void SetDeckScore(int points, int currentDeckPoints, int targetDeckPoints)
        {
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free
                || GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS
                || GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop) 
            {
                var localPlayerPoints = Game.currentGame.localPlayer.GetPlayerPoints();
                
                // Step events compare the value being shown with the player's stored points, so
                // they fire on each animation step until the shown value catches up.
                if (points != localPlayerPoints)
                {
                    onDeckScoreChangeStep?.Invoke();

                    if (points > localPlayerPoints)
                    {
                        onDeckScoreIncreaseStep?.Invoke();
                    }
                    else if (points < localPlayerPoints)
                    {
                        onDeckScoreDecreaseStep?.Invoke();
                    }
                }
                
                countingDeckPoints = points;
                
                deckButtonPanel.SetCurrentAndTargetPointsText(currentDeckPoints, targetDeckPoints);
            }
        }

        /// <summary>
        /// Shows a ghost fill for points not yet gained. Deck modes draw it within the current deck
        /// level window; Challenge mode sets the map preview bar to the player's points plus the
        /// preview; other modes change nothing.
        /// </summary>
        public void SetDeckPreviewPoints(int currentPoints, int previewPoints)
        {
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free
                || GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS
                || GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
            {
                currentPreviewPoints = previewPoints;

                if (previewPoints > 0)
                {
                    int level = GameHelper.GetLevelFromPoints_WrongCalc(currentPoints);
                    var thresholdForDeckLevel = GameHelper.GetDeckThreshholdForLevel(level);
                    var thresholdForLastDeckLevel = GameHelper.GetDeckThreshholdForLevel(level - 1);

                    var targetPoints = thresholdForDeckLevel - thresholdForLastDeckLevel;

                    // When currentPoints equals the window size, the window moves one level up so
                    // the preview is drawn against the next level.
                    if (currentPoints == targetPoints)
                    {
                        thresholdForLastDeckLevel = thresholdForDeckLevel;
                        thresholdForDeckLevel = GameHelper.GetDeckThreshholdForLevel(level + 1);

                        targetPoints = thresholdForDeckLevel - thresholdForLastDeckLevel;
                    }
                    
                    // Example: thresholds 200 and 300, currentPoints 250, preview 30 gives (280 -
                    // 200) / 100 = 0.8; the clamp keeps an overshoot at a full bar.
                    var progress = (float)(currentPoints + previewPoints - thresholdForLastDeckLevel) / targetPoints;
                    progress = Mathf.Clamp(progress, 0, 1);
                    
                    deckButtonPanel.SetProgressBarPreviewValue(progress);
                }
                else
                {
                    deckButtonPanel.SetProgressBarPreviewValue(0f);
                }
            }
            else if (GameData.loadedData.GetCurrentGameMode() == GameMode.Challenge)
            {
                // A preview of 0 or less sets the preview bar to 0.
                mapPreviewProgressBar.SetProgress(previewPoints > 0
                                                                    ? Game.currentGame.localPlayer.GetCurrentPoints() + previewPoints
                                                                    : 0);
            }
        }
        
        #region Keep

        public void SetKeepButtonActive(bool interactable)
        {
            keepButtonPanel.SetKeepButtonActive(interactable);
        }

        public bool IsKeepButtonActive()
        {
            return keepButtonPanel.HasUpgrade();
        }
        
        /// <summary>
        /// When the player's keep step is not yet the map's highest, the text shows progress
        /// between the current and next keep step thresholds. Example: thresholds 100 and 400 with
        /// 250 points shows 150 of 300. At the highest step the bar is shown full and the keep
        /// button is disabled.
        /// </summary>
        public void InitilaizeKeepPoints(int points)
        {
            if (Game.currentGame.localPlayer.GetCurrentKeepUpgradeStep().keepVariant != Game.currentGame.currentMapInfo.GetHighestKeepUpgradeStep().keepVariant)
            {
                var thresholdForLevel = GameHelper.GetDeckThreshholdForLevel(Game.currentGame.localPlayer.GetCurrentKeepUpgradeStep().playerLevel);
                var thresholdForNextLevel = GameHelper.GetDeckThreshholdForLevel(Game.currentGame.localPlayer.GetNextKeepUpgradeStep().playerLevel);
                
                var targetPoints = thresholdForNextLevel - thresholdForLevel;

                var currentPoints = points - thresholdForLevel;

                SetKeepScore(points, currentPoints, targetPoints);
                
                SetDeckPreviewPoints(0, 0);
            }
            else
            {
                // keep finished
                var thresholdForLevel = GameHelper.GetDeckThreshholdForLevel(Game.currentGame.currentMapInfo.GetHighestKeepUpgradeStep().playerLevel);
                
                var currentPoints = points - thresholdForLevel;
                
                SetKeepScore(points, currentPoints, thresholdForLevel);
                
                keepButtonPanel.SetProgressBarValue(1f);
                keepButtonPanel.SetProgressBarPreviewValue(0f);
                
                keepButtonPanel.SetKeepButtonActive(false);
            }
        }

        public void SetKeepButtonCounter(int count)
        {
            keepButtonPanel.SetCount(count);
        }

        /// <summary>
        /// Like SetDeckScore it only acts in Free and multiplayer modes, but it raises no step
        /// events.
        /// </summary>
        private void SetKeepScore(int points, int currentKeepPoints, int targetKeepPoints)
        {
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free
                || GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS
                || GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
            {
                countingKeepPoints = points;
                
                keepButtonPanel.SetCurrentAndTargetPointsText(currentKeepPoints, targetKeepPoints);
            }
        }

        /// <summary>
        /// Example: keep thresholds 100 and 400 with 250 points gives (250 - 100) / 300 = 0.5. The
        /// animation starts from countingKeepPoints and reports steps to OnKeepProgressChanged. At
        /// the highest keep step nothing animates and the button is disabled.
        /// </summary>
        public void UpdateKeepProgressBar(int points)
        {
            if (Game.currentGame.localPlayer.GetCurrentKeepUpgradeStep().keepVariant != Game.currentGame.currentMapInfo.GetHighestKeepUpgradeStep().keepVariant)
            {
                var currentLevelThreshold = GameHelper.GetDeckThreshholdForLevel(Game.currentGame.localPlayer.GetCurrentKeepUpgradeStep().playerLevel);
                var nextLevelThreshold = GameHelper.GetDeckThreshholdForLevel(Game.currentGame.localPlayer.GetNextKeepUpgradeStep().playerLevel);

                var progress = (float)(points - currentLevelThreshold) / (nextLevelThreshold - currentLevelThreshold);

                keepButtonPanel.UpdateProgressBar(progress, countingKeepPoints, points, OnKeepProgressBarFilledCompletely, OnKeepProgressBarEmptied, OnKeepUpdateFinished, OnKeepProgressChanged);
            }
            else
            {
                keepButtonPanel.SetKeepButtonActive(false);
            }
        }
        /// <summary>
        /// Sets the keep text and bar at once with the same window math as UpdateKeepProgressBar,
        /// but without the highest-step check.
        /// </summary>
        public void SetKeepCurrentProgress(int points)
        {
            var currentLevelThreshold = GameHelper.GetDeckThreshholdForLevel(Game.currentGame.localPlayer.GetCurrentKeepUpgradeStep().playerLevel);
            var nextLevelThreshold = GameHelper.GetDeckThreshholdForLevel(Game.currentGame.localPlayer.GetNextKeepUpgradeStep().playerLevel);

            var currentPoints = points - currentLevelThreshold;
            var targetPoints = nextLevelThreshold - currentLevelThreshold;
            
            var progress = (float)currentPoints / targetPoints;

            SetKeepScore(points, currentPoints, targetPoints);
            keepButtonPanel.SetProgressBarValue(progress);
        }

        public void SetKeepProgress(float progress)
        {
            keepButtonPanel.SetProgressBarValue(progress);
        }

        public void SetKeepFocusButton(bool enabled)
        {
            keepButtonPanel.SetFocusButton(enabled);
        }
        
        /// <summary>
        /// Same preview math as UpdateKeepProgressBar with the preview points added, clamped to
        /// 0..1; a preview of 0 or less clears it.
        /// </summary>
        public void SetKeepPreviewPoints(int currentPoints, int previewPoints)
        {
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free
                || GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS
                || GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
            {
                // Writes the field shared with the deck preview, so the later one of the two
                // preview calls wins.
                currentPreviewPoints = previewPoints;

                if (previewPoints > 0)
                {
                    var currentLevelThreshold = GameHelper.GetDeckThreshholdForLevel(Game.currentGame.localPlayer.GetCurrentKeepUpgradeStep().playerLevel);
                    var nextLevelThreshold = GameHelper.GetDeckThreshholdForLevel(Game.currentGame.localPlayer.GetNextKeepUpgradeStep().playerLevel);

                    var progress = (float)(currentPoints + previewPoints - currentLevelThreshold) / (nextLevelThreshold - currentLevelThreshold);
                    progress = Mathf.Clamp(progress, 0, 1);
                    
                    keepButtonPanel.SetProgressBarPreviewValue(progress);
                }
                else
                {
                    keepButtonPanel.SetProgressBarPreviewValue(0f);
                }
            }
        }

        #endregion
        
        #region Deck progress bar event functions

        /// <summary>
        /// Forwards the finish to the panel's listeners, checks whether the deck window rolled over
        /// to the next level, and only then runs the stored SetCurrentPoints callback.
        /// </summary>
        public void OnDeckUpdateFinished(int points)
        {
            deckButtonPanel.onProgressBarUpdateFinished?.Invoke(points);

            // calculate if the previous level was completed and we need to 'swap' to the next one
            var level = GameHelper.GetLevelFromPoints_WrongCalc(points);
            var thresholdForDeckLevel = GameHelper.GetDeckThreshholdForLevel(level);
            var lastThresholdForDeckLevel = GameHelper.GetDeckThreshholdForLevel(level - 1);
                
            // Size of the level window around points, compared below with the raw point value.
            var targetPoints = thresholdForDeckLevel - lastThresholdForDeckLevel;

            if (points == targetPoints)
            {
                // current deck level is fulfilled completely, calculate next one (since deck upgrades always last one level)
                var nextDeckLevelTarget = GameHelper.GetDeckThreshholdForLevel(level + 1) - thresholdForDeckLevel;
                    
                deckButtonPanel.SetCurrentAndTargetPointsText(0, nextDeckLevelTarget);
                // Redraws the preview against the new window using the preview points last stored
                // by either preview setter.
                SetDeckPreviewPoints(Game.currentGame.localPlayer.GetCurrentPoints(), currentPreviewPoints);
                
                // reset deck level indicator to 0 (since we are one level higher)
                deckButtonPanel.SetProgressBarValue(0f);
            }

            onScoreAnimationFinished?.Invoke();
        }
        
        public void OnKeepUpdateFinished(int points)
        {
            keepButtonPanel.onProgressBarUpdateFinished?.Invoke(points);
        }

        public void OnDeckProgressBarEmptied(int points)
        {
            deckButtonPanel.onProgressbarEmptiedEvent?.Invoke();
        }
        
        public void OnKeepProgressBarEmptied(int points)
        {
            // An emptied keep bar means no upgrade is available, so the button is disabled before
            // the panel's listeners run.
            keepButtonPanel.SetKeepButtonActive(false);
            keepButtonPanel.onProgressbarEmptiedEvent?.Invoke();
        }

        public void OnDeckProgressBarFilledCompletely(int points)
        {
            // First runs the callbacks from Initialize, then the panel's own event, then clears
            // the preview, since the filled bar now shows the gained points.
            deckButtonPanel.onProgressbarFilledCompletely?.Invoke(points);
            deckButtonPanel.onProgressbarFilledCompletelyEvent?.Invoke();
            SetDeckPreviewPoints(0, 0);
        }
        
        public void OnKeepProgressBarFilledCompletely(int points)
        {
            // Enabled before the listeners run, so they already see the button as active.
            keepButtonPanel.SetKeepButtonActive(true);
            
            keepButtonPanel.onProgressbarFilledCompletely?.Invoke(points);
            keepButtonPanel.onProgressbarFilledCompletelyEvent?.Invoke();
            
            SetKeepPreviewPoints(0, 0);
        }

        public void OnMapPointsChanged(int points, int currentDeckPoints, int targetDeckPoints)
        {
            // The deck arguments are ignored; only the map score text and its events are updated.
            SetMapScore(points);
        }

        public void OnDeckProgressChanged(int points, int currentDeckPoints, int targetDeckPoints)
        {
            SetDeckScore(points, currentDeckPoints, targetDeckPoints);
            // Each deck animation step also updates the map score, target tier and map bar, which
            // keeps them in step in deck modes.
            UpdateMapScoreAndProgress(points);
        }
        
        public void OnKeepProgressChanged(int points, int currentKeepPoints, int targetKeepPoints)
        {
            SetKeepScore(points, currentKeepPoints, targetKeepPoints);
        }

        #endregion
    }
}
