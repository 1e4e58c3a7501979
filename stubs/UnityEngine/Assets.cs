// Stand-in for the Unity engine (host program): asset types (ScriptableObject, Sprite, Texture/Texture2D, AudioClip, Font, Material, Shader) — data only, nothing is drawn or played.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public partial class ScriptableObject : Object
    {
        public ScriptableObject() { }

        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.SendCreated();
            return so;
        }

        // Awake and OnEnable, as Unity sends them to a new or loaded ScriptableObject.
        internal void SendCreated()
        {
            foreach (var n in new[] { "Awake", "OnEnable" })
                for (var t = GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType)
                {
                    var m = t.GetMethod(n, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (m != null) { Messages.Call(this, m, null); break; }
                }
        }
    }

    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, BGRA32 = 14 }
    public enum SpriteMeshType { FullRect = 0, Tight = 1 }

    public partial class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    // Pixels are kept (SetPixel/GetPixel/EncodeToPNG); LoadImage reads the size of a PNG or JPEG and keeps its bytes.
    public partial class Texture2D : Texture
    {
        Color32[] m_pixels;
        byte[] m_png;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            Resize(width, height);
            this.format = format;
        }

        public TextureFormat format { get; private set; }

        /// <summary>
        /// Builds a new texture on each call here; Unity returns one shared built-in texture.
        /// </summary>
        public static Texture2D whiteTexture { get { var t = new Texture2D(4, 4); t.Fill(Color.white); return t; } }

        void Fill(Color c) { for (int i = 0; i < m_pixels.Length; i++) m_pixels[i] = c; }

        internal static Texture2D FromFile(string file, string name)
        {
            var t = new Texture2D(2, 2) { name = name };
            try { t.LoadImage(File.ReadAllBytes(file)); } catch (IOException) { }
            return t;
        }

        public bool Resize(int width, int height)
        {
            this.width = Math.Max(0, width);
            this.height = Math.Max(0, height);
            m_pixels = new Color32[this.width * this.height];
            m_png = null;
            return true;
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            m_pixels[y * width + x] = color;
            m_png = null;
        }

        public Color GetPixel(int x, int y)
        {
            if (width == 0 || height == 0) return Color.clear;
            x = Mathf.Clamp(x, 0, width - 1); y = Mathf.Clamp(y, 0, height - 1);
            return m_pixels[y * width + x];
        }

        /// <summary>
        /// Both overloads do nothing here and ignore their arguments; Unity uploads the changed
        /// pixels to the GPU.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }

        public bool LoadImage(byte[] data) { return LoadImage(data, false); }

        /// <summary>
        /// Only the PNG or JPEG header is read here: the size is taken and every pixel is left
        /// cleared, unlike Unity, which decodes the image.
        /// </summary>
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length < 24) return false;
            int w = 0, h = 0;
            if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            }
            else if (data[0] == 0xFF && data[1] == 0xD8)
            {
                for (int i = 2; i + 9 < data.Length;)
                {
                    if (data[i] != 0xFF) { i++; continue; }
                    byte marker = data[i + 1];
                    int len = (data[i + 2] << 8) | data[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        h = (data[i + 5] << 8) | data[i + 6];
                        w = (data[i + 7] << 8) | data[i + 8];
                        break;
                    }
                    i += 2 + len;
                }
            }
            if (w <= 0 || h <= 0 || w > 16384 || h > 16384) { Resize(8, 8); return false; }
            Resize(w, h);
            if (data[0] == 0x89) m_png = (byte[])data.Clone();
            return true;
        }

        public byte[] EncodeToPNG()
        {
            // A PNG given to LoadImage comes back byte for byte here; Unity encodes the current
            // pixels.
            if (m_png != null) return (byte[])m_png.Clone();
            using (var ms = new MemoryStream())
            {
                ms.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
                var ihdr = new byte[13];
                BE(ihdr, 0, width); BE(ihdr, 4, height);
                ihdr[8] = 8; ihdr[9] = 6;
                Chunk(ms, "IHDR", ihdr);
                var raw = new MemoryStream();
                for (int y = height - 1; y >= 0; y--)
                {
                    raw.WriteByte(0);
                    for (int x = 0; x < width; x++) { var p = m_pixels[y * width + x]; raw.WriteByte(p.r); raw.WriteByte(p.g); raw.WriteByte(p.b); raw.WriteByte(p.a); }
                }
                var z = new MemoryStream();
                using (var zs = new ZLibStream(z, CompressionLevel.Fastest, true)) raw.WriteTo(zs);
                Chunk(ms, "IDAT", z.ToArray());
                Chunk(ms, "IEND", new byte[0]);
                return ms.ToArray();
            }
        }

        static void BE(byte[] b, int o, int v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var len = new byte[4]; BE(len, 0, data.Length); s.Write(len, 0, 4);
            var td = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++) td[i] = (byte)type[i];
            Array.Copy(data, 0, td, 4, data.Length);
            s.Write(td, 0, td.Length);
            var crc = new byte[4]; BE(crc, 0, (int)Crc(td)); s.Write(crc, 0, 4);
        }

        static uint Crc(byte[] d)
        {
            uint c = 0xFFFFFFFF;
            foreach (var b in d)
            {
                c ^= b;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            }
            return c ^ 0xFFFFFFFF;
        }
    }

    public sealed partial class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public Vector4 border { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;

        Sprite() { }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            if (texture == null) { Debug.LogError("Sprite.Create: texture is null"); return null; }
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, border = border, name = texture.name };
        }

        // A blank sprite for missing art (the image's size when the file is one).
        internal static Sprite Blank(string name, string file = null)
        {
            var tex = file != null ? Texture2D.FromFile(file, name) : new Texture2D(8, 8) { name = name };
            var s = Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            s.name = name;
            return s;
        }
    }

    public partial class AudioClip : Object
    {
        public float length { get; internal set; }
        public int samples { get; internal set; }
        public int channels { get; internal set; } = 1;
        public int frequency { get; internal set; } = 44100;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, length = frequency > 0 ? (float)lengthSamples / frequency : 0 };
        }
    }

    public partial class Shader : Object
    {
        /// <summary>
        /// Always returns a new shader with the given name here; Unity returns null when no shader
        /// of that name exists.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public partial class Material : Object
    {
        readonly Dictionary<string, object> m_props = new Dictionary<string, object>();

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            if (source == null) return;
            shader = source.shader; color = source.color; mainTexture = source.mainTexture; name = source.name;
            foreach (var kv in source.m_props) m_props[kv.Key] = kv.Value;
        }

        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }

        public void SetFloat(string name, float value) { m_props[name] = value; }
        public float GetFloat(string name) { return m_props.TryGetValue(name, out var v) && v is float f ? f : 0f; }
        public void SetColor(string name, Color value) { m_props[name] = value; }
        public Color GetColor(string name) { return m_props.TryGetValue(name, out var v) && v is Color c ? c : Color.clear; }
        public void SetTexture(string name, Texture value) { m_props[name] = value; }
        public Texture GetTexture(string name) { return m_props.TryGetValue(name, out var v) ? v as Texture : null; }
    }

    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }

    // Metrics are made up (no glyphs): every character is "available".
    public sealed partial class Font : Object
    {
        public static event Action<Font> textureRebuilt;

        public Font() { }
        public Font(string name) { this.name = name; }

        public Material material { get; set; }
        public bool dynamic { get { return true; } }
        public int fontSize { get { return 16; } }
        public int lineHeight { get { return 20; } }

        internal static void RaiseTextureRebuilt(Font f) { textureRebuilt?.Invoke(f); }
    }
}
