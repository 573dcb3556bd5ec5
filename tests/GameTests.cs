/*
 * Plays the game through TestGame by text commands: "frames" lets frames pass, "set" and "call"
 * reach members by dotted paths, "action" and "hover" give input, and "print" reports a value.
 * NewGame builds the menu steps that start a free game, Then appends a test's own commands, and
 * Run takes the whole list and returns the output. The assertions read TestGame.Shown as the
 * reported values in command order, one for each print and one for a call that returns a value, so
 * their indexes follow the command lists.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Selvinia.Tests
{
    /// <summary>
    /// A free game from the main menu: new game from a preset and seed (J05), building (J06),
    /// the preview controls (J07), undo (J08), camera and overlays (J15).
    /// </summary>
    public class GameTests
    {
        // Main menu → free game panel: preset toggle, seed typed into its field, start.
        private static string[] NewGame(string seed, int preset = 0, bool sandbox = false)
        {
            // The menu gets 120 frames before any field is set, and the list keeps this order:
            // preset, sandbox, seed, start.
            List<string> commands = new List<string> { "frames 120" };
            // Preset 0 adds no command, so the panel keeps whichever toggle it has; sandbox false
            // likewise leaves its toggle alone.
            if (preset != 0) commands.Add($"set MainMenu.freeGamePanel.presetPanel.toggleGroup.toggles.{preset}.isOn true");
            if (sandbox) commands.Add("set MainMenu.freeGamePanel.saveSandboxModeToggle true");
            commands.Add("set MainMenu.freeGamePanel.customSeedInput " + seed);
            // The field is activated and then deactivated after its text is set, as when a player
            // finishes typing, so code tied to the end of editing sees the seed before start is
            // pressed.
            commands.Add("call MainMenu.freeGamePanel.customSeedInput.ActivateInputField");
            commands.Add("call MainMenu.freeGamePanel.customSeedInput.DeactivateInputField");
            commands.Add("call MainMenu.freeGamePanel.SelectStart");
            // 300 frames after start give the map and the local player time to appear before the
            // test's own commands run.
            commands.Add("frames 300");
            return commands.ToArray();
        }

        /// <summary>
        /// Invariant culture reads "12.5" the same on any machine, whatever its locale says about
        /// decimal commas.
        /// </summary>
        private static float Number(string text) => float.Parse(text, System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// All of first runs before more; nesting Then adds several blocks, as J05 does with the
        /// header and the cells.
        /// </summary>
        private static string[] Then(string[] first, params string[] more) => first.Concat(more).ToArray();

        /// <summary>
        /// Ten fixed cells, three values each (elevation, feature, biome), so this yields 30
        /// values.
        /// </summary>
        private static string[] PrintCells()
        {
            List<string> commands = new List<string>();
            foreach (int i in new[] { 5, 30, 50, 70, 90, 110, 130, 150, 200, 250 })
            {
                commands.Add($"print HexGrid.cells.{i}.Elevation");
                commands.Add($"print HexGrid.cells.{i}.CurrentFeatureType");
                commands.Add($"print HexGrid.cells.{i}.CurrentBiome");
            }
            return commands.ToArray();
        }

        [Fact]
        public void J05_ANewGameFromPresetAndSeedBuildsTheSameMapForTheSameSeed()
        {
            using TestGame game = new TestGame();
            // These six values open J05's shown list, in the order the expected array checks them.
            string[] header = { "print GameData.loadedData.mapData.seed", "print GameData.loadedData.mapData.mapSize", "print HexGrid.cells.Length",
                "print NetworkManager.connectedPlayers.Count", "print Game.localPlayer.isLocalPlayer", "print Game.localPlayer.playerData.playerId" };
            // One TestGame runs three games: the same seed twice and a neighbouring seed once,
            // each with the same preset and prints.
            string first = game.Run(Then(Then(NewGame("4711", preset: 1), header), PrintCells()));
            string second = game.Run(Then(Then(NewGame("4711", preset: 1), header), PrintCells()));
            string other = game.Run(Then(Then(NewGame("4712", preset: 1), header), PrintCells()));

            Assert.Contains("MAP SEED STRING: 4711", first);
            // The local host: the game's network manager adds the local player.
            Assert.Contains("NETWORK MANAGER: OnServerAddPlayer [connId=0]", first);
            Assert.Contains("NETWORK PLAYER: InitializePlayer", first);
            List<string> a = TestGame.Shown(first), b = TestGame.Shown(second), c = TestGame.Shown(other);
            Assert.Equal(new[] { "4711", "Normal", "256", "1", "True", "0" }, a.Take(6));
            // 6 header values plus 30 from PrintCells.
            Assert.Equal(36, a.Count);
            Assert.Equal(a, b);
            Assert.Equal("4712", c[0]);
            // Past the header, at least one of the 30 cell values must differ for seed 4712; the
            // assertion fails only if all of them match.
            Assert.NotEqual(a.Skip(6), c.Skip(6));
        }

        [Fact]
        public void J06_PlacingABuildingAddsThePreviewPointsTakesACardAndRaisesItsDeck()
        {
            using TestGame game = new TestGame();
            string output = game.Run(Then(NewGame("4711"),
                "print Game.localPlayer.GetCurrentPoints",
                "print Game.localPlayer.GetCurrentSelectableBuildings.1.buildingType",
                "print Game.localPlayer.GetCurrentSelectableBuildings.1.count",
                "action UseOption3", "frames 5",
                "hover 6 6", "frames 20",
                "print Game.BuildingPreview.Buildable",
                "print Game.currentPreviewPoints",
                "action Build", "frames 120",
                "print Game.localPlayer.GetCurrentPoints",
                "print Game.localPlayer.GetCurrentSelectableBuildings.1.count",
                "print Game.localPlayer.GetDeckLevels.0.level",
                "print HexGrid.cells.78.BuildingType",
                // A harmless mistake: the same cell again is taken, so nothing changes.
                "hover 6 6", "frames 20",
                "print Game.BuildingPreview.Buildable",
                "action Build", "frames 60",
                "print Game.localPlayer.GetCurrentPoints",
                "print Game.localPlayer.GetCurrentSelectableBuildings.1.count"));

            List<string> shown = TestGame.Shown(output);
            // The card count is read from the run, so the test depends only on it dropping by one.
            int cards = int.Parse(shown[2]);
            // Trace: points 0, preview points 13 become the player's 13 after the build, the count
            // falls to cards - 1, the first deck reaches level 1 and cell 78 holds a Lumberjack;
            // the second attempt shows Buildable False and leaves points and count as they were.
            Assert.Equal(new[] { "0", "Lumberjack", shown[2], "True", "13", "13", (cards - 1).ToString(), "1", "Lumberjack", "False", "13", (cards - 1).ToString() }, shown);
            Assert.Contains("%% DECK UPDATED PROGRESS: 0 -> 1", output);
            Assert.DoesNotContain("[Exception]", output);
        }

        [Fact]
        public void J06_TheKeepNeedsItsSevenCellsAndTakesThemAll()
        {
            using TestGame game = new TestGame();
            // In sandbox the building is chosen by a direct call instead of a card; cell (2, 2) is
            // tried first with a house, then with the keep.
            string output = game.Run(Then(NewGame("4711", sandbox: true),
                // The cell itself takes a house, but one of the keep's six neighbours is off the map.
                "call Game.OnBuildingSelected House", "frames 5",
                "hover 2 2", "frames 20",
                "print Game.BuildingPreview.Buildable",
                "call Game.OnBuildingSelected Keep", "frames 5",
                "hover 6 6", "frames 5",
                "hover 2 2", "frames 20",
                "print Game.BuildingPreview.Buildable",
                "hover 6 6", "frames 20",
                "print Game.BuildingPreview.Buildable",
                "action Build", "frames 120",
                "print HexGrid.cells.78.BuildingType",
                "print HexGrid.cells.77.BuildingType",
                "print HexGrid.cells.79.BuildingType",
                "print HexGrid.cells.90.BuildingType",
                "print HexGrid.cells.66.BuildingType",
                "print HexGrid.cells.80.BuildingType"));

            // Trace: house at (2, 2) True, keep at (2, 2) False, keep at (6, 6) True; after the
            // build the five printed cells read Keep and cell 80 reads None.
            Assert.Equal(new[] { "True", "False", "True", "Keep", "Keep", "Keep", "Keep", "Keep", "None" }, TestGame.Shown(output));
        }

        [Fact]
        public void J07_RotateDeselectAndRecycleCards()
        {
            using TestGame game = new TestGame();
            // Rotation is pressed with 1 or -1 and released with 0 two frames later; then the card
            // is deselected, a card is recycled, and an extra card is recycled while a building is
            // selected.
            string output = game.Run(Then(NewGame("4711"),
                "action UseOption3", "frames 5",
                "hover 6 6", "frames 20",
                "print Game.currentPreview.placeable.hexCell",
                "print Game.currentRotation",
                "action PreviewRotate 1", "frames 2", "action PreviewRotate 0",
                "print Game.currentRotation",
                "action PreviewRotate -1", "frames 2", "action PreviewRotate 0",
                "print Game.currentRotation",
                "action Deselect", "frames 5",
                "print Game.HasBuildingPreview",
                "print Game.localPlayer.GetCurrentSelectableBuildings.2.count",
                "action UseOption2", "frames 5",
                "action Recycle", "frames 60",
                "print Game.localPlayer.GetCurrentPoints",
                "print Game.localPlayer.GetCurrentSelectableBuildings.2.count",
                // The last extra card is recycled from its card while a building is selected.
                "action Deselect", "frames 5",
                "call Game.AddExtra Demolition 1", "frames 30",
                "action UseOption2", "frames 5",
                "call ExtraCardButton.Recyle", "frames 60",
                "call Game.localPlayer.GetCurrentSelectableExtraCardCount Demolition",
                "print Game.localPlayer.GetCurrentPoints",
                "print Game.currentBuildingData.buildingType",
                "print Game.HasBuildingPreview"));

            List<string> shown = TestGame.Shown(output);
            // The preview that snapped onto the cell carries it.
            Assert.StartsWith("HexCell (3, 6)", shown[0]);
            shown.RemoveAt(0);
            // Ten prints plus the value returned by the extra-card-count call.
            Assert.Equal(11, shown.Count);
            Assert.NotEqual(shown[0], shown[1]);
            // One step forward changes the rotation and one step back restores the first value.
            Assert.Equal(shown[0], shown[2]);
            int houses = int.Parse(shown[4]);
            // Trace from index 3: no preview after Deselect, then recycling gives 1 point and
            // takes one card; the extra-card count is 0 and points reach 2 while the House and its
            // preview stay.
            Assert.Equal(new[] { "False", shown[4], "1", (houses - 1).ToString(), "0", "2", "House", "True" }, shown.Skip(3));
            Assert.DoesNotContain("error:", output);
        }

        [Fact]
        public void J07_TheKeepVariantCyclesOnlyInSandbox()
        {
            using TestGame game = new TestGame();
            // Two cycles take the keep's variant index from 0 to 2; after UseOption2 switches
            // building the index reads 0 and a cycle keeps it there.
            string sandbox = game.Run(Then(NewGame("4711", sandbox: true),
                "call Game.OnBuildingSelected Keep", "frames 5",
                "hover 6 6", "frames 10",
                "print Game.currentBuildingData.prefabIndex",
                "action PreviewCycleVariant", "frames 5",
                "print Game.currentBuildingData.prefabIndex",
                "action PreviewCycleVariant", "frames 5",
                "print Game.currentBuildingData.prefabIndex",
                "action UseOption2", "frames 5",
                "print Game.currentBuildingData.prefabIndex",
                "action PreviewCycleVariant", "frames 5",
                "print Game.currentBuildingData.prefabIndex"));

            // The keep has four variants; a building with one stays as it is.
            Assert.Equal(new[] { "0", "1", "2", "0", "0" }, TestGame.Shown(sandbox));
        }

        [Fact]
        public void J08_UndoTakesBackTheLastBuildInSandboxButNotInAFreeGame()
        {
            using TestGame game = new TestGame();
            string[] buildAndUndo =
            {
                "call Game.OnBuildingSelected Lumberjack", "frames 5",
                "hover 6 6", "frames 20",
                "action Build", "frames 120",
                "print HexGrid.cells.78.BuildingType",
                "print GameMenu.undoButton.interactable",
                "call GameMenu.undoButton.onClick.Invoke", "frames 60",
                "print HexGrid.cells.78.BuildingType",
                "print Game.localPlayer.GetCurrentPoints",
            };
            string sandbox = game.Run(Then(NewGame("4711", sandbox: true), buildAndUndo));
            string free = game.Run(Then(NewGame("4711"), buildAndUndo));

            // Sandbox: undo is interactable, the cell is empty again and points are back to 0.
            Assert.Equal(new[] { "Lumberjack", "True", "None", "0" }, TestGame.Shown(sandbox));
            // UnityEvent.Invoke calls listeners whatever the button's interactable flag, so the
            // free game keeps its Lumberjack and 13 points even when the click is forced.
            Assert.Equal(new[] { "Lumberjack", "False", "Lumberjack", "13" }, TestGame.Shown(free));
        }

        [Fact]
        public void J15_CameraMovesZoomsAndFocusesTheKeepAndOverlaysSwitch()
        {
            using TestGame game = new TestGame();
            string output = game.Run(Then(NewGame("4711", sandbox: true),
                "call Game.OnBuildingSelected Keep", "frames 5",
                "hover 6 6", "frames 20",
                "action Build", "frames 120",
                "action Deselect", "frames 5",
                "print HexMapCamera.transform.position.x",
                "action CameraMove 1,0", "frames 30", "action CameraMove 0,0", "frames 2",
                "print HexMapCamera.transform.position.x",
                "print HexMapCamera.ZoomLevel",
                "action CameraZoom 0,1", "frames 10", "action CameraZoom 0,0",
                "print HexMapCamera.ZoomLevel",
                "action ResetCamera", "frames 120",
                "print HexMapCamera.ZoomLevel",
                "call Game.FocusKeep", "frames 120",
                "print HexMapCamera.transform.position.x",
                "print HexGrid.cells.78.Position.x",
                "print MapOverlayManager.mapOverlays.0.IsActive",
                "action ToggleGrid", "frames 5",
                "print MapOverlayManager.mapOverlays.0.IsActive",
                "action ToggleGrid", "frames 5",
                "print MapOverlayManager.mapOverlays.0.IsActive",
                "action ToggleResources 1", "frames 5",
                "print MapOverlayManager.mapOverlays.1.IsActive",
                "action ToggleResources 0", "frames 5",
                "print MapOverlayManager.mapOverlays.1.IsActive",
                "call MapOverlayManager.HideContent true true",
                "print MapOverlayManager.mapOverlays.1.IsHidden",
                "call MapOverlayManager.HideContent false false",
                "print MapOverlayManager.mapOverlays.1.IsHidden"));

            List<string> shown = TestGame.Shown(output);
            Assert.Equal(14, shown.Count);
            // Camera x before and after moving with input 1,0 for 30 frames.
            Assert.True(Number(shown[1]) > Number(shown[0]));
            Assert.NotEqual(shown[2], shown[3]);
            // Zoom before, after zooming and after ResetCamera; the reset must give back the first
            // value.
            Assert.Equal(shown[2], shown[4]);
            // After FocusKeep the camera x lies within 0.5 of cell 78's x, the keep's cell.
            Assert.InRange(Number(shown[5]) - Number(shown[6]), -0.5f, 0.5f);
            // Grid overlay off, on, off; resources overlay on with 1 and off with 0; HideContent
            // true then false sets IsHidden to True then False.
            Assert.Equal(new[] { "False", "True", "False", "True", "False", "True", "False" }, shown.Skip(7));
        }
    }
}
