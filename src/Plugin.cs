/*
 * Plug-in entry points that the loader calls. Init keeps the logger and metadata in statics, and
 * start loads the part pool and then the saved left saber. Start also asks for user permissions on
 * another thread and adds the menu button. The editor is created on the first press and reused
 * after that. Quitting writes the left saber and the config.
 */
using System.IO;
using BeatSaberMarkupLanguage;
using BeatSaberMarkupLanguage.MenuButtons;
using IPA;
using IPA.Loader;
using SaberFactory.Saber;
using SaberFactory.Saber.Parts;
using SaberFactory.Saber.Serializing;
using SaberFactory.Serializable;
using SaberFactory.UI;
using IPALogger = IPA.Logging.Logger;
using User = SaberFactory.Serializable.User;

namespace SaberFactory
{
    [Plugin(RuntimeOptions.SingleStartInit)]
    internal class Plugin
    {
        public static IPALogger log;
        public static PluginMetadata Info;
        public static SaberSet SaberSet = new SaberSet();
        public static User User = new User();
        /// <summary>
        /// Relative, so it is resolved against the process's working directory.
        /// </summary>
        private static readonly FileInfo SaveFile = new FileInfo("UserData/SaberFactory/Saber.json");
        private EditorFlowCoordinator _editor;

        [Init]
        public void Init(IPALogger logger, PluginMetadata metadata)
        {
            log = logger;
            Info = metadata;
        }

        [OnStart]
        public void OnApplicationStart()
        {
            SaberPool.Load();
            SaberSaveSystem.LoadSaber(SaberSet.LeftSaber, SaveFile);
            // User is replaced only when the callback given to RunOnMainThread runs. Until then it
            // is the instance made in the field initializer.
            Dispatcher.RunAsync(() =>
            {
                var user = User.RequestUserPermissions();
                SaberPermission.Fetch();
                Dispatcher.RunOnMainThread(() => User = user);
            });
            // The pool and saved saber are loaded above before this runs, so a press finds them
            // ready, while the permission request may still be pending.
            MenuButtons.instance.RegisterButton(new MenuButton("Saber Factory", "Design your saber", ShowEditor));
        }

        [OnExit]
        public void OnApplicationQuit()
        {
            Save();
        }

        public static void Save()
        {
            SaberSaveSystem.SaveSaber(SaberSet.LeftSaber, SaveFile);
            PluginConfig.Instance.Save();
        }

        private void ShowEditor()
        {
            // Created once; later presses present the same coordinator again, so its view
            // controllers are reused.
            if (_editor == null)
                _editor = BeatSaberUI.CreateFlowCoordinator<EditorFlowCoordinator>();
            BeatSaberUI.MainFlowCoordinator.PresentFlowCoordinator(_editor);
        }
    }
}
