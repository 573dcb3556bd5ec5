/*
 * Drives the main menu through a TestGame: each test passes typed commands to Run, and compares
 * the values those commands show, in order, with the expected list. A print, or a call that
 * returns a value, adds one shown entry; calls that return nothing add none. Running the same
 * TestGame instance again is a fresh start that reads back what the earlier run saved, so
 * multi-run tests check what is kept across starts. The first command of every run waits 120
 * frames so the menu can finish loading.
 */
using System.Collections.Generic;
using Xunit;

namespace Selvinia.Tests
{
    /// <summary>
    /// The main menu jobs through the start: version text, settings, localisation, the player
    /// profile, key bindings and the small UI (credits, links, tooltips, card info).
    /// </summary>
    public class MenuTests
    {
        /// <summary>
        /// Thin alias so the assertions read short; the filtering of the raw output into shown
        /// values happens in TestGame.Shown.
        /// </summary>
        private static List<string> Shown(string output) => TestGame.Shown(output);

        [Fact]
        public void J01_StartReachesTheMainMenuWithTheVersionText()
        {
            using TestGame game = new TestGame();
            string output = game.Run("frames 120",
                "print VersionPanel.versionType.component.text",
                "print VersionPanel.versionNumber.component.text",
                "print GameManager._gameManager.initialized",
                "print MainMenu.gameObject.activeInHierarchy");

            // This checks the raw output rather than the shown values, so it also sees lines the
            // game writes while it loads.
            Assert.Contains("Loading Meta Data", output);
            // The four prints appear in command order: version type, version number, the manager's
            // initialized flag and the menu's active state.
            Assert.Equal(new[] { "Early Access", "1.0.0", "True", "True" }, Shown(output));
        }

        [Fact]
        public void J02_SettingsAreStoredAndReadBackOnTheNextStart()
        {
            using TestGame game = new TestGame();
            // In this run only the final print adds an entry; every set and call before it shows
            // nothing.
            string first = game.Run("frames 120",
                "call SettingsPanel.ActivateContent true",
                "set SettingsPanel.edgeScrollingToggle false",
                "set SettingsPanel.edgeScrollingSlider 0.3",
                "set SettingsPanel.languagesDropdown 1",
                "set SettingsPanel.qualityDropdown 0",
                "set SettingsPanel.masterVolumeSlider 0.8",
                "call SettingsPanel.ApplyAndClose",
                // The disclaimer flag has its own key: it must not switch edge scrolling back on.
                "call CurrentSettings.SetDisclaimerRead 1",
                "print CurrentSettings.currentLanguage");
            // Dropdown index 1 is German, so the stored language reads back as "german".
            Assert.Equal(new[] { "german" }, Shown(first));

            // A second Run on the same game starts again, so each value here must come from the
            // stored settings, not from the live panel.
            string second = game.Run("frames 120",
                "print SettingsPanel.edgeScrollingToggle.isOn",
                "print SettingsPanel.edgeScrollingSlider.value",
                "print SettingsPanel.languagesDropdown.value",
                "print CurrentSettings.ReadCurrentDisclaimerReadAsBoolean",
                "print QualitySettings.GetQualityLevel",
                "print SettingsPanel.masterVolumeSlider.value");
            // Edge scrolling stays False even though SetDisclaimerRead ran after ApplyAndClose,
            // which shows the disclaimer write left that key alone.
            Assert.Equal(new[] { "False", "0.3", "1", "True", "0", "0.8" }, Shown(second));
        }

        // The platform's language (SELVINIA_LANGUAGE) is the default on a first start; the player's choice wins later.
        [Fact]
        public void J02_ThePlatformLanguageIsTheDefaultUntilThePlayerChoosesOne()
        {
            using TestGame game = new TestGame();
            // The variable stays set for both runs, so the second run shows that the saved choice
            // overrides it.
            game.Environment["SELVINIA_LANGUAGE"] = "german";
            string first = game.Run("frames 120",
                "print PlayerProfilePanel.titleLocaField.component.text",
                "call SettingsPanel.ActivateContent true",
                "set SettingsPanel.languagesDropdown 0",
                "call SettingsPanel.ApplyAndClose");
            string second = game.Run("frames 120", "print PlayerProfilePanel.titleLocaField.component.text");

            // The first run shows "Neuling" from the platform language; the player then picks
            // index 0 (English), and the second run shows "Newcomer".
            Assert.Equal(new[] { "Neuling", "Newcomer" }, Shown(first + second));
        }

        // An empty frame rate keeps the last one; the settings after it are still applied and the panel closes.
        [Fact]
        public void J02_AnEmptyFrameRateKeepsTheLastOne()
        {
            using TestGame game = new TestGame();
            // A set with no value leaves the frame-rate input empty.
            string output = game.Run("frames 120",
                "call SettingsPanel.ActivateContent true",
                "set SettingsPanel.targetFpsInput",
                "set SettingsPanel.vSyncToggle false",
                "call SettingsPanel.ApplyAndClose",
                "print SettingsPanel.isActive",
                "print CurrentSettings.ReadCurrentTargetFpsValue",
                "print CurrentSettings.currentVSyncToggled");

            // The panel is closed (False), the stored frame rate stays 60, and the vsync change to
            // false was still stored as 0.
            Assert.Equal(new[] { "False", "60", "0" }, Shown(output));
        }

        [Fact]
        public void J02_CancelPutsTheOpenedValuesBack()
        {
            using TestGame game = new TestGame();
            string output = game.Run("frames 120",
                "call SettingsPanel.ActivateContent true",
                "set SettingsPanel.edgeScrollingToggle false",
                "set SettingsPanel.mapGrabSlider 0.9",
                "call SettingsPanel.CancelAndClose",
                "print SettingsPanel.edgeScrollingToggle.isOn",
                "print CurrentSettings.currentEdgeScrollingToggled");

            // Both the panel toggle and the stored value return to on (True and 1), so the cancel
            // restores values that were only changed in the panel.
            Assert.Equal(new[] { "True", "1" }, Shown(output));
        }

        [Fact]
        public void J03_ALanguageSwitchReLocalisesTextsAndTags()
        {
            using TestGame game = new TestGame();
            // The same tag string is replaced before and after the switch, so any difference comes
            // only from the language change.
            string output = game.Run("frames 120",
                "print SettingsPanel.languagesDropdown.options.0.text",
                "print PlayerProfilePanel.titleLocaField.component.text",
                "call LocaTags.ReplaceDynamicTags \"[ui_yes] / [no_such_id]\"",
                "call SettingsPanel.ActivateContent true",
                "set SettingsPanel.languagesDropdown 1",
                "call SettingsPanel.ApplyAndClose",
                "print SettingsPanel.languagesDropdown.options.0.text",
                "print PlayerProfilePanel.titleLocaField.component.text",
                "print MultiplayerHostPanel.multiplayerStartPane.customGoalDropdown.options.0.text",
                "call LocaTags.ReplaceDynamicTags \"[ui_yes] / [no_such_id]\"",
                "call LocaDB.Get no_such_key german");

            // An unknown tag stays as written in both languages, and LocaDB.Get returns an unknown
            // key unchanged; the custom goal option shows that texts on other panels are
            // re-localised too.
            Assert.Equal(new[]
            {
                "English", "Newcomer", "Yes / [no_such_id]",
                "Englisch", "Neuling", "400 (Meilenstein)", "Ja / [no_such_id]", "no_such_key",
            }, Shown(output));
        }

        // The banner element of the background category that the panel created second (its deselect handlers
        // are the elements, in the order of the configuration).
        private const string SecondBackground = "PlayerProfilePanel.bannerSettings.0.OnDeselect.GetInvocationList.1.Target";

        [Fact]
        public void J04_ProfileShowsMetaProgressionAndKeepsAChange()
        {
            using TestGame game = new TestGame();
            // SetTitle, SetBannerElement and Select show nothing, so the five entries come from
            // the four prints and the final call.
            string first = game.Run("frames 120",
                "print PlayerProfilePanel.nameField.text",
                "print PlayerProfilePanel.levelField.text",
                "print PlayerProfilePanel.titleLocaField.component.text",
                "call PlayerProfilePanel.SetTitle title_none title_none",
                "call PlayerProfilePanel.SetBannerElement banner_emblem_2 Emblem",
                // The second background (banner_background_1) is locked until the multiplayer panel was opened.
                "print " + SecondBackground + ".button.interactable",
                "call " + SecondBackground + ".Select",
                "call PlayerProfilePanel.PlayerData.GetCurrentBannerElementID Background");
            // The background button is not interactable (False), and selecting it leaves
            // banner_background_0 in place.
            Assert.Equal(new[] { "Player", "1", "Newcomer", "False", "banner_background_0" }, Shown(first));

            string second = game.Run("frames 120",
                "print PlayerProfilePanel.titleLocaField.component.text",
                "print PlayerProfilePanel.PlayerData.BannerData",
                // An unknown title is stored but shown as the default title.
                "call PlayerProfilePanel.SetTitle title_unknown title_unknown");
            // title_none was saved in the first run and reads back as "No title".
            Assert.Equal("No title", Shown(second)[0]);
            Assert.Contains("Emblem:banner_emblem_2", Shown(second)[1]);

            // title_unknown was stored in the second run; this run shows the default "Newcomer".
            string third = game.Run("frames 120", "print PlayerProfilePanel.titleLocaField.component.text");
            Assert.Equal(new[] { "Newcomer" }, Shown(third));
        }

        [Fact]
        public void J29_ARebindIsKeptAcrossStartsAndReset()
        {
            using TestGame game = new TestGame();
            // StartInteractiveRebind shows True each time it starts a rebind.
            string first = game.Run("frames 120",
                "call SettingsPanel.ActivateContent true",
                "print RebindActionUI.bindingText.text",
                "call RebindActionUI.StartInteractiveRebind",
                "call InputSystem.SimulateControlPress <Keyboard>/escape",
                "print RebindActionUI.GetBindingPath",
                "call RebindActionUI.StartInteractiveRebind",
                "call InputSystem.SimulateControlPress <Keyboard>/h",
                "print RebindActionUI.bindingText.text",
                "call SettingsPanel.ApplyAndClose");
            // Escape ends the first rebind without a change, so the path stays g; the second
            // rebind takes h.
            Assert.Equal(new[] { "G", "True", "<Keyboard>/g", "True", "H" }, Shown(first));

            string second = game.Run("frames 120",
                "print RebindActionUI.GetBindingPath",
                "call ResetAllBindings.RemoveAllBindingOverrides",
                "print RebindActionUI.GetBindingPath",
                "call CurrentSettings.HasKey rebinds");
            // After a restart h is still bound; removing all overrides restores g and also deletes
            // the stored rebinds key (False).
            Assert.Equal(new[] { "<Keyboard>/h", "<Keyboard>/g", "False" }, Shown(second));
        }

        [Fact]
        public void J29_ClosingTheKeybindPanelDuringARebindEndsIt()
        {
            using TestGame game = new TestGame();
            // Rebinding is checked on both sides of ApplyAndClose, and then a new rebind is
            // started on the reopened panel.
            string output = game.Run("frames 120",
                "call SettingsPanel.ActivateContent true",
                "call RebindActionUI.StartInteractiveRebind",
                "print PlayerInput.IsRebinding",
                "call SettingsPanel.ApplyAndClose",
                "print PlayerInput.IsRebinding",
                "call SettingsPanel.ActivateContent true",
                "call RebindActionUI.StartInteractiveRebind",
                "call InputSystem.SimulateControlPress <Keyboard>/j",
                "print RebindActionUI.GetBindingPath");

            // After the panel closes mid-rebind, a new rebind still takes j, so the earlier rebind
            // left no pending state.
            Assert.Equal(new[] { "True", "False", "True", "<Keyboard>/j" }, Shown(output));
        }

        [Fact]
        public void J31_CreditsLinksGoToThePlatformAndTooltipsShow()
        {
            using TestGame game = new TestGame();
            // "frames 2" gives the freshly opened credits panel time to lay out its text before
            // the clicks.
            string output = game.Run("frames 120",
                "call CreditsPanel.ActivateContent true",
                "frames 2",
                // The credits text lies in one line across its 100 wide rectangle around 0,0: the point 0,0 is over
                // its first link, 40,0 over its second, 70,0 beside the text.
                "call EventSystem.ClickGameObject HyperlinkOpener.gameObject",
                "print Application.LastOpenedURL",
                "call Input.SetMousePosition {\"x\":40,\"y\":0,\"z\":0}",
                "call EventSystem.ClickGameObject HyperlinkOpener.gameObject",
                "call Input.SetMousePosition {\"x\":70,\"y\":0,\"z\":0}",
                "call EventSystem.ClickGameObject HyperlinkOpener.gameObject",
                "print Application.LastOpenedURL",
                "call EventSystem.ClickGameObject OpenUrlButton.gameObject",
                "print Application.LastOpenedURL",
                "call NewGamePanel.unlockableDeckIcons.1.tooltipTrigger.ShowTooltip true 100,100",
                "print TooltipPanel.tooltipLoca.component.text",
                "print TooltipPanel.isActive");

            // Two links and the website button are opened; the click beside the text opens none.
            Assert.Equal(3, output.Split("Application.OpenURL:").Length - 1);
            // The second print still shows the second link, because the click beside the text
            // opened nothing new; the tooltip uses deck icon index 1.
            Assert.Equal(new[] { "https://example.org/thanks", "https://example.org/tools", "https://example.org/en/", "Farming deck", "True" }, Shown(output));
        }

        [Fact]
        public void J31_CardInfoPanelShowsABuildingAndHidesForNone()
        {
            using TestGame game = new TestGame();
            // The 400 frames let the newly started game load before the game menu is used.
            string output = game.Run("frames 120",
                "call MainMenu.SelectStartNew",
                "frames 400",
                "call GameMenu.ShowBuildingInfo House {\"x\":500,\"y\":400,\"z\":0}",
                "frames 2",
                "print CardInfoPanel.cardName.component.text",
                "print CardInfoPanel.isActive",
                "call GameMenu.ShowBuildingInfo None {\"x\":500,\"y\":400,\"z\":0}",
                "print CardInfoPanel.isActive");

            // The building name shows with the panel active, and passing None hides it again.
            Assert.Equal(new[] { "House", "True", "False" }, Shown(output));
        }
    }
}
