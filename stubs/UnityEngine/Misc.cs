// Stand-in for the Unity engine (host program): plain-data components and helpers — Camera, Canvas, CanvasGroup, CanvasRenderer, Mesh, RectTransformUtility, SystemInfo, Animator, Animation, AudioSource, GUI, TouchScreenKeyboard, Sprites.DataUtility.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    // ---- camera ----
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public partial struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    // Screen and world coordinates are the same (a screen-space overlay).
    public sealed partial class Camera : Behaviour
    {
        /// <summary>The enabled camera tagged MainCamera, else the first enabled camera; null when there is none.</summary>
        public static Camera main
        {
            get
            {
                var all = allCameras;
                // Falls back to the first enabled camera when none is tagged MainCamera; Unity
                // returns null in that case.
                return all.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? all.FirstOrDefault();
            }
        }

        /// <summary>
        /// Always gives main in this stub; in Unity, current is the camera being rendered, and it
        /// is null outside rendering callbacks.
        /// </summary>
        public static Camera current { get { return main; } }

        public static Camera[] allCameras
        {
            get { return Object.FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray(); }
        }

        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public float depth { get; set; }
        /// <summary>
        /// The setter ignores its value, so aspect always follows the screen; in Unity, setting
        /// aspect overrides it until ResetAspect is called.
        /// </summary>
        public float aspect { get { return (float)Screen.width / Screen.height; } set { } }
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public Rect pixelRect { get { return new Rect(0, 0, Screen.width, Screen.height); } set { } }
        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }

        public Vector3 WorldToScreenPoint(Vector3 position) { return position; }
        public Ray ScreenPointToRay(Vector3 position) { return new Ray(new Vector3(position.x, position.y, -1000f), Vector3.forward); }
    }

    // ---- canvas ----
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    /// <summary>Added to a scene root object, a canvas sizes its RectTransform to the screen and puts it at the screen centre, so world positions are screen pixels.</summary>
    [RequireComponent(typeof(RectTransform))]
    public sealed partial class Canvas : Behaviour
    {
        public delegate void WillRenderCanvases();
        public static event WillRenderCanvases willRenderCanvases;

        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public float referencePixelsPerUnit { get; set; } = 100f;
        public bool pixelPerfect { get; set; }
        public bool overrideSorting { get; set; }
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public Rect pixelRect { get { return new Rect(0, 0, Screen.width, Screen.height); } }

        public bool isRootCanvas
        {
            get
            {
                for (var t = transform != null ? transform.parent : null; t != null; t = t.parent)
                    if (t.GetComponent<Canvas>() != null) return false;
                return true;
            }
        }

        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (var t = transform != null ? transform.parent : null; t != null; t = t.parent)
                {
                    var c = t.GetComponent<Canvas>();
                    if (c != null) root = c;
                }
                return root;
            }
        }

        internal override void OnAttached()
        {
            var rt = m_gameObject.MakeRectTransform();
            if (transform.parent == null && !m_gameObject.m_isAsset)
            {
                rt.m_anchorMin = Vector2.zero;
                rt.m_anchorMax = Vector2.zero;
                rt.m_pivot = new Vector2(0.5f, 0.5f);
                rt.m_sizeDelta = new Vector2(Screen.width, Screen.height);
                rt.m_anchoredPosition = new Vector2(Screen.width / 2f, Screen.height / 2f);
            }
        }

        public static void ForceUpdateCanvases() { willRenderCanvases?.Invoke(); }
        public static Material GetDefaultCanvasMaterial() { return new Material((Shader)null) { name = "Default UI Material" }; }
    }

    public sealed partial class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }

        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) { return blocksRaycasts; }
    }

    public sealed partial class CanvasRenderer : Component
    {
        Color m_color = Color.white;
        readonly Material[] m_materials = new Material[8];

        public void SetColor(Color color) { m_color = color; }
        public Color GetColor() { return m_color; }
        public float GetAlpha() { return m_color.a; }
        public void SetAlpha(float alpha) { m_color.a = alpha; }
        public bool cull { get; set; }
        public int materialCount { get; set; }
        public void Clear() { }
        public void SetMesh(Mesh mesh) { }
        public void SetMaterial(Material material, int index) { if (index >= 0 && index < m_materials.Length) m_materials[index] = material; }
        public void SetMaterial(Material material, Texture texture) { m_materials[0] = material; }
        public Material GetMaterial() { return m_materials[0]; }
        public Material GetMaterial(int index) { return index >= 0 && index < m_materials.Length ? m_materials[index] : null; }
        public void SetTexture(Texture texture) { }
    }

    // Geometry holder only (nothing is drawn).
    public sealed partial class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Color[] colors { get; set; } = new Color[0];
        public Color32[] colors32 { get; set; } = new Color32[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int[] triangles { get; set; } = new int[0];
        public int vertexCount { get { return vertices.Length; } }
    }

    // Screen-space overlay: a screen point is a world point.
    public sealed partial class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (rect == null) return false;
            localPoint = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) { return RectangleContainsScreenPoint(rect, screenPoint, null); }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (rect == null) return false;
            Vector2 local;
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out local);
            return rect.rect.Contains(local);
        }

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) { return new Vector2(worldPoint.x, worldPoint.y); }
        public static Vector2 PixelAdjustPoint(Vector2 point, Transform elementTransform, Canvas canvas) { return point; }
        public static Ray ScreenPointToRay(Camera cam, Vector2 screenPos) { return new Ray(new Vector3(screenPos.x, screenPos.y, -1000f), Vector3.forward); }
    }

    // ---- device ----
    public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }

    /// <summary>deviceUniqueIdentifier: env UNITY_DEVICE_ID, default a fixed id derived from the machine name.</summary>
    public sealed partial class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get
            {
                var env = Environment.GetEnvironmentVariable("UNITY_DEVICE_ID");
                if (!string.IsNullOrEmpty(env)) return env;
                using (var md5 = System.Security.Cryptography.MD5.Create())
                    return BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes("device:" + Environment.MachineName))).Replace("-", "").ToLowerInvariant();
            }
        }

        public static string deviceModel { get { return "Headless Android Device"; } }
        public static DeviceType deviceType { get { return DeviceType.Handheld; } }
        public static string operatingSystem { get { return "Android OS 9 / API-28 (headless)"; } }
        public static int systemMemorySize { get { return 4096; } }
    }

    // ---- animation (parameters stored, nothing moves, no animation events) ----
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public partial class AnimatorControllerParameter
    {
        public string name { get; set; } = "";
        public AnimatorControllerParameterType type { get; set; }
    }

    public partial class RuntimeAnimatorController : Object { }

    public partial struct AnimatorStateInfo
    {
        public int fullPathHash { get; internal set; }
        public int shortNameHash { get; internal set; }
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public float speed { get; internal set; }
        public bool loop { get; internal set; }
        public bool IsName(string name) { return Animator.StringToHash(name) == shortNameHash || Animator.StringToHash(name) == fullPathHash; }
    }

    /// <summary>Parameter values are stored (Set*/Get*); Play records the state; the controller declares no parameters, so parameters is empty.</summary>
    public partial class Animator : Behaviour
    {
        readonly Dictionary<int, object> m_values = new Dictionary<int, object>();
        int m_state;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public AnimatorControllerParameter[] parameters { get { return new AnimatorControllerParameter[0]; } }
        public int parameterCount { get { return 0; } }

        public static int StringToHash(string name) { return name == null ? 0 : (int)Crc(name); }

        static uint Crc(string s)
        {
            uint c = 0xFFFFFFFF;
            foreach (var b in System.Text.Encoding.UTF8.GetBytes(s))
            {
                c ^= b;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            }
            return c ^ 0xFFFFFFFF;
        }

        T Get<T>(int id) { return m_values.TryGetValue(id, out var v) && v is T t ? t : default(T); }

        public void SetBool(string name, bool value) { m_values[StringToHash(name)] = value; }
        public void SetBool(int id, bool value) { m_values[id] = value; }
        public bool GetBool(string name) { return Get<bool>(StringToHash(name)); }
        public bool GetBool(int id) { return Get<bool>(id); }
        public void SetInteger(string name, int value) { m_values[StringToHash(name)] = value; }
        public void SetInteger(int id, int value) { m_values[id] = value; }
        public int GetInteger(string name) { return Get<int>(StringToHash(name)); }
        public int GetInteger(int id) { return Get<int>(id); }
        public void SetFloat(string name, float value) { m_values[StringToHash(name)] = value; }
        public void SetFloat(int id, float value) { m_values[id] = value; }
        public float GetFloat(string name) { return Get<float>(StringToHash(name)); }
        public float GetFloat(int id) { return Get<float>(id); }
        public void SetTrigger(string name) { m_values[StringToHash(name)] = true; }
        public void SetTrigger(int id) { m_values[id] = true; }
        public void ResetTrigger(string name) { m_values[StringToHash(name)] = false; }
        public void ResetTrigger(int id) { m_values[id] = false; }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { m_state = StringToHash(stateName); }
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) { m_state = stateNameHash; }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity) { m_state = StringToHash(stateName); }
        /// <summary>
        /// The layer index is ignored and normalizedTime is always 1; Unity reports the real
        /// progress of the state on the given layer.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { shortNameHash = m_state, fullPathHash = m_state, normalizedTime = 1f, speed = speed }; }
        public void Update(float deltaTime) { }
        public void Rebind() { }
    }

    public partial class AnimationClip : Object
    {
        public float length { get; set; }
    }

    public partial class AnimationState
    {
        public string name { get; set; }
        public AnimationClip clip { get; set; }
        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public float normalizedTime { get; set; }
        public float length { get { return clip != null ? clip.length : 0f; } }
        public bool enabled { get; set; }
    }

    /// <summary>Legacy animation: states by name (a default "Default" clip); Play finishes at once (isPlaying stays false).</summary>
    public sealed partial class Animation : Behaviour, System.Collections.IEnumerable
    {
        readonly Dictionary<string, AnimationState> m_states = new Dictionary<string, AnimationState>();
        AnimationClip m_clip;

        public AnimationClip clip
        {
            get { if (m_clip == null) { m_clip = new AnimationClip { name = "Default" }; } return m_clip; }
            set { m_clip = value; }
        }

        public bool isPlaying { get { return false; } }

        public AnimationState this[string name]
        {
            get
            {
                if (name == null) return null;
                // An unknown name creates and stores a new state with an empty clip; Unity returns
                // null for a state name the component does not have.
                if (!m_states.TryGetValue(name, out var s)) m_states[name] = s = new AnimationState { name = name, clip = name == clip.name ? clip : new AnimationClip { name = name } };
                return s;
            }
        }

        public bool Play() { return Play(clip.name); }
        public bool Play(string animation) { var s = this[animation]; if (s != null) s.time = s.length; return s != null; }
        public void CrossFade(string animation, float fadeLength = 0.3f) { Play(animation); }
        public void Stop() { }
        public void Stop(string name) { }
        public void AddClip(AnimationClip clip, string newName) { if (clip != null) m_states[newName] = new AnimationState { name = newName, clip = clip }; }
        public System.Collections.IEnumerator GetEnumerator() { return m_states.Values.ToList().GetEnumerator(); }
    }

    // ---- audio (nothing is played) ----
    public sealed partial class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float time { get; set; }
        public bool isPlaying { get { return false; } }
        public void Play() { }
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
        public void Stop() { }
        public void Pause() { }
    }

    public sealed partial class AudioListener : Behaviour
    {
        public static bool pause { get; set; }
        public static float volume { get; set; } = 1f;
    }

    // ---- immediate-mode GUI (nothing drawn; buttons never pressed) ----
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Ignore = 11, Used = 12 }

    public sealed partial class Event
    {
        static readonly Event s_current = new Event();
        /// <summary>
        /// The setter ignores its value, so current is always the same shared event; in Unity,
        /// assigning current replaces the event being processed.
        /// </summary>
        public static Event current { get { return s_current; } set { } }
        public EventType type { get; set; } = EventType.Layout;
        public Vector2 mousePosition { get; set; }
        public bool isMouse { get { return type <= EventType.MouseDrag; } }
        public void Use() { type = EventType.Used; }
    }

    public partial class GUIContent
    {
        public static GUIContent none { get { return new GUIContent(""); } }
        public string text { get; set; } = "";
        public Texture image { get; set; }
        public string tooltip { get; set; } = "";
        public GUIContent() { }
        public GUIContent(string text) { this.text = text ?? ""; }
        public GUIContent(Texture image) { this.image = image; }
        public GUIContent(string text, Texture image) { this.text = text ?? ""; this.image = image; }
        public GUIContent(string text, string tooltip) { this.text = text ?? ""; this.tooltip = tooltip ?? ""; }
        public GUIContent(GUIContent src) { if (src != null) { text = src.text; image = src.image; tooltip = src.tooltip; } }
    }

    public partial class GUIStyle
    {
        public static GUIStyle none { get { return new GUIStyle(); } }
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { if (other != null) { fontSize = other.fontSize; font = other.font; wordWrap = other.wordWrap; } }
        public string name { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; }
        public bool wordWrap { get; set; }
    }

    public partial class GUI
    {
        public static int depth { get; set; }
        public static Color color { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static void DrawTexture(Rect position, Texture image) { }
        public static bool Button(Rect position, string text) { return false; }
        public static bool Button(Rect position, Texture image) { return false; }
        public static bool Button(Rect position, Texture image, GUIStyle style) { return false; }
    }

    public sealed partial class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }

    // Copy/Paste go to GUIUtility.systemCopyBuffer.
    public partial class TextEditor
    {
        public GUIContent content { get; set; } = new GUIContent();
        public string text { get { return content.text; } set { content.text = value ?? ""; } }
        public int cursorIndex { get; set; }
        public int selectIndex { get; set; }
        public string SelectedText { get { return text.Substring(Math.Min(cursorIndex, selectIndex), Math.Abs(cursorIndex - selectIndex)); } }
        public void SelectAll() { cursorIndex = 0; selectIndex = text.Length; }
        public void Copy() { GUIUtility.systemCopyBuffer = SelectedText; }
    }

    // ---- on-screen keyboard (never shown) ----
    public enum TouchScreenKeyboardType
    {
        Default = 0, ASCIICapable = 1, NumbersAndPunctuation = 2, URL = 3, NumberPad = 4, PhonePad = 5, NamePhonePad = 6,
        EmailAddress = 7, NintendoNetworkAccount = 8, Social = 9, Search = 10,
    }

    /// <summary>Open returns a keyboard object holding the text; it is never visible and never done unless code says so.</summary>
    public partial class TouchScreenKeyboard
    {
        public enum Status { Visible = 0, Done = 1, Canceled = 2, LostFocus = 3 }

        public static bool isSupported { get { return true; } }
        public static bool visible { get { return false; } }
        public static Rect area { get { return new Rect(0, 0, 0, 0); } }

        public string text { get; set; } = "";
        public bool active { get; set; }
        public bool done { get; set; }
        public bool wasCanceled { get; set; }
        public Status status { get { return wasCanceled ? Status.Canceled : done ? Status.Done : Status.Visible; } }
        public int characterLimit { get; set; }
        public RangeInt selection { get; set; }
        public TouchScreenKeyboardType type { get; private set; }

        public TouchScreenKeyboard(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder, int characterLimit)
        {
            this.text = text ?? "";
            type = keyboardType;
            this.characterLimit = characterLimit;
            active = true;
        }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default, bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = "", int characterLimit = 0)
        {
            return new TouchScreenKeyboard(text, keyboardType, autocorrection, multiline, secure, alert, textPlaceholder, characterLimit);
        }
    }

    public partial struct RangeInt
    {
        public int start, length;
        public RangeInt(int start, int length) { this.start = start; this.length = length; }
        public int end { get { return start + length; } }
    }
}

namespace UnityEngine.Sprites
{
    /// <summary>Sprite UV/padding data: the whole texture, no padding.</summary>
    public sealed partial class DataUtility
    {
        public static Vector4 GetInnerUV(Sprite sprite) { return sprite == null ? Vector4.zero : new Vector4(0, 0, 1, 1); }
        public static Vector4 GetOuterUV(Sprite sprite) { return sprite == null ? Vector4.zero : new Vector4(0, 0, 1, 1); }
        public static Vector4 GetPadding(Sprite sprite) { return Vector4.zero; }
        public static Vector2 GetMinSize(Sprite sprite) { return sprite == null ? Vector2.zero : new Vector2(sprite.border.x + sprite.border.z, sprite.border.y + sprite.border.w); }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public partial interface ISocialPlatform { }
}
