using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using QuanoDex.RaidSystem;
using UnityEngine;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Does the host's part once for every test: BepInEx loads the installed plug-ins, the world starts, the player spawns.</summary>
static class Host
{
    public static readonly List<string> Log = new List<string>();
    static bool s_started;

    class Listener : ILogListener
    {
        public void LogEvent(object sender, LogEventArgs e) => Log.Add(e.ToString());
    }

    public static Player Player => Player.m_localPlayer;

    public static void Start()
    {
        if (s_started) return;
        s_started = true;
        Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "quanodex-" + Guid.NewGuid());
        BepInEx.Logging.Logger.Listeners.Add(new Listener());
        Application.logMessageReceived += (message, _, type) => Log.Add($"[{type}] {message}");
        Chainloader.LoadPlugins(new[] { typeof(Jotunn.Main), typeof(Jewelcrafting.JewelcraftingPlugin), typeof(PvpOverhaul.PvpOverhaulPlugin),
                typeof(SwimmingReworked.SwimmingReworkedPlugin), typeof(ComfortTweaks.ComfortTweaks), typeof(Professions.Professions) }
            .Concat(typeof(ZaltevoRaids).Assembly.GetTypes()).ToArray());
        // One PvP prefab lost its ItemDrop, as a broken bundle would have it.
        UnityEngine.Object.DestroyImmediate(ZaltevoRaids.Bundle.LoadAsset<GameObject>("assets/pvpitems/pvpbows1.prefab").GetComponent<ItemDrop>());
        EnterWorld();
    }

    /// <summary>The world starts and the player spawns in it.</summary>
    public static void EnterWorld()
    {
        World.Start();
        Frames(10);
        Game.instance.SpawnPlayer(new Vector3(0, 0, 0));
        Frames(2);
    }

    /// <summary>The local player dies and the game spawns a new one.</summary>
    public static Player Respawn()
    {
        var hit = new HitData();
        hit.m_damage.m_damage = 100000f;
        Player.Damage(hit);
        Frames(1);
        Game.instance.SpawnPlayer(Vector3.zero);
        Frames(2);
        return Player;
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++) EngineLoop.Frame(0.1f);
    }

    static DateTime s_lastWrite = DateTime.UtcNow.AddHours(1);

    /// <summary>Marks a file as written after every earlier edit, so the plug-in's poll sees it.</summary>
    public static void Touch(string path) => File.SetLastWriteTimeUtc(path, s_lastWrite = s_lastWrite.AddMinutes(1));

    public static GameObject Item(string name) => ObjectDB.instance.GetItemPrefab(name);
}
