// Stand-in for Jotunn, the modding library: it collects custom items, status effects, pieces and
// translations, and joins the world's start (a postfix on ObjectDB's Awake) to raise its events and
// put what it was given into ObjectDB, ZNetScene, the piece tables and Localization.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace Jotunn
{
    [BepInPlugin("com.jotunn.jotunn", "Jotunn", "2.0.0")]
    public class Main : BaseUnityPlugin
    {
        static bool s_ready;
        internal static bool s_pending;

        void Awake()
        {
            new Harmony("com.jotunn.jotunn").Patch(AccessTools.Method(typeof(ObjectDB), "Awake"), postfix: new HarmonyMethod(typeof(Main), nameof(ObjectDBAwake)));
        }

        /// <summary>Items added after the world started are registered at the end of the frame.</summary>
        void LateUpdate()
        {
            if (s_ready && s_pending) Register();
        }

        static void ObjectDBAwake()
        {
            PrefabManager.RaiseVanillaPrefabsAvailable();
            s_ready = true;
            Register();
        }

        static void Register()
        {
            s_pending = false;
            ItemManager.Instance.Register();
            PieceManager.Instance.Register();
            LocalizationManager.Instance.Register();
            ItemManager.RaiseItemsRegistered();
        }
    }

    public static class Logger
    {
        static readonly BepInEx.Logging.ManualLogSource s_log = BepInEx.Logging.Logger.CreateLogSource("Jotunn");
        public static void LogInfo(object data) => s_log.LogInfo(data);
        public static void LogWarning(object data) => s_log.LogWarning(data);
        public static void LogError(object data) => s_log.LogError(data);
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel { NotEnforced, VersionCheckOnly, EveryoneMustHaveMod, ClientMustHaveMod, ServerMustHaveMod }
    public enum VersionStrictness { None, Major, Minor, Patch }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        public CompatibilityLevel EnforceModOnClients { get; }
        public VersionStrictness EnforceSameVersion { get; }
        public NetworkCompatibilityAttribute(CompatibilityLevel enforceMod, VersionStrictness enforceVersion)
        {
            EnforceModOnClients = enforceMod;
            EnforceSameVersion = enforceVersion;
        }
    }

    public static class AssetUtils
    {
        /// <summary>Loads the bundle embedded in the calling assembly under that resource name.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AssetBundle LoadAssetBundleFromResources(string bundleName)
        {
            var assembly = Assembly.GetCallingAssembly();
            var resource = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(bundleName, StringComparison.Ordinal));
            if (resource == null)
            {
                Logger.LogError($"AssetBundle {bundleName} not found in assembly manifest");
                return null;
            }
            using var stream = assembly.GetManifestResourceStream(resource);
            using var memory = new MemoryStream();
            stream.CopyTo(memory);
            return AssetBundle.LoadFromMemory(memory.ToArray());
        }
    }
}

namespace Jotunn.Configs
{
    public static class CraftingStations
    {
        public static string None => "";
        public static string Workbench => "piece_workbench";
        public static string Cauldron => "piece_cauldron";
    }

    public class RequirementConfig
    {
        public string Item { get; set; }
        public int Amount { get; set; } = 1;
        public int AmountPerLevel { get; set; }
        public bool Recover { get; set; }
        public RequirementConfig() { }
        public RequirementConfig(string item, int amount, int amountPerLevel = 0, bool recover = false)
        {
            Item = item;
            Amount = amount;
            AmountPerLevel = amountPerLevel;
            Recover = recover;
        }
    }

    public class ItemConfig
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public Sprite Icon { get; set; }
        public string CraftingStation { get; set; } = "";
        public string RepairStation { get; set; } = "";
        public int MinStationLevel { get; set; } = 1;
        public int Amount { get; set; } = 1;
        public RequirementConfig[] Requirements { get; set; } = new RequirementConfig[0];

        public void AddRequirement(string item, int amount, int amountPerLevel = 0) =>
            Requirements = Requirements.Append(new RequirementConfig(item, amount, amountPerLevel, true)).ToArray();
    }

    public class PieceConfig
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string PieceTable { get; set; } = "";
        public string Category { get; set; } = "";
        public RequirementConfig[] Requirements { get; set; } = new RequirementConfig[0];
    }
}

namespace Jotunn.Entities
{
    public class CustomItem
    {
        public GameObject ItemPrefab { get; }
        public ItemDrop ItemDrop { get; }
        /// <summary>
        /// Stored but never read here, so mock references inside the prefab stay unresolved;
        /// Jotunn, when this flag is true, swaps them for the game's real objects.
        /// </summary>
        public bool FixReference { get; }
        public ItemConfig Config { get; }
        public CustomItem(GameObject itemPrefab, bool fixReference, ItemConfig itemConfig = null)
        {
            ItemPrefab = itemPrefab;
            ItemDrop = itemPrefab?.GetComponent<ItemDrop>();
            FixReference = fixReference;
            Config = itemConfig;
        }
    }

    public class CustomStatusEffect
    {
        public StatusEffect StatusEffect { get; }
        public bool FixReference { get; }
        public CustomStatusEffect(StatusEffect statusEffect, bool fixReference)
        {
            StatusEffect = statusEffect;
            FixReference = fixReference;
        }
    }

    public class CustomPiece
    {
        public GameObject PiecePrefab { get; }
        public Piece Piece { get; }
        public PieceConfig Config { get; }
        /// <summary>
        /// fixReference is ignored here; Jotunn resolves the piece's mock references when it is
        /// true.
        /// </summary>
        public CustomPiece(GameObject piecePrefab, bool fixReference, PieceConfig pieceConfig)
        {
            PiecePrefab = piecePrefab;
            Piece = piecePrefab.GetComponent<Piece>() ?? piecePrefab.AddComponent<Piece>();
            Config = pieceConfig;
        }
    }

    public class CustomLocalization
    {
        internal readonly List<(string language, string key, string value)> m_words = new List<(string, string, string)>();

        public void AddTranslation(ref string language, Dictionary<string, string> translations)
        {
            foreach (var pair in translations) m_words.Add((language, pair.Key, pair.Value));
            Main.s_pending = true;
        }
    }
}

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        public static event Action OnVanillaPrefabsAvailable;
        internal static void RaiseVanillaPrefabsAvailable() => OnVanillaPrefabsAvailable?.Invoke();
    }

    public class ItemManager
    {
        public static ItemManager Instance { get; } = new ItemManager();
        public static event Action OnItemsRegistered;
        readonly List<CustomItem> m_items = new List<CustomItem>();
        readonly List<CustomStatusEffect> m_statusEffects = new List<CustomStatusEffect>();

        internal static void RaiseItemsRegistered() => OnItemsRegistered?.Invoke();

        public bool AddItem(CustomItem customItem)
        {
            if (customItem?.ItemDrop == null || m_items.Any(i => i.ItemPrefab.name == customItem.ItemPrefab.name))
            {
                Logger.LogWarning($"Custom item {customItem?.ItemPrefab?.name} is not valid or already added");
                return false;
            }
            m_items.Add(customItem);
            Main.s_pending = true;
            return true;
        }

        public bool AddStatusEffect(CustomStatusEffect customStatusEffect)
        {
            if (customStatusEffect?.StatusEffect == null) return false;
            m_statusEffects.Add(customStatusEffect);
            Main.s_pending = true;
            return true;
        }

        /// <summary>Puts the items, their recipes and the status effects into ObjectDB and ZNetScene.</summary>
        internal void Register()
        {
            var db = ObjectDB.instance;
            foreach (var se in m_statusEffects.Where(se => db.GetStatusEffect(se.StatusEffect.NameHash()) == null))
                db.m_StatusEffects.Add(se.StatusEffect);
            var added = m_items.Where(i => db.GetItemPrefab(i.ItemPrefab.name) == null).ToList();
            foreach (var item in added)
            {
                var shared = item.ItemDrop.m_itemData.m_shared;
                if (item.Config?.Name != null) shared.m_name = item.Config.Name;
                if (item.Config?.Description != null) shared.m_description = item.Config.Description;
                if (item.Config?.Icon != null) shared.m_icons = new[] { item.Config.Icon };
                item.ItemDrop.m_itemData.m_dropPrefab = item.ItemPrefab;
                db.m_items.Add(item.ItemPrefab);
                if (ZNetScene.instance != null && !ZNetScene.instance.m_prefabs.Contains(item.ItemPrefab)) ZNetScene.instance.m_prefabs.Add(item.ItemPrefab);
            }
            foreach (var item in added.Where(i => i.Config != null && i.Config.Requirements.Length > 0))
            {
                var recipe = ScriptableObject.CreateInstance<Recipe>();
                recipe.name = "Recipe_" + item.ItemPrefab.name;
                recipe.m_item = item.ItemDrop;
                recipe.m_amount = item.Config.Amount;
                recipe.m_minStationLevel = item.Config.MinStationLevel;
                recipe.m_craftingStation = ZNetScene.instance?.GetPrefab(item.Config.CraftingStation)?.GetComponent<CraftingStation>();
                recipe.m_repairStation = ZNetScene.instance?.GetPrefab(item.Config.RepairStation)?.GetComponent<CraftingStation>();
                recipe.m_resources = PieceManager.Requirements(item.Config.Requirements);
                db.m_recipes.Add(recipe);
            }
        }
    }

    public class PieceManager
    {
        public static PieceManager Instance { get; } = new PieceManager();
        readonly List<CustomPiece> m_pieces = new List<CustomPiece>();

        public bool AddPiece(CustomPiece customPiece)
        {
            // Every piece is kept and true returned, even one whose prefab name was already added,
            // unlike Jotunn, which rejects an invalid or duplicate piece with a warning and
            // returns false.
            m_pieces.Add(customPiece);
            Main.s_pending = true;
            return true;
        }

        internal static Piece.Requirement[] Requirements(RequirementConfig[] configs) =>
            configs.Select(r => new Piece.Requirement
            {
                m_resItem = ObjectDB.instance.GetItemPrefab(r.Item)?.GetComponent<ItemDrop>(),
                m_amount = r.Amount,
                m_amountPerLevel = r.AmountPerLevel,
                m_recover = r.Recover,
            }).ToArray();

        /// <summary>Puts the pieces into ZNetScene and into the piece table of the tool that builds them.</summary>
        internal void Register()
        {
            foreach (var piece in m_pieces.Where(p => ZNetScene.instance != null && !ZNetScene.instance.m_prefabs.Contains(p.PiecePrefab)))
            {
                piece.Piece.m_name = piece.Config.Name;
                piece.Piece.m_description = piece.Config.Description;
                piece.Piece.m_category = piece.Config.Category;
                piece.Piece.m_resources = Requirements(piece.Config.Requirements);
                ZNetScene.instance.m_prefabs.Add(piece.PiecePrefab);
                // The table is found only through the tool item named in PieceTable, so a table's
                // own prefab name such as _HammerPieceTable matches nothing here and the piece
                // silently joins no table; Jotunn accepts either name.
                ObjectDB.instance.GetItemPrefab(piece.Config.PieceTable)?.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces?.m_pieces.Add(piece.PiecePrefab);
            }
        }
    }

    public class LocalizationManager
    {
        public static LocalizationManager Instance { get; } = new LocalizationManager();
        readonly CustomLocalization m_localization = new CustomLocalization();

        public CustomLocalization GetLocalization() => m_localization;

        internal void Register()
        {
            foreach (var (language, key, value) in m_localization.m_words) Localization.instance.AddWord(key, value, language);
        }
    }
}
