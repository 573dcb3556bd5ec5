using Xunit;

namespace Selvinia.Tests
{
    public class NetworkTests
    {
        [Fact]
        public void ANewGameStartsAHostAndTheGameNetworkManagerAddsTheLocalPlayer()
        {
            using TestGame game = new TestGame();
            string output = game.Run("frames 120", "call MainMenu.SelectStartNew", "frames 240",
                "print NetworkManager.connectedPlayers.Count",
                "print Game.localPlayer.isLocalPlayer",
                "print Game.localPlayer.playerData.playerId");

            Assert.Contains("NETWORK MANAGER: OnServerAddPlayer [connId=0]", output);
            Assert.Equal(new[] { "1", "True", "0" }, TestGame.Shown(output));
        }
    }
}
