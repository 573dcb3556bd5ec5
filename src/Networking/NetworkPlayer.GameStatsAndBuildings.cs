/*
 * Client-side bookkeeping for one networked player's end-of-game statistics and built buildings,
 * plus syncing of player progression data with the server. Each counter list in gameStats is keyed
 * by a type: an add bumps the matching entry's count or appends one with count 1, and a remove
 * decrements it or drops the entry when it would reach zero. Every [Client] method first checks
 * NetworkClient.active and otherwise returns with a warning. Placing, removing and upgrading a
 * building first update the local GameData.loadedData and then notify the server through a Cmd
 * call carrying the player's id. Progression changes are found locally by comparing freshly
 * computed levels, decks and selectable cards with playerGameData, and the result is pushed to the
 * server as a whole new PlayerGameData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using SelviNia.Audio;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Objectives;
using SelviNia.UI;
using SelviNia.Utilities;
using UnityEngine;

#pragma warning disable 0618

namespace SelviNia.Networking
{
    public partial class NetworkPlayer : NetworkBehaviour
    {     
        /// <summary>
        /// Reverses one building placement across three stat lists: the per-type building entry,
        /// the quality bucket the points fell into, and the points total of the building's main
        /// deck. The building config is looked up once up front because the quality and deck steps
        /// need it even when no built-building entry exists for the type.
        /// </summary>
        [Client]
        public void RemoveGameStats(BuildingType buildingType, int points)
        {
            // Runtime guard repeated in every [Client] method here: without an active client it
            // logs the method name and returns, so gameStats is left untouched.
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void SelviNia.Networking.NetworkPlayer::RemoveGameStats(SelviNia.Configs.BuildingType,System.Int32)' called when client was not active");
                return;
            }

            Building building = Configurations._configs.buildings.GetBuildingByType(buildingType);
            int buildingIndex =
                gameStats.builtBuildings.FindIndex(buildingStats => buildingStats.buildingType == buildingType);
            if (buildingIndex > -1)
            {
                BuildingCount buildingCount = gameStats.builtBuildings[buildingIndex];
                // Example: count 3, overallPoints 30, highestPoints 12, prevHighestPoints 10,
                // removing 12 points gives count 2, overallPoints 18, highestPoints 10,
                // prevHighestPoints 0. When count is 1 the whole entry is dropped instead, so no
                // entry is left with count 0.
                if (buildingCount.count > 1)
                {
                    buildingCount.count -= 1;
                    buildingCount.overallPoints -= points;
                    // Entries are copied into a local, changed, then stored back at the same
                    // index, so the change reaches the list even when entries are value types; the
                    // later store after the highest-points check is the one that also carries that
                    // update.
                    gameStats.builtBuildings[buildingIndex] = buildingCount;
                    // Only one earlier value is kept, so after it is restored the previous-highest
                    // slot is 0. A second removal of the new highest can then only fall back to 0.
                    if (points == buildingCount.highestPoints)
                    {
                        buildingCount.highestPoints = buildingCount.prevHighestPoints;
                        buildingCount.prevHighestPoints = 0;
                    }
                    gameStats.builtBuildings[buildingIndex] = buildingCount;
                }
                else
                {
                    gameStats.builtBuildings.RemoveAt(buildingIndex);
                }
            }
            
            int buildingPoints = building.QualityPoints;
            // The removed points are graded against the building's QualityPoints from config to
            // find which quality bucket this placement counted toward. That bucket loses one, or
            // is removed when it held 1.
            PointsQuality quality = Configurations._configs.buildings.GetPointsQuality(points, buildingPoints);
            int qualityIndex = gameStats.buildingQualities.FindIndex(qualityStats => qualityStats.quality == quality);
            if (qualityIndex > -1)
            {
                BuildingQuality qualityStats = gameStats.buildingQualities[qualityIndex];
                if (qualityStats.count > 1)
                {
                    qualityStats.count--;
                    gameStats.buildingQualities[qualityIndex] = qualityStats;
                }
                else
                {
                    gameStats.buildingQualities.RemoveAt(qualityIndex);
                }
            }

            // The deck entry matched is the building's MainBuildingInDeck. Its count is left alone
            // and only overallPoints changes.
            int deckIndex = gameStats.drawnDecks.FindIndex(deckStats => deckStats.deckType == building.MainBuildingInDeck);
            if (deckIndex > -1)
            {
                DeckCount deckCount = gameStats.drawnDecks[deckIndex];
                // Example: overallPoints 15 and points 5 leaves 10. overallPoints 5 with points 5
                // or more removes the deck entry outright, so this step never leaves zero or
                // negative points behind.
                if (deckCount.overallPoints > points)
                {
                    deckCount.overallPoints -= points;
                    gameStats.drawnDecks[deckIndex] = deckCount;
                }
                else
                {
                    gameStats.drawnDecks.RemoveAt(deckIndex);
                }
            }
        }
        
        /// <summary>
        /// Counts one more merged building of this type. The first one of a type appends a new
        /// entry with count 1, so later lookups find it by buildingType.
        /// </summary>
        [Client]
        public void AddGameStats(MergedBuildingType mergedBuildingType)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void SelviNia.Networking.NetworkPlayer::AddGameStats(SelviNia.Configs.MergedBuildingType)' called when client was not active");
                return;
            }
            
            int mergedBuildingIndex = gameStats.builtMergedBuildings.FindIndex(mergedBuildingStats =>
                mergedBuildingStats.buildingType == mergedBuildingType);
            if (mergedBuildingIndex > -1)
            {
                MergedBuildingCount mergedBuildingCount = gameStats.builtMergedBuildings[mergedBuildingIndex];
                mergedBuildingCount.count++;
                gameStats.builtMergedBuildings[mergedBuildingIndex] = mergedBuildingCount;
            }
            else
            {
                gameStats.builtMergedBuildings.Add(new MergedBuildingCount{buildingType = mergedBuildingType, count = 1});
            }
        }

        /// <summary>
        /// Undo of the merged-building add: decrements the count, or drops the entry when it holds
        /// 1. A type with no entry is ignored, so an extra remove cannot drive counts below 1.
        /// </summary>
        [Client]
        public void RemoveGameStats(MergedBuildingType mergedBuildingType)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void SelviNia.Networking.NetworkPlayer::RemoveGameStats(SelviNia.Configs.MergedBuildingType)' called when client was not active");
                return;
            }
            
            int mergedBuildingIndex = gameStats.builtMergedBuildings.FindIndex(mergedBuildingStats =>
                mergedBuildingStats.buildingType == mergedBuildingType);
            if (mergedBuildingIndex > -1)
            {
                MergedBuildingCount mergedBuildingCount = gameStats.builtMergedBuildings[mergedBuildingIndex];
                if (mergedBuildingCount.count > 1)
                {
                    mergedBuildingCount.count--;
                    gameStats.builtMergedBuildings[mergedBuildingIndex] = mergedBuildingCount;
                }
                else
                {
                    gameStats.builtMergedBuildings.RemoveAt(mergedBuildingIndex);
                }
            }
        }
        
        /// <summary>
        /// Same count-or-append pattern, keyed by the extra card type.
        /// </summary>
        [Client]
        public void AddGameStats(ExtraCardType extraType)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void SelviNia.Networking.NetworkPlayer::AddGameStats(SelviNia.Configs.ExtraCardType)' called when client was not active");
                return;
            }
            
            int extraIndex = gameStats.builtExtras.FindIndex(extraStats =>
                extraStats.extraType == extraType);
            if (extraIndex > -1)
            {
                ExtraCount extraCount = gameStats.builtExtras[extraIndex];
                extraCount.count++;
                gameStats.builtExtras[extraIndex] = extraCount;
            }
            else
            {
                gameStats.builtExtras.Add(new ExtraCount{extraType = extraType, count = 1});
            }
        }
        
        /// <summary>
        /// Decrements the extra entry and removes it at count 1, so stored counts stay at 1 or
        /// above. A type with no entry does nothing.
        /// </summary>
        [Client]
        public void RemoveGameStats(ExtraCardType extraType)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void SelviNia.Networking.NetworkPlayer::RemoveGameStats(SelviNia.Configs.ExtraCardType)' called when client was not active");
                return;
            }
            
            int extraIndex = gameStats.builtExtras.FindIndex(extraStats =>
                extraStats.extraType == extraType);
            if (extraIndex > -1)
            {
                ExtraCount extraCount = gameStats.builtExtras[extraIndex];
                if (extraCount.count > 1)
                {
                    extraCount.count--;
                    gameStats.builtExtras[extraIndex] = extraCount;
                }
                else
                {
                    gameStats.builtExtras.RemoveAt(extraIndex);
                }
            }
        }
        
        /// <summary>
        /// Each call adds one draw for the deck, appending a new entry with count 1 on first use.
        /// Only count is touched here; overallPoints is left as it is.
        /// </summary>
        [Client]
        public void AddGameStats(DeckType drawnDeck)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void SelviNia.Networking.NetworkPlayer::AddGameStats(SelviNia.Configs.DeckType)' called when client was not active");
                return;
            }

            int deckIndex = gameStats.drawnDecks.FindIndex(deckStats => deckStats.deckType == drawnDeck);
            if (deckIndex > -1)
            {
                DeckCount deckCount = gameStats.drawnDecks[deckIndex];
                deckCount.count++;
                gameStats.drawnDecks[deckIndex] = deckCount;
            }
            else
            {
                gameStats.drawnDecks.Add(new DeckCount{deckType = drawnDeck, count = 1});
            }
        }

        /// <summary>
        /// Adds the given time to the running playTime total. The value is added as given, with no
        /// check on its sign.
        /// </summary>
        [Client]
        public void AddGameStats(float additionalTime)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void SelviNia.Networking.NetworkPlayer::AddGameStats(System.Single)' called when client was not active");
                return;
            }

            gameStats.playTime += additionalTime;
        }
        
        /// <summary>
        /// Counts destroyed hex cell features per kind, appending an entry with count 1 the first
        /// time a kind is seen.
        /// </summary>
        [Client]
        public void AddGameStats(HexCellFeature destroyedHexCellFeature)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void SelviNia.Networking.NetworkPlayer::AddGameStats(SelviNia.Configs.HexCellFeature)' called when client was not active");
                return;
            }
            
            int destroyedHexCellFeatureIndex = gameStats.destroyedFeatures.FindIndex(feature => feature.featureType == destroyedHexCellFeature);
            if (destroyedHexCellFeatureIndex > -1)
            {
                DestroyedFeatureCount destroyedFeatureCount = gameStats.destroyedFeatures[destroyedHexCellFeatureIndex];
                destroyedFeatureCount.count++;
                gameStats.destroyedFeatures[destroyedHexCellFeatureIndex] = destroyedFeatureCount;
            }
            else
            {
                gameStats.destroyedFeatures.Add(new DestroyedFeatureCount{featureType = destroyedHexCellFeature, count = 1});
            }
        }

        /// <summary>
        /// Undo of a destroyed feature: decrement, or drop the entry at count 1. A kind with no
        /// entry is ignored.
        /// </summary>
        [Client]
        public void RemoveGameStats(HexCellFeature destroyedHexCellFeature)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void SelviNia.Networking.NetworkPlayer::RemoveGameStats(SelviNia.Configs.HexCellFeature)' called when client was not active");
                return;
            }
            
            int destroyedHexCellFeatureIndex = gameStats.destroyedFeatures.FindIndex(feature => feature.featureType == destroyedHexCellFeature);
            if (destroyedHexCellFeatureIndex > -1)
            {
                DestroyedFeatureCount destroyedFeatureCount = gameStats.destroyedFeatures[destroyedHexCellFeatureIndex];
                if (destroyedFeatureCount.count > 1)
                {
                    destroyedFeatureCount.count--;
                    gameStats.destroyedFeatures[destroyedHexCellFeatureIndex] = destroyedFeatureCount;
                }
                else
                {
                    gameStats.destroyedFeatures.RemoveAt(destroyedHexCellFeatureIndex);
                }
            }
        }

        /// <summary>
        /// This single-argument BuildingType overload counts demolitions in demolishedBuildings.
        /// The two-argument overload with points is the one AddBuiltBuilding and UpgradeBuilding
        /// call, so the argument count decides which list changes.
        /// </summary>
        [Client]
        public void AddGameStats(BuildingType demolishedBuildingType)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void SelviNia.Networking.NetworkPlayer::AddGameStats(SelviNia.Configs.BuildingType)' called when client was not active");
                return;
            }
            
            int buildingIndex = gameStats.demolishedBuildings.FindIndex(building => building.buildingType == demolishedBuildingType);
            if (buildingIndex > -1)
            {
                DemolishedBuildingCount countFromBuilding = gameStats.demolishedBuildings[buildingIndex];
                countFromBuilding.count++;
                gameStats.demolishedBuildings[buildingIndex] = countFromBuilding;
            }
            else
            {
                gameStats.demolishedBuildings.Add(new DemolishedBuildingCount{buildingType = demolishedBuildingType, count = 1});
            }
        }

        /// <summary>
        /// Undo of a demolition count, with the same drop-at-1 rule. Note that the two-argument
        /// RemoveGameStats works on builtBuildings instead.
        /// </summary>
        [Client]
        public void RemoveGameStats(BuildingType demolishedBuildingType)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void SelviNia.Networking.NetworkPlayer::RemoveGameStats(SelviNia.Configs.BuildingType)' called when client was not active");
                return;
            }
            
            int buildingIndex = gameStats.demolishedBuildings.FindIndex(building => building.buildingType == demolishedBuildingType);
            if (buildingIndex > -1)
            {
                DemolishedBuildingCount countFromBuilding = gameStats.demolishedBuildings[buildingIndex];
                if (countFromBuilding.count > 1)
                {
                    countFromBuilding.count--;
                    gameStats.demolishedBuildings[buildingIndex] = countFromBuilding;
                }
                else
                {
                    gameStats.demolishedBuildings.RemoveAt(buildingIndex);
                }
            }
        }

        /// <summary>
        /// Keeps a running maximum: values 3 then 2 leave 3, and a later 5 raises it to 5. A value
        /// equal to the stored one changes nothing.
        /// </summary>
        [Client]
        public void AddGameStatsHighestMedal(int value)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void SelviNia.Networking.NetworkPlayer::AddGameStatsHighestMedal(System.Int32)' called when client was not active");
                return;
            }
            
            if (value > gameStats.highestMedalValue)
            {
                gameStats.highestMedalValue = value;
            }
        }

        #region PlayerGameData

        /// <summary>
        /// Reacts to a change in player progression data. Nothing happens outside cooperative
        /// multiplayer.
        /// </summary>
        private void PlayerGameDataChanged(PlayerGameData oldGameData, PlayerGameData newGameData)
        {
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
            {
                // SequenceEqual is order-sensitive, so the same decks in another order also count
                // as a change and refresh the menu for this player id.
                if (!oldGameData.unlockedDecks.SequenceEqual(newGameData.unlockedDecks))
                {
                    Game.currentGame.gameMenu.SetPlayerDecks(this.playerData.playerId, newGameData.unlockedDecks);
                }
            
                // Only the local player's menu is updated. The all-time highest level must have
                // changed and must now exceed the current level, and a running Game.currentGame is
                // required before any menu call.
                if (isLocalPlayer && oldGameData.overallHighestPlayerLevel != newGameData.overallHighestPlayerLevel && newGameData.overallHighestPlayerLevel > GetCurrentLevel())
                {
                    if (Game.currentGame)
                    {
                        // Remaining deck selections are recomputed from the current points. At
                        // zero or below, the new-deck selection is hidden, and then the game
                        // re-evaluates its game-over and coop state.
                        int leftSelections = GetNumberOfLeftDeckSelections(GetCurrentPoints());
                        Game.currentGame.gameMenu.SetLeftDeckSelections(leftSelections);
                        if (leftSelections <= 0)
                        {
                            Game.currentGame.gameMenu.HideNewDeckSelection();
                        }
                        Game.currentGame.CheckGameOverAndCoopState();
                    }
                }
            }
        }

        /// <summary>
        /// Only the local player computes its progression here. A new PlayerGameData is sent only
        /// when level, keep level, unlocked decks, selectable buildings or selectable extras differ
        /// from the stored data, so unchanged data is never sent.
        /// </summary>
        public void CheckUpdatePlayerGameData()
        {
            if (isLocalPlayer)
            {
                int currentRuleLevel = GetCurrentLevel();
                int currentKeepLevel = GetCurrentKeepLevel();
                List<DeckType> currentUnlockedDecks = GetUnlockedDecks();
                List<BuildingStack> currentSelectableBuildings = GetCurrentSelectableBuildings();
                List<CardStack> currentSelectableExtras = GetCurrentSelectableExtraCards();
                if (currentRuleLevel != playerGameData.playerLevel || currentKeepLevel != playerGameData.keepLevel || !currentUnlockedDecks.SequenceEqual(playerGameData.unlockedDecks) || !currentSelectableBuildings.SequenceEqual(playerGameData.currentBuildings) || !currentSelectableExtras.SequenceEqual(playerGameData.currentExtras))
                {
                    // The overall highest player and keep levels are copied over unchanged from
                    // the stored data. Only the current values come from the fresh computation.
                    PlayerGameData newPlayerGameData = new PlayerGameData(currentRuleLevel, playerGameData.overallHighestPlayerLevel, currentKeepLevel, playerGameData.overallHighestKeepLevel, currentUnlockedDecks, currentSelectableBuildings, currentSelectableExtras);
                    OnPlayerGameDataChanged(newPlayerGameData);
                }
            }
        }

        /// <summary>
        /// Forwards the whole data object to the server command. Nothing changes locally in this
        /// method.
        /// </summary>
        public void OnPlayerGameDataChanged(PlayerGameData playerGameData)
        {
            CmdOnPlayerGameDataChanged(playerGameData);
        }

        #endregion

        private void PlayerTitleIDChanged(String oldPlayerTitleID, String newPlayerTitleID)
        {
            if (isLocalPlayer)
            {

            }
        }

        private void HostMetaUnlockIDsChanged(List<ObjectiveData> oldMetaUnlockIDsChanged, List<ObjectiveData> newMetaUnlockIDsChanged)
        {
            if (isLocalPlayer)
            {
            }
        }

        /// <summary>
        /// Only the host sends its meta-unlocked objectives to the server. On other clients the
        /// call returns without sending anything.
        /// </summary>
        [Client]
        public void UpdateHostMetaUnlockIDs(List<ObjectiveData> metaUnlockedObjectives)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void SelviNia.Networking.NetworkPlayer::UpdateHostMetaUnlockIDs(System.Collections.Generic.List`1<SelviNia.Objectives.ObjectiveData>)' called when client was not active");
                return;
            }

            if (GetPlayerIsHost())
            {
                CmdUpdateHostMetaUnlockIDs(metaUnlockedObjectives);
            }
        }
        
        /// <summary>
        /// Returns the stored list itself, not a copy, so a caller that modifies it changes this
        /// player's list.
        /// </summary>
        public List<ObjectiveData> GetHostMetaUnlockIDs()
        {
            return hostMetaUnlockedObjectives;
        }

        #region Game Data
        // keep track of all built buildings for the game end stats

        [Client]
        public void AddBuiltBuilding(BuiltBuilding builtBuilding, bool reduceCurrentSelectableCount = true, bool addToStats = true)
        {
            // Steps run in a fixed order: take one from the selectable stack, record the type and
            // points in gameStats, then update local game data and notify the server. Either of
            // the first two steps can be turned off with its flag, and the local and server
            // updates still happen.
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void SelviNia.Networking.NetworkPlayer::AddBuiltBuilding(SelviNia.Gameplay.BuiltBuilding,System.Boolean,System.Boolean)' called when client was not active");
                return;
            }

            if (reduceCurrentSelectableCount)
            {
                ReduceCurrentSelectableBuilding(builtBuilding.buildingType, 1);
            }
            if (addToStats)
            {
                AddGameStats(builtBuilding.buildingType, builtBuilding.points);
            }
            
            OnPlayerBuiltBuilding(builtBuilding);
        }

        [Client]
        public void OnPlayerBuiltBuilding(BuiltBuilding builtBuilding)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void SelviNia.Networking.NetworkPlayer::OnPlayerBuiltBuilding(SelviNia.Gameplay.BuiltBuilding)' called when client was not active");
                return;
            }

            // Logs type, display name and id so each placement can be traced per player in the
            // console.
            Debug.LogFormat("NETWORK PLAYER: OnBuiltBuilding {0} [playerName = {1}, playerId = {2}]", builtBuilding.buildingType, playerData.displayName, playerData.playerId);
            // The local record is updated without waiting for the server, and only then is the
            // command sent.
            GameData.loadedData.AddBuiltBuilding(builtBuilding);
            
            // notify the server
            CmdOnPlayerBuiltBuilding(playerData.playerId, builtBuilding);
        }

        /// <summary>
        /// Removal does not touch gameStats. Only the local game data and the server are updated,
        /// and byDemolition is passed along unchanged.
        /// </summary>
        [Client]
        public void RemoveBuiltBuilding(BuiltBuilding builtBuilding, bool byDemolition)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void SelviNia.Networking.NetworkPlayer::RemoveBuiltBuilding(SelviNia.Gameplay.BuiltBuilding,System.Boolean)' called when client was not active");
                return;
            }

            OnPlayerRemovedBuilding(builtBuilding, byDemolition);
        }

        [Client]
        public void OnPlayerRemovedBuilding(BuiltBuilding builtBuilding, bool byDemolition)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void SelviNia.Networking.NetworkPlayer::OnPlayerRemovedBuilding(SelviNia.Gameplay.BuiltBuilding,System.Boolean)' called when client was not active");
                return;
            }

            Debug.LogFormat("NETWORK PLAYER: OnPlayerRemovedBuilding {0} by demolition: {1} [displayName = {2}, playerId = {3}]", builtBuilding.buildingType, byDemolition, playerData.displayName, playerData.playerId);
            // The local removal runs before the server command, in the same order as placement.
            GameData.loadedData.RemoveBuiltBuilding(builtBuilding);
            
            // notify the server
            CmdOnPlayerRemovedBuilding(playerData.playerId, builtBuilding, byDemolition);
        }

        [Client]
        public void UpgradeBuilding(BuiltBuilding oldBuilding, BuiltBuilding newBuilding)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void SelviNia.Networking.NetworkPlayer::UpgradeBuilding(SelviNia.Gameplay.BuiltBuilding,SelviNia.Gameplay.BuiltBuilding)' called when client was not active");
                return;
            }

            // Stats are added for the new building only. The old building's entry in
            // builtBuildings is not removed here.
            AddGameStats(newBuilding.buildingType, newBuilding.points);
            OnPlayerUpgradedBuilding(oldBuilding, newBuilding);
        }

        [Client]
        public void OnPlayerUpgradedBuilding(BuiltBuilding oldBuilding, BuiltBuilding newBuilding)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void SelviNia.Networking.NetworkPlayer::OnPlayerUpgradedBuilding(SelviNia.Gameplay.BuiltBuilding,SelviNia.Gameplay.BuiltBuilding)' called when client was not active");
                return;
            }

            // remove old building and add new one from readouts
            Debug.LogFormat("NETWORK PLAYER: OnPlayerReplacedBuilding {0} {1} -> {2} {3} [playerName = {4}, playerId = {5}]", oldBuilding.buildingType, oldBuilding.prefabIndex, newBuilding.buildingType, newBuilding.prefabIndex, playerData.displayName, playerData.playerId);
            // The old building is removed from local game data before the new one is added. The
            // server then receives both buildings in one command instead of a separate remove and
            // add.
            GameData.loadedData.RemoveBuiltBuilding(oldBuilding);
            GameData.loadedData.AddBuiltBuilding(newBuilding);
            
            // notify the server
            CmdOnPlayerUpgradedBuilding(playerData.playerId, oldBuilding, newBuilding);
        }
        #endregion
        
    }
}
