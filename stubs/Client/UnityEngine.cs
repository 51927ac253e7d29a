// Stand-in for the game engine (UnityEngine, UnityEngine.UI): plain objects, components and transforms,
// and the messages Awake, OnEnable, Update and OnDestroy sent as the engine sends them. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        /// <summary>Copies the object with its children and components; references within the copied tree point into the copy.</summary>
        public static GameObject Instantiate(GameObject original, Transform parent, bool instantiateInWorldSpace)
        {
            Dictionary<Object, Object> copies = new Dictionary<Object, Object>();
            GameObject copy = original.Copy(copies);
            copy.name = original.name + "(Clone)";
            foreach (Component component in copies.Values.OfType<Component>())
            {
                foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (field.GetValue(component) is Object target && copies.TryGetValue(target, out Object mapped))
                    {
                        field.SetValue(component, mapped);
                    }
                }
            }

            copy.transform.SetParent(parent, instantiateInWorldSpace);
            copy.Wake();
            return copy;
        }

        /// <summary>
        /// Destruction is immediate here, and OnDestroy goes to every behaviour, even one never
        /// awoken; Unity destroys at the end of the frame and calls OnDestroy only on behaviours
        /// that were once active.
        /// </summary>
        public static void Destroy(GameObject gameObject)
        {
            foreach (GameObject destroyed in gameObject.Subtree().ToList())
            {
                destroyed.Components.OfType<MonoBehaviour>().ToList().ForEach(behaviour => behaviour.Send("OnDestroy"));
                GameObject.Live.Remove(destroyed);
            }

            gameObject.transform.SetParent(null, false);
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> Live = new List<GameObject>();
        internal readonly List<Component> Components = new List<Component>();

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Live.Add(this);
            Attach(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            foreach (Type type in components.Where(type => !typeof(Transform).IsAssignableFrom(type)))
            {
                AddComponent(type);
            }
        }

        public Transform transform => (Transform)Components[0];

        public bool activeSelf { get; private set; } = true;

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            Component component = Attach((Component)Activator.CreateInstance(type, true));
            if (activeInHierarchy && component is MonoBehaviour behaviour)
            {
                behaviour.Wake();
            }

            return component;
        }

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            Subtree().Where(gameObject => includeInactive || gameObject.activeInHierarchy).SelectMany(gameObject => gameObject.Components.OfType<T>()).ToArray();

        /// <summary>
        /// Deactivating sends no OnDisable here, unlike Unity.
        /// </summary>
        public void SetActive(bool value)
        {
            bool wasActive = activeInHierarchy;
            activeSelf = value;
            if (!wasActive)
            {
                Wake();
            }
        }

        /// <summary>Awakes and enables the behaviours of the tree that are active now.</summary>
        internal void Wake()
        {
            foreach (MonoBehaviour behaviour in GetComponentsInChildren<MonoBehaviour>(false))
            {
                behaviour.Wake();
            }
        }

        internal IEnumerable<GameObject> Subtree() => new[] { this }.Concat(transform.Children.SelectMany(child => child.gameObject.Subtree()));

        internal GameObject Copy(Dictionary<Object, Object> copies)
        {
            GameObject copy = new GameObject(name) { activeSelf = activeSelf };
            copies[this] = copy;
            copy.Components.Clear();
            foreach (Component component in Components)
            {
                copies[component] = copy.Attach(component.CopyFor());
            }

            foreach (Transform child in transform.Children)
            {
                child.gameObject.Copy(copies).transform.SetParent(copy.transform, false);
            }

            return copy;
        }

        private Component Attach(Component component)
        {
            component.gameObject = this;
            Components.Add(component);
            return component;
        }
    }

    /// <summary>The host's clock: each frame sends Update to every enabled behaviour of an active object.</summary>
    public static class Engine
    {
        public static void RunFrame()
        {
            foreach (MonoBehaviour behaviour in GameObject.Live.Where(gameObject => gameObject.activeInHierarchy).SelectMany(gameObject => gameObject.Components.OfType<MonoBehaviour>()).ToList())
            {
                if (behaviour.enabled)
                {
                    // No Start is sent before a behaviour's first Update, unlike Unity.
                    behaviour.Send("Update");
                }
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform current = transform; current != null; current = current.parent)
            {
                if ((includeInactive || current.gameObject.activeInHierarchy) && current.gameObject.GetComponent<T>() is T found)
                {
                    return found;
                }
            }

            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);

        /// <summary>
        /// Every field is cloned here, private ones too; Unity's Instantiate copies only serialized
        /// fields and leaves the rest at their defaults.
        /// </summary>
        internal virtual Component CopyFor() => (Component)MemberwiseClone();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Setting this sends neither OnEnable nor OnDisable here, unlike Unity.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        private bool _awake;

        internal void Wake()
        {
            if (!_awake)
            {
                _awake = true;
                Send("Awake");
            }

            if (enabled)
            {
                Send("OnEnable");
            }
        }

        /// <summary>Calls the message's method, of any access, as the engine does; an exception is logged and the engine goes on.</summary>
        internal void Send(string message)
        {
            try
            {
                GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(this, null);
            }
            catch (TargetInvocationException ex)
            {
                Console.WriteLine($"[Exception] {ex.InnerException}");
            }
        }

        internal override Component CopyFor()
        {
            MonoBehaviour copy = (MonoBehaviour)base.CopyFor();
            copy._awake = false;
            return copy;
        }
    }

    public class Transform : Component
    {
        internal List<Transform> Children = new List<Transform>();

        public Transform parent { get; private set; }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            parent?.Children.Remove(this);
            parent = newParent;
            newParent?.Children.Add(this);
        }

        /// <summary>Looks only at direct children.</summary>
        public Transform Find(string childName) => Children.FirstOrDefault(child => child.gameObject.name == childName);

        public int GetSiblingIndex() => parent?.Children.IndexOf(this) ?? 0;

        public void SetSiblingIndex(int index)
        {
            parent.Children.Remove(this);
            parent.Children.Insert(Math.Min(index, parent.Children.Count), this);
        }

        internal override Component CopyFor()
        {
            Transform copy = (Transform)base.CopyFor();
            copy.Children = new List<Transform>();
            copy.parent = null;
            return copy;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 pivot { get; set; }
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }
    }

    public class CanvasRenderer : Component
    {
    }

    public enum TextureFormat
    {
        RGBA32,
    }

    public enum FilterMode
    {
        Bilinear,
    }

    public enum TextureWrapMode
    {
        Clamp,
    }

    public class Texture2D : Object
    {
        private static readonly byte[] PngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; private set; }
        public int height { get; private set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }

        /// <summary>Takes the size from the PNG header; false for data that is not a PNG.</summary>
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            // Only PNG is read here, and no pixels are decoded; Unity's LoadImage also takes JPG
            // and decodes the image.
            if (data == null || data.Length < 24 || !data.Take(8).SequenceEqual(PngSignature) || Encoding.ASCII.GetString(data, 12, 4) != "IHDR")
            {
                return false;
            }

            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }
    }

    public class Sprite : Object
    {
        /// <summary>
        /// Every argument is ignored here; a sprite from Unity keeps its texture, rect, pivot and
        /// pixels per unit.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => new Sprite();
    }

    public struct Rect
    {
        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public float x, y, width, height;
    }

    public struct Vector2
    {
        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public float x, y;

        public static Vector2 zero => new Vector2(0f, 0f);
    }

    public struct Color
    {
        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public float r, g, b, a;

        public static Color white => new Color(1f, 1f, 1f, 1f);
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public enum Type
        {
            Simple,
            Sliced,
        }

        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool preserveAspect { get; set; }
        public bool raycastTarget { get; set; } = true;
        public Type type { get; set; }
    }

    public class Text : Behaviour
    {
        public string text { get; set; }
    }
}
