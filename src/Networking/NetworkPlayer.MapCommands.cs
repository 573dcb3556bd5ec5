using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Mirror;
using SelviNia.Gameplay;
using SelviNia.Configs;

namespace SelviNia.Networking
{
    // Used to sync variable for the Network Player object (a player)
    // this happens automatically (by Mirror) for any "Network Object" clients connected
    //   event handling is only triggered for NON-host clients (for example in Singleplayer / LAN mode, on the only machine)
    //   so gameplay events that are to have an effect must run through the Cmd (client -> server) and Rpc (server -> client)
    //     commands as well as their SyncVar fields (same with the calls to RebuildFromWorldData for gameplay changes)
    public partial class NetworkPlayer : NetworkBehaviour
    {
        #region RPC Code - Client -> Server (and then Server -> Client)

        #region Built Buildings
        // <c>CmdOn</c> functions run on the server (generally a host)
        [Command]
        // CmdPlaceBuilding which in turn runs RpcPlaceBuilding
        void CmdOnPlayerBuiltBuilding(string playerId, BuiltBuilding builtBuilding)
        {
            Debug.LogFormat("NETWORK PLAYER: CmdOnPlayerBuiltBuilding {0} at {1} [playerId = {2}]", builtBuilding.buildingType,
                builtBuilding.coordinates, playerId);
            foreach (NetworkPlayer connectedPlayer in NetworkManager._networkManager.connectedPlayers)
            {
                if(!string.IsNullOrEmpty(playerId) && !playerId.Equals(connectedPlayer.GetPlayerId()))
                {
                    // for all clients call the RpcOn... function (client -> server -> all clients RPC call)
                    connectedPlayer.RpcOnPlayerBuiltBuilding(playerId, builtBuilding);
                }
            }
        }

        // <c>RpcOn</c> functions run on the clients (all players)
        [ClientRpc]
        void RpcOnPlayerBuiltBuilding(string builtPlayerId, BuiltBuilding builtBuilding)
        {
            // do NOT run on your own client (already did it locally)
            if(isLocalPlayer && !playerData.playerId.Equals(builtPlayerId))
            {
                Debug.LogFormat("NETWORK PLAYER: RpcOnPlayerBuiltBuilding {0} at {1} [playerId = {2}]", builtBuilding.buildingType,
                    builtBuilding.coordinates, builtPlayerId);
                GameData.loadedData.AddBuiltBuilding(builtBuilding);
                List<HexCellData> __ = new List<HexCellData>();
                Game.currentGame.PlaceBuilding(builtBuilding, out __, true, false);
            }
        }

        // <c>CmdOn</c> functions run on the server (generally a host)
        [Command]
        // CmdRemoveBuilding which in turn runs RpcRemoveBuilding
        void CmdOnPlayerRemovedBuilding(string playerId, BuiltBuilding builtBuilding, bool byDemolition)
        {
            Debug.LogFormat("NETWORK PLAYER: CmdOnPlayerRemovedBuilding {0} at {1} by demolition: {2} [playerId = {3}]", builtBuilding.buildingType,
                builtBuilding.coordinates, byDemolition, playerId);
            foreach (NetworkPlayer connectedPlayer in NetworkManager._networkManager.connectedPlayers)
            {
                if (!string.IsNullOrEmpty(playerId) && !playerId.Equals(connectedPlayer.GetPlayerId()))
                {
                    // for all clients call the RpcOn... function (client -> server -> all clients RPC call)
                    connectedPlayer.RpcOnPlayerRemovedBuilding(playerId, builtBuilding, byDemolition);
                }
            }

        }

        // <c>RpcOn</c> functions run on the clients (all players)
        [ClientRpc]
        void RpcOnPlayerRemovedBuilding(string builtPlayerId, BuiltBuilding builtBuilding, bool byDemolition)
        {
            // do NOT run on your own client (already did it locally)
            if(isLocalPlayer && !playerData.playerId.Equals(builtPlayerId))
            {
                Debug.LogFormat("NETWORK PLAYER: RpcOnPlayerRemovedBuilding {0} at {1} by demolition: {2} [playerId = {3}]", builtBuilding.buildingType,
                    builtBuilding.coordinates, byDemolition, builtPlayerId);
                GameData.loadedData.RemoveBuiltBuilding(builtBuilding);
                // remove building locally
                Game.currentGame.RemoveBuiltBuilding(builtBuilding, byDemolition, true);
            }
        }

        // <c>CmdOn</c> functions run on the server (generally a host)
        [Command]
        // CmdUpgradePrefabBuilding which in turn runs RpcUpgradePrefabBuilding
        void CmdOnPlayerUpgradedBuilding(string playerId, BuiltBuilding oldBuilding, BuiltBuilding newBuilding)
        {
            Debug.LogFormat("NETWORK PLAYER: CmdOnPlayerReplacedBuilding {0} {1} -> {2} {3} at {4} [playerId = {5}]", oldBuilding.buildingType,
                oldBuilding.prefabIndex, newBuilding.buildingType, newBuilding.prefabIndex,
                newBuilding.coordinates, playerId);
            foreach (NetworkPlayer connectedPlayer in NetworkManager._networkManager.connectedPlayers)
            {
                if (!string.IsNullOrEmpty(playerId) && !playerId.Equals(connectedPlayer.GetPlayerId()))
                {
                    // for all clients call the RpcOn... function (client -> server -> all clients RPC call)
                    connectedPlayer.RpcOnPlayerUpgradedBuilding(playerId, oldBuilding, newBuilding);
                }
            }
        }

        // <c>RpcOn</c> functions run on the clients (all players)
        [ClientRpc]
        void RpcOnPlayerUpgradedBuilding(string builtPlayerId, BuiltBuilding oldBuilding, BuiltBuilding newBuilding)
        {
            // do NOT run on your own client (already did it locally)
            if(isLocalPlayer && !playerData.playerId.Equals(builtPlayerId))
            {
                Debug.LogFormat("NETWORK PLAYER: CmdOnPlayerReplacedBuilding {0} {1} -> {2} {3} at {4} [playerId = {5}]", oldBuilding.buildingType,
                    oldBuilding.prefabIndex, newBuilding.buildingType, newBuilding.prefabIndex,
                    newBuilding.coordinates, builtPlayerId);
                // replace building locally
                Game.currentGame.UpgradeBuiltBuilding(oldBuilding, newBuilding, true);
                GameData.loadedData.RemoveBuiltBuilding(oldBuilding);
                GameData.loadedData.AddBuiltBuilding(newBuilding);
            }
        }
        #endregion

        #region Built Merged Buildings
        // <c>CmdOn</c> functions run on the server (generally a host)
        [Command]
        // CmdPlaceMergedBuilding which in turn runs RpcPlaceMergedBuilding
        void CmdOnPlayerBuiltMergedBuilding(string playerId, BuiltMergedBuilding builtMergedBuilding)
        {
            Debug.LogFormat("NETWORK PLAYER: CmdOnPlayerBuiltMergedBuilding {0} at {1} [playerId = {2}]", builtMergedBuilding.buildingType,
                builtMergedBuilding.centerCoordinates, playerId);
            foreach (NetworkPlayer connectedPlayer in NetworkManager._networkManager.connectedPlayers)
            {
                if(!string.IsNullOrEmpty(playerId) && !playerId.Equals(connectedPlayer.GetPlayerId()))
                {
                    // for all clients call the RpcOn... function (client -> server -> all clients RPC call)
                    connectedPlayer.RpcOnPlayerBuiltMergedBuilding(playerId, builtMergedBuilding);
                }
            }
        }

        // <c>RpcOn</c> functions run on the clients (all players)
        [ClientRpc]
        void RpcOnPlayerBuiltMergedBuilding(string builtPlayerId, BuiltMergedBuilding builtMergedBuilding)
        {
            // do NOT run on your own client (already did it locally)
            if(isLocalPlayer && !playerData.playerId.Equals(builtPlayerId))
            {
                Debug.LogFormat("NETWORK PLAYER: RpcOnPlayerBuiltMergedBuilding {0} at {1} [playerId = {2}]", builtMergedBuilding.buildingType,
                    builtMergedBuilding.centerCoordinates, builtPlayerId);
                GameData.loadedData.AddBuiltMergedBuilding(builtMergedBuilding);
                List<BuiltBuilding> _ = new List<BuiltBuilding>();
                List<HexCellData> __ = new List<HexCellData>();
                // place merged building locally
                Game.currentGame.PlaceMergedBuilding(builtMergedBuilding, out _, out __, true, true);
            }
        }

        // <c>CmdOn</c> functions run on the server (generally a host)
        [Command]
        // CmdRemoveMergedBuilding which in turn runs RpcRemoveMergedBuilding
        void CmdOnPlayerRemovedMergedBuilding(string playerId, BuiltMergedBuilding builtMergedBuilding, bool byDemolition)
        {
            Debug.LogFormat("NETWORK PLAYER: CmdOnPlayerRemovedBuilding {0} at {1} by demolition {2} [playerId = {3}]", builtMergedBuilding.buildingType,
                builtMergedBuilding.centerCoordinates, byDemolition, playerId);
            foreach (NetworkPlayer connectedPlayer in NetworkManager._networkManager.connectedPlayers)
            {
                if (!string.IsNullOrEmpty(playerId) && !playerId.Equals(connectedPlayer.GetPlayerId()))
                {
                    // for all clients call the RpcOn... function (client -> server -> all clients RPC call)
                    connectedPlayer.RpcOnPlayerRemovedMergedBuilding(playerId, builtMergedBuilding, byDemolition);
                }
            }
        }

        // <c>RpcOn</c> functions run on the clients (all players)
        [ClientRpc]
        void RpcOnPlayerRemovedMergedBuilding(string builtPlayerId, BuiltMergedBuilding builtMergedBuilding, bool byDemolition)
        {
            // do NOT run on your own client (already did it locally)
            if(isLocalPlayer && !playerData.playerId.Equals(builtPlayerId))
            {
                Debug.LogFormat("NETWORK PLAYER: RpcOnPlayerRemovedBuilding {0} at {1} by demolition: {2} [playerId = {3}]", builtMergedBuilding.buildingType,
                    builtMergedBuilding.centerCoordinates, byDemolition, builtPlayerId);
                GameData.loadedData.RemoveBuiltMergedBuilding(builtMergedBuilding);
                Game.currentGame.RemoveBuiltMergedBuilding(builtMergedBuilding, byDemolition, true);
            }
        }
        #endregion

        #region Built Extras
        // <c>CmdOn</c> functions run on the server (generally a host)
        [Command]
        // CmdPlaceExtra which in turn runs RpcPlaceExtra
        void CmdOnPlayerBuiltExtra(string playerId, BuiltExtra builtExtra)
        {
            Debug.LogFormat("NETWORK PLAYER: CmdOnPlayerBuiltExtra {0} at {1} [playerId = {2}]", builtExtra.extraType,
                builtExtra.coordinates, playerId);
            foreach (NetworkPlayer connectedPlayer in NetworkManager._networkManager.connectedPlayers)
            {
                if(!string.IsNullOrEmpty(playerId) && !playerId.Equals(connectedPlayer.GetPlayerId()))
                {
                    // for all clients call the RpcOn... function (client -> server -> all clients RPC call)
                    connectedPlayer.RpcOnPlayerBuiltExtra(playerId, builtExtra);
                }
            }
        }

        // <c>RpcOn</c> functions run on the clients (all players)
        [ClientRpc]
        void RpcOnPlayerBuiltExtra(string builtPlayerId, BuiltExtra builtExtra)
        {
            // do NOT run on your own client (already did it locally)
            if(isLocalPlayer && !playerData.playerId.Equals(builtPlayerId))
            {
                Debug.LogFormat("NETWORK PLAYER: RpcOnPlayerBuiltExtra {0} at {1} [playerId = {2}]", builtExtra.extraType,
                    builtExtra.coordinates, builtPlayerId);
                GameData.loadedData.AddBuiltExtra(builtExtra);
                Game.currentGame.PlaceExtra(builtExtra, true);
            }
        }

        // <c>CmdOn</c> functions run on the server (generally a host)
        [Command]
        // CmdRemoveExtra which in turn runs RpcRemoveExtra
        void CmdOnPlayerRemovedExtra(string playerId, BuiltExtra builtExtra)
        {
            Debug.LogFormat("NETWORK PLAYER: CmdOnPlayerRemovedExtra {0} at {1} [playerId = {2}]", builtExtra.extraType,
                builtExtra.coordinates, playerId);
            foreach (NetworkPlayer connectedPlayer in NetworkManager._networkManager.connectedPlayers)
            {
                if (!string.IsNullOrEmpty(playerId) && !playerId.Equals(connectedPlayer.GetPlayerId()))
                {
                    // for all clients call the RpcOn... function (client -> server -> all clients RPC call)
                    connectedPlayer.RpcOnPlayerRemovedExtra(playerId, builtExtra);
                }
            }

        }

        // <c>RpcOn</c> functions run on the clients (all players)
        [ClientRpc]
        void RpcOnPlayerRemovedExtra(string builtPlayerId, BuiltExtra builtExtra)
        {
            Debug.LogFormat("NETWORK PLAYER: RpcOnPlayerRemovedExtra {0} at {1} [playerId = {2}]", builtExtra.extraType,
                builtExtra.coordinates, builtPlayerId);
            // do NOT run on your own client (already did it locally)
            if(isLocalPlayer && !playerData.playerId.Equals(builtPlayerId))
            {
                GameData.loadedData.RemoveBuiltExtra(builtExtra);
                // remove extra locally
                Game.currentGame.RemoveBuiltExtra(builtExtra, true);
            }
        }
        #endregion

        #region Placed Markers
        // <c>CmdOn</c> functions run on the server (generally a host)
        [Command]
        // CmdPlaceMarker which in turn runs RpcPlaceMarker
        void CmdOnPlayerPlacedMarker(string playerId, PlacedMapMarker placedMarker)
        {
            Debug.LogFormat("NETWORK PLAYER: CmdOnPlayerPlacedMarker {0} at {1} [playerId = {2}]", placedMarker.markerType,
                placedMarker.coordinates, playerId);
            foreach (NetworkPlayer connectedPlayer in NetworkManager._networkManager.connectedPlayers)
            {
                if(!string.IsNullOrEmpty(playerId) && !playerId.Equals(connectedPlayer.GetPlayerId()))
                {
                    // for all clients call the RpcOn... function (client -> server -> all clients RPC call)
                    connectedPlayer.RpcOnPlayerPlacedMarker(playerId, placedMarker);
                }
            }
        }

        // <c>RpcOn</c> functions run on the clients (all players)
        [ClientRpc]
        void RpcOnPlayerPlacedMarker(string builtPlayerId, PlacedMapMarker placedMarker)
        {
            // do NOT run on your own client (already did it locally)
            if(isLocalPlayer && !playerData.playerId.Equals(builtPlayerId) && placedMarker.markerType != MapMarkerType.None)
            {
                Debug.LogFormat("NETWORK PLAYER: RpcOnPlayerPlacedMarker {0} at {1} [playerId = {2}]", placedMarker.markerType,
                    placedMarker.coordinates, builtPlayerId);
                if(placedMarker.markerType == MapMarkerType.Remove)
                {
                    var p = GameData.loadedData.placedMarkers.GetByHexCellCoordinates(placedMarker.coordinates, false);
                    if(p.HasValue && p.Value.markerType != MapMarkerType.None)
                    {
                        GameData.loadedData.RemovePlacedMarker(p.Value);
                    }
                }
                else
                {
                    GameData.loadedData.AddPlacedMarker(placedMarker);
                }
                Game.currentGame.PlaceMarker(placedMarker, true);
            }
        }

        // <c>CmdOn</c> functions run on the server (generally a host)
        [Command]
        // CmdRemovePlacedMarker which in turn runs RpcRemovePlacedMarker
        void CmdOnPlayerRemovedPlacedMarker(string playerId, PlacedMapMarker placedMarker)
        {
            Debug.LogFormat("NETWORK PLAYER: CmdOnPlayerRemovedPlacedMarker {0} at {1} [playerId = {2}]", placedMarker.markerType,
                placedMarker.coordinates, playerId);
            foreach (NetworkPlayer connectedPlayer in NetworkManager._networkManager.connectedPlayers)
            {
                if (!string.IsNullOrEmpty(playerId) && !playerId.Equals(connectedPlayer.GetPlayerId()))
                {
                    // for all clients call the RpcOn... function (client -> server -> all clients RPC call)
                    connectedPlayer.RpcOnPlayerRemovedPlacedMarker(playerId, placedMarker);
                }
            }

        }

        // <c>RpcOn</c> functions run on the clients (all players)
        [ClientRpc]
        void RpcOnPlayerRemovedPlacedMarker(string builtPlayerId, PlacedMapMarker placedMarker)
        {
            // do NOT run on your own client (already did it locally)
            if(isLocalPlayer && !playerData.playerId.Equals(builtPlayerId) && placedMarker.markerType != MapMarkerType.None)
            {
                Debug.LogFormat("NETWORK PLAYER: RpcOnPlayerRemovedPlacedMarker {0} at {1} [playerId = {2}]", placedMarker.markerType,
                    placedMarker.coordinates, builtPlayerId);
                if(placedMarker.markerType != MapMarkerType.Remove)
                {
                    GameData.loadedData.RemovePlacedMarker(placedMarker);
                }
                // remove marker locally
                Game.currentGame.RemoveMarker(placedMarker, true);
            }
        }
        #endregion

        #region Pings
        // <c>CmdOn</c> functions run on the server (generally a host)
        [Command]
        // CmdPlacePing which in turn runs RpcPlacePing
        void CmdOnPlayerPinged(string playerId, HexCoordinates coordinates)
        {
            Debug.LogFormat("NETWORK PLAYER: CmdOnPlayerPinged at {0} [displayName = {1}, playerId = {2}]", coordinates, playerData.displayName, playerData.playerId);
            foreach (NetworkPlayer connectedPlayer in NetworkManager._networkManager.connectedPlayers)
            {
                if(!string.IsNullOrEmpty(playerId) && !playerId.Equals(connectedPlayer.GetPlayerId()))
                {
                    // for all clients call the RpcOn... function (client -> server -> all clients RPC call)
                    connectedPlayer.RpcOnPlayerPinged(playerId, coordinates);
                }
            }
        }

        // <c>RpcOn</c> functions run on the clients (all players)
        [ClientRpc]
        void RpcOnPlayerPinged(string playerId, HexCoordinates coordinates)
        {
            Debug.LogFormat("NETWORK PLAYER: RpcOnPlayerPinged at {0} [displayName = {1}, playerId = {2}]", coordinates, playerData.displayName, playerData.playerId);
            // do NOT run on your own client (already did it locally)
            if(isLocalPlayer && !playerData.playerId.Equals(playerId))
            {
                Game.currentGame.PlacePing(coordinates, true);
            }
        }
        #endregion

        #region Gameplay Management
        // <c>CmdOn</c> functions run on the server (generally a host)
        [Command]
        // CmdEndCurrentTurn which in turn runs RpcEndCurrentTurn
        void CmdEndCurrentTurn()
        {
            Debug.LogFormat("NETWORK PLAYER: CmdEndCurrentTurn [displayName = {0}, playerId = {1}]", playerData.displayName, playerData.playerId);
            // has turn only exists on the authority (currently the Server/Host)
            if(HasTurn)
            {
                GameNetworking.networking.StartNextPlayersTurn();
            }
        }

        [Command]
        void CmdSetGameOverState(string playerId, GameOverState gameOver)
        {
            Debug.LogFormat("NETWORK PLAYER: CmdSetGameOverState {0} [displayName = {1}, playerId = {2}]", gameOver, playerData.displayName, playerData.playerId);
            foreach (NetworkPlayer connectedPlayer in NetworkManager._networkManager.connectedPlayers)
            {
                if (!string.IsNullOrEmpty(playerId) && playerId.Equals(connectedPlayer.GetPlayerId()))
                {
                    // for the given player's client call the RpcOn... function
                    connectedPlayer.RpcSetGameOverState(gameOver);
                }
            }
        }
        #endregion
        #endregion
    }
}
