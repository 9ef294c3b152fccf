// Stand-in for the game: loads the plug-in as the game's plug-in loader does, shows the screen as
// text and takes the player's clicks as typed commands, running a frame after each.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using BeatSaberMarkupLanguage.Components;
using BeatSaberMarkupLanguage.Components.Settings;
using BeatSaberMarkupLanguage.MenuButtons;
using HMUI;
using IPA;
using IPA.Loader;
using IPA.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
    public class Game
    {
        private const BindingFlags AllMethods = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        private readonly object _plugin;

        public Game(string pluginPath)
        {
            var assembly = Assembly.LoadFrom(pluginPath);
            var pluginType = assembly.GetTypes().First(t => t.IsDefined(typeof(PluginAttribute)));
            _plugin = Activator.CreateInstance(pluginType, true);
            var name = assembly.GetName();
            var metadata = new PluginMetadata { Version = new Version(name.Version.Major, name.Version.Minor, name.Version.Build) };
            foreach (var init in pluginType.GetMethods(AllMethods).Where(m => m.IsDefined(typeof(InitAttribute))))
                init.Invoke(_plugin, init.GetParameters().Select(p => p.ParameterType == typeof(Logger) ? new Logger(name.Name) : (object)metadata).ToArray());
            foreach (var method in assembly.GetTypes().SelectMany(t => t.GetMethods(AllMethods)).Where(m => m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute))))
                method.Invoke(null, null);
            Call<OnStartAttribute>();
        }

        public static void Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "api")
            {
                ApiServer.Serve(args[1], args.Length > 2 ? args[2] : "http://127.0.0.1:8089/");
                return;
            }
            var game = new Game(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SaberFactory.dll"));
            Console.WriteLine("Commands: press <menu button>, click <element>, select <list> <row>, set <element> <value>, back, show, quit. An element is an id or a label, #n picks its n-th match.");
            game.Execute("show");
            while (game.Execute(Console.ReadLine() ?? "quit"))
            {
            }
        }

        /// <summary>
        /// Runs one command, then a frame; false after quit.
        /// </summary>
        public bool Execute(string line)
        {
            var words = line.Trim().Split(new[] { ' ' }, 3);
            string Word(int i) => words.Length > i ? words[i] : "";
            Run(() =>
            {
                switch (words[0])
                {
                    case "press":
                        MenuButtons.instance.Buttons.First(b => b.Text == line.Trim().Substring(6)).OnClick();
                        break;
                    case "click":
                        Find(line.Trim().Substring(6)).GetComponent<Button>().onClick();
                        break;
                    case "select":
                        var list = Find(Word(1));
                        var row = int.TryParse(Word(2), out var index) ? index : Rows(list).FindIndex(r => r.Contains(Word(2)));
                        list.GetComponent<TableView>().SelectCellWithIdx(row, true);
                        break;
                    case "set":
                        Set(Find(Word(1)), Word(2));
                        break;
                    case "back":
                        // Passes null as the top view controller, whereas the game passes the view
                        // controller on top.
                        FlowCoordinator.Presented.BackButtonWasPressed(null);
                        break;
                    case "show":
                        Print();
                        break;
                    case "quit":
                        Call<OnExitAttribute>();
                        break;
                    default:
                        Console.WriteLine("Unknown command: " + line);
                        break;
                }
            });
            Run(() =>
            {
                // In this stub, Update runs once per command on every live behaviour whose object
                // is active in the hierarchy, enabled or not. Unity calls it every frame and only
                // on enabled behaviours.
                foreach (var behaviour in MonoBehaviour.Live.ToList().Where(b => b && b.gameObject.activeInHierarchy))
                    behaviour.GetType().GetMethod("Update", AllMethods)?.Invoke(behaviour, null);
            });
            return words[0] != "quit";
        }

        private void Call<T>() where T : Attribute
        {
            foreach (var method in _plugin.GetType().GetMethods(AllMethods).Where(m => m.IsDefined(typeof(T))))
                method.Invoke(_plugin, null);
        }

        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                while (ex is TargetInvocationException && ex.InnerException != null)
                    ex = ex.InnerException;
                Console.WriteLine("[ERROR] " + ex);
            }
        }

        private static IEnumerable<GameObject> ShownViews => FlowCoordinator.Presented?.ViewControllers.Select(v => v.gameObject).Where(g => g.activeSelf) ?? Enumerable.Empty<GameObject>();

        private static IEnumerable<GameObject> Active(GameObject gameObject) =>
            new[] { gameObject }.Concat(gameObject.GetComponent<Button>() ? Enumerable.Empty<GameObject>() : gameObject.transform.children.Where(c => c.gameObject.activeSelf).SelectMany(c => Active(c.gameObject)));

        private static string Label(GameObject gameObject)
        {
            var text = gameObject.GetComponent<Button>() ? gameObject.GetComponentInChildren<TextMeshProUGUI>().text : gameObject.GetComponent<TextMeshProUGUI>()?.text;
            return text == null ? null : Regex.Replace(text, "<.*?>", "");
        }

        /// <summary>
        /// The shown element with this id or label; "name#n" is its n-th match, from 0.
        /// </summary>
        private static GameObject Find(string target)
        {
            var parts = target.Split('#');
            var matches = ShownViews.SelectMany(Active).Where(g => g.name == parts[0] || Label(g) == parts[0]).ToList();
            if (matches.Count == 0)
                throw new ArgumentException("No shown element " + parts[0]);
            return matches[parts.Length > 1 ? int.Parse(parts[1]) : 0];
        }

        private static void Set(GameObject target, string value)
        {
            var picker = target.GetComponent<ModalColorPicker>();
            if (picker)
            {
                var c = value.Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                picker.CurrentColor = new Color(c[0], c[1], c[2], c.Length > 3 ? c[3] : 1);
                picker.onChange?.Invoke(picker.CurrentColor);
                return;
            }
            var setting = Setting(target);
            setting.ApplyValue(setting is CheckboxSetting ? bool.Parse(value)
                : setting is DropDownListSetting dropDown ? dropDown.values.First(v => v.ToString() == value)
                : (object)float.Parse(value, CultureInfo.InvariantCulture));
        }

        private static GenericSetting Setting(GameObject gameObject) => gameObject.transform.Find("Dropdown")?.GetComponent<GenericSetting>();

        private static List<string> Rows(GameObject list)
        {
            var table = list.GetComponent<CustomListTableData>();
            if (table)
                return table.data.Select(c => string.IsNullOrEmpty(c.subtext) ? c.text : $"{c.text} ({c.subtext})").ToList();
            return list.transform.children.Select(c => string.Join(" | ", Lines(c.gameObject, ""))).ToList();
        }

        /// <summary>
        /// One line for the element, or null for a container.
        /// </summary>
        private static string Describe(GameObject gameObject)
        {
            var hint = gameObject.GetComponent<HoverHint>()?.text;
            if (gameObject.GetComponent<Button>())
                return $"[{gameObject.GetComponentInChildren<TextMeshProUGUI>().text}]" + (hint == null ? "" : $" ({hint.Replace("\n", ", ")})");
            var text = gameObject.GetComponent<TextMeshProUGUI>();
            if (text)
                return string.IsNullOrEmpty(text.text) ? null : text.text.Replace("\n", " ");
            var setting = Setting(gameObject);
            if (setting)
            {
                var choices = setting is DropDownListSetting dropDown ? $" of {string.Join("|", dropDown.values)}" : "";
                return $"{gameObject.name} {gameObject.transform.Find("Label")?.GetComponent<TextMeshProUGUI>().text} = {setting.Value}{choices}";
            }
            var image = gameObject.GetComponent<RawImage>();
            if (image)
                return image.texture ? "image " + Path.GetFileName(image.texture.name) : "colour " + image.color;
            if (gameObject.GetComponent<ModalView>())
                return "modal " + gameObject.name + (gameObject.GetComponent<ModalColorPicker>() ? " " + gameObject.GetComponent<ModalColorPicker>().CurrentColor : "");
            return gameObject.transform.children.Count > 0 || gameObject.GetComponent<TableView>() ? null : gameObject.name;
        }

        /// <summary>
        /// The element's line, then its shown children's or its rows, the selected one marked.
        /// </summary>
        private static IEnumerable<string> Lines(GameObject gameObject, string indent)
        {
            var description = Describe(gameObject);
            if (description != null)
                yield return indent + description;
            var table = gameObject.GetComponent<TableView>();
            if (table)
            {
                var rows = Rows(gameObject);
                yield return $"{indent}{gameObject.name}:";
                for (var i = 0; i < rows.Count; i++)
                    yield return $"{indent}  {(i == table.SelectedRow ? ">" : " ")} {i}: {rows[i]}";
            }
            if (gameObject.GetComponent<Button>() || Setting(gameObject) || table)
                yield break;
            foreach (var child in gameObject.transform.children.Where(c => c.gameObject.activeSelf))
                foreach (var line in Lines(child.gameObject, description == null ? indent : indent + "  "))
                    yield return line;
        }

        private static void Print()
        {
            if (!ShownViews.Any())
                Console.WriteLine("Main menu: " + string.Join(", ", MenuButtons.instance.Buttons.Select(b => $"[{b.Text}] ({b.HoverHint})")));
            foreach (var view in ShownViews)
            {
                Console.WriteLine("== " + view.name);
                foreach (var line in Lines(view, ""))
                    Console.WriteLine(line);
            }
        }
    }
}
