/*
 * Drives the main saber editor screen. Awake builds the side part-category and top sub-category
 * tab buttons, and once BSML has parsed the view, Setup selects the buttons that match the static
 * selection and makes the part selection host active. Each of the category tabs, the trail button,
 * the custom sabers button and the settings button switches which of three lazily created
 * container hosts is visible, through SetActiveContainerHost, and records the choice in
 * CurrentTab. Entering or leaving the trail tab switches the shared ShaderSettingsViewController
 * between its "trail" and "part" shader and texture categories. The animated-view callbacks read
 * CurrentTab to rebuild the right preview when the screen reopens.
 */
using BeatSaberMarkupLanguage.Attributes;
using BeatSaberMarkupLanguage.ViewControllers;
using HMUI;
using SaberFactory.UI.UILib;
using SaberFactory.Saber;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using SaberFactory.Saber.Parts;
using SaberFactory.APIResponses;
using System.Diagnostics;
using SaberFactory.Helpers;

namespace SaberFactory.UI.ViewControllers
{
    [ViewDefinition("SaberFactory.UI.Views.MainView.bsml")]
    internal class MainViewController : BSMLAutomaticViewController, IAnimatedViewController, ICustomViewController
    {
        /// <summary>
        /// Static, so the selected category and sub-category outlive this controller, and Setup
        /// restores them the next time the view is parsed.
        /// </summary>
        public static EPartCategory SelectedCategory = EPartCategory.Hilt;
        public static EPartSubCategory SelectedSubCategory = EPartSubCategory.Model;

        /// <summary>
        /// Assigned in Awake, so it points to the most recently woken controller.
        /// </summary>
        public static MainViewController Instance;

        /// <summary>
        /// OnOpen and OnFullyOpen branch on this value. The category, custom saber and settings
        /// handlers check it for Trail so they can restore the part shader and texture categories.
        /// </summary>
        public ETabSelection CurrentTab;

        [UIObject("NavbarTrailButton")]
        private GameObject _navbarTrailButton;

        [UIObject("NavbarCustomSabersButton")]
        private GameObject _navbarCustomSabersButton;

        [UIObject("NavbarSettingsButton")]
        private GameObject _navbarSettingsButton;

        [UIComponent("CustomSabersWarning")]
        private ModalView _customSabersWarning;

        [UIComponent("TopNavbar")]
        private Transform _topNavbar;

        [UIComponent("SideNavbar")]
        private Transform _sideNavbar;

        /// <summary>
        /// Awake fills both button lists before BSML reads them. They hold CategoryTabButton
        /// instances typed as object, and every cast elsewhere depends on nothing else being added.
        /// </summary>
        [UIValue("SideNavigationButtons")]
        private List<object> _categoryButtons = new List<object>();

        [UIValue("TopNavigationButtons")]
        private List<object> _subCategoryButtons = new List<object>();

        [UIValue("part-selection-container-host")]
        private PartSelectionContainerHost PartSelectionContainerHost
        {
            get
            {
                // The host is created on first read and attached as a component to this
                // GameObject, so BSML and the handlers share a single instance.
                if (_partSelectionContainerHost == null)
                {
                    _partSelectionContainerHost = gameObject.AddComponent<PartSelectionContainerHost>();
                }
                return _partSelectionContainerHost;
            }
        }
        private PartSelectionContainerHost _partSelectionContainerHost;

        [UIValue("trail-settings-container-host")]
        private TrailSettingsContainerHost TrailSettingsContainerHost
        {
            get
            {
                if (_trailSettingsContainerHost == null) 
                {
                    _trailSettingsContainerHost = gameObject.AddComponent<TrailSettingsContainerHost>();
                }
                // Unlike the other hosts, every read of this property points the host at the
                // current set's left saber again, so the trail editor follows any change of saber.
                _trailSettingsContainerHost.SetSaber(Plugin.SaberSet.LeftSaber);
                return _trailSettingsContainerHost;
            }
        }
        private TrailSettingsContainerHost _trailSettingsContainerHost;

        [UIValue("settings-container-host")]
        private SettingsContainerHost SettingsContainerHost
        {
            get
            {
                if (_settingsContainerHost == null)
                {
                    _settingsContainerHost = gameObject.AddComponent<SettingsContainerHost>();
                }
                return _settingsContainerHost;
            }
        }
        private SettingsContainerHost _settingsContainerHost;

        [UIValue("folder-browser")]
        private FolderBrowser FolderBrowser
        {
            get
            {
                if (_folderBrowser == null)
                {
                    _folderBrowser = new FolderBrowser();
                }
                return _folderBrowser;
            }
        }
        private FolderBrowser _folderBrowser;

        /// <summary>
        /// Setup sets this to the part selection host first. After that it changes only through
        /// SetActiveContainerHost, which keeps exactly one host visible.
        /// </summary>
        private IContainerHost _activeContainerHost;

        [UIValue("GradientColor0")]
        private Color _gradientColor0 => UIGlobals.GradientColor0;

        [UIValue("GradientColor1")]
        private Color _gradientColor1 => UIGlobals.GradientColor1;

        public PartsInternal.Part SelectedPart => PartSelectionContainerHost.SelectedPart;

        /// <summary>
        /// Only CheckForUpdate sets this, and it runs in Awake before the view is parsed, so the
        /// value is already in place when the update button binds to it.
        /// </summary>
        [UIValue("UpdateButtonActive")]
        private bool _updateButtonActive = false;

        [UIValue("VersionHoverHint")]
        private string _versionHoverHint;

        #region BSML Props

        [UIValue("UseSaberFactory")]
        private bool _useSaberFactory
        {
            // The toggle reads and writes the config directly, so there is no local copy to keep
            // in sync.
            get => PluginConfig.Instance.UseSaberFactory;
            set => PluginConfig.Instance.UseSaberFactory = value;
        }

        [UIValue("cs-warning-text")]
        private string _csWarningText => "!Important!\n\n" +
                                            "If you are using the Custom Sabers mod,\n" +
                                            "you need to select the Default Saber in it!";
        #endregion

        #region BSML Actions

        [UIAction("#post-parse")]
        public void Setup()
        {
            _activeContainerHost = PartSelectionContainerHost;

            // Selects the side button whose category matches the static selection. With the
            // default Hilt, that is the third button built in Awake.
            var categoryButton = _categoryButtons.FirstOrDefault(c => (c as CategoryTabButton).PartCategory == SelectedCategory);
            if (categoryButton != null)
                (categoryButton as CategoryTabButton).Select();

            var subCategoryButton = _subCategoryButtons.FirstOrDefault(c => (c as CategoryTabButton).SubPartCategory == SelectedSubCategory);
            if (subCategoryButton != null)
                (subCategoryButton as CategoryTabButton).Select();

            UIHelpers.SetSkew(_topNavbar.gameObject, 0);

            UIHelpers.SetSkew(_sideNavbar.gameObject, 0);

            // Runs after the individual Select calls so that every button that does not match is
            // explicitly deselected and the three navbar buttons start out unselected.
            RefreshCategoryButtons();
        }

        private void Awake()
        {
            Instance = this;
            // Its result is read synchronously, so both update fields are set before BSML binds
            // them.
            CheckForUpdate();

            // Side buttons carry a part category, the Model sub-category and false as their flag.
            // HandleCategoryButtonClick reads that flag as IsSubPart to decide which static
            // selection to change.
            _categoryButtons.Add(new CategoryTabButton(EPartCategory.Blade, EPartSubCategory.Model, false, HandleCategoryButtonClick));
            _categoryButtons.Add(new CategoryTabButton(EPartCategory.Emitter, EPartSubCategory.Model, false, HandleCategoryButtonClick));
            _categoryButtons.Add(new CategoryTabButton(EPartCategory.Hilt, EPartSubCategory.Model, false, HandleCategoryButtonClick));
            _categoryButtons.Add(new CategoryTabButton(EPartCategory.Pommel, EPartSubCategory.Model, false, HandleCategoryButtonClick));

            // Both top buttons use Blade and differ only in sub-category, so clicking one changes
            // SelectedSubCategory and leaves SelectedCategory as it is.
            _subCategoryButtons.Add(new CategoryTabButton(EPartCategory.Blade, EPartSubCategory.Model, true, HandleCategoryButtonClick));
            _subCategoryButtons.Add(new CategoryTabButton(EPartCategory.Blade, EPartSubCategory.Halo, true, HandleCategoryButtonClick));
        }

        private void CheckForUpdate()
        {
            var release = SFEndpoint.GetNewestRelease();
            // A null release leaves the update button inactive.
            if (release != null)
            {
                var version = release.GetVersion();
                // This range matches only versions strictly newer than the installed one. For
                // example, installed 2.1.0 with newest 2.2.0 satisfies it, while an equal or older
                // release does not.
                SemanticVersioning.Range range = new SemanticVersioning.Range($">{Plugin.Info.Version}", false);

                if (range.IsSatisfied(version))
                {
                    _updateButtonActive = true;
                    _versionHoverHint = $"Currently installed: {Plugin.Info.Version}\nLatest Version: {version}";
                }
            }
        }

        [UIAction("hide-cs-warning-click")]
        private void HideCsWarning()
        {
            // Undoes what OnOpen does on first startup: the part preview comes back, and clearing
            // the flag stops OnOpen from showing the warning again.
            PartSelectionContainerHost.PartPreviewVisible = true;
            PluginConfig.Instance.FirstTimeStartup = false;
        }

        private void HandleCategoryButtonClick(CategoryTabButton button)
        {
            // Leaving the trail tab restores the "part" shader and texture categories, as the
            // custom saber and settings tabs do.
            if(CurrentTab == ETabSelection.Trail)
            {
                ShaderSettingsViewController.Instance.SelectShaderCategory("part", true);
                ShaderSettingsViewController.Instance.ShowTextureCategory("part");
            }

            // Any category click brings back the part selection host, including from the settings
            // or custom sabers tab.
            SetActiveContainerHost(PartSelectionContainerHost);
            CurrentTab = ETabSelection.Part;

            // Top-bar buttons change only the sub-category and side buttons change only the
            // category, so the other selection keeps its value.
            if (button.IsSubPart)
                SelectedSubCategory = button.SubPartCategory;
            else
                SelectedCategory = button.PartCategory;

            RefreshCategoryButtons();
            // The button states are refreshed first, so the part list reloads for the new
            // selection.
            PartSelectionContainerHost.Refresh(true);
        }

        private void RefreshCategoryButtons()
        {
            foreach (var subCategoryButton in _subCategoryButtons)
            {
                var button = subCategoryButton as CategoryTabButton;

                if (button.SubPartCategory == SelectedSubCategory)
                    button.Select();
                else
                    button.Deselect();
            }

            foreach (var categoryButton in _categoryButtons)
            {
                var button = categoryButton as CategoryTabButton;

                if (button.PartCategory == SelectedCategory)
                    button.Select();
                else
                    button.Deselect();
            }

            CategoryTabButton.SelectNavbarButton(_navbarTrailButton, false);
            CategoryTabButton.SelectNavbarButton(_navbarCustomSabersButton, false);
            CategoryTabButton.SelectNavbarButton(_navbarSettingsButton, false);
        }

        /// <summary>
        /// Unlike RefreshCategoryButtons, this clears every tab whatever the static selection is.
        /// The callers then highlight a single navbar button.
        /// </summary>
        private void UnselectAllCategoryButtons()
        {
            foreach (var categoryButton in _categoryButtons)
            {
                (categoryButton as CategoryTabButton).Deselect();
            }

            foreach (var categoryButton in _subCategoryButtons)
            {
                (categoryButton as CategoryTabButton).Deselect();
            }

            CategoryTabButton.SelectNavbarButton(_navbarTrailButton, false);
            CategoryTabButton.SelectNavbarButton(_navbarCustomSabersButton, false);
            CategoryTabButton.SelectNavbarButton(_navbarSettingsButton, false);
        }

        #endregion

        public void ShowFolderBrowser(DirectoryInfo presetDir, Action<bool, DirectoryInfo> onSelect)
        {
            // The part preview stays hidden while the folder browser is open. It is shown again
            // before the result reaches onSelect, which may be null.
            PartSelectionContainerHost.PartPreviewVisible = false;
            FolderBrowser.Show(presetDir, (selected, path) =>
            {
                PartSelectionContainerHost.PartPreviewVisible = true;
                onSelect?.Invoke(selected, path);
            });
        }
        private void SetActiveContainerHost(IContainerHost newContainerHost)
        {
            // Choosing the host that is already active does nothing, so that host is not hidden
            // and shown again.
            if (_activeContainerHost == newContainerHost) return;

            // The null check covers a call made before Setup has set the first active host.
            if (_activeContainerHost != null) _activeContainerHost.IsVisible = false;
            _activeContainerHost = newContainerHost;
            _activeContainerHost.IsVisible = true;
        }

        [UIAction("ShowTrailContainer")]
        public void ShowTrailContainer()
        {
            // All category buttons are cleared before the trail navbar button is highlighted, so
            // only the trail tab appears selected.
            UnselectAllCategoryButtons();
            CategoryTabButton.SelectNavbarButton(_navbarTrailButton, true);
            CurrentTab = ETabSelection.Trail;

            // The shader and texture panels switch to the trail categories. The part, custom saber
            // and settings handlers switch them back when they leave this tab.
            ShaderSettingsViewController.Instance.SelectShaderCategory("trail", true);
            ShaderSettingsViewController.Instance.ShowTextureCategory("trail");

            // The tools view's saber rotation is set to 0 before the trail host is shown.
            ToolsViewController.Instance.SetSaberRotation(0);
            // Reading TrailSettingsContainerHost here re-targets it at the current left saber and
            // also creates the field that OnOpen later uses.
            SetActiveContainerHost(TrailSettingsContainerHost);
        }

        [UIAction("ShowCustomSabers")]
        public void ShowCustomSabers()
        {
            // Leaving the trail tab restores the part shader and texture categories.
            if(CurrentTab == ETabSelection.Trail)
            {
                ShaderSettingsViewController.Instance.SelectShaderCategory("part", true);
                ShaderSettingsViewController.Instance.ShowTextureCategory("part");
            }
            CurrentTab = ETabSelection.CustomSabers;
            SetActiveContainerHost(PartSelectionContainerHost);

            UnselectAllCategoryButtons();
            CategoryTabButton.SelectNavbarButton(_navbarCustomSabersButton, true);
            // Custom sabers share the part selection host, and this call switches its contents to
            // the custom saber list.
            PartSelectionContainerHost.ShowCustomSabers();
        }

        [UIAction("ShowSettings")]
        public void ShowSettings()
        {
            if(CurrentTab == ETabSelection.Trail)
            {
                ShaderSettingsViewController.Instance.SelectShaderCategory("part", true);
                ShaderSettingsViewController.Instance.ShowTextureCategory("part");
            }
            // The settings tab is recorded as Part, so OnFullyOpen refreshes the part list when
            // the screen reopens on settings.
            CurrentTab = ETabSelection.Part;
            SetActiveContainerHost(SettingsContainerHost);
            UnselectAllCategoryButtons();
            CategoryTabButton.SelectNavbarButton(_navbarSettingsButton, true);
        }

        public void DestroyPartPreview()
        {
            PartSelectionContainerHost.DestroyPartPreview();
        }

        public void Refresh()
        {
            // Passes true, the same argument every part refresh in this controller uses.
            PartSelectionContainerHost.Refresh(true);
        }

        [UIAction("JoinDiscord")]
        private void JoinDiscord()
        {
            Process.Start("https://community.example/join");
        }

        [UIAction("OpenDownloadsPage")]
        private void OpenDownloadsPage()
        {
            Process.Start(SFEndpoint.SaberFactoryUrl);
        }

        #region IAnimatedViewController Impl

        public void OnOpen()
        {
            // On first startup the part preview is hidden while the warning modal is shown, and
            // HideCsWarning reverses both.
            if (PluginConfig.Instance.FirstTimeStartup)
            {
                PartSelectionContainerHost.PartPreviewVisible = false;
                _customSabersWarning.Show(false, true);
            }
            if (CurrentTab == ETabSelection.Trail)
            {
                // The field is set when ShowTrailContainer reads the property, and that is the
                // only way CurrentTab becomes Trail.
                _trailSettingsContainerHost.CreateTrailPreview();
            }
        }

        public void OnFullyOpen()
        {
            // The trail tab keeps the preview built in OnOpen, the custom sabers tab re-lists its
            // sabers, and any other tab reloads the part list.
            if (CurrentTab == ETabSelection.Trail)
                return;
            else if (CurrentTab == ETabSelection.CustomSabers)
                PartSelectionContainerHost.ShowCustomSabers();
            else
                Refresh();
        }

        public void OnExit()
        {
            __Deactivate(true, true, false);
        }

        #endregion
    }
}
