// Stand-in for the Unity engine (host program): Resources.Load from a folder on disk (TextAsset, ScriptableObject from .asset JSON, blank art placeholders, .prefab files).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Loads what Unity keeps in Assets/Resources from a folder on disk: env UNITY_RESOURCES_PATH, default
    /// the first "Resources" folder found walking up from the current directory, then from
    /// AppContext.BaseDirectory. Results are cached (the same object for the same path and type) until
    /// PlayerLoop.Reset().
    ///   .txt .bytes .json .xml .csv .yaml .yml .html .htm → TextAsset
    ///   .asset (JSON)                                      → ScriptableObject (typed load; untyped needs "$type")
    ///   .prefab                                            → GameObject asset (see PrefabLoader)
    ///   any file                                           → Sprite/Texture2D/AudioClip/Font/Material/… blank placeholder
    /// </summary>
    public static partial class Resources
    {
        static readonly string[] s_textExt = { ".txt", ".bytes", ".json", ".xml", ".csv", ".yaml", ".yml", ".html", ".htm", ".fnt" };
        static readonly Dictionary<string, List<Object>> s_cache = new Dictionary<string, List<Object>>();
        static string s_root;
        static bool s_rootResolved;

        /// <summary>The resources root folder (null when none was found).</summary>
        public static string RootPath
        {
            get
            {
                if (!s_rootResolved)
                {
                    s_rootResolved = true;
                    var env = Environment.GetEnvironmentVariable("UNITY_RESOURCES_PATH");
                    s_root = !string.IsNullOrEmpty(env) ? Path.GetFullPath(env)
                        : FindUp(Directory.GetCurrentDirectory()) ?? FindUp(AppContext.BaseDirectory);
                    if (s_root == null) Debug.LogWarning("Resources: no Resources folder found (set UNITY_RESOURCES_PATH)");
                }
                return s_root;
            }
        }

        static string FindUp(string dir)
        {
            for (var d = dir != null ? new DirectoryInfo(dir) : null; d != null; d = d.Parent)
            {
                var r = Path.Combine(d.FullName, "Resources");
                if (Directory.Exists(r)) return r;
            }
            return null;
        }

        internal static void ClearCache()
        {
            s_cache.Clear();
            s_root = null;
            s_rootResolved = false;
        }

        // Files (not .meta) at root/<path>.<any extension>, exact-case name first.
        internal static List<string> FindFiles(string path)
        {
            var result = new List<string>();
            if (RootPath == null || string.IsNullOrEmpty(path)) return result;
            path = path.Replace('\\', '/').Trim().Trim('/');
            string dir = Path.Combine(RootPath, Path.GetDirectoryName(path) ?? "");
            string name = Path.GetFileName(path);
            if (!Directory.Exists(dir))
            {
                // case-insensitive directory walk
                dir = RootPath;
                foreach (var part in (Path.GetDirectoryName(path) ?? "").Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var sub = Directory.Exists(dir) ? Directory.GetDirectories(dir).FirstOrDefault(d => string.Equals(Path.GetFileName(d), part, StringComparison.OrdinalIgnoreCase)) : null;
                    if (sub == null) return result;
                    dir = sub;
                }
            }
            var inexact = new List<string>();
            foreach (var f in Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal))
            {
                if (f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
                var n = Path.GetFileNameWithoutExtension(f);
                if (n == name) result.Add(f);
                else if (string.Equals(n, name, StringComparison.OrdinalIgnoreCase)) inexact.Add(f);
            }
            result.AddRange(inexact);
            return result;
        }

        static string Ext(string file) { return Path.GetExtension(file).ToLowerInvariant(); }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type systemTypeInstance)
        {
            var type = systemTypeInstance ?? typeof(Object);
            var key = (path ?? "").Replace('\\', '/').Trim('/').ToLowerInvariant();
            if (!s_cache.TryGetValue(key, out var loaded)) s_cache[key] = loaded = new List<Object>();
            loaded.RemoveAll(o => o == null);
            foreach (var o in loaded)
            {
                if (type.IsInstanceOfType(o)) return o;
                if (o is GameObject g && typeof(Component).IsAssignableFrom(type)) return g.GetComponent(type);
            }
            Object result = null;
            try { result = LoadUncached(path, type); }
            catch (Exception e) { Debug.LogException(e); }
            if (result is Component c) result = c.gameObject;
            if (result != null) loaded.Add(result);
            return result is GameObject go && typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : result;
        }

        static Object LoadUncached(string path, Type type)
        {
            var files = FindFiles(path);
            if (files.Count == 0) return null;
            string name = Path.GetFileName((path ?? "").Replace('\\', '/').Trim('/'));

            // prefabs: GameObject or a component of the prefab root
            if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                var prefab = files.FirstOrDefault(f => Ext(f) == ".prefab");
                if (prefab != null)
                {
                    var go = PrefabLoader.LoadFile(prefab, name);
                    if (type == typeof(Object) || type == typeof(GameObject)) return go;
                    return go != null ? go.GetComponent(type) : null;
                }
                if (type != typeof(Object)) return null;
            }

            if (type == typeof(Object) || type == typeof(TextAsset))
            {
                var text = files.FirstOrDefault(f => s_textExt.Contains(Ext(f)));
                if (text != null) return new TextAsset(File.ReadAllBytes(text)) { name = name };
                if (type == typeof(TextAsset)) return null;
            }

            if (type == typeof(Object) || typeof(ScriptableObject).IsAssignableFrom(type))
            {
                var asset = files.FirstOrDefault(f => Ext(f) == ".asset");
                if (asset != null) return AssetJson.LoadScriptableObject(asset, type == typeof(Object) ? null : type, name);
                if (type != typeof(Object)) return null;
            }

            if (type == typeof(Object))
            {
                var f = files[0];
                switch (Ext(f))
                {
                    case ".png": case ".jpg": case ".jpeg": case ".tga": case ".psd": case ".gif": case ".bmp":
                        return Texture2D.FromFile(f, name);
                    case ".wav": case ".mp3": case ".ogg": case ".aif": case ".aiff":
                        return new AudioClip { name = name };
                    case ".ttf": case ".otf": case ".fontsettings":
                        return new Font(name);
                    case ".mat":
                        return new Material((Shader)null) { name = name };
                    default:
                        return null;
                }
            }

            return Placeholder(type, name, files[0]);
        }

        // A blank art object of the asked type (missing art).
        internal static Object Placeholder(Type type, string name, string file = null)
        {
            if (type == typeof(Sprite)) return Sprite.Blank(name, file);
            if (type == typeof(Texture2D) || type == typeof(Texture)) return file != null ? Texture2D.FromFile(file, name) : new Texture2D(2, 2) { name = name };
            if (type == typeof(AudioClip)) return new AudioClip { name = name };
            if (type == typeof(Font)) return new Font(name);
            if (type == typeof(Material)) return new Material((Shader)null) { name = name };
            if (type == typeof(Shader)) return new Shader { name = name };
            if (type == typeof(RuntimeAnimatorController)) return new RuntimeAnimatorController { name = name };
            if (typeof(Object).IsAssignableFrom(type) && !type.IsAbstract && !typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject)
                && type.GetConstructor(Type.EmptyTypes) != null)
            {
                var o = (Object)Activator.CreateInstance(type);
                o.name = name;
                return o;
            }
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }

        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }

        // Every asset directly in the folder root/<path> that loads as the type.
        public static Object[] LoadAll(string path, Type type)
        {
            var result = new List<Object>();
            if (RootPath == null) return result.ToArray();
            var dir = Path.Combine(RootPath, (path ?? "").Replace('\\', '/').Trim('/'));
            if (!Directory.Exists(dir)) return result.ToArray();
            var rel = (path ?? "").Replace('\\', '/').Trim('/');
            foreach (var n in Directory.GetFiles(dir).Where(f => !f.EndsWith(".meta")).Select(Path.GetFileNameWithoutExtension).Distinct().OrderBy(n => n, StringComparer.Ordinal))
            {
                var o = Load(rel.Length > 0 ? rel + "/" + n : n, type);
                if (o != null) result.Add(o);
            }
            return result.ToArray();
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }

        public static void UnloadAsset(Object assetToUnload) { }

        public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var r = new ResourceRequest { asset = Load(path, type) };
            r.Complete();
            return r;
        }
    }

    public partial class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public partial class TextAsset : Object
    {
        readonly byte[] m_bytes;

        public TextAsset() : this("") { }
        public TextAsset(string text) { m_bytes = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { m_bytes = bytes ?? new byte[0]; }

        public byte[] bytes { get { return (byte[])m_bytes.Clone(); } }

        // UTF-8 text; a UTF-8 byte order mark is dropped, as Unity does.
        public string text
        {
            get
            {
                int skip = m_bytes.Length >= 3 && m_bytes[0] == 0xEF && m_bytes[1] == 0xBB && m_bytes[2] == 0xBF ? 3 : 0;
                return System.Text.Encoding.UTF8.GetString(m_bytes, skip, m_bytes.Length - skip);
            }
        }

        public override string ToString() { return text; }
    }
}
