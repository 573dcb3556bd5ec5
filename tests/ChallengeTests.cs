/*
 * Drives the game with TestGame scripts of frame waits, calls and prints, then checks the printed
 * values in order and searches the log for reward and ending lines. Challenges are finished
 * without building: points are added, the dealt hand is handed back with negative counts and the
 * end check is called, so the ranking follows from the added points alone. Weekly tests fix the
 * online clock with a loopback TimeHost named in an environment variable. Leaderboard tests switch
 * the user between runs of one TestGame so several scores accumulate.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Selvinia.Tests
{
    /// <summary>
    /// Challenges, weekly challenges and leaderboards through the start. Building placement is not
    /// typed here: a challenge is "played" by adding points (Game.AddPoints) and handing its cards
    /// back (Game.AddBuilding with negative counts), then the game checks its end
    /// (Game.CheckGameOverAndCoopState), as after the last card is built.
    /// </summary>
    public class ChallengeTests
    {
        private static List<string> Shown(string output) => TestGame.Shown(output);

        /// <summary>
        /// Regex.Escape makes the part match literally, so "AddReward: 200 XP" is counted as plain
        /// text; the tests use this count to prove a reward is logged exactly once.
        /// </summary>
        private static int Count(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;

        // challenge_01 deals Keep 1, House 4, Lumberjack 2, Farm 2; rankings 40 / 80 / 120.
        private static readonly string[] HandBackChallenge01 =
        {
            "call Game.AddBuilding Keep -1",
            "call Game.AddBuilding House -4",
            "call Game.AddBuilding Lumberjack -2",
            "call Game.AddBuilding Farm -2",
            "call Game.CheckGameOverAndCoopState",
            "frames 300",
        };

        /// <summary>
        /// Flattens single commands and arrays such as HandBackChallenge01 into one script, keeping
        /// their order; a part that is neither a string nor a string[] fails the cast.
        /// </summary>
        private static string[] Commands(params object[] parts)
        {
            List<string> commands = new List<string>();
            foreach (object part in parts)
            {
                if (part is string[] many) commands.AddRange(many);
                else commands.Add((string)part);
            }
            return commands.ToArray();
        }

        /// <summary>
        /// Printed before play, it reads False while the second challenge is locked; after the
        /// first challenge is won it reads True.
        /// </summary>
        private const string SecondChallengeToggle = "ChallengesMap.challengesToggleGroup.transform.m_Children.1.gameObject.m_Components.1.Toggle.interactable";

        /// <summary>
        /// 90 points fall between Silver (80) and Gold (120), so the ranking is Silver and the
        /// medal XP is Bronze 100 plus Silver 200 = 300; the second Run on the same TestGame then
        /// checks that the unlock was kept.
        /// </summary>
        [Fact]
        public void J18_ChallengeIsPickedPlayedRankedRewardedAndLeadsToTheNext()
        {
            using TestGame game = new TestGame();
            string output = game.Run(Commands(
                "frames 120",
                "print " + SecondChallengeToggle,
                "call ChallengePathPanel.SetContentActive true",
                "frames 5",
                "print MainMenu.currentChallenge.Loca",
                "call ChallengePathPanel.SelectStart",
                "frames 300",
                "print GameData.loadedData.challengeData.challengeId",
                "print ChallengeInfoPanel.challengeNameLocaText.GetText",
                // Its rules: the challenge's own hand (four stacks), the gold points as the target.
                "print Game.localPlayer.GetCurrentSelectableBuildings.Count",
                "print PointsManager.TargetMapPoints",
                "call Game.AddPoints 90",
                "frames 100",
                HandBackChallenge01,
                "print Game.localPlayer.GetGameOverState",
                "print GameManager.highscores.challengeDatas.0.ranking",
                "print GameManager.highscores.challengeDatas.0.highscore",
                "print GameOver.receivedMedalXp",
                "print MapRatingPanel.nextChallengeButton.interactable",
                "call MapRatingPanel.NextChallenge",
                "frames 300",
                "print GameData.loadedData.challengeData.challengeId"));

            // Order: locked toggle, picked challenge, loaded id, title, hand stacks, gold target,
            // end state, ranking, stored highscore, medal XP, next button, next loaded id.
            Assert.Equal(new[] { "False", "challenge_01_title", "challenge_01", "First Steps", "4", "120", "ChallengeCannotBuildWon", "Silver", "90", "300", "True", "challenge_02" }, Shown(output));
            Assert.Contains("YOU WON WITH: Silver", output);
            // Bronze (100) and Silver (200) are paid once, not again at the end of the game.
            Assert.Equal(1, Count(output, "AddReward: 200 XP"));
            Assert.Equal(1, Count(output, "AddReward: 100 XP"));

            // Next start: the second challenge is open and is the one picked first.
            string next = game.Run("frames 120",
                "print " + SecondChallengeToggle,
                "call ChallengePathPanel.SetContentActive true",
                "frames 5",
                "print MainMenu.currentChallenge.Loca");
            Assert.Equal(new[] { "True", "challenge_02_title" }, Shown(next));
        }

        /// <summary>
        /// Here the challenge is played through input: UseOption1 picks each card stack, then its
        /// cards are built on the listed cells, 1 + 4 + 2 + 2 = 9 placements for the whole hand. No
        /// end check is called, so the printed state shows the game ended by itself once the hand
        /// was empty.
        /// </summary>
        [Fact]
        public void ChallengePlayedCardByCardEndsByItselfWhenTheHandIsEmptyWithTheRankingOfItsPoints()
        {
            List<string> commands = new List<string> { "frames 120", "call ChallengePathPanel.SetContentActive true", "frames 5", "call ChallengePathPanel.SelectStart", "frames 300" };
            // Keep, then the houses, farms and lumberjacks (cards in the order of their types) around it.
            string[][] cellsByCard = { new[] { "6 9" }, new[] { "4 9", "5 7", "8 9", "8 7" }, new[] { "5 8", "9 9" }, new[] { "3 8", "6 6" } };
            foreach (string[] cells in cellsByCard)
            {
                commands.Add("action UseOption1");
                commands.Add("frames 5");
                foreach (string cell in cells)
                {
                    commands.AddRange(new[] { "hover " + cell, "frames 30", "action Build", "frames 200" });
                }
            }
            commands.AddRange(new[]
            {
                "frames 300",
                "print Game.localPlayer.GetBuiltBuildings.Count",
                "print Game.localPlayer.GetCurrentSelectableBuildings.Count",
                "print Game.localPlayer.GetCurrentPoints",
                "print Game.localPlayer.GetGameOverState",
                "print GameManager.highscores.challengeDatas.Count",
                "print GameManager.highscores.challengeDatas.0.ranking",
            });

            using TestGame game = new TestGame();
            List<string> shown = Shown(game.Run(commands.ToArray()));

            // challenge_01: Bronze 40, Silver 80, Gold 120; these cells give 41 points.
            Assert.Equal(new[] { "9", "0", "41", "ChallengeCannotBuildWon", "1", "Bronze" }, shown);
        }

        /// <summary>
        /// 30 points stay below Bronze (40), so the hand-back ends the challenge lost: no highscore
        /// entry, no medal XP, a disabled next button and, back in the main menu, a second toggle
        /// that is still not interactable.
        /// </summary>
        [Fact]
        public void ChallengeEndedBelowBronzeIsLostPaysNoMedalAndKeepsTheNextLocked()
        {
            using TestGame game = new TestGame();
            string output = game.Run(Commands(
                "frames 120",
                "call ChallengePathPanel.SetContentActive true",
                "frames 5",
                "call ChallengePathPanel.SelectStart",
                "frames 300",
                "call Game.AddPoints 30",
                "frames 100",
                HandBackChallenge01,
                "print Game.localPlayer.GetGameOverState",
                "print GameManager.highscores.challengeDatas.Count",
                "print GameOver.receivedMedalXp",
                "print MapRatingPanel.nextChallengeButton.interactable",
                "call GameManager.OpenMainMenu",
                "frames 300",
                "print " + SecondChallengeToggle));

            Assert.Contains("YOU CANNOT BUILD ANYTHING NEW", output);
            Assert.Equal(new[] { "ChallengeLost", "0", "0", "False", "False" }, Shown(output));
        }

        /// <summary>
        /// The time host the game asks (SELVINIA_TIME_HOST): a loopback HTTP listener that answers
        /// every request with 200 and the given Date header.
        /// </summary>
        private sealed class TimeHost : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            private readonly Thread thread;
            public string Address { get; }

            /// <summary>
            /// A TcpListener on port 0 lets the system pick a free port, which is read, released
            /// and then taken by the HTTP listener; Address holds host and port without a scheme.
            /// </summary>
            public TimeHost(DateTime utc)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Address = "127.0.0.1:" + port;
                listener.Prefixes.Add("http://" + Address + "/");
                listener.Start();
                // The "r" format gives the RFC 1123 form of an HTTP Date header, with invariant
                // culture so day and month names do not follow the machine's locale; it is
                // formatted once, so every answer carries the same time.
                string date = utc.ToString("r", System.Globalization.CultureInfo.InvariantCulture);
                // GetContext blocks until a request comes; after Dispose closes the listener it
                // throws one of the caught exception types and the thread ends. IsBackground keeps
                // a blocked thread from holding the process open.
                thread = new Thread(() =>
                {
                    try
                    {
                        while (listener.IsListening)
                        {
                            HttpListenerContext context = listener.GetContext();
                            context.Response.Headers["Date"] = date;
                            context.Response.StatusCode = 200;
                            context.Response.Close();
                        }
                    }
                    catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                    {
                    }
                }) { IsBackground = true };
                thread.Start();
            }

            public void Dispose()
            {
                listener.Close();
            }
        }

        // weekly_01 runs from 2026-01-01 00:00:00 to 2027-12-31 23:59:59; rankings 50 / 100 / 150.
        [Fact]
        public void J19_WeeklyChallengeIsOfferedWithTheOnlineTimeStartedAndItsScoreSubmitted()
        {
            using TimeHost host = new TimeHost(new DateTime(2027, 12, 30, 12, 0, 0, DateTimeKind.Utc));
            using TestGame game = new TestGame();
            // The host answers 36 hours before weekly_01 ends, so the weekly is inside its range
            // and is offered.
            game.Environment["SELVINIA_TIME_HOST"] = host.Address;
            // Each wait lets real time pass for the answers of the time host.
            string output = game.Run(
                "wait 5",
                // Only the start panel counts down from here on: it must keep its own time.
                "call PeriodicChallengePanel.gameObject.SetActive false",
                "print PeriodicChallengeStartPanel.gameObject.activeSelf",
                "print PeriodicChallengeStartPanel.periodicChallenge.ID",
                "print PeriodicChallengeStartPanel.titleTextField.text",
                "print PeriodicChallengeStartPanel.countdownField.text",
                "frames 240",
                "print PeriodicChallengeStartPanel.countdownField.text",
                "call PeriodicChallengeStartPanel.StartMap",
                "frames 300",
                "print GameData.loadedData.IsPeriodicChallenge",
                "print GameData.loadedData.challengeData.challengeId",
                "call Game.AddPoints 120",
                "frames 100",
                "call Game.AddBuilding Keep -1",
                "call Game.AddBuilding House -5",
                "call Game.AddBuilding Lumberjack -3",
                "call Game.AddBuilding Farm -3",
                "call Game.AddBuilding Market -1",
                "call Game.CheckGameOverAndCoopState",
                "wait 5",
                "print Game.localPlayer.GetGameOverState",
                "call GameManager.OpenMainMenu",
                "wait 5",
                "print PeriodicChallengeStartPanel.personalBestScoreField.text",
                "print PeriodicChallengeStartPanel.steamLeaderboardReader.rankField.text",
                "print PeriodicChallengeStartPanel.steamLeaderboardReader.scoreField.text");

            // Entries 0-2 are the start panel, 3 and 4 the countdown before and after 240 frames,
            // and 5-10 the run: periodic flag, id, end state, personal best, own rank and
            // leaderboard score.
            List<string> shown = Shown(output);
            Assert.Equal(new[] { "True", "weekly_01", "Weekly Challenge #1" }, shown.GetRange(0, 3));
            // 1 day 11:59:59 left at the answered time (less the frames run); four seconds later it shows four seconds less.
            TimeSpan before = ParseClock(shown[3]);
            TimeSpan after = ParseClock(shown[4]);
            // The frames and waits before the first print use part of the 36 hours, hence a window
            // just below 36.
            Assert.InRange(before.TotalHours, 35.9, 36.0);
            // 240 frames are taken as about four seconds of real time; 3 to 5 seconds allows for
            // frame timing.
            Assert.InRange((before - after).TotalSeconds, 3, 5);
            // 120 points lie between Silver (100) and Gold (150) of the weekly.
            Assert.Equal(new[] { "True", "weekly_01", "ChallengeCannotBuildWon", "120", "1", "120" }, shown.GetRange(5, 6));
            // Medal rewards once, although the weekly keeps no challenge highscore entry.
            Assert.Equal(1, Count(output, "AddReward: 200 XP"));
        }

        /// <summary>
        /// Hours may exceed 23: "35:59:50" becomes a TimeSpan of 1 day 11:59:50, so TotalHours
        /// stays about 35.99. A text with fewer than three parts throws IndexOutOfRangeException.
        /// </summary>
        private static TimeSpan ParseClock(string text)
        {
            string[] parts = text.Split(':');
            return new TimeSpan(int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2]));
        }

        /// <summary>
        /// The host answers one second after weekly_01 ends; the printed year shows the game took
        /// its time from the host, and the panel stays inactive with no periodic challenge.
        /// </summary>
        [Fact]
        public void WeeklyChallengeIsNotOfferedWhenTheOnlineTimeIsOutOfItsRange()
        {
            using TimeHost host = new TimeHost(new DateTime(2028, 1, 1, 0, 0, 1, DateTimeKind.Utc));
            using TestGame game = new TestGame();
            game.Environment["SELVINIA_TIME_HOST"] = host.Address;
            string output = game.Run(
                "wait 5",
                "print GlobalTime.GetTime.Year",
                "print PeriodicChallengeStartPanel.gameObject.activeSelf",
                "print PeriodicChallengeStartPanel.periodicChallenge");

            Assert.Equal(new[] { "2028", "False", "null" }, Shown(output));
        }

        /// <summary>
        /// Each upload is a separate run under a different SELVINIA_USER, so all three scores sit
        /// in "Weekly #1" when read back. Ranked by score, 220, 150 and 90 get #1 to #3, and the
        /// reader's own fields show the current user's rank 2 and score 150.
        /// </summary>
        [Fact]
        public void J20_ScoresOfSeveralPlayersAreUploadedAndReadBackWithRanks()
        {
            using TestGame game = new TestGame();
            foreach ((string user, int score) in new[] { ("Alice", 150), ("Bob", 220), ("Carol", 90) })
            {
                game.Environment["SELVINIA_USER"] = user;
                game.Run("frames 120", $"call SteamLeaderboard.SetScore \"Weekly #1\" {score}", "frames 10");
            }

            game.Environment["SELVINIA_USER"] = "Alice";
            // 100 is below the stored 150, so this upload leaves that entry unchanged.
            string output = game.Run(
                "frames 120",
                // A lower score does not replace Alice's best.
                "call SteamLeaderboard.SetScore \"Weekly #1\" 100",
                "frames 10",
                "call SteamLeaderboardReader.UpdateElements \"Weekly #1\"",
                "frames 20",
                "print SteamLeaderboardReader.uiEntries.Count",
                "print SteamLeaderboardReader.uiEntries.0.rankField.text",
                "print SteamLeaderboardReader.uiEntries.0.nameField.text",
                "print SteamLeaderboardReader.uiEntries.0.scoreField.text",
                "print SteamLeaderboardReader.uiEntries.1.rankField.text",
                "print SteamLeaderboardReader.uiEntries.1.nameField.text",
                "print SteamLeaderboardReader.uiEntries.1.scoreField.text",
                "print SteamLeaderboardReader.uiEntries.2.rankField.text",
                "print SteamLeaderboardReader.uiEntries.2.nameField.text",
                "print SteamLeaderboardReader.rankField.text",
                "print SteamLeaderboardReader.scoreField.text",
                "call SteamLeaderboardOverlay.OpenSteamLeaderboard");

            Assert.Equal(new[] { "3", "#1", "Bob", "220", "#2", "Alice", "150", "#3", "Carol", "2", "150" }, Shown(output));
            Assert.Contains("Platform overlay (not shown):", output);
        }

        // Entries asked for while an upload runs wait in the queue and are read once it ends.
        [Fact]
        public void J20_EntriesAskedForDuringAnUploadAreReadAfterIt()
        {
            using TestGame game = new TestGame();
            // No frames pass between SetScore and UpdateElements, so the read is requested while
            // the upload runs; one entry with rank 1 and score 150 shows it was read after the
            // upload ended.
            string output = game.Run("frames 120",
                "call SteamLeaderboard.SetScore \"Weekly #1\" 150",
                "call SteamLeaderboardReader.UpdateElements \"Weekly #1\"",
                "frames 20",
                "print SteamLeaderboardReader.uiEntries.Count",
                "print SteamLeaderboardReader.rankField.text",
                "print SteamLeaderboardReader.scoreField.text");

            Assert.Equal(new[] { "1", "1", "150" }, Shown(output));
        }
    }
}
