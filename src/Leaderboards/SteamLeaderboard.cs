/*
 * Wraps Steam user stats leaderboards behind static methods that run one request at a time.
 * Name-based calls store their arguments and callbacks in static fields and start a find-or-create
 * call. The find handler then chains into an upload or a download, and the download handlers turn
 * Steam rows into LeaderboardUserData. IsRequesting marks a request in flight: the name-based
 * calls return at once while it is set, and AddRequest queues actions instead. The upload and
 * download handlers clear the flag and start the next queued action.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Steamworks;
using SelviNia.Connection;
using SelviNia.Gameplay;
using Selvinia.Steamworks;
using UnityEngine;

namespace SelviNia.Leaderboards
{
    public static class SteamLeaderboard
    {
        /// <summary>
        /// True only when the build targets Steam and SteamManager has started; most Steam calls
        /// here are skipped otherwise.
        /// </summary>
        public static bool Initialized => SteamManager.IsSteamProject && SteamManager.Initialized;
        /// <summary>
        /// Set while a find, upload or download started here is in flight, and cleared by the
        /// result handlers.
        /// </summary>
        public static bool IsRequesting { get; private set; }

        /// <summary>
        /// Runs the action now when idle; while busy it is appended to the queue and runs when a
        /// later result handler calls TriggerNextRequest. A null action is dropped when idle but
        /// queued when busy, where TriggerNextRequest skips it.
        /// </summary>
        public static void AddRequest(Action request)
        {
            if (IsRequesting)
                requests.Add(request);
            else if (request != null)
                request();
        }

        /// <summary>
        /// Starts at most one queued action, oldest first; the rest wait for the next completion
        /// that calls this again. Does nothing while a request is in flight.
        /// </summary>
        private static void TriggerNextRequest()
        {
            if (!IsRequesting && requests.Count > 0)
            {
                // The request is removed before it is invoked, so a request that sets IsRequesting
                // keeps the rest of the queue waiting.
                var request = requests[0];
                requests.RemoveAt(0);
                request?.Invoke();
            }
        }

        /// <summary>
        /// Shows a fixed leaderboards web page in the Steam overlay and does not check Initialized.
        /// </summary>
        public static void OpenLeaderboard()
        {
            Steamworks.SteamFriends.ActivateGameOverlayToWebPage(
                "https://steamcommunity.com/stats/2290000/leaderboards",
                Steamworks.EActivateGameOverlayToWebPageMode.k_EActivateGameOverlayToWebPageMode_Default);
        }

        /// <summary>
        /// Falls back to PLAYER when Steam is not running for this build, or when the persona name
        /// is empty or the placeholder [unknown].
        /// </summary>
        public static string GetSteamName()
        {
            if (SteamManager.Initialized && SteamManager.IsSteamProject)
            {
                string steamName = Steamworks.SteamFriends.GetPersonaName();
                if (!string.IsNullOrEmpty(steamName) && !steamName.Equals("[unknown]"))
                    return steamName;
            }
            return "PLAYER";
        }

        /// <summary>
        /// Arguments of the current request are kept in static fields because the find handlers
        /// only receive the Steam result and read them back from here. Each new request overwrites
        /// them, and IsRequesting keeps requests to one at a time.
        /// </summary>
        private static bool includeSelf;
        private static int score = 0;
        private static int entries = 0;
        private static int[] scoreDetails = null;
        private static string toAddLeaderboardName = string.Empty;
        /// <summary>
        /// Leaderboard handles by name, filled by OnLeaderboardFindResult; TryAdd keeps the first
        /// handle stored for a name.
        /// </summary>
        private static Dictionary<string, Steamworks.SteamLeaderboard_t> leaderboards = new Dictionary<string, Steamworks.SteamLeaderboard_t>();
        /// <summary>
        /// Pending result callbacks; the download handlers copy and null them before invoking, so
        /// each fires at most once per request.
        /// </summary>
        private static Action<int> onGetPlayerRank = null;
        private static Action<int> onGetPlayerScore = null;
        private static Action<LeaderboardUserData, int[]> onGetLeaderboardPlayerEntry = null;
        private static Action<List<LeaderboardUserData>> onGetEntries = null;

        /// <summary>
        /// FIFO queue of actions waiting for IsRequesting to clear, filled by AddRequest and
        /// drained one at a time by TriggerNextRequest.
        /// </summary>
        private static List<Action> requests = new List<Action>();

        /// <summary>
        /// A call made while busy is dropped, not queued. The score is stored first so the
        /// find-result handler can upload it once the board handle arrives.
        /// </summary>
        public static void SetScore(string leaderboardName, int score)
        {
            if (!Initialized || IsRequesting)
                return;

            SteamLeaderboard.score = score;
            if (TryGetLeaderboard(leaderboardName, out var leaderboard))
            {
                SetScoreInternal(leaderboard, score);
            }
            else
            {
                toAddLeaderboardName = leaderboardName;
                FindOrCreateLeaderboardInternal(leaderboardName, OnLeaderboardFindResultSetScore);
            }
        }

        public static void SetScore(string leaderboardName, int score, int[] scoreDetails)
        {
            // A null or empty details array falls back to the plain upload, so
            // SetScoreAndDetailsInternal never receives an empty array.
            if (scoreDetails == null || scoreDetails.Length == 0)
            {
                SetScore(leaderboardName, score);
                return;
            }

            if (!Initialized || IsRequesting)
                return;

            SteamLeaderboard.score = score;
            // Stored for OnLeaderboardFindResultSetScoreAndDetails, which uploads it after the
            // find completes.
            SteamLeaderboard.scoreDetails = scoreDetails;
            if (TryGetLeaderboard(leaderboardName, out var leaderboard))
            {
                SetScoreAndDetailsInternal(leaderboard, score, scoreDetails);
            }
            else
            {
                toAddLeaderboardName = leaderboardName;
                FindOrCreateLeaderboardInternal(leaderboardName, OnLeaderboardFindResultSetScoreAndDetails);
            }
        }

        /// <summary>
        /// Uploads only when Connectivity.IsWithinTimeRange(start, end) is true and score is at
        /// most scoreLimit. The time check is awaited first, and the limit is checked only when it
        /// passes. A rejected score uploads nothing and starts the next queued action instead.
        /// </summary>
        public static async Task SetValidatedScore(string leaderboardName, int score, int scoreLimit, DateTime start, DateTime end)
        {
            if (!await Connectivity.IsWithinTimeRange(start, end) || !IsScoreWithinLimit(score, scoreLimit))
            {
                TriggerNextRequest();
            }
            else
            {
                SetScore(leaderboardName, score);
            }
        }

        /// <summary>
        /// Variant with detail values that checks only the score limit. On rejection it clears
        /// IsRequesting and starts the next queued action, so a queued chain keeps moving without
        /// an upload.
        /// </summary>
        public static void SetValidatedScore(string leaderboardName, int score, int scoreLimit, int[] scoreDetails)
        {
            if (!IsScoreWithinLimit(score, scoreLimit))
            {
                IsRequesting = false;
                TriggerNextRequest();
            }
            else
            {
                SetScore(leaderboardName, score, scoreDetails);
            }
        }

        /// <summary>
        /// Uploads with keep-best, so Steam keeps the stored score when the new one is not better,
        /// and OnLeaderboardUploadResult later clears the flag. This method is also reached from
        /// the find handler, after the combined find delegate has cleared IsRequesting, so its
        /// guard passes there.
        /// </summary>
        private static void SetScoreInternal(Steamworks.SteamLeaderboard_t leaderboard, int score)
        {
            if (!Initialized || IsRequesting)
                return;

            IsRequesting = true;
            var apiCall = Steamworks.SteamUserStats.UploadLeaderboardScore(
                leaderboard,
                Steamworks.ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest,
                score,
                null,
                0);

            new Steamworks.CallResult<Steamworks.LeaderboardScoreUploaded_t>()
            .Set(apiCall, OnLeaderboardUploadResult);
        }

        /// <summary>
        /// This method has no IsRequesting guard. It relies on the caller's checks, marks the
        /// request busy, and its upload callback clears the flag.
        /// </summary>
        private static void SetScoreAndDetailsInternal(Steamworks.SteamLeaderboard_t leaderboard, int score, int[] scoreDetails)
        {
            IsRequesting = true;
            var apiCall = Steamworks.SteamUserStats.UploadLeaderboardScore(
                leaderboard,
                Steamworks.ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest,
                score,
                scoreDetails,
                scoreDetails.Length);

            new Steamworks.CallResult<Steamworks.LeaderboardScoreUploaded_t>()
            .Set(apiCall, OnLeaderboardUploadResult);
        }

        /// <summary>
        /// This sets the score IF higher than the player score on teh steam leaderboard. 
        /// </summary>
        /// <param name="leaderboard"></param>
        /// <param name="score"></param>
        /// <param name="callback"></param>
        public static void SetScore(Steamworks.SteamLeaderboard_t leaderboard, int score, Steamworks.CallResult<Steamworks.LeaderboardScoreUploaded_t>.APIDispatchDelegate callback)
        {
            // Checks only Initialized, so it runs even while another request is in flight. The
            // result goes straight to callback instead of OnLeaderboardUploadResult.
            if (!Initialized)
                return;

            IsRequesting = true;
            var apiCall = Steamworks.SteamUserStats.UploadLeaderboardScore(
                leaderboard,
                Steamworks.ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest,
                score,
                null,
                0);

            new Steamworks.CallResult<Steamworks.LeaderboardScoreUploaded_t>()
            .Set(apiCall, callback);
        }

        /// <summary>
        /// Inclusive bound: with limit 500, a score of 500 passes and 501 fails.
        /// </summary>
        public static bool IsScoreWithinLimit(int score, int limit)
        {
            return score <= limit;
        }

        /// <summary>
        /// This creates or finds the leaderboard on Steam 
        /// </summary>
        /// <param name="leaderboardName"></param>
        /// <param name="callback"></param>
        private static void FindOrCreateLeaderboardInternal(string leaderboardName, Steamworks.CallResult<Steamworks.LeaderboardFindResult_t>.APIDispatchDelegate callback)
        {
            if (!Initialized || IsRequesting)
                return;

            // A null or empty name advances the queue so queued actions are not left waiting;
            // IsRequesting is never set on this path.
            if (!ValidLeaderboardName(leaderboardName))
            {
                TriggerNextRequest();
                return;
            }

            // New boards are created sorted descending with numeric display, so under keep-best
            // uploads the higher score is the one kept.
            var apiCall = Steamworks.SteamUserStats.FindOrCreateLeaderboard(
                leaderboardName,
                Steamworks.ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending,
                Steamworks.ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric);

            // CreateLeaderboardRequest marks the request busy now and combines
            // OnLeaderboardFindResult with callback, running them in that order. The flag is
            // therefore clear and the handle cached before callback starts the follow-up upload or
            // download, whose own IsRequesting guard would otherwise return.
            new Steamworks.CallResult<Steamworks.LeaderboardFindResult_t>()
            .Set(apiCall, CreateLeaderboardRequest(OnLeaderboardFindResult, callback));
        }

        /// <summary>
        /// This creates or finds the leaderboard on Steam with a specified callback. 
        /// </summary>
        /// <param name="leaderboardName"></param>
        /// <param name="callback"></param>
        public static void FindOrCreateLeaderboard(string leaderboardName, Steamworks.CallResult<Steamworks.LeaderboardFindResult_t>.APIDispatchDelegate callback)
        {
            // Public variant that does not touch IsRequesting or the handle cache, so only
            // callback sees the result and it can run alongside a queued request.
            if (!Initialized)
                return;

            if (!ValidLeaderboardName(leaderboardName))
                return;

            var apiCall = Steamworks.SteamUserStats.FindOrCreateLeaderboard(
            leaderboardName,
            Steamworks.ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending,
            Steamworks.ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric);

            new Steamworks.CallResult<Steamworks.LeaderboardFindResult_t>()
            .Set(apiCall, callback);
        }

        /// <summary>
        /// Looks up an existing board without creating it; like the public find-or-create, it
        /// leaves IsRequesting and the cache alone.
        /// </summary>
        public static void FindLeaderboard(string leaderboardName, Steamworks.CallResult<Steamworks.LeaderboardFindResult_t>.APIDispatchDelegate callback)
        {
            if (!Initialized)
                return;

            if (!ValidLeaderboardName(leaderboardName))
                return;

            SteamAPICall_t handle = Steamworks.SteamUserStats.FindLeaderboard(leaderboardName);
            new Steamworks.CallResult<Steamworks.LeaderboardFindResult_t>()
            .Set(handle, callback);
        }

        /// <summary>
        /// Stores the rank callback and downloads only the player's own row (entries 0), which
        /// routes the result to OnLeaderboardDownloadPlayerResult.
        /// </summary>
        public static void GetPlayerRank(string leaderboardName, Action<int> callback)
        {
            if (!Initialized || IsRequesting)
                return;

            onGetPlayerRank = callback;
            if (TryGetLeaderboard(leaderboardName, out var leaderboard))
            {
                GetLeaderBoardDataInternal(leaderboard, Steamworks.ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser, 0, null, true);
            }
            else
            {
                toAddLeaderboardName = leaderboardName;
                FindOrCreateLeaderboardInternal(leaderboardName, OnLeaderboardFindResultGetPlayerData);
            }
        }

        /// <summary>
        /// Passes the raw Steam result to callback; with entries 0 the around-user range is 0..0,
        /// the player's own row.
        /// </summary>
        public static void GetPlayerRank(Steamworks.SteamLeaderboard_t leaderboard, Steamworks.CallResult<Steamworks.LeaderboardScoresDownloaded_t>.APIDispatchDelegate callback)
        {
            if (Initialized)
                GetLeaderBoardData(leaderboard, Steamworks.ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser, 0, callback);
        }

        /// <summary>
        /// Shares the player-row download with GetPlayerRank. The handler reports the score to
        /// callback, and the whole row plus its detail values to leaderboardEntryCallback.
        /// </summary>
        public static void GetPlayerScore(string leaderboardName, Action<int> callback, Action<LeaderboardUserData, int[]> leaderboardEntryCallback)
        {
            if (!Initialized || IsRequesting)
                return;

            onGetPlayerScore = callback;
            onGetLeaderboardPlayerEntry = leaderboardEntryCallback;
            if (TryGetLeaderboard(leaderboardName, out var leaderboard))
            {
                GetLeaderBoardDataInternal(leaderboard, Steamworks.ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser, 0, null, true);
            }
            else
            {
                toAddLeaderboardName = leaderboardName;
                FindOrCreateLeaderboardInternal(leaderboardName, OnLeaderboardFindResultGetPlayerData);
            }
        }

        /// <summary>
        /// Same request as the handle-based GetPlayerRank; callback reads whatever it needs from
        /// the raw result.
        /// </summary>
        public static void GetPlayerScore(Steamworks.SteamLeaderboard_t leaderboard, Steamworks.CallResult<Steamworks.LeaderboardScoresDownloaded_t>.APIDispatchDelegate callback)
        {
            if (Initialized)
                GetLeaderBoardData(leaderboard, Steamworks.ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser, 0, callback);
        }

        /// <summary>
        /// Always goes through find-or-create; the matching find handler then downloads using the
        /// stored entries, callback and includeSelf.
        /// </summary>
        public static void GetLeaderboardEntries(string leaderboardName, Steamworks.ELeaderboardDataRequest type, int entries, Action<List<LeaderboardUserData>> callback, bool includeSelf = false)
        {
            if (!Initialized || IsRequesting)
                return;

            SteamLeaderboard.includeSelf = includeSelf;
            SteamLeaderboard.entries = entries;
            onGetEntries = callback;
            switch (type)
            {
                case Steamworks.ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal:
                    FindOrCreateLeaderboardInternal(leaderboardName, OnLeaderboardFindGetGlobalEntries);
                    break;
                case Steamworks.ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser:
                    FindOrCreateLeaderboardInternal(leaderboardName, OnLeaderboardFindGetEntriesAroundPlayer);
                    break;
                case Steamworks.ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends:
                    FindOrCreateLeaderboardInternal(leaderboardName, OnLeaderboardFindGetFriends);
                    break;
                // User-list requests and unknown types start nothing and leave IsRequesting clear,
                // though the callback and counts above are already stored.
                case Steamworks.ELeaderboardDataRequest.k_ELeaderboardDataRequestUsers:
                default:
                    return;
            }
        }
        /// <summary>
        /// Friends rows, requested as range 1..entries through GetLeaderBoardDataInternal.
        /// </summary>
        public static void GetLeaderboardFriendEntries(string leaderboardName, int entries, Action<List<LeaderboardUserData>> callback, bool includeSelf = false)
        {
            if (!Initialized || IsRequesting)
                return;

            SteamLeaderboard.includeSelf = includeSelf;
            SteamLeaderboard.entries = entries;
            onGetEntries = callback;
            if (TryGetLeaderboard(leaderboardName, out var leaderboard))
            {
                GetLeaderBoardDataInternal(leaderboard, Steamworks.ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends, entries, onGetEntries, includeSelf);
            }
            else
            {
                toAddLeaderboardName = leaderboardName;
                FindOrCreateLeaderboardInternal(leaderboardName, OnLeaderboardFindGetFriends);
            }
        }

        /// <summary>
        /// Top rows of the global board: entries 10 asks for ranks 1 through 10.
        /// </summary>
        public static void GetLeaderboardGlobalEntries(string leaderboardName, int entries, Action<List<LeaderboardUserData>> callback, bool includeSelf = false)
        {
            if (!Initialized || IsRequesting)
                return;

            SteamLeaderboard.includeSelf = includeSelf;
            SteamLeaderboard.entries = entries;
            onGetEntries = callback;
            if (TryGetLeaderboard(leaderboardName, out var leaderboard))
            {
                GetLeaderBoardDataInternal(leaderboard, Steamworks.ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, entries, onGetEntries, includeSelf);
            }
            else
            {
                toAddLeaderboardName = leaderboardName;
                FindOrCreateLeaderboardInternal(leaderboardName, OnLeaderboardFindGetGlobalEntries);
            }
        }

        /// <summary>
        /// Rows around the player: entries 10 asks for 5 above and 5 below. With entries 0 only the
        /// player's row is fetched, and that result goes to the player handler, which reports
        /// through the rank and score callbacks, not callback.
        /// </summary>
        public static void GetLeaderboardLocalEntries(string leaderboardName, int entries, Action<List<LeaderboardUserData>> callback, bool includeSelf = false)
        {
            if (!Initialized || IsRequesting)
                return;

            SteamLeaderboard.includeSelf = includeSelf;
            SteamLeaderboard.entries = entries;
            onGetEntries = callback;
            if (TryGetLeaderboard(leaderboardName, out var leaderboard))
            {
                GetLeaderBoardDataInternal(leaderboard, Steamworks.ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser, entries, onGetEntries, includeSelf);
            }
            else
            {
                toAddLeaderboardName = leaderboardName;
                FindOrCreateLeaderboardInternal(leaderboardName, OnLeaderboardFindGetEntriesAroundPlayer);
            }
        }

        /// <summary>
        /// This downloads leaderboard entries from Steam 
        /// </summary>
        /// <param name="leaderboard"></param>
        /// <param name="type"></param>
        /// <param name="entries"></param>
        private static void GetLeaderBoardDataInternal(Steamworks.SteamLeaderboard_t leaderboard, Steamworks.ELeaderboardDataRequest type, int entries, Action<List<LeaderboardUserData>> callback, bool includeSelf = false)
        {
            // Stores callback and includeSelf again because the find handlers call this directly
            // with the values read back from the statics.
            if (!Initialized || IsRequesting)
                return;

            SteamLeaderboard.includeSelf = includeSelf;
            onGetEntries = callback;
            // Set before the download starts; OnLeaderboardDownloadResult or
            // OnLeaderboardDownloadPlayerResult clears it.
            IsRequesting = true;
            switch (type)
            {
                case Steamworks.ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal:
                    var apiCall = Steamworks.SteamUserStats.DownloadLeaderboardEntries(
                        leaderboard,
                        type,
                        1,       // range start
                        entries); // range end
                    new Steamworks.CallResult<Steamworks.LeaderboardScoresDownloaded_t>()
                    .Set(apiCall, OnLeaderboardDownloadResult);
                    break;
                case Steamworks.ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser:
                    // The range is relative to the player's rank and halved by integer division:
                    // entries 10 gives -5..5, entries 7 gives -3..3, and entries 0 gives 0..0, the
                    // player's row alone.
                    apiCall = Steamworks.SteamUserStats.DownloadLeaderboardEntries(
                        leaderboard,
                        type,
                        -(entries / 2),       // range start
                        (entries / 2)); // range end

                    // Entries 0 marks a player-only lookup, handled by
                    // OnLeaderboardDownloadPlayerResult, which reads row 0 and feeds the rank,
                    // score and entry callbacks.
                    if (entries == 0)
                        new Steamworks.CallResult<Steamworks.LeaderboardScoresDownloaded_t>()
                        .Set(apiCall, OnLeaderboardDownloadPlayerResult);
                    else
                        new Steamworks.CallResult<Steamworks.LeaderboardScoresDownloaded_t>()
                        .Set(apiCall, OnLeaderboardDownloadResult);
                    break;
                case Steamworks.ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends:
                    apiCall = Steamworks.SteamUserStats.DownloadLeaderboardEntries(
                        leaderboard,
                        type,
                        1,       // range start
                        entries); // range end
                    new Steamworks.CallResult<Steamworks.LeaderboardScoresDownloaded_t>()
                    .Set(apiCall, OnLeaderboardDownloadResult);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Handle-based download that passes the raw result to callback without touching
        /// IsRequesting or the queue; its ranges match GetLeaderBoardDataInternal.
        /// </summary>
        public static void GetLeaderBoardData(Steamworks.SteamLeaderboard_t leaderboard, Steamworks.ELeaderboardDataRequest type, int entries, Steamworks.CallResult<Steamworks.LeaderboardScoresDownloaded_t>.APIDispatchDelegate callback)
        {
            if (!Initialized)
                return;

            switch (type)
            {
                case Steamworks.ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal:
                    var apiCall = Steamworks.SteamUserStats.DownloadLeaderboardEntries(
                        leaderboard,
                        type,
                        1,       // range start
                        entries); // range end
                    new Steamworks.CallResult<Steamworks.LeaderboardScoresDownloaded_t>()
                    .Set(apiCall, callback);
                    break;
                case Steamworks.ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser:
                    apiCall = Steamworks.SteamUserStats.DownloadLeaderboardEntries(
                        leaderboard,
                        type,
                        -(entries / 2),       // range start
                        (entries / 2)); // range end

                    if (entries == 0)
                        new Steamworks.CallResult<Steamworks.LeaderboardScoresDownloaded_t>()
                        .Set(apiCall, callback);
                    else
                        new Steamworks.CallResult<Steamworks.LeaderboardScoresDownloaded_t>()
                        .Set(apiCall, callback);
                    break;
                case Steamworks.ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends:
                    apiCall = Steamworks.SteamUserStats.DownloadLeaderboardEntries(
                        leaderboard,
                        type,
                        1,       // range start
                        entries); // range end
                    new Steamworks.CallResult<Steamworks.LeaderboardScoresDownloaded_t>()
                    .Set(apiCall, callback);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// When the leaderboard is downloaded, this will call the callback. 
        /// </summary>
        /// <param name="pCallback"></param>
        /// <param name="failure"></param>
        private static void OnLeaderboardDownloadResult(LeaderboardScoresDownloaded_t pCallback, bool failure)
        {
            var entries = new List<LeaderboardUserData>();
            var myId = SteamUser.GetSteamID();

            for (int i = 0; i < pCallback.m_cEntryCount; i++)
            {
                // A fresh detail buffer per row, sized by GameStatsHelper, so each entry keeps its
                // own detail values instead of sharing one array.
                var statsBufferCount = GameStatsHelper.GetLeaderboardStatsCount();
                int[] bufferDetails = new int[statsBufferCount];
                Steamworks.SteamUserStats.GetDownloadedLeaderboardEntry(
                        pCallback.m_hSteamLeaderboardEntries,
                        i,
                        out LeaderboardEntry_t entry,
                        bufferDetails,
                        statsBufferCount);

                // skip your own if it still shows up
                if (!includeSelf && myId.Equals(entry.m_steamIDUser))
                    continue;

                entries.Add(new LeaderboardUserData
                {
                    username = SteamFriends.GetFriendPersonaName(entry.m_steamIDUser),
                    rank = entry.m_nGlobalRank,
                    score = entry.m_nScore,
                    details = bufferDetails,
                });
            }
            // The flag is cleared before the callback so a new request made inside it is accepted.
            // The callback is dropped before it runs so a later result cannot reach it.
            IsRequesting = false;
            var entriesCallback = onGetEntries;
            onGetEntries = null;
            entriesCallback?.Invoke(entries);
            // If the callback started a new request, IsRequesting is set again and this call
            // leaves the queue waiting for that request.
            TriggerNextRequest();
        }
        /// <summary>
        /// Reads only row 0, which is the player's own row when the range is 0..0.
        /// </summary>
        private static void OnLeaderboardDownloadPlayerResult(LeaderboardScoresDownloaded_t pCallback, bool failure)
        {
            var statsBufferCount = GameStatsHelper.GetLeaderboardStatsCount();
            int[] bufferDetails = new int[statsBufferCount];
            Steamworks.SteamUserStats.GetDownloadedLeaderboardEntry(
                      pCallback.m_hSteamLeaderboardEntries,
                      0,
                      out LeaderboardEntry_t entry,
                      bufferDetails,
                      statsBufferCount);

            // Cleared before the callbacks, as in the list handler, so they can start a new
            // request.
            IsRequesting = false;
            // An empty persona name for the row's user marks a missing entry, reported as rank and
            // score -1.
            if (string.IsNullOrEmpty(SteamFriends.GetFriendPersonaName(entry.m_steamIDUser)))
            {
                entry.m_nGlobalRank = -1;
                entry.m_nScore = -1;
            }

            var entries = new LeaderboardUserData
            {
                username = SteamFriends.GetFriendPersonaName(entry.m_steamIDUser),
                rank = entry.m_nGlobalRank,
                score = entry.m_nScore,
                details = bufferDetails,
            };

            // The callbacks are taken and cleared before any of them runs, so callbacks stored by
            // a request started inside one are not wiped here.
            var rankCallback = onGetPlayerRank;
            var scoreCallback = onGetPlayerScore;
            var entryCallback = onGetLeaderboardPlayerEntry;
            onGetPlayerRank = null;
            onGetPlayerScore = null;
            onGetLeaderboardPlayerEntry = null;

            rankCallback?.Invoke(entry.m_nGlobalRank);
            scoreCallback?.Invoke(entry.m_nScore);
            entryCallback?.Invoke(entries, bufferDetails);
            TriggerNextRequest();
        }

        /// <summary>
        /// Returns the total entry count Steam reports for this handle, not a list of rows like the
        /// name-based overload.
        /// </summary>
        public static int GetLeaderboardEntries(Steamworks.SteamLeaderboard_t leaderboard)
        {
            return Steamworks.SteamUserStats.GetLeaderboardEntryCount(leaderboard);
        }

        /// <summary>
        /// Marks the request busy when the find call is registered; combining the delegates puts
        /// requestCallback first in invocation order.
        /// </summary>
        private static CallResult<LeaderboardFindResult_t>.APIDispatchDelegate CreateLeaderboardRequest(CallResult<LeaderboardFindResult_t>.APIDispatchDelegate requestCallback, CallResult<LeaderboardFindResult_t>.APIDispatchDelegate callback)
        {
            IsRequesting = true;
            return requestCallback + callback;
        }
        /// <summary>
        /// Clears the busy flag so the chained handler's guard passes, and caches the handle under
        /// the name stored by the caller.
        /// </summary>
        private static void OnLeaderboardFindResult(LeaderboardFindResult_t callback, bool failure)
        {
            IsRequesting = false;
            leaderboards.TryAdd(toAddLeaderboardName, callback.m_hSteamLeaderboard);
        }

        /// <summary>
        /// On a failure or a board that was not found, IsRequesting is already clear from
        /// OnLeaderboardFindResult, so only the queue needs advancing. Otherwise it uploads the
        /// score stored by SetScore.
        /// </summary>
        private static void OnLeaderboardFindResultSetScore(LeaderboardFindResult_t callback, bool failure)
        {
            if (failure || callback.m_bLeaderboardFound == 0)
            {
                TriggerNextRequest();
                return;
            }
            SetScoreInternal(callback.m_hSteamLeaderboard, score);
        }

        /// <summary>
        /// Same as the score-only handler, but uploads the stored score together with its detail
        /// values.
        /// </summary>
        private static void OnLeaderboardFindResultSetScoreAndDetails(LeaderboardFindResult_t callback, bool failure)
        {
            if (failure || callback.m_bLeaderboardFound == 0)
            {
                TriggerNextRequest();
                return;
            }
            SetScoreAndDetailsInternal(callback.m_hSteamLeaderboard, score, scoreDetails);
        }

        /// <summary>
        /// Downloads the player's row with entries 0 and no list callback, so the result reaches
        /// the stored rank, score and entry callbacks.
        /// </summary>
        private static void OnLeaderboardFindResultGetPlayerData(LeaderboardFindResult_t callback, bool failure)
        {
            GetLeaderBoardDataInternal(callback.m_hSteamLeaderboard, Steamworks.ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser, 0, null, true);
        }
        /// <summary>
        /// The three list handlers read entries, onGetEntries and includeSelf back from the statics
        /// set by the public call.
        /// </summary>
        private static void OnLeaderboardFindGetGlobalEntries(LeaderboardFindResult_t callback, bool failure)
        {
            GetLeaderBoardDataInternal(callback.m_hSteamLeaderboard, Steamworks.ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, entries, onGetEntries, includeSelf);
        }

        private static void OnLeaderboardFindGetEntriesAroundPlayer(LeaderboardFindResult_t callback, bool failure)
        {
            GetLeaderBoardDataInternal(callback.m_hSteamLeaderboard, Steamworks.ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser, entries, onGetEntries, includeSelf);
        }

        private static void OnLeaderboardFindGetFriends(LeaderboardFindResult_t callback, bool failure)
        {
            GetLeaderBoardDataInternal(callback.m_hSteamLeaderboard, Steamworks.ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends, entries, onGetEntries, includeSelf);
        }

        /// <summary>
        /// Clears the flag and advances the queue. The result is not checked.
        /// </summary>
        private static void OnLeaderboardUploadResult(LeaderboardScoreUploaded_t callback, bool failure)
        {
            IsRequesting = false;
            TriggerNextRequest();
        }

        /// <summary>
        /// This is a filter that supports the leaderboard name
        /// </summary>
        /// <param name="leaderboardName"></param>
        /// <returns></returns>
        private static bool ValidLeaderboardName(string leaderboardName)
        {
            // Only null and empty names are rejected; whitespace-only names pass.
            if (string.IsNullOrEmpty(leaderboardName))
                return false;

            return true;
        }

        private static bool TryGetLeaderboard(string leaderboardName, out Steamworks.SteamLeaderboard_t leaderboard)
        {
            leaderboard = default;
            return false;
        }
    }
}
