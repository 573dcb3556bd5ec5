/*
 * Starts a free game on the first preset and calls the game's level, tier and unlock helpers
 * directly, comparing their printed results with the values the configured tables give.
 */
using Xunit;

namespace Selvinia.Tests
{
    /// <summary>
    /// The configuration rules as the game reads them in a free game on the first preset (first deck
    /// threshold 40, growing by 1.15; tiers at levels 3, 6, 10, 15).
    /// </summary>
    public class ConfigTests
    {
        /// <summary>
        /// Each call gets a fresh TestGame, so every check starts from the same new game after 240
        /// frames of start-up.
        /// </summary>
        private static System.Collections.Generic.List<string> InFreeGame(params string[] commands)
        {
            using TestGame game = new TestGame();
            string[] start = { "frames 120", "call MainMenu.SelectStartNew", "frames 240" };
            return TestGame.Shown(game.Run(System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Concat(start, commands))));
        }

        [Fact]
        public void LevelAndTierComeFromTheMapsLevelTable()
        {
            var shown = InFreeGame(
                "call GameHelper.GetDeckThreshholdForLevel 1",
                "call GameHelper.GetLevelFromPoints_WrongCalc 39",
                "call GameHelper.GetLevelFromPoints_WrongCalc 200",
                "call GameHelper.GetCurrentReachedTierFromPoints 199",
                "call GameHelper.GetCurrentReachedTierFromPoints 200",
                "call GameHelper.GetCurrentTargetTierFromPoints 200");

            // 86 agrees with the first threshold 40 plus 40 × 1.15 = 46; 39 points stay below 40
            // and give level 0, and going from 199 to 200 points crosses from no tier to Dawn at
            // level 3.
            Assert.Equal(new[]
            {
                "86", "0", "4",
                "{tierType=None, playerLevel=0}",
                "{tierType=Dawn, playerLevel=3}",
                "{tierType=Daylight, playerLevel=6}",
            }, shown);
        }

        [Fact]
        public void OnlyTheBuildingsOfUnlockedDecksAreUnlocked()
        {
            var shown = InFreeGame("call ExtensionMethods.isUnlocked House", "call ExtensionMethods.isUnlocked FarmAdvanced");

            Assert.Equal(new[] { "True", "False" }, shown);
        }
    }
}
