/*
 * Checks the editor's main screen through typed commands. It covers the menu button and
 * first-start warning, the category tabs that choose what fills a slot, the trail and settings
 * tabs, the folder browser, button creation and the update button. All tests share the fixture's
 * game, so a test that changes global state puts it back before it ends.
 */
using System;
using System.IO;
using System.Reflection;
using SaberFactory;
using SaberFactory.UI;
using SaberFactory.UI.ViewControllers;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The game is shared across tests, so each test leaves the editor in a state the others can
    /// start from.
    /// </summary>
    [Collection("Game")]
    public class MainScreenTests
    {
        private readonly GameFixture _game;

        public MainScreenTests(GameFixture game)
        {
            _game = game;
        }

        [Fact]
        public void MenuButtonOpensEditorAndFirstStartWarningHidesForGood()
        {
            // Reads the screens the fixture captured at start, before and after OK was clicked on
            // the warning.
            Assert.Contains("Main menu: [Saber Factory]", _game.FirstScreen);
            Assert.Contains("[<u>Hilt</u>]", _game.FirstScreen);
            Assert.Contains("> 1: image basic-hilt.png | Basic Hilt | Toni", _game.FirstScreen);
            Assert.Contains("> 0: Grip", _game.FirstScreen);
            Assert.Contains("modal CustomSabersWarning", _game.FirstScreen);
            Assert.DoesNotContain("Part preview", _game.FirstScreen);
            Assert.DoesNotContain("CustomSabersWarning", _game.AfterWarning);
            Assert.Contains("Part preview: Basic Hilt", _game.AfterWarning);

            // Leaving and reopening the editor must not show the warning again, because the config
            // file now holds FirstTimeStartup false.
            var reopened = _game.Run("back", "show", "press Saber Factory", "show");
            Assert.Contains("Main menu", reopened);
            Assert.Contains("\"FirstTimeStartup\": false", File.ReadAllText("UserData/SaberFactory.json"));
            Assert.DoesNotContain("CustomSabersWarning", reopened);
        }

        [Fact]
        public void CategoryButtonsChooseThePartsThatGoIntoTheSlot()
        {
            // Model and Blade narrow the part list to blades, so the Basic Hilt is not listed.
            var screen = _game.Run("click Model", "click Blade", "show");
            Assert.Contains("[<u>Blade</u>]", screen);
            Assert.Contains("[Hilt]", screen);
            Assert.Contains("1: colour RGBA(1.000, 1.000, 1.000, 1.000) | Plain Blade | Toni", screen);
            Assert.DoesNotContain("Basic Hilt", screen);

            screen = _game.Run("select PartList Plain Blade", "show");
            // Same checks that the pool's own instance goes into the slot, not a copy.
            Assert.Same(SaberFactory.Saber.Parts.SaberPool.GetPartByName("plain-blade.json"), _game.Saber.Blade);
            Assert.Contains("Part preview: Plain Blade", screen);
            Assert.Contains("> 0: Blade", screen);

            // None empties the slot, and an empty slot has no part preview.
            screen = _game.Run("select PartList None", "show");
            Assert.Null(_game.Saber.Blade);
            Assert.DoesNotContain("Part preview", screen);

            // The Halo category sits under Hilt and fills the HiltHalo slot.
            screen = _game.Run("click Hilt", "click Halo", "select PartList Ring Halo", "show");
            Assert.Contains("[<u>Halo</u>]", screen);
            Assert.Equal("Ring Halo", _game.Saber.HiltHalo.Descriptor.Name);
        }

        [Fact]
        public void CustomSabersTabChoosesTheCustomSaber()
        {
            var screen = _game.Run("click Custom Sabers", "select PartList Neon", "show");
            Assert.Contains("[<u>Custom Sabers</u>]", screen);
            Assert.Contains("[Blade]", screen);
            Assert.Same(_game.Neon, _game.Saber.CustomSaber);
        }

        [Fact]
        public void TrailTabEditsTheTrailAndPartTabsBringBackPartCategories()
        {
            // The rotation starts at 90 so the check below shows that opening the Trail tab brings
            // the saber back to 0.
            ToolsViewController.Instance.SetSaberRotation(90);
            var screen = _game.Run("click Trail", "set TrailWidth 2.5", "set UseCustomSaberTrail true", "show");
            Assert.Equal(2.5f, _game.Saber.TrailWidth);
            Assert.True(_game.Saber.UseCustomSaberTrail);
            Assert.Contains("Trail preview: Trail on SaberFactory/Trail, width 2.5, length 20", screen);
            Assert.Contains("> 0: Trail", screen);
            Assert.Contains("ShaderDropDown  = trail", screen);
            Assert.Equal(0, ToolsViewController.Instance.transform.localEulerAngles.y);

            // Going back to a part tab swaps the shader list to part shaders and hides the trail
            // controls and preview.
            screen = _game.Run("click Hilt", "show");
            Assert.Contains("ShaderDropDown  = part", screen);
            Assert.DoesNotContain("TrailWidth", screen);
            Assert.DoesNotContain("Trail preview", screen);
        }

        [Fact]
        public void SettingsToggleIsKeptInTheConfigFile()
        {
            // Pressing the menu button after back makes the setting be written to the config file.
            _game.Run("click Settings", "set UseSaberFactory false", "back", "press Saber Factory");
            Assert.Contains("\"UseSaberFactory\": false", File.ReadAllText("UserData/SaberFactory.json"));
            // Turns the setting back on and returns to the Hilt category for the tests that
            // follow.
            _game.Run("click Settings", "set UseSaberFactory true", "click Hilt");
        }

        [Fact]
        public void FolderBrowserEntersAFolderAndChoosesIt()
        {
            // Created under the fixture's working folder, so Presets holds a Mine folder with an
            // Old folder inside.
            Directory.CreateDirectory("Presets/Mine/Old");
            (bool, DirectoryInfo) chosen = default;
            _game.Run("click Model", "click Hilt", "select PartList Basic Hilt");
            // The callback records whether a folder was chosen and which one.
            MainViewController.Instance.ShowFolderBrowser(new DirectoryInfo("Presets"), (selected, folder) => chosen = (selected, folder));
            var screen = _game.Run("show", "select FolderList Mine", "show");
            // Line endings are made uniform so the check passes when the output contains carriage
            // returns.
            Assert.Contains("FolderList:\n      0: Mine", screen.Replace("\r", ""));
            Assert.Contains("0: Old", screen);
            Assert.DoesNotContain("Part preview", screen);

            // Choose passes true and the entered folder, then closes the browser and brings the
            // part preview back.
            screen = _game.Run("click Choose", "show");
            Assert.True(chosen.Item1);
            Assert.Equal("Mine", chosen.Item2.Name);
            Assert.Contains("Part preview: Basic Hilt", screen);
            Assert.DoesNotContain("FolderList", screen);

            // Opened again so Cancel can be checked; Cancel passes false to the same callback.
            MainViewController.Instance.ShowFolderBrowser(new DirectoryInfo("Presets"), (selected, folder) => chosen = (selected, folder));
            _game.Run("click Cancel");
            Assert.False(chosen.Item1);
        }

        [Fact]
        public void CreateButtonAddsALabelledButton()
        {
            // CreateButton is an extension on RectTransform that adds a child button whose label
            // shows the given text.
            var parent = new GameObject("parent").transform as RectTransform;
            var button = parent.CreateButton("Apply");
            Assert.Same(parent, button.parent);
            Assert.Equal("Apply", button.GetComponentInChildren<TextMeshProUGUI>().text);
        }

        [Fact]
        public void UpdateButtonShowsOnlyForANewerRelease()
        {
            // The sample API data lists 1.1.0 as the latest release, which is newer than the
            // installed version.
            Assert.Contains($"[Update] (Currently installed: {Plugin.Info.Version}, Latest Version: 1.1.0)", _game.FirstScreen);
            var instance = MainViewController.Instance;
            // The flag is private, so it is read through reflection from newly created
            // controllers.
            var updateButtonActive = typeof(MainViewController).GetField("_updateButtonActive", BindingFlags.Instance | BindingFlags.NonPublic);
            try
            {
                // A latest release equal to the installed version hides the button, and so does a
                // reply with no releases.
                _game.SetApiData($"{{ \"releases\": [ {{ \"key\": 3, \"version\": \"{Plugin.Info.Version}\" }} ] }}");
                Assert.False((bool)updateButtonActive.GetValue(BeatSaberMarkupLanguage.BeatSaberUI.CreateViewController<MainViewController>()));
                _game.SetApiData("{}");
                Assert.False((bool)updateButtonActive.GetValue(BeatSaberMarkupLanguage.BeatSaberUI.CreateViewController<MainViewController>()));
            }
            finally
            {
                // Puts back the controller held before this test and the sample API answers, so
                // later tests find the editor as before.
                MainViewController.Instance = instance;
                _game.SetApiData(_game.SampleApiData);
            }
        }
    }
}
