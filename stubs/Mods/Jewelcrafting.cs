// Stand-in for the Jewelcrafting mod: jewellery and gem templates, the gem configuration, gem
// effects whose power comes from the gems socketed in a player's equipped items (the socket state
// is the stand-in's own, set by the host), and the neck and finger slot rules.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;
using YamlDotNet.Serialization;

namespace Jewelcrafting
{
    [BepInPlugin("org.bepinex.plugins.jewelcrafting", "Jewelcrafting", "1.5.0")]
    public class JewelcraftingPlugin : BaseUnityPlugin { }

    [AttributeUsage(AttributeTargets.Field)] public class MultiplicativePercentagePowerAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class InverseMultiplicativePercentagePowerAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class AdditivePowerAttribute : Attribute { }

    public static class API
    {
        static GameObject s_root;
        static readonly ConditionalWeakTable<ItemDrop.ItemData, List<(string gem, int tier)>> s_sockets = new ConditionalWeakTable<ItemDrop.ItemData, List<(string, int)>>();
        internal static readonly HashSet<string> s_necklaces = new HashSet<string>(), s_rings = new HashSet<string>();
        static readonly Dictionary<string, (string[] slots, string gem, float[] power)> s_effects = new Dictionary<string, (string[], string, float[])>();
        public static readonly List<GameObject> Jewelry = new List<GameObject>();
        public static readonly Dictionary<string, List<GameObject>> Gems = new Dictionary<string, List<GameObject>>();
        public static readonly Dictionary<string, Type> EffectTypes = new Dictionary<string, Type>();
        public static event Action OnEffectRecalc;

        public static bool IsLoaded() => Chainloader.PluginInfos.ContainsKey("org.bepinex.plugins.jewelcrafting");

        static GameObject Template(string name, ItemDrop.ItemData.ItemType type)
        {
            if (s_root == null)
            {
                s_root = new GameObject("JewelcraftingTemplates");
                s_root.SetActive(false);
            }
            var go = new GameObject(name);
            go.transform.SetParent(s_root.transform, false);
            go.AddComponent<ZNetView>();
            var shared = go.AddComponent<ItemDrop>().m_itemData.m_shared;
            shared.m_name = "$" + name.ToLowerInvariant();
            shared.m_itemType = type;
            shared.m_icons = new[] { new Sprite { name = name + "_icon" } };
            return go;
        }

        /// <summary>
        /// color is ignored here and colorName only builds the name; Jewelcrafting uses the color
        /// to tint the jewellery it creates.
        /// </summary>
        public static GameObject CreateNecklaceFromTemplate(string colorName, Color color)
        {
            s_necklaces.Add("JC_Necklace_" + colorName);
            return Template("JC_Necklace_" + colorName, ItemDrop.ItemData.ItemType.Utility);
        }

        public static GameObject CreateRingFromTemplate(string colorName, Color color)
        {
            s_rings.Add("JC_Ring_" + colorName);
            return Template("JC_Ring_" + colorName, ItemDrop.ItemData.ItemType.Utility);
        }

        public static void MarkJewelry(GameObject item) => Jewelry.Add(item);

        static GameObject Gem(string kind, string name, ItemDrop.ItemData.ItemType type = ItemDrop.ItemData.ItemType.Material)
        {
            var go = Template($"{kind}_{name}", type);
            if (!Gems.TryGetValue(name, out var list)) Gems[name] = list = new List<GameObject>();
            list.Add(go);
            return go;
        }

        /// <summary>A shard whose mesh "attach/Custom_Color_Mesh" carries a material with _Color and _EmissionColor.</summary>
        public static GameObject AddShardFromTemplate(string name, string colorName, Color color)
        {
            var shard = Gem("Shattered", name);
            var attach = new GameObject("attach");
            attach.transform.SetParent(shard.transform, false);
            var mesh = new GameObject("Custom_Color_Mesh");
            mesh.transform.SetParent(attach.transform, false);
            var material = new Material("_Color", "_EmissionColor") { name = "Shard_" + colorName };
            material.SetColor(Shader.PropertyToID("_Color"), color);
            mesh.AddComponent<MeshRenderer>().sharedMaterial = material;
            return shard;
        }

        public static GameObject AddUncutFromTemplate(string name, string colorName, Material material) => Gem("Uncut", name);
        public static GameObject AddUncutFromTemplate(string name, string colorName, Color color) => Gem("Uncut", name);
        public static void AddUncutGem(GameObject uncut, string colorName, object config) { }
        public static GameObject AddDestructibleFromTemplate(string name, string colorName, Material material) => Gem("Raw", name);
        public static GameObject AddDestructibleFromTemplate(string name, string colorName, Color color) => Gem("Raw", name);
        public static GameObject[] AddTieredGemFromTemplate(string name, string colorName, Material material, Color color) => Tiers(name);
        public static GameObject[] AddTieredGemFromTemplate(string name, string colorName, Color color) => Tiers(name);
        static GameObject[] Tiers(string name) => new[] { "Simple", "Advanced", "Perfect" }.Select(t => Gem(t, name)).ToArray();

        /// <summary>Reads the effects' slots, gem and power per tier; other keys (the gem drops) are kept as they are.</summary>
        public static void AddGemConfig(string yaml)
        {
            var root = new DeserializerBuilder().Build().Deserialize<Dictionary<string, Dictionary<string, object>>>(yaml);
            foreach (var (effect, def) in root)
            {
                if (!def.TryGetValue("gem", out var gem) || !def.TryGetValue("power", out var power)) continue;
                var slots = def["slot"] is List<object> list ? list.Select(o => o.ToString()).ToArray() : new[] { def["slot"].ToString() };
                s_effects[effect] = (slots, gem.ToString(), ((List<object>)power).Select(p => float.Parse(p.ToString(), System.Globalization.CultureInfo.InvariantCulture)).ToArray());
            }
        }

        public static void AddGemEffect<T>(string name, string english = null, string englishDetail = null) where T : struct => EffectTypes[name] = typeof(T);

        /// <summary>Host: sockets gems (family and tier 1 to 3) into an item; the effects are recalculated.</summary>
        public static void SetSockets(ItemDrop.ItemData item, params (string gem, int tier)[] gems)
        {
            s_sockets.AddOrUpdate(item, gems.ToList());
            OnEffectRecalc?.Invoke();
        }

        static string Slot(ItemDrop.ItemData item) => item.m_shared.m_itemType switch
        {
            ItemDrop.ItemData.ItemType.Helmet => "head",
            ItemDrop.ItemData.ItemType.Chest => "chest",
            ItemDrop.ItemData.ItemType.Legs => "legs",
            ItemDrop.ItemData.ItemType.Shoulder => "cloak",
            ItemDrop.ItemData.ItemType.Utility => "utility",
            ItemDrop.ItemData.ItemType.Shield => "shield",
            ItemDrop.ItemData.ItemType.Bow => "bow",
            _ => "weapon",
        };

        /// <summary>The effect's power from the gems in the player's equipped items, combined as T's power field says.</summary>
        public static T GetEffectPower<T>(Player player, string effect) where T : struct
        {
            object result = default(T);
            var field = typeof(T).GetFields().FirstOrDefault();
            if (field == null || !s_effects.TryGetValue(effect, out var def)) return (T)result;
            var powers = player.GetInventory().GetEquippedItems()
                .Where(i => def.slots.Contains(Slot(i)) && s_sockets.TryGetValue(i, out _))
                .SelectMany(i => { s_sockets.TryGetValue(i, out var gems); return gems; })
                .Where(g => g.gem == def.gem && g.tier >= 1 && g.tier <= def.power.Length)
                .Select(g => def.power[g.tier - 1]).ToList();
            float value;
            if (field.GetCustomAttribute<MultiplicativePercentagePowerAttribute>() != null)
                value = (powers.Aggregate(1f, (acc, p) => acc * (1f + p / 100f)) - 1f) * 100f;
            else if (field.GetCustomAttribute<InverseMultiplicativePercentagePowerAttribute>() != null)
                value = (1f - powers.Aggregate(1f, (acc, p) => acc * (1f - p / 100f))) * 100f;
            else
                value = powers.Sum();
            field.SetValue(result, value);
            return (T)result;
        }
    }

    public static class Visual
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsNeckItem(ItemDrop.ItemData item) => item?.m_dropPrefab != null && API.s_necklaces.Contains(item.m_dropPrefab.name);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsFingerItem(ItemDrop.ItemData item) => item?.m_dropPrefab != null && API.s_rings.Contains(item.m_dropPrefab.name);
    }
}
