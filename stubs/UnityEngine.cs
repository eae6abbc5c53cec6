// Stand-in for the Unity engine (UnityEngine with IMGUI, Addressables, Networking): not the engine.
// It keeps objects and components, runs frames (Awake on AddComponent, then Update and OnGUI each
// frame) and draws no pixels: each IMGUI control records its text into the frame's screen text,
// and scripted input (Engine.Press, Click, Type, Slide, time) is what the controls return.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<Component> live = new List<Component>();
        public static readonly List<string> text = new List<string>();
        public static float time, deltaTime = 1f / 60f;
        public static Vector3 mouse = new Vector3(960, 540, 0);
        internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static readonly Dictionary<int, string> typed = new Dictionary<int, string>();
        static readonly Dictionary<int, float> slid = new Dictionary<int, float>();
        static readonly Dictionary<string, int> seen = new Dictionary<string, int>();
        static string click; static int clickN, fields, sliders;
        public static bool clicked;

        public static void Reset() { foreach (var c in live.ToArray()) Object.Destroy(c.gameObject); live.Clear(); time = 0; }
        public static void Press(KeyCode k) => keys.Add(k);
        public static void Click(string t, int n) { click = t; clickN = n; }
        public static void Type(int field, string t) => typed[field] = t;
        public static void Slide(int slider, float v) => slid[slider] = v;
        public static void Frame()
        {
            time += deltaTime; clicked = false;
            foreach (var c in live.ToArray()) if (c != null) Call(c, "Update");
            text.Clear(); seen.Clear(); fields = sliders = 0; GUI.enabled = true;
            foreach (var c in live.ToArray()) if (c != null) Call(c, "OnGUI");
            keys.Clear(); typed.Clear(); slid.Clear(); click = null;
        }
        internal static void Start(Component c) { live.Add(c); Call(c, "Awake"); }
        static void Call(Component c, string m) => c.GetType().GetMethod(m, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(c, null);
        internal static void Put(string s) => text.Add(s);
        internal static bool Control(string t, string line)
        {
            Put(GUI.enabled ? line : line + " (disabled)");
            seen.TryGetValue(t, out var n); seen[t] = ++n;
            if (!GUI.enabled || click != t || clickN != n) return false;
            click = null; return clicked = true;
        }
        internal static string Field(string v) { int n = ++fields; if (typed.TryGetValue(n, out var t)) v = t; Put("field " + n + ": " + v); return v; }
        internal static float Slider(float v, float min, float max) { int n = ++sliders; if (slid.TryGetValue(n, out var t)) v = Mathf.Clamp(t, min, max); Put("slider " + n + ": " + v.ToString("0.###", CultureInfo.InvariantCulture)); return v; }
    }

    public class Object
    {
        static int ids;
        readonly int id = ++ids;
        internal bool destroyed;
        string objName;
        public virtual string name { get => objName; set => objName = value; }
        public HideFlags hideFlags;
        public int GetInstanceID() => id;
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (a is null ? b.destroyed : b is null && a.destroyed);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object x ? this == x : o == null && destroyed;
        public override int GetHashCode() => id;
        /// <summary>
        /// Only sets a flag, so the object compares equal to null from then on, while Unity delays
        /// the actual destruction until the end of the current frame.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (o is null) return;
            if (o is GameObject g) foreach (var c in g.comps) c.destroyed = true;
            o.destroyed = true;
        }
        /// <summary>
        /// Copies only the name and position, then makes a shallow member-wise copy of each
        /// component and calls Awake on each copy. Unity's Instantiate also copies the object's
        /// child hierarchy.
        /// </summary>
        public static GameObject Instantiate(GameObject o)
        {
            var g = new GameObject(o.name);
            g.transform.position = o.transform.position;
            foreach (var c in o.comps) { var k = c.Clone(g); g.comps.Add(k); }
            foreach (var c in g.comps) Engine.Start(c);
            return g;
        }
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.live.OfType<T>().Where(x => x != null).ToArray();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        public readonly Transform transform = new Transform();
        public bool activeSelf = true;
        public GameObject(string name) { this.name = name; }
        /// <summary>
        /// Only stores the flag here. Unity also stops Update on inactive objects, but Engine.Frame
        /// still calls Update and OnGUI on them.
        /// </summary>
        public void SetActive(bool on) => activeSelf = on;
        public Component AddComponent(Type t)
        {
            var c = (Component)Activator.CreateInstance(t);
            c.gameObject = this; comps.Add(c);
            if (activeSelf) Engine.Start(c);
            return c;
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public T GetComponent<T>() where T : class => comps.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
        internal Component Clone(GameObject g) { var k = (Component)MemberwiseClone(); k.gameObject = g; return k; }
    }
    public class Behaviour : Component { }
    public class MonoBehaviour : Behaviour { }
    public class Transform { public Vector3 position; }

    public struct Vector2 { public float x, y; public Vector2(float x, float y) { this.x = x; this.y = y; } }
    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => default;
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float k) => new Vector3(a.x * k, a.y * k, a.z * k);
        public static float Distance(Vector3 a, Vector3 b) { var d = a - b; return (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z); }
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:0.0}, {1:0.0}, {2:0.0})", x, y, z);
    }
    public struct Quaternion { public static Quaternion identity => default; }
    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float w, float h) { this.x = x; this.y = y; width = w; height = h; }
        public float xMax => x + width;
    }
    public struct RaycastHit { public Vector3 point; }
    /// <summary>
    /// Always reports no hit and leaves hit at its default in this stub, while Unity's
    /// Physics.Raycast casts the ray against the scene's colliders.
    /// </summary>
    public static class Physics { public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance) { hit = default; return false; } }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1);
        public static Color black => new Color(0, 0, 0);
        public static Color Lerp(Color x, Color y, float t) { t = Mathf.Clamp01(t); return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t); }
        public static Color HSVToRGB(float h, float s, float v)
        {
            float f(float n) { float k = (n + h * 6f) % 6f; return v - v * s * Mathf.Max(0f, Math.Min(Math.Min(k, 4f - k), 1f)); }
            return new Color(f(5), f(3), f(1));
        }
    }
    public static class Mathf
    {
        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
        public static float Clamp01(float v) => Clamp(v, 0f, 1f);
        public static float Round(float v) => (float)Math.Round(v);
        public static float Repeat(float t, float l) => Clamp(t - (float)Math.Floor(t / l) * l, 0f, l);
        public static float PingPong(float t, float l) { t = Repeat(t, l * 2f); return l - Math.Abs(t - l); }
        public static float Max(float a, float b) => Math.Max(a, b);
    }
    public static class Time
    {
        public static float unscaledTime => Engine.time;
        public static float unscaledDeltaTime => Engine.deltaTime;
    }
    /// <summary>
    /// Fixed at 1920 by 1080 in this stub, while Unity reports the real size of the window.
    /// </summary>
    public static class Screen { public static int width => 1920; public static int height => 1080; }
    public static class Input
    {
        public static bool GetKeyDown(KeyCode k) => Engine.keys.Contains(k);
        public static Vector3 mousePosition => Engine.mouse;
    }
    public enum CursorLockMode { None, Locked, Confined }
    public static class Cursor { public static bool visible = true; public static CursorLockMode lockState; }
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Delete, Insert, Home, End, PageUp, PageDown,
        UpArrow, DownArrow, LeftArrow, RightArrow, Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, LeftShift, LeftControl, LeftAlt
    }
    [Flags] public enum HideFlags { None = 0, HideAndDontSave = 61 }
    public enum FilterMode { Point, Bilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum TextureFormat { RGBA32 = 4 }
    public enum TextAnchor { MiddleLeft = 3 }

    public class Texture : Object { public int width, height; public FilterMode filterMode; public TextureWrapMode wrapMode; }
    public class Texture2D : Texture
    {
        readonly Color[] px;
        public Texture2D(int w, int h, TextureFormat format, bool mipChain) { width = w; height = h; px = new Color[w * h]; }
        public void SetPixel(int x, int y, Color c) => px[y * width + x] = c;
        /// <summary>
        /// Empty here. In Unity, Apply uploads the pixels set with SetPixel to the GPU.
        /// </summary>
        public void Apply() { }
    }
    public class Sprite : Object { public Texture2D texture; public Rect textureRect; }

    public class GUIStyleState { public Texture2D background; public Color textColor; }
    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState(), focused = new GUIStyleState(),
            onNormal = new GUIStyleState(), onHover = new GUIStyleState(), onActive = new GUIStyleState(), onFocused = new GUIStyleState();
        public int fontSize;
        public TextAnchor alignment;
        public bool wordWrap;
    }
    public class GUISkin : Object { public GUIStyle label, button, textField, box; }
    public class GUILayoutOption { }

    public static class GUI
    {
        public static bool enabled = true;
        public static GUISkin skin;
        public static Color contentColor = Color.white;
        public static bool Button(Rect r, string t, GUIStyle s) => Engine.Control(t, "[" + t + "]");
        public static void Label(Rect r, string t, GUIStyle s) => Engine.Put(t);
        public static void Box(Rect r, string t, GUIStyle s) { if (t != "") Engine.Put(t); }
        public static void DrawTexture(Rect r, Texture t) => Engine.Put("<image " + t.width + "x" + t.height + " at " + r.x + "," + r.y + ">");
        /// <summary>
        /// Draws nothing and records no text, unlike GUI.DrawTexture above, while Unity draws the
        /// given part of the texture.
        /// </summary>
        public static void DrawTextureWithTexCoords(Rect r, Texture t, Rect uv) { }
    }
    public static class GUILayout
    {
        static readonly GUILayoutOption opt = new GUILayoutOption();
        public static GUILayoutOption Width(float w) => opt;
        public static GUILayoutOption Height(float h) => opt;
        public static GUILayoutOption ExpandWidth(bool e) => opt;
        public static void BeginArea(Rect r, GUIStyle s) { }
        public static void EndArea() { }
        public static void BeginHorizontal(params GUILayoutOption[] o) { }
        public static void EndHorizontal() { }
        /// <summary>
        /// Returns the scroll position unchanged, so no scripted input can ever scroll the view,
        /// while Unity returns the position after the user scrolls.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 v, params GUILayoutOption[] o) => v;
        public static void EndScrollView() { }
        public static void Space(float p) { }
        public static void FlexibleSpace() { }
        public static void Label(string t, GUIStyle s, params GUILayoutOption[] o) => Engine.Put(t);
        public static bool Button(string t, GUIStyle s, params GUILayoutOption[] o) => GUI.Button(default, t, s);
        public static bool Toggle(bool v, string t, GUIStyle s, params GUILayoutOption[] o) => Engine.Control(t, "[" + t + (v ? ": on]" : ": off]")) ? !v : v;
        public static int Toolbar(int sel, string[] t, GUIStyle s, params GUILayoutOption[] o)
        {
            int r = sel;
            for (int i = 0; i < t.Length; i++) if (Toggle(i == sel, t[i], s) != (i == sel)) r = i;
            return r;
        }
        public static int SelectionGrid(int sel, string[] t, int xCount, GUIStyle s, params GUILayoutOption[] o) => Toolbar(sel, t, s, o);
        public static string TextField(string v, GUIStyle s, params GUILayoutOption[] o) => Engine.Field(v);
        public static float HorizontalSlider(float v, float min, float max, params GUILayoutOption[] o) => Engine.Slider(v, min, max);
    }
    /// <summary>
    /// Ignores the requested width and the options and always returns an 860-wide rect at 0,0,
    /// while Unity sizes the rect from the current layout.
    /// </summary>
    public static class GUILayoutUtility { public static Rect GetRect(float w, float h, params GUILayoutOption[] o) => new Rect(0, 0, 860, h); }
}

namespace UnityEngine.AddressableAssets
{
    public class AssetReferenceT<T> where T : Object
    {
        public object RuntimeKey;
        public T Asset;
        public bool RuntimeKeyIsValid() => RuntimeKey != null;
        public bool IsValid() => Asset != null;
        public Handle LoadAssetAsync() => new Handle { result = Asset };
        public struct Handle { internal T result; public T WaitForCompletion() => result; }
    }
}

namespace UnityEngine.Networking
{
    public class NetworkConnection
    {
        readonly GameObject[] owned;
        public NetworkConnection(params GameObject[] owned) { this.owned = owned; }
        public void Disconnect() { foreach (var g in owned) Object.Destroy(g); }
    }
}
