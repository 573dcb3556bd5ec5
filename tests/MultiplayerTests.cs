/*
 * Integration tests that drive the game through typed command lists covering multiplayer lobbies,
 * joining, passing game data, turns and game end. Each test starts a TestGame, runs its commands
 * with "frames N" steps so the game can process them, then asserts on the returned log text.
 * TestGame.Shown pulls the printed values, and any value a call returns, out of that log in order.
 * The second player is an in-process client, so its replies are typed in as calls.
 * StartTwoPlayerGame builds the shared prefix that every J22 test and the versus-rule test extend.
 */
using Xunit;

namespace Selvinia.Tests
{
    public class MultiplayerTests
    {
        // The platform lobby of the host (first lobby of the stand-in), as typed input.
        private const string FirstLobby = "{\"m_SteamID\":109212290963734529}";

        [Fact]
        public void J21_HostAPlatformLobbyListItLetASecondPlayerInSendTheGameDataAndKick()
        {
            using TestGame game = new TestGame();
            // The second player is connected only after the host lobby exists and has been listed,
            // so the lobby list shows a single entry. That entry is the host's, named from the
            // typed input.
            string output = game.Run("frames 120",
                "set MultiplayerHostPanel.multiplayerStartPane.customLobbyNameInput Alices Game",
                "set MultiplayerHostPanel.multiplayerStartPane.publicLobbyToggle true",
                "call MultiplayerHostPanel.SelectHostServerOnline",
                "frames 5",
                "print LobbyManager.lobbyName.text",
                "call LobbyList.RefreshPublicSteamLobbies",
                "frames 5",
                "print LobbyList.steamLobbyEntries.Count",
                "print LobbyList.steamLobbyEntries.0.nameText.text",
                "call NetworkServer.ConnectInProcessClient",
                "call NetworkManager.connectedPlayers.1.SetPlayerName Bob",
                "frames 2",
                "print LobbyManager.connectedPlayerEntries.Count",
                "print LobbyManager.connectedPlayerEntries.1.playerId",
                "call MultiplayerHostPanel.multiplayerStartPane.mpModeCoopToggle.set_isOn true",
                "frames 2",
                "print MultiplayerJoinPanel.multiplayerStartPane.mpModeCoopToggle.isOn",
                "print MultiplayerJoinPanel.multiplayerStartPane.customGoalInput.text",
                "call LobbyManager.KickPlayer 7",
                "call LobbyManager.KickPlayer 1",
                "frames 3",
                "print NetworkManager.connectedPlayersCount",
                "print LobbyManager.connectedPlayerEntries.Count");

            Assert.Contains("STEAM: OnLobbyCreated: Alices Game", output);
            // The data broadcast reflects the host's coop toggle and a goal of 200, which the test
            // never sets. The join panel's prints of True and 200 show that the same values
            // reached the client-side panel.
            Assert.Contains("NETWORK PLAYER: RpcUpdateGameData: Medium Hexagon Normal  200 Short MultiplayerCoop", output);
            Assert.Contains("NETWORK MANAGER: OnClientStopped [displayName = Bob, playerId = 1]", output);
            // "connection(1)" is the value returned by ConnectInProcessClient. KickPlayer 7 names
            // no connected player and changes nothing. Only KickPlayer 1 removes the second
            // player, which brings both counts from 2 back to 1.
            Assert.Equal(new[] { "Alices Game", "1", "Alices Game", "connection(1)", "2", "1", "True", "200", "1", "1" }, TestGame.Shown(output));
        }

        [Fact]
        public void J21_ALobbyWhoseGameRunsCannotBeJoined()
        {
            using TestGame game = new TestGame();
            // The extra member is added to the host's own lobby, and the game is then marked as
            // started. The list entry already fetched is therefore a running game when its join
            // button is clicked.
            string output = game.Run("frames 120",
                "set MultiplayerHostPanel.multiplayerStartPane.publicLobbyToggle true",
                "call MultiplayerHostPanel.SelectHostServerOnline",
                "frames 5",
                "call LobbyList.RefreshPublicSteamLobbies",
                "frames 5",
                "call SteamStandIn.AddLobbyMember " + FirstLobby + " Bob",
                "call SteamLobby.OnStartGame",
                "call LobbyList.steamLobbyEntries.0.OnJoinLobbyClicked",
                "frames 3",
                "print DialogPanel.text.locaId",
                "print LobbyList.steamLobbyEntries.0.joinButton.interactable");

            // No join attempt may reach the platform, so the refusal has to happen before any
            // lobby join call.
            Assert.DoesNotContain("STEAM: JoinLobby", output);
            // Shown[0] is a value returned earlier in the run. The dialog's localisation key and
            // the disabled join button are therefore read at 1 and 2.
            Assert.Equal("ui_multiplayer_cannot_join_running_description", TestGame.Shown(output)[1]);
            Assert.Equal("False", TestGame.Shown(output)[2]);
        }

        [Fact]
        public void J21_JoiningAnAddressWhereNoHostAnswersLeavesTheClientStopped()
        {
            using TestGame game = new TestGame();
            // The join dialog asks twice: first for the player name, then for the address. The
            // address is typed with commas and appears in dotted form in the join log line.
            string output = game.Run("frames 120",
                "call MultiplayerJoinPanel.SelectConnectLAN",
                "frames 2",
                "set DialogPanel.inputField Carol",
                "call DialogPanel.positiveButton.onClick.Invoke",
                "frames 2",
                "set DialogPanel.inputField 127,0,0,1",
                "call DialogPanel.positiveButton.onClick.Invoke",
                "frames 5",
                "print NetworkClient.active",
                "print NetworkPlayer.GetPlayerNameFromPlayerPrefs");

            Assert.Contains("JOIN SERVER LAN... tcp4://127.0.0.1/", output);
            Assert.Contains("NETWORK MANAGER: OnClientDisconnect", output);
            // The client is inactive once the connection fails. The name typed in the first dialog
            // was still stored in player prefs before the failure.
            Assert.Equal(new[] { "False", "Carol" }, TestGame.Shown(output));
        }

        [Fact]
        public void J21_GameDataReceivedByAClientBecomesTheActiveDataWithItsBuildingsFound()
        {
            using TestGame game = new TestGame();
            // The RpcSetLoadedGameData payload is pushed to player 0 directly, as if it came from
            // the host. It holds two buildings for player 1, and only b2 is a Farm.
            string output = game.Run("frames 120",
                "call MultiplayerHostPanel.SelectHostServerLAN",
                "frames 2",
                "set DialogPanel.inputField Alice",
                "call DialogPanel.positiveButton.onClick.Invoke",
                "frames 2",
                "call NetworkServer.ConnectInProcessClient",
                "call NetworkManager.connectedPlayers.0.RpcSetLoadedGameData {\"gameMode\":3,\"builtBuildings\":[{\"playerId\":\"1\",\"buildingId\":\"b1\",\"buildingType\":\"House\",\"coordinates\":{\"x\":3,\"z\":4},\"points\":5},{\"playerId\":\"1\",\"buildingId\":\"b2\",\"buildingType\":\"Farm\",\"coordinates\":{\"x\":4,\"z\":4},\"points\":3}]}",
                "call GameData.loadedData.GetBuiltBuildingsByTypeCached Farm",
                "print GameData.loadedData.GetCurrentGameMode",
                "print MainMenu.loadedDataSynchedPlayerIds");

            // The answer reached the server, which still waits for the second player.
            Assert.Contains("NETWORK PLAYER: CmdOnClientLoadedGameDataSet: displayName = Player, playerId = 0", output);
            // The farm is found in the cache of the data now active (null if another object were active).
            System.Collections.Generic.List<string> shown = TestGame.Shown(output);
            Assert.Contains("b2", shown[1]);
            // gameMode 3 in the payload prints as MultiplayerCoop. Only player 0 is listed as
            // synced, matching the server log that still waits for the second player.
            Assert.Equal(new[] { "MultiplayerCoop", "[0]" }, shown.GetRange(2, 2));
        }

        // Host "Alice" and an in-process second player "Bob" start a multiplayer game: the
        // stand-in runs no second process, so Bob's client answers (data loaded, game started)
        // are typed in.
        private static string[] StartTwoPlayerGame(bool coop, params string[] then)
        {
            // Order matters here. The coop toggle is set before the second client connects and
            // before the start, and the synced id 1 is added before OnLoadedDataIsSynced runs. The
            // long 400-frame step lets the game load before the second player's start is reported.
            // ConnectInProcessClient's returned "connection(1)" becomes shown[0] in every test
            // using this helper.
            System.Collections.Generic.List<string> commands = new System.Collections.Generic.List<string>
            {
                "frames 120",
                "call MultiplayerHostPanel.SelectHostServerLAN",
                "frames 2",
                "set DialogPanel.inputField Alice",
                "call DialogPanel.positiveButton.onClick.Invoke",
                "frames 2",
                "call MultiplayerHostPanel.multiplayerStartPane.mpModeCoopToggle.set_isOn " + (coop ? "true" : "false"),
                "call NetworkServer.ConnectInProcessClient",
                "call NetworkManager.connectedPlayers.1.SetPlayerName Bob",
                "call MultiplayerHostPanel.SelectStartGame",
                "frames 5",
                "call MainMenu.loadedDataSynchedPlayerIds.Add 1",
                "call MainMenu.OnLoadedDataIsSynced",
                "frames 400",
                "set NetworkManager.connectedPlayers.1.gameStarted true",
                "call NetworkManager.connectedPlayers.1.RpcRequestGameStarted",
                "frames 5",
            };
            // Test-specific commands run only after the whole start sequence, so each begins with
            // the host holding the first turn.
            commands.AddRange(then);
            return commands.ToArray();
        }

        [Fact]
        public void J22_VersusTurnsPassTheOtherPlayersBuildAppearsAndTheGameEndsWithTheVersusPanel()
        {
            using TestGame game = new TestGame();
            // Ending the host's turn hands it to the second player. That player's building call
            // must appear on the host's cell 53, and the host gets the turn back after it. The
            // host's MPWon alone does not open the versus panel while the second player still has
            // a turn.
            string output = game.Run(StartTwoPlayerGame(false,
                "print Game.localPlayer.HasTurn",
                "call Game.localPlayer.EndCurrentTurn",
                "frames 5",
                "print NetworkManager.connectedPlayers.1.HasTurn",
                "print HexGrid.cells.53.BuildingType",
                "call NetworkManager.connectedPlayers.1.AddBuiltBuilding {\"playerId\":\"1\",\"buildingType\":\"House\",\"coordinates\":{\"x\":3,\"z\":4},\"points\":5}",
                "frames 5",
                "print HexGrid.cells.53.BuildingType",
                "call NetworkManager.connectedPlayers.1.EndCurrentTurn",
                "frames 5",
                "print Game.localPlayer.HasTurn",
                "call Game.localPlayer.SetGameOverState MPWon",
                "call Game.localPlayer.EndCurrentTurn",
                "frames 5",
                "print IngameMultiplayerPanel.multiplayerVSGameOverPanel.isActive",
                "call NetworkManager.connectedPlayers.1.EndCurrentTurn",
                "frames 5",
                "print IngameMultiplayerPanel.multiplayerVSGameOverPanel.isActive",
                "print IngameMultiplayerPanel.multiplayerVSGameOverPanel.playerListContainer.childCount"));

            // The logged position has a third component equal to -(x + z). For x 3 and z 4 that is
            // -7.
            Assert.Contains("NETWORK PLAYER: RpcOnPlayerBuiltBuilding House at (3, -7, 4) [playerId = 1]", output);
            Assert.Contains("GAME - EndMultiplayerGame", output);
            // Connection, then: host's turn, Bob's turn, empty cell, Bob's house, host's turn again,
            // no end while Bob still has his last turn, then the versus panel with 2 players + 2 empty rows.
            Assert.Equal(new[] { "connection(1)", "True", "True", "None", "House", "True", "False", "True", "4" }, TestGame.Shown(output));
        }

        // Rule: the turn limit is the winner's turn, not the highest turn played: Bob has won after
        // one turn while the host has played two, so the versus game ends.
        [Fact]
        public void VersusEndsAtTheWinnersTurnWhenAnEarlierPlayerHasPlayedMore()
        {
            using TestGame game = new TestGame();
            // Each player first ends one turn, so the host has played one more turn than the
            // second player. Setting the second player's state to MPWon before the host ends again
            // checks that the game ends at the winner's turn.
            string output = game.Run(StartTwoPlayerGame(false,
                "call Game.localPlayer.EndCurrentTurn",
                "frames 5",
                "call NetworkManager.connectedPlayers.1.EndCurrentTurn",
                "frames 5",
                "set NetworkManager.connectedPlayers.1.gameOverState MPWon",
                "call Game.localPlayer.EndCurrentTurn",
                "frames 5",
                "print IngameMultiplayerPanel.multiplayerVSGameOverPanel.isActive"));

            Assert.Equal(new[] { "connection(1)", "True" }, TestGame.Shown(output));
        }

        [Fact]
        public void J22_CoopEndsWhenNoPlayerCanBuildAndShowsTheCoopPanel()
        {
            using TestGame game = new TestGame();
            // Co-op mode is shown as MultiplayerCoop after the helper sets the coop toggle. The
            // host's MPCannotBuild passes the turn on without ending the game. The coop panel only
            // appears once the second player also cannot build, and the versus panel stays hidden.
            string output = game.Run(StartTwoPlayerGame(true,
                "print GameData.loadedData.GetCurrentGameMode",
                "call Game.localPlayer.SetGameOverState MPCannotBuild",
                "frames 5",
                "print NetworkManager.connectedPlayers.1.HasTurn",
                "print IngameMultiplayerPanel.multiplayerCoopGameOverPanel.isActive",
                "set NetworkManager.connectedPlayers.1.gameOverState MPCannotBuild",
                "call NetworkManager.connectedPlayers.1.EndCurrentTurn",
                "frames 5",
                "print IngameMultiplayerPanel.multiplayerCoopGameOverPanel.isActive",
                "print IngameMultiplayerPanel.multiplayerCoopGameOverPanel.playerEntries.Count",
                "print IngameMultiplayerPanel.multiplayerVSGameOverPanel.isActive"));

            // Both players hold MPCannotBuild, so both are counted as lost, while every other end
            // reason stays at 0.
            Assert.Contains("GAME NETWORKING: IsMultiplayerGameOver - mapIsFullPlayers: 0, reachedMaxTurnPlayers: 0, gameOverPlayers: 0, lostPlayers: 2", output);
            Assert.Equal(new[] { "connection(1)", "MultiplayerCoop", "True", "False", "True", "2", "False" }, TestGame.Shown(output));
        }

        [Fact]
        public void J22_WhenThePlayerWhoHasTheTurnLeavesTheTurnPassesOn()
        {
            using TestGame game = new TestGame();
            // The host ends its turn before the second player disconnects, so the leaving player
            // holds the turn at that moment.
            string output = game.Run(StartTwoPlayerGame(false,
                "call Game.localPlayer.EndCurrentTurn",
                "frames 5",
                "print Game.localPlayer.HasTurn",
                "call NetworkManager.connectedPlayers.1.connectionToClient.Disconnect",
                "frames 5",
                "print NetworkManager.connectedPlayersCount",
                "print Game.localPlayer.HasTurn"));

            Assert.Contains("NETWORK MANAGER: remove player name Bob", output);
            // After the disconnect only the host remains connected. The turn, which the host did
            // not have before, comes back to it.
            Assert.Equal(new[] { "connection(1)", "False", "1", "True" }, TestGame.Shown(output));
        }
    }
}
