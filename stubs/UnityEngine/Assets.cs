// Stand-in for the Unity engine's assets: asset bundles read from a plain-text listing, sprites,
// materials, renderers, fonts, input, randomness and raycasts. Pictures and sounds are blank
// placeholders; nothing is drawn or played aloud.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class Sprite : Object { }
    public class Font : Object { }
    public class Mesh : Object { }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
        public static int PropertyToID(string name)
        {
            if (!s_ids.TryGetValue(name, out var id)) s_ids[name] = id = s_ids.Count + 1;
            return id;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<int, Color> m_colors;
        readonly HashSet<string> m_keywords;

        /// <summary>A material whose shader has the named colour properties.</summary>
        public Material(params string[] colorProperties)
        {
            m_colors = colorProperties.ToDictionary(Shader.PropertyToID, _ => Color.white);
            m_keywords = new HashSet<string>();
        }
        public Material(Material source)
        {
            m_colors = new Dictionary<int, Color>(source.m_colors);
            m_keywords = new HashSet<string>(source.m_keywords);
            name = source.name;
        }
        public bool HasProperty(int nameID) => m_colors.ContainsKey(nameID);
        public void SetColor(int nameID, Color value) { if (HasProperty(nameID)) m_colors[nameID] = value; }
        public Color GetColor(int nameID) => m_colors.TryGetValue(nameID, out var c) ? c : Color.black;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public void EnableKeyword(string keyword) => m_keywords.Add(keyword);
        public bool IsKeywordEnabled(string keyword) => m_keywords.Contains(keyword);
    }

    public class Renderer : Component
    {
        public Material sharedMaterial { get; set; }
    }

    public class MeshRenderer : Renderer { }

    public static class Resources
    {
        /// <summary>
        /// Each call makes a new empty object named after the path, whereas Unity hands back the
        /// engine's own built-in asset.
        /// </summary>
        public static T GetBuiltinResource<T>(string path) where T : Object, new() => new T { name = path };
    }

    /// <summary>
    /// An asset bundle read from its plain-text listing: one line per asset or child object,
    /// "path | name | types". A GameObject's types are its components; a path below another
    /// path is a child object.
    /// </summary>
    public class AssetBundle : Object
    {
        readonly Dictionary<string, Object> m_assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static GameObject s_root;

        /// <summary>
        /// Loading the same listing twice gives a second, separate bundle here. Unity refuses a
        /// bundle whose contents are already loaded and returns null.
        /// </summary>
        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            if (s_root == null)
            {
                s_root = new GameObject("AssetBundles");
                s_root.SetActive(false);
            }
            var bundle = new AssetBundle();
            var objects = new Dictionary<string, GameObject>();
            foreach (var raw in Encoding.UTF8.GetString(binary).Split('\n'))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                var parts = line.Split('|').Select(p => p.Trim()).ToArray();
                var types = parts.Length > 2 && parts[2].Length > 0 ? parts[2].Split(',').Select(t => FindType(t.Trim())).ToArray() : new Type[0];
                if (types.Length == 1 && !typeof(Component).IsAssignableFrom(types[0]))
                {
                    var asset = typeof(ScriptableObject).IsAssignableFrom(types[0]) ? ScriptableObject.CreateInstance(types[0]) : (Object)Activator.CreateInstance(types[0], true);
                    asset.name = parts[1];
                    bundle.m_assets[parts[0]] = asset;
                    continue;
                }
                var go = new GameObject(parts[1], types);
                var slash = parts[0].LastIndexOf('/');
                if (slash > 0 && objects.TryGetValue(parts[0].Substring(0, slash), out var parent)) go.transform.SetParent(parent.transform, false);
                else { go.transform.SetParent(s_root.transform, false); bundle.m_assets[parts[0]] = go; }
                objects[parts[0]] = go;
            }
            return bundle;
        }

        static Type FindType(string name) =>
            AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch { return new Type[0]; } })
                .FirstOrDefault(t => t.Name == name && typeof(Object).IsAssignableFrom(t)) ?? throw new InvalidDataException("Unknown asset type " + name);

        public T LoadAsset<T>(string name) where T : Object => m_assets.TryGetValue(name, out var asset) ? asset as T : null;
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>();
        public static bool GetKey(KeyCode key) => s_keys.Contains(key);
        /// <summary>Host: holds a key down or lets it go.</summary>
        public static void SetKey(KeyCode key, bool down) { if (down) s_keys.Add(key); else s_keys.Remove(key); }
    }

    public static class Random
    {
        /// <summary>
        /// The fixed seed of 1 repeats the same sequence on every run, while Unity seeds its
        /// generator from an arbitrary value at startup. Here value never reaches 1 and a float
        /// Range never reaches max, though Unity's ranges include both ends.
        /// </summary>
        static readonly System.Random s_random = new System.Random(1);
        public static float value => (float)s_random.NextDouble();
        public static float Range(float min, float max) => min + (max - min) * value;
        public static int Range(int min, int max) => max <= min ? min : s_random.Next(min, max);
        public static Vector2 insideUnitCircle
        {
            get
            {
                var angle = value * 2f * Mathf.PI;
                var r = Mathf.Sqrt(value);
                return new Vector2(Mathf.Cos(angle) * r, Mathf.Sin(angle) * r);
            }
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public Collider collider;
    }

    public static class Physics
    {
        /// <summary>Nothing is simulated, so a ray hits nothing.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            return false;
        }
    }
}
