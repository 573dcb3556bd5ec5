/*
 * Extension methods on CSteamID that read a lobby's Steam metadata and member count to classify it
 * for this game. IsValidSelviniaLobby is the base test that the other checks build on; the full,
 * joinable and version checks compare the lobby against NetworkManager's maxConnections and
 * Application.version.
 */
using Steamworks;
using System;
using SelviNia.Gameplay;
using SelviNia.Networking;
using UnityEngine;

namespace Selvinia.Steamworks
{
    public static class ExtensionMethods
    {
        //Is a running Selvinia lobby
        public static bool IsRunningSelviniaLobby(this CSteamID lobbyId)
        {
            // Any lobby that fails validation, or whose status key is missing or holds another
            // value, counts as not running.
            if (lobbyId.IsLobby() && IsValidSelviniaLobby(lobbyId))
            {
                var gameStatusOfLobby = SteamMatchmaking.GetLobbyData(lobbyId, SteamLobby.gameStatusKey);
                return SteamLobby.gameStatusRunning.Equals(gameStatusOfLobby);
            }
            return false;
        }

        //Is a full Selvinia lobby
        public static bool IsFullSelviniaLobby(this CSteamID lobbyId)
        {
            // A lobby counts as full once its members reach maxConnections; for example, with
            // maxConnections 4, a lobby with 4 members is full.
            return IsValidSelviniaLobby(lobbyId) && !(SteamMatchmaking.GetNumLobbyMembers(lobbyId) < NetworkManager._networkManager.maxConnections);
        }

        //Is a joinable Selvinia lobby
        public static bool IsJoinableSelviniaLobby(this CSteamID lobbyId)
        {
            if (IsValidSelviniaLobby(lobbyId))
            {
                var currentMembers = SteamMatchmaking.GetNumLobbyMembers(lobbyId);
                var gameStatusOfLobby = SteamMatchmaking.GetLobbyData(lobbyId, SteamLobby.gameStatusKey);
                var gameVersion = Application.version;
                var gameVersionOfLobby = SteamMatchmaking.GetLobbyData(lobbyId, SteamLobby.versionKey);

                // All three conditions must hold: there is a free slot, the status is not running,
                // and the version string matches exactly.
                return currentMembers < NetworkManager._networkManager.maxConnections && !SteamLobby.gameStatusRunning.Equals(gameStatusOfLobby) && gameVersion.Equals(gameVersionOfLobby);
            }
            return false;
        }

        //return multiplayerGameMode of the given lobby
        public static GameMode GetMultiplayerGameMode(this CSteamID lobbyId)
        {
            // Falls back to MultiplayerVS when the lobby is invalid or its stored mode string does
            // not parse as a GameMode.
            var gameMode = GameMode.MultiplayerVS;
            if(IsValidSelviniaLobby(lobbyId) &&Enum.TryParse<GameMode>(SteamMatchmaking.GetLobbyData(lobbyId, SteamLobby.gameModeKey), out var parsedGameMode))
            {
                gameMode = parsedGameMode;
            }
            return gameMode;
        }

        //has the same gameVersion as the host / own if no host is available
        public static bool HasSameGameVersion(this CSteamID lobbyId)
        {
            // An invalid lobby reports false here, so callers treat an unreadable lobby as a
            // version mismatch.
            if (IsValidSelviniaLobby(lobbyId))
            {
                var gameVersion = Application.version;
                var gameVersionOfLobby = SteamMatchmaking.GetLobbyData(lobbyId, SteamLobby.versionKey);
                return gameVersion.Equals(gameVersionOfLobby);
            }
            return false;
        }

        //Is a valid Selvinia lobby
        public static bool IsValidSelviniaLobby(this CSteamID lobbyId)
        {
            if (lobbyId.IsLobby())
            {
                var lobbyName = SteamMatchmaking.GetLobbyData(lobbyId, SteamLobby.nameKey);
                var currentMembers = SteamMatchmaking.GetNumLobbyMembers(lobbyId);
                // A lobby needs both a non-empty name entry and at least one member to count as
                // one of this game's lobbies; a lobby whose data has not loaded yet has an empty
                // name and fails.
                return !string.IsNullOrEmpty(lobbyName) && currentMembers > 0;
            }
            return false;
        }
    }
}
