/*
 * Adds custom items to the game from one embedded asset bundle, using BepInEx and Jotunn: a coin
 * and two bars, Hel quest food and materials, PvP gear with resilience values, and
 * Jewelcrafting-based necklaces and five-tier ring series whose bonuses are custom StatusEffect
 * subclasses. Awake loads the bundle first and then subscribes to Jotunn's vanilla-prefab event,
 * whose handlers read the static bundle to build and register items, while the jewelry waits in a
 * coroutine until ObjectDB is populated. Some bonus values stored on the effects are not applied
 * by the effects themselves but by Harmony postfixes on the player's food totals and body armour,
 * which find the effects among the player's active status effects. Every Zaltevo jewelry piece is
 * recognised by the prefab name prefixes JC_Ring_Zaltevo and JC_Necklace_Zaltevo, and a second
 * coroutine reloads the raid YAML config whenever its file gets a newer write time.
 */
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using QuanoDex.RaidSystem;

namespace QuanoDex
{
    /// <summary>
    /// Jotunn and the PvP overhaul plugin are hard dependencies, because this code calls their APIs
    /// unconditionally, while Jewelcrafting, professions, swimming and comfort plugins are soft;
    /// the network attribute requires every client to run this mod with matching major and minor
    /// version.
    /// </summary>
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency("com.jotunn.jotunn", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("org.bepinex.plugins.jewelcrafting", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("org.bepinex.plugins.professions", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("elmevel.SwimmingReworked", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("elmevel.pvpoverhaul", BepInDependency.DependencyFlags.HardDependency)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    [BepInDependency("xyz.alcan.comfortcalc", BepInDependency.DependencyFlags.SoftDependency)]
    internal class QuanoDex : BaseUnityPlugin
    {
        /// <summary>
        /// The GUID also serves as the Harmony ID for PatchAll in Awake, which is distinct from the
        /// separate ID used for the reaper spear patch.
        /// </summary>
        public const string PluginGUID = "elmevel.quanodex";
        public const string PluginName = "QuanoDex";
        public const string PluginVersion = "1.2.2";

        /// <summary>
        /// Set once by LoadAssets at the start of Awake; every prefab, sprite and bundled status
        /// effect used in this file is loaded from it, and it is passed on to ZaltevoRaids and
        /// ZaltevoPdf.
        /// </summary>
        public static AssetBundle ZaltevoBundle;

        /// <summary>
        /// Per-tier percentages read with index tier - 1, so each array holds exactly tiers 1 to 5.
        /// Small feeds DPS stamina regen, Tank health, Archer stamina and Mage eitr; medium feeds
        /// DPS damage and Archer move speed; large feeds Tank health regen and Mage eitr regen.
        /// </summary>
        private readonly float[] _tierSmall = { 2f, 4f, 6f, 8f, 10f };
        private readonly float[] _tierMedium = { 1f, 2f, 3f, 4f, 5f };
        /// <summary>
        /// Example: a T4 Tank ring reads _tierSmall[3] = 8 and _tierLarge[3] = 20, giving an 8%
        /// health bonus and a 1.20 health regen multiplier.
        /// </summary>
        private readonly float[] _tierLarge = { 5f, 10f, 15f, 20f, 25f };

        /// <summary>
        /// Each entry pairs a bundle path with the resilience value AddPvpItem writes into that
        /// prefab's item data; the array order is only the registration order.
        /// </summary>
        private static readonly PvpItemDef[] PvpItems =
        {
            new PvpItemDef("assets/pvpitems/pvpswordohs1.prefab", 25f),
            new PvpItemDef("assets/pvpitems/pvpaxeohs1.prefab", 25f),
            new PvpItemDef("assets/pvpitems/pvpaxeths1.prefab", 35f),
            new PvpItemDef("assets/pvpitems/pvpswordths1.prefab", 35f),
            new PvpItemDef("assets/pvpitems/pvpatgeirs1.prefab", 35f),
            new PvpItemDef("assets/pvpitems/pvpbucklers1.prefab", 25f),
            new PvpItemDef("assets/pvpitems/pvptowers1.prefab", 35f),
            new PvpItemDef("assets/pvpitems/pvpspears1.prefab", 25f),
            new PvpItemDef("assets/pvpitems/pvpbows1.prefab", 20f),
            new PvpItemDef("assets/pvpitems/pvpdaggerss1.prefab", 15f),
            new PvpItemDef("assets/pvpitems/pvpmaceohs1.prefab", 25f),
            new PvpItemDef("assets/pvpitems/pvpsledgeths1.prefab", 40f),
            new PvpItemDef("assets/pvpitems/pvpcrossbows1.prefab", 20f),
            new PvpItemDef("assets/pvpitems/pvpstaffs1.prefab", 30f)
        };

        private void Awake()
        {
            // Must come first, since every later step in Awake and every prefab handler reads
            // ZaltevoBundle.
            LoadAssets();
            // Gem setup is attempted right after the bundle loads, before any event handler is
            // subscribed; a failure there is logged and does not stop the rest of Awake.
            InitializeZaltevoGems();
            // Three handlers subscribe to the same event in this order, and a multicast delegate
            // runs them in that order, so OnVanillaPrefabsReady registers items before
            // OnVanillaItemsReady removes both of them, making item registration a one-time step.
            PrefabManager.OnVanillaPrefabsAvailable += OnVanillaPrefabsReady;
            PrefabManager.OnVanillaPrefabsAvailable += OnVanillaItemsReady;
            PrefabManager.OnVanillaPrefabsAvailable += OnVanillaPrefabsAvailableForColliers;
            // PatchAll applies every class in this assembly that carries a HarmonyPatch attribute,
            // including the nested patch classes below; ReaperSpearRotationPatch has no attribute
            // and is installed by hand at the end of Awake.
            new Harmony(PluginGUID).PatchAll();
            // Receives the bundle that LoadAssets has just set and this plugin instance, so it
            // must stay after LoadAssets.
            ZaltevoRaids.Init(ZaltevoBundle, this);
            // Both coroutines run on this plugin's MonoBehaviour and live as long as it does.
            StartCoroutine(RaidManager.WaitAndRegisterRoutedRpc());
            StartCoroutine(RaidConfigHotReloadLoop());
            InstallReaperSpearRotationPatch();
        }

        /// <summary>
        /// Installed under its own Harmony ID with an explicit target and postfix, because the
        /// patch class has no attribute for PatchAll to find.
        /// </summary>
        private static void InstallReaperSpearRotationPatch()
        {
            // AttachItem is looked up by name through reflection, since the postfix reads its
            // arguments positionally from __args instead of by parameter name.
            MethodInfo original = AccessTools.Method(typeof(VisEquipment), "AttachItem");
            MethodInfo postfix = AccessTools.Method(typeof(ReaperSpearRotationPatch), "Postfix");
            new Harmony("quanodex.reaperspear.rotation").Patch(original, postfix: new HarmonyMethod(postfix));
        }

        private void InitializeZaltevoGems()
        {
            // Jewelcrafting is only a soft dependency, so without it the gem setup is skipped
            // entirely.
            if (!Jewelcrafting.API.IsLoaded())
                return;

            // Any exception from gem setup is caught and logged, so Awake still goes on to
            // register events, patches and coroutines.
            try
            {
                ZaltevoGems.Initialize();
            }
            catch (Exception ex)
            {
                Debug.LogError("[ZaltevoGems] Échec de l'initialisation : " + ex);
            }
        }

        /// <summary>
        /// Runs for the life of the plugin, polling the raid config file's last write time and
        /// swapping in a freshly loaded config when the file changes.
        /// </summary>
        private IEnumerator RaidConfigHotReloadLoop()
        {
            string path = RaidConfigLoader.ConfigPath;
            // The baseline is the current write time, so an unchanged file is not reloaded at
            // startup; when the file does not exist yet, MinValue makes its first appearance count
            // as a change.
            DateTime lastWrite = File.Exists(path) ? File.GetLastWriteTimeUtc(path) : DateTime.MinValue;

            while (true)
            {
                // Polls every 2 seconds; a missing file is skipped without touching the stored
                // timestamp.
                yield return new WaitForSeconds(2f);
                if (!File.Exists(path))
                    continue;

                DateTime currentWrite = File.GetLastWriteTimeUtc(path);
                // Only a strictly newer timestamp triggers a reload, so an edit that keeps or
                // moves back the write time is ignored.
                if (currentWrite <= lastWrite)
                    continue;

                // The new timestamp is stored before reloading, so the same write triggers at most
                // one reload.
                lastWrite = currentWrite;
                // A short extra wait after the change is seen, giving whatever is writing the file
                // time to finish before it is read.
                yield return new WaitForSeconds(0.25f);
                // The whole Config object is replaced in one assignment rather than edited in
                // place.
                ZaltevoRaids.Config = RaidConfigLoader.LoadOrCreateDefault();
                Debug.Log("[ZaltevoRaids] YAML rechargé à chaud.");
            }
        }

        private void OnVanillaPrefabsAvailableForColliers()
        {
            // Removes itself first so the wait coroutine is started at most once even if the event
            // fires again.
            PrefabManager.OnVanillaPrefabsAvailable -= OnVanillaPrefabsAvailableForColliers;
            StartCoroutine(AddColliersWhenReady());
        }

        private IEnumerator AddColliersWhenReady()
        {
            // Checks once per frame until ObjectDB exists and already holds the game's GP_Moder
            // status effect, so AddColliers only runs against a populated ObjectDB.
            while (ObjectDB.instance == null || ObjectDB.instance.GetStatusEffect("GP_Moder".GetStableHashCode()) == null)
                yield return null;

            AddColliers();
        }

        private void LoadAssets()
        {
            // Reads the embedded resource named customcoins; this is the only bundle the plugin
            // loads.
            ZaltevoBundle = AssetUtils.LoadAssetBundleFromResources("customcoins");
        }

        private void OnVanillaPrefabsReady()
        {
            // Items are registered in this order: coin and bars, PvP gear, pdf items, then Hel
            // quest food and materials.
            AddZaltevoCoin();
            AddPvpItems();
            AddPdfItems();
            AddHelQuestItems();
        }

        private void OnVanillaItemsReady()
        {
            // Runs after OnVanillaPrefabsReady within the same event call and removes both
            // handlers, so a later firing of the event does not register the same items a second
            // time.
            PrefabManager.OnVanillaPrefabsAvailable -= OnVanillaPrefabsReady;
            PrefabManager.OnVanillaPrefabsAvailable -= OnVanillaItemsReady;
        }

        private void AddHelQuestItems()
        {
            GameObject skewerPrefab = ZaltevoBundle.LoadAsset<GameObject>("assets/helquest/helskewer.prefab");
            // Each Hel dish is a cauldron recipe at station level 1 yielding one item; the skewer
            // takes 3 HelMeat, 1 HelBones and 2 HelEye.
            var skewerConfig = new ItemConfig { CraftingStation = CraftingStations.Cauldron, MinStationLevel = 1, Amount = 1 };
            skewerConfig.AddRequirement("HelMeat", 3);
            skewerConfig.AddRequirement("HelBones", 1);
            skewerConfig.AddRequirement("HelEye", 2);
            // The true argument asks Jotunn to resolve mock references inside the bundle prefab
            // before the item is registered.
            ItemManager.Instance.AddItem(new CustomItem(skewerPrefab, true, skewerConfig));

            GameObject soupPrefab = ZaltevoBundle.LoadAsset<GameObject>("assets/helquest/helsoup.prefab");
            var soupConfig = new ItemConfig { CraftingStation = CraftingStations.Cauldron, MinStationLevel = 1, Amount = 1 };
            soupConfig.AddRequirement("HelBlood", 3);
            soupConfig.AddRequirement("HelMeat", 2);
            soupConfig.AddRequirement("HelHeart", 1);
            ItemManager.Instance.AddItem(new CustomItem(soupPrefab, true, soupConfig));

            GameObject sausagePrefab = ZaltevoBundle.LoadAsset<GameObject>("assets/helquest/helsausage.prefab");
            var sausageConfig = new ItemConfig { CraftingStation = CraftingStations.Cauldron, MinStationLevel = 1, Amount = 1 };
            sausageConfig.AddRequirement("HelEntrails", 4);
            sausageConfig.AddRequirement("HelMeat", 1);
            sausageConfig.AddRequirement("HelHeart", 2);
            ItemManager.Instance.AddItem(new CustomItem(sausagePrefab, true, sausageConfig));

            // These twelve materials are registered without an ItemConfig, so they get no crafting
            // recipe.
            string[] materialPaths =
            {
                "assets/helquest/helblood.prefab",
                "assets/helquest/helbones.prefab",
                "assets/helquest/helcrystal.prefab",
                "assets/helquest/helcuir.prefab",
                "assets/helquest/helentrails.prefab",
                "assets/helquest/heleye.prefab",
                "assets/helquest/helfang.prefab",
                "assets/helquest/helfil.prefab",
                "assets/helquest/helheart.prefab",
                "assets/helquest/helmeat.prefab",
                "assets/helquest/helscale.prefab",
                "assets/helquest/helskull.prefab"
            };

            foreach (string materialPath in materialPaths)
            {
                GameObject materialPrefab = ZaltevoBundle.LoadAsset<GameObject>(materialPath);
                ItemManager.Instance.AddItem(new CustomItem(materialPrefab, true));
            }
        }

        private void AddZaltevoCoin()
        {
            // ZaltevoCoin is the currency that every jewelry recipe below requires; the coin and
            // both bars are registered with no recipe.
            GameObject coinPrefab = ZaltevoBundle.LoadAsset<GameObject>("assets/custombb/zaltevocoin.prefab");
            ItemManager.Instance.AddItem(new CustomItem(coinPrefab, true));

            GameObject goldBarPrefab = ZaltevoBundle.LoadAsset<GameObject>("assets/custombb/goldbar.prefab");
            ItemManager.Instance.AddItem(new CustomItem(goldBarPrefab, true));

            GameObject emeraldBarPrefab = ZaltevoBundle.LoadAsset<GameObject>("assets/custombb/emeraldbar.prefab");
            ItemManager.Instance.AddItem(new CustomItem(emeraldBarPrefab, true));
        }

        private void AddPdfItems()
        {
            // The pdf status effects are set up from the bundle before either pdf prefab is
            // registered.
            ZaltevoPdf.InitStatusEffects(ZaltevoBundle);

            GameObject simplePrefab = ZaltevoBundle.LoadAsset<GameObject>("assets/pdf/pdfsimple.prefab");
            // The simple variant is crafted and repaired at the workbench for 10 Stone and 1
            // SurtlingCore, while the Zaltevo variant is registered without a recipe.
            var simpleConfig = new ItemConfig();
            simpleConfig.AddRequirement("Stone", 10);
            simpleConfig.AddRequirement("SurtlingCore", 1);
            simpleConfig.CraftingStation = "piece_workbench";
            simpleConfig.RepairStation = "piece_workbench";
            ItemManager.Instance.AddItem(new CustomItem(simplePrefab, false, simpleConfig));

            GameObject zaltevoPrefab = ZaltevoBundle.LoadAsset<GameObject>("assets/pdf/pdfzaltevo.prefab");
            ItemManager.Instance.AddItem(new CustomItem(zaltevoPrefab, true));
        }

        private void AddPvpItems()
        {
            foreach (PvpItemDef def in PvpItems)
                AddPvpItem(def.Path, def.Resilience);
        }

        /// <summary>
        /// Loads one PvP prefab, writes its resilience and registers it; a missing prefab or a
        /// prefab without ItemDrop logs a warning and skips only that entry.
        /// </summary>
        private void AddPvpItem(string path, float resilience)
        {
            GameObject prefab = ZaltevoBundle.LoadAsset<GameObject>(path);
            if (prefab == null)
            {
                Jotunn.Logger.LogWarning("Missing prefab: " + path);
                return;
            }

            ItemDrop itemDrop = prefab.GetComponent<ItemDrop>();
            if (itemDrop == null)
            {
                Jotunn.Logger.LogWarning("Prefab has no ItemDrop: " + path);
                return;
            }

            // Resilience is written onto the prefab's ItemData before the prefab is handed to
            // ItemManager.
            PvpOverhaul.API.PvpResilienceAPI.SetResilience(itemDrop.m_itemData, resilience);
            ItemManager.Instance.AddItem(new CustomItem(prefab, false));
        }

        /// <summary>
        /// Adds a handler to ItemManager.OnItemsRegistered that finds the prefab by name in
        /// ObjectDB and replaces its icon list with the single given sprite. Each call adds one
        /// more handler and none is removed, so all of them run again every time the event fires; a
        /// name missing from ObjectDB is skipped silently.
        /// </summary>
        private static void RestoreIconsOnRegistered(string prefabName, Sprite icon)
        {
            ItemManager.OnItemsRegistered += () =>
            {
                ItemDrop itemDrop = ObjectDB.instance.GetItemPrefab(prefabName)?.GetComponent<ItemDrop>();
                if (itemDrop != null)
                    itemDrop.m_itemData.m_shared.m_icons = new[] { icon };
            };
        }

        /// <summary>
        /// Builds four necklaces in the same pattern: clone a Jewelcrafting necklace template, mark
        /// it as jewelry, rename it, configure a workbench recipe, set base armour 1, attach an
        /// equip status effect, register it, then queue an icon restore after registration.
        /// </summary>
        private void AddColliers()
        {
            // Sailing necklace
            GameObject sailingNecklace = Jewelcrafting.API.CreateNecklaceFromTemplate("Red", Color.red);
            Jewelcrafting.API.MarkJewelry(sailingNecklace);
            // The JC_Necklace_Zaltevo prefix is what the neck-slot patch, the armour and tooltip
            // patches and ApplyAllZaltevoJewelryArmor match on, so a necklace renamed without this
            // prefix loses all of them.
            sailingNecklace.name = "JC_Necklace_Zaltevo_Sailing";
            var sailingConfig = new ItemConfig();
            sailingConfig.Name = "Collier du Capitaine";
            sailingConfig.Description = "Ce collier vous permettra de toujours avoir le vent dans le dos.";
            Sprite sailingIcon = ZaltevoBundle.LoadAsset<Sprite>("colliersailing_icon.png");
            sailingConfig.Icon = sailingIcon;
            // 40 coins to craft, plus 20 coins per upgrade level.
            sailingConfig.AddRequirement("ZaltevoCoin", 40, 20);
            sailingConfig.CraftingStation = "piece_workbench";
            sailingConfig.RepairStation = "piece_workbench";
            ItemDrop.ItemData.SharedData sailingShared = sailingNecklace.GetComponent<ItemDrop>().m_itemData.m_shared;
            sailingShared.m_armor = 1f;
            sailingShared.m_armorPerLevel = 1f;
            // This necklace alone takes its status effect from the bundle; the asset is wrapped,
            // registered with ItemManager, and the registered instance is what the item equips.
            StatusEffect sailingEffect = ZaltevoBundle.LoadAsset<StatusEffect>("SE_SailingZaltevo");
            var sailingCustomEffect = new CustomStatusEffect(sailingEffect, false);
            ItemManager.Instance.AddStatusEffect(sailingCustomEffect);
            sailingShared.m_equipStatusEffect = sailingCustomEffect.StatusEffect;
            ItemManager.Instance.AddItem(new CustomItem(sailingNecklace, false, sailingConfig));
            RestoreIconsOnRegistered("JC_Necklace_Zaltevo_Sailing", sailingIcon);

            // Damage necklace
            GameObject dpsNecklace = Jewelcrafting.API.CreateNecklaceFromTemplate("Red", Color.red);
            Jewelcrafting.API.MarkJewelry(dpsNecklace);
            dpsNecklace.name = "JC_Necklace_Zaltevo_DPS";
            var dpsConfig = new ItemConfig();
            dpsConfig.Name = "Collier du Carnage";
            dpsConfig.Description = "Ce collier augmente considérablement vos dégâts et votre régénération d'endurance.";
            Sprite dpsIcon = ZaltevoBundle.LoadAsset<Sprite>("collierdps_icon.png");
            dpsConfig.Icon = dpsIcon;
            dpsConfig.AddRequirement("ZaltevoCoin", 40, 20);
            dpsConfig.CraftingStation = "piece_workbench";
            dpsConfig.RepairStation = "piece_workbench";
            ItemDrop.ItemData.SharedData dpsShared = dpsNecklace.GetComponent<ItemDrop>().m_itemData.m_shared;
            dpsShared.m_icons = new[] { dpsIcon };
            dpsShared.m_armor = 1f;
            dpsShared.m_armorPerLevel = 1f;
            // Built in code rather than loaded: 1.15 scales every damage type of each outgoing hit
            // and 1.1 scales stamina regen, through the effect's own overrides.
            var dpsEffect = ScriptableObject.CreateInstance<SE_CollierZaltevoDPS>();
            dpsEffect.name = "SE_CollierZaltevo_DPS";
            dpsEffect.m_name = "Collier du Carnage";
            dpsEffect.m_icon = dpsIcon;
            dpsEffect.m_tooltip = "+15% de dégâts totaux et +10% de régénération d'endurance.";
            dpsEffect.SetDamageMultiplier(1.15f);
            dpsEffect.SetStaminaRegenMultiplier(1.1f);
            dpsShared.m_equipStatusEffect = dpsEffect;
            ItemManager.Instance.AddItem(new CustomItem(dpsNecklace, false, dpsConfig));
            RestoreIconsOnRegistered("JC_Necklace_Zaltevo_DPS", dpsIcon);

            // Mage necklace
            GameObject mageNecklace = Jewelcrafting.API.CreateNecklaceFromTemplate("Red", Color.red);
            Jewelcrafting.API.MarkJewelry(mageNecklace);
            mageNecklace.name = "JC_Necklace_Zaltevo_Mage";
            var mageConfig = new ItemConfig();
            mageConfig.Name = "Collier du Mage";
            mageConfig.Description = "Ce collier augmente vos capacités magiques.";
            Sprite mageIcon = ZaltevoBundle.LoadAsset<Sprite>("colliermage_icon.png");
            mageConfig.Icon = mageIcon;
            mageConfig.AddRequirement("ZaltevoCoin", 40, 20);
            mageConfig.CraftingStation = "piece_workbench";
            mageConfig.RepairStation = "piece_workbench";
            ItemDrop.ItemData.SharedData mageShared = mageNecklace.GetComponent<ItemDrop>().m_itemData.m_shared;
            mageShared.m_icons = new[] { mageIcon };
            mageShared.m_armor = 1f;
            mageShared.m_armorPerLevel = 1f;
            // Only the regen multiplier and the skill bonus act through this effect's overrides;
            // the flat 50 eitr is added to the food totals by FoodTotalsFromZaltevoNecklacesPatch.
            var mageEffect = ScriptableObject.CreateInstance<SE_CollierZaltevoMage>();
            mageEffect.name = "SE_CollierZaltevo_Mage";
            mageEffect.m_name = "Collier du Mage";
            mageEffect.m_icon = mageIcon;
            mageEffect.m_tooltip = "+10% aux skills de magie, +30% de regen d'eitr, +50 d'eitr max.";
            mageEffect.SetEitr(50f);
            mageEffect.SetSkill(10f);
            mageEffect.SetRegenModifier(1.3f);
            mageShared.m_equipStatusEffect = mageEffect;
            ItemManager.Instance.AddItem(new CustomItem(mageNecklace, false, mageConfig));
            RestoreIconsOnRegistered("JC_Necklace_Zaltevo_Mage", mageIcon);

            // Tank necklace
            GameObject tankNecklace = Jewelcrafting.API.CreateNecklaceFromTemplate("Red", Color.red);
            Jewelcrafting.API.MarkJewelry(tankNecklace);
            tankNecklace.name = "JC_Necklace_Zaltevo_Tank";
            var tankConfig = new ItemConfig();
            tankConfig.Name = "Collier du Gardien";
            tankConfig.Description = "Ce collier augmente vos capacités défensives.";
            Sprite tankIcon = ZaltevoBundle.LoadAsset<Sprite>("colliertank_icon.png");
            tankConfig.Icon = tankIcon;
            tankConfig.AddRequirement("ZaltevoCoin", 40, 20);
            tankConfig.CraftingStation = "piece_workbench";
            tankConfig.RepairStation = "piece_workbench";
            ItemDrop.ItemData.SharedData tankShared = tankNecklace.GetComponent<ItemDrop>().m_itemData.m_shared;
            tankShared.m_icons = new[] { tankIcon };
            tankShared.m_armor = 1f;
            tankShared.m_armorPerLevel = 1f;
            // 0.1 is a fraction that FoodTotalsFromZaltevoNecklacesPatch turns into a health
            // multiplier of 1.1, while 1.15 scales health regen through ModifyHealthRegen.
            var tankEffect = ScriptableObject.CreateInstance<SE_CollierZaltevoTank>();
            tankEffect.name = "SE_CollierZaltevo_Tank";
            tankEffect.m_name = "Collier du Gardien";
            tankEffect.m_icon = tankIcon;
            tankEffect.m_tooltip = "+10% de vie totale finale et +15% de régénération de vie.";
            tankEffect.SetHealthPercentBonus(0.1f);
            tankEffect.SetHealthRegenMultiplier(1.15f);
            tankShared.m_equipStatusEffect = tankEffect;
            ItemManager.Instance.AddItem(new CustomItem(tankNecklace, false, tankConfig));
            RestoreIconsOnRegistered("JC_Necklace_Zaltevo_Tank", tankIcon);

            // The remaining jewelry sets are built after the four necklaces, and each adds its own
            // OnItemsRegistered handlers before the shared armour handler below is subscribed.
            AddGladiatorJewelry();
            AddBerserkerNecklace();
            AddElementalistRing();
            AddRings();
            AddMinerRings();
            AddLumberjackRings();
            AddLeviathanRings();
            // Subscribed after every per-item handler added above, so it runs last and resets
            // armour to 1 on every Zaltevo ring and necklace in ObjectDB.
            ItemManager.OnItemsRegistered += ApplyAllZaltevoJewelryArmor;
        }

        private void AddBerserkerNecklace()
        {
            GameObject necklace = Jewelcrafting.API.CreateNecklaceFromTemplate("Red", Color.red);
            Jewelcrafting.API.MarkJewelry(necklace);
            necklace.name = "JC_Necklace_Zaltevo_Berserker";
            ItemDrop.ItemData.SharedData shared = necklace.GetComponent<ItemDrop>().m_itemData.m_shared;

            // Falls back to the template's first icon when the bundle has no such sprite; if both
            // are missing, icon stays null and the item's icon array holds a single null.
            Sprite icon = ZaltevoBundle.LoadAsset<Sprite>("collierberserker_icon.png");
            if (icon == null && shared.m_icons != null && shared.m_icons.Length != 0)
                icon = shared.m_icons[0];

            var config = new ItemConfig
            {
                Name = "Collier du Forcené",
                Description = "Co collier est fait pour les vikings un peu barjos...",
                Icon = icon,
                CraftingStation = "piece_workbench",
                RepairStation = "piece_workbench"
            };
            // Same price as the other necklaces: 40 coins to craft, 20 per upgrade level.
            config.AddRequirement("ZaltevoCoin", 40, 20);

            shared.m_icons = new[] { icon };
            shared.m_armor = 1f;
            shared.m_armorPerLevel = 1f;

            var effect = ScriptableObject.CreateInstance<SE_CollierZaltevoBerserker>();
            effect.name = "SE_CollierZaltevo_Berserker";
            effect.m_name = "Collier du Forcené";
            effect.m_icon = icon;
            effect.m_tooltip = "+50% de dégâts infligés, -50% de coût d'endurance des attaques, +25% de dégâts subis et -10% de vitesse de déplacement.";
            // Arguments are damage done, attack stamina, damage taken and move speed: outgoing
            // hits ×1.5, attack stamina cost ×0.5, incoming hits ×1.25 and movement ×0.9.
            effect.SetBonuses(1.5f, 0.5f, 1.25f, 0.9f);
            shared.m_equipStatusEffect = effect;

            ItemManager.Instance.AddItem(new CustomItem(necklace, false, config));
            RestoreIconsOnRegistered("JC_Necklace_Zaltevo_Berserker", icon);
        }

        /// <summary>
        /// Elemental resistances are applied in two places: as damage modifiers on the ring's own
        /// shared data, and again by its equip status effect through ModifyDamageMods.
        /// </summary>
        private void AddElementalistRing()
        {
            GameObject ring = Jewelcrafting.API.CreateRingFromTemplate("Red", Color.red);
            Jewelcrafting.API.MarkJewelry(ring);
            ring.name = "JC_Ring_Zaltevo_ELEMENTALIST";
            ItemDrop.ItemData.SharedData shared = ring.GetComponent<ItemDrop>().m_itemData.m_shared;

            Sprite icon = ZaltevoBundle.LoadAsset<Sprite>("ring_elementalist.png");
            if (icon == null && shared.m_icons != null && shared.m_icons.Length != 0)
                icon = shared.m_icons[0];

            var config = new ItemConfig
            {
                Name = "Anneau de l'Élémentaliste",
                Description = "Votre maitrise des élèments est telle que maintenant, vous subirez moins les assauts des monstres costauds en magie.",
                Icon = icon,
                CraftingStation = "piece_workbench",
                RepairStation = "piece_workbench"
            };
            config.AddRequirement("ZaltevoCoin", 40, 20);

            shared.m_icons = new[] { icon };
            shared.m_armor = 1f;
            shared.m_armorPerLevel = 1f;
            // CreateElementalistDamageModifiers returns a new list on each call, so the item data
            // and the status effect never share one list object.
            shared.m_damageModifiers = CreateElementalistDamageModifiers();

            var effect = ScriptableObject.CreateInstance<SE_ZaltevoRingElementalist>();
            effect.name = "SE_ZaltevoRing_Elementalist";
            effect.m_name = "Anneau de l'Élémentaliste";
            effect.m_icon = icon;
            effect.m_tooltip = "Résistant au feu, au givre, à la foudre, au poison et à l'esprit.";
            shared.m_equipStatusEffect = effect;

            ItemManager.Instance.AddItem(new CustomItem(ring, false, config));
            // Unlike RestoreIconsOnRegistered, this handler also rewrites the damage modifiers on
            // the registered prefab, in addition to the icon.
            ItemManager.OnItemsRegistered += () =>
            {
                ItemDrop itemDrop = ObjectDB.instance.GetItemPrefab("JC_Ring_Zaltevo_ELEMENTALIST")?.GetComponent<ItemDrop>();
                if (itemDrop != null)
                {
                    itemDrop.m_itemData.m_shared.m_icons = new[] { icon };
                    itemDrop.m_itemData.m_shared.m_damageModifiers = CreateElementalistDamageModifiers();
                }
            };
        }

        /// <summary>
        /// Five elemental types set to Resistant; physical damage types are not listed and keep
        /// whatever modifier they had.
        /// </summary>
        private static List<HitData.DamageModPair> CreateElementalistDamageModifiers()
        {
            return new List<HitData.DamageModPair>
            {
                new HitData.DamageModPair { m_type = HitData.DamageType.Fire, m_modifier = HitData.DamageModifier.Resistant },
                new HitData.DamageModPair { m_type = HitData.DamageType.Frost, m_modifier = HitData.DamageModifier.Resistant },
                new HitData.DamageModPair { m_type = HitData.DamageType.Lightning, m_modifier = HitData.DamageModifier.Resistant },
                new HitData.DamageModPair { m_type = HitData.DamageType.Poison, m_modifier = HitData.DamageModifier.Resistant },
                new HitData.DamageModPair { m_type = HitData.DamageType.Spirit, m_modifier = HitData.DamageModifier.Resistant }
            };
        }

        private static void ApplyAllZaltevoJewelryArmor()
        {
            // Does nothing until ObjectDB exists; after that it walks every registered item and
            // changes only prefabs whose names start with a Zaltevo jewelry prefix.
            if (ObjectDB.instance == null)
                return;

            foreach (GameObject prefab in ObjectDB.instance.m_items)
            {
                // Null entries in the item list are skipped instead of ending the loop.
                if (prefab == null)
                    continue;

                string prefabName = prefab.name;
                if (!prefabName.StartsWith("JC_Ring_Zaltevo") && !prefabName.StartsWith("JC_Necklace_Zaltevo"))
                    continue;

                ApplyJewelryArmor(prefab.GetComponent<ItemDrop>());
            }
        }

        private static void ApplyJewelryArmor(ItemDrop item)
        {
            // The object cast makes this a plain reference check instead of Unity's overloaded
            // null test; missing ItemData or shared data also ends the method with no change.
            if ((object)item == null || item.m_itemData?.m_shared == null)
                return;

            item.m_itemData.m_shared.m_armor = 1f;
            item.m_itemData.m_shared.m_armorPerLevel = 1f;
        }

        /// <summary>
        /// Builds the season 1 gladiator ring and necklace; neither config gets any requirement,
        /// and both carry a PvP resilience value set through the PvpOverhaul API.
        /// </summary>
        private void AddGladiatorJewelry()
        {
            GameObject ring = Jewelcrafting.API.CreateRingFromTemplate("Red", Color.red);
            Jewelcrafting.API.MarkJewelry(ring);
            ring.name = "JC_Ring_Zaltevo_Pvp_S1";
            var ringConfig = new ItemConfig();
            ringConfig.Name = "Anneau du Gladiateur Saison 1";
            ringConfig.Description = "Cet anneau fut porté par les Vikings les plus brutaux de Zaltevo.";
            Sprite ringIcon = ZaltevoBundle.LoadAsset<Sprite>("assets/pvpitems/icons/rings1icon.png");
            ringConfig.Icon = ringIcon;
            ItemDrop.ItemData.SharedData ringShared = ring.GetComponent<ItemDrop>().m_itemData.m_shared;
            ringShared.m_icons = new[] { ringIcon };
            ringShared.m_armor = 1f;
            ringShared.m_armorPerLevel = 1f;
            // Resilience 25 is written on the ring prefab's ItemData, while its status effect
            // carries only the regen multiplier.
            PvpOverhaul.API.PvpResilienceAPI.SetResilience(ring.GetComponent<ItemDrop>().m_itemData, 25f);
            var ringEffect = ScriptableObject.CreateInstance<SE_ZaltevoRingGladiator>();
            ringEffect.name = "SE_ZaltevoRing_Gladiator_S1";
            ringEffect.m_name = "Anneau du Gladiateur Saison 1";
            ringEffect.m_icon = ringIcon;
            ringEffect.m_tooltip = "Cet anneau vous octroye 25 de résilience ainsi que 15% de régénération de vie, endurance & eitr.";
            // One factor of 1.15 applies to health, stamina and eitr regen alike.
            ringEffect.SetRegenMultiplier(1.15f);
            ringShared.m_equipStatusEffect = ringEffect;
            ItemManager.Instance.AddItem(new CustomItem(ring, false, ringConfig));
            // Reapplies the icon and base armour on the registered prefab, before the shared
            // ApplyAllZaltevoJewelryArmor handler runs, since that one is subscribed later.
            ItemManager.OnItemsRegistered += () =>
            {
                ItemDrop itemDrop = ObjectDB.instance.GetItemPrefab("JC_Ring_Zaltevo_Pvp_S1")?.GetComponent<ItemDrop>();
                if (itemDrop != null)
                {
                    itemDrop.m_itemData.m_shared.m_icons = new[] { ringIcon };
                    itemDrop.m_itemData.m_shared.m_armor = 1f;
                    itemDrop.m_itemData.m_shared.m_armorPerLevel = 1f;
                }
            };

            GameObject necklace = Jewelcrafting.API.CreateNecklaceFromTemplate("Red", Color.red);
            Jewelcrafting.API.MarkJewelry(necklace);
            necklace.name = "JC_Necklace_Zaltevo_Pvp_S1";
            var neckConfig = new ItemConfig();
            neckConfig.Name = "Collier du Gladiateur Saison 1";
            neckConfig.Description = "Ce collier, si vous le voulez autour du cou d'un Viking, ne signifie qu'une chose : Courez. Vite, et loin.";
            Sprite neckIcon = ZaltevoBundle.LoadAsset<Sprite>("assets/pvpitems/icons/necks1icon.png");
            neckConfig.Icon = neckIcon;
            ItemDrop.ItemData.SharedData neckShared = necklace.GetComponent<ItemDrop>().m_itemData.m_shared;
            neckShared.m_icons = new[] { neckIcon };
            neckShared.m_armor = 1f;
            neckShared.m_armorPerLevel = 1f;
            // The necklace gets resilience 35, written the same way as for the ring.
            PvpOverhaul.API.PvpResilienceAPI.SetResilience(necklace.GetComponent<ItemDrop>().m_itemData, 35f);
            var neckEffect = ScriptableObject.CreateInstance<SE_CollierZaltevoGladiator>();
            neckEffect.name = "SE_CollierZaltevo_Gladiator_S1";
            neckEffect.m_name = "Collier du Gladiateur Saison 1";
            neckEffect.m_icon = neckIcon;
            neckEffect.m_tooltip = "Ce collier augmente votre résilience de 35 ainsi que vos attributs de vie, endurance & eitr de 50.";
            // Flat 50 health, 50 stamina and 50 eitr, which FoodTotalsFromZaltevoNecklacesPatch
            // adds to the player's food totals; this class has no override of its own.
            neckEffect.SetBonuses(50f, 50f, 50f);
            neckShared.m_equipStatusEffect = neckEffect;
            ItemManager.Instance.AddItem(new CustomItem(necklace, false, neckConfig));
            ItemManager.OnItemsRegistered += () =>
            {
                ItemDrop itemDrop = ObjectDB.instance.GetItemPrefab("JC_Necklace_Zaltevo_Pvp_S1")?.GetComponent<ItemDrop>();
                if (itemDrop != null)
                {
                    itemDrop.m_itemData.m_shared.m_icons = new[] { neckIcon };
                    itemDrop.m_itemData.m_shared.m_armor = 1f;
                    itemDrop.m_itemData.m_shared.m_armorPerLevel = 1f;
                }
            };
        }

        private void AddRings()
        {
            // Four combat series of five tiers each make 20 rings; the miner, lumberjack and
            // leviathan methods below add five more each.
            AddRingSeries(ZaltevoRingType.DPS);
            AddRingSeries(ZaltevoRingType.Tank);
            AddRingSeries(ZaltevoRingType.Archer);
            AddRingSeries(ZaltevoRingType.Mage);
        }

        private void AddMinerRings()
        {
            AddRingSeries(ZaltevoRingType.Miner);
        }

        private void AddLumberjackRings()
        {
            AddRingSeries(ZaltevoRingType.Lumberjack);
        }

        private void AddLeviathanRings()
        {
            AddRingSeries(ZaltevoRingType.Leviathan);
        }

        private void AddRingSeries(ZaltevoRingType type)
        {
            // Tiers are built in ascending order from 1 to 5, and each tier above 1 names the
            // previous tier's prefab in its recipe.
            for (int tier = 1; tier <= 5; tier++)
                AddSingleRing(type, tier);
        }

        /// <summary>
        /// Builds one ring from a Jewelcrafting ring template, names it from type and tier, gives
        /// it a workbench recipe and a tier-scaled status effect, registers it and queues an icon
        /// restore.
        /// </summary>
        private void AddSingleRing(ZaltevoRingType type, int tier)
        {
            GameObject ring = Jewelcrafting.API.CreateRingFromTemplate("Red", Color.red);
            Jewelcrafting.API.MarkJewelry(ring);
            // Upper-case type names go into prefab names, e.g. JC_Ring_Zaltevo_MINER_T3, while
            // GetRingIcon uses lower case, e.g. ring_miner_t3.png.
            string typeName = type.ToString().ToUpperInvariant();
            string ringName = string.Format("JC_Ring_Zaltevo_{0}_T{1}", typeName, tier);
            ring.name = ringName;

            string displayName = GetRingDisplayName(type, tier);
            string description = GetRingDescription(type, tier);
            Sprite icon = GetRingIcon(type, tier);
            // When the bundle has no tier icon, the template's first icon is used instead, and a
            // null icon remains possible if the template has none.
            if (icon == null)
            {
                ItemDrop.ItemData.SharedData templateShared = ring.GetComponent<ItemDrop>().m_itemData.m_shared;
                if (templateShared.m_icons != null && templateShared.m_icons.Length != 0)
                    icon = templateShared.m_icons[0];
            }

            var config = new ItemConfig
            {
                Name = displayName,
                Description = description,
                Icon = icon,
                CraftingStation = "piece_workbench",
                RepairStation = "piece_workbench"
            };
            int cost = GetRingCost(tier);
            // GetRingCost gives 5 for every tier, so each ring costs 5 coins to craft and 10 coins
            // per upgrade level.
            config.AddRequirement("ZaltevoCoin", cost, cost + 5);
            // Tier 1 needs only coins; higher tiers also consume one ring of the tier below, so
            // reaching T5 means crafting T1 through T4 in turn. Example: MAGE T3 requires one
            // JC_Ring_Zaltevo_MAGE_T2.
            if (tier > 1)
            {
                string previousRing = string.Format("JC_Ring_Zaltevo_{0}_T{1}", typeName, tier - 1);
                config.AddRequirement(previousRing, 1);
            }

            ItemDrop.ItemData.SharedData shared = ring.GetComponent<ItemDrop>().m_itemData.m_shared;
            shared.m_armor = 1f;
            shared.m_armorPerLevel = 1f;
            shared.m_icons = new[] { icon };
            // The effect is null for a type with no case in CreateRingStatusEffect.
            shared.m_equipStatusEffect = CreateRingStatusEffect(type, tier, icon);

            ItemManager.Instance.AddItem(new CustomItem(ring, false, config));
            RestoreIconsOnRegistered(ringName, icon);
        }

        /// <summary>
        /// Display names per type with the tier appended, e.g. Miner tier 2 gives Anneau du Mineur
        /// T2; CreateRingStatusEffect repeats the same strings for the effect names.
        /// </summary>
        private string GetRingDisplayName(ZaltevoRingType type, int tier)
        {
            switch (type)
            {
                case ZaltevoRingType.DPS:
                    return string.Format("Anneau du Carnage T{0}", tier);
                case ZaltevoRingType.Tank:
                    return string.Format("Anneau du Gardien T{0}", tier);
                case ZaltevoRingType.Archer:
                    return string.Format("Anneau du Traqueur T{0}", tier);
                case ZaltevoRingType.Mage:
                    return string.Format("Anneau de l'Arcaniste T{0}", tier);
                case ZaltevoRingType.Miner:
                    return string.Format("Anneau du Mineur T{0}", tier);
                case ZaltevoRingType.Lumberjack:
                    return string.Format("Anneau du Bûcheron T{0}", tier);
                case ZaltevoRingType.Leviathan:
                    return string.Format("Anneau du Léviathan T{0}", tier);
                default:
                    return string.Format("Anneau Zaltevo T{0}", tier);
            }
        }

        /// <summary>
        /// The description depends on the type alone, so all five tiers of a series share one text.
        /// </summary>
        private string GetRingDescription(ZaltevoRingType type, int tier)
        {
            switch (type)
            {
                case ZaltevoRingType.DPS:
                    return "Cet anneau augmente vos capacités offensives en général.";
                case ZaltevoRingType.Tank:
                    return "Cet anneau augmente vos capacités défensives.";
                case ZaltevoRingType.Archer:
                    return "Cet anneau augmente vos capacités d'archer.";
                case ZaltevoRingType.Mage:
                    return "Cet anneau augmente vos capacités de mage.";
                case ZaltevoRingType.Miner:
                    return "Vous aimez donner des coups de pioches ? Moi aussi.";
                case ZaltevoRingType.Lumberjack:
                    return "Et vas-y qu'j'te coupe la b...";
                case ZaltevoRingType.Leviathan:
                    return "Tel un Silver dans l'eau.";
                default:
                    return "Anneau Zaltevo.";
            }
        }

        private int GetRingCost(int tier)
        {
            // Every tier costs the same 5 coins.
            return 5;
        }

        private Sprite GetRingIcon(ZaltevoRingType type, int tier)
        {
            // Lower-case type name, e.g. ring_leviathan_t2.png for Leviathan tier 2;
            // AssetBundle.LoadAsset returns null when the bundle has no asset by that name, which
            // AddSingleRing then replaces with the template icon.
            string typeName = type.ToString().ToLowerInvariant();
            return ZaltevoBundle.LoadAsset<Sprite>(string.Format("ring_{0}_t{1}.png", typeName, tier));
        }

        private StatusEffect CreateRingStatusEffect(ZaltevoRingType type, int tier, Sprite icon)
        {
            // The four combat types read the tier arrays with this index, so tier must be 1 to 5;
            // the miner, lumberjack and leviathan effects scale linearly with tier instead.
            int index = tier - 1;
            switch (type)
            {
                case ZaltevoRingType.DPS:
                {
                    var effect = ScriptableObject.CreateInstance<SE_ZaltevoRingDPS>();
                    effect.name = string.Format("SE_ZaltevoRing_DPS_T{0}", tier);
                    effect.m_name = string.Format("Anneau du Carnage T{0}", tier);
                    effect.m_icon = icon;
                    // Example for T3: _tierSmall[2] = 6 and _tierMedium[2] = 3, so stamina regen
                    // ×1.06 and all damage ×1.03.
                    effect.m_tooltip = string.Format("+{0}% regen stamina, +{1}% dégâts totaux.", _tierSmall[index], _tierMedium[index]);
                    effect.SetStaminaRegenMultiplier(1f + _tierSmall[index] / 100f);
                    effect.SetDamageMultiplier(1f + _tierMedium[index] / 100f);
                    return effect;
                }
                case ZaltevoRingType.Tank:
                {
                    var effect = ScriptableObject.CreateInstance<SE_ZaltevoRingTank>();
                    effect.name = string.Format("SE_ZaltevoRing_Tank_T{0}", tier);
                    effect.m_name = string.Format("Anneau du Gardien T{0}", tier);
                    effect.m_icon = icon;
                    effect.m_tooltip = string.Format("+{0}% vie totale, +{1}% regen vie.", _tierSmall[index], _tierLarge[index]);
                    // The health bonus is stored as a fraction, e.g. 0.04 at T2, and is applied by
                    // FoodTotalsFromZaltevoRingsPatch; the regen multiplier is applied by the
                    // effect itself.
                    effect.SetHealthPercentBonus(_tierSmall[index] / 100f);
                    effect.SetHealthRegenMultiplier(1f + _tierLarge[index] / 100f);
                    return effect;
                }
                case ZaltevoRingType.Archer:
                {
                    var effect = ScriptableObject.CreateInstance<SE_ZaltevoRingArcher>();
                    effect.name = string.Format("SE_ZaltevoRing_Archer_T{0}", tier);
                    effect.m_name = string.Format("Anneau du Traqueur T{0}", tier);
                    effect.m_icon = icon;
                    effect.m_tooltip = string.Format("+{0}% stamina totale, +{1}% vitesse de déplacement.", _tierSmall[index], _tierMedium[index]);
                    // Example for T5: 10% total stamina through the food totals patch and movement
                    // speed ×1.05 through ModifySpeed.
                    effect.SetStaminaPercentBonus(_tierSmall[index] / 100f);
                    effect.SetMoveSpeedMultiplier(1f + _tierMedium[index] / 100f);
                    return effect;
                }
                case ZaltevoRingType.Mage:
                {
                    var effect = ScriptableObject.CreateInstance<SE_ZaltevoRingMage>();
                    effect.name = string.Format("SE_ZaltevoRing_Mage_T{0}", tier);
                    effect.m_name = string.Format("Anneau de l'Arcaniste T{0}", tier);
                    effect.m_icon = icon;
                    effect.m_tooltip = string.Format("+{0}% eitr total, +{1}% regen d'eitr.", _tierSmall[index], _tierLarge[index]);
                    // Example for T1: 2% total eitr through the food totals patch and eitr regen
                    // ×1.05.
                    effect.SetEitrPercentBonus(_tierSmall[index] / 100f);
                    effect.SetEitrRegenMultiplier(1f + _tierLarge[index] / 100f);
                    return effect;
                }
                case ZaltevoRingType.Miner:
                {
                    var effect = ScriptableObject.CreateInstance<SE_ZaltevoRingMiner>();
                    effect.name = string.Format("SE_ZaltevoRing_Miner_T{0}", tier);
                    effect.m_name = string.Format("Anneau du Mineur T{0}", tier);
                    effect.m_icon = icon;
                    // Example for T3: carry weight +225, pickaxe damage ×1.06 and a 0.03 health
                    // fraction; the tooltip formats the same values as integers.
                    effect.m_tooltip = string.Format("+{0} de limite de poids, +{1}% de dégâts de pioche et +{2}% de vie totale.", tier * 75, tier * 2, tier);
                    effect.SetCarryWeightBonus(tier * 75f);
                    effect.SetPickaxeDamageMultiplier(1f + tier * 2f / 100f);
                    effect.SetHealthPercentBonus(tier / 100f);
                    return effect;
                }
                case ZaltevoRingType.Lumberjack:
                {
                    var effect = ScriptableObject.CreateInstance<SE_ZaltevoRingLumberjack>();
                    effect.name = string.Format("SE_ZaltevoRing_Lumberjack_T{0}", tier);
                    effect.m_name = string.Format("Anneau du Bûcheron T{0}", tier);
                    effect.m_icon = icon;
                    // Same carry weight and damage scaling as the miner ring, but for chop damage,
                    // with the tier percentage going to total stamina instead of health.
                    effect.m_tooltip = string.Format("+{0} de limite de poids, +{1}% de dégâts de coupe et +{2}% d'endurance totale.", tier * 75, tier * 2, tier);
                    effect.SetCarryWeightBonus(tier * 75f);
                    effect.SetChopDamageMultiplier(1f + tier * 2f / 100f);
                    effect.SetStaminaPercentBonus(tier / 100f);
                    return effect;
                }
                case ZaltevoRingType.Leviathan:
                {
                    var effect = ScriptableObject.CreateInstance<SE_ZaltevoRingLeviathan>();
                    effect.name = string.Format("SE_ZaltevoRing_Leviathan_T{0}", tier);
                    effect.m_name = string.Format("Anneau du Léviathan T{0}", tier);
                    effect.m_icon = icon;
                    // Example for T4: swim skill +20 and swim speed ×1.12; the speed factor only
                    // takes effect through SwimmingReworkedLeviathanSpeedPatch.
                    effect.m_tooltip = string.Format("+{0} au skill de nage et +{1}% de vitesse de nage.", tier * 5, tier * 3);
                    effect.SetSwimSkillBonus(tier * 5f);
                    effect.SetSwimSpeedMultiplier(1f + tier * 3f / 100f);
                    return effect;
                }
                default:
                    // Reached only for an enum value without a case, and leaves the ring with no
                    // equip effect.
                    return null;
            }
        }

        /// <summary>
        /// Postfix for VisEquipment.AttachItem that turns the attached reaper spear around when it
        /// is placed in the right hand.
        /// </summary>
        private static class ReaperSpearRotationPatch
        {
            public static void Postfix(VisEquipment __instance, object[] __args, GameObject __result)
            {
                // At least three arguments are needed: index 0 is read as the item hash and index
                // 2 as the attach joint.
                if (__result == null || __args == null || __args.Length < 3)
                    return;

                // Only the item whose hash equals the stable hash of JC_Reaper_Spear is touched.
                if (!(__args[0] is int itemHash) || itemHash != "JC_Reaper_Spear".GetStableHashCode())
                    return;

                Transform joint = __args[2] as Transform;
                // The flip applies only when the joint is this VisEquipment's right hand; the same
                // spear attached elsewhere keeps its rotation.
                if ((object)joint == null || joint != __instance.m_rightHand)
                    return;

                // Putting the 180° Y rotation on the left applies it after the existing local
                // rotation, about the parent joint's Y axis, turning the attached object half
                // around.
                __result.transform.localRotation = Quaternion.Euler(0f, 180f, 0f) * __result.transform.localRotation;
            }
        }

        /// <summary>
        /// Immutable pair of bundle path and resilience used by PvpItems.
        /// </summary>
        private readonly struct PvpItemDef
        {
            public readonly string Path;
            public readonly float Resilience;

            public PvpItemDef(string path, float resilience)
            {
                Path = path;
                Resilience = resilience;
            }
        }

        /// <summary>
        /// Both multipliers default to 1, so an effect whose setters are never called leaves regen
        /// and damage unchanged.
        /// </summary>
        public class SE_ZaltevoRingDPS : StatusEffect
        {
            public float m_staminaRegenMultiplier = 1f;
            public float m_damageMultiplier = 1f;

            public void SetStaminaRegenMultiplier(float value) => m_staminaRegenMultiplier = value;
            public void SetDamageMultiplier(float value) => m_damageMultiplier = value;

            public override void ModifyStaminaRegen(ref float staminaRegen)
            {
                staminaRegen *= m_staminaRegenMultiplier;
            }

            public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
            {
                // Modify scales every damage type of the outgoing hit by the same factor, whatever
                // skill the attack uses.
                hitData.m_damage.Modify(m_damageMultiplier);
            }
        }

        public class SE_ZaltevoRingTank : StatusEffect
        {
            /// <summary>
            /// Stored as a fraction (0.06 = 6%). FoodTotalsFromZaltevoRingsPatch applies it, not
            /// this class.
            /// </summary>
            public float m_healthPercentBonus;
            /// <summary>
            /// Applied by this class's own ModifyHealthRegen override, unlike the percent bonus.
            /// </summary>
            public float m_healthRegenMultiplier = 1f;

            public void SetHealthPercentBonus(float value) => m_healthPercentBonus = value;
            public void SetHealthRegenMultiplier(float value) => m_healthRegenMultiplier = value;

            public override void ModifyHealthRegen(ref float regenMultiplier)
            {
                // The multiplier arrives by reference and other effects scale it too, so factors
                // chain: a T5 ring at 1.25 with another 1.15 effect gives 1.4375.
                regenMultiplier *= m_healthRegenMultiplier;
            }
        }

        public class SE_ZaltevoRingArcher : StatusEffect
        {
            /// <summary>
            /// Fraction of total stamina, applied by FoodTotalsFromZaltevoRingsPatch.
            /// </summary>
            public float m_staminaPercentBonus;
            public float m_moveSpeedMultiplier = 1f;

            public void SetStaminaPercentBonus(float value) => m_staminaPercentBonus = value;
            public void SetMoveSpeedMultiplier(float value) => m_moveSpeedMultiplier = value;

            public override void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir)
            {
                // Scales whatever speed reaches this override, e.g. ×1.03 at T3.
                speed *= m_moveSpeedMultiplier;
            }
        }

        public class SE_ZaltevoRingMage : StatusEffect
        {
            /// <summary>
            /// Fraction of total eitr, applied by FoodTotalsFromZaltevoRingsPatch.
            /// </summary>
            public float m_eitrPercentBonus;
            public float m_eitrRegenMultiplier = 1f;

            public void SetEitrPercentBonus(float value) => m_eitrPercentBonus = value;
            public void SetEitrRegenMultiplier(float value) => m_eitrRegenMultiplier = value;

            public override void ModifyEitrRegen(ref float regen)
            {
                // Eitr regen is scaled here, while the eitr percent bonus is left to the food
                // totals patch.
                regen *= m_eitrRegenMultiplier;
            }
        }

        /// <summary>
        /// The health fraction is read by FoodTotalsFromZaltevoRingsPatch, while pickaxe damage and
        /// carry weight go through this class's overrides.
        /// </summary>
        public class SE_ZaltevoRingMiner : StatusEffect
        {
            public float m_carryWeightBonus;
            public float m_healthPercentBonus;
            public float m_pickaxeDamageMultiplier = 1f;

            public void SetCarryWeightBonus(float value) => m_carryWeightBonus = value;
            public void SetPickaxeDamageMultiplier(float value) => m_pickaxeDamageMultiplier = value;
            public void SetHealthPercentBonus(float value) => m_healthPercentBonus = value;

            public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
            {
                // Only the pickaxe component of the hit is scaled, so the other damage types of
                // the same hit are unchanged.
                hitData.m_damage.m_pickaxe *= m_pickaxeDamageMultiplier;
            }

            public override void ModifyMaxCarryWeight(float baseLimit, ref float limit)
            {
                // Added flat on top of the limit it receives, e.g. +375 at T5.
                limit += m_carryWeightBonus;
            }
        }

        public class SE_ZaltevoRingLumberjack : StatusEffect
        {
            public float m_carryWeightBonus;
            public float m_staminaPercentBonus;
            public float m_chopDamageMultiplier = 1f;

            public void SetCarryWeightBonus(float value) => m_carryWeightBonus = value;
            public void SetChopDamageMultiplier(float value) => m_chopDamageMultiplier = value;
            public void SetStaminaPercentBonus(float value) => m_staminaPercentBonus = value;

            public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
            {
                // Only chop damage is scaled; the stamina fraction is applied by
                // FoodTotalsFromZaltevoRingsPatch.
                hitData.m_damage.m_chop *= m_chopDamageMultiplier;
            }

            public override void ModifyMaxCarryWeight(float baseLimit, ref float limit)
            {
                limit += m_carryWeightBonus;
            }
        }

        /// <summary>
        /// The swim speed multiplier is read only by SwimmingReworkedLeviathanSpeedPatch, so
        /// without that plugin only the skill bonus takes effect.
        /// </summary>
        public class SE_ZaltevoRingLeviathan : StatusEffect
        {
            public float m_swimSkillBonus;
            public float m_swimSpeedMultiplier = 1f;

            public void SetSwimSkillBonus(float value) => m_swimSkillBonus = value;
            public void SetSwimSpeedMultiplier(float value) => m_swimSpeedMultiplier = value;

            public override void ModifySkillLevel(Skills.SkillType skill, ref float level)
            {
                // Adds the flat bonus to the swim skill level only, leaving every other skill
                // unchanged.
                if (skill == Skills.SkillType.Swim)
                    level += m_swimSkillBonus;
            }
        }

        public class SE_ZaltevoRingElementalist : StatusEffect
        {
            public override void ModifyDamageMods(ref HitData.DamageModifiers modifiers)
            {
                // Applies the same five resistances that the elementalist ring already carries in
                // its item data, building a new list on each call.
                modifiers.Apply(QuanoDex.CreateElementalistDamageModifiers());
            }
        }

        /// <summary>
        /// Same behaviour as SE_ZaltevoRingDPS, used by the carnage necklace with 1.15 damage and
        /// 1.1 stamina regen.
        /// </summary>
        public class SE_CollierZaltevoDPS : StatusEffect
        {
            public float m_damageMultiplier = 1f;
            public float m_staminaRegenMultiplier = 1f;

            public void SetDamageMultiplier(float value)
            {
                m_damageMultiplier = value;
            }

            public void SetStaminaRegenMultiplier(float value)
            {
                m_staminaRegenMultiplier = value;
            }

            public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
            {
                hitData.m_damage.Modify(m_damageMultiplier);
            }

            public override void ModifyStaminaRegen(ref float staminaRegen)
            {
                staminaRegen *= m_staminaRegenMultiplier;
            }
        }

        /// <summary>
        /// All four multipliers default to 1 and are set together through SetBonuses.
        /// </summary>
        public class SE_CollierZaltevoBerserker : StatusEffect
        {
            public float m_damageDoneMultiplier = 1f;
            public float m_attackStaminaMultiplier = 1f;
            public float m_damageTakenMultiplier = 1f;
            public float m_moveSpeedMultiplier = 1f;

            public void SetBonuses(float damageDone, float attackStamina, float damageTaken, float moveSpeed)
            {
                m_damageDoneMultiplier = damageDone;
                m_attackStaminaMultiplier = attackStamina;
                m_damageTakenMultiplier = damageTaken;
                m_moveSpeedMultiplier = moveSpeed;
            }

            public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
            {
                // ApplyModifier scales the whole outgoing hit, so 1.5 raises every damage type by
                // half.
                hitData.ApplyModifier(m_damageDoneMultiplier);
            }

            public override void OnDamaged(HitData hit, Character attacker)
            {
                // Scales the hit passed to OnDamaged for the wearer: with 1.25, a 40-damage hit
                // becomes 50.
                hit.ApplyModifier(m_damageTakenMultiplier);
            }

            public override void ModifyAttackStaminaUsage(float baseStaminaUse, ref float staminaUse)
            {
                // With 0.5, a swing that costs 20 stamina costs 10.
                staminaUse *= m_attackStaminaMultiplier;
            }

            public override void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir)
            {
                // With 0.9, a base speed of 5 becomes 4.5.
                speed *= m_moveSpeedMultiplier;
            }
        }

        /// <summary>
        /// The flat eitr is read by FoodTotalsFromZaltevoNecklacesPatch; the regen and skill values
        /// act through this class's overrides.
        /// </summary>
        public class SE_CollierZaltevoMage : StatusEffect
        {
            public float m_eitr;
            public float m_skillup;
            /// <summary>
            /// Starts at 0, so SetRegenModifier has to be called before the effect is used, because
            /// ModifyEitrRegen multiplies regen by this value.
            /// </summary>
            public float m_regenModifier;

            public void SetEitr(float eitr)
            {
                m_eitr = eitr;
            }

            public void SetSkill(float skill)
            {
                m_skillup = skill;
            }

            public void SetRegenModifier(float regenModifier)
            {
                m_regenModifier = regenModifier;
            }

            public override void ModifyEitrRegen(ref float regen)
            {
                regen *= m_regenModifier;
            }

            public override void ModifySkillLevel(Skills.SkillType skill, ref float value)
            {
                // The flat skill bonus goes to Blood Magic and Elemental Magic only. The necklace
                // passes 10.
                if (skill == Skills.SkillType.BloodMagic || skill == Skills.SkillType.ElementalMagic)
                    value += m_skillup;
            }
        }

        /// <summary>
        /// m_healthPercentBonus is a fraction read by FoodTotalsFromZaltevoNecklacesPatch, which
        /// multiplies food health by 1 plus the sum; only health regen is handled by this class's
        /// override.
        /// </summary>
        public class SE_CollierZaltevoTank : StatusEffect
        {
            public float m_healthPercentBonus;
            public float m_healthRegenMultiplier = 1f;

            public void SetHealthPercentBonus(float value)
            {
                m_healthPercentBonus = value;
            }

            public void SetHealthRegenMultiplier(float value)
            {
                m_healthRegenMultiplier = value;
            }

            public override void ModifyHealthRegen(ref float regenMultiplier)
            {
                regenMultiplier *= m_healthRegenMultiplier;
            }
        }

        /// <summary>
        /// A single factor applied to health, stamina and eitr regen alike, defaulting to 1.
        /// </summary>
        public class SE_ZaltevoRingGladiator : StatusEffect
        {
            public float m_regenMultiplier = 1f;

            public void SetRegenMultiplier(float value)
            {
                m_regenMultiplier = value;
            }

            public override void ModifyHealthRegen(ref float regenMultiplier)
            {
                regenMultiplier *= m_regenMultiplier;
            }

            public override void ModifyStaminaRegen(ref float staminaRegen)
            {
                staminaRegen *= m_regenMultiplier;
            }

            public override void ModifyEitrRegen(ref float regen)
            {
                regen *= m_regenMultiplier;
            }
        }

        public class SE_CollierZaltevoGladiator : StatusEffect
        {
            /// <summary>
            /// These flat values have no overrides here. FoodTotalsFromZaltevoNecklacesPatch reads
            /// them and adds them to the food totals.
            /// </summary>
            public float m_health;
            public float m_stamina;
            public float m_eitr;

            public void SetBonuses(float health, float stamina, float eitr)
            {
                m_health = health;
                m_stamina = stamina;
                m_eitr = eitr;
            }
        }

        /// <summary>
        /// Scales the swimming plugin's external swim speed multiplier by the wearer's leviathan
        /// ring factor.
        /// </summary>
        [HarmonyPatch]
        public static class SwimmingReworkedLeviathanSpeedPatch
        {
            private static bool Prepare()
            {
                // Returning false makes Harmony skip the class, so the patch exists only when the
                // swimming plugin is loaded.
                return Chainloader.PluginInfos.ContainsKey("elmevel.SwimmingReworked");
            }

            private static MethodBase TargetMethod()
            {
                if (!Chainloader.PluginInfos.TryGetValue("elmevel.SwimmingReworked", out PluginInfo info))
                    return null;

                // The API type is found by name in that plugin's own assembly, so no compile-time
                // reference to it is needed.
                Type swimApi = info.Instance.GetType().Assembly.GetType("SwimmingReworked.SwimAPI");
                return AccessTools.Method(swimApi, "GetExternalSwimSpeedMultiplier", new[] { typeof(Player) });
            }

            [HarmonyPostfix]
            private static void Postfix(Player __0, ref float __result)
            {
                if (__0 == null)
                    return;

                SEMan seman = __0.GetSEMan();
                if (seman == null)
                    return;

                // Stops at the first leviathan effect found, so a second leviathan ring does not
                // multiply the speed again.
                foreach (StatusEffect effect in seman.GetStatusEffects())
                {
                    if (effect is SE_ZaltevoRingLeviathan leviathan)
                    {
                        __result *= leviathan.m_swimSpeedMultiplier;
                        return;
                    }
                }
            }
        }

        [HarmonyPatch]
        public static class Patch_IsNeckItem
        {
            /// <summary>
            /// Without Jewelcrafting there is nothing to patch, and Harmony skips the class.
            /// </summary>
            private static bool Prepare()
            {
                return TargetMethod() != null;
            }

            /// <summary>
            /// Finds Jewelcrafting's Visual type through the loaded plugin's assembly and returns
            /// its IsNeckItem method, or null at any missing step.
            /// </summary>
            private static MethodBase TargetMethod()
            {
                if (!Chainloader.PluginInfos.TryGetValue("org.bepinex.plugins.jewelcrafting", out PluginInfo info))
                    return null;

                Type visual = info.Instance.GetType().Assembly.GetType("Jewelcrafting.Visual");
                if (visual == null)
                    return null;

                return AccessTools.Method(visual, "IsNeckItem");
            }

            /// <summary>
            /// Only ever forces the result to true, so the original answer stands for every item
            /// not named with the necklace prefix.
            /// </summary>
            private static void Postfix(ItemDrop.ItemData item, ref bool __result)
            {
                if (item != null && item.m_dropPrefab != null && item.m_dropPrefab.name.StartsWith("JC_Necklace_Zaltevo"))
                    __result = true;
            }
        }

        /// <summary>
        /// Same lookup as Patch_IsNeckItem, but for IsFingerItem, so Zaltevo rings are accepted in
        /// the finger slot.
        /// </summary>
        [HarmonyPatch]
        public static class Patch_IsFingerItem
        {
            private static bool Prepare()
            {
                return TargetMethod() != null;
            }

            private static MethodBase TargetMethod()
            {
                if (!Chainloader.PluginInfos.TryGetValue("org.bepinex.plugins.jewelcrafting", out PluginInfo info))
                    return null;

                Type visual = info.Instance.GetType().Assembly.GetType("Jewelcrafting.Visual");
                if (visual == null)
                    return null;

                return AccessTools.Method(visual, "IsFingerItem");
            }

            private static void Postfix(ItemDrop.ItemData item, ref bool __result)
            {
                // A null item or a missing drop prefab gives a null name, which the empty check
                // below turns into no change.
                string prefabName = item != null ? item.m_dropPrefab?.name : null;
                if (!string.IsNullOrEmpty(prefabName) && prefabName.StartsWith("JC_Ring_Zaltevo", StringComparison.Ordinal))
                    __result = true;
            }
        }

        /// <summary>
        /// Adds necklace bonuses to the player's food totals: flat eitr, health and stamina and a
        /// health percentage.
        /// </summary>
        [HarmonyPatch(typeof(Player), "GetTotalFoodValue")]
        public static class FoodTotalsFromZaltevoNecklacesPatch
        {
            [HarmonyPostfix]
            private static void Postfix(Player __instance, ref float hp, ref float stamina, ref float eitr)
            {
                if (__instance == null)
                    return;

                // The SEMan and its status effect list are read by field name through Traverse; a
                // null result at either step leaves the totals unchanged.
                SEMan seman = Traverse.Create(__instance).Field("m_seman").GetValue<SEMan>();
                if (seman == null)
                    return;

                List<StatusEffect> effects = Traverse.Create(seman).Field("m_statusEffects").GetValue<List<StatusEffect>>();
                if (effects == null)
                    return;

                float eitrBonus = 0f;
                float healthPercent = 0f;
                float healthBonus = 0f;
                float staminaBonus = 0f;

                foreach (StatusEffect effect in effects)
                {
                    // Sources add up: the mage and gladiator necklaces together would give 50 + 50
                    // = 100 extra eitr.
                    if (effect is SE_CollierZaltevoMage mage && mage.m_eitr != 0f)
                        eitrBonus += mage.m_eitr;

                    if (effect is SE_CollierZaltevoTank tank && tank.m_healthPercentBonus != 0f)
                        healthPercent += tank.m_healthPercentBonus;

                    if (effect is SE_CollierZaltevoGladiator gladiator)
                    {
                        healthBonus += gladiator.m_health;
                        staminaBonus += gladiator.m_stamina;
                        eitrBonus += gladiator.m_eitr;
                    }
                }

                if (eitrBonus != 0f)
                    eitr += eitrBonus;
                // The percentage comes before the flat bonus: hp 200 with the tank necklace (0.1)
                // and the gladiator necklace gives 200 × 1.1 = 220, then 220 + 50 = 270.
                if (healthPercent != 0f)
                    hp *= 1f + healthPercent;
                if (healthBonus != 0f)
                    hp += healthBonus;
                if (staminaBonus != 0f)
                    stamina += staminaBonus;
            }
        }

        /// <summary>
        /// Both this class and FoodTotalsFromZaltevoNecklacesPatch postfix GetTotalFoodValue and
        /// both change hp. When a ring percentage and the gladiator necklace's flat bonus are both
        /// active, the total depends on which postfix runs second. Example with hp 200, Tank ring
        /// T2 and gladiator necklace: necklace first gives (200 + 50) × 1.04 = 260, and ring first
        /// gives 200 × 1.04 + 50 = 258.
        /// </summary>
        [HarmonyPatch(typeof(Player), "GetTotalFoodValue")]
        public static class FoodTotalsFromZaltevoRingsPatch
        {
            [HarmonyPostfix]
            private static void Postfix(Player __instance, ref float hp, ref float stamina, ref float eitr)
            {
                if (__instance == null)
                    return;

                // Uses the public SEMan accessors, unlike the necklace patch, which reads fields
                // through Traverse.
                SEMan seman = __instance.GetSEMan();
                if (seman == null)
                    return;

                float healthPercent = 0f;
                float staminaPercent = 0f;
                float eitrPercent = 0f;

                foreach (StatusEffect effect in seman.GetStatusEffects())
                {
                    // Percentages from every equipped ring are summed before any is applied, so
                    // they add instead of compounding.
                    if (effect is SE_ZaltevoRingTank tank && tank.m_healthPercentBonus != 0f)
                        healthPercent += tank.m_healthPercentBonus;

                    if (effect is SE_ZaltevoRingArcher archer && archer.m_staminaPercentBonus != 0f)
                        staminaPercent += archer.m_staminaPercentBonus;

                    if (effect is SE_ZaltevoRingMage mage && mage.m_eitrPercentBonus != 0f)
                        eitrPercent += mage.m_eitrPercentBonus;

                    if (effect is SE_ZaltevoRingMiner miner && miner.m_healthPercentBonus != 0f)
                        healthPercent += miner.m_healthPercentBonus;

                    if (effect is SE_ZaltevoRingLumberjack lumberjack && lumberjack.m_staminaPercentBonus != 0f)
                        staminaPercent += lumberjack.m_staminaPercentBonus;
                }

                // Example: Tank T5 (0.10) and Miner T5 (0.05) give 0.15, so hp 200 becomes 230.
                if (healthPercent != 0f)
                    hp += hp * healthPercent;
                if (staminaPercent != 0f)
                    stamina += stamina * staminaPercent;
                if (eitrPercent != 0f)
                    eitr += eitr * eitrPercent;
            }
        }

        /// <summary>
        /// Adds armour for each equipped Zaltevo ring or necklace on top of the body armour the
        /// game computes.
        /// </summary>
        [HarmonyPatch(typeof(Player), "GetBodyArmor")]
        public static class ZaltevoJewelryArmorPatch
        {
            [HarmonyPostfix]
            private static void Postfix(Player __instance, ref float __result)
            {
                if (__instance == null)
                    return;

                // Only items reported by GetEquippedItems are counted, so jewelry carried but not
                // worn adds nothing.
                Inventory inventory = __instance.GetInventory();
                if (inventory == null)
                    return;

                foreach (ItemDrop.ItemData item in inventory.GetEquippedItems())
                {
                    if (item == null || item.m_dropPrefab == null)
                        continue;

                    string prefabName = item.m_dropPrefab.name;
                    // Ordinal prefix checks that match the names given to the prefabs in
                    // AddColliers, AddSingleRing and the other builders.
                    if (!prefabName.StartsWith("JC_Ring_Zaltevo", StringComparison.Ordinal) && !prefabName.StartsWith("JC_Necklace_Zaltevo", StringComparison.Ordinal))
                        continue;

                    // Each equipped Zaltevo ring or necklace adds its item quality as armour,
                    // with a floor of 1. A quality 3 ring adds 3, and a quality 0 item still adds
                    // 1. This is added on top of the body armour the game already computed, so the
                    // base m_armor of 1 on these prefabs is not what the player sees.
                    __result += Mathf.Max(1f, item.m_quality);
                }
            }
        }

        /// <summary>
        /// Appends an orange armour line to the tooltip of each Zaltevo ring and necklace.
        /// </summary>
        [HarmonyPatch]
        public static class ZaltevoJewelryArmorTooltipPatch
        {
            private static IEnumerable<MethodBase> TargetMethods()
            {
                // Every GetTooltip overload declared on ItemData is patched, whatever its
                // parameters.
                return AccessTools.GetDeclaredMethods(typeof(ItemDrop.ItemData)).FindAll(m => m.Name == "GetTooltip");
            }

            [HarmonyPostfix]
            private static void Postfix(ItemDrop.ItemData __instance, ref string __result)
            {
                // Empty tooltips and items without a drop prefab are left as they are.
                if (__instance == null || __instance.m_dropPrefab == null || string.IsNullOrEmpty(__result))
                    return;

                string prefabName = __instance.m_dropPrefab.name;
                if (!prefabName.StartsWith("JC_Ring_Zaltevo", StringComparison.Ordinal) && !prefabName.StartsWith("JC_Necklace_Zaltevo", StringComparison.Ordinal))
                    return;

                // Guards against adding a second armour line when the text already contains one.
                if (__result.Contains("Armure :"))
                    return;

                // Must use the same Max(1, quality) rule as ZaltevoJewelryArmorPatch so the
                // tooltip matches the armour actually granted.
                int armor = Mathf.Max(1, __instance.m_quality);
                __result += string.Format("\n<color=orange>Armure : {0}</color>", armor);
            }
        }

        /// <summary>
        /// Member names reach ToString in AddSingleRing and GetRingIcon, so renaming a member
        /// changes both the ring prefab names and the icon asset names looked up in the bundle; the
        /// numeric values are not read in this file.
        /// </summary>
        private enum ZaltevoRingType
        {
            DPS = 0,
            Tank = 1,
            Archer = 2,
            Mage = 3,
            Miner = 4,
            Lumberjack = 5,
            Leviathan = 6
        }
    }
}
