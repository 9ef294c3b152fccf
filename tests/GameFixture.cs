/*
 * Tests all drive one running game instance. The constructor copies the sample game folder to a
 * fresh temp folder and makes it the working directory. It points the plug-in's config at a local
 * API server that answers from a JSON file the tests can rewrite. It waits for that server, starts
 * the game with the plug-in, puts the Basic Hilt in the left saber's hilt slot and opens the
 * editor. It then runs frames until the plug-in's user request has come back. Run types commands
 * into the game and captures what it printed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using Game;
using SaberFactory;
using SaberFactory.Saber;
using SaberFactory.Saber.Parts;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The game stand-in with the plug-in, started once on a copy of the sample game folder and the
    /// API stand-in; the Basic Hilt is in the hilt slot, the editor is open and the
    /// plug-in's requests at start are answered.
    /// </summary>
    public class GameFixture
    {
        public const string ApiUrl = "http://127.0.0.1:18089/";
        public readonly string ApiData;
        public readonly string SampleApiData;
        public readonly string FirstScreen;
        public readonly string AfterWarning;
        private readonly Game.Game _game;

        public GameFixture()
        {
            var stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs"));
            var folder = Path.Combine(Path.GetTempPath(), "saberfactory-tests-" + Guid.NewGuid().ToString("N"));
            foreach (var file in Directory.GetFiles(Path.Combine(stubs, "sample"), "*", SearchOption.AllDirectories))
            {
                // The extra 8 characters are the separator, "sample" and another separator, so
                // "<stubs>/sample/UserData/a.json" becomes "UserData/a.json" under the new folder.
                var target = Path.Combine(folder, file.Substring(stubs.Length + 8));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            // Relative paths from here on, in the fixture and in the tests, resolve inside this
            // copy and never inside the stubs.
            Environment.CurrentDirectory = folder;
            // Overwrites the copied config so the plug-in's requests go to the local server.
            File.WriteAllText("UserData/SaberFactory.json", $"{{ \"ApiUrl\": \"{ApiUrl}\" }}");
            SampleApiData = File.ReadAllText(Path.Combine(stubs, "api.json"));
            ApiData = Path.Combine(folder, "api.json");
            File.WriteAllText(ApiData, SampleApiData);
            // The server reads the ApiData file, so SetApiData changes later answers without a
            // restart.
            new Thread(() => ApiServer.Serve(ApiData, ApiUrl)) { IsBackground = true }.Start();
            // Retries up to 50 times, sleeping 100 ms after each refused connection. That is about
            // five seconds until the server has counted a request.
            for (var i = 0; i < 50 && ApiServer.Requests == 0; i++)
            {
                try
                {
                    new WebClient().DownloadString(ApiUrl + "getReleases.php");
                }
                catch (WebException)
                {
                    Thread.Sleep(100);
                }
            }
            // The game starts only after the server answers, so the plug-in's requests at start
            // are not refused.
            _game = new Game.Game(typeof(Plugin).Assembly.Location);
            Saber.Hilt = Hilt;
            // FirstScreen is captured before OK is clicked, so it still holds the first-start
            // warning.
            FirstScreen = Run("show", "press Saber Factory", "show");
            AfterWarning = Run("click OK", "show");
            var watch = Stopwatch.StartNew();
            // Runs frames until the user answer has arrived or five seconds have passed. A timeout
            // is not reported here.
            while (!Plugin.User.ApiSuccess && watch.ElapsedMilliseconds < 5000)
                Run("show");
        }

        internal SFSaber Saber => Plugin.SaberSet.LeftSaber;

        internal SaberPart Hilt => SaberPool.GetPartByName("basic-hilt.json");

        internal CustomSaberPart Neon => SaberPool.GetCustomSaberByName("neon.json");

        /// <summary>
        /// Types the commands and returns what the game printed.
        /// </summary>
        public string Run(params string[] commands)
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            foreach (var command in commands)
                _game.Execute(command);
            Console.SetOut(console);
            return output.ToString();
        }

        /// <summary>
        /// Tests that call this put SampleApiData back when they finish.
        /// </summary>
        public void SetApiData(string data) => File.WriteAllText(ApiData, data);
    }

    /// <summary>
    /// Every test class in this collection gets the same fixture and game, so state one test leaves
    /// behind is seen by the next.
    /// </summary>
    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
