/*
 * Loads the health-bar plug-in through the BepInEx chainloader, each time against a fresh
 * temporary config folder. It then checks the config file the plug-in writes, the messages it
 * logs, and the hover name it gives a boar at 37.26 of 50 health. Before every test the
 * constructor undoes Harmony patches, clears the loaded plug-in records and points the config path
 * at a new folder. Load must then be called once, because it also ends log capture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using HarmonyLib;
using Health_Bar_Plus;
using UnityEngine;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class HealthBarPlusTests : ILogListener
{
    readonly List<string> m_log = new List<string>();
    readonly string m_cfg;

    public HealthBarPlusTests()
    {
        // Drops patches left by an earlier test's load, so a disabled mod really leaves the game's
        // own hover text.
        new Harmony("tests").UnpatchAll(HealthBarPlus.PluginGuid);
        Chainloader.PluginInfos.Clear();
        // A new folder per test means no config file exists until Load writes one or the plug-in
        // creates its defaults.
        Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "hbp-" + Guid.NewGuid());
        m_cfg = Path.Combine(Paths.ConfigPath, "com.velsatra.health_bar_plus.cfg");
        BepInEx.Logging.Logger.Listeners.Add(this);
        if (ZNetScene.instance == null) World.Start();
    }

    public void LogEvent(object sender, LogEventArgs e) => m_log.Add(e.ToString());

    void Load(string cfg = null)
    {
        // A given text is written before loading so the plug-in reads it rather than creating
        // defaults.
        if (cfg != null)
        {
            Directory.CreateDirectory(Paths.ConfigPath);
            File.WriteAllText(m_cfg, cfg);
        }
        Chainloader.LoadPlugins(typeof(HealthBarPlus).Assembly);
        // Capture stops here, so m_log holds only what loading logged; the version test adds the
        // listener back for the frames it runs.
        BepInEx.Logging.Logger.Listeners.Remove(this);
    }

    static string Hover()
    {
        var boar = UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab("Boar")).GetComponent<Character>();
        // m_health is the maximum, so the boar stands at 37.26 of 50, shown with one decimal as
        // 37.3/50.
        boar.m_health = 50f;
        boar.SetHealth(37.26f);
        return boar.GetHoverName();
    }

    [Fact]
    public void FirstLoadWritesDefaultsAndShowsHealth()
    {
        Load();
        var cfg = File.ReadAllText(m_cfg);
        Assert.Contains("[General]", cfg);
        Assert.Contains("## Description : Enable / disable the mod", cfg);
        Assert.Contains("enable = true", cfg);
        Assert.Contains("lifeInPercentage = false", cfg);
        Assert.Contains("NexusID = 46", cfg);
        Assert.Contains("[Debug]", cfg);
        Assert.Contains("[Info:Health Bar Plus] Succesfully loaded Health Bar Plus 1.1.3", m_log);
        Assert.Equal("Boar - 37.3/50", Hover());
    }

    [Fact]
    public void PercentageAndNexusIdPutBack()
    {
        Load("[General]\nlifeInPercentage = true\nNexusID = 7\n");
        Assert.Equal("Boar - 74.6%", Hover());
        Assert.Contains("[Warning:Health Bar Plus] Config \"nexusID\" was resseted to default : 46 (before 7)", m_log);
        Assert.Contains("NexusID = 46", File.ReadAllText(m_cfg));
        Assert.Contains("lifeInPercentage = true", File.ReadAllText(m_cfg));
    }

    [Fact]
    public void DisabledModLeavesTheGamesHoverText()
    {
        Load("[General]\nenable = false\n[Debug]\ndebug = true\n");
        Assert.Contains("[Warning:Health Bar Plus] [DEBUG] Mod disable, patch skipped.", m_log);
        Assert.Contains("[Warning:Health Bar Plus] [DEBUG] Configuration.initConfiguration : enable = False", m_log);
        Assert.Equal("Boar", Hover());
    }

    [Fact]
    public void OtherGameVersionLogsTwoErrors()
    {
        Load();
        BepInEx.Logging.Logger.Listeners.Add(this);
        // The first menu sees a different game version and logs both errors; the second, at the
        // version the plug-in expects, must add none, so the count stays 2.
        FejdStartup.GameVersion = "0.150.2";
        new GameObject("Menu", typeof(FejdStartup));
        EngineLoop.Frame();
        FejdStartup.GameVersion = "0.146.11";
        new GameObject("Menu", typeof(FejdStartup));
        EngineLoop.Frame();
        BepInEx.Logging.Logger.Listeners.Remove(this);

        var errors = m_log.FindAll(l => l.StartsWith("[Error"));
        Assert.Equal(2, errors.Count);
        Assert.EndsWith(" v0.146.11 and the game version is 0.150.2", errors[0]);
        Assert.Equal("[Error:Health Bar Plus] It may not work correctly, wait for the plugin update if so !", errors[1]);
    }
}
