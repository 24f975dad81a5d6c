/*
 * Loads the plugin assembly with only the Jotunn and PvP plugins beside it, in a fresh temporary
 * config folder. The test checks that Awake still writes the raid config file and registers its
 * Harmony patch on VisEquipment.AttachItem.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using QuanoDex.RaidSystem;

/// <summary>QuanoDex installed with its hard dependencies only: none of the optional mods is there.</summary>
public class LoadAloneTests
{
    [Fact]
    public void AwakeRunsThroughWithoutJewelcrafting()
    {
        // A new GUID folder guarantees no config file exists before loading.
        Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "quanodex-" + Guid.NewGuid());
        Chainloader.LoadPlugins(new[] { typeof(Jotunn.Main), typeof(PvpOverhaul.PvpOverhaulPlugin) }
            .Concat(typeof(ZaltevoRaids).Assembly.GetTypes()).ToArray());

        Assert.True(File.Exists(RaidConfigLoader.ConfigPath));
        Assert.Contains("quanodex.reaperspear.rotation", Harmony.GetPatchInfo(AccessTools.Method(typeof(VisEquipment), "AttachItem")).Owners);
    }
}
