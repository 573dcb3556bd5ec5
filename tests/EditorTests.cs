/*
 * Drives the map editor and the challenge map editor through TestGame command scripts and checks
 * their output. Each script mixes frame waits, calls, field sets, pointer moves, input actions and
 * prints. Printed keeps only the answer and error lines, so the assertions compare them in order.
 * The tests that save write JSON files into folders under the test's base directory: they empty
 * the folder first and most delete it in a finally block. Several tests call Run twice on one
 * TestGame, so the second script checks what the first one saved.
 */
using System;
using System.IO;
using Xunit;

namespace Selvinia.Tests
{
    /// <summary>
    /// The map editor (J23) and the challenge map editor (J24), reached from the start through
    /// GameManager.OpenMapEditor / OpenChallengeMapEditor. Both editors write into the project's
    /// asset folders relative to the working directory (Assets/ScriptableObjects/Maps|Challenges),
    /// which for TestGame is the test's output folder; each test clears the folder it uses.
    /// </summary>
    public class EditorTests
    {
        // Challenge editor buttons, in the order ChallengeMapEditorUi creates them from the configuration:
        // buildings (Keep, House, ...), selectable extras, then one per ranking goal.
        private const string HouseButton = "ChallengeMapEditorUi.inputButtons.1";
        /// <summary>
        /// Index 11 in that order is the streets extra; 27 to 29 are the three ranking goals that
        /// follow the extras.
        /// </summary>
        private const string StreetsButton = "ChallengeMapEditorUi.inputButtons.11";
        private const string BronzeButton = "ChallengeMapEditorUi.inputButtons.27";
        private const string SilverButton = "ChallengeMapEditorUi.inputButtons.28";
        private const string GoldButton = "ChallengeMapEditorUi.inputButtons.29";

        /// <summary>
        /// Built from AppContext.BaseDirectory and not the current directory, so the tests find the
        /// same folder the game writes to.
        /// </summary>
        private static string ChallengeFolder => Path.Combine(AppContext.BaseDirectory, "Assets", "ScriptableObjects", "Challenges");
        private static string MapFolder => Path.Combine(AppContext.BaseDirectory, "Assets", "ScriptableObjects", "Maps");

        // The project folder the editor lists and writes, empty, as a fresh project holds it.
        private static void ResetFolder(string folder)
        {
            // Removing and recreating the folder leaves files from an earlier run out of the save
            // and load lists.
            ClearFolder(folder);
            Directory.CreateDirectory(folder);
        }

        private static void ClearFolder(string folder)
        {
            // The Exists check is needed because Directory.Delete throws when the folder is
            // missing; true also removes files and subfolders.
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }

        private static string[] Printed(string output)
        {
            // Keeps "= " answers, "error" lines and "no " lines, dropping all other log output, so
            // an unexpected error line also breaks the Assert.Equal comparisons.
            return Array.FindAll(output.Split('\n'), l => l.StartsWith("= ") || l.StartsWith("error") || l.StartsWith("no "));
        }

        // HexMapEditorUi.SetMode takes the MapEditorMode as a number (a UI event's int): 1 Elevation, 2 BiomeChange,
        // 3 FeatureOrBlockerPlacement, 5 RiverPlacement, 7 WaterPlacement.
        // One stroke of the left mouse button over a cell (offset coordinates), or a drag from one cell to the next.
        private static string[] Click(int x, int z)
        {
            // The 3 frames between press and release let the editor register the held button. The
            // 30 frames afterwards let the queued edit finish before the next command.
            return new[] { $"hover {x} {z}", "action LeftMouseButton 1", "frames 3", "action LeftMouseButton 0", "frames 30" };
        }

        private static string[] Drag(int x1, int z1, int x2, int z2)
        {
            // The button stays held while the pointer moves to the second cell, so the editor sees
            // a stroke from one cell into the next. The river test needs this to get a direction.
            return new[] { $"hover {x1} {z1}", "action LeftMouseButton 1", "frames 3", $"hover {x2} {z2}", "frames 3", "action LeftMouseButton 0", "frames 30" };
        }

        // Index in HexGrid.cells of the cell at offset coordinates (x, z) on the 12x12 medium map.
        private static string Cell(int x, int z) => "HexGrid.cells." + (z * 12 + x) + ".CellData.";

        /// <summary>
        /// The eight edited values, printed after editing and again after loading. Both runs must
        /// print them in the same order.
        /// </summary>
        private static readonly string[] PrintEditedCells =
        {
            "print " + Cell(6, 4) + "biome",
            "print " + Cell(4, 3) + "elevation",
            "print " + Cell(2, 3) + "featureType",
            "print " + Cell(6, 8) + "biome",
            "print " + Cell(6, 8) + "elevation",
            "print " + Cell(6, 6) + "hasOutgoingRiver",
            "print " + Cell(6, 6) + "outgoingRiver",
            "print " + Cell(7, 6) + "hasIncomingRiver",
        };

        [Fact]
        public void MapEditsAreSavedAndLoadedBackToTheSameCells()
        {
            // The first script saves into this folder and the second lists it, so it must start
            // empty for the load panel to show only edmap.
            ResetFolder(MapFolder);
            try
            {
                using var game = new TestGame();
                // Cell(6, 4) gives the index 4 * 12 + 6 = 54, which reads
                // "HexGrid.cells.54.CellData.biome". Seed 1 makes the printed start values
                // (Plains, 1, None, Plains, False) repeatable.
                var first = new System.Collections.Generic.List<string>
                {
                    "frames 120", "call GameManager.OpenMapEditor", "frames 200",
                    "set GenerateMapPanel.seedInput 1", "call GenerateMapPanel.SelectGenerate", "frames 300",
                    "print " + Cell(6, 4) + "biome", "print " + Cell(4, 3) + "elevation", "print " + Cell(2, 3) + "featureType",
                    "print " + Cell(6, 8) + "biome", "print " + Cell(6, 6) + "hasOutgoingRiver",
                    // A river needs a drag: a plain click gives no direction and changes nothing.
                    "call HexMapEditorUi.SetMode 5",
                };
                // A click in river mode, followed by a print that must still show False.
                first.AddRange(Click(6, 6));
                first.Add("print " + Cell(6, 6) + "hasOutgoingRiver");
                // (7, 6) is the east neighbour in the same row, so the expected output is
                // outgoingRiver E at (6, 6) and hasIncomingRiver True at (7, 6).
                first.AddRange(Drag(6, 6, 7, 6));
                first.AddRange(new[] { "call HexMapEditorUi.SetMode 2", "call HexMapEditorUi.OnBiomeToggleChanged Rocky true" });
                first.AddRange(Click(6, 4));
                first.AddRange(new[] { "call HexMapEditorUi.SetMode 1", "call HexMapEditorUi.SetElevation 3" });
                first.AddRange(Click(4, 3));
                first.AddRange(new[] { "call HexMapEditorUi.SetMode 3", "call HexMapEditorUi.OnFeatureToggleChanged Crystal true" });
                first.AddRange(Click(2, 3));
                first.AddRange(new[] { "call HexMapEditorUi.SetMode 7", "call HexMapEditorUi.OnWaterTypeChanged true" });
                // Water placement is expected to turn (6, 8) into biome Water with elevation 0.
                first.AddRange(Click(6, 8));
                // A count of 0 shows that all queued edits were applied before the cells are
                // printed.
                first.Add("print HexMapEditor.actionQueue.Count");
                first.AddRange(PrintEditedCells);
                // After a successful save, HasChanges must be False. This is what keeps a later
                // panel from asking to save first.
                first.AddRange(new[] { "set SaveMapPanel.nameInput edmap", "call SaveMapPanel.SelectSave", "print DialogPanel.text.locaId", "print HexMapEditor.HasChanges" });
                string output = game.Run(first.ToArray());
                // The expected sequence is 5 start values, the False from the river click, the
                // queue count, the 8 edited values, then the save dialog text and HasChanges.
                Assert.Equal(new[]
                {
                    "= Plains", "= 1", "= None", "= Plains", "= False",
                    "= False",
                    "= 0",
                    "= Rocky", "= 3", "= Crystal", "= Water", "= 0", "= True", "= E", "= True",
                    "= ui_save_success", "= False",
                }, Printed(output));
                // Passing the output as the message shows the whole log if the file is missing.
                Assert.True(File.Exists(Path.Combine(MapFolder, "edmap.mapsave.json")), output);

                // No map is generated here, so every printed value must come from the loaded file.
                // The first slot label must be the saved name.
                var second = new System.Collections.Generic.List<string>
                {
                    "frames 120", "call GameManager.OpenMapEditor", "frames 200",
                    "call LoadMapPanel.ActivateContent true", "frames 2", "print SaveSlot.textLabel.text",
                    "call SaveSlot.SelectLoad", "frames 300",
                };
                second.AddRange(PrintEditedCells);
                Assert.Equal(new[] { "= edmap", "= Rocky", "= 3", "= Crystal", "= Water", "= 0", "= True", "= E", "= True" },
                    Printed(game.Run(second.ToArray())));
            }
            finally
            {
                ClearFolder(MapFolder);
            }
        }

        /// <summary>
        /// No folder reset is needed: the script never completes a save.
        /// </summary>
        [Fact]
        public void UnsavedMapChangesOfferAnEmptySavePanelBeforeANewMap()
        {
            using var game = new TestGame();
            // Opening the generate panel with unsaved edits raises the save-before dialog. Its
            // positive button opens the save panel, where the name typed earlier ("old") must be
            // cleared to length 0 and keyboard actions disabled.
            string output = game.Run("frames 120", "call GameManager.OpenMapEditor", "frames 200",
                "set GenerateMapPanel.seedInput 1", "call GenerateMapPanel.SelectGenerate", "frames 300",
                "set SaveMapPanel.nameInput old",
                "call GenerateMapPanel.ActivateContent true",
                "print DialogPanel.text.locaId",
                "call DialogPanel.positiveButton.onClick.Invoke",
                "print SaveMapPanel.isActive",
                "print SaveMapPanel.nameInput.text.Length",
                "print CurrentSettings.keyboardActionsDisabled");
            Assert.Equal(new[] { "= ui_save_before", "= True", "= 0", "= True" }, Printed(output));
        }

        [Fact]
        public void ChallengeCardsGoalsAndRankingsAreSavedLoadedAndGeneratedAnew()
        {
            ResetFolder(ChallengeFolder);
            try
            {
                using var game = new TestGame();
                // The printed Count of 30 buttons fixes the button order the constants depend on.
                string first = game.Run("frames 120", "call GameManager.OpenChallengeMapEditor", "frames 200",
                    "print " + HouseButton + ".loca.locaId",
                    "print " + StreetsButton + ".loca.locaId",
                    "print " + BronzeButton + ".loca.locaId",
                    "print ChallengeMapEditorUi.inputButtons.Count",
                    "set " + HouseButton + ".input 4",
                    "set " + StreetsButton + ".input 2",
                    "set " + BronzeButton + ".input 150",
                    "set " + SilverButton + ".input 300",
                    "set " + GoldButton + ".input 600",
                    "set SaveChallengePanel.nameInput edtest",
                    "call SaveChallengePanel.SelectSave", "frames 2",
                    "print DialogPanel.text.locaId");
                Assert.Equal(new[] { "= building_house", "= extra_streets", "= ui_ranking_bronze", "= 30", "= ui_save_success" }, Printed(first));
                Assert.True(File.Exists(Path.Combine(ChallengeFolder, "edtest.challengesave.json")), first);

                // SelectGenerate after loading must reset the inputs to 0 and empty the building
                // list.
                string second = game.Run("frames 120", "call GameManager.OpenChallengeMapEditor", "frames 200",
                    "call LoadChallengePanel.ActivateContent true", "frames 2",
                    "print SaveSlot.textLabel.text",
                    "call SaveSlot.SelectLoad", "frames 2",
                    "print ChallengeMapEditor.challengeData.buildings.0.buildingType",
                    "print " + HouseButton + ".input.text",
                    "print " + StreetsButton + ".input.text",
                    "print " + BronzeButton + ".input.text",
                    "print " + SilverButton + ".input.text",
                    "print " + GoldButton + ".input.text",
                    "call GenerateChallengePanel.SelectGenerate",
                    "print " + HouseButton + ".input.text",
                    "print " + GoldButton + ".input.text",
                    "print ChallengeMapEditor.challengeData.buildings.Count");
                Assert.Equal(new[] { "= edtest", "= House", "= 4", "= 2", "= 150", "= 300", "= 600", "= 0", "= 0", "= 0" }, Printed(second));
            }
            finally
            {
                ClearFolder(ChallengeFolder);
            }
        }

        [Fact]
        public void SavingRefusesAnEmptyNameAndOverwritesOnlyAfterYes()
        {
            ResetFolder(ChallengeFolder);
            try
            {
                string file = Path.Combine(ChallengeFolder, "ow.challengesave.json");
                using var game = new TestGame();
                // Saving with no name gives ui_save_invalid. The first save as "ow" has no
                // existing file, so its dialog is dismissed unprinted. The second save finds the
                // file, asks ui_save_override, and its negative button must leave the file
                // untouched.
                string first = game.Run("frames 120", "call GameManager.OpenChallengeMapEditor", "frames 200",
                    "call SaveChallengePanel.SelectSave",
                    "print DialogPanel.text.locaId",
                    "call DialogPanel.okButton.onClick.Invoke",
                    "set " + BronzeButton + ".input 150",
                    "set SaveChallengePanel.nameInput ow",
                    "call SaveChallengePanel.SelectSave",
                    "call DialogPanel.okButton.onClick.Invoke",
                    "set " + BronzeButton + ".input 200",
                    "set SaveChallengePanel.nameInput ow",
                    "call SaveChallengePanel.SelectSave",
                    "print DialogPanel.text.locaId",
                    "call DialogPanel.negativeButton.onClick.Invoke");
                Assert.Equal(new[] { "= ui_save_invalid", "= ui_save_override" }, Printed(first));
                // The bronze goal is stored as "points", so 150 here proves the declined overwrite
                // kept the first save.
                Assert.Contains("\"points\":150", File.ReadAllText(file));

                // Answering yes to the overwrite dialog writes the new value and reports success.
                string second = game.Run("frames 120", "call GameManager.OpenChallengeMapEditor", "frames 200",
                    "set " + BronzeButton + ".input 200",
                    "set SaveChallengePanel.nameInput ow",
                    "call SaveChallengePanel.SelectSave",
                    "call DialogPanel.positiveButton.onClick.Invoke",
                    "print DialogPanel.text.locaId");
                Assert.Equal(new[] { "= ui_save_success" }, Printed(second));
                Assert.Contains("\"points\":200", File.ReadAllText(file));
            }
            finally
            {
                ClearFolder(ChallengeFolder);
            }
        }

        [Fact]
        public void OpeningTheLoadPanelWithUnsavedChangesOffersToSaveFirst()
        {
            ResetFolder(ChallengeFolder);
            using var game = new TestGame();
            // Opening the load panel with no edits shows no dialog. After two inputs change,
            // opening it asks to save first, and the positive button opens the save panel.
            string output = game.Run("frames 120", "call GameManager.OpenChallengeMapEditor", "frames 200",
                "call LoadChallengePanel.ActivateContent true",
                "print DialogPanel.isActive",
                "call LoadChallengePanel.ActivateContent false",
                "set " + HouseButton + ".input 4",
                "set " + GoldButton + ".input 999",
                "call LoadChallengePanel.ActivateContent true",
                "print DialogPanel.text.locaId",
                "call DialogPanel.positiveButton.onClick.Invoke",
                "print SaveChallengePanel.isActive");
            Assert.Equal(new[] { "= False", "= ui_save_before", "= True" }, Printed(output));
        }

        // The editor runs no game: the gamepad still turns the camera there.
        [Fact]
        public void TheGamepadTurnsTheCameraInTheMapEditor()
        {
            using var game = new TestGame();
            // The control scheme is switched to Gamepad before the rotate action is held for 5
            // frames.
            string output = game.Run("frames 120", "call GameManager.OpenMapEditor", "frames 200",
                "set PlayerInput.CurrentControlScheme Gamepad",
                "action CameraRotate 1", "frames 5",
                "print HexMapCamera.transform.localRotation");
            Assert.DoesNotContain("NullReferenceException", output);
            // Only the y and w components are nonzero, so the camera turned about the vertical
            // axis alone.
            Assert.Equal(new[] { "= (0.00000, 0.10453, 0.00000, 0.99452)" }, Printed(output));
        }
    }
}
