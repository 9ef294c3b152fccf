// Stand-in for the game engine's libraries (UnityEngine, UnityEngine.UI, UnityEngine.Rendering):
// only the members the plug-in and the game stand-in call. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        private bool _destroyed;

        /// <summary>
        /// Marks the object destroyed, so its bool test is false; a destroyed GameObject leaves its parent.
        /// </summary>
        public static void Destroy(Object obj)
        {
            // Destroy takes effect at once here, while Unity waits until after the current frame's
            // update loop; its components and children are not marked destroyed here.
            if (obj is null)
                return;
            obj._destroyed = true;
            (obj as GameObject)?.transform.SetParent(null);
        }

        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static implicit operator bool(Object obj) => !(obj is null) && !obj._destroyed;

        public static bool operator ==(Object a, Object b) => a ? ReferenceEquals(a, b) : !b;

        public static bool operator !=(Object a, Object b) => !(a == b);
    }

    public class GameObject : Object
    {
        public readonly List<Component> Components = new List<Component>();
        public readonly RectTransform transform;
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name = null)
        {
            this.name = name;
            transform = AddComponent<RectTransform>();
        }

        /// <summary>
        /// Only the flag changes in this stub; Unity also runs OnEnable or OnDisable on the
        /// object's behaviours.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        /// <summary>
        /// Runs the component's Awake, as the engine does.
        /// </summary>
        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            Components.Add(component);
            if (component is MonoBehaviour behaviour)
                MonoBehaviour.Live.Add(behaviour);
            // Awake runs here even when the GameObject or a parent is inactive, whereas Unity
            // waits until the object first becomes active.
            type.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Inactive children are included here, unlike Unity's overload without includeInactive,
        /// which skips them.
        /// </summary>
        public T[] GetComponentsInChildren<T>() => Components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public new string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    public class Transform : Component
    {
        public readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localEulerAngles;

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        /// <summary>
        /// Only direct children are matched by exact name; unlike Unity, a name with slashes is not
        /// taken as a path.
        /// </summary>
        public Transform Find(string childName) => children.FirstOrDefault(c => c.name == childName);
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        public Vector2 anchoredPosition;
    }

    public class MonoBehaviour : Component
    {
        /// <summary>
        /// Every behaviour made so far; the game runs Update on the live ones each frame.
        /// </summary>
        public static readonly List<MonoBehaviour> Live = new List<MonoBehaviour>();
    }

    public enum RuntimeInitializeLoadType
    {
        BeforeSceneLoad
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType)
        {
        }
    }

    public struct Vector2
    {
        public float x;
        public float y;
        public static Vector2 zero => new Vector2();
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Rect
    {
        public Rect(float x, float y, float width, float height)
        {
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;
        public static Color white => new Color(1, 1, 1);

        public Color(float r, float g, float b, float a = 1)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    public class Shader : Object
    {
        /// <summary>
        /// Name, description and type of each property, in the shader's order.
        /// </summary>
        public List<string[]> properties = new List<string[]>();

        public int GetPropertyCount() => properties.Count;

        public string GetPropertyName(int index) => properties[index][0];

        public string GetPropertyDescription(int index) => properties[index][1];

        public Rendering.ShaderPropertyType GetPropertyType(int index) => (Rendering.ShaderPropertyType)Enum.Parse(typeof(Rendering.ShaderPropertyType), properties[index][2]);
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        public Shader shader;

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            _values = new Dictionary<string, object>(source._values);
        }

        public float GetFloat(string propertyName) => _values.TryGetValue(propertyName, out var value) ? (float)value : 0;

        public void SetFloat(string propertyName, float value) => _values[propertyName] = value;

        public Color GetColor(string propertyName) => _values.TryGetValue(propertyName, out var value) ? (Color)value : default;

        public void SetColor(string propertyName, Color value) => _values[propertyName] = value;

        public Texture GetTexture(string propertyName) => _values.TryGetValue(propertyName, out var value) ? (Texture)value : null;

        public void SetTexture(string propertyName, Texture value) => _values[propertyName] = value;
    }

    public class Texture : Object
    {
        public int width;
        public int height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Reads the size from the PNG header; the pixels are not kept.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            if (data.Length < 24)
                return false;
            width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            return true;
        }
    }

    public class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { name = texture.name };
    }
}

namespace UnityEngine.UI
{
    public class RawImage : MonoBehaviour
    {
        public Texture texture;
        public Color color = Color.white;
    }

    public class Button : MonoBehaviour
    {
        public Action onClick;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShaderPropertyType
    {
        Color,
        Vector,
        Float,
        Range,
        Texture
    }
}
