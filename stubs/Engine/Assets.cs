// Stand-in for UnityEngine's assets and storage: Sprite, Texture2D, Resources, AudioSource, PlayerPrefs and SceneManager.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Stubs;

namespace UnityEngine
{
    public class Texture2D : Object
    {
        public int width { get; }
        public int height { get; }
        /// <summary>
        /// Only the size is kept. Unlike Unity's constructor, this one allocates no pixel data.
        /// </summary>
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        // Reads the size from a PNG's IHDR chunk; null when the bytes are not a PNG.
        internal static Texture2D FromPng(byte[] b)
        {
            if (b == null || b.Length < 24 || b[0] != 0x89 || b[1] != (byte)'P' || b[2] != (byte)'N' || b[3] != (byte)'G') return null;
            int Int(int at) => (b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3];
            return new Texture2D(Int(16), Int(20));
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        /// <summary>
        /// The rect and pivot are ignored and only the texture is kept, whereas a Unity Sprite
        /// keeps them as its rect and pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            // Only sprites load in this stub, read from a PNG file under the world's resources
            // folder. Unity's Resources.Load also loads other asset types, and those give null
            // here.
            if (typeof(T) != typeof(Sprite)) return null;
            var w = World.Require();
            Sprite s;
            lock (w.SpriteCache)
                if (!w.SpriteCache.TryGetValue(path, out s))
                {
                    var file = Path.Combine(w.ResourcesDir, path + ".png");
                    var tex = File.Exists(file) ? Texture2D.FromPng(File.ReadAllBytes(file)) : null;
                    if (tex != null)
                    {
                        tex.name = Path.GetFileNameWithoutExtension(file);
                        s = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                        s.name = tex.name;
                    }
                    w.SpriteCache[path] = s;
                }
            return s as T;
        }
    }

    public class AudioSource : Behaviour
    {
        /// <summary>
        /// The body is empty, so nothing plays, unlike Unity, where Play starts the source's clip.
        /// </summary>
        public void Play() { }
    }

    public static class PlayerPrefs
    {
        // As in Unity, PlayerPrefs may only be used on the main (loop) thread.
        static PlayerPrefsStore Store
        {
            get
            {
                World w = World.Require();
                if (!w.OnLoopThread) throw new InvalidOperationException("PlayerPrefs can only be called from the main thread.");
                return w.Prefs;
            }
        }
        public static float GetFloat(string key, float defaultValue = 0f) => Store.Get(key, defaultValue);
        public static string GetString(string key, string defaultValue = "") => Store.Get(key, defaultValue);
        public static void SetFloat(string key, float value) => Store.Set(key, value);
        public static void SetString(string key, string value) => Store.Set(key, value ?? "");
        public static bool HasKey(string key) => Store.Has(key);
        public static void DeleteKey(string key) => Store.Delete(key);
        public static void Save() => Store.Save();
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => World.Require().LoadScene(sceneName);
    }
}

namespace Stubs
{
    // One device's PlayerPrefs, kept in a text file: one line per key, "type<TAB>key<TAB>value" with \\, \t and \n escaped.
    internal sealed class PlayerPrefsStore
    {
        readonly string file;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal PlayerPrefsStore(string file)
        {
            this.file = file;
            if (file == null || !File.Exists(file)) return;
            foreach (var line in File.ReadAllLines(file))
            {
                var p = line.Split('\t');
                if (p.Length != 3) continue;
                string key = Unescape(p[1]), v = Unescape(p[2]);
                values[key] = p[0] == "f" ? float.Parse(v, CultureInfo.InvariantCulture)
                    : (object)v;
            }
        }

        internal T Get<T>(string key, T fallback) { lock (values) return values.TryGetValue(key, out var v) && v is T t ? t : fallback; }
        internal void Set(string key, object value) { lock (values) values[key] = value; }
        internal bool Has(string key) { lock (values) return values.ContainsKey(key); }
        internal void Delete(string key) { lock (values) values.Remove(key); }

        internal void Save()
        {
            if (file == null) return;
            var sb = new StringBuilder();
            lock (values)
                foreach (var kv in values)
                {
                    var type = kv.Value is float ? "f" : "s";
                    var text = kv.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
                    sb.Append(type).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(text)).Append('\n');
                }
            var dir = Path.GetDirectoryName(Path.GetFullPath(file));
            Directory.CreateDirectory(dir);
            File.WriteAllText(file, sb.ToString());
        }

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

        static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
                char c = s[++i];
                sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return sb.ToString();
        }
    }
}
