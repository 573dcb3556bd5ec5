// Stand-in for the Steamworks.NET interfaces (SteamUser, SteamFriends, SteamMatchmaking, SteamApps, SteamUserStats). Not the real library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Steamworks
{
    public static class SteamUser
    {
        public static CSteamID GetSteamID()
        {
            SteamService.EnsureSignedIn();
            return SteamService.user;
        }
    }

    public static class SteamApps
    {
        // The platform user's language: the setting SELVINIA_LANGUAGE (an API name such as "german"), else english.
        public static string GetCurrentGameLanguage()
        {
            SteamService.EnsureSignedIn();
            string language = Environment.GetEnvironmentVariable("SELVINIA_LANGUAGE");
            return string.IsNullOrWhiteSpace(language) ? "english" : language.Trim();
        }
    }

    public static class SteamFriends
    {
        public static string GetPersonaName()
        {
            SteamService.EnsureSignedIn();
            return SteamService.userName;
        }

        // Names are known for the local user, lobby members and leaderboard entries; anyone else is "".
        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            SteamService.EnsureSignedIn();
            return SteamService.userNames.TryGetValue(steamIDFriend.m_SteamID, out string name) ? name : "";
        }

        // The local user has no friends on this stand-in.
        public static int GetFriendCount(EFriendFlags iFriendFlags)
        {
            SteamService.EnsureSignedIn();
            return 0;
        }

        public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags)
        {
            SteamService.EnsureSignedIn();
            return CSteamID.Nil;
        }

        public static bool GetFriendGamePlayed(CSteamID steamIDFriend, out FriendGameInfo_t pFriendGameInfo)
        {
            SteamService.EnsureSignedIn();
            pFriendGameInfo = default;
            return false;
        }

        // There is no overlay: the page is only logged.
        public static void ActivateGameOverlayToWebPage(string pchURL, EActivateGameOverlayToWebPageMode eMode = EActivateGameOverlayToWebPageMode.k_EActivateGameOverlayToWebPageMode_Default)
        {
            SteamService.EnsureSignedIn();
            UnityEngine.Debug.Log("Platform overlay (not shown): " + pchURL);
        }
    }

    public static class SteamMatchmaking
    {
        public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers)
        {
            SteamService.EnsureSignedIn();
            SteamAPICall_t call = SteamDispatch.NewCall();
            var lobby = SteamService.CreateLobby(eLobbyType, cMaxMembers);
            // Creation never fails here: LobbyCreated_t always carries k_EResultOK, whereas Steam
            // can report a failure such as a timeout, an exceeded limit or no connection.
            SteamDispatch.Post(new LobbyCreated_t { m_eResult = EResult.k_EResultOK, m_ulSteamIDLobby = lobby.id.m_SteamID }, true, call);
            SteamDispatch.Post(new LobbyEnter_t { m_ulSteamIDLobby = lobby.id.m_SteamID, m_EChatRoomEnterResponse = (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess }, true);
            return call;
        }

        public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby)
        {
            SteamService.EnsureSignedIn();
            SteamAPICall_t call = SteamDispatch.NewCall();
            var lobby = SteamService.GetLobby(steamIDLobby);
            EChatRoomEnterResponse response;
            if (lobby == null)
            {
                response = EChatRoomEnterResponse.k_EChatRoomEnterResponseDoesntExist;
            }
            else if (lobby.members.Contains(SteamService.user))
            {
                response = EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess;
            }
            else if (!lobby.joinable)
            {
                response = EChatRoomEnterResponse.k_EChatRoomEnterResponseNotAllowed;
            }
            else if (lobby.members.Count >= lobby.maxMembers)
            {
                response = EChatRoomEnterResponse.k_EChatRoomEnterResponseFull;
            }
            else
            {
                // The lobby type is not checked, so a private lobby can be entered by its id
                // alone, which Steam allows only through an invite. The other members also get no
                // LobbyChatUpdate_t for the newcomer, as they would on Steam.
                lobby.members.Add(SteamService.user);
                response = EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess;
            }
            SteamDispatch.Post(new LobbyEnter_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID, m_EChatRoomEnterResponse = (uint)response }, true, call);
            return call;
        }

        public static void LeaveLobby(CSteamID steamIDLobby)
        {
            SteamService.EnsureSignedIn();
            var lobby = SteamService.GetLobby(steamIDLobby);
            if (lobby != null)
            {
                // The remaining members get no LobbyChatUpdate_t for the departure, unlike on
                // Steam.
                SteamService.RemoveMember(lobby, SteamService.user);
            }
        }

        public static int GetNumLobbyMembers(CSteamID steamIDLobby)
        {
            SteamService.EnsureSignedIn();
            // The count is given for any existing lobby, even one the local user has not joined.
            // Steam gives members only for a lobby the user is in.
            var lobby = SteamService.GetLobby(steamIDLobby);
            return lobby != null ? lobby.members.Count : 0;
        }

        public static string GetLobbyData(CSteamID steamIDLobby, string pchKey)
        {
            SteamService.EnsureSignedIn();
            var lobby = SteamService.GetLobby(steamIDLobby);
            if (lobby != null && pchKey != null && lobby.data.TryGetValue(pchKey, out string value))
            {
                return value;
            }
            return "";
        }

        // Only the lobby owner may write; every member gets a LobbyDataUpdate_t on a later frame.
        public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue)
        {
            SteamService.EnsureSignedIn();
            var lobby = SteamService.GetLobby(steamIDLobby);
            if (lobby == null || lobby.owner != SteamService.user || string.IsNullOrEmpty(pchKey))
            {
                return false;
            }
            // Keys and values have no length limit here, unlike Steam, which caps both.
            lobby.data[pchKey] = pchValue ?? "";
            SteamDispatch.Post(new LobbyDataUpdate_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID, m_ulSteamIDMember = steamIDLobby.m_SteamID, m_bSuccess = 1 }, true);
            return true;
        }

        public static bool SetLobbyJoinable(CSteamID steamIDLobby, bool bLobbyJoinable)
        {
            SteamService.EnsureSignedIn();
            var lobby = SteamService.GetLobby(steamIDLobby);
            if (lobby == null || lobby.owner != SteamService.user)
            {
                return false;
            }
            lobby.joinable = bLobbyJoinable;
            return true;
        }

        // An invite to the local user arrives as LobbyInvite_t; invites to other users are accepted and dropped.
        public static bool InviteUserToLobby(CSteamID steamIDLobby, CSteamID steamIDInvitee)
        {
            SteamService.EnsureSignedIn();
            var lobby = SteamService.GetLobby(steamIDLobby);
            if (lobby == null || !lobby.members.Contains(SteamService.user) || !steamIDInvitee.IsValid())
            {
                return false;
            }
            if (steamIDInvitee == SteamService.user)
            {
                SteamDispatch.Post(new LobbyInvite_t { m_ulSteamIDUser = SteamService.user.m_SteamID, m_ulSteamIDLobby = steamIDLobby.m_SteamID }, true);
            }
            return true;
        }

        // Every lobby is on this machine, so the distance filter changes nothing.
        public static void AddRequestLobbyListDistanceFilter(ELobbyDistanceFilter eLobbyDistanceFilter)
        {
            SteamService.EnsureSignedIn();
        }

        // Lists the public, joinable lobbies; the count arrives as LobbyMatchList_t on a later frame.
        public static SteamAPICall_t RequestLobbyList()
        {
            SteamService.EnsureSignedIn();
            SteamAPICall_t call = SteamDispatch.NewCall();
            SteamService.lobbyListResult = SteamService.lobbies.Values
                .Where(l => l.type == ELobbyType.k_ELobbyTypePublic && l.joinable)
                .Select(l => l.id).ToList();
            SteamDispatch.Post(new LobbyMatchList_t { m_nLobbiesMatching = (uint)SteamService.lobbyListResult.Count }, true, call);
            return call;
        }

        public static CSteamID GetLobbyByIndex(int iLobby)
        {
            SteamService.EnsureSignedIn();
            var list = SteamService.lobbyListResult;
            return iLobby >= 0 && iLobby < list.Count ? list[iLobby] : CSteamID.Nil;
        }

        public static bool RequestLobbyData(CSteamID steamIDLobby)
        {
            SteamService.EnsureSignedIn();
            if (!steamIDLobby.IsLobby())
            {
                return false;
            }
            bool exists = SteamService.GetLobby(steamIDLobby) != null;
            SteamDispatch.Post(new LobbyDataUpdate_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID, m_ulSteamIDMember = steamIDLobby.m_SteamID, m_bSuccess = (byte)(exists ? 1 : 0) }, true);
            return true;
        }
    }

    public static class SteamUserStats
    {
        public static bool RequestCurrentStats()
        {
            // No UserStatsReceived_t is posted here, whereas Steam answers this request with that
            // callback. Achievements can be read at once.
            SteamService.EnsureSignedIn();
            return true;
        }

        // Any non-empty id is a known achievement; achieved tells whether it was set.
        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            SteamService.EnsureSignedIn();
            pbAchieved = false;
            if (string.IsNullOrEmpty(pchName))
            {
                return false;
            }
            SteamService.store.achievements.TryGetValue(pchName, out pbAchieved);
            return true;
        }

        public static bool SetAchievement(string pchName)
        {
            SteamService.EnsureSignedIn();
            if (string.IsNullOrEmpty(pchName))
            {
                return false;
            }
            SteamService.store.achievements[pchName] = true;
            return true;
        }

        public static bool ClearAchievement(string pchName)
        {
            SteamService.EnsureSignedIn();
            if (string.IsNullOrEmpty(pchName))
            {
                return false;
            }
            SteamService.store.achievements[pchName] = false;
            return true;
        }

        public static bool StoreStats()
        {
            SteamService.EnsureSignedIn();
            // Steam answers StoreStats with a UserStatsStored_t callback; here none is posted. The
            // result is whether the data file could be written, and that write also saves any
            // leaderboard state held in memory.
            return SteamService.Save();
        }

        public static bool ResetAllStats(bool bAchievementsToo)
        {
            SteamService.EnsureSignedIn();
            if (bAchievementsToo)
            {
                // There are no stats here besides achievements, so false changes nothing. The
                // cleared achievements reach the file only on a later save.
                SteamService.store.achievements.Clear();
            }
            return true;
        }

        public static SteamAPICall_t FindOrCreateLeaderboard(string pchLeaderboardName, ELeaderboardSortMethod eLeaderboardSortMethod, ELeaderboardDisplayType eLeaderboardDisplayType)
        {
            SteamService.EnsureSignedIn();
            SteamAPICall_t call = SteamDispatch.NewCall();
            var board = string.IsNullOrEmpty(pchLeaderboardName) ? null
                : SteamService.FindBoard(pchLeaderboardName) ?? SteamService.CreateBoard(pchLeaderboardName, eLeaderboardSortMethod, eLeaderboardDisplayType);
            SteamDispatch.Post(new LeaderboardFindResult_t { m_hSteamLeaderboard = new SteamLeaderboard_t(board != null ? board.handle : 0), m_bLeaderboardFound = (byte)(board != null ? 1 : 0) }, false, call);
            return call;
        }

        public static SteamAPICall_t FindLeaderboard(string pchLeaderboardName)
        {
            SteamService.EnsureSignedIn();
            SteamAPICall_t call = SteamDispatch.NewCall();
            var board = SteamService.FindBoard(pchLeaderboardName);
            SteamDispatch.Post(new LeaderboardFindResult_t { m_hSteamLeaderboard = new SteamLeaderboard_t(board != null ? board.handle : 0), m_bLeaderboardFound = (byte)(board != null ? 1 : 0) }, false, call);
            return call;
        }

        public static int GetLeaderboardEntryCount(SteamLeaderboard_t hSteamLeaderboard)
        {
            SteamService.EnsureSignedIn();
            var board = SteamService.GetBoard(hSteamLeaderboard);
            return board != null ? board.entries.Count : 0;
        }

        // KeepBest keeps the stored score unless the new one is better in the board's sort order.
        public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
        {
            SteamService.EnsureSignedIn();
            SteamAPICall_t call = SteamDispatch.NewCall();
            var board = SteamService.GetBoard(hSteamLeaderboard);
            var result = new LeaderboardScoreUploaded_t { m_hSteamLeaderboard = hSteamLeaderboard, m_nScore = nScore };
            if (board != null)
            {
                // Details are cut to cScoreDetailsCount and to the array's length, but not to
                // Steam's limit of 64 per entry.
                int count = pScoreDetails == null ? 0 : Math.Clamp(cScoreDetailsCount, 0, pScoreDetails.Length);
                int[] details = count > 0 ? pScoreDetails.Take(count).ToArray() : new int[0];
                var entry = board.entries.FirstOrDefault(e => e.user == SteamService.user.m_SteamID);
                bool replace = entry == null
                    || eLeaderboardUploadScoreMethod == ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate
                    || SteamService.IsBetter(board, nScore, entry.score);
                if (replace)
                {
                    if (entry == null)
                    {
                        entry = new SteamService.EntryData { user = SteamService.user.m_SteamID };
                        board.entries.Add(entry);
                    }
                    entry.name = SteamService.userName;
                    entry.score = nScore;
                    entry.details = details;
                    entry.order = SteamService.store.nextOrder++;
                    SteamService.Save();
                }
                result.m_bSuccess = 1;
                result.m_bScoreChanged = (byte)(replace ? 1 : 0);
                result.m_nGlobalRankNew = SteamService.RankOf(board, entry);
            }
            SteamDispatch.Post(result, false, call);
            return call;
        }

        // Global: ranks nRangeStart..nRangeEnd; GlobalAroundUser: offsets from the user's rank (none without an entry);
        // Friends: the user's own entry (no friends here). Entries carry their global rank.
        public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd)
        {
            SteamService.EnsureSignedIn();
            SteamAPICall_t call = SteamDispatch.NewCall();
            var board = SteamService.GetBoard(hSteamLeaderboard);
            var picked = new List<KeyValuePair<SteamService.EntryData, int>>();
            if (board != null)
            {
                List<SteamService.EntryData> ranked = SteamService.Ranked(board);
                int first = 0, last = -1;
                switch (eLeaderboardDataRequest)
                {
                    case ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal:
                        first = Math.Max(1, nRangeStart) - 1;
                        last = Math.Min(ranked.Count, nRangeEnd) - 1;
                        break;
                    case ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser:
                        int own = ranked.FindIndex(e => e.user == SteamService.user.m_SteamID);
                        if (own >= 0)
                        {
                            first = Math.Max(0, own + nRangeStart);
                            last = Math.Min(ranked.Count - 1, own + nRangeEnd);
                        }
                        break;
                    case ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends:
                        int self = ranked.FindIndex(e => e.user == SteamService.user.m_SteamID);
                        first = last = self;
                        break;
                }
                for (int i = Math.Max(0, first); i <= last && i < ranked.Count; i++)
                {
                    picked.Add(new KeyValuePair<SteamService.EntryData, int>(ranked[i], i + 1));
                }
            }
            var handle = SteamService.StoreDownload(picked);
            SteamDispatch.Post(new LeaderboardScoresDownloaded_t { m_hSteamLeaderboard = hSteamLeaderboard, m_hSteamLeaderboardEntries = handle, m_cEntryCount = picked.Count }, false, call);
            return call;
        }

        public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
        {
            SteamService.EnsureSignedIn();
            pLeaderboardEntry = default;
            if (!SteamService.downloads.TryGetValue(hSteamLeaderboardEntries.m_SteamLeaderboardEntries, out var entries) || index < 0 || index >= entries.Count)
            {
                return false;
            }
            SteamService.EntryData entry = entries[index].Key;
            pLeaderboardEntry.m_steamIDUser = new CSteamID(entry.user);
            pLeaderboardEntry.m_nScore = entry.score;
            pLeaderboardEntry.m_nGlobalRank = entries[index].Value;
            pLeaderboardEntry.m_cDetails = entry.details?.Length ?? 0;
            if (pDetails != null && entry.details != null)
            {
                int count = Math.Min(Math.Min(cDetailsMax, pDetails.Length), entry.details.Length);
                Array.Copy(entry.details, pDetails, Math.Max(0, count));
            }
            return true;
        }
    }
}
