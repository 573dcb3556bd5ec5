// Stand-in for the Steam platform service: one local user, lobbies, leaderboards, achievements; kept in memory and in a file. Not the real service.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Steamworks
{
    internal static class SteamService
    {
        internal class EntryData
        {
            public ulong user;
            public string name;
            public int score;
            public int[] details = new int[0];
            public long order;
        }

        internal class BoardData
        {
            public ulong handle;
            public string name;
            public ELeaderboardSortMethod sortMethod;
            public ELeaderboardDisplayType displayType;
            public List<EntryData> entries = new List<EntryData>();
        }

        internal class StoreData
        {
            public List<BoardData> leaderboards = new List<BoardData>();
            public Dictionary<string, bool> achievements = new Dictionary<string, bool>();
            public long nextOrder = 1;
        }

        internal class Lobby
        {
            public CSteamID id;
            public CSteamID owner;
            public ELobbyType type;
            public int maxMembers;
            public bool joinable = true;
            public Dictionary<string, string> data = new Dictionary<string, string>();
            public List<CSteamID> members = new List<CSteamID>();
        }

        private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };

        internal static StoreData store = new StoreData();
        internal static string userName = "Player";
        internal static CSteamID user;
        internal static readonly Dictionary<ulong, string> userNames = new Dictionary<ulong, string>();
        /// <summary>
        /// Lobbies exist only in this process's memory and are dropped on sign-out, so another game
        /// process cannot see or join them as it could on Steam.
        /// </summary>
        internal static readonly Dictionary<ulong, Lobby> lobbies = new Dictionary<ulong, Lobby>();
        internal static readonly Dictionary<ulong, List<KeyValuePair<EntryData, int>>> downloads = new Dictionary<ulong, List<KeyValuePair<EntryData, int>>>();
        internal static List<CSteamID> lobbyListResult = new List<CSteamID>();
        private static uint nextLobby = 1;
        private static ulong nextDownload = 1;

        /// <summary>
        /// One file holds the data of every user name, so switching SELVINIA_USER keeps the same
        /// achievements and board entries. On Steam, achievements belong to each account.
        /// </summary>
        public static string DataFilePath => Path.Combine(UnityEngine.Application.persistentDataPath, "platform-standin.json");

        public static void SignIn()
        {
            string name = Environment.GetEnvironmentVariable("SELVINIA_USER");
            userName = string.IsNullOrWhiteSpace(name) ? "Player" : name.Trim();
            user = UserIdForName(userName);
            userNames[user.m_SteamID] = userName;
            Load();
        }

        public static void SignOut()
        {
            lobbies.Clear();
            downloads.Clear();
            lobbyListResult.Clear();
        }

        public static void EnsureSignedIn()
        {
            if (!SteamAPI.Initialized)
            {
                throw new InvalidOperationException("Steamworks is not initialized.");
            }
        }

        // A stable id from the name (FNV-1a), so the same user keeps the same id between runs.
        internal static CSteamID UserIdForName(string name)
        {
            // Two users with the same name get the same id, whereas each Steam account has its
            // own.
            uint hash = 2166136261;
            foreach (char c in name)
            {
                hash = (hash ^ c) * 16777619;
            }
            return CSteamID.Make(hash == 0 ? 1u : hash, CSteamID.InstanceDesktop, CSteamID.AccountTypeIndividual);
        }

        public static void Load()
        {
            store = new StoreData();
            try
            {
                if (File.Exists(DataFilePath))
                {
                    store = JsonSerializer.Deserialize<StoreData>(File.ReadAllText(DataFilePath), jsonOptions) ?? new StoreData();
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("Platform stand-in: cannot read " + DataFilePath + ": " + e.Message);
                store = new StoreData();
            }
            foreach (BoardData board in store.leaderboards)
            {
                foreach (EntryData entry in board.entries)
                {
                    if (!userNames.ContainsKey(entry.user))
                    {
                        userNames[entry.user] = entry.name;
                    }
                }
            }
        }

        public static bool Save()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(DataFilePath));
                File.WriteAllText(DataFilePath, JsonSerializer.Serialize(store, jsonOptions));
                return true;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("Platform stand-in: cannot write " + DataFilePath + ": " + e.Message);
                return false;
            }
        }

        // ---- lobbies ----

        public static Lobby GetLobby(CSteamID id)
        {
            lobbies.TryGetValue(id.m_SteamID, out Lobby lobby);
            return lobby;
        }

        public static Lobby CreateLobby(ELobbyType type, int maxMembers)
        {
            // Steam caps a lobby at 250 members; here any count is kept, raised to at least 1.
            var lobby = new Lobby
            {
                id = CSteamID.Make(nextLobby++, CSteamID.InstanceLobbyFlag, CSteamID.AccountTypeChat),
                owner = user,
                type = type,
                maxMembers = Math.Max(1, maxMembers),
            };
            lobby.members.Add(user);
            lobbies[lobby.id.m_SteamID] = lobby;
            return lobby;
        }

        public static void RemoveMember(Lobby lobby, CSteamID member)
        {
            lobby.members.Remove(member);
            if (lobby.members.Count == 0)
            {
                lobbies.Remove(lobby.id.m_SteamID);
            }
            else if (lobby.owner == member)
            {
                lobby.owner = lobby.members[0];
            }
        }

        // ---- leaderboards ----

        public static BoardData GetBoard(SteamLeaderboard_t handle)
        {
            return store.leaderboards.FirstOrDefault(b => b.handle == handle.m_SteamLeaderboard);
        }

        public static BoardData FindBoard(string name)
        {
            return store.leaderboards.FirstOrDefault(b => b.name == name);
        }

        public static BoardData CreateBoard(string name, ELeaderboardSortMethod sort, ELeaderboardDisplayType display)
        {
            var board = new BoardData
            {
                handle = (ulong)store.leaderboards.Count + 1,
                name = name,
                sortMethod = sort == ELeaderboardSortMethod.k_ELeaderboardSortMethodNone ? ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending : sort,
                displayType = display,
            };
            store.leaderboards.Add(board);
            Save();
            return board;
        }

        // Entries best first; equal scores keep the order in which they were reached.
        public static List<EntryData> Ranked(BoardData board)
        {
            bool ascending = board.sortMethod == ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending;
            return (ascending ? board.entries.OrderBy(e => e.score) : board.entries.OrderByDescending(e => e.score))
                .ThenBy(e => e.order).ToList();
        }

        public static bool IsBetter(BoardData board, int score, int than)
        {
            return board.sortMethod == ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending ? score < than : score > than;
        }

        // Keeps a downloaded set of entries with the global rank each had at download time.
        public static SteamLeaderboardEntries_t StoreDownload(List<KeyValuePair<EntryData, int>> entries)
        {
            ulong handle = nextDownload++;
            downloads[handle] = entries;
            return new SteamLeaderboardEntries_t(handle);
        }

        public static int RankOf(BoardData board, EntryData entry)
        {
            return Ranked(board).IndexOf(entry) + 1;
        }
    }

    // What a typed command (`call SteamStandIn.…`) uses to play the platform's other side, the users that the
    // stand-in has no process for: another user enters a lobby.
    public static class SteamStandIn
    {
        // Another user (by name) enters the lobby; returns that user's id.
        public static CSteamID AddLobbyMember(CSteamID lobbyId, string name)
        {
            SteamService.EnsureSignedIn();
            var lobby = SteamService.GetLobby(lobbyId);
            if (lobby == null)
            {
                return CSteamID.Nil;
            }
            // Unlike a join through Steam, this checks neither joinable nor the member limit and
            // posts no LobbyChatUpdate_t.
            CSteamID member = SteamService.UserIdForName(name);
            SteamService.userNames[member.m_SteamID] = name;
            if (!lobby.members.Contains(member))
            {
                lobby.members.Add(member);
            }
            return member;
        }
    }
}
