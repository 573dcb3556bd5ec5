using System.IO;
using Xunit;

namespace Selvinia.Tests
{
    /// <summary>
    /// Save, load, autosave and delete (J16) and the sandbox mode (J17), each driven from the start with typed
    /// commands; a second run on the same data folder is the next start.
    /// </summary>
    public class SaveTests
    {
        const string StartGame = "call MainMenu.SelectStartNew";
        // The map's shown name (the free game's save name) and the sandbox prefix, as the game localises them.
        const string MapName = "call LocaDB.Get map_medium_hexagon english";
        const string SandboxPrefix = "call LocaDB.Get ui_creative_mode english";

        // Offset cells (4,4), (3,4), (5,5) of the 12-wide medium map are cells 52, 51 and 65.
        static readonly string[] BuildThreeHouses =
        {
            "call Game.OnBuildingSelected House", "frames 5",
            "hover 4 4", "frames 5", "action Build", "frames 60",
            "hover 3 4", "frames 5", "action Build", "frames 60",
            "hover 5 5", "frames 5", "action Build", "frames 60",
        };

        static readonly string[] PrintBoard =
        {
            "print Game.localPlayer.GetCurrentPoints",
            "print GameData.loadedData.builtBuildings.Count",
            "print Game.localPlayer.GetCurrentSelectableBuildings.0.count",
            "print Game.localPlayer.GetCurrentSelectableBuildings.1.count",
            "print HexGrid.cells.52.BuildingType",
            "print HexGrid.cells.51.BuildingType",
            "print HexGrid.cells.65.BuildingType",
            "print HexGrid.cells.53.BuildingType",
        };

        static string[] Commands(params object[] parts)
        {
            var list = new System.Collections.Generic.List<string>();
            foreach (object part in parts)
            {
                if (part is string[] many) list.AddRange(many);
                else list.Add((string)part);
            }
            return list.ToArray();
        }

        // J16: a free game with three houses is saved from the menu; on the next start the load list shows its
        // name, time and points, and loading it gives back the same points, cards and board.
        [Fact]
        public void SaveAndLoad_FreeGame_SameBoardPointsAndCards()
        {
            using var game = new TestGame();
            string first = game.Run(Commands("frames 120", MapName, StartGame, "frames 300", BuildThreeHouses,
                "call EscMenuPanel.SelectSave", "frames 10",
                "print DialogPanel.text.component.text",
                "call DialogPanel.okButton.onClick.Invoke", "frames 5",
                PrintBoard, "quit"));
            var saved = TestGame.Shown(first);
            string map = saved[0];
            Assert.Equal("The game was saved.", saved[1]);
            var board = saved.GetRange(2, 8);
            Assert.Equal(new[] { "3", "House", "House", "House", "None" }, new[] { board[1], board[4], board[5], board[6], board[7] });
            Assert.True(File.Exists(Path.Combine(game.DataFolder, "saves", map + ".save")));

            string second = game.Run(Commands("frames 120", "call MainMenu.SelectContinue", "frames 10",
                "print LoadPanel.saveSlots.Count",
                "print LoadPanel.saveSlots.0.nameText.text",
                "print LoadPanel.saveSlots.0.dateText.text",
                "print LoadPanel.saveSlots.0.descriptionTextLoca.component.text",
                "call LoadPanel.saveSlots.0.OnSelect", "frames 400",
                "print GameData.loadedData.GetCurrentGameMode",
                PrintBoard, "quit"));
            var loaded = TestGame.Shown(second);
            Assert.Equal("1", loaded[0]);
            Assert.Equal(map, loaded[1]);
            Assert.Matches(@"^\d\d/\d\d/\d{4} \d\d:\d\d$", loaded[2]);
            // The slot's description is the map's name and the points.
            Assert.Equal("Medium hexagon - " + board[0], loaded[3]);
            Assert.Equal("Free", loaded[4]);
            Assert.Equal(board, loaded.GetRange(5, 8));
        }

        // Rule: the player's building and deck-budget counters and the custom multiplayer goal come back
        // from a save in their own places.
        [Fact]
        public void Load_KeepsCounterListsAndCustomGoal()
        {
            string[] print =
            {
                "print Game.localPlayer.GetBuildingDeterministics.Count",
                "print Game.localPlayer.GetBuildingDeterministics.0.count",
                "print Game.localPlayer.GetDeckBudgetDeterministics.Count",
                "print GameData.loadedData.customMPMapgGoal",
            };
            using var game = new TestGame();
            var saved = TestGame.Shown(game.Run(Commands("frames 120", StartGame, "frames 300",
                "set GameData.loadedData.customMPMapgGoal 500",
                "call SaveLoadManager.SaveCurrentGame", "frames 5", print, "quit")));
            Assert.Equal(new[] { "3", "1", "500" }, new[] { saved[0], saved[2], saved[3] });

            var loaded = TestGame.Shown(game.Run(Commands("frames 120", "call MainMenu.SelectContinue", "frames 10",
                "call LoadPanel.saveSlots.0.OnSelect", "frames 400", print, "quit")));
            Assert.Equal(saved, loaded);
        }

        // Rule: in a free game the autosave timer saves under the map name once its time is up and shows the
        // autosave notice, which hides itself after its seconds.
        [Fact]
        public void AutoSave_TimerSavesAndShowsNoticeBriefly()
        {
            using var game = new TestGame();
            var shown = TestGame.Shown(game.Run("frames 120", MapName, StartGame, "frames 300",
                "print AutoSaveInfoPanel.isActive",
                "set SaveLoadManager.autoSaveTimer 299.9", "frames 20",
                "print AutoSaveInfoPanel.isActive",
                "call SaveLoadManager.GetAllSaveGames",
                "frames 220",
                "print AutoSaveInfoPanel.isActive", "quit"));
            Assert.Equal("False", shown[1]);
            Assert.Equal("True", shown[2]);
            Assert.Equal("[" + Path.Combine(game.DataFolder, "saves", shown[0] + ".save") + "]", shown[3]);
            Assert.Equal("False", shown[4]);
        }

        // Rule: quitting a free game saves it before the host stops, so the next start lists it with its points.
        [Fact]
        public void Quit_SavesTheRunningFreeGame()
        {
            using var game = new TestGame();
            var points = TestGame.Shown(game.Run(Commands("frames 120", StartGame, "frames 300", BuildThreeHouses,
                "print Game.localPlayer.GetCurrentPoints", "quit")));
            var listed = TestGame.Shown(game.Run("frames 120", "call MainMenu.SelectContinue", "frames 10",
                "print LoadPanel.saveSlots.Count",
                "print LoadPanel.saveSlots.0.descriptionTextLoca.component.text", "quit"));
            Assert.Equal(new[] { "1", "Medium hexagon - " + points[0] }, listed);
        }

        // Rule: delete asks first; No keeps the save, Yes deletes it and the list is refreshed.
        [Fact]
        public void Delete_AsksFirst_NoKeepsYesDeletes()
        {
            using var game = new TestGame();
            string map = TestGame.Shown(game.Run("frames 120", MapName, StartGame, "frames 300",
                "call SaveLoadManager.SaveCurrentGame", "frames 5", "quit"))[0];
            string path = Path.Combine(game.DataFolder, "saves", map + ".save");
            Assert.True(File.Exists(path));

            var shown = TestGame.Shown(game.Run("frames 120", "call MainMenu.SelectContinue", "frames 10",
                "call LoadPanel.saveSlots.0.OnDelete", "frames 5",
                "print DialogPanel.text.component.text",
                "call DialogPanel.negativeButton.onClick.Invoke", "frames 5",
                "call SaveLoadManager.GetAllSaveGames",
                "call LoadPanel.saveSlots.0.OnDelete", "frames 5",
                "call DialogPanel.positiveButton.onClick.Invoke", "frames 5",
                "call SaveLoadManager.GetAllSaveGames",
                "print LoadPanel.saveSlots.Count", "quit"));
            Assert.Equal(new[] { "Do you really want to delete this savegame?", "[" + path + "]", "[]", "0" }, shown.ToArray());
            Assert.False(File.Exists(path));
        }

        // Rule: a save of an old layout is listed with its name, time and points but cannot be selected.
        [Fact]
        public void LoadList_OldVersionSave_ShownButNotSelectable()
        {
            using var game = new TestGame();
            Directory.CreateDirectory(Path.Combine(game.DataFolder, "saves"));
            File.WriteAllText(Path.Combine(game.DataFolder, "saves", "old.save"),
                "{\"name\":\"Old game\",\"timestamp\":{\"dateTimeString\":\"2025-01-02_03-04-05\"},\"version\":\"v0003\"," +
                "\"players\":[{\"playerId\":\"0\",\"currentPoints\":12}],\"gameMode\":0,\"mapData\":{\"mapSize\":0,\"mapShape\":0}}");
            var shown = TestGame.Shown(game.Run("frames 120", "call MainMenu.SelectContinue", "frames 10",
                "print LoadPanel.saveSlots.0.nameText.text",
                "print LoadPanel.saveSlots.0.dateText.text",
                "print LoadPanel.saveSlots.0.descriptionTextLoca.component.text",
                "print LoadPanel.saveSlots.0.selectButton.interactable",
                "print LoadPanel.saveSlots.0.InfoIfInvalid.activeSelf", "quit"));
            Assert.Equal(new[] { "Old game", "01/02/2025 03:04", "Medium hexagon - 12", "False", "True" }, shown.ToArray());
        }

        // Rule: a save that cannot be read hides the loading screen and the overlay again and tells the player.
        [Fact]
        public void Load_UnreadableSave_IsReportedAndTheGameStaysUsable()
        {
            using var game = new TestGame();
            string broken = Path.Combine(game.DataFolder, "broken.save");
            File.WriteAllText(broken, "{\"name\":");
            var shown = TestGame.Shown(game.Run("frames 120", StartGame, "frames 300",
                "call SaveLoadManager.LoadFromAndStart " + broken, "frames 200",
                "call LoadingScreen.IsActive",
                "print OverlayPanel.isActive",
                "print DialogPanel.text.locaId", "quit"));
            Assert.Equal(new[] { "False", "False", "ui_load_fail" }, shown.ToArray());
        }

        // J17: a sandbox game has every sandbox card as an endless stack; save and quit stores it under the
        // creative prefix, and on the next start it is listed as sandbox and loads back as sandbox with its board.
        [Fact]
        public void Sandbox_EveryCard_SavedUnderPrefix_LoadsBack()
        {
            using var game = new TestGame();
            var first = TestGame.Shown(game.Run("frames 120", MapName, SandboxPrefix,
                "set NewGamePanel.saveSandboxModeToggle true", StartGame, "frames 300",
                "print GameData.loadedData.GetCurrentGameMode",
                "print Game.localPlayer.GetCurrentSelectableBuildings.Count",
                "print Configurations._configs.buildings.GetAllSandboxBuildings.Count",
                "print Game.localPlayer.GetCurrentSelectableExtraCards.Count",
                "print Configurations._configs.extraCards.GetAllSandboxExtras.Count",
                "print Game.localPlayer.GetCurrentSelectableBuildings.0.infinite",
                "call Game.OnBuildingSelected House", "frames 5",
                "hover 4 4", "frames 5", "action Build", "frames 60",
                "call EscMenuPanel.SelectSaveQuit", "frames 10",
                "print DialogPanel.text.component.text",
                "call DialogPanel.okButton.onClick.Invoke", "frames 5", "quit"));
            string prefix = first[1];
            string name = prefix + " - " + first[0];
            first = first.GetRange(2, first.Count - 2);
            Assert.Equal("Sandbox", first[0]);
            Assert.Equal(first[2], first[1]);
            Assert.Equal(first[4], first[3]);
            Assert.Equal(new[] { "True", "The game was saved." }, new[] { first[5], first[6] });
            Assert.True(File.Exists(Path.Combine(game.DataFolder, "saves", name + ".save")));

            var second = TestGame.Shown(game.Run("frames 120", "call MainMenu.SelectContinue", "frames 10",
                "print LoadPanel.saveSlots.0.nameText.text",
                "print LoadPanel.saveSlots.0.descriptionTextLoca.component.text",
                "print LoadPanel.saveSlots.0.sandboxContainer.activeSelf",
                "call LoadPanel.saveSlots.0.OnSelect", "frames 400",
                "print GameData.loadedData.GetCurrentGameMode",
                "print Game.localPlayer.GetCurrentSelectableBuildings.Count",
                "print HexGrid.cells.52.BuildingType", "quit"));
            Assert.Equal(new[] { name, prefix + " - Medium hexagon", "True", "Sandbox", first[1], "House" },
                second.ToArray());
        }
    }
}
