/*
 * Plays free games from the main menu through TestGame scripts: every test starts a new game with
 * the Start commands, then builds on cells, adds points or presses panel buttons. It checks the
 * printed values in order, together with lines of the game's log. Several tests print a value
 * before and after an action to show the change. Some read values back in a later Run of the same
 * TestGame to prove they were stored.
 */
using System.Collections.Generic;
using Xunit;

namespace Selvinia.Tests
{
    /// <summary>
    /// A free game from the main menu on: deck draw, keep upgrade with deck choice, merge, map
    /// markers and pings, game over, pause menu. Cells are offset coordinates of the default map
    /// (medium hexagon, seed of the new-game panel); (6,6) and its ring are plain land.
    /// </summary>
    public class GameFlowTests
    {
        /// <summary>
        /// 120 frames for the menu, then the new-game call, then 400 frames for the map to load
        /// before any test command runs.
        /// </summary>
        private static readonly string[] Start = { "frames 120", "call MainMenu.SelectStartNew", "frames 400" };

        /// <summary>
        /// Prepends Start, so every test script begins in a freshly started free game.
        /// </summary>
        private static string[] With(params string[] commands)
        {
            List<string> all = new List<string>(Start);
            all.AddRange(commands);
            return all.ToArray();
        }

        /// <summary>
        /// Building a house and adding 100 points fills the deck progress, logged as 0 -&gt; 1 / 6;
        /// picking the only offered deck, Basic, raises the level to 2 and adds cards to the third
        /// stack.
        /// </summary>
        [Fact]
        public void J09_WhenDeckProgressFillsTheDrawOffersTheDeckAndThePickAddsItsCards()
        {
            using TestGame game = new TestGame();
            string output = game.Run(With(
                "print Game.localPlayer.GetCurrentLevel",
                "print Game.localPlayer.GetCurrentSelectableBuildings.2.count",
                "call Game.OnBuildingSelected House",
                "hover 6 6",
                "action Build",
                "frames 30",
                "call Game.AddPoints 100",
                "frames 100",
                "call DeckButtonPanel.SelectButton",
                "frames 30",
                "print Game.deckSelectionTriggered",
                "print DeckSelectionPanel.selectionButtons.Count",
                "print DeckSelectionPanel.selectionButtons.0.deckType",
                "call DeckSelectionPanel.SelectDeck 0",
                "frames 100",
                "print DeckSelectionPanel.isActive",
                "print Game.localPlayer.GetCurrentLevel",
                "print Game.localPlayer.GetCurrentSelectableBuildings.2.count",
                // The start deal's keep card is not dealt again by the later Basic draw.
                "print Game.localPlayer.GetCurrentSelectableBuildings.0"));

            Assert.Contains("GAME - Auto start with Deck Basic", output);
            Assert.Contains("%% DECK UPDATED PROGRESS: 0 -> 1 / 6", output);
            List<string> shown = TestGame.Shown(output);
            // Indices 1 and 7, the third stack's count before and after the pick, are left out
            // here and compared by size below.
            Assert.Equal(new[] { "1", "True", "1", "Basic", "False", "2", "{buildingType=Keep, count=1, infinite=False}" },
                new[] { shown[0], shown[2], shown[3], shown[4], shown[5], shown[6], shown[8] });
            Assert.True(int.Parse(shown[7]) > int.Parse(shown[1]), output);
        }

        /// <summary>
        /// With the keep built, the draw offers 1 deck and 2 extra card stacks, 3 buttons in all;
        /// since decks are listed first, index 1 is the first extra stack, so the pick adds one
        /// extra card and the level still rises to 2.
        /// </summary>
        [Fact]
        public void OnceTheKeepStandsTheDrawAlsoOffersExtraCardsAndPickingOneAddsIt()
        {
            using TestGame game = new TestGame();
            string output = game.Run(With(
                "action UseOption1",
                "hover 6 6", "action Build", "frames 100",
                "call Game.AddPoints 100",
                "frames 100",
                "call DeckButtonPanel.SelectButton",
                "frames 30",
                "print Game.localPlayer.GetCurrentSelectableDeckTypes.Count",
                "print Game.localPlayer.GetCurrentSelectableExtraCardStacks.Count",
                "print DeckSelectionPanel.selectionButtons.Count",
                "print Game.localPlayer.GetCurrentSelectableExtraCards.Count",
                // Decks come first, then the extra card stacks.
                "call DeckSelectionPanel.SelectDeck 1",
                "frames 60",
                "print Game.localPlayer.GetCurrentSelectableExtraCards.Count",
                "print Game.localPlayer.GetCurrentLevel"));

            Assert.Equal(new[] { "1", "2", "3", "0", "1", "2" }, TestGame.Shown(output));
        }

        /// <summary>
        /// The keep button does nothing below the next level's threshold; after 150 more points it
        /// opens the deck choice, and picking its first deck, Farming, raises the keep to level 1
        /// and unlocks that deck next to Basic. The 160 points printed include the 150 added.
        /// </summary>
        [Fact]
        public void J10_APlacedKeepIsUpgradedThroughTheDeckChoiceWhichUnlocksTheChosenDeck()
        {
            using TestGame game = new TestGame();
            string output = game.Run(With(
                // The start deck deals the keep as the first card.
                "print Game.localPlayer.GetCurrentSelectableBuildings.0",
                "action UseOption1",
                "hover 6 6",
                "action Build",
                "frames 100",
                "print Game.localPlayer.GetCurrentKeepLevel",
                // Below the next level's threshold the keep button opens no choice.
                "call KeepButtonPanel.SelectButton",
                "print DeckChoicePanel.isActive",
                "call Game.AddPoints 150",
                "frames 100",
                "call KeepButtonPanel.SelectButton",
                "frames 30",
                "print DeckChoicePanel.isActive",
                "print DeckChoicePanel.choiceButtons.0.deckType",
                "call DeckChoicePanel.choiceButtons.0.SelectDeck",
                "frames 100",
                "print Game.localPlayer.GetCurrentKeepLevel",
                "print Game.localPlayer.GetCurrentPoints",
                "print Game.localPlayer.GetUnlockedDecks",
                "print DeckChoicePanel.isActive"));

            Assert.Contains("KEEP CAN BE UPGRADED TO LEVEL: 1", output);
            Assert.Contains("GAME: UpgradeKeep 0 -> 1", output);
            Assert.Contains("NEW DECK UNLOCKED: Farming", output);
            Assert.Equal(new[] { "{buildingType=Keep, count=1, infinite=False}", "0", "False", "True", "Farming", "1", "160", "[Basic, Farming]", "False" }, TestGame.Shown(output));
        }

        /// <summary>
        /// Three houses on (7,6), (5,5) and (5,7) with a market on (6,6) merge: the own building
        /// count goes from 3 to 0 as one Village takes their place, and a Demolition card is
        /// granted.
        /// </summary>
        [Fact]
        public void J11_ThreeHousesAroundAMarketMergeIntoAVillageWithItsRewards()
        {
            using TestGame game = new TestGame();
            string output = game.Run(With(
                "call Game.AddBuilding House 3",
                "call Game.AddBuilding Market 1",
                "call Game.OnBuildingSelected House",
                "hover 7 6", "action Build", "frames 20",
                "hover 5 5", "action Build", "frames 20",
                "hover 5 7", "action Build", "frames 20",
                "print Game.localPlayer.GetOwnBuiltBuildings.Count",
                "print Game.localPlayer.GetBuiltMergedBuildings.Count",
                "print Game.localPlayer.GetCurrentSelectableExtraCards.Count",
                "call Game.OnBuildingSelected Market",
                "hover 6 6", "action Build", "frames 100",
                "print Game.localPlayer.GetOwnBuiltBuildings.Count",
                "print Game.localPlayer.GetBuiltMergedBuildings.Count",
                "print Game.localPlayer.GetBuiltMergedBuildings.0.buildingType",
                "print Game.localPlayer.GetCurrentSelectableExtraCards.0.cardType",
                "print Game.localPlayer.GetCurrentPoints"));

            Assert.Contains("GAME: MergeBuildings -> Village", output);
            List<string> shown = TestGame.Shown(output);
            // Indices 0-2 are the state before the market and 3-6 the state after it; the points
            // at index 7 are matched against the log line instead of a fixed number.
            Assert.Equal(new[] { "3", "0", "0", "0", "1", "Village", "Demolition" }, shown.GetRange(0, 7));
            // The village is worth its 20 reward points on top of the market's own points.
            Assert.Contains("GAME - OnPlayerPointsChanged: Player, " + shown[7], output);
            Assert.True(int.Parse(shown[7]) >= 20, output);
        }

        /// <summary>
        /// Without the house at (5,7) the market stays a plain building: 3 own buildings, no merged
        /// one, and the centre cell, read as cells.78, still holds the Market.
        /// </summary>
        [Fact]
        public void AMarketWithTwoOfTheThreeHousesOfTheVillageDoesNotMerge()
        {
            using TestGame game = new TestGame();
            string output = game.Run(With(
                "call Game.AddBuilding House 2",
                "call Game.AddBuilding Market 1",
                "call Game.OnBuildingSelected House",
                "hover 7 6", "action Build", "frames 20",
                "hover 5 5", "action Build", "frames 20",
                "call Game.OnBuildingSelected Market",
                "hover 6 6", "action Build", "frames 100",
                "print Game.localPlayer.GetOwnBuiltBuildings.Count",
                "print Game.localPlayer.GetBuiltMergedBuildings.Count",
                "print HexGrid.cells.78.BuildingType"));

            Assert.DoesNotContain("GAME: MergeBuildings", output);
            Assert.Equal(new[] { "3", "0", "Market" }, TestGame.Shown(output));
        }

        /// <summary>
        /// Marker button 1 places a flag, 0 selects the ping and 2 removes, as the logged marker
        /// types show; (6,6) appears in the log as (3, -9, 6) and (5,5) as (3, -8, 5).
        /// </summary>
        [Fact]
        public void J12_AFlagIsPlacedAndRemovedAPingIsSentAndPickingPingAgainDeselectsIt()
        {
            using TestGame game = new TestGame();
            string output = game.Run(With(
                "call MapMarkerPanelVertical.mapMarkerButtons.1.button.onClick.Invoke",
                "hover 6 6", "action Build", "frames 20",
                "print HexGrid.cells.78.MapMarkerType",
                "print MapMarkerPanelVertical.mapMarkerButtons.1.isSelected",
                // A building card replaces the marker; the ping button replaces the building.
                "call Game.OnBuildingSelected House",
                "print Game.MapMarker",
                "call MapMarkerPanelVertical.mapMarkerButtons.0.button.onClick.Invoke",
                "print Game.currentBuildingData",
                "hover 5 5", "action Build", "frames 20",
                "call MapMarkerPanelVertical.mapMarkerButtons.0.button.onClick.Invoke",
                "print Game.MapPing",
                "call MapMarkerPanelVertical.mapMarkerButtons.2.button.onClick.Invoke",
                "hover 6 6", "action Build", "frames 20",
                "print HexGrid.cells.78.MapMarkerType"));

            Assert.Contains("NETWORK PLAYER: OnPlayerPlacedMarker Flag at (3, -9, 6)", output);
            Assert.Contains("NETWORK PLAYER: OnPlayerPinged at (3, -8, 5)", output);
            Assert.Contains("NETWORK PLAYER: OnPlayerPlacedMarker Remove at (3, -9, 6)", output);
            // The three nulls show that choosing one tool clears the other and that a second ping
            // press deselects it.
            Assert.Equal(new[] { "Flag", "True", "null", "null", "null", "None" }, TestGame.Shown(output));
        }

        /// <summary>
        /// Recycling the single built house yields 8 points and leaves nothing buildable, ending
        /// the game as won; the rating panel shows the final-tier text with the finish button
        /// hidden, and the XP received equals the overall XP on the experience screen.
        /// </summary>
        [Fact]
        public void J13_RecyclingAllEndsTheGameWithPanelXpAndAHighscoreReadBackOnTheNextStart()
        {
            using TestGame game = new TestGame();
            string output = game.Run(With(
                "call Game.OnBuildingSelected House",
                "hover 6 6", "action Build", "frames 30",
                "print MapRatingPanel.finishGameButton.gameObject.activeSelf",
                "call Game.RecycleAll",
                "frames 600",
                "print Game.localPlayer.GetGameOverState",
                "print CurrentSettings.isOver",
                "print MapRatingPanel.content.gameObject.activeSelf",
                "print MapRatingPanel.descriptionLoca.locaText",
                "print MapRatingPanel.finishGameButton.gameObject.activeSelf",
                "print GameOver.receivedXp",
                "print GameOverExperienceScreen.endGameContainer.activeSelf",
                "print GameOverExperienceScreen.overallExpField.text",
                "print Game.localPlayer.GetCurrentPoints"));

            Assert.Contains("GAME: recycled all -> points: 8", output);
            Assert.Contains("!!!!!!!! YOU CANNOT BUILD ANYTHING NEW", output);
            List<string> shown = TestGame.Shown(output);
            Assert.Equal(new[] { "True", "SPCannotBuildWon", "True", "True", "You cannot build anything more. Your tier is final.", "False" },
                shown.GetRange(0, 6));
            Assert.True(int.Parse(shown[6]) > 0, output);
            Assert.Equal(new[] { "True", shown[6] }, shown.GetRange(7, 2));

            // A new Run on the same TestGame reads the stored tier highscore, which must equal the
            // final points printed at index 9.
            string next = game.Run("frames 120", "print GameManager.highscores.tierHighscoreDatas.0.highscore");
            Assert.Equal(new[] { shown[9] }, TestGame.Shown(next));
        }

        /// <summary>
        /// 123 + 43 = 166 reaches Bronze exactly and pays 50 XP; 122 + 43 = 165 misses by one point
        /// and ends lost, with no ranking and no XP.
        /// </summary>
        [Fact]
        public void OnAScenarioMapAScoreExactlyOnTheBronzeThresholdWinsTheMedalWhenNothingCanBeBuilt()
        {
            // Medium circle (scenario): bronze at 166. Recycling the starting hand gives 43 points.
            string[] Finish(int points) => new[]
            {
                "frames 120",
                "set MainMenu.scenariosPanel.presetPanel.toggleGroup.toggles.3.isOn true",
                "call MainMenu.scenariosPanel.SelectStart",
                "frames 400",
                "call Game.AddPoints " + points,
                "frames 60",
                "call Game.RecycleAll",
                "frames 300",
                "print Game.localPlayer.GetCurrentPoints",
                "print Game.localPlayer.GetGameOverState",
                "print GameMenu.HighestMapRanking",
                "print GameOver.receivedXp",
            };
            using TestGame game = new TestGame();
            // Both runs use one TestGame but each starts again from the menu, so the second run
            // does not carry the first one's points.
            string onThreshold = game.Run(Finish(123));
            string below = game.Run(Finish(122));

            Assert.Contains("!!!!!!!! YOU WON WITH: Bronze", onThreshold);
            Assert.Equal(new[] { "166", "SPCannotBuildWon", "Bronze", "50" }, TestGame.Shown(onThreshold));
            Assert.Equal(new[] { "165", "SPCannotBuildLost", "None", "0" }, TestGame.Shown(below));
        }

        /// <summary>
        /// The dialog's text is shown before quitting; Application.HasQuit turns True only after
        /// its OK button, and exactly one .save file is left in the saves folder.
        /// </summary>
        [Fact]
        public void J14_SaveAndQuitStoresTheGameAndQuitsWhenTheDialogIsConfirmed()
        {
            using TestGame game = new TestGame();
            string output = game.Run(With(
                "call GameMenu.OnEsc",
                "call EscMenuPanel.SelectSaveQuit",
                "frames 10",
                "print DialogPanel.text.locaText",
                "print Application.HasQuit",
                "call DialogPanel.okButton.onClick.Invoke",
                "print Application.HasQuit"));

            Assert.Equal(new[] { "The game was saved.", "False", "True" }, TestGame.Shown(output));
            Assert.Single(System.IO.Directory.GetFiles(System.IO.Path.Combine(game.DataFolder, "saves"), "*.save"));
        }

        /// <summary>
        /// Walks the pause menu: Esc pauses, and Esc again closes an open dialog without unpausing.
        /// Continue unpauses, a declined Retry keeps the pause, an accepted Retry restarts
        /// unpaused, Main Menu stops the host, and a confirmed Quit quits.
        /// </summary>
        [Fact]
        public void J14_EscPausesTheDialogAnswersContinueRetryMainMenuAndQuit()
        {
            using TestGame game = new TestGame();
            string output = game.Run(With(
                "print EscMenuPanel.isAnyContentActive",
                "call GameMenu.OnEsc",
                "print CurrentSettings.isPaused",
                "print EscMenuPanel.escMenuContent.gameObject.activeSelf",
                "call EscMenuPanel.SelectRetry",
                "print DialogPanel.heading.locaText",
                // Esc closes the dialog first; the game stays paused.
                "call GameMenu.OnEsc",
                "print DialogPanel.isActive",
                "print CurrentSettings.isPaused",
                "call EscMenuPanel.SelectContinue",
                "print CurrentSettings.isPaused",
                "print EscMenuPanel.escMenuContent.gameObject.activeSelf",
                "call GameMenu.OnEsc",
                "call EscMenuPanel.SelectRetry",
                "call DialogPanel.negativeButton.onClick.Invoke",
                "print CurrentSettings.isPaused",
                "call EscMenuPanel.SelectRetry",
                "call DialogPanel.positiveButton.onClick.Invoke",
                "frames 400",
                "print CurrentSettings.isPaused",
                "call GameMenu.OnEsc",
                "call EscMenuPanel.SelectMainMenu",
                "print DialogPanel.text.locaText",
                "call DialogPanel.positiveButton.onClick.Invoke",
                "frames 200",
                "print MainMenu.gameObject.activeInHierarchy",
                "call MainMenu.SelectStartNew",
                "frames 400",
                "call GameMenu.OnEsc",
                "call EscMenuPanel.SelectQuit",
                "call DialogPanel.positiveButton.onClick.Invoke",
                "print Application.HasQuit"));

            // Splitting on the line gives its occurrences plus one, so at least 4 pieces means at
            // least three initializations: the first start, the retry and the new game after the
            // main menu.
            Assert.True(output.Split("GAME - Initialize\n").Length >= 4, output);
            Assert.Contains("NETWORK MANAGER: StopHost", output);
            Assert.Equal(new[] { "False", "True", "True", "Retry", "False", "True", "False", "False", "True", "False",
                "Your game is saved automatically.", "True", "True" }, TestGame.Shown(output));
        }
    }
}
