/*
 * Handles a player's map actions (merged buildings, extras, markers, pings), turn changes,
 * game-over state and points. Most client methods first change the local GameData.loadedData, then
 * pass the same data with the player's id to the matching Cmd method. Two server methods rebuild
 * this player's TurnData. TurnDataChanged then reacts on each instance by updating the game menu,
 * and for the local player by starting or ending the turn in Game.currentGame.
 */
using System.Collections.Generic;
using Mirror;
using MyBox;
using SelviNia.Audio;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.UI;
using Unity.Collections;
using UnityEngine;

namespace SelviNia.Networking
{
    public partial class NetworkPlayer : NetworkBehaviour
    {
        #region MERGE
        
        /// <summary>
        /// The building goes into local GameData before the Cmd call, so this client sees it
        /// whatever the Cmd does with it. Turn flags are not touched here; the turn only ends
        /// through EndCurrentTurn.
        /// </summary>
        [Client]
        public void OnPlayerBuiltMergedBuilding(BuiltMergedBuilding builtMergedBuilding)
        {
            Debug.LogFormat("NETWORK PLAYER: OnPlayerBuiltMergedBuilding {0} [displayName = {1}, playerId = {2}]",
                builtMergedBuilding.buildingType, playerData.displayName, playerData.playerId);

            GameData.loadedData.AddBuiltMergedBuilding(builtMergedBuilding);
            CmdOnPlayerBuiltMergedBuilding(playerData.playerId, builtMergedBuilding);
            // DO NOT SET AS TURN DONE HERE - WE STILL DECIDE TO INSTANT BUY CARD
        }
        
        /// <summary>
        /// Only forwards both arguments unchanged to OnPlayerRemovedMergedBuilding.
        /// </summary>
        [Client]
        public void RemoveBuiltMergedBuilding(BuiltMergedBuilding builtMergedBuilding, bool byDemolition)
        {
            OnPlayerRemovedMergedBuilding(builtMergedBuilding, byDemolition);
        }
        
        [Client]
        public void OnPlayerRemovedMergedBuilding(BuiltMergedBuilding builtMergedBuilding, bool byDemolition)
        {
            Debug.LogFormat("NETWORK PLAYER: OnPlayerRemovedBuilding {0} by demolition: {1} [displayName = {2}, playerId = {3}]",
                builtMergedBuilding.buildingType, byDemolition, playerData.displayName, playerData.playerId);

            // byDemolition is only logged and passed to the Cmd; the local removal is the same in
            // both cases.
            GameData.loadedData.RemoveBuiltMergedBuilding(builtMergedBuilding);
            CmdOnPlayerRemovedMergedBuilding(playerData.playerId, builtMergedBuilding, byDemolition);
        }
        
        #endregion
        
        #region EXTRA
        
        /// <summary>
        /// Same pattern as merged buildings: store the extra locally, then pass it to the Cmd with
        /// the player's id.
        /// </summary>
        [Client]
        public void OnPlayerBuiltExtra(BuiltExtra builtExtra)
        {
            Debug.LogFormat("NETWORK PLAYER: OnPlayerBuiltExtra {0} at {1} [displayName = {2}, playerId = {3}]",
                builtExtra.extraType, builtExtra.coordinates, playerData.displayName, playerData.playerId);
    
            GameData.loadedData.AddBuiltExtra(builtExtra);
            CmdOnPlayerBuiltExtra(playerData.playerId, builtExtra);
            // DO NOT SET AS TURN DONE HERE - WE STILL DECIDE TO INSTANT BUY CARD
        }
        
        /// <summary>
        /// Only forwards to OnPlayerRemovedExtra.
        /// </summary>
        [Client]
        public void RemoveBuiltExtra(BuiltExtra builtExtra)
        {
            OnPlayerRemovedExtra(builtExtra);
        }
        
        [Client]
        public void OnPlayerRemovedExtra(BuiltExtra builtExtra)
        {
            Debug.LogFormat("NETWORK PLAYER: OnPlayerRemovedExtra {0} [displayName = {1}, playerId = {2}]",
                builtExtra.extraType, playerData.displayName, playerData.playerId);

            // The local removal comes first, so the Cmd is reached even if the local data held no
            // matching extra.
            GameData.loadedData.RemoveBuiltExtra(builtExtra);
            CmdOnPlayerRemovedExtra(playerData.playerId, builtExtra);
        }
        
        #endregion
        
        #region MARKERS
        
        /// <summary>
        /// A marker of type None is dropped before logging. A Remove marker erases whatever marker
        /// sits on its cell and is never stored itself. Outside MultiplayerCoop the change stays
        /// local and no Cmd is called.
        /// </summary>
        [Client]
        public void OnPlayerPlacedMarker(PlacedMapMarker placedMarker)
        {
            if (placedMarker.markerType == MapMarkerType.None) return;
            Debug.LogFormat("NETWORK PLAYER: OnPlayerPlacedMarker {0} at {1} [displayName = {2}, playerId = {3}]",
                placedMarker.markerType, placedMarker.coordinates, playerData.displayName, playerData.playerId);

            if (placedMarker.markerType == MapMarkerType.Remove)
            {
                // The lookup returns a nullable. A null result, or a stored marker of type None,
                // means there is nothing to erase on that cell.
                PlacedMapMarker? oppositeMarker = GameData.loadedData.placedMarkers.GetByHexCellCoordinates(placedMarker.coordinates);
                if (oppositeMarker != null && oppositeMarker.Value.markerType != MapMarkerType.None)
                {
                    GameData.loadedData.RemovePlacedMarker(oppositeMarker.Value);
                }
            }
            else
            {
                // Any other type is added as given. Example: a marker at (2,3) is stored, and a
                // later Remove at (2,3) removes it through the branch above.
                GameData.loadedData.AddPlacedMarker(placedMarker);
            }

            if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
                CmdOnPlayerPlacedMarker(playerData.playerId, placedMarker);
        }
        
        /// <summary>
        /// Remove markers are never stored, so there is nothing to delete locally for them. They
        /// are still passed to the Cmd in coop mode.
        /// </summary>
        [Client]
        public void OnPlayerRemovedPlacedMarker(PlacedMapMarker placedMarker)
        {
            if (placedMarker.markerType == MapMarkerType.None) return;
            Debug.LogFormat("NETWORK PLAYER: OnPlayerRemovedPlacedMarker {0} at {1} [displayName = {2}, playerId = {3}]",
                placedMarker.markerType, placedMarker.coordinates, playerData.displayName, playerData.playerId);

            if (placedMarker.markerType != MapMarkerType.Remove)
            {
                GameData.loadedData.RemovePlacedMarker(placedMarker);
            }
            
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
                CmdOnPlayerRemovedPlacedMarker(playerData.playerId, placedMarker);
        }
        
        #endregion
        
        /// <summary>
        /// A ping changes no local data; it is only logged and passed on with the coordinates.
        /// </summary>
        [Client]
        public void OnPlayerPinged(HexCoordinates coordinates)
        {
            Debug.LogFormat("NETWORK PLAYER: OnPlayerPinged at {0} [displayName = {1}, playerId = {2}]",
                coordinates, playerData.displayName, playerData.playerId);
            
            CmdOnPlayerPinged(playerData.playerId, coordinates);
        }
        
        /// <summary>
        /// Without the turn, this only logs. With it, the flag is reset before the Cmd so the next
        /// turn starts with the deck-or-extra choice open again.
        /// </summary>
        [Client]
        public void EndCurrentTurn()
        {
            Debug.LogFormat("NETWORK PLAYER: EndCurrentTurn [displayName = {0}, playerId = {1}]",
                playerData.displayName, playerData.playerId);

            if (HasTurn)
            {
                choseDeckOrExtraThisTurn = false;
                CmdEndCurrentTurn();
            }
        }

        /// <summary>
        /// Repeating the current state does nothing but log. A new state is set on this object, in
        /// GameData and in the UI, in that order, and is only passed to the Cmd in multiplayer
        /// modes.
        /// </summary>
        [Client]
        public void SetGameOverState(GameOverState gameOver)
        {
            Debug.LogFormat("NETWORK PLAYER: SetGameOverState {0} [displayName = {1}, playerId = {2}]", gameOver,
                playerData.displayName, playerData.playerId);

            if (gameOverState != gameOver)
            {
                gameOverState = gameOver;
                GameData.loadedData.SetGameOverState(gameOver); // set local data too

                Game.currentGame.SetLocalPlayerGameOverState(gameOver); // show UI
                
                if (GameData.loadedData.IsCurrentGameModeMultiplayer())
                    CmdSetGameOverState(playerData.playerId, gameOver);
            }
        }

        /// <summary>
        /// Rebuilds turnData with false as the first argument. turn, isLastTurn and
        /// checkGameOverStateAtStart are copied, and the current overallTurn is passed in both
        /// overall-turn positions.
        /// </summary>
        [Server]
        public void EndCurrentTurnOnServer()
        {
            NetworkturnData = new TurnData(false, turnData.turn, turnData.overallTurn, turnData.overallTurn, turnData.isLastTurn, turnData.checkGameOverStateAtStart);
        }
        
        /// <summary>
        /// Both flags are true if any connected player meets the condition. In MultiplayerVS that
        /// means a win, or points at or above the map goal (e.g. goal 100, a player at 100). In
        /// MultiplayerCoop it means a full map or being unable to build. The turn counts are traced
        /// in the next comment.
        /// </summary>
        [Server]
        public void StartNextTurnOnServer(TurnData prevPlayerTurnData)
        {
            bool isAnyoneLastTurn = false;
            bool iAnyoneWannaStopDueToImpossible = false;
            foreach (var player in NetworkManager._networkManager.connectedPlayers)
            {
                if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS)
                {
                    if (player.hasWonMultiplayer || player.playerData.points >= GameData.loadedData.GetMultiplayerMapGoal())
                    {
                        isAnyoneLastTurn = true;
                    }
                }

                if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerCoop)
                {
                    if (player.isMapFullMultiplayer || player.cannotBuildMultiplayer)
                    {
                        iAnyoneWannaStopDueToImpossible = true;
                    }
                }
            }
            
            // turn counts only this player's turns, while the overall count follows the previous
            // player's. Example: this player's turn 3 and the previous player's overallTurn 7 give
            // turn 4 and overallTurn 8, and this player's old overallTurn is passed as the
            // previous value.
            NetworkturnData = new TurnData(true, turnData.turn + 1, prevPlayerTurnData.overallTurn + 1, turnData.overallTurn, isAnyoneLastTurn, iAnyoneWannaStopDueToImpossible);
        }

        /// <summary>
        /// Receives the old and new TurnData. Every instance updates the menu's current player, but
        /// only the local player's instance starts or ends its turn in Game.
        /// </summary>
        private void TurnDataChanged(TurnData oldTurnData, TurnData newTurnData)
        {
            Debug.LogFormat("NETWORK PLAYER: TurnDataChanged - hasTurn: {0}, turn: {1}, someoneWon: {2} [displayName = {3}, playerId = {4}]",
                newTurnData.hasTurn, newTurnData.turn, newTurnData.isLastTurn, playerData.displayName, playerData.playerId);

            if (newTurnData.hasTurn)
            {
                Game.currentGame.gameMenu.SetPlayersTurn(playerData.playerId);
                if (isLocalPlayer)
                    Game.currentGame.StartLocalPlayerNextTurn(newTurnData.overallTurn, newTurnData.lastOverallTurn, newTurnData.isLastTurn, newTurnData.checkGameOverStateAtStart);
            }
            else
            {
                if (isLocalPlayer)
                {
                    Game.currentGame.EndLocalPlayerTurn();
                    
                    // In MultiplayerVS, a local player who has already won loses the multiplayer
                    // components once the turn ends.
                    if (GameData.loadedData.GetCurrentGameMode() == GameMode.MultiplayerVS && hasWonMultiplayer)
                    {
                        Game.currentGame.DisableMultiplayerComponents();
                    }
                }
            }
        }

        /// <summary>
        /// Stores the three values and notifies onPointsChanged listeners, which may be null,
        /// before the Cmd call, so local listeners react first. CmdUpdatePoints receives this
        /// player object along with the values.
        /// </summary>
        [Client]
        public void UpdatePoints(int currentPoints, int previousDeckThreshhold, int currentDeckThreshhold)
        {
            Debug.LogFormat("NETWORK PLAYER: UpdatePoints [displayName = {0}, playerId = {1}]", playerData.displayName,
                playerData.playerId);
            
            this.currentPoints = currentPoints;
            this.previousDeckThreshhold = previousDeckThreshhold;
            this.currentDeckThreshhold = currentDeckThreshhold;
            onPointsChanged?.Invoke(this, currentPoints, previousDeckThreshhold, currentDeckThreshhold);
            
            CmdUpdatePoints(this, currentPoints, previousDeckThreshhold, currentDeckThreshhold);
        }
    }
}
