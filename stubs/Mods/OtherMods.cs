// Stand-ins for the other mods that QuanoDex talks to: PvpOverhaul's resilience, SwimmingReworked's
// swim speed and ComfortTweaks' gem effects and animation speeds.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;

namespace PvpOverhaul
{
    [BepInPlugin("elmevel.pvpoverhaul", "PvpOverhaul", "1.0.0")]
    public class PvpOverhaulPlugin : BaseUnityPlugin { }
}

namespace PvpOverhaul.API
{
    public static class PvpResilienceAPI
    {
        const string c_key = "PvpOverhaul.Resilience";
        /// <summary>The resilience last pushed for the local player.</summary>
        public static float SyncedResilience { get; private set; }

        public static void SetResilience(ItemDrop.ItemData item, float resilience) =>
            item.m_customData[c_key] = resilience.ToString(System.Globalization.CultureInfo.InvariantCulture);

        public static float GetResilience(ItemDrop.ItemData item) =>
            item.m_customData.TryGetValue(c_key, out var text) ? float.Parse(text, System.Globalization.CultureInfo.InvariantCulture) : 0f;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static float GetLocalEquippedResilience(Player player) =>
            player == null ? 0f : player.GetInventory().GetEquippedItems().Sum(GetResilience);

        public static void SyncLocalPlayerResilienceDelayed(Player player) => SyncedResilience = GetLocalEquippedResilience(player);
    }
}

namespace SwimmingReworked
{
    [BepInPlugin("elmevel.SwimmingReworked", "SwimmingReworked", "1.0.0")]
    public class SwimmingReworkedPlugin : BaseUnityPlugin { }

    public static class SwimAPI
    {
        /// <summary>SwimmingReworked's own multiplier for other mods' swim speed.</summary>
        public static float ExternalMultiplier = 1f;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static float GetExternalSwimSpeedMultiplier(Player player) => ExternalMultiplier;
    }
}

namespace ComfortTweaks
{
    [BepInPlugin("xyz.alcan.comfortcalc", "ComfortTweaks", "1.0.0")]
    public class ComfortTweaks : BaseUnityPlugin
    {
        public static ConfigEntry<bool> isEnabled;

        void Awake()
        {
            isEnabled = Config.Bind("General", "Enabled", true, "Enables the mod");
            Jewelcrafting.API.AddGemEffect<gems.Overexertion.Config>("Overexertion");
            Jewelcrafting.API.AddGemConfig("Overexertion:\n  slot: chest\n  gem: Amber\n  power: [1, 2, 3]\n");
        }
    }
}

namespace ComfortTweaks.gems
{
    public static class Overexertion
    {
        public struct Config
        {
            [Jewelcrafting.AdditivePower] public float Penalty;
        }
    }
}

/// <summary>ComfortTweaks' animation speeds: handlers by priority change a character's speed.</summary>
public static class AnimationSpeedManager
{
    public delegate double Handler(Character character, double speed);
    static readonly List<(Handler handler, int priority)> s_handlers = new List<(Handler, int)>();

    public static void Add(Handler handler, int priority = 400) => s_handlers.Add((handler, priority));

    /// <summary>The speed of the character's animation once every handler, lowest priority first, has run.</summary>
    public static double GetSpeed(Character character, double speed) =>
        s_handlers.OrderBy(h => h.priority).Aggregate(speed, (s, h) => h.handler(character, s));
}
