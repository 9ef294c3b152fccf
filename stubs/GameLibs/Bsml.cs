// Stand-in for the game's UI markup library (BeatSaberMarkupLanguage): builds a view from its XML
// file, one GameObject per element, and binds the host's members by the element ids. Only the tags,
// attributes and members the plug-in's views and code use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using BeatSaberMarkupLanguage.Attributes;
using BeatSaberMarkupLanguage.Components;
using BeatSaberMarkupLanguage.Components.Settings;
using BeatSaberMarkupLanguage.Tags;
using HMUI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BeatSaberMarkupLanguage
{
    public static class BSMLParser
    {
        private const BindingFlags AllMembers = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        private static readonly Dictionary<string, Action> Events = new Dictionary<string, Action>();

        public static void Parse(string content, GameObject parent, object host)
        {
            Build(XElement.Parse(content), parent.transform, new List<object> { host });
            Invoke(new[] { host }, "#post-parse");
        }

        /// <summary>
        /// Finds the innermost host with a member that carries the attribute with this id.
        /// </summary>
        private static (object host, MemberInfo member) Find<T>(IEnumerable<object> hosts, string id) where T : UIAttribute
        {
            foreach (var host in hosts)
            {
                var member = host.GetType().GetMembers(AllMembers).FirstOrDefault(m => m.GetCustomAttribute<T>()?.id == id);
                if (member != null)
                    return (host, member);
            }
            return default;
        }

        public static object GetValue(IEnumerable<object> hosts, string id)
        {
            var (host, member) = Find<UIValue>(hosts, id);
            return member is FieldInfo field ? field.GetValue(host) : ((PropertyInfo)member).GetValue(host);
        }

        public static void SetValue(IEnumerable<object> hosts, string id, object value)
        {
            var (host, member) = Find<UIValue>(hosts, id);
            if (member is FieldInfo field)
                field.SetValue(host, value);
            else
                ((PropertyInfo)member).SetValue(host, value);
        }

        public static void Invoke(IEnumerable<object> hosts, string id, params object[] args)
        {
            var (host, member) = Find<UIAction>(hosts, id);
            if (member is MethodInfo method)
                method.Invoke(host, args.Take(method.GetParameters().Length).ToArray());
        }

        private static void BuildChildren(XElement element, Transform parent, List<object> hosts)
        {
            foreach (var child in element.Elements())
                Build(child, parent, hosts);
        }

        private static void Build(XElement element, Transform parent, List<object> hosts)
        {
            string Attr(string name) => (string)element.Attribute(name);
            object Value(string name) => Attr(name)?.StartsWith("~") == true ? GetValue(hosts, Attr(name).Substring(1)) : Attr(name);

            var tag = element.Name.LocalName;
            if (tag == "macro.as-host" || tag == "macro.for-each")
            {
                var items = tag == "macro.as-host" ? new[] { Value("host") } : (IEnumerable)Value("items");
                foreach (var item in items)
                {
                    BuildChildren(element, parent, new[] { item }.Concat(hosts).ToList());
                    Invoke(new[] { item }, "#post-parse");
                }
                return;
            }

            var gameObject = tag == "button" ? new ButtonTag().CreateObject(parent) : new GameObject();
            gameObject.name = Attr("id") ?? tag;
            gameObject.transform.SetParent(parent);
            switch (tag)
            {
                case "text":
                    gameObject.AddComponent<TextMeshProUGUI>().text = (string)Value("text");
                    break;
                case "button":
                    gameObject.GetComponentInChildren<TextMeshProUGUI>().text = (string)Value("text");
                    gameObject.GetComponent<Button>().onClick = () =>
                    {
                        Invoke(hosts, Attr("on-click"));
                        if (Attr("click-event") != null)
                            Events[Attr("click-event")]();
                    };
                    break;
                case "raw-image":
                    gameObject.AddComponent<RawImage>();
                    break;
                case "modal":
                case "modal-color-picker":
                    var modal = gameObject.AddComponent<ModalView>();
                    gameObject.SetActive(false);
                    if (Attr("hide-event") != null)
                        Events[Attr("hide-event")] = () => modal.Hide();
                    if (tag == "modal")
                        break;
                    var picker = gameObject.AddComponent<ModalColorPicker>();
                    picker.modalView = modal;
                    AddButton(gameObject, "Done", () => picker.doneEvent?.Invoke(picker.CurrentColor));
                    AddButton(gameObject, "Cancel", () => picker.cancelEvent?.Invoke());
                    break;
                case "list":
                    var list = gameObject.AddComponent<CustomListTableData>();
                    list.tableView = gameObject.AddComponent<TableView>();
                    list.tableView.Selected = (row, callback) =>
                    {
                        if (callback)
                            Invoke(hosts, Attr("select-cell"), list.tableView, row);
                    };
                    break;
                case "custom-list":
                    var cells = gameObject.AddComponent<CustomCellListTableData>();
                    cells.data = (List<object>)Value("data");
                    cells.tableView = gameObject.AddComponent<TableView>();
                    cells.tableView.Reloaded = () =>
                    {
                        foreach (var cell in gameObject.transform.children.ToList())
                            UnityEngine.Object.Destroy(cell.gameObject);
                        foreach (var item in cells.data)
                        {
                            var cell = new GameObject("cell");
                            cell.transform.SetParent(gameObject.transform);
                            BuildChildren(element, cell.transform, new List<object> { item });
                            Invoke(new[] { item }, "#post-parse");
                        }
                    };
                    cells.tableView.Selected = (row, callback) =>
                    {
                        if (callback)
                            Invoke(hosts, Attr("select-cell"), cells.tableView, cells.data[row]);
                        for (var i = 0; i < cells.data.Count; i++)
                            Invoke(new[] { cells.data[i] }, "refresh-visuals", i == row, false);
                    };
                    break;
                case "checkbox-setting":
                case "slider-setting":
                case "dropdown-list-setting":
                    new GameObject("Label").transform.SetParent(gameObject.transform);
                    gameObject.transform.Find("Label").gameObject.AddComponent<TextMeshProUGUI>().text = (string)Value("text");
                    var settingObject = new GameObject("Dropdown");
                    settingObject.transform.SetParent(gameObject.transform);
                    var setting = (GenericSetting)settingObject.AddComponent(tag == "checkbox-setting" ? typeof(CheckboxSetting) : tag == "slider-setting" ? typeof(GenericSliderSetting) : typeof(DropDownListSetting));
                    setting.Hosts = hosts;
                    setting.ValueId = Attr("value");
                    setting.OnChange = value => Invoke(hosts, Attr("on-change"), value);
                    if (setting is DropDownListSetting dropDown)
                        dropDown.values = (List<object>)Value("choices");
                    if (setting.ValueId != null)
                        setting.ReceiveValue();
                    break;
            }
            if (Attr("active") != null)
                gameObject.SetActive(Value("active") as bool? ?? bool.Parse(Attr("active")));
            if (Attr("hover-hint") != null)
                gameObject.AddComponent<HoverHint>().text = (string)Value("hover-hint");
            Bind(hosts, Attr("id"), gameObject);
            if (tag != "custom-list")
                BuildChildren(element, gameObject.transform, hosts);
        }

        private static void AddButton(GameObject parent, string text, Action onClick)
        {
            var button = new ButtonTag().CreateObject(parent.transform);
            button.name = text;
            button.GetComponentInChildren<TextMeshProUGUI>().text = text;
            button.GetComponent<Button>().onClick = onClick + (() => parent.GetComponent<ModalView>().Hide());
        }

        private static void Bind(List<object> hosts, string id, GameObject gameObject)
        {
            var (host, member) = Find<UIComponent>(hosts, id);
            if (member is FieldInfo component)
                component.SetValue(host, typeof(Transform).IsAssignableFrom(component.FieldType) ? gameObject.transform : gameObject.GetComponentsInChildren<Component>().FirstOrDefault(component.FieldType.IsInstanceOfType));
            (host, member) = Find<UIObject>(hosts, id);
            (member as FieldInfo)?.SetValue(host, gameObject);
        }
    }

    public class BSMLAction
    {
        private readonly object _host;
        private readonly MethodInfo _methodInfo;

        public BSMLAction(object host, MethodInfo methodInfo, bool onlyPublic = false)
        {
            _host = host;
            _methodInfo = methodInfo;
        }

        public object Invoke(params object[] parameters) => _methodInfo.Invoke(_host, parameters);
    }

    public static class BeatSaberUI
    {
        /// <summary>
        /// This is a new, empty FlowCoordinator on its own GameObject, unlike the real member,
        /// which returns the game's existing main menu flow coordinator.
        /// </summary>
        public static readonly FlowCoordinator MainFlowCoordinator = new GameObject("MainFlowCoordinator").AddComponent<FlowCoordinator>();

        public static T CreateViewController<T>() where T : ViewController => new GameObject(typeof(T).Name).AddComponent<T>();

        public static T CreateFlowCoordinator<T>() where T : FlowCoordinator => new GameObject(typeof(T).Name).AddComponent<T>();
    }
}

namespace BeatSaberMarkupLanguage.Attributes
{
    public abstract class UIAttribute : Attribute
    {
        public readonly string id;

        protected UIAttribute(string id)
        {
            this.id = id;
        }
    }

    public class UIValue : UIAttribute
    {
        public UIValue(string id) : base(id)
        {
        }
    }

    public class UIAction : UIAttribute
    {
        public UIAction(string id) : base(id)
        {
        }
    }

    public class UIComponent : UIAttribute
    {
        public UIComponent(string id) : base(id)
        {
        }
    }

    public class UIObject : UIAttribute
    {
        public UIObject(string id) : base(id)
        {
        }
    }

    public class ViewDefinitionAttribute : Attribute
    {
        public readonly string Definition;

        public ViewDefinitionAttribute(string definition)
        {
            Definition = definition;
        }
    }
}

namespace BeatSaberMarkupLanguage.ViewControllers
{
    public abstract class BSMLResourceViewController : ViewController
    {
        public abstract string ResourceName { get; }

        protected override void DidActivate(bool firstActivation, bool addedToHierarchy, bool screenSystemEnabling)
        {
            if (!firstActivation)
                return;
            using (var reader = new StreamReader(GetType().Assembly.GetManifestResourceStream(ResourceName)))
                BSMLParser.Parse(reader.ReadToEnd(), gameObject, this);
        }
    }

    public abstract class BSMLAutomaticViewController : BSMLResourceViewController
    {
        public override string ResourceName => GetType().GetCustomAttribute<ViewDefinitionAttribute>().Definition;
    }
}

namespace BeatSaberMarkupLanguage.Tags
{
    public class ButtonTag
    {
        public GameObject CreateObject(Transform parent)
        {
            var button = new GameObject("button");
            button.transform.SetParent(parent);
            button.AddComponent<Button>();
            button.AddComponent<ImageView>();
            new GameObject("Text").transform.SetParent(button.transform);
            button.transform.Find("Text").gameObject.AddComponent<TextMeshProUGUI>();
            return button;
        }
    }
}

namespace BeatSaberMarkupLanguage.Components
{
    public class HoverHint : MonoBehaviour
    {
        /// <summary>
        /// The text is only stored in this stub; the real HoverHint shows it as a hint while the
        /// pointer is over the element.
        /// </summary>
        public string text;
    }

    public class CustomListTableData : MonoBehaviour
    {
        public List<CustomCellInfo> data = new List<CustomCellInfo>();
        public TableView tableView;

        public class CustomCellInfo
        {
            public string text;
            public string subtext;
            public Sprite icon;

            public CustomCellInfo(string text, string subtext = null, Sprite icon = null)
            {
                this.text = text;
                this.subtext = subtext;
                this.icon = icon;
            }
        }
    }

    public class CustomCellListTableData : MonoBehaviour
    {
        public List<object> data;
        public TableView tableView;
    }

    public class ModalColorPicker : MonoBehaviour
    {
        public Color CurrentColor;
        public Action<Color> doneEvent;
        public Action cancelEvent;
        public BSMLAction onChange;
        public ModalView modalView;
    }
}

namespace BeatSaberMarkupLanguage.Components.Settings
{
    /// <summary>
    /// Reads its [UIValue] on ReceiveValue; the player's value is written back and handed to on-change.
    /// </summary>
    public class GenericSetting : MonoBehaviour
    {
        public List<object> Hosts;
        public string ValueId;
        public Action<object> OnChange;
        public object Value;

        public void ReceiveValue() => Value = BSMLParser.GetValue(Hosts, ValueId);

        public void ApplyValue(object value)
        {
            Value = value;
            if (ValueId != null)
                BSMLParser.SetValue(Hosts, ValueId, value);
            OnChange(value);
        }
    }

    public class CheckboxSetting : GenericSetting
    {
    }

    public class GenericSliderSetting : GenericSetting
    {
    }

    public class DropDownListSetting : GenericSetting
    {
        public List<object> values;
        /// <summary>
        /// Each read gives a new wrapper around this setting in this stub, not one dropdown kept by
        /// the setting.
        /// </summary>
        public SimpleTextDropdown dropdown => new SimpleTextDropdown { Setting = this };

        /// <summary>
        /// The body is empty in this stub, unlike BSML, whose UpdateChoices refreshes the shown
        /// dropdown from values.
        /// </summary>
        public void UpdateChoices()
        {
        }
    }
}

namespace BeatSaberMarkupLanguage.MenuButtons
{
    public class MenuButton
    {
        public readonly string Text;
        public readonly string HoverHint;
        public readonly Action OnClick;

        public MenuButton(string text, string hoverHint, Action onClick)
        {
            Text = text;
            HoverHint = hoverHint;
            OnClick = onClick;
        }
    }

    public class MenuButtons
    {
        public static readonly MenuButtons instance = new MenuButtons();
        public readonly List<MenuButton> Buttons = new List<MenuButton>();

        /// <summary>
        /// The button is only recorded in the list here; the real MenuButtons also shows it in the
        /// game's mod menu.
        /// </summary>
        public void RegisterButton(MenuButton menuButton) => Buttons.Add(menuButton);
    }
}
