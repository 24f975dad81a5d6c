// Stand-in for the Unity engine's physics: colliders, bodies and layers keep state only; nothing
// is simulated, and a raycast hits only what the host has placed.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
    }

    public class Rigidbody : Component { }

    public struct LayerMask
    {
        /// <summary>The project's layer table; a host may name more layers.</summary>
        public static readonly string[] s_layers = new string[32];

        static LayerMask()
        {
            string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "effect", "character", "piece", "terrain", "item", "ghost", "character_trigger", "static_solid", "Default_small", "character_net", "WaterVolume", "vehicle" };
            names.CopyTo(s_layers, 0);
        }

        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? s_layers[layer] ?? "" : "";
        public static int NameToLayer(string layerName) => System.Array.IndexOf(s_layers, layerName);
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames) { var l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
            return mask;
        }
    }
}
