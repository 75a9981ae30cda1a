// Stand-in for the Unity engine (UnityEngine): objects, the hierarchy, components with the lifecycle
// Unity calls by reflection, cloning, and a frame loop. Only what the mod, the example and the tests call.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// This does nothing in this stub. Unity moves the object into a scene that survives scene
        /// loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>Clones the hierarchy; fields pointing inside it point at the copies.</summary>
        public static GameObject Instantiate(GameObject original, Transform parent, bool worldPositionStays)
        {
            var map = new Dictionary<Object, Object>();
            var copy = Copy(original, map);
            foreach (var c in map.Values.OfType<Component>())
                for (var t = c.GetType(); t != typeof(Object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.GetValue(c) is Object o && map.TryGetValue(o, out var mapped)) f.SetValue(c, mapped);
            copy.transform.SetParent(parent);
            if (copy.activeInHierarchy) copy.Notify(true);
            return copy;
        }

        static GameObject Copy(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { activeSelf = source.activeSelf };
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (var c in source.components.Skip(1))
            {
                // This clone is shallow: lists and other non-Object fields stay shared between
                // original and copy. Unity copies serialized fields by value.
                var copy = (Component)c.MemberwiseClone();
                if (copy is Behaviour b) b.awake = false;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in source.transform.children) Copy(child.gameObject, map).transform.SetParent(go.transform);
            return go;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() { return new T(); }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
            All.Add(this);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy { get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            components.Add(c);
            if (c is Behaviour b && activeInHierarchy) b.Activate();
            return c;
        }

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            if (activeInHierarchy) Notify(false);
            activeSelf = value;
            if (activeInHierarchy) Notify(true);
        }

        /// <summary>Awake/OnEnable, or OnDisable, on the active behaviours of this subtree.</summary>
        internal void Notify(bool on)
        {
            foreach (var b in transform.Tree(false).SelectMany(g => g.components.OfType<Behaviour>()).ToList())
                if (on) b.Activate();
                else if (b.enabled) b.Call("OnDisable");
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    foreach (var c in t.gameObject.components.OfType<T>()) return c;
            return default;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return transform.Tree(includeInactive).SelectMany(g => g.components.OfType<T>()).ToArray();
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public int childCount { get { return children.Count; } }

        public void SetParent(Transform value)
        {
            parent?.children.Remove(this);
            parent = value;
            value?.children.Add(this);
        }

        public int GetSiblingIndex() { return parent == null ? 0 : parent.children.IndexOf(this); }

        public void SetSiblingIndex(int index)
        {
            parent.children.Remove(this);
            parent.children.Insert(Mathf.Clamp(index, 0, parent.children.Count), this);
        }

        public bool IsChildOf(Transform ancestor)
        {
            for (var t = this; t != null; t = t.parent) if (t == ancestor) return true;
            return false;
        }

        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

        /// <summary>This object and those below it in hierarchy order; inactive ones only when asked.</summary>
        internal IEnumerable<GameObject> Tree(bool includeInactive)
        {
            if (!includeInactive && !gameObject.activeInHierarchy) yield break;
            yield return gameObject;
            foreach (var child in children.ToList())
                foreach (var g in child.Tree(includeInactive)) yield return g;
        }
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        internal bool awake;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (awake && gameObject.activeInHierarchy) Call(value ? "OnEnable" : "OnDisable");
            }
        }

        internal void Activate()
        {
            if (!awake) { awake = true; Call("Awake"); }
            if (enabled) Call("OnEnable");
        }

        internal void Call(string method)
        {
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    public class MonoBehaviour : Behaviour { }

    public static class Time
    {
        public static int frameCount { get; private set; }
        public static float unscaledTime { get; private set; }

        /// <summary>The stand-in's player loop: runs frames of 1/60 s, calling Update on active, enabled behaviours.</summary>
        public static void Run(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                frameCount++;
                unscaledTime = frameCount / 60f;
                foreach (var b in GameObject.All.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Behaviour>()).ToList())
                    if (b.enabled && b.awake && b.gameObject.activeInHierarchy) b.Call("Update");
            }
        }
    }

    public static class Mathf
    {
        public static int Max(int a, int b) { return a > b ? a : b; }
        public static float Max(float a, float b) { return a > b ? a : b; }
        public static int Min(int a, int b) { return a < b ? a : b; }
        public static int Clamp(int value, int min, int max) { return value < min ? min : value > max ? max : value; }
        public static float Lerp(float a, float b, float t) { return a + (b - a) * (t < 0f ? 0f : t > 1f ? 1f : t); }
    }
}

namespace UnityEngine.UI
{
    /// <summary>
    /// This stub class can be added directly. In Unity, LayoutGroup is abstract.
    /// </summary>
    public class LayoutGroup : MonoBehaviour { }

    public struct Navigation
    {
        /// <summary>
        /// This stub offers only None and Explicit. Unity also has Horizontal, Vertical and
        /// Automatic.
        /// </summary>
        public enum Mode { None, Explicit }
        public Mode mode;
        public Selectable selectOnUp, selectOnDown, selectOnLeft, selectOnRight;
    }

    public class Selectable : MonoBehaviour
    {
        public Navigation navigation { get; set; }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// This is a plain field here. In TextMeshPro, text is a property, and setting it marks the
        /// text for redrawing.
        /// </summary>
        public string text;
    }
}

namespace UnityEngine.Localization.Settings
{
    public static class LocalizationSettings
    {
        static string _locale = "en";
        public static event System.Action<string> SelectedLocaleChanged;

        /// <summary>The language's code, such as "en" or "de".</summary>
        public static string SelectedLocale
        {
            get { return _locale; }
            set { _locale = value; SelectedLocaleChanged?.Invoke(value); }
        }
    }
}

namespace UnityEngine.Localization.Components
{
    using UnityEngine.Localization.Settings;

    /// <summary>While enabled, writes the game's text for the current language into the text beside it.</summary>
    public class LocalizeStringEvent : MonoBehaviour
    {
        /// <summary>
        /// Texts maps locale codes straight to text here, with "en" as the fallback. Unity's
        /// LocalizeStringEvent looks the text up in a string table through a StringReference.
        /// </summary>
        public Dictionary<string, string> Texts;

        void OnEnable() { LocalizationSettings.SelectedLocaleChanged += Refresh; Refresh(null); }
        void OnDisable() { LocalizationSettings.SelectedLocaleChanged -= Refresh; }

        void Refresh(string _)
        {
            GetComponent<TMPro.TextMeshProUGUI>().text =
                Texts.TryGetValue(LocalizationSettings.SelectedLocale, out var text) ? text : Texts["en"];
        }
    }
}
