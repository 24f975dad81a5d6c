/*
 * Loads the HealthBarPlus plug-in, opens the game's start screen and world, and prints a boar's
 * hover text after its health has been changed.
 */
using System;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using Health_Bar_Plus;
using UnityEngine;

static class HealthBarPlusExample
{
    public static void Run()
    {
        // The host's part: BepInEx loads the plug-in, then the game opens its menu and world.
        Paths.ConfigPath = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
        Chainloader.LoadPlugins(typeof(HealthBarPlus).Assembly);
        Console.WriteLine($"config: {Path.Combine(Paths.ConfigPath, HealthBarPlus.PluginGuid + ".cfg")}");

        FejdStartup.GameVersion = "0.220.5";
        new GameObject("FejdStartup", typeof(FejdStartup));
        EngineLoop.Frame();

        World.Start();
        var boar = UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab("Boar")).GetComponent<Character>();
        // m_health is set to 50 before SetHealth(37.26), which gives the hover text a fractional
        // value to print.
        boar.m_health = 50f;
        boar.SetHealth(37.26f);
        Console.WriteLine($"hover text: {boar.GetHoverName()}");
    }
}
