/*
 * Loads the Jotunn, Jewelcrafting and PvP Overhaul plug-ins plus every type of the raid assembly,
 * then starts the world. It then prints what they registered in ObjectDB: build pieces, currency
 * items, PvP items with their resilience, recipes, Hel dishes and materials, and Zaltevo jewels.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using Jewelcrafting;
using PvpOverhaul.API;
using QuanoDex.RaidSystem;
using UnityEngine;

static class QuanoDexExample
{
    /// <summary>
    /// Uses the first recipe whose item has exactly this name. A recipe with no crafting station
    /// shows as hand, and a resource with no item shows as ?. Each resource prints its name, amount
    /// and per-level increase, for example Wood 4 (+2/level).
    /// </summary>
    static string Recipe(string item)
    {
        var recipe = ObjectDB.instance.m_recipes.FirstOrDefault(r => r.m_item.name == item);
        if (recipe == null) return "no recipe";
        var station = recipe.m_craftingStation != null ? recipe.m_craftingStation.name : "hand";
        return station + ": " + string.Join(", ", recipe.m_resources.Select(r => $"{r.m_resItem?.name ?? "?"} {r.m_amount} (+{r.m_amountPerLevel}/level)"));
    }

    public static void Run()
    {
        // The host's part: BepInEx loads the installed plug-ins, then the game starts its world.
        Paths.ConfigPath = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
        // All plug-in types go into a single LoadPlugins call, together with every type of the
        // raid assembly.
        Chainloader.LoadPlugins(new[] { typeof(Jotunn.Main), typeof(JewelcraftingPlugin), typeof(PvpOverhaul.PvpOverhaulPlugin) }
            .Concat(typeof(ZaltevoRaids).Assembly.GetTypes()).ToArray());
        Console.WriteLine($"raid YAML: {RaidConfigLoader.ConfigPath}");
        World.Start();
        for (int i = 0; i < 10; i++) EngineLoop.Frame();

        var hammer = ObjectDB.instance.GetItemPrefab("Hammer").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;
        Console.WriteLine("altar pieces: " + string.Join(", ", hammer.m_pieces.Select(p => $"{p.name} ({Localization.instance.Localize(p.GetComponent<Piece>().m_name)})")));
        // Only names whose prefab exists are printed, so a missing coin or bar drops out of the
        // list.
        Console.WriteLine("coin and bars: " + string.Join(", ", new[] { "ZaltevoCoin", "GoldBar", "EmeraldBar" }.Where(n => ObjectDB.instance.GetItemPrefab(n) != null)));
        var pvp = ObjectDB.instance.m_items.Where(i => i.name.StartsWith("pvp")).ToList();
        Console.WriteLine($"{pvp.Count} PvP items: " + string.Join(", ", pvp.Select(i => $"{i.name} {PvpResilienceAPI.GetResilience(i.GetComponent<ItemDrop>().m_itemData)}")));
        Console.WriteLine("PdfSimple: " + Recipe("PdfSimple") + "; PdfZaltevo: " + (ObjectDB.instance.GetItemPrefab("PdfZaltevo") != null ? "registered" : "missing"));
        foreach (var dish in new[] { "HelSkewer", "HelSoup", "HelSausage" }) Console.WriteLine($"{dish}: {Recipe(dish)}");
        // Counts every item whose name starts with Hel and subtracts the three dishes above, which
        // also start with Hel. For example, 9 such items give 6 materials.
        Console.WriteLine($"{ObjectDB.instance.m_items.Count(i => i.name.StartsWith("Hel")) - 3} Hel materials");
        var jewels = ObjectDB.instance.m_items.Where(i => i.name.StartsWith("JC_Ring_Zaltevo") || i.name.StartsWith("JC_Necklace_Zaltevo")).ToList();
        Console.WriteLine($"{jewels.Count} jewels, e.g.:");
        foreach (var name in new[] { "JC_Necklace_Zaltevo_Sailing", "JC_Necklace_Zaltevo_Pvp_S1", "JC_Ring_Zaltevo_MINER_T3" })
        {
            var shared = ObjectDB.instance.GetItemPrefab(name).GetComponent<ItemDrop>().m_itemData.m_shared;
            // The icon and the equip effect use null-conditional access, so a jewel without them
            // prints blanks there.
            Console.WriteLine($"  {name} \"{shared.m_name}\": armour {shared.m_armor}, icon {shared.m_icons.FirstOrDefault()?.name}, effect {shared.m_equipStatusEffect?.name}, {Recipe(name)}");
        }
    }
}
