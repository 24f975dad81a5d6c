// Stand-in for the game's world: one call starts a small single-process world (a server whose only
// player is this process) with the content that the project names.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class World
{
    /// <summary>Parent of the prefabs: inactive, so templates never wake.</summary>
    public static GameObject PrefabRoot { get; private set; }

    static readonly List<GameObject> s_roots = new List<GameObject>();

    public static void Start()
    {
        // A world started again replaces the last one, as loading the game's scene does: its network
        // instances (the player leaving among them) and its objects go; the ZDOs stay.
        ZNetScene.instance?.DestroyInstances();
        // Only these three creatures are set up, and each prefab carries just a network view and a
        // Character with a name and health, far fewer components than the game's creature prefabs.
        foreach (var root in s_roots) UnityEngine.Object.DestroyImmediate(root);
        s_roots.Clear();
        PrefabRoot = new GameObject("Prefabs");
        PrefabRoot.SetActive(false);
        new GameObject("_ZNet", typeof(ZNet));
        new ZoneSystem();
        var scene = new GameObject("_NetScene", typeof(ZNetScene)).GetComponent<ZNetScene>();
        var words = Localization.instance;
        words.AddWord("KEY_Use", "E");

        foreach (var (name, word, health) in new[] { ("Boar", "Boar", 10f), ("Neck", "Neck", 5f), ("Greydwarf", "Greydwarf", 40f) })
        {
            var creature = Prefab(name, typeof(ZNetView), typeof(Character)).GetComponent<Character>();
            creature.m_name = "$enemy_" + name.ToLowerInvariant();
            creature.m_health = health;
            words.AddWord("enemy_" + name.ToLowerInvariant(), word);
            scene.m_prefabs.Add(creature.gameObject);
        }
        var player = Prefab("Player", typeof(ZNetView), typeof(Player), typeof(VisEquipment));
        var hand = new GameObject("RightHand_Attach");
        hand.transform.SetParent(player.transform, false);
        player.GetComponent<VisEquipment>().m_rightHand = hand.transform;
        scene.m_prefabs.Add(player);
        foreach (var (name, word) in new[] { ("piece_workbench", "Workbench"), ("piece_cauldron", "Cauldron") })
        {
            var station = Prefab(name, typeof(CraftingStation));
            station.GetComponent<CraftingStation>().m_name = "$" + name;
            scene.m_prefabs.Add(station);
            words.AddWord(name, word);
        }

        var dbObject = new GameObject("_ObjectDB");
        dbObject.SetActive(false);
        var db = dbObject.AddComponent<ObjectDB>();
        var material = ItemDrop.ItemData.ItemType.Material;
        // ObjectDB gets only these six items and the two status effects below, not the game's full
        // item and status-effect lists.
        foreach (var (name, word, type, stack) in new[]
        {
            ("Coins", "Coins", material, 999), ("TrophyBoar", "Boar trophy", ItemDrop.ItemData.ItemType.Trophy, 20),
            ("Stone", "Stone", material, 50), ("SurtlingCore", "Surtling core", material, 20),
            ("SwordCheat", "Cheat sword", ItemDrop.ItemData.ItemType.OneHandedWeapon, 1), ("Hammer", "Hammer", ItemDrop.ItemData.ItemType.Tool, 1),
        })
        {
            var item = Prefab(name, typeof(ItemDrop), typeof(ZNetView)).GetComponent<ItemDrop>();
            var key = "item_" + name.ToLowerInvariant();
            item.m_itemData.m_shared.m_name = "$" + key;
            item.m_itemData.m_shared.m_itemType = type;
            item.m_itemData.m_shared.m_maxStackSize = stack;
            item.m_itemData.m_dropPrefab = item.gameObject;
            words.AddWord(key, word);
            db.m_items.Add(item.gameObject);
            scene.m_prefabs.Add(item.gameObject);
        }
        db.GetItemPrefab("Hammer").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces = Prefab("_HammerPieceTable", typeof(PieceTable)).GetComponent<PieceTable>();
        foreach (var name in new[] { "GP_Moder", "Rested" })
        {
            var se = ScriptableObject.CreateInstance<StatusEffect>();
            se.name = name;
            se.m_name = "$se_" + name.ToLowerInvariant();
            db.m_StatusEffects.Add(se);
        }
        dbObject.SetActive(true);

        var game = new GameObject("_GameMain", typeof(Game), typeof(MessageHud));
        var gui = new GameObject("GUI", typeof(RectTransform), typeof(Canvas));
        s_roots.AddRange(new[] { PrefabRoot, ZNet.instance.gameObject, scene.gameObject, dbObject, game, gui });
        new GameObject("hud", typeof(RectTransform), typeof(Hud)).transform.SetParent(gui.transform, false);
        new GameObject("Inventory_screen", typeof(RectTransform), typeof(InventoryGui)).transform.SetParent(gui.transform, false);
    }

    /// <summary>A template object under the prefab root, with the components given.</summary>
    public static GameObject Prefab(string name, params Type[] components)
    {
        var prefab = new GameObject(name);
        prefab.transform.SetParent(PrefabRoot.transform, false);
        foreach (var component in components) prefab.AddComponent(component);
        return prefab;
    }
}
