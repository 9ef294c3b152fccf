/*
 * Runs the editor screen. On the first activation it creates the main, material-settings and tools
 * view controllers, and every activation then opens them. Leaving removes the part preview, tells
 * each view it is exiting, saves through Plugin.Save and dismisses the coordinator.
 */
using BeatSaberMarkupLanguage;
using HMUI;
using SaberFactory.UI.UILib;
using SaberFactory.UI.ViewControllers;

namespace SaberFactory.UI
{
    /// <summary>
    /// Shows the editor: the material editor, the main view and the tools. Leaving it saves the
    /// design.
    /// </summary>
    internal class EditorFlowCoordinator : FlowCoordinator
    {
        protected override void DidActivate(bool firstActivation, bool addedToHierarchy, bool screenSystemEnabling)
        {
            if (firstActivation)
                ProvideInitialViewControllers(BeatSaberUI.CreateViewController<MainViewController>(), BeatSaberUI.CreateViewController<ShaderSettingsViewController>(), BeatSaberUI.CreateViewController<ToolsViewController>());
            // Every view gets OnOpen before any gets OnFullyOpen. The cast throws for a view
            // controller that doesn't implement IAnimatedViewController.
            foreach (IAnimatedViewController view in ViewControllers)
                view.OnOpen();
            foreach (IAnimatedViewController view in ViewControllers)
                view.OnFullyOpen();
        }

        public override void BackButtonWasPressed(ViewController topViewController)
        {
            MainViewController.Instance.DestroyPartPreview();
            foreach (IAnimatedViewController view in ViewControllers)
                view.OnExit();
            Plugin.Save();
            BeatSaberUI.MainFlowCoordinator.DismissFlowCoordinator(this);
        }
    }
}
