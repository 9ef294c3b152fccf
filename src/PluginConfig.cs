/*
 * Holds the plug-in's settings as one shared instance. It is read from JSON once, when the class
 * is first used, and Save writes it back whole and indented.
 */
using System.IO;
using Newtonsoft.Json;

namespace SaberFactory
{
    /// <summary>
    /// Kept in the game's UserData folder; a missing file gives the defaults.
    /// </summary>
    internal class PluginConfig
    {
        private const string FilePath = "UserData/SaberFactory.json";

        /// <summary>
        /// Fields missing from the file keep their initializer values, since Json.NET sets only the
        /// members it finds.
        /// </summary>
        public static PluginConfig Instance = File.Exists(FilePath) ? JsonConvert.DeserializeObject<PluginConfig>(File.ReadAllText(FilePath)) : new PluginConfig();

        public bool UseSaberFactory = true;
        public bool FirstTimeStartup = true;
        public bool AdvancedMode;
        public string ApiUrl = "https://api.saberfactory.example/";

        public void Save()
        {
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(this, Formatting.Indented));
        }
    }
}
