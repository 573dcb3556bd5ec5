using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Selvinia.Tests
{
    /// <summary>
    /// Objectives, hints, notifications, glossary and console, each driven from the start with typed commands.
    /// </summary>
    public class MetaTests
    {
        const string StartGame = "call MainMenu.SelectStartNew";

        // J25: opening the multiplayer panel completes the unlock objective (reward: experience) at once and the
        // achievement objective (two openings) through the platform; both are saved in MetaData.save and not
        // created again on the next start.
        [Fact]
        public void Objectives_OpenMultiplayerPanel_CompletesWithRewardAndSavedState()
        {
            using var game = new TestGame();
            string output = game.Run("frames 120",
                "print GlobalObjectiveManager.objectives",
                "call MainMenu.multiplayerPanel.ActivateContent true", "frames 60",
                "call MainMenu.multiplayerPanel.ActivateContent false", "frames 60",
                "print GlobalObjectiveManager.objectives.1.GetProgress",
                "print GlobalObjectiveManager.objectives.1.GameEventState",
                "call MainMenu.multiplayerPanel.ActivateContent true", "frames 60",
                "print GlobalObjectiveManager.objectives.0.GameEventState",
                "print GlobalObjectiveManager.objectives.1.GameEventState",
                "quit");
            Assert.Contains("= [Unlock_OpenMultiplayer (SelviNia.Objectives.UnlockObjective), Achievement_OpenMultiplayer (SelviNia.Objectives.AchievementObjective)]", output);
            Assert.Contains("= 1\n= Running\n", output.Replace("\r", ""));
            Assert.Contains("Set Achievement: ACH_OPEN_MULTIPLAYER", output);
            Assert.Contains("= Completed\n= Completed\n", output.Replace("\r", ""));

            string save = File.ReadAllText(Path.Combine(game.DataFolder, "MetaData.save"));
            Assert.Contains("{\"uniqueID\":\"unlock_open_multiplayer\",\"state\":4,\"progress\":1}", save);
            Assert.Contains("{\"uniqueID\":\"achievement_open_multiplayer\",\"state\":4,\"progress\":2}", save);
            Assert.Contains("\"experience\":100", save);
            Assert.Contains("\"ACH_OPEN_MULTIPLAYER\": true", File.ReadAllText(Path.Combine(game.DataFolder, "platform-standin.json")));

            string second = game.Run("frames 120", "print GlobalObjectiveManager.objectives", "quit");
            Assert.Contains("= []", second);
        }

        // J26: the first hint shows in the tooltip with its continue button (no condition of its own completes it),
        // the second waits; continue completes the first (saved) and shows the second; on the next start the
        // completed hint is not created again.
        [Fact]
        public void Hints_ShowCompleteAndStayCompleted()
        {
            using var game = new TestGame();
            string output = game.Run("frames 120",
                "print GlobalHintManager.hintsQueue",
                "print GlobalHintManager.hintsQueue.0.GameEventState",
                "print HintTooltipPanelHelper.tooltipPanel.titleLoca.component.text",
                "print HintTooltipPanelHelper.tooltipPanel.continueButton.activeSelf",
                "call HintTooltipPanelHelper.OnContinue", "frames 5",
                "print GlobalHintManager.hints.0.GameEventState",
                "print HintTooltipPanelHelper.tooltipPanel.titleLoca.component.text",
                "quit");
            string text = output.Replace("\r", "");
            Assert.Contains("= [Hint_Welcome (SelviNia.HintSystem.TooltipHint), Hint_Cards (SelviNia.HintSystem.TooltipHint)]\n= Active\n= Welcome\n= True\n", text);
            Assert.Contains("= Completed\n= Cards\n", text);

            string second = game.Run("frames 120", "print GlobalHintManager.hints", "quit");
            Assert.Contains("= [Hint_Cards (SelviNia.HintSystem.TooltipHint)]", second);
        }

        // J26 in play: the prefab hint's condition (a running game) holds only in the game; there it waits behind the
        // tooltip hints, then shows its own panel under the game menu and is completed by that panel's continue.
        [Fact]
        public void Hints_PrefabHintShowsInGameUnderGameMenu()
        {
            using var game = new TestGame();
            string output = game.Run("frames 120",
                "print GlobalHintManager.hints",
                StartGame, "frames 400",
                "print GlobalHintManager.hints",
                "call HintTooltipPanelHelper.OnContinue", "frames 5",
                "call HintTooltipPanelHelper.OnContinue", "frames 5",
                "print GlobalHintManager.hintsQueue.0.GameEventState",
                "print GlobalHintManager.hints.2.hint.titleLocalization.component.text",
                "print GlobalHintManager.hints.2.hint.transform.parent.name",
                "call GlobalHintManager.hints.2.hint.OnContinue", "frames 5",
                "print GlobalHintManager.hints.2.GameEventState",
                "print GlobalHintManager.hints.2.hint",
                "quit");
            string text = output.Replace("\r", "");
            Assert.Contains("= [Hint_Welcome (SelviNia.HintSystem.TooltipHint), Hint_Cards (SelviNia.HintSystem.TooltipHint)]\n", text);
            Assert.Contains("= [Hint_Welcome (SelviNia.HintSystem.TooltipHint), Hint_Cards (SelviNia.HintSystem.TooltipHint), Hint_PlaceBuilding (SelviNia.HintSystem.PrefabHint)]\n", text);
            Assert.Contains("= Active\n= Place a building\n= GameMenu\n= Completed\n= null\n", text);
        }

        // Rule: "don't show again" at continue turns tutorial hints off and clears them; none is created next start.
        [Fact]
        public void Hints_DontShowAgain_TurnsTutorialsOff()
        {
            using var game = new TestGame();
            game.Run("frames 120", "call HintTooltipPanelHelper.SetTutorialToggleState false", "call HintTooltipPanelHelper.OnContinue", "frames 5", "quit");
            string second = game.Run("frames 120", "print GlobalHintManager.hints", "quit");
            Assert.Contains("= []", second);
        }

        // J30: typed commands are answered (help, an unknown one, addpoints), a yes/no prompt asks again on a wrong
        // answer, and the history is kept newest first and read back on the next start.
        [Fact]
        public void Console_CommandsAnsweredAndKeptInHistory()
        {
            using var game = new TestGame();
            string output = game.Run("frames 120", StartGame, "frames 400",
                "action Console", "frames 2",
                "print GameMenu.isConsoleActive",
                "set Console.input help", "call GameMenu.ProcessConsoleInput",
                "set Console.input frobnicate", "call GameMenu.ProcessConsoleInput",
                "set Console.input addpoints 5", "call GameMenu.ProcessConsoleInput",
                "set Console.input recycleall", "call GameMenu.ProcessConsoleInput",
                "set Console.input maybe", "call GameMenu.ProcessConsoleInput",
                "set Console.input n", "call GameMenu.ProcessConsoleInput",
                "print Console.output.text",
                "quit");
            string text = output.Replace("\r", "");
            Assert.Contains("= True\n", text);
            Assert.Contains("addpoints <points> - adds points", text);
            Assert.Contains("> frobnicate\nUnknown command 'frobnicate'. Type 'help' for the list of commands.", text);
            Assert.Contains("> addpoints 5\nAdded 5 points.", text);
            Assert.Contains("OnPlayerPointsChanged: Player, 5", text);
            Assert.Contains("Recycle all cards and finish the game? (y/n)\nPlease answer y or n.\n\nno\n", text);

            string second = game.Run("frames 120", StartGame, "frames 400",
                "print PlayerCommandData.loadedCommands.GetCommandHistory",
                "action Console", "frames 2",
                "action Navigate 0,1", "frames 2", "action Navigate 0,1", "frames 2",
                "print Console.input.text",
                "action Submit", "frames 2",
                "print Console.output.text",
                "quit");
            Assert.Contains("= [recycleall, addpoints 5, frobnicate, help]", second);
            Assert.Contains("= addpoints 5\n", second.Replace("\r", ""));
            Assert.Contains("= > addpoints 5\nAdded 5 points.", second.Replace("\r", ""));
        }
            // J28: the glossary lists the decks (without the keep deck), the merged buildings and the hints; a merged
        // building whose unlock objective was completed (opening the multiplayer panel) shows its name and reward;
        // an unknown hint title clears the text.
        [Fact]
        public void Glossary_ListsPagesAndShowsUnlockedOnes()
        {
            using var game = new TestGame();
            string output = game.Run("frames 120",
                "call MainMenu.multiplayerPanel.ActivateContent true", "frames 30",
                StartGame, "frames 400",
                "call GameMenu.glossaryPanel.ActivateContent true",
                "call GameMenu.glossaryPanel.hintsPanel.ShowHint ui_glossary_hint_decks_title",
                "print GameMenu.glossaryPanel.hintsPanel.hintTextLoca.component.text",
                "call GameMenu.glossaryPanel.hintsPanel.ShowHint no_such_hint",
                "print GameMenu.glossaryPanel.hintsPanel.hintTextLoca.component.text.Length",
                "call GameMenu.glossaryPanel.decksPanel.ActivateContent true",
                "print GameMenu.glossaryPanel.decksPanel.locaTextButtons",
                "call GameMenu.glossaryPanel.decksPanel.locaTextButtons.1.onClick.Invoke",
                "print GameMenu.glossaryPanel.decksPanel.deckNameLoca.component.text",
                "call GameMenu.glossaryPanel.mergedBuildingsPanel.ActivateContent true",
                "print GameMenu.glossaryPanel.mergedBuildingsPanel.buildingNameLoca.component.text",
                "print GameMenu.glossaryPanel.mergedBuildingsPanel.rewardPointsLoca.component.text",
                "call GameMenu.glossaryPanel.mergedBuildingsPanel.locaTextButtons.1.onClick.Invoke",
                "print GameMenu.glossaryPanel.mergedBuildingsPanel.buildingNameLoca.component.text",
                "quit");
            string text = output.Replace("\r", "");
            Assert.Contains("= Each level lets you draw cards from one of your unlocked decks.\n= 0\n", text);
            Assert.Contains("= [DeckButton_Basic (SelviNia.UI.GlossaryScrollEntry), DeckButton_Farming (SelviNia.UI.GlossaryScrollEntry), DeckButton_Crafts (SelviNia.UI.GlossaryScrollEntry)]\n= Locked deck\n", text);
            // Both merged buildings share the completed unlock objective: the village shows its name and reward.
            Assert.Contains("= Village\n= +20 points\n= Estate\n", text);
        }

        // J27: two deck unlocks raised in play are shown one after the other (a repeated one is dropped); each
        // closed pop-up writes a history entry, a keep upgrade adds one more; turning the deck filter off hides
        // the deck entries; the history panel opens from the game menu.
        [Fact]
        public void Notifications_QueuedListedFilteredAndOpened()
        {
            using var game = new TestGame();
            string output = game.Run("frames 120", StartGame, "frames 400",
                "call GameMenu.TriggerDeckUnlockNotification Farming",
                "call GameMenu.TriggerDeckUnlockNotification Crafts",
                "call GameMenu.TriggerDeckUnlockNotification Crafts",
                "frames 60",
                "print GameMenu.notificationHistory.notificationQueue.Count",
                "call GameMenu.OnHideNotification", "frames 60",
                "call GameMenu.OnHideNotification", "frames 60",
                "print GameMenu.notificationHistory.notificationQueue.Count",
                "print GameMenu.notificationHistory.notificationHistoryPanel.GetEntryData.Count",
                "call GameMenu.AddKeepHasBeenUpgradedNotificationEntry 2",
                "print GameMenu.notificationHistory.notificationHistoryPanel.GetEntryData.Count",
                "set GameMenu.notificationHistory.notificationHistoryPanel.notificationFilterToggles.1.toggle false",
                "call GameMenu.notificationHistory.notificationHistoryPanel.UpdateShownEntries",
                "print GameMenu.notificationHistory.notificationHistoryPanel.GetEntryData.Count",
                "print GameMenu.notificationHistory.notificationHistoryPanel.IsClosed",
                "call GameMenu.ToggleNotificationPanel", "frames 120",
                "print GameMenu.notificationHistory.notificationHistoryPanel.IsFullyOpen",
                "quit");
            Assert.Contains("= 2\n= 0\n= 2\n= 3\n= 1\n= True\n= True\n", output.Replace("\r", ""));
        }

        // J25 in play: the map goal of the data is shown on the objective panel, counts placed buildings (cards given
        // through the console) and on the tenth completes, adds its score reward of 100 points and is kept with the map.
        [Fact]
        public void Objectives_MapGoalCountsPlacedBuildingsAndGivesItsReward()
        {
            List<string> commands = new List<string> { "frames 120",
                "set MainMenu.freeGamePanel.customSeedInput 4711",
                "call MainMenu.freeGamePanel.customSeedInput.ActivateInputField",
                "call MainMenu.freeGamePanel.customSeedInput.DeactivateInputField",
                "call MainMenu.freeGamePanel.SelectStart", "frames 300",
                "print GlobalObjectiveManager.objectives",
                "print GlobalObjectiveManager.objectives.0.GetUiObjective.descriptionField.text",
                "print GlobalObjectiveManager.objectives.0.GetUiObjective.progressField.text",
                "action Console", "frames 2", "set Console.input addbuilding Lumberjack 10", "action Submit", "frames 2",
                "action Console", "frames 2", "action Console", "frames 2",
                "action UseOption3", "frames 5" };
            int[][] cells = { new[] { 6, 6 }, new[] { 7, 6 }, new[] { 6, 5 }, new[] { 5, 5 }, new[] { 6, 8 }, new[] { 8, 8 }, new[] { 9, 6 }, new[] { 7, 5 }, new[] { 8, 5 }, new[] { 5, 8 } };
            for (int i = 0; i < cells.Length; i++)
            {
                commands.AddRange(new[] { $"hover {cells[i][0]} {cells[i][1]}", "frames 20", "action Build", "frames 60" });
                if (i == cells.Length - 2)
                {
                    commands.Add("print GlobalObjectiveManager.objectives.0.GetUiObjective.progressField.text");
                    commands.Add("print Game.localPlayer.GetCurrentPoints");
                }
            }
            commands.AddRange(new[] { "print GlobalObjectiveManager.objectives.0.GetUiObjective.progressField.text",
                "print Game.localPlayer.GetCurrentPoints", "print Game.localPlayer.GetObjectives", "quit" });

            using var game = new TestGame();
            string text = game.Run(commands.ToArray()).Replace("\r", "");
            Assert.Contains("= [MapGoal_Place10Buildings (SelviNia.Objectives.MapGoalObjective)]\n= Place 10 buildings.\n= 0/10\n", text);
            List<string> shown = text.Split('\n').Where(l => l.StartsWith("= ")).Select(l => l.Substring(2)).ToList();
            int n = shown.Count;
            Assert.Equal(new[] { "9/10", "10/10", "[Objective: mapgoal_place_10_buildings None Completed 10]" }, new[] { shown[n - 5], shown[n - 3], shown[n - 1] });
            Assert.InRange(int.Parse(shown[n - 2]) - int.Parse(shown[n - 4]), 100, 130);
        }
    }
}
