/*
 * Drives the end-of-match results screen. After game initialization it chooses which panels are
 * visible for the current game mode. When the game-over rewards callback fires, or
 * ShowMultiplayerScreen or ShowVersusScreen is called, OnGameOver resets every field to the
 * pre-match experience and starts several CounterRoutine coroutines at once: score, overall
 * experience, merged buildings, tier or medal or versus reward, and a delayed level-progress bar.
 * Each coroutine drives its own labels through callbacks. The score counter writes currentScore
 * each frame, and the tier and medal callbacks read it to pick the rank to show, so the rank
 * follows the animated score. The showEndScreen flag stops a second call from restarting the
 * counters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core.Easing;
using Mirror;
using Steamworks;
using Selvinia.Steamworks;
using SelviNia.Audio;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Loca;
using SelviNia.PlayerProfile;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Slider = UnityEngine.UI.Slider;
using SelviNia.UI;
using SelviNia.Utilities;

namespace SelviNia.Objectives
{
    /// <summary>
    /// This script should handle the different game mode end screens
    /// </summary>
    public class GameOverExperienceScreen : MonoBehaviour
    {
        [Header("Map Rating Panel")]
        [SerializeField] private UI.MapRatingPanel optionalMapRatingPanel;
        
        [Header("Panel Elements")]
        [SerializeField] private GameObject endGameContainer;
        [SerializeField] private GameObject fullBackground;
        [SerializeField] private GameObject decorationContainer;
        [SerializeField] private TMPLocalization bannerLocaField;
        
        [Header("Player")]
        [SerializeField] private TextMeshProUGUI playerNameField;
        [SerializeField] private TextMeshProUGUI playerLevelField;
        [SerializeField] private TMPLocalization playerTitleLocaField;
        [SerializeField] private PlayerProfile.PlayerBanner2D playerBanner2D;
        [SerializeField] private SelviNia.UI.MPVSPlayerEntry playerMPVSPlayerEntry;
        
        [Header("Points")]
        [SerializeField] private GameObject tierPointsGameObject;
        [SerializeField] private TextMeshProUGUI topPointsField;
        /// <summary>
        /// Raised each time the displayed tier or medal rank changes during counting, so it can
        /// fire several times in one run.
        /// </summary>
        [SerializeField] private UnityEvent onReachedMilestoneOnCounting;
        /// <summary>
        /// Raised once a tier, medal or versus reward count has finished.
        /// </summary>
        [SerializeField] private UnityEvent onReachingTargetCount;
        /// <summary>
        /// Duration shared by the score, overall experience, merged building, tier, medal and
        /// versus counters. It is also the delay before the level-progress counter starts, so that
        /// bar moves only after the other counts have ended.
        /// </summary>
        [SerializeField] private float pointsAnimationTime = 3f;
        [SerializeField] private float additionalStatsPointsAnimationTime = 3f;
        
        [Header("Tier")]
        [SerializeField] private GameObject tierContainer;
        [SerializeField] private Image tierImage;
        [SerializeField] private Image tierBackground;

        [Header("Progress")] 
        [SerializeField] private Slider progressbar;
        /// <summary>
        /// Advanced during the progress count, while progressbar keeps the pre-match value. The gap
        /// between the two bars shows the experience gained.
        /// </summary>
        [SerializeField] private Slider highlightedProgressbar;
        [SerializeField] private TextMeshProUGUI progressCurrentNumberField;
        [SerializeField] private TextMeshProUGUI progressTargetNumberField;
        /// <summary>
        /// Duration of the bar animation in UpdateProgress.
        /// </summary>
        [SerializeField] private float progressAnimationTime = 3f;
        [SerializeField] private UnityEvent onLevelProgressStart;
        [SerializeField] private UnityEvent onLevelUp;
        [SerializeField] private UnityEvent onLevelProgressEnd;

        [Header("Experience")]
        [SerializeField] private TextMeshProUGUI overallExpField;
        [SerializeField] [FormerlySerializedAs("milestoneLocaField")] private TMPLocalization mapRewardLocaField;
        [SerializeField] [FormerlySerializedAs("milestoneExpField")] private TextMeshProUGUI mapRewardExpField;
        [SerializeField] private TMPLocalization mergedBuildingsLocaField;
        [SerializeField] private TextMeshProUGUI mergedBuildingsCountField;
        [SerializeField] private TextMeshProUGUI mergedBuildingsExpField;
        /// <summary>
        /// In challenge mode this is placed, followed by a space, in front of the ranking id passed
        /// to the rating localisation field.
        /// </summary>
        [SerializeField] private string firstTimeLocaID;
        
        /// <summary>
        /// Becomes true once a mode branch in OnGameOver starts its counters. After that OnGameOver
        /// returns at once, so the rewards callback and the public Show methods cannot restart the
        /// animation.
        /// </summary>
        private bool showEndScreen = false;
        /// <summary>
        /// Latest value reported by the score counter. The tier and medal update callbacks use it
        /// to decide which rank to display.
        /// </summary>
        private float currentScore = 0f;
        /// <summary>
        /// Tier last applied by OnUpdateTierCount. It starts at None, so the first tier reached
        /// always triggers an update.
        /// </summary>
        private TierType currentTier = TierType.None;
        private AudioSource scoreCountAudiosource;
        private AudioSource expCountAudiosource;
        /// <summary>
        /// Level currently printed during the progress count. A higher computed level marks a
        /// level-up.
        /// </summary>
        private int shownLevel;
        /// <summary>
        /// Ranking last shown by OnUpdateMedalCount. Until the first change it holds the enum's
        /// default, and a ranking equal to that default causes no label update.
        /// </summary>
        private MapRanking lastMapRanking;

        #region Initialization

        private void Awake()
        {
            // The hook is made only if a game already exists when this component wakes. Without it
            // SetGeneralElements never runs, and OnGameOver is never attached to the rewards
            // callback.
            if (Game.currentGame != null)
                Game.currentGame.onGameInitializationComplete += SetGeneralElements;
        }

        #endregion

        #region Destruction

        private void OnDestroy()
        {
            // Stopping the coroutines here keeps counter callbacks from writing to UI that is
            // being destroyed.
            StopAllCoroutines();
            GameOver.onHandleRewardsCallback -= OnGameOver;
        }

        #endregion

        #region Board Elements

        /// <summary>
        /// Called when we want to show multiplayer end screen
        /// </summary>
        public void ShowMultiplayerScreen()
        {
            // Shares the OnGameOver guard, so calling this after the rewards callback has already
            // started the screen does nothing.
            OnGameOver();
        }
        
        /// <summary>
        /// Called when we want to show versus end screen
        /// </summary>
        public void ShowVersusScreen(List<Networking.NetworkPlayer> players)
        {
            // The versus placement entry is filled before the counters start, so it is visible
            // while they run.
            SetVersusPosition(players);
            OnGameOver();
        }

        /// <summary>
        /// Called when game initialization is complete. We try to set the elements that require some values from database
        /// </summary>
        private void SetGeneralElements()
        {
            // A one-shot handler that removes itself, so it cannot run twice if initialization
            // completes again.
            Game.currentGame.onGameInitializationComplete -= SetGeneralElements;
            GameMode gameMode = GameData.loadedData.GetCurrentGameMode();
            
            // Free and MultiplayerCoop show the tier points area, and in free terra they hide the
            // background and decorations until OnGameOver turns them on. Free, MultiplayerCoop and
            // Challenge subscribe OnGameOver to the rewards callback. MultiplayerVS does not, and
            // relies on ShowVersusScreen to call OnGameOver.
            if (gameMode == GameMode.Free || gameMode == GameMode.MultiplayerCoop)
            {
                if (optionalMapRatingPanel != null)
                {
                    optionalMapRatingPanel.DisableScore();
                    optionalMapRatingPanel.onOpenPanel.AddListener(UpdateGeneralElements);
                }
                
                if (tierPointsGameObject != null)
                    tierPointsGameObject.SetActive(true);
                
                if (Game.currentGame.currentMapInfo.IsFreeTerra)
                {
                    SetTopBackground(false);
                    SetDecorations(false);
                }
                
                SetPlayerData();
                SetEndGameContainer(false);
                GameOver.onHandleRewardsCallback += OnGameOver;
            }
            else if (gameMode == GameMode.Challenge)
            {
                SetPlayerData();
                SetEndGameContainer(false);
                SetTopBackground(true);
                SetDecorations(true);
                GameOver.onHandleRewardsCallback += OnGameOver;
            }
            else if (gameMode == GameMode.MultiplayerVS)
            {
                SetPlayerData();
                SetEndGameContainer(false);
                SetTopBackground(true);
                SetDecorations(true);
            }
            else
            {
                SetEndGameContainer(false);
                SetTopBackground(false);
                SetDecorations(false);
            }
        }

        /// <summary>
        /// Called when the game over end screen opens.
        /// </summary>
        private void UpdateGeneralElements()
        {
            // Shows the final point total when the rating panel opens. A score counter that is
            // still running replaces this value on its next frame.
            GameMode gameMode = GameData.loadedData.GetCurrentGameMode();
            
            if (gameMode == GameMode.Free || gameMode == GameMode.MultiplayerCoop)
            {
                SetPoints(Game.currentGame.localPlayer.GetCurrentPoints());
            }
        }
        
        private void OnGameOver()
        {
            // Rejects repeat calls once counting has begun.
            if (showEndScreen)
            {
                return;
            }

            GameMode gameMode = GameData.loadedData.GetCurrentGameMode();

            // Free and MultiplayerCoop: the level, both bars and the progress text are first set
            // from the experience held before this match. showEndScreen is set and counters start
            // only when the map is a scenario or free terra. Otherwise the panels are reset but
            // the guard stays open.
            if (gameMode == GameMode.Free || gameMode == GameMode.MultiplayerCoop)
            {
                // startXp is the experience total before this match's rewards. The progress
                // counter later animates from it to startXp plus receivedXp.
                int startXp = GameOver.startXp;
                SetPoints(0);
                SetTopBackground(true);
                
                SetPlayerLevel(MetaProgression.GetPlayerProfileData().GetLevel(startXp));
                SetProgressbar(MetaProgression.GetPlayerProfileData().Progress(startXp));
                // Both bars start at the same pre-match progress. Only the highlighted bar is
                // advanced later.
                SetHighlightedProgressbar(MetaProgression.GetPlayerProfileData().Progress(startXp));
                MetaProgression.GetPlayerProfileData().SetProgressText(startXp, progressCurrentNumberField, progressTargetNumberField);
                
                // Shows zero merged-building experience and a zero count until
                // StartMergedBuildingsCounter writes real values.
                UpdateMergedBuildingsExp(Helper.ToLocaId(GameStatType.MergedBuildings), 0.ToString(), 0.ToString());
                
                SetEndGameContainer(true);
                SetDecorations(true);

                if (Game.currentGame.currentMapInfo.IsScenarioTerra)
                {
                    showEndScreen = true;
                    // Bronze with 0 is a placeholder until StartMedalCounter changes it. In
                    // MultiplayerCoop, StartMedalCounter computes no reward, so this placeholder
                    // stays.
                    UpdateMapRating(Helper.ToLocaId(MapRanking.Bronze), 0.ToString());
                    SetBannerLoca(Helper.ToLocaId(MapRanking.Bronze));
                    StartStandardCounter();
                    StartMedalCounter(gameMode);
                }
                else if (Game.currentGame.currentMapInfo.IsFreeTerra)
                {
                    showEndScreen = true;
                    // The no-tier label stays until OnUpdateTierCount finds a reached tier for the
                    // animated score.
                    UpdateMapRating(Configurations._configs.tiers.NoTierLoca, 0.ToString());
                    SetBannerLoca(Configurations._configs.tiers.NoTierLoca);
                    StartStandardCounter();
                    StartTierCounter();
                }
            }
            else if (gameMode == GameMode.Challenge)
            {
                // Challenge does not touch the background or decorations here, because
                // SetGeneralElements has already turned both on for this mode.
                showEndScreen = true;
                int startXp = GameOver.startXp;
                SetEndGameContainer(true);
                SetPoints(0);
                
                UpdateMergedBuildingsExp(Helper.ToLocaId(GameStatType.MergedBuildings), 0.ToString(), 0.ToString());
                
                SetPlayerLevel(MetaProgression.GetPlayerProfileData().GetLevel(startXp));
                MetaProgression.GetPlayerProfileData().SetProgressText(startXp, progressCurrentNumberField, progressTargetNumberField);
                SetProgressbar(MetaProgression.GetPlayerProfileData().Progress(startXp));
                SetHighlightedProgressbar(MetaProgression.GetPlayerProfileData().Progress(startXp));
                UpdateMapRating(Helper.ToLocaId(MapRanking.Bronze), 0.ToString());
                
                StartStandardCounter();
                StartMedalCounter(gameMode);
            }
            else if (gameMode == GameMode.MultiplayerVS)
            {
                // MultiplayerVS starts with an empty rating id. OnUpdateVersusCount then writes
                // the animated score into that slot.
                showEndScreen = true;
                int startXp = GameOver.startXp;
                SetPoints(0);
                SetTopBackground(true);
                SetPlayerLevel(MetaProgression.GetPlayerProfileData().GetLevel(startXp));
                SetProgressbar(MetaProgression.GetPlayerProfileData().Progress(startXp));
                SetHighlightedProgressbar(MetaProgression.GetPlayerProfileData().Progress(startXp));
                MetaProgression.GetPlayerProfileData().SetProgressText(startXp, progressCurrentNumberField, progressTargetNumberField);

                UpdateMergedBuildingsExp(Helper.ToLocaId(GameStatType.MergedBuildings), 0.ToString(), 0.ToString());
                
                SetEndGameContainer(true);
                SetDecorations(true);
                UpdateMapRating(string.Empty, 0.ToString());
                
                StartStandardCounter();
                StartVersusCounter();
            }
        }

        /// <summary>
        /// Get the ranking from the points.
        /// Points should be given in a descending order depending on the current value of the count on the screen
        /// </summary>
        /// <returns></returns>
        private MapRankingPoints GetMapRanking(int currentPoints)
        {
            // Walks the list from its end and returns the first entry whose threshold the points
            // reach, so the list must be in ascending threshold order for the highest reached
            // entry to win. For thresholds 100, 200 and 300 with 250 points, 300 fails and 200 is
            // returned. With an empty list, or points below every threshold, the result is
            // default(MapRankingPoints).
            List<MapRankingPoints> rankingPoints = Game.currentGame.currentMapInfo.MapRankings;

            for (int i = rankingPoints.Count - 1; i >= 0; i--)
            {
                if (currentPoints >= rankingPoints[i].points)
                    return rankingPoints[i];
            }
            
            return default(MapRankingPoints);
        }

        /// <summary>
        /// Same as GetMapRanking but for challenges.
        /// </summary>
        /// <param name="currentPoints"></param>
        /// <returns></returns>
        private ChallengeRanking GetChallengeRanking(int currentPoints)
        {
            // Same scan over the challenge rankings, with the same ordering rule and the same
            // default fallback.
            List<ChallengeRanking> rankingPoints = GameData.loadedData.challengeData.rankings;

            for (int i = rankingPoints.Count - 1; i >= 0; i--)
            {
                if (currentPoints >= rankingPoints[i].points)
                    return rankingPoints[i];
            }
            
            return default(ChallengeRanking);
        }

        private void SetVersusPosition(List<Networking.NetworkPlayer> players)
        {
            // Zero-based rank that assumes players arrive sorted by points, highest first. Equal
            // points share a position, and each drop in points moves the position up by one.
            // Points 50, 50, 30, 10 give positions 0, 0, 1, 2.
            int position = 0;
            for (int i = 0; i < players.Count; i++)
            {
                if (i > 0 && players[i].GetPlayerPoints() < players[i-1].GetPlayerPoints())
                    position++;
                
                // Stops at the local player. If that player is not in the list, the entry is
                // neither activated nor filled.
                if (players[i].GetPlayerId() == Game.currentGame.localPlayer.GetPlayerId())
                {
                    playerMPVSPlayerEntry.gameObject.SetActive(true);
                    playerMPVSPlayerEntry.SetPlayerData(players[i].playerData, position);
                    break;
                }
            }
        }

        /// <summary>
        /// Set data to end screen when a tier is completed
        /// </summary>
        /// <param name="currentTier"></param>
        public void SetTierData(TierType currentTier)
        {
            // A reached tier shows its icon and background colour. The banner text changes only in
            // Free and MultiplayerCoop. For None, the tier container is left as it was and only
            // the banner is reset in those two modes.
            if (currentTier != TierType.None)
            {
                Tier tier = Configurations._configs.tiers.GetTierByType(currentTier);
                SetTierImageAndBackgroundColor(true, tier.Icon, tier.BackgroundColor);
                if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free)
                {
                    SetBannerLoca(tier.TierLoca);
                }
                else if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
                {
                    SetBannerLoca(tier.TierLoca);
                }
            }
            else
            {
                if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free)
                {
                    SetBannerLoca(Configurations._configs.tiers.NoTierLoca);
                }
                else if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
                {
                    SetBannerLoca(Configurations._configs.tiers.NoTierLoca);
                }
            }
        }

        /// <summary>
        /// Tries to get a Tier from the tier type extracted from the calculations of the points.
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        private Tier GetTier(int points)
        {
            // Returns null when the configuration has no tier for the type found from the points.
            // Callers check for null before using the result.
            TierType tierType = Game.currentGame.currentMapInfo.GetCurrentReachedTierFromPoints(points).tierType;
            Tier tier = Configurations._configs.tiers.GetTierByType(tierType);

            if (tier == null)
                return null;
            
            return tier;
        }

        /// <summary>
        /// Get the number of experience points for a completed tier on the scenario map.
        /// The tier reward is scaled by the map's tier reward multiplier
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        private int GetTierExp(int points)
        {
            // The tier is worked out from the points given, and its reward is scaled by the map
            // multiplier. The product is cast to int, so any fraction is dropped: a reward of 10
            // with a multiplier of 1.25 gives 12. If no tier is configured for the type, the
            // result is 0.
            TierType tierType = Game.currentGame.currentMapInfo.GetCurrentReachedTierFromPoints(points).tierType;
            Tier tier = Configurations._configs.tiers.GetTierByType(tierType);

            if (tier == null)
                return 0;
            
            return (int)(tier.Reward * Game.currentGame.currentMapInfo.MapTierRewardMultiplier);
        }
        
        #endregion

        #region Counters

        private void StartStandardCounter()
        {
            // StartCoroutine runs each routine until its first yield straight away. The score
            // counter has therefore written currentScore once before OnGameOver starts the tier or
            // medal counter that reads it.
            StartScoreCounter();
            StartOverallExpCounter();
            StartMergedBuildingsCounter();
            StartProgressCounter();
        }

        private void StartMergedBuildingsCounter()
        {
            // The experience target is the merge count multiplied by the configured experience per
            // merge. Two counters of equal length animate the experience and the count together: 4
            // merges at 25 each count 0 to 100 while the count goes 0 to 4.
            int targetExperienceTier = GetMergedBuildingsExperience(out RewardXP rewardType, out int count);
            
            string locaID = Helper.ToLocaId(GameStatType.MergedBuildings);
            // Sets the label and briefly shows the final count. The count counter's first update
            // then replaces it with a value near zero.
            UpdateMergedBuildingsExp(locaID, 0.ToString(), count.ToString());
            
            StartCoroutine(CounterRoutine(0, targetExperienceTier, pointsAnimationTime, null, value =>
            {
                UpdateMergedBuildingsExp(((int)value).ToString());
            }, null));
            
            StartCoroutine(CounterRoutine(0, count, pointsAnimationTime, null, value =>
            {
                UpdateMergedBuildingsCount(((int)value).ToString());
            }, null));
        }
        
        /// <summary>
        /// Uses a coroutine to simulate the loading of the board count
        /// </summary>
        private void StartScoreCounter()
        {
            // Counts from zero to the local player's final points. Each step goes through
            // OnScoreUpdate, which also feeds currentScore.
            int targetPointsScore = Game.currentGame.localPlayer.GetCurrentPoints();

            StartCoroutine(CounterRoutine(0, targetPointsScore, pointsAnimationTime, OnStartScoreCounter, OnScoreUpdate, OnCompleteScoreCounter));
        }

        private void OnStartScoreCounter()
        {
            // The looping count sound is released only by OnCompleteScoreCounter at the end of the
            // count.
            scoreCountAudiosource = AudioSystem.Spawn2DSource(Configurations._configs.playerConfig.GetScoreCountClip(out float volume), volume, AudioChannel.Sfx, false);
            scoreCountAudiosource.loop = true;
            scoreCountAudiosource.Play();
        }

        private void OnScoreUpdate(float value)
        {
            // Stored before the label is set, so the tier and medal callbacks in the same frame
            // see the latest animated score.
            currentScore = value;
            SetPoints((int)value);
        }

        private void OnCompleteScoreCounter()
        {
            AudioSystem.DespawnSource(scoreCountAudiosource);
        }
        
        /// <summary>
        /// Uses a coroutine to simulate the loading of the exp that the player gains from the current items placed on the board.
        /// With this calculation we take into account the current tier and update the experience reward
        /// </summary>
        private void StartTierCounter()
        {
            // The experience target comes from the final points, while the tier shown during
            // counting comes from the animated currentScore. Because both counters share
            // pointsAnimationTime, the tier advances in step with the experience count.
            int targetExperienceTier = GetTierExp(Game.currentGame.localPlayer.GetCurrentPoints());
            StartCoroutine(CounterRoutine(0, targetExperienceTier, pointsAnimationTime, null, OnUpdateTierCount, OnCompleteTierCount));
        }

        private void OnUpdateTierCount(float value)
        {
            // Tier for the score on screen, not the final score. Before any threshold is reached
            // it is null, and the no-tier label from OnGameOver stays.
            Tier currentReachedTier = GetTier((int)currentScore);
            UpdateMapPoints(((int)value).ToString());

            // Reacts only to a tier change, so the image, banner and rating are not reset every
            // frame, and the milestone event fires once per new tier.
            if (currentReachedTier != null && currentTier != currentReachedTier.TierType)
            {
                SetTierData(currentReachedTier.TierType);
                UpdateMapRating(currentReachedTier.TierLoca, ((int)value).ToString());
                currentTier = currentReachedTier.TierType;

                onReachedMilestoneOnCounting?.Invoke();
            }
        }

        private void OnCompleteTierCount()
        {
            onReachingTargetCount?.Invoke();
        }
        
        /// <summary>
        /// Will show how much the player has progressed in terms of XP.
        /// This basically will use a progression bar here, and after each iteration that the XP would go (not every xp, by
        /// item), will check whether there's a level up and if so, will up the level numbers here.
        /// </summary>
        private void StartProgressCounter()
        {
            // The target is clamped to the total experience of the maximum level. With a start of
            // 900, a gain of 300 and a maximum of 1000, the bar animates from 900 to 1000.
            float overallXp = GameOver.startXp;
            float targetXp = GameOver.startXp + GameOver.receivedXp;
            int maxExperience = MetaProgression.GetPlayerProfileData().GetMaxLevelTotalExperience();
            if (targetXp > maxExperience)
            {
                targetXp = maxExperience;
            }
            

            shownLevel = MetaProgression.GetPlayerProfileData().GetLevel((int)overallXp);

            // Players already at the maximum level, or with no gain, get no progress animation, so
            // the start, level-up and end events and sounds do not occur.
            if (shownLevel < MetaProgression.GetPlayerProfileData().GetMaxLevel() && GameOver.receivedXp > 0)
            {
                // The delay equals the score count duration, so the bar begins once the other
                // counters have finished, and then runs for the same duration.
                StartCoroutine(CounterRoutine(overallXp, targetXp, pointsAnimationTime, OnStartProgress, OnUpdateProgress, OnCompleteProgress, pointsAnimationTime));
            }
        }

        private void OnStartProgress()
        {
            expCountAudiosource = AudioSystem.Spawn2DSource(Configurations._configs.playerConfig.GetPlayerProgressExpCountClip(out float volume), volume, AudioChannel.Sfx, false);
            expCountAudiosource.loop = true;
            expCountAudiosource.Play();

            onLevelProgressStart?.Invoke();
        }

        private void OnUpdateProgress(float value)
        {
            // Only the highlighted bar moves. The text shows the animated experience, truncated to
            // an int.
            SetHighlightedProgressbar(MetaProgression.GetPlayerProfileData().ProgressPrecise(value));
            MetaProgression.GetPlayerProfileData().SetProgressText((int)value, progressCurrentNumberField, progressTargetNumberField);

            // The level comes from the truncated animated experience. A gain across several levels
            // in one frame jumps straight to the new level, with one sound and one onLevelUp call.
            int currentLevel = MetaProgression.GetPlayerProfileData().GetLevel((int)value);
                
            if (currentLevel > shownLevel)
            {
                // The base bar is hidden at the first level-up, because its value still shows
                // progress within the previous level.
                progressbar.gameObject.SetActive(false);
                AudioSystem.Spawn2DSourceOneShot(Configurations._configs.playerConfig.GetPlayerLevelUpClip(out float volume), volume, AudioChannel.Sfx, true);
                SetPlayerLevel(currentLevel);
                shownLevel = currentLevel;
                    
                onLevelUp?.Invoke();
            }
        }

        private void OnCompleteProgress()
        {
            // Plays the end sound, then releases the looping sound started in OnStartProgress.
            AudioSystem.Spawn2DSourceOneShot(Configurations._configs.playerConfig.GetExpCountEndedClip(out float end_volume), end_volume, AudioChannel.Sfx, true);
            AudioSystem.DespawnSource(expCountAudiosource);
            
            onLevelProgressEnd?.Invoke();
        }
        
        /// <summary>
        /// Animates the count of the overall experience received.
        /// </summary>
        private void StartOverallExpCounter()
        {
            // Uses the unclamped receivedXp, so this total can be larger than the gain the clamped
            // progress bar shows.
            float targetExperience = GameOver.receivedXp;
            StartCoroutine(CounterRoutine(0, targetExperience, pointsAnimationTime, null, OnUpdateOverallExpCount, null));
        }

        private void OnUpdateOverallExpCount(float value)
        {
            SetOverallExp((int)value);
        }

        private void StartMedalCounter(GameMode mode)
        {
            int targetExperienceMedal = 0;

            if (mode == GameMode.Free)
            {
                // Free mode uses the reward of the ranking for the final score. Challenge mode
                // uses the medal experience recorded by GameOver. Any other mode keeps 0.
                targetExperienceMedal = GetMapRanking(Game.currentGame.localPlayer.GetCurrentPoints()).reward;
            }
            else if (mode == GameMode.Challenge)
            {
                targetExperienceMedal = GameOver.receivedMedalXp;
            }
            
            // Medal counting runs only for a positive reward. Free mode with no medal reached
            // therefore leaves the Bronze label and 0 set by OnGameOver, while challenge mode
            // shows the ranking that matches the final score.
            if (targetExperienceMedal > 0)
            {
                StartCoroutine(CounterRoutine(0, targetExperienceMedal, pointsAnimationTime, null, OnUpdateMedalCount, OnCompleteMedalCount));
            }   
            else
            {
                // Inside this branch the mode is always Challenge, so the prefix is always
                // firstTimeLocaID followed by a space. The ranking comes from the final score.
                if (mode == GameMode.Challenge)
                {
                    string locaID = mode == GameMode.Challenge ? firstTimeLocaID + " " : string.Empty;
                    UpdateMapRating(locaID + Helper.ToLocaId(GetChallengeRanking(Game.currentGame.localPlayer.GetCurrentPoints()).mapRanking), 0.ToString());
                } 
            }
        }

        private void OnUpdateMedalCount(float value)
        {
            // The mode is read again on every step. Modes other than Free and Challenge fall back
            // to Bronze.
            GameMode mode = GameData.loadedData.GetCurrentGameMode();
            MapRanking currentMapRanking = MapRanking.Bronze;
            
            if (mode == GameMode.Free)
            {
                // The ranking follows the animated currentScore, while value is the medal
                // experience being counted. The label therefore climbs through each ranking as the
                // score passes its threshold.
                currentMapRanking = GetMapRanking((int)currentScore).mapRanking;
            }
            else if (mode == GameMode.Challenge)
            {
                currentMapRanking = GetChallengeRanking((int)currentScore).mapRanking;
            }
            
            UpdateMapPoints(((int)value).ToString());

            // Compared with the lastMapRanking field, so the rating text and the milestone event
            // change only when the ranking does.
            if (lastMapRanking != currentMapRanking)
            {
                // In challenge mode the rating text is firstTimeLocaID plus a space plus the
                // ranking id, which lets the localisation field receive a two-part key. Free
                // mode passes the ranking id alone.
                string locaID = mode == GameMode.Challenge ? firstTimeLocaID + " " : string.Empty;
                UpdateMapRating(locaID + Helper.ToLocaId(currentMapRanking), ((int)value).ToString());
                lastMapRanking = currentMapRanking;
                onReachedMilestoneOnCounting?.Invoke();
            }
        }

        private void OnCompleteMedalCount()
        {
            onReachingTargetCount?.Invoke();
        }

        /// <summary>
        /// Show in multiplayer versus reward score and points.
        /// </summary>
        private void StartVersusCounter()
        {
            // The reward is computed from the final points with the default theme, and counted
            // from zero.
            int targetExperience = GameOver.GetRewardForMultiplayerVS(Game.currentGame.localPlayer.GetCurrentPoints(), ThemeType.Default);
            StartCoroutine(CounterRoutine(0, targetExperience, pointsAnimationTime, null, OnUpdateVersusCount, OnCompleteVersusCount));
        }

        private void OnUpdateVersusCount(float value)
        {
            // Writes the animated score as text into the rating localisation slot, and the counted
            // reward into the experience label.
            UpdateMapRating(((int)currentScore).ToString(), ((int)value).ToString());
        }

        private void OnCompleteVersusCount()
        {
            onReachingTargetCount?.Invoke();
        }

        /// <summary>
        /// Animates the count of points reward for multiplayer versus mode.
        /// </summary>
        private IEnumerator CountVersusPoints(Action onComplete)
        {
            // These locals hide the fields of the same name, so this routine does not change the
            // shared currentScore or the stored audio source.
            float currentScore = 0;
            int targetPointsScore = Game.currentGame.localPlayer.GetCurrentPoints();
            
            float currentExperience = 0;
            int targetExperienceTier = GameOver.GetRewardForMultiplayerVS(Game.currentGame.localPlayer.GetCurrentPoints(), ThemeType.Default);

            float currentTime = 0;
            
            // With a reward of zero or less, nothing is animated and only onComplete runs.
            if (targetExperienceTier > 0)
            {
                AudioSource scoreCountAudiosource = AudioSystem.Spawn2DSource(Configurations._configs.playerConfig.GetScoreCountClip(out float volume), volume, AudioChannel.Sfx, false);
                scoreCountAudiosource.loop = true;
                scoreCountAudiosource.Play();
                // The loop uses <=, so it can run one frame past the duration. Mathf.Lerp clamps
                // its fraction to 0..1, so the values simply stay at their targets.
                while (currentTime <= pointsAnimationTime)
                {
                    currentTime += Time.deltaTime;
                    currentScore = Mathf.Lerp(0, targetPointsScore, currentTime / pointsAnimationTime);
                    currentExperience = Mathf.Lerp(0, targetExperienceTier, currentTime / pointsAnimationTime);
                    SetPoints((int)currentScore);
                    UpdateMapRating(((int)currentScore).ToString(), ((int)currentExperience).ToString());
                    yield return null;
                }
                AudioSystem.DespawnSource(scoreCountAudiosource);
                    
                onReachingTargetCount?.Invoke();
            }
            
            onComplete?.Invoke();
        }

        /// <summary>
        /// This only works with MedalConfigs and ChallengeConfigs, and is different. It works like an addition at the end
        /// of StartTierCounter, basically showing you the medal experience (from MedalSystem), additionally to the points you achieved
        /// </summary>
        private IEnumerator CounterMedals(Action onComplete, GameMode mode)
        {
            // Reaches the same medal target as StartMedalCounter, but animates score and medal
            // experience itself inside one loop, using locals instead of the fields.
            float currentScore = 0;
            int targetPointsScore = Game.currentGame.localPlayer.GetCurrentPoints();
            
            float currentExperience = 0;
            int targetExperienceMedal = 0;

            if (mode == GameMode.Free)
            {
                targetExperienceMedal = GetMapRanking(Game.currentGame.localPlayer.GetCurrentPoints()).reward;
            }
            else if (mode == GameMode.Challenge)
            {
                targetExperienceMedal = GameOver.receivedMedalXp;
            }

            float currentTime = 0;
            // The local ranking starts at Bronze, so no label change or milestone event happens
            // while the animated score stays at Bronze.
            MapRanking lastMapRanking = MapRanking.Bronze;
            
            if (targetExperienceMedal > 0)
            {
                AudioSource scoreCountAudiosource = AudioSystem.Spawn2DSource(Configurations._configs.playerConfig.GetScoreCountClip(out float volume), volume, AudioChannel.Sfx, false);
                scoreCountAudiosource.loop = true;
                scoreCountAudiosource.Play();
                while (currentTime <= pointsAnimationTime)
                {
                    currentTime += Time.deltaTime;
                    currentScore = Mathf.Lerp(0, targetPointsScore, currentTime / pointsAnimationTime);
                    currentExperience = Mathf.Lerp(0, targetExperienceMedal, currentTime / pointsAnimationTime);
                    SetPoints((int)currentScore);

                    MapRanking currentMapRanking = MapRanking.Bronze;
                    
                    if (mode == GameMode.Free)
                    {
                        currentMapRanking = GetMapRanking((int)currentScore).mapRanking;
                    }
                    else if (mode == GameMode.Challenge)
                    {
                        currentMapRanking = GetChallengeRanking((int)currentScore).mapRanking;
                    }
                    
                    UpdateMapPoints(((int)currentExperience).ToString());

                    if (lastMapRanking != currentMapRanking)
                    {
                        string locaID = mode == GameMode.Challenge ? firstTimeLocaID + " " : string.Empty;
                        UpdateMapRating(locaID + Helper.ToLocaId(currentMapRanking), ((int)currentExperience).ToString());
                        lastMapRanking = currentMapRanking;
                        onReachedMilestoneOnCounting?.Invoke();
                    }

                    yield return null;
                }
                AudioSystem.DespawnSource(scoreCountAudiosource);
                    
                onReachingTargetCount?.Invoke();
            }
            else if (mode == GameMode.Challenge)
            {
                string locaID = mode == GameMode.Challenge ? firstTimeLocaID + " " : string.Empty;
                UpdateMapRating(locaID + Helper.ToLocaId(GetChallengeRanking(Game.currentGame.localPlayer.GetCurrentPoints()).mapRanking), 0.ToString());
            }

            onComplete?.Invoke();
        }

        /// <summary>
        /// Shows progression of XP from the map. On each step that achieved big progress it can mean level up, so the level text changes.
        /// Player progression goes from level 1 all the way to max (max is max xp)
        /// </summary>
        private IEnumerator UpdateProgress()
        {
            // Animates the base progressbar directly over progressAnimationTime, with no start
            // delay. The local shownLevel hides the field of the same name.
            float currentTime = 0;
            float currentProgress = 0f;

            float overallXp = GameOver.startXp;
            float targetXp = GameOver.startXp + GameOver.receivedXp;
            int maxExperience = MetaProgression.GetPlayerProfileData().GetMaxLevelTotalExperience();
            if (targetXp > maxExperience)
            {
                targetXp = maxExperience;
            }
            
            int shownLevel = MetaProgression.GetPlayerProfileData().GetLevel((int)overallXp);

            // Same guard as StartProgressCounter: no animation at the maximum level or without
            // gained experience.
            if (shownLevel < MetaProgression.GetPlayerProfileData().GetMaxLevel() && GameOver.receivedXp > 0)
            {
                AudioSource expCountAudiosource = AudioSystem.Spawn2DSource(Configurations._configs.playerConfig.GetPlayerProgressExpCountClip(out float volume), volume, AudioChannel.Sfx, false);
                expCountAudiosource.loop = true;
                expCountAudiosource.Play();
                
                onLevelProgressStart?.Invoke();

                while (currentTime <= progressAnimationTime)
                {
                    currentTime += Time.deltaTime;
                    currentProgress = Mathf.Lerp(overallXp, targetXp, currentTime / progressAnimationTime);
                    progressbar.value = MetaProgression.GetPlayerProfileData().ProgressPrecise(currentProgress);
                    MetaProgression.GetPlayerProfileData().SetProgressText((int)currentProgress, progressCurrentNumberField, progressTargetNumberField);

                    int currentLevel = MetaProgression.GetPlayerProfileData().GetLevel((int)currentProgress);
                    
                    // Plays one sound and raises one event per frame in which the level rises,
                    // however many levels that frame covers.
                    if (currentLevel > shownLevel)
                    {
                        AudioSystem.Spawn2DSourceOneShot(Configurations._configs.playerConfig.GetPlayerLevelUpClip(out float volume_level_up), volume_level_up, AudioChannel.Sfx, true);
                        SetPlayerLevel(currentLevel);
                        shownLevel = currentLevel;
                        
                        onLevelUp?.Invoke();
                    }
                    
                    yield return null;
                }
                AudioSystem.Spawn2DSourceOneShot(Configurations._configs.playerConfig.GetExpCountEndedClip(out float end_volume), end_volume, AudioChannel.Sfx, true);
                AudioSystem.DespawnSource(expCountAudiosource);
                
                onLevelProgressEnd?.Invoke();
            }
        }

        /// <summary>
        /// Shows progression of XP from the an exp tier. If tier is not reached, of course , it won't show it.
        /// </summary>
        private IEnumerator CountTierPoints(Action onComplete)
        {
            // Unlike the other routines, the count sound starts even when the tier experience
            // target is 0. The tier shown follows this routine's own lerped score.
            float currentScore = 0;
            int targetPointsScore = Game.currentGame.localPlayer.GetCurrentPoints();

            float currentExperience = 0;
            int targetExperienceTier = GetTierExp(Game.currentGame.localPlayer.GetCurrentPoints());

            float currentTime = 0;
            TierType lastShownTier = TierType.None;
            AudioSource scoreCountAudiosource = AudioSystem.Spawn2DSource(Configurations._configs.playerConfig.GetScoreCountClip(out float volume), volume, AudioChannel.Sfx, false);
            scoreCountAudiosource.loop = true;
            scoreCountAudiosource.Play();
            while (currentTime <= pointsAnimationTime)
            {
                currentTime += Time.deltaTime;
                currentScore = Mathf.Lerp(0, targetPointsScore, currentTime / pointsAnimationTime);
                currentExperience = Mathf.Lerp(0, targetExperienceTier, currentTime / pointsAnimationTime);
                SetPoints((int)currentScore);

                Tier currentReachedTier = GetTier((int)currentScore);
                UpdateMapPoints(((int)currentExperience).ToString());

                // Only a newly reached tier updates the tier visuals and rating and raises the
                // milestone event.
                if (currentReachedTier != null && lastShownTier != currentReachedTier.TierType)
                {
                    SetTierData(currentReachedTier.TierType);
                    UpdateMapRating(currentReachedTier.TierLoca, ((int)currentExperience).ToString());
                    lastShownTier = currentReachedTier.TierType;
                    onReachedMilestoneOnCounting?.Invoke();
                }

                yield return null;
            }
            AudioSystem.DespawnSource(scoreCountAudiosource);

            onReachingTargetCount?.Invoke();
            onComplete?.Invoke();
        }
        
        /// <summary>
        /// Shows a generic count score that comes from the summing of, for now, all additional merged buildings, which are added
        /// to the end of the map. These are additional special merges that are not Wonders or Buildings, since they are showed before
        /// </summary>
        private IEnumerator ShowMergedBuildingsExperience(Action onComplete)
        {
            // Reads the same count and experience as StartMergedBuildingsCounter, but updates all
            // three merged-building fields in one loop.
            float currentScore = 0;
            float currentCount = 0;
            int targetPoints = GetMergedBuildingsExperience(out RewardXP rewardType, out int count);

            string locaID = Helper.ToLocaId(GameStatType.MergedBuildings);
            float currentTime = 0;

            UpdateMergedBuildingsExp(locaID, 0.ToString(), count.ToString());

            // With no merges, the fields keep the 0 experience and 0 count set just above, and
            // onComplete runs at once.
            if (count > 0)
            {
                while (currentTime <= pointsAnimationTime)
                {
                    currentTime += Time.deltaTime;
                    currentCount = Mathf.Lerp(0, count, currentTime / pointsAnimationTime);
                    currentScore = Mathf.Lerp(0, targetPoints, currentTime / pointsAnimationTime);
                    
                    UpdateMergedBuildingsExp(locaID, ((int)currentScore).ToString(), ((int)currentCount).ToString());

                    yield return null;
                }
            }

            onComplete?.Invoke();
        }

        private int GetMergedBuildingsExperience(out RewardXP reward, out int count)
        {
            // Experience is the merge count multiplied by the per-merge experience in the reward
            // configuration: 3 merges at 20 each give 60.
            count = Game.currentGame.localPlayer.GetGameStats().GetStatByType(GameStatType.MergedBuildings);
            reward = Configurations._configs.rewardXPs.GetRewardByType(GameStatType.MergedBuildings);
            return count * reward.xp;
        }

        #endregion

        #region Components Updates

        /// <summary>
        /// Each setter below skips a field that is not assigned, so a prefab can leave out parts of
        /// the screen.
        /// </summary>
        private void SetOverallExp(int points)
        {
            if (overallExpField != null)
                overallExpField.text = points.ToString();
        }
        
        private void SetPoints(int points)
        {
            if (topPointsField != null)
                topPointsField.text = points.ToString();
        }
        
        private void SetTopBackground(bool state)
        {
            if (fullBackground != null)
                fullBackground.SetActive(state);
        }

        
        private void SetEndGameContainer(bool state)
        {
            if (endGameContainer != null)
                endGameContainer.SetActive(state);
        }
        
        private void SetDecorations(bool state)
        {
            if (decorationContainer != null)
                decorationContainer.SetActive(state);
        }

        private void SetBannerLoca(string locaID)
        {
            if (bannerLocaField != null)
                bannerLocaField.SetLoca(locaID);
        }
        
        /// <summary>
        /// The level printed here is the profile's current overall level. OnGameOver later replaces
        /// it with the level at startXp.
        /// </summary>
        private void SetPlayerData()
        {
            if (playerNameField != null)
                playerNameField.text = GetSteamName();
            if (playerTitleLocaField != null)
                playerTitleLocaField.SetLoca(MetaProgression.GetPlayerProfileData().GetCurrentTitle().LocaID);
            
            playerBanner2D.Initialize();
            SetPlayerLevel(MetaProgression.GetPlayerProfileData().OverallLevel);
        }
        
        private void SetPlayerLevel(int level)
        {
            if (playerLevelField != null)
                playerLevelField.text = level.ToString();
        }
        
        private void SetProgressbar(float progress)
        {
            if (progressbar != null)
                progressbar.value = progress;
        }
        
        private void SetHighlightedProgressbar(float progress)
        {
            if (highlightedProgressbar != null)
                highlightedProgressbar.value = progress;
        }

        /// <summary>
        /// Sets the rating text and the experience label together. UpdateMapPoints alone changes
        /// only the number.
        /// </summary>
        private void UpdateMapRating(string locaID, string experience)
        {
            if (mapRewardLocaField != null)
                mapRewardLocaField.SetLoca(locaID);
            
            UpdateMapPoints(experience);
        }
        
        private void UpdateMapPoints(string experience)
        {
            if (mapRewardExpField != null)
                mapRewardExpField.text = experience;
        }

        /// <summary>
        /// The full update also sets the localisation id. The two single-field overloads below are
        /// used for per-frame counting, so the id is not set again every frame.
        /// </summary>
        private void UpdateMergedBuildingsExp(string locaID, string experience, string count)
        {
            if (mergedBuildingsCountField != null)
                mergedBuildingsCountField.text = count;
            
            if (mergedBuildingsLocaField != null)
                mergedBuildingsLocaField.SetLoca(locaID);
            
            if (mergedBuildingsExpField != null)
                mergedBuildingsExpField.text = experience;
        }
        
        private void UpdateMergedBuildingsExp(string experience)
        {
            if (mergedBuildingsExpField != null)
                mergedBuildingsExpField.text = experience;
        }
        
        private void UpdateMergedBuildingsCount(string count)
        {
            if (mergedBuildingsCountField != null)
                mergedBuildingsCountField.text = count;
        }
        
        /// <summary>
        /// The state argument only toggles the container. The sprite and colour are applied
        /// whatever the state.
        /// </summary>
        private void SetTierImageAndBackgroundColor(bool state, Sprite sprite, Color color)
        {
            if (tierImage != null)
                tierImage.sprite = sprite;
            
            if (tierBackground != null)
                tierBackground.color = color;
            
            if (tierContainer != null)
                tierContainer.SetActive(state);
        }
        
        /// <summary>
        /// Gets the steam name for display
        /// </summary>
        private string GetSteamName()
        {
            // The persona name is used only when Steam is initialized and the project is marked as
            // a Steam project. An empty name or the literal "[unknown]" falls back to "Player".
            if (SteamManager.Initialized && SteamManager.IsSteamProject)
            {
                string name = SteamFriends.GetPersonaName();
            
                if (!string.IsNullOrEmpty(name) && !name.Equals("[unknown]"))
                {
                    return name;
                }
            }
            return "Player";
        }

        #endregion

        #region General Utilities
        
        /// <summary>
        /// Counter logic that can be used to show progressively a number count animated.
        /// OnStart will be called as a UnityAction when the counting starts.
        /// OnUpdate will be called as UnityAction on each Update step of the coroutine.
        /// OnComplete will be called when the counting ends.
        /// </summary>
        private IEnumerator CounterRoutine(float startValue, float targetValue, float time, Action onStart, Action<float> onUpdate, Action onComplete, float delay = 0)
        {
            // An optional wait before onStart. StartProgressCounter uses it to follow the other
            // counts.
            if (delay > 0)
            {
                yield return new WaitForSeconds(delay);
            }
            
            float currentTime = 0;
            float currentValue = 0;
            
            onStart?.Invoke();
            
            // Each frame adds deltaTime and reports Lerp at currentTime / time. On the last pass
            // the fraction reaches at least 1 and Lerp clamps it, so the final report is exactly
            // targetValue: a 3-second count at one frame per second reports one third, two thirds,
            // then the target. A time of zero or less reports nothing, so only onStart and
            // onComplete run.
            while (currentTime < time)
            {
                currentTime += Time.deltaTime;
                currentValue = Mathf.Lerp(startValue, targetValue, currentTime / time);
                onUpdate?.Invoke(currentValue);

                yield return null;
            }
            
            onComplete?.Invoke();
        }
        
        /// <summary>
        /// Holds one counter's range, callbacks and latest value, so that
        /// CounterRoutine(CounterInstance[], float) can drive several counters over one shared
        /// duration.
        /// </summary>
        struct CounterInstance
        {
            public float startValue;
            public float targetValue;
            public Action onStart;
            public Action<float> onUpdate;
            public Action onComplete;
            public float currentValue;

            public CounterInstance(float startValue, float targetValue, Action onStart, Action<float> onUpdate, Action onComplete)
            {
                this.startValue = startValue;
                this.targetValue = targetValue;
                this.onStart = onStart;
                this.onUpdate = onUpdate;
                this.onComplete = onComplete;
                currentValue = 0;
            }

            /// <summary>
            /// Copies every field and replaces only the current value. The array overload uses it
            /// to write each step's value back into its slot.
            /// </summary>
            public CounterInstance(CounterInstance counterInstance, float value)
            {
                startValue = counterInstance.startValue;
                targetValue = counterInstance.targetValue;
                onStart = counterInstance.onStart;
                onUpdate = counterInstance.onUpdate;
                onComplete = counterInstance.onComplete;
                currentValue = value;
            }
        }

        /// <summary>
        /// All instances share the duration and are started, updated and completed in array order.
        /// An empty array still waits out the full duration.
        /// </summary>
        private IEnumerator CounterRoutine(CounterInstance[] instances, float time)
        {
            float currentTime = 0;
            
            for (int i = 0; i < instances.Length; i++)
            {
                instances[i].onStart?.Invoke();
            }
            
            while (currentTime < time)
            {
                currentTime += Time.deltaTime;

                for (int i = 0; i < instances.Length; i++)
                {
                    // A new struct is written back into the array slot, so the array keeps the
                    // latest value before onUpdate receives it.
                    instances[i] = new CounterInstance(instances[i], Mathf.Lerp(instances[i].startValue, instances[i].targetValue, currentTime / time));
                    instances[i].onUpdate?.Invoke(instances[i].currentValue);
                }
                
                yield return null;
            }
            
            for (int i = 0; i < instances.Length; i++)
            {
                instances[i].onComplete?.Invoke();
            }
        }

        #endregion
    }
}
