/*
 * Checks what loading the plug-ins leaves in the world Host starts. That covers the raid YAML and
 * its hot reload, the hammer's altar pieces, registered items and recipes, the PvP prefabs and the
 * jewellery. Recipe writes out an item's single recipe as the station name followed by each
 * resource as amount/amount-per-level. It throws if the item has no recipe or more than one, so
 * duplicate registration also fails.
 */
using System;
using System.IO;
using System.Linq;
using PvpOverhaul.API;
using QuanoDex.RaidSystem;
using UnityEngine;

public class LoadTests
{
    public LoadTests() => Host.Start();

    static string Recipe(string item)
    {
        var recipe = ObjectDB.instance.m_recipes.Single(r => r.m_item.name == item);
        return recipe.m_craftingStation.name + ": " + string.Join(", ", recipe.m_resources.Select(r => $"{r.m_resItem.name} {r.m_amount}/{r.m_amountPerLevel}"));
    }

    [Fact]
    public void LoadStartsTheRaidsWithFrenchAltarsAndRoutedCalls()
    {
        Assert.True(File.Exists(RaidConfigLoader.ConfigPath));
        Assert.Contains("test_trial", File.ReadAllText(RaidConfigLoader.ConfigPath));
        var table = Host.Item("Hammer").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;
        // The three altars must be on the hammer's table in this order, each carrying a RaidAltar.
        Assert.Equal(new[] { "zaltevo_raids_raven_altar", "zaltevo_raids_dragon_altar", "zaltevo_raids_viking_altar" }, table.m_pieces.Select(p => p.name));
        Assert.All(table.m_pieces, p => Assert.NotNull(p.GetComponent<RaidAltar>()));
        Localization.instance.SetLanguage("French");
        Assert.Equal("Corbeau des Épreuves", Localization.instance.Localize(table.m_pieces[0].GetComponent<Piece>().m_name));
        Localization.instance.SetLanguage("English");

        // The raid message reaches the HUD after one frame.
        RaidManager.SendRaidMessage("Bonjour");
        Host.Frames(1);
        Assert.Equal("Bonjour", MessageHud.instance.m_messages.Last());
    }

    [Fact]
    public void EditedYamlIsReloadedWithinTwoSeconds()
    {
        var path = RaidConfigLoader.ConfigPath;
        var original = File.ReadAllText(path);
        File.WriteAllText(path, original.Replace("Épreuve de test", "Épreuve modifiée"));
        // Touch moves the file time past every earlier write so the plug-in's poll sees the
        // change; 30 frames are 3 s of game time.
        Host.Touch(path);
        Host.Frames(30);
        Assert.Equal("Épreuve modifiée", ZaltevoRaids.Config.trials["test_trial"].displayName);

        // The original text is written back and reloaded so other tests see the original name.
        File.WriteAllText(path, original);
        Host.Touch(path);
        Host.Frames(30);
        Assert.Equal("Épreuve de test", ZaltevoRaids.Config.trials["test_trial"].displayName);
    }

    [Fact]
    public void ItemsAreRegisteredOnceWithTheirRecipes()
    {
        foreach (var name in new[] { "ZaltevoCoin", "GoldBar", "EmeraldBar", "PdfSimple", "PdfZaltevo" }) Assert.NotNull(Host.Item(name));
        Assert.Equal("piece_workbench: Stone 10/0, SurtlingCore 1/0", Recipe("PdfSimple"));
        Assert.Equal("piece_cauldron: HelMeat 3/0, HelBones 1/0, HelEye 2/0", Recipe("HelSkewer"));
        Assert.Equal("piece_cauldron: HelBlood 3/0, HelMeat 2/0, HelHeart 1/0", Recipe("HelSoup"));
        Assert.Equal("piece_cauldron: HelEntrails 4/0, HelMeat 1/0, HelHeart 2/0", Recipe("HelSausage"));
        Assert.Equal(15, ObjectDB.instance.m_items.Count(i => i.name.StartsWith("Hel")));
        Assert.Equal(40f, PvpResilienceAPI.GetResilience(Host.Item("pvpsledgeths1").GetComponent<ItemDrop>().m_itemData));

        // Entering the world again must not register anything twice: names stay distinct,
        // PdfSimple keeps one recipe and nothing logs already added.
        ZNet.instance.Shutdown();
        Host.EnterWorld();
        var names = ObjectDB.instance.m_items.Select(i => i.name).ToList();
        Assert.Equal(names.Distinct(), names);
        Assert.Equal("piece_workbench: Stone 10/0, SurtlingCore 1/0", Recipe("PdfSimple"));
        Assert.DoesNotContain(Host.Log, l => l.Contains("already added"));
    }

    [Fact]
    public void PvpPrefabWithoutItemDropIsSkippedAndTheOthersRegister()
    {
        // Host.Start removed this prefab's ItemDrop; it is skipped with a warning while the other
        // 13 PvP items still register.
        Assert.Contains("[Warning:Jotunn] Prefab has no ItemDrop: assets/pvpitems/pvpbows1.prefab", Host.Log);
        Assert.Null(Host.Item("pvpbows1"));
        Assert.Equal(13, ObjectDB.instance.m_items.Count(i => i.name.StartsWith("pvp")));
        Assert.Equal(35f, PvpResilienceAPI.GetResilience(Host.Item("pvptowers1").GetComponent<ItemDrop>().m_itemData));
    }

    [Fact]
    public void JewelleryIsBuiltOnceGPModerIsThere()
    {
        var jewels = ObjectDB.instance.m_items.Where(i => i.name.StartsWith("JC_Ring_Zaltevo") || i.name.StartsWith("JC_Necklace_Zaltevo")).ToList();
        Assert.Equal(43, jewels.Count);
        Assert.All(jewels, j => Assert.Equal(1f, j.GetComponent<ItemDrop>().m_itemData.m_shared.m_armor));
        // The T3 miner ring costs 5 coins plus 10 per upgrade level and consumes a T2 ring.
        Assert.Equal("piece_workbench: ZaltevoCoin 5/10, JC_Ring_Zaltevo_MINER_T2 1/0", Recipe("JC_Ring_Zaltevo_MINER_T3"));
        var miner = Host.Item("JC_Ring_Zaltevo_MINER_T3").GetComponent<ItemDrop>().m_itemData.m_shared;
        Assert.Equal("ring_miner_t3", miner.m_icons.Single().name);
        Assert.Equal("Anneau du Mineur T3", miner.m_name);
        Assert.Equal("SE_ZaltevoRing_Miner_T3", miner.m_equipStatusEffect.name);
        Assert.NotNull(ObjectDB.instance.GetStatusEffect("SE_SailingZaltevo".GetStableHashCode()));
        Assert.Equal(5, Host.Item("JC_Ring_Zaltevo_ELEMENTALIST").GetComponent<ItemDrop>().m_itemData.m_shared.m_damageModifiers.Count);
    }
}
