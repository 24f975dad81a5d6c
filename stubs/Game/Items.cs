// Stand-in for the game's items, inventories, recipes, pieces and the object database.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;

public static class StringExtensionMethods
{
    /// <summary>A hash of the text that is the same in every run.</summary>
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            int hash1 = 5381, hash2 = hash1;
            for (int i = 0; i < str.Length; i += 2)
            {
                hash1 = ((hash1 << 5) + hash1) ^ str[i];
                if (i + 1 < str.Length) hash2 = ((hash2 << 5) + hash2) ^ str[i + 1];
            }
            return hash1 + hash2 * 1566083941;
        }
    }
}

public static class Utils
{
    public static string GetPrefabName(GameObject gameObject) => GetPrefabName(gameObject.name);
    public static string GetPrefabName(string name)
    {
        var cut = name.IndexOf("(Clone)", StringComparison.Ordinal);
        return (cut >= 0 ? name.Substring(0, cut) : name).Trim();
    }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    void Awake()
    {
        if (m_itemData.m_dropPrefab == null) m_itemData.m_dropPrefab = ObjectDB.instance?.GetItemPrefab(Utils.GetPrefabName(gameObject));
    }

    [Serializable]
    public class ItemData
    {
        public enum ItemType { None, Material, Consumable, OneHandedWeapon, Bow, Shield, Helmet, Chest, Ammo = 9, Customization, Legs, Hands, Trophy, TwoHandedWeapon, Torch, Misc, Shoulder, Utility, Tool, AttachAtgeir, Fish, TwoHandedWeaponLeft, AmmoNonEquipable, Trinket }

        public int m_stack = 1;
        public int m_quality = 1;
        public int m_variant;
        public bool m_equipped;
        public GameObject m_dropPrefab;
        public Dictionary<string, string> m_customData = new Dictionary<string, string>();
        public SharedData m_shared = new SharedData();

        public ItemData Clone()
        {
            var copy = (ItemData)MemberwiseClone();
            copy.m_customData = new Dictionary<string, string>(m_customData);
            return copy;
        }

        public bool IsEquipable() => m_shared.m_itemType switch
        {
            ItemType.None or ItemType.Material or ItemType.Consumable or ItemType.Trophy or ItemType.Misc or ItemType.Fish or ItemType.AmmoNonEquipable => false,
            _ => true,
        };

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetTooltip(int stackOverride = -1) => GetTooltip(m_quality, false, stackOverride);

        /// <summary>The item's description, then its stack and its armour at that quality.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetTooltip(int qualityLevel, bool crafting, int stackOverride)
        {
            var text = new StringBuilder(Localization.instance.Localize(m_shared.m_description));
            if (m_shared.m_maxStackSize > 1) text.Append($"\nStack: {(stackOverride >= 0 ? stackOverride : m_stack)}/{m_shared.m_maxStackSize}");
            if (m_shared.m_armor > 0f) text.Append($"\nArmor: {m_shared.m_armor + Math.Max(0, qualityLevel - 1) * m_shared.m_armorPerLevel}");
            return text.ToString();
        }

        [Serializable]
        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public Sprite[] m_icons = new Sprite[0];
            public ItemType m_itemType = ItemType.Misc;
            public int m_maxStackSize = 1;
            public float m_weight = 1f;
            public bool m_teleportable = true;
            public float m_armor;
            public float m_armorPerLevel;
            public StatusEffect m_equipStatusEffect;
            public List<HitData.DamageModPair> m_damageModifiers = new List<HitData.DamageModPair>();
            public PieceTable m_buildPieces;
        }
    }
}

public class Inventory
{
    readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    readonly string m_name;
    readonly int m_width, m_height;

    /// <summary>
    /// The background sprite is ignored in this stub, unlike the game's inventory, which keeps it
    /// for its panel.
    /// </summary>
    public Inventory(string name, Sprite bkg, int w, int h)
    {
        m_name = name;
        m_width = w;
        m_height = h;
    }

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
    public List<ItemDrop.ItemData> GetEquippedItems() => m_inventory.Where(i => i.m_equipped).ToList();
    public bool ContainsItem(ItemDrop.ItemData item) => m_inventory.Contains(item);
    public int CountItems(string name) => m_inventory.Where(i => i.m_dropPrefab != null && i.m_dropPrefab.name == name).Sum(i => i.m_stack);
    public bool IsTeleportable() => m_inventory.All(i => i.m_shared.m_teleportable);

    /// <summary>Adds a stack of the named item, filling stacks already there first; null when it does not fit.</summary>
    public ItemDrop.ItemData AddItem(string name, int stack, int quality, int variant, long crafterID, string crafterName, bool pickedUp = false)
    {
        // crafterID, crafterName and pickedUp are ignored in this stub; the game records the
        // crafter's ID and name on the new item.
        var prefab = ObjectDB.instance?.GetItemPrefab(name);
        var template = prefab?.GetComponent<ItemDrop>();
        if (template == null) return null;
        var item = template.m_itemData.Clone();
        item.m_dropPrefab = prefab;
        item.m_stack = stack;
        item.m_quality = quality;
        item.m_variant = variant;
        return AddItem(item) ? item : null;
    }

    /// <summary>
    /// Stacks get no grid slot in this stub; the game's inventory places each stack at a grid
    /// position.
    /// </summary>
    public bool AddItem(ItemDrop.ItemData item)
    {
        var max = Math.Max(1, item.m_shared.m_maxStackSize);
        var stacks = m_inventory.Where(i => i.m_dropPrefab == item.m_dropPrefab && i.m_quality == item.m_quality && i.m_stack < max).ToList();
        var room = stacks.Sum(i => max - i.m_stack) + (m_width * m_height - m_inventory.Count) * max;
        if (room < item.m_stack) return false;
        var left = item.m_stack;
        foreach (var s in stacks)
        {
            var take = Math.Min(max - s.m_stack, left);
            s.m_stack += take;
            left -= take;
        }
        while (left > 0)
        {
            var part = left == item.m_stack && left <= max ? item : item.Clone();
            part.m_stack = Math.Min(max, left);
            left -= part.m_stack;
            m_inventory.Add(part);
        }
        return true;
    }

    public bool RemoveItem(ItemDrop.ItemData item) => m_inventory.Remove(item);

    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (!m_inventory.Contains(item)) return false;
        item.m_stack -= amount;
        if (item.m_stack <= 0) m_inventory.Remove(item);
        return true;
    }
}

public class CraftingStation : MonoBehaviour
{
    public string m_name = "";
}

public class Piece : MonoBehaviour
{
    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel = 1;
        public bool m_recover = true;
    }

    public string m_name = "";
    public string m_description = "";
    public string m_category = "Misc";
    public Requirement[] m_resources = new Requirement[0];
}

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
}

public class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public bool m_enabled = true;
    public CraftingStation m_craftingStation;
    public CraftingStation m_repairStation;
    public int m_minStationLevel = 1;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();
    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
    }

    public GameObject GetItemPrefab(string name) => m_items.FirstOrDefault(i => i && i.name == name);
    public GameObject GetItemPrefab(int hash) => m_items.FirstOrDefault(i => i && i.name.GetStableHashCode() == hash);
    public StatusEffect GetStatusEffect(int nameHash) => m_StatusEffects.FirstOrDefault(se => se && se.NameHash() == nameHash);
}

public class VisEquipment : MonoBehaviour
{
    public Transform m_rightHand;

    /// <summary>Puts a copy of the item's prefab on the joint.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public GameObject AttachItem(int itemHash, int variant, Transform joint, bool enableEquipEffects = true, bool backAttach = false)
    {
        // variant, enableEquipEffects and backAttach are ignored in this stub; the game applies
        // the item's variant and uses them to choose the attach point and equip effects.
        var prefab = ObjectDB.instance?.GetItemPrefab(itemHash);
        if (prefab == null) return null;
        var attach = prefab.transform.Find("attach")?.gameObject ?? prefab;
        var item = Instantiate(attach);
        item.transform.SetParent(joint, false);
        item.transform.localPosition = Vector3.zero;
        item.transform.localRotation = Quaternion.identity;
        return item;
    }
}
