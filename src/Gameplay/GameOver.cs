/*
 * Decides when a game session ends, what kind of ending it is, and how much experience the local
 * player is paid for it. All of this lives in static members shared by the whole game.
 * CheckWinLoseCondition runs the detection helpers in a fixed order per game mode: lose
 * objectives, full map, nothing left to build, then point goals. It returns the first state that
 * differs from the one stored on the local player. HandleGameOverState or
 * HandleGameOverStateImmediate then applies a state: they set the shared
 * Settings.CurrentSettings.isOver flag, fire the callbacks, save, store the state on the player
 * and show the game-over panel. Every reward goes through AddReward, so receivedXp and
 * receivedMedalXp cover a single game only if ResetXp ran before the rewards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelviNia.Configs;
using SelviNia.Networking;
using SelviNia.Objectives;
using SelviNia.Save;
using UnityEngine;

namespace SelviNia.Gameplay
{
    /// <summary>
    /// Static, so every field here is process-wide state that lasts from one game to the next until
    /// something changes it.
    /// </summary>
    public static class GameOver
    {
        /// <summary>
        /// Per-mode lists of states that count as a win when the game-over panel is shown;
        /// winningStates picks one by the current game mode.
        /// </summary>
        private static List<GameOverState> freeWinningStates = new List<GameOverState>() {
            GameOverState.SPWon,GameOverState.SPCannotBuildWon
        };

        private static List<GameOverState> challengeWinningStates = new List<GameOverState>() {
            GameOverState.ChallengeCannotBuildWon, GameOverState.ChallengeWon
        };

        private static List<GameOverState> mpVsWinningStates = new List<GameOverState>() {
            GameOverState.MPWon
        };

        /// <summary>
        /// In cooperative play MPGameOver is listed as a win too, so the panel reports that ending
        /// as won.
        /// </summary>
        private static List<GameOverState> mpCoopWinningStates = new List<GameOverState>() {
            GameOverState.MPWon, GameOverState.MPGameOver
        };

        /// <summary>
        /// Invoked by HandleGameOverState after HandleGameOverRewards has run and just before the
        /// panel is shown, so listeners read receivedXp and receivedMedalXp already updated.
        /// </summary>
        public static Action onHandleRewardsCallback = null;
        /// <summary>
        /// Invoked with the new state by HandleGameOverState only when isOver switches to true, and
        /// by HandleGameOverStateImmediate for every over state it applies.
        /// </summary>
        public static Action<GameOverState> onGameOverCallback = null;

        /// <summary>
        /// Point threshold of the top ranking: the map's gold medal points outside Challenge mode,
        /// otherwise the challenge's Gold ranking value. GameOverWon uses it as the win goal on
        /// scenario maps.
        /// </summary>
        public static int threeStarMapRankingPoints {
            get {
                if(GameData.loadedData.GetCurrentGameMode() != GameMode.Challenge) {
                    return Game.currentGame.currentMapInfo.GoldMedalPoints;
                } else  {
                    return GameData.loadedData.challengeData.GetChallengeRankingValue(MapRanking.Gold);
                }
            }
        }
        /// <summary>
        /// Bronze counterpart of threeStarMapRankingPoints; in Challenge mode it is the point goal
        /// that yields ChallengeWon.
        /// </summary>
        public static int oneStarMapRankingPoints {
            get {
                if(GameData.loadedData.GetCurrentGameMode() != GameMode.Challenge) {
                    return Game.currentGame.currentMapInfo.BronzeMedalPoints;
                }
                return GameData.loadedData.challengeData.GetChallengeRankingValue(MapRanking.Bronze);
            }
        }

        /// <summary>
        /// Point goal shared by both multiplayer modes, used for the point win in GameOverWon and
        /// as the divisor of the versus reward.
        /// </summary>
        public static int multiplayerMapGoal {
            get {
                return GameData.loadedData.GetMultiplayerMapGoal();
            }
        }

        /// <summary>
        /// Profile theme experience at the moment of the last ResetXp call.
        /// </summary>
        public static int startXp = 0;
        /// <summary>
        /// Sum of all AddReward calls since ResetXp; challenge medal XP is counted here as well,
        /// and receivedMedalXp holds just that part.
        /// </summary>
        public static int receivedXp = 0;
        public static int receivedMedalXp = 0;

        /// <summary>
        /// Sandbox and any unlisted mode get a new empty list, so ShowGameOverPanel is always told
        /// the game was not won there.
        /// </summary>
        private static List<GameOverState> winningStates {
            get {
                switch (GameData.loadedData.GetCurrentGameMode())
                {
                    case GameMode.Free:
                        return freeWinningStates;
                    case GameMode.Challenge:
                        return challengeWinningStates;
                    case GameMode.MultiplayerVS:
                        return mpVsWinningStates;
                    case GameMode.MultiplayerCoop:
                        return mpCoopWinningStates;
                    case GameMode.Sandbox:
                    default:
                        return new List<GameOverState>();
                }
            }
        }
        /// <summary>
        /// Applies a detected state with all its side effects and returns the resulting isOver
        /// flag. Nothing happens in Sandbox mode. A state equal to running or to the stored one is
        /// ignored, apart from the cooperative revert from MPCannotBuild to running handled at the
        /// end.
        /// </summary>
        public static bool HandleGameOverState(GameOverState gameOverState)
        {
            if (GameData.loadedData.GetCurrentGameMode() != GameMode.Sandbox)
            {
                Game currentGame = Game.currentGame;

                NetworkPlayer localPlayer = currentGame.localPlayer;
                Debug.LogFormat("%% HandleGameOverState: {0} (prev: {1})", gameOverState, localPlayer.GetGameOverState());
                // Only a real change into a non-running state passes, so repeated calls with the
                // same state never pay rewards or show the panel twice.
                if (gameOverState != GameOverState.running && localPlayer.GetGameOverState() != gameOverState)
                {
                    // Three flags chosen per state: whether the game ends, whether the remaining
                    // hand is recycled, and whether rewards are paid. Each branch below assigns
                    // all three.
                    bool isGameOver = false;
                    bool shouldRecycleSelectableBuildings = false;
                    bool handleRewards = false;

                    // Point wins keep the game running and pay no rewards yet. The panel is still
                    // shown further down with the win flag set.
                    if (gameOverState == GameOverState.SPWon || gameOverState == GameOverState.MPWon)
                    {
                        isGameOver = false;
                        shouldRecycleSelectableBuildings = false;
                        handleRewards = false;
                    }
                    else if(gameOverState == GameOverState.ChallengeWon)
                    {
                        isGameOver = false;
                        shouldRecycleSelectableBuildings = false;
                        handleRewards = false;
                    }
                    else if (gameOverState == GameOverState.ChallengeLost || gameOverState == GameOverState.ChallengeCannotBuildWon)
                    {
                        // Challenge endings that pay rewards; ChallengeCannotBuildWon ends the
                        // game even though winningStates counts it as won.
                        isGameOver = true;
                        shouldRecycleSelectableBuildings = false;
                        handleRewards = true;
                    }
                    else if (gameOverState == GameOverState.MPMapFull || gameOverState == GameOverState.MPGameOver)
                    {
                        // A full multiplayer map or a multiplayer game over ends the game and pays
                        // rewards, but keeps the hand.
                        isGameOver = true;
                        shouldRecycleSelectableBuildings = false;
                        handleRewards = true;
                    }
                    else if (gameOverState == GameOverState.MPCannotBuild)
                    {
                        // Being unable to build ends a versus game without rewards, but not a
                        // cooperative one, where the state can later revert to running (see the
                        // branch at the end). After MPGameOver all three flags stay false.
                        if (localPlayer.GetGameOverState() != GameOverState.MPGameOver)
                        {
                            if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
                            {
                                isGameOver = false;
                                shouldRecycleSelectableBuildings = false;
                                handleRewards = false;
                            }
                            else if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS)
                            {
                                isGameOver = true;
                                shouldRecycleSelectableBuildings = false;
                                handleRewards = false;
                            }
                        }
                    }
                    else if (gameOverState != GameOverState.running)
                    {
                        // Any other state, such as SPLost, SPMapFullWon or SPCannotBuildLost, ends
                        // the game, recycles the hand and pays rewards.
                        isGameOver = true;
                        shouldRecycleSelectableBuildings = true;
                        handleRewards = true;
                    }

                    // isOver is written only on a change, so the callback and the recycle run once
                    // per transition. A win state arriving while isOver is true sets it back to
                    // false.
                    if (Settings.CurrentSettings.isOver != isGameOver)
                    {
                        Settings.CurrentSettings.isOver = isGameOver;
                        if (isGameOver)
                        {
                            onGameOverCallback?.Invoke(gameOverState);
                        }
                        // Recycling happens only on the transition into game over, and only if the
                        // player still holds selectable buildings or extra cards.
                        if (shouldRecycleSelectableBuildings && localPlayer.HasCurrentSelectableBuildingsOrExtraCards())
                        {
                            Game.currentGame.RecycleAll();
                        }
                    }
                    // Rewards are computed from the player's current points, not from any value
                    // passed in.
                    if (handleRewards)
                    {
                        HandleGameOverRewards(gameOverState, localPlayer.GetCurrentPoints());
                    }
                    // Runs for every over state applied, even when isOver was already true, for
                    // example MPCannotBuild in versus followed by MPMapFull.
                    if (isGameOver)
                    {
                        currentGame.gameMenu.HideBuildingsPanelOnGameOver();
                        SaveLoadManager.Instance.SaveCurrentGame(null);
                    }

                    // Checked again because onGameOverCallback and RecycleAll have run in between.
                    // MPGameOver stores the state but shows no panel.
                    if (localPlayer.GetGameOverState() != gameOverState)
                    {
                        localPlayer.SetGameOverState(gameOverState);
                        if (gameOverState != GameOverState.MPGameOver)
                        {
                            // While the deck button's progress is still updating after a recycle,
                            // the reward callback and the panel move into the completion callback
                            // of a zero-point AddPoints call instead of running now.
                            if (shouldRecycleSelectableBuildings && Game.currentGame.gameMenu.IsDeckButtonProgressUpdating())
                            {
                                Game.currentGame.AddPoints(0, () =>
                                {
                                    if (handleRewards)
                                    {
                                        onHandleRewardsCallback?.Invoke();
                                    }
                                    currentGame.gameMenu.ShowGameOverPanel(winningStates.Contains(gameOverState));
                                });
                            }
                            else
                            {
                                // Otherwise the reward callback fires and the panel opens right
                                // away, with the win flag taken from the current mode's
                                // winningStates.
                                if (handleRewards)
                                {
                                    onHandleRewardsCallback?.Invoke();
                                }
                                currentGame.gameMenu.ShowGameOverPanel(winningStates.Contains(gameOverState));
                            }
                        }
                    }
                }
                else if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop &&
                    localPlayer.GetGameOverState() == GameOverState.MPCannotBuild && gameOverState == GameOverState.running)
                {
                    // Cooperative revert: running arriving while the stored state is MPCannotBuild
                    // reopens the game by clearing isOver and storing running.
                    Settings.CurrentSettings.isOver = false;
                    localPlayer.SetGameOverState(gameOverState);
                }
            }
            // In Sandbox this just returns the flag unchanged.
            return Settings.CurrentSettings.isOver;
        }

        /// <summary>
        /// Variant that applies a state without checking whether it changed, without rewards or
        /// recycling, and without a panel for wins. For example, SPWon stores SPWon and returns
        /// isOver unchanged.
        /// </summary>
        public static bool HandleGameOverStateImmediate(GameOverState gameOverState)
        {
            if (GameData.loadedData.GetCurrentGameMode() != GameMode.Sandbox)
            {
                Game currentGame = Game.currentGame;

                NetworkPlayer localPlayer = currentGame.localPlayer;
                Debug.LogFormat("%% HandleGameOverStateImmediate: {0} (prev: {1})", gameOverState, localPlayer.GetGameOverState());
                bool isGameOver = false;

                // running and the point-win states leave isOver untouched; this method never sets
                // it back to false.
                if (gameOverState == GameOverState.running || gameOverState == GameOverState.SPWon ||
                    gameOverState == GameOverState.MPWon || gameOverState == GameOverState.ChallengeWon)
                {
                    isGameOver = false;
                }
                else if (gameOverState == GameOverState.MPCannotBuild)
                {
                    // MPCannotBuild ends the game only in versus; in other modes isGameOver stays
                    // false.
                    if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
                    {
                        isGameOver = false;
                    }
                    else if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS)
                    {
                        isGameOver = true;
                    }
                }
                else
                {
                    isGameOver = true;
                }
                // The state is stored even when it equals the current one, and before isOver is
                // set, whereas HandleGameOverState stores it last.
                localPlayer.SetGameOverState(gameOverState);

                if (isGameOver)
                {
                    Settings.CurrentSettings.isOver = isGameOver;
                    onGameOverCallback?.Invoke(gameOverState);
                    currentGame.gameMenu.HideBuildingsPanelOnGameOver();
                    SaveLoadManager.Instance.SaveCurrentGame(null);
                    // As in HandleGameOverState, MPGameOver gets no panel, and panels here only
                    // ever follow over states.
                    if (gameOverState != GameOverState.MPGameOver)
                    {
                        currentGame.gameMenu.ShowGameOverPanel(winningStates.Contains(gameOverState));
                    }
                }
            } 
            return Settings.CurrentSettings.isOver;
        }

        /// <summary>
        /// Returns a candidate state without applying it; points is forwarded to the map-full,
        /// cannot-build and won checks. Each check returns the stored state when it finds nothing,
        /// so the first check that returns something else decides and the later checks are skipped.
        /// </summary>
        public static GameOverState CheckWinLoseCondition(int points)
        {
            GameOverState currentGameOverState = Game.currentGame.localPlayer.GetGameOverState();
            // MPGameOver is final: no later check can replace it.
            if (currentGameOverState == GameOverState.MPGameOver)
            {
                return currentGameOverState;
            }
            // Objective lose requirements are checked first in every mode, including Challenge,
            // where GameOverRequirement never reports a change.
            GameOverState newGameOverState = GameOverRequirement();
            if (newGameOverState != currentGameOverState)
            {
                return newGameOverState;
            }
            // A pending deck choice or keep upgrade postpones the map-full, cannot-build and
            // point-win checks entirely.
            if (Game.currentGame.localPlayer.HasDeckChoice() || Game.currentGame.localPlayer.CanUpgradeKeep())
            {
                return currentGameOverState;
            }
            // Free and multiplayer modes check map full, then cannot build, then the point goal.
            // So a full map with a score above the goal reports the map-full state, not the win.
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free || GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS || GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
            {
                newGameOverState = GameOverMapFull(points);
                if (newGameOverState != currentGameOverState)
                {
                    return newGameOverState;
                }
                newGameOverState = GameOverCannotBuild(points);
                if (newGameOverState != currentGameOverState)
                {
                    return newGameOverState;
                }
                newGameOverState = GameOverWon(points);
                if (newGameOverState != currentGameOverState)
                {
                    return newGameOverState;
                }
            } else if (GameData.loadedData.GetCurrentGameMode() == GameMode.Challenge) {
                // Challenge has no map-full check, and running out of cards is checked before the
                // point goal.
                newGameOverState = GameOverCannotBuild(points);
                if (newGameOverState != currentGameOverState)
                {
                    return newGameOverState;
                }
                newGameOverState = GameOverWon(points);
                if (newGameOverState != currentGameOverState)
                {
                    return newGameOverState;
                }
            }
            else if (GameData.loadedData.GetCurrentGameMode() == GameMode.Sandbox)
            {
                // Sandbox only ends on a full map, or through a lose requirement above.
                newGameOverState = GameOverMapFull(points);
                if (newGameOverState != currentGameOverState)
                {
                    return newGameOverState;
                }
            }
            return currentGameOverState;
        }

        /// <summary>
        /// Reports a full map when no free buildable cell is left, unless a demolishable building
        /// exists while the player holds a demolition card. Example: no free cells, one
        /// demolishable building and zero demolition cards gives mapIsFull true.
        /// </summary>
        public static GameOverState GameOverMapFull(int points)
        {
            Game game = Game.currentGame;
            NetworkPlayer player = game.localPlayer;
            bool hasDemolitions = player.GetCurrentSelectableExtraCards(ExtraCardType.Demolition).count > 0;
            bool hasAnyFreeBuildableCell = Game.currentGame.hexGrid.HasAnyFreeBuildableCell();
            bool hasAnyDemolishableBuilding = Game.currentGame.hexGrid.HasAnyDemolishableBuilding();
            bool mapIsFull = !hasAnyFreeBuildableCell && !(hasAnyDemolishableBuilding && hasDemolitions);
            if (mapIsFull)
            {
                Debug.LogFormat("%% mapIsFull: {0} = hasAnyFreeBuildableCell: {1} || !(hasAnyDemolishableBuilding: {2} && hasDemolitions: {3})", mapIsFull, hasAnyFreeBuildableCell, hasAnyDemolishableBuilding, hasDemolitions);

                // Multiplayer and free-terra maps end with MPMapFull, even in the single player
                // Free mode.
                if (GameData.loadedData.IsCurrentGameModeMultiplayer() || (GameData.loadedData.GetCurrentGameMode() == GameMode.Free && Game.currentGame.currentMapInfo.IsFreeTerra))
                {
                    Debug.LogFormat("!!!!!!!! MAP IS BUILT-UP");
                    return GameOverState.MPMapFull;
                } else if (GameData.loadedData.GetCurrentGameMode() == GameMode.Challenge ||
                    (GameData.loadedData.GetCurrentGameMode() == GameMode.Free && Game.currentGame.currentMapInfo.IsScenarioTerra) || 
                    GameData.loadedData.GetCurrentGameMode() == GameMode.Sandbox)
                {
                    // Points are read from the player here, not from the points argument.
                    // LastOrDefault takes the last ranking, in list order, whose points the player
                    // reached, and a result with zero points counts as lost.
                    int currentPoints = player.GetCurrentPoints();
                    MapRankingPoints mapRankingPoints = game.currentMapInfo.MapRankings.LastOrDefault(x => currentPoints >= x.points);
                    if (mapRankingPoints.points == 0)
                    {
                        Debug.LogFormat("!!!!!!!! MAP IS BUILT-UP AND LOST");
                        return GameOverState.SPMapFullLost;
                    }
                    else
                    {
                        Debug.LogFormat("!!!!!!!! YOU WON WITH: {0}", mapRankingPoints.mapRanking.ToString());
                        return GameOverState.SPMapFullWon;
                    }
                }
            }

            // When the map is not full, or the mode and terra combination has no branch, the
            // stored state is returned unchanged.
            return player.GetGameOverState();
        }

        /// <summary>
        /// Point-based win check. Each branch fires only while the stored state is running and
        /// returns the stored state otherwise. As a side effect it marks the game-over panel as
        /// shown.
        /// </summary>
        public static GameOverState GameOverWon(int points)
        {
            GameOverState currentGameOverState = Game.currentGame.localPlayer.GetGameOverState();
            // While a winning objective is active, reaching the point goal never wins.
            if (GlobalObjectiveManager.HasActiveWinningRequirement())
            {
                return currentGameOverState;
            }
            else if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free && Game.currentGame.currentMapInfo.IsScenarioTerra)
            {
                // Scenario maps also require that the panel has not been shown yet, so the win is
                // reported once. Free-terra maps have no branch here and never win by points.
                if (currentGameOverState == GameOverState.running && points >= threeStarMapRankingPoints && !Game.currentGame.gameMenu.ShownGameOverPanel())
                {
                    Debug.LogFormat("!!!!!!!! YOU REACHED {0} POINTS - YOU WON =)", threeStarMapRankingPoints);
                    Game.currentGame.gameMenu.SetShownGameOverPanel(true);
                    return GameOverState.SPWon;
                }

            } else if (GameData.loadedData.GetCurrentGameMode() == GameMode.Challenge) {
                // Challenge wins at the bronze threshold: with bronze at 500, 520 points gives
                // ChallengeWon even if gold is higher.
                if (currentGameOverState == GameOverState.running && points >= oneStarMapRankingPoints)
                {
                    Debug.LogFormat("!!!!!!!! YOU REACHED {0} POINTS - YOU WON =)", threeStarMapRankingPoints);
                    Game.currentGame.gameMenu.SetShownGameOverPanel(true);
                    return GameOverState.ChallengeWon;
                }

            } else if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS) {
                // Versus and cooperative use the same multiplayer goal and both return MPWon.
                if (currentGameOverState == GameOverState.running && points >= multiplayerMapGoal)
                {
                    Debug.LogFormat("!!!!!!!! YOU REACHED {0} POINTS - YOU WON IN MULTIPLAYER VERSUS =)", multiplayerMapGoal);
                    Game.currentGame.gameMenu.SetShownGameOverPanel(true);
                    return GameOverState.MPWon;
                }

            } else if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop) {
                if (currentGameOverState == GameOverState.running && points >= multiplayerMapGoal)
                {
                    Debug.LogFormat("!!!!!!!! YOU REACHED {0} POINTS TOGETHER - YOU ALL WON IN MULTIPLAYER COOP =)", multiplayerMapGoal);
                    Game.currentGame.gameMenu.SetShownGameOverPanel(true);
                    return GameOverState.MPWon;
                }
            }

            return currentGameOverState;
        }

        /// <summary>
        /// More detailed cannot-build check that also asks whether the board has room for each
        /// card's ground type. In Challenge the game ends when no selectable buildings remain,
        /// graded by the challenge rankings. In other modes it works out whether anything can still
        /// be built and hands the result to GetGameOverStateOnCannotBuild.
        /// </summary>
        public static GameOverState GameOverCannotBuildWithoutRecycling(int points)
        {
            NetworkPlayer localPlayer = Game.currentGame.localPlayer;
            GameOverState currentGameOverState = localPlayer.GetGameOverState();
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Challenge)
            {
                // Only selectable buildings are counted here, not extra cards. A challenge already
                // won by points can still turn into ChallengeCannotBuildWon or ChallengeLost.
                if(localPlayer.GetCurrentSelectableBuildings().Count <= 0 &&
                    (currentGameOverState == GameOverState.running || currentGameOverState == GameOverState.ChallengeWon))
                {
                    // Last ranking, in list order, whose threshold points meets; MapRanking.None
                    // or a zero threshold means no medal, which is a loss.
                    ChallengeRanking lastMedal = GameData.loadedData.challengeData.GetChallengeRankings().LastOrDefault(x => points >= x.points);
                    if (lastMedal.mapRanking == MapRanking.None || lastMedal.points == 0)
                    {
                        Debug.LogFormat("!!!!!!!! YOU CANNOT BUILD ANYTHING NEW");
                        return GameOverState.ChallengeLost;
                    }
                    else
                    {
                        Debug.LogFormat("!!!!!!!! YOU WON WITH: {0}", lastMedal.mapRanking);
                        return GameOverState.ChallengeCannotBuildWon;
                    }
                }
            } else
            {
                bool possibleToSelectBuildingsWithGroundType = false;
                // A keep upgrade, a new deck or a pending deck choice counts as something to build
                // and skips the grid inspection.
                bool hasBuildingsToSelect = localPlayer.CanUpgradeKeep() || localPlayer.CanChooseNewDeck() || localPlayer.HasDeckChoice();
                if (!hasBuildingsToSelect)
                {
                    List<BuildingStack> buildings = localPlayer.GetCurrentSelectableBuildings();
                    bool hasDemolitions = localPlayer.GetCurrentSelectableExtraCards(ExtraCardType.Demolition).count > 0;
                    int emptyLands, emptyWaters, buildingLands;
                    int demolishableLands = 0, demolishableWaters = 0, demolishableBuildingLands = 0, carriageDemolitions = 0, buildingWaters = 0, buildingCarriages = 0;
                    // Only two of the nine counts are read below.
                    Game.currentGame.hexGrid.GetCellCount(out emptyLands, out emptyWaters, out buildingLands, out carriageDemolitions, out demolishableBuildingLands, out buildingWaters, out buildingCarriages, out demolishableLands, out demolishableWaters);

                    // hasEmptyLands is taken from the buildingWaters count and
                    // hasDemolishableLands from demolishableBuildingLands. The loops below pair
                    // Land cards with the first flag and Water cards with the second.
                    bool hasEmptyLands = buildingWaters > 0;
                    bool hasDemolishableLands = demolishableBuildingLands > 0;
                    // The player can build at once only if there are cards and both flags hold;
                    // otherwise the cases are examined one by one.
                    hasBuildingsToSelect = buildings.Count > 0 && hasEmptyLands && hasDemolishableLands;
                    Debug.LogFormat("%% hasSelectableBuildings: {0} | {1} {2} {3}", buildings.Count > 0, hasEmptyLands, hasDemolishableLands, hasDemolitions);
                    if (!hasBuildingsToSelect)
                    {
                        // When one flag is false, a single card whose ground type matches the flag
                        // that is still true is enough.
                        if (!hasEmptyLands || !hasDemolishableLands)
                        {
                            for (int i = 0; i < buildings.Count; i++)
                            {
                                Building b = Configurations._configs.buildings.GetBuildingByType(buildings[i].buildingType);
                                if (b.GroundType == GroundType.Land && hasEmptyLands)
                                {
                                    hasBuildingsToSelect = true;
                                    break;
                                } else if(b.GroundType == GroundType.Water && hasDemolishableLands)
                                {
                                    hasBuildingsToSelect = true;
                                    break;
                                }
                            }
                        }
                        // A demolition card can make room: land cards then need a demolishable
                        // land building, water cards a demolishable water building.
                        if (!hasBuildingsToSelect && buildings.Count > 0 && hasDemolitions)
                        {
                            bool hasLand = false, hasWater = false;
                            for (int i = 0; i < buildings.Count; i++)
                            {
                                Building b = Configurations._configs.buildings.GetBuildingByType(buildings[i].buildingType);
                                if (b.GroundType == GroundType.Land)
                                {
                                    hasLand = true;
                                } else if(b.GroundType == GroundType.Water)
                                {
                                    hasWater = true;
                                }
                            }
                            if (hasLand)
                            {
                                hasBuildingsToSelect = Game.currentGame.hexGrid.HasDemolishableLandBuildings();
                            }
                            if (!hasBuildingsToSelect && hasWater)
                            {
                                hasBuildingsToSelect = Game.currentGame.hexGrid.HasDemolishableWaterBuildings();
                            }
                        }

                        // Last resort: deck selections left at the current points, selectable
                        // decks, and any unlocked non-keep building in the configuration that fits
                        // a true flag. This sets only possibleToSelectBuildingsWithGroundType,
                        // which is also passed on by itself.
                        if (!hasBuildingsToSelect)
                        {
                            bool hasDeckSelection = localPlayer.GetNumberOfLeftDeckSelections(localPlayer.GetCurrentPoints()) > 0;
                            Debug.LogFormat("%% hasDeckSelection: {0}, hasSelectableDecks: {1}", hasDeckSelection, localPlayer.HasSelectableDecks());
                            if (hasDeckSelection && localPlayer.HasSelectableDecks())
                            {
                                List<Building> allBuildings = Configurations._configs.buildings.GetAllBuildingsWithoutKeep();
                                for (int i = 0; i < allBuildings.Count; i++)
                                {
                                    if (allBuildings[i].GroundType == GroundType.Land && hasEmptyLands && allBuildings[i].isUnlocked())
                                    {
                                        possibleToSelectBuildingsWithGroundType = true;
                                        break;
                                    } else if (allBuildings[i].GroundType == GroundType.Water && hasDemolishableLands && allBuildings[i].isUnlocked())
                                    {
                                        possibleToSelectBuildingsWithGroundType = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    Debug.LogFormat("%% Canbuild: {0} ({1} || {2})", hasBuildingsToSelect || possibleToSelectBuildingsWithGroundType, hasBuildingsToSelect, possibleToSelectBuildingsWithGroundType);

                    // Both results are merged into the canBuild argument of
                    // GetGameOverStateOnCannotBuild.
                    hasBuildingsToSelect = hasBuildingsToSelect || possibleToSelectBuildingsWithGroundType;
                }
                currentGameOverState = GetGameOverStateOnCannotBuild(localPlayer, currentGameOverState, hasBuildingsToSelect, possibleToSelectBuildingsWithGroundType);
            }

            return currentGameOverState;
        }

        /// <summary>
        /// Card-count cannot-build check used by CheckWinLoseCondition; it does not inspect the
        /// board.
        /// </summary>
        public static GameOverState GameOverCannotBuild(int points)
        {
            NetworkPlayer localPlayer = Game.currentGame.localPlayer;
            GameOverState currentGameOverState = localPlayer.GetGameOverState();
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Challenge)
            {
                bool hasSelectableBuildings = localPlayer.GetCurrentSelectableBuildings().Count > 0;
                bool hasSelectableExtraCards = localPlayer.GetCurrentSelectableExtraCards().Count > 0;
                // Challenge ends when neither buildings nor extra cards remain, starting from
                // running or after a point win.
                if (!hasSelectableBuildings && !hasSelectableExtraCards &&
                    (currentGameOverState == GameOverState.running || currentGameOverState == GameOverState.ChallengeWon))
                {
                    ChallengeRanking lastMedal = GameData.loadedData.challengeData.GetChallengeRankings().LastOrDefault(x => points >= x.points);
                    if (lastMedal.mapRanking == MapRanking.None || lastMedal.points == 0)
                    {
                        Debug.LogFormat("!!!!!!!! YOU CANNOT BUILD ANYTHING NEW");
                        return GameOverState.ChallengeLost;
                    }
                    else
                    {
                        Debug.LogFormat("!!!!!!!! YOU WON WITH: {0}", lastMedal.mapRanking);
                        return GameOverState.ChallengeCannotBuildWon;
                    }
                }
            } else
            {
                bool hasSelectableBuildings = localPlayer.GetCurrentSelectableBuildings().Count > 0;
                bool hasSelectableExtraCards = localPlayer.GetCurrentSelectableExtraCards().Count > 0;
                bool hasDeckChoice = localPlayer.CanUpgradeKeep() || localPlayer.CanChooseNewDeck() || localPlayer.HasDeckChoice();
                bool hasDeckSelection = localPlayer.GetNumberOfLeftDeckSelections(localPlayer.GetCurrentPoints()) > 0;
                // Outside Challenge, the player is stuck only with no buildings, no extra cards,
                // no deck choice or keep upgrade, and no deck selections left for the current
                // points.
                if (!hasSelectableBuildings && !hasSelectableExtraCards && !hasDeckChoice && !hasDeckSelection)
                {
                    currentGameOverState = GetGameOverStateOnCannotBuild(localPlayer, currentGameOverState, false, false);
                }
                else if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
                {
                    // In cooperative play, having anything available reports running right away,
                    // which lets HandleGameOverState revert a stored MPCannotBuild.
                    return GameOverState.running;
                }
            }

            return currentGameOverState;
        }

        /// <summary>
        /// Maps a cannot-build result to a state by mode and stored state. Challenge has no branch
        /// and falls through unchanged, and canBuild true only matters in cooperative play.
        /// </summary>
        private static GameOverState GetGameOverStateOnCannotBuild(NetworkPlayer localPlayer, GameOverState currentGameOverState, bool canBuild, bool possibleToSelectBuildingsWithGroundType)
        {
            if (!canBuild)
            {
                // Scenario maps, from running or SPWon: the reached map ranking decides between
                // lost and won, the same way GameOverMapFull does.
                if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free && Game.currentGame.currentMapInfo.IsScenarioTerra) {
                    if (currentGameOverState == GameOverState.running || currentGameOverState == GameOverState.SPWon)
                    {
                        int currentPoints = localPlayer.GetCurrentPoints();
                        MapRankingPoints mapRankingPoints = Game.currentGame.currentMapInfo.MapRankings.LastOrDefault(x => currentPoints >= x.points);
                        if (mapRankingPoints.points == 0)
                        {
                            Debug.LogFormat("!!!!!!!! YOU CANNOT BUILD ANYTHING NEW (hasSelectableDecks: {0}, possibleToSelectBuildingsWithGroundType: {1})", localPlayer.HasSelectableDecks(), possibleToSelectBuildingsWithGroundType);
                            return GameOverState.SPCannotBuildLost;
                        }
                        else
                        {
                            Debug.LogFormat("!!!!!!!! YOU WON WITH: {0}", mapRankingPoints.mapRanking.ToString());
                            return GameOverState.SPCannotBuildWon;
                        }
                    }

                } else {
                    // Free-terra maps always end as SPCannotBuildWon, whatever the stored state.
                    if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free && Game.currentGame.currentMapInfo.IsFreeTerra)
                    {
                        Debug.LogFormat("!!!!!!!! YOU CANNOT BUILD ANYTHING NEW");
                        return GameOverState.SPCannotBuildWon;
                    }
                    else if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS)
                    {
                        // Versus only leaves running; cooperative also leaves MPWon, so a team
                        // that already reached the goal can still become stuck.
                        if(currentGameOverState == GameOverState.running)
                        {
                            Debug.LogFormat("!!!!!!!! YOU CANNOT BUILD ANYTHING NEW");
                            return GameOverState.MPCannotBuild;
                        }

                    } else if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop) {
                        if (currentGameOverState == GameOverState.running || currentGameOverState == GameOverState.MPWon)
                        {
                            Debug.LogFormat("!!!!!!!! YOU CANNOT BUILD ANYTHING NEW");
                            return GameOverState.MPCannotBuild;
                        }
                    }
                }
            } else
            {
                // Cooperative players who can build again return to running from any stored state.
                if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop && currentGameOverState != GameOverState.running)
                {
                    currentGameOverState = GameOverState.running;
                    Debug.LogFormat("%% !! CANNOT BUILD REFVERTED -> {0}", currentGameOverState);
                }
            }

            return currentGameOverState;
        }

        /// <summary>
        /// Turns a completed lose objective into a state, but only from running. Challenge has no
        /// branch and keeps the stored state.
        /// </summary>
        private static GameOverState GameOverRequirement()
        {
            GameOverState currentGameOverState = Game.currentGame.localPlayer.GetGameOverState();
            if (currentGameOverState == GameOverState.running && GlobalObjectiveManager.HasCompletedLoseRequirement())
            {
                if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free)
                {
                    return GameOverState.SPLost;
                }
                else if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS)
                {
                    return GameOverState.MPGameOver;
                }
                else if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
                {
                    return GameOverState.MPGameOver;
                }
                else if (GameData.loadedData.GetCurrentGameMode() == GameMode.Sandbox)
                {
                    return GameOverState.SPLost;
                }
            }

            return currentGameOverState;
        }
        /// <summary>
        /// Pays the end-of-game XP for the current mode from the given points, then the stats
        /// reward in every mode except Sandbox. A Free map that is neither scenario nor free terra
        /// gets only the stats reward.
        /// </summary>
        public static void HandleGameOverRewards(GameOverState gameOverState, int points)
        {
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free)
            {
                if (Game.currentGame.currentMapInfo.IsScenarioTerra)
                {
                    AddRewardForCurrentMedal(points);
                }
                else if (Game.currentGame.currentMapInfo.IsFreeTerra)
                {
                    AddRewardForCurrentTier(points);
                }
            } else if (GameData.loadedData.GetCurrentGameMode() == GameMode.Challenge) {
                TryAddRewardForNewChallengeHighscore(points);

            }  else if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS) {
                AddRewardForMultiplayerVS(points);
            }  else if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop) {
                AddRewardForCurrentTier(points);
            }
            if(GameData.loadedData.GetCurrentGameMode() != GameMode.Sandbox)
            {
                AddRewardForStats();
            }
        }

        /// <summary>
        /// Pays every challenge medal above the best one reached before, with one AddReward per
        /// step; IsNewChallengeHighscore reports the earlier best through lastReachedMapRanking.
        /// Example: a new ranking with value 3 after an earlier value 1 pays the rewards for
        /// rankings 3 and 2. Nothing is paid when it is not a new highscore.
        /// </summary>
        public static void TryAddRewardForNewChallengeHighscore(int points, PlayerProfile.ThemeType themeType = PlayerProfile.ThemeType.Default)
        {
            ChallengeRanking newHighscoreRanking = GetChallengeRanking(points);
            if (GameManager.IsNewChallengeHighscore(newHighscoreRanking.mapRanking, out MapRanking lastReachedMapRanking))
            {
                for (int i = (int)newHighscoreRanking.mapRanking; i > (int)lastReachedMapRanking; i--)
                {
                    int xpRewardByMapRanking = GameManager.GetChallengeRewardByRanking((MapRanking)i);
                    receivedMedalXp += xpRewardByMapRanking;
                    AddReward(xpRewardByMapRanking, themeType);
                }
            }
        }

        /// <summary>
        /// Periodic challenges grade points through the periodic challenge and echo the points
        /// back. Fixed challenges scan the ranking list from the end and return the first entry
        /// whose threshold is met.
        /// </summary>
        private static ChallengeRanking GetChallengeRanking(int points)
        {
            if (GameData.loadedData.IsPeriodicChallenge)
            {
                return new ChallengeRanking()
                {
                    mapRanking = GameData.loadedData.PeriodicChallenge.GetMapRanking(points),
                    points = points
                };
            }
            else
            {
                var ranks = GameData.loadedData.challengeData.rankings;
                for (int i = ranks.Count - 1; i >= 0; i--)
                {
                    if (points >= ranks[i].points)
                    {
                        return ranks[i];
                    }
                }
            }
            // When no threshold is met, a default-constructed ranking is returned.
            return new ChallengeRanking();
        }

        /// <summary>
        /// Looks up the reached tier's configured reward and scales it by the map multiplier:
        /// Reward 200 with multiplier 2 gives 400, and the int cast drops any fraction. A tier
        /// missing from the configuration still calls AddReward with 0, while TierType.None pays
        /// nothing.
        /// </summary>
        public static void AddRewardForCurrentTier(int points, PlayerProfile.ThemeType themeType = PlayerProfile.ThemeType.Default)
        {
            MapTier lastTier = Game.currentGame.currentMapInfo.GetCurrentReachedTierFromPoints(points);
            if (lastTier.tierType != TierType.None)
            {
                Tier tier = Configurations._configs.tiers.GetTierByType(lastTier.tierType);
                int rewardXp = 0;
                if (tier != null)
                {
                    rewardXp = (int)(tier.Reward * Game.currentGame.currentMapInfo.MapTierRewardMultiplier);
                }
                AddReward(rewardXp, themeType);
            }
        }

        /// <summary>
        /// The map converts the points to a ranking, then the ranking to XP.
        /// </summary>
        public static void AddRewardForCurrentMedal(int points, PlayerProfile.ThemeType themeType = PlayerProfile.ThemeType.Default)
        {
            MapRanking lastMedal = Game.currentGame.currentMapInfo.GetMapRakingFromPoints(points);
            AddReward(Game.currentGame.currentMapInfo.GetXpFromMapRanking(lastMedal), themeType);
        }

        /// <summary>
        /// Scales the base reward by the share of the goal reached: 150 points of a 300 goal with
        /// base 100 gives 50 XP, and 600 points gives 200 since nothing caps the ratio. The float
        /// division keeps the fraction until the int cast truncates it.
        /// </summary>
        public static void AddRewardForMultiplayerVS(int points, PlayerProfile.ThemeType themeType = PlayerProfile.ThemeType.Default)
        {
            int baseReward = Game.currentGame.currentMapInfo.MultiplayerVSBaseReward;
            int mapGoal = GameData.loadedData.GetMultiplayerMapGoal();
            AddReward((int)((float)points / mapGoal * baseReward), themeType);
        }

        /// <summary>
        /// Same formula as AddRewardForMultiplayerVS but without paying; themeType is not used.
        /// </summary>
        public static int GetRewardForMultiplayerVS(int points, PlayerProfile.ThemeType themeType = PlayerProfile.ThemeType.Default)
        {
            int baseReward = Game.currentGame.currentMapInfo.MultiplayerVSBaseReward;
            int mapGoal = GameData.loadedData.GetMultiplayerMapGoal();
            return (int)((float)points / mapGoal * baseReward);
        }

        /// <summary>
        /// Sums each configured stat count times its XP and pays the total as one reward: 4 of one
        /// stat at 10 XP plus 2 of another at 25 XP gives 90.
        /// </summary>
        public static void AddRewardForStats(PlayerProfile.ThemeType themeType = PlayerProfile.ThemeType.Default)
        {
            int rewardXp = 0;
            RewardXP[] rewardXPs = Configurations._configs.rewardXPs.GetAllRewards();
            GameStats gameStats = Game.currentGame.localPlayer.GetGameStats();
            for (int i = 0; i < rewardXPs.Length; i++)
            {
                rewardXp += gameStats.GetStatByType(rewardXPs[i].gameStatType) * rewardXPs[i].xp;
            }
            AddReward(rewardXp, themeType);
        }

        /// <summary>
        /// Every reward path ends here: xp is added to receivedXp and to the profile's experience
        /// for themeType, which is Default unless given.
        /// </summary>
        public static void AddReward(int xp, PlayerProfile.ThemeType themeType = PlayerProfile.ThemeType.Default)
        {
            Debug.LogFormat("GAME OVER: AddReward: {0} XP", xp);
            receivedXp += xp;
            MetaProgression.GetPlayerProfileData().AddThemeExperience(xp, themeType);
        }

        /// <summary>
        /// Takes the profile's current theme experience as startXp and zeroes both counters, so the
        /// counters then hold only rewards paid since this call.
        /// </summary>
        public static void ResetXp(PlayerProfile.ThemeType themeType = PlayerProfile.ThemeType.Default)
        {
            startXp = MetaProgression.GetPlayerProfileData().GetThemeExperience(themeType);
            Debug.LogFormat("GAME OVER: ResetXp - START XP: {0}", startXp);
            receivedXp = 0;
            receivedMedalXp = 0;
        }
    }
}
