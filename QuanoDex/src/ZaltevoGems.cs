/*
 * Adds four Jewelcrafting gem families (Malachite, Amber, Alexandrite, Azurite), their gem
 * effects, a YAML socket and biome config, and French text. Harmony patches then turn each
 * player's effect powers into game changes. Initialize is the single entry point and does nothing
 * until the Jewelcrafting API is loaded. The patches read powers on every call through
 * GetIncrease, GetReduction and GetResilience. Increases scale by 1 + power/100, and reductions
 * scale by RemainingDamage. Attack speed is hooked into ComfortTweaks' AnimationSpeedManager by
 * reflection, and Azurite power is added to PvpOverhaul resilience, with a resync after each
 * effect recalculation.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using Jewelcrafting;
using Jotunn.Entities;
using Jotunn.Managers;
using HarmonyLib;
using PvpOverhaul.API;
using UnityEngine;

namespace QuanoDex
{
    internal static class ZaltevoGems
    {
        /// <summary>
        /// BepInEx plugin GUID looked up in Chainloader.PluginInfos. Without that plugin, the
        /// attack-speed effect is still registered and configured but has no handler that applies
        /// it.
        /// </summary>
        private const string ComfortTweaksGuid = "xyz.alcan.comfortcalc";
        /// <summary>
        /// Each effect name is used as a key in four places: AddGemEffect, the GetEffectPower
        /// lookups in the patches, the translation keys, and the YAML text. GemConfiguration is
        /// literal text and not built from these constants, so a renamed effect must be changed
        /// there too.
        /// </summary>
        private const string MalachiteAttackSpeed = "Vivacité de la malachite";
        private const string MalachiteHealth = "Vitalité de la malachite";
        private const string MalachiteStamina = "Endurance de la malachite";
        private const string MalachiteDamage = "Puissance de la malachite";
        private const string AmberPierceResistance = "Égide perforante de l'ambre";
        private const string AmberBluntResistance = "Égide contondante de l'ambre";
        private const string AmberSlashResistance = "Égide tranchante de l'ambre";
        private const string AmberShieldReduction = "Rempart d'ambre";
        private const string AmberAttackStamina = "Assaut d'ambre";
        private const string AmberJumpStamina = "Bond d'ambre";
        private const string AlexandriteLightningResistance = "Protection foudroyante de l'alexandrite";
        private const string AlexandritePoisonResistance = "Protection toxique de l'alexandrite";
        private const string AlexandriteFireResistance = "Protection ardente de l'alexandrite";
        private const string AlexandriteSpiritResistance = "Protection spirituelle de l'alexandrite";
        private const string AlexandriteFrostResistance = "Protection glaciale de l'alexandrite";
        private const string AzuriteResilience = "Zaltevo Azurite Resilience";
        /// <summary>
        /// Set only after the API check passes, so a call made before Jewelcrafting loads can be
        /// repeated later and still register everything.
        /// </summary>
        private static bool initialized;

        /// <summary>
        /// YAML given to API.AddGemConfig. Each effect entry names its socket slot or slots, the
        /// gem family, and a power for each of three gem tiers. Effect and gem names must match
        /// those passed to AddGemEffect and RegisterGemFamily. The gems section gives a value per
        /// biome for every family, which is non-zero only in Deep North.
        /// </summary>
        private const string GemConfiguration = """
            Vivacité de la malachite:
              slot: legs
              gem: Malachite
              power: [1, 1.5, 2]
            Vitalité de la malachite:
              slot: chest
              gem: Malachite
              power: [1, 1.5, 2]
            Endurance de la malachite:
              slot: head
              gem: Malachite
              power: [1, 1.5, 2]
            Puissance de la malachite:
              slot: [weapon, bow, crossbow, magic]
              gem: Malachite
              power: [1, 1.5, 2]
            Égide perforante de l'ambre:
              slot: chest
              gem: Amber
              power: [1, 1.5, 2]
            Égide contondante de l'ambre:
              slot: legs
              gem: Amber
              power: [1, 1.5, 2]
            Égide tranchante de l'ambre:
              slot: head
              gem: Amber
              power: [1, 1.5, 2]
            Rempart d'ambre:
              slot: shield
              gem: Amber
              power: [1, 1.5, 2]
            Assaut d'ambre:
              slot: weapon
              gem: Amber
              power: [1, 1.5, 2]
            Bond d'ambre:
              slot: cloak
              gem: Amber
              power: [1, 1.5, 2]
            Protection foudroyante de l'alexandrite:
              slot: chest
              gem: Alexandrite
              power: [1, 1.5, 2]
            Protection toxique de l'alexandrite:
              slot: head
              gem: Alexandrite
              power: [1, 1.5, 2]
            Protection ardente de l'alexandrite:
              slot: legs
              gem: Alexandrite
              power: [1, 1.5, 2]
            Protection spirituelle de l'alexandrite:
              slot: utility
              gem: Alexandrite
              power: [1, 1.5, 2]
            Protection glaciale de l'alexandrite:
              slot: cloak
              gem: Alexandrite
              power: [1, 1.5, 2]
            Zaltevo Azurite Resilience:
              slot: [head, legs, chest, cloak, utility]
              gem: Azurite
              power: [1, 2, 3]
            gems:
              Meadows:
                Malachite: 0
                Amber: 0
                Alexandrite: 0
                Azurite: 0
              Black Forest:
                Malachite: 0
                Amber: 0
                Alexandrite: 0
                Azurite: 0
              Swamp:
                Malachite: 0
                Amber: 0
                Alexandrite: 0
                Azurite: 0
              Mountain:
                Malachite: 0
                Amber: 0
                Alexandrite: 0
                Azurite: 0
              Plains:
                Malachite: 0
                Amber: 0
                Alexandrite: 0
                Azurite: 0
              Mistlands:
                Malachite: 0
                Amber: 0
                Alexandrite: 0
                Azurite: 0
              Ash Lands:
                Malachite: 0
                Amber: 0
                Alexandrite: 0
                Azurite: 0
              Deep North:
                Malachite: 0.0125
                Amber: 0.0125
                Alexandrite: 0.0125
                Azurite: 0.0125
            """;

        public static void Initialize()
        {
            // Returns before setting initialized when the API is not loaded, so the guard does not
            // lock out a later attempt.
            if (initialized || !API.IsLoaded())
                return;
            initialized = true;

            // Effects are registered before AddGemConfig, whose YAML refers to them by name.
            RegisterEffects();
            // The first color tints the shard and gem material. The second color is written to
            // _EmissionColor where the shader has it, and components above 1 make that emission
            // brighter than plain white.
            RegisterGemFamily("Malachite",
                new Color(0.05f, 0.55f, 0.18f, 1f),
                new Color(1.35f, 0.03f, 0.02f, 1f));
            RegisterGemFamily("Amber",
                new Color(0.015f, 0.012f, 0.008f, 1f),
                new Color(1.50f, 0.80f, 0.02f, 1f));
            RegisterGemFamily("Alexandrite",
                new Color(0.92f, 0.96f, 1.00f, 1f),
                new Color(0.05f, 0.40f, 1.40f, 1f));
            RegisterGemFamily("Azurite",
                new Color(0.38f, 0.05f, 0.58f, 1f),
                new Color(1.50f, 0.32f, 0.01f, 1f));
            // Each family above is registered under the same gem name used in the YAML.
            API.AddGemConfig(GemConfiguration);
            RegisterAttackSpeedModifier();
            // Each time Jewelcrafting recalculates effects, the local player's resilience is
            // pushed to PvpOverhaul so that Azurite changes show up.
            API.OnEffectRecalc += SyncLocalResilience;
            AddFrenchTranslations();
        }

        private static void RegisterAttackSpeedModifier()
        {
            // A missing plugin entry and a plugin with a null Instance are both treated as
            // ComfortTweaks not loaded.
            if (!Chainloader.PluginInfos.TryGetValue(ComfortTweaksGuid, out var comfortTweaks) ||
                comfortTweaks.Instance == null)
            {
                Debug.LogWarning("[ZaltevoGems] ComfortTweaks n'est pas chargé, le bonus de vitesse d'attaque de la malachite est désactivé.");
                return;
            }

            var comfortTweaksAssembly = comfortTweaks.Instance.GetType().Assembly;
            // Looked up by bare type name in ComfortTweaks' own assembly. Each step after this is
            // null-conditional, so a missing type ends at the check below.
            var managerType = comfortTweaksAssembly.GetType("AnimationSpeedManager");
            var handlerType = managerType?.GetNestedType("Handler",
                System.Reflection.BindingFlags.Public);
            var addMethod = managerType?.GetMethod("Add", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
            var methodInfo = typeof(ZaltevoGems).GetMethod(nameof(ApplyMalachiteAttackSpeed),
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            if (handlerType == null || addMethod == null || methodInfo == null)
            {
                Debug.LogWarning("[ZaltevoGems] AnimationSpeedManager est introuvable dans ComfortTweaks.");
                return;
            }

            // Delegate.CreateDelegate binds the static method to Handler and throws if its
            // signature does not match.
            var handler = Delegate.CreateDelegate(handlerType, methodInfo);
            addMethod.Invoke(null, new object[] { handler, 400 });
        }

        /// <summary>
        /// Called by ComfortTweaks with the current speed. It only scales players who are
        /// mid-attack; for example, power 2 at speed 1.0 gives 1.02.
        /// </summary>
        private static double ApplyMalachiteAttackSpeed(Character character, double speed)
        {
            if (character is not Player player || !player.InAttack())
                return speed;

            return speed * (1 + GetMalachiteAttackSpeed(player));
        }

        /// <summary>
        /// Uses the cloned gem material when one could be made; otherwise it falls back to the
        /// color-only overloads for the uncut gem, the destructible and the tiered gems.
        /// </summary>
        private static void RegisterGemFamily(string gemName, Color baseColor, Color emissionColor)
        {
            GameObject shard = API.AddShardFromTemplate(gemName, gemName, baseColor);
            var gemMaterial = CreateGemMaterial(gemName, shard, baseColor, emissionColor);

            if (gemMaterial != null)
            {
                GameObject uncut = API.AddUncutFromTemplate(gemName, gemName, gemMaterial);
                API.AddUncutGem(uncut, gemName, null);
                API.AddDestructibleFromTemplate(gemName, gemName, gemMaterial);
                API.AddTieredGemFromTemplate(gemName, gemName, gemMaterial, baseColor);
            }
            else
            {
                GameObject uncut = API.AddUncutFromTemplate(gemName, gemName, baseColor);
                API.AddUncutGem(uncut, gemName, null);
                API.AddDestructibleFromTemplate(gemName, gemName, baseColor);
                API.AddTieredGemFromTemplate(gemName, gemName, baseColor);
            }
        }

        /// <summary>
        /// Copies the material of the shard's Custom_Color_Mesh and recolors the copy. It assigns
        /// the copy back to that renderer, so the shard and the other prefabs made in
        /// RegisterGemFamily share one material. It returns null when the child or renderer path is
        /// missing.
        /// </summary>
        private static Material CreateGemMaterial(string gemName, GameObject shard, Color baseColor, Color emissionColor)
        {
            if (shard == null)
                return null;

            var attach = shard.transform.Find("attach/Custom_Color_Mesh");
            var renderer = attach != null ? attach.GetComponent<MeshRenderer>() : null;
            var vanillaMaterial = renderer != null ? renderer.sharedMaterial : null;
            if (vanillaMaterial == null)
                return null;

            var gemMaterial = new Material(vanillaMaterial)
            {
                name = $"Zaltevo_{gemName}_Gem_Material"
            };
            // Each color is set only if the shader has that property, so one code path serves
            // shaders that use _Color, _BaseColor or both.
            if (gemMaterial.HasProperty(ColorProperty))
                gemMaterial.SetColor(ColorProperty, baseColor);
            if (gemMaterial.HasProperty(BaseColorProperty))
                gemMaterial.SetColor(BaseColorProperty, baseColor);
            if (gemMaterial.HasProperty(EmissionColorProperty))
            {
                // Unity shaders like Standard only draw emission with the _EMISSION keyword on, so
                // the emission color alone would have no visible effect.
                gemMaterial.EnableKeyword("_EMISSION");
                gemMaterial.SetColor(EmissionColorProperty, emissionColor);
            }
            renderer.sharedMaterial = gemMaterial;
            return gemMaterial;
        }

        /// <summary>
        /// Property IDs cached once so SetColor and HasProperty avoid string lookups.
        /// </summary>
        private static readonly int ColorProperty = Shader.PropertyToID("_Color");
        private static readonly int BaseColorProperty = Shader.PropertyToID("_BaseColor");
        private static readonly int EmissionColorProperty = Shader.PropertyToID("_EmissionColor");

        private static void RegisterEffects()
        {
            // The struct type argument decides which power attribute Jewelcrafting uses to combine
            // this effect's sockets and which struct GetEffectPower returns.
            API.AddGemEffect<IncreasePercentPower>(
                MalachiteAttackSpeed,
                "Increases attack speed.",
                "Attack speed is increased by $1%.");
            API.AddGemEffect<IncreasePercentPower>(
                MalachiteHealth,
                "Increases maximum health.",
                "Maximum health is increased by $1%.");
            API.AddGemEffect<IncreasePercentPower>(
                MalachiteStamina,
                "Increases maximum stamina.",
                "Maximum stamina is increased by $1%.");
            API.AddGemEffect<IncreasePercentPower>(
                MalachiteDamage,
                "Increases weapon damage.",
                "All damage dealt by the socketed weapon is increased by $1%.");
            API.AddGemEffect<ReductionPercentPower>(
                AmberPierceResistance,
                "Reduces piercing damage taken.",
                "Piercing damage taken is reduced by $1%.");
            API.AddGemEffect<ReductionPercentPower>(
                AmberBluntResistance,
                "Reduces blunt damage taken.",
                "Blunt damage taken is reduced by $1%.");
            API.AddGemEffect<ReductionPercentPower>(
                AmberSlashResistance,
                "Reduces slashing damage taken.",
                "Slashing damage taken is reduced by $1%.");
            API.AddGemEffect<ReductionPercentPower>(
                AmberShieldReduction,
                "Reduces all damage taken while using a shield.",
                "All damage taken is reduced by $1%.");
            API.AddGemEffect<ReductionPercentPower>(
                AmberAttackStamina,
                "Reduces melee attack stamina usage.",
                "Melee attack stamina usage is reduced by $1%.");
            API.AddGemEffect<ReductionPercentPower>(
                AmberJumpStamina,
                "Reduces jump stamina usage.",
                "Jump stamina usage is reduced by $1%.");
            API.AddGemEffect<ReductionPercentPower>(
                AlexandriteLightningResistance,
                "Reduces lightning damage taken.",
                "Lightning damage taken is reduced by $1%.");
            API.AddGemEffect<ReductionPercentPower>(
                AlexandritePoisonResistance,
                "Reduces poison damage taken.",
                "Poison damage taken is reduced by $1%.");
            API.AddGemEffect<ReductionPercentPower>(
                AlexandriteFireResistance,
                "Reduces fire damage taken.",
                "Fire damage taken is reduced by $1%.");
            API.AddGemEffect<ReductionPercentPower>(
                AlexandriteSpiritResistance,
                "Reduces spirit damage taken.",
                "Spirit damage taken is reduced by $1%.");
            API.AddGemEffect<ReductionPercentPower>(
                AlexandriteFrostResistance,
                "Reduces frost damage taken.",
                "Frost damage taken is reduced by $1%.");
            API.AddGemEffect<ResiliencePower>(
                AzuriteResilience,
                "Increases PvP resilience.",
                "PvP resilience is increased by $1.");
        }

        /// <summary>
        /// Read through GetIncrease; Power is a percentage, so 1.5 means +1.5%.
        /// </summary>
        public struct IncreasePercentPower
        {
            [MultiplicativePercentagePower] public float Power;
        }

        /// <summary>
        /// Read through GetReduction and fed to RemainingDamage as a percentage.
        /// </summary>
        public struct ReductionPercentPower
        {
            [InverseMultiplicativePercentagePower] public float Power;
        }

        /// <summary>
        /// Read through GetResilience and added directly to PvpOverhaul resilience.
        /// </summary>
        public struct ResiliencePower
        {
            [AdditivePower] public float Power;
        }

        [HarmonyPatch(typeof(Character), nameof(Character.GetMaxHealth))]
        private static class MalachiteHealthPatch
        {
            private static void Postfix(Character __instance, ref float __result)
            {
                // Applied after the game's own value and only to players; for example 100 health
                // with power 1.5 gives 101.5.
                if (__instance is Player player)
                    __result *= 1 + GetIncrease(player, MalachiteHealth) / 100;
            }
        }

        [HarmonyPatch(typeof(Player), nameof(Player.GetMaxStamina))]
        private static class MalachiteStaminaPatch
        {
            private static void Postfix(Player __instance, ref float __result)
            {
                // Same scaling as health; with power 0 the result is unchanged.
                __result *= 1 + GetIncrease(__instance, MalachiteStamina) / 100;
            }
        }

        /// <summary>
        /// Patched by method name. Both this prefix and GemDamageReductionPatch modify the same hit
        /// with no set order between them. Their scalings are all multiplications, so the result is
        /// the same either way.
        /// </summary>
        [HarmonyPatch(typeof(Character), "RPC_Damage")]
        private static class MalachiteDamagePatch
        {
            private static void Prefix(Character __instance, HitData hit)
            {
                // The boost applies against any Character, not only players, and never to hits a
                // player deals to themselves.
                if (hit?.GetAttacker() is Player player && player != __instance)
                    hit.ApplyModifier(1 + GetIncrease(player, MalachiteDamage) / 100);
            }
        }

        [HarmonyPatch(typeof(Character), "RPC_Damage")]
        private static class GemDamageReductionPatch
        {
            private static void Prefix(Character __instance, HitData hit)
            {
                if (__instance is not Player player || hit == null)
                    return;
                // Self-inflicted hits keep their full damage and skip every gem reduction.
                if (hit.GetAttacker() is Player attacker && attacker == player)
                    return;

                // Each damage type is scaled by its own gem; for example a pierce reduction of 2
                // turns 50 pierce into 49.
                hit.m_damage.m_pierce *= RemainingDamage(GetReduction(player, AmberPierceResistance));
                hit.m_damage.m_blunt *= RemainingDamage(GetReduction(player, AmberBluntResistance));
                hit.m_damage.m_slash *= RemainingDamage(GetReduction(player, AmberSlashResistance));
                hit.m_damage.m_lightning *= RemainingDamage(GetReduction(player, AlexandriteLightningResistance));
                hit.m_damage.m_poison *= RemainingDamage(GetReduction(player, AlexandritePoisonResistance));
                hit.m_damage.m_fire *= RemainingDamage(GetReduction(player, AlexandriteFireResistance));
                hit.m_damage.m_spirit *= RemainingDamage(GetReduction(player, AlexandriteSpiritResistance));
                hit.m_damage.m_frost *= RemainingDamage(GetReduction(player, AlexandriteFrostResistance));
                // Scales the whole hit. There is no blocking or shield check here; the power only
                // comes from the shield slot given in GemConfiguration.
                hit.ApplyModifier(RemainingDamage(GetReduction(player, AmberShieldReduction)));
            }
        }

        [HarmonyPatch(typeof(SEMan), nameof(SEMan.ModifyAttackStaminaUsage))]
        private static class AmberAttackStaminaPatch
        {
            /// <summary>
            /// Harmony's triple-underscore parameter reads SEMan's private m_character field.
            /// staminaUse is the by-ref argument changed in place after the original method.
            /// </summary>
            private static void Postfix(Character ___m_character, ref float staminaUse)
            {
                if (___m_character is Player player)
                    staminaUse *= RemainingDamage(GetReduction(player, AmberAttackStamina));
            }
        }

        [HarmonyPatch(typeof(SEMan), nameof(SEMan.ModifyJumpStaminaUsage))]
        private static class AmberJumpStaminaPatch
        {
            private static void Postfix(Character ___m_character, ref float staminaUse)
            {
                if (___m_character is Player player)
                    staminaUse *= RemainingDamage(GetReduction(player, AmberJumpStamina));
            }
        }

        /// <summary>
        /// Adds Azurite power as flat points to PvpOverhaul's equipped resilience; per the YAML,
        /// that is 1, 2 or 3 for a single socket.
        /// </summary>
        [HarmonyPatch(typeof(PvpResilienceAPI), nameof(PvpResilienceAPI.GetLocalEquippedResilience))]
        private static class AzuriteResiliencePatch
        {
            private static void Postfix(Player player, ref float __result)
            {
                __result += GetResilience(player);
            }
        }

        private static float GetMalachiteAttackSpeed(Player player)
        {
            // Converts the percent to a fraction: power 2 gives 0.02.
            return GetIncrease(player, MalachiteAttackSpeed) / 100;
        }

        private static void SyncLocalResilience()
        {
            // Only the local player is resynced; m_localPlayer is null when no player is spawned.
            if (Player.m_localPlayer != null)
            {
                PvpResilienceAPI.SyncLocalPlayerResilienceDelayed(Player.m_localPlayer);
            }
        }

        private static float GetIncrease(Player player, string effect)
        {
            // A null player gives 0, so every multiplier built from it becomes 1.
            return player == null ? 0 : API.GetEffectPower<IncreasePercentPower>(player, effect).Power;
        }

        private static float GetReduction(Player player, string effect)
        {
            return player == null ? 0 : API.GetEffectPower<ReductionPercentPower>(player, effect).Power;
        }

        private static float GetResilience(Player player)
        {
            return player == null ? 0 : API.GetEffectPower<ResiliencePower>(player, AzuriteResilience).Power;
        }

        private static float RemainingDamage(float reduction)
        {
            // Clamped to 0..100 percent, so the factor stays within 0..1: 2 gives 0.98, 150 gives
            // 0, and -10 gives 1.
            return 1f - Mathf.Clamp(reduction, 0, 100) / 100f;
        }

        /// <summary>
        /// All entries are collected into one dictionary and registered once under French. The
        /// effect name doubles as the French display name, except Azurite, which gets a French name
        /// of its own.
        /// </summary>
        private static void AddFrenchTranslations()
        {
            var translations = new Dictionary<string, string>();
            // The key is the lowercase form of the gem name given to RegisterGemFamily, which the
            // jc_ keys below are built from.
            AddGemTranslations(translations, "malachite", "Malachite", "Malachite simple", "Malachite avancée", "Malachite parfaite");
            AddGemTranslations(translations, "amber", "Ambre", "Ambre simple", "Ambre avancé", "Ambre parfait");
            AddGemTranslations(translations, "alexandrite", "Alexandrite", "Alexandrite simple", "Alexandrite avancée", "Alexandrite parfaite");
            AddGemTranslations(translations, "azurite", "Azurite", "Azurite simple", "Azurite avancée", "Azurite parfaite");
            AddEffectTranslation(translations, MalachiteAttackSpeed, MalachiteAttackSpeed, "Augmente la vitesse d'attaque.", "La vitesse d'attaque est augmentée de $1%.");
            AddEffectTranslation(translations, MalachiteHealth, MalachiteHealth, "Augmente la vie maximale.", "La vie maximale est augmentée de $1%.");
            AddEffectTranslation(translations, MalachiteStamina, MalachiteStamina, "Augmente l'endurance maximale.", "L'endurance maximale est augmentée de $1%.");
            AddEffectTranslation(translations, MalachiteDamage, MalachiteDamage, "Augmente les dégâts de l'arme.", "Tous les dégâts de l'arme sertie sont augmentés de $1%.");
            AddEffectTranslation(translations, AmberPierceResistance, AmberPierceResistance, "Réduit les dégâts perforants subis.", "Les dégâts perforants subis sont réduits de $1%.");
            AddEffectTranslation(translations, AmberBluntResistance, AmberBluntResistance, "Réduit les dégâts contondants subis.", "Les dégâts contondants subis sont réduits de $1%.");
            AddEffectTranslation(translations, AmberSlashResistance, AmberSlashResistance, "Réduit les dégâts tranchants subis.", "Les dégâts tranchants subis sont réduits de $1%.");
            AddEffectTranslation(translations, AmberShieldReduction, AmberShieldReduction, "Réduit tous les dégâts subis avec un bouclier serti.", "Tous les dégâts subis sont réduits de $1%.");
            AddEffectTranslation(translations, AmberAttackStamina, AmberAttackStamina, "Réduit le coût d'endurance des attaques de mêlée.", "Le coût d'endurance des attaques de mêlée est réduit de $1%.");
            AddEffectTranslation(translations, AmberJumpStamina, AmberJumpStamina, "Réduit le coût d'endurance des sauts.", "Le coût d'endurance des sauts est réduit de $1%.");
            AddEffectTranslation(translations, AlexandriteLightningResistance, AlexandriteLightningResistance, "Réduit les dégâts de foudre subis.", "Les dégâts de foudre subis sont réduits de $1%.");
            AddEffectTranslation(translations, AlexandritePoisonResistance, AlexandritePoisonResistance, "Réduit les dégâts de poison subis.", "Les dégâts de poison subis sont réduits de $1%.");
            AddEffectTranslation(translations, AlexandriteFireResistance, AlexandriteFireResistance, "Réduit les dégâts de feu subis.", "Les dégâts de feu subis sont réduits de $1%.");
            AddEffectTranslation(translations, AlexandriteSpiritResistance, AlexandriteSpiritResistance, "Réduit les dégâts d'esprit subis.", "Les dégâts d'esprit subis sont réduits de $1%.");
            AddEffectTranslation(translations, AlexandriteFrostResistance, AlexandriteFrostResistance, "Réduit les dégâts de givre subis.", "Les dégâts de givre subis sont réduits de $1%.");
            AddEffectTranslation(translations, AzuriteResilience, "Résilience de l'azurite", "Augmente la résilience en combat JcJ.", "La résilience JcJ est augmentée de $1.");

            // Jotunn's AddTranslation takes the language by ref, so it needs a local variable
            // rather than a literal.
            var localization = LocalizationManager.Instance.GetLocalization();
            var language = "French";
            localization.AddTranslation(ref language, translations);
        }

        private static void AddGemTranslations(Dictionary<string, string> translations, string key,
            string displayName, string simpleName, string advancedName, string perfectName)
        {
            // One shared description is used for the shard and every socket tier.
            var description = "Une gemme pouvant être sertie dans une pièce d'équipement.";
            var lowerName = displayName.ToLowerInvariant();
            // French elision: names starting with a vowel, y or h take "d'". Example: "ambre" →
            // "d'ambre", "malachite" → "de malachite". An empty display name would throw on
            // lowerName[0].
            var definiteOf = "aeiouyh".IndexOf(lowerName[0]) >= 0 ? $"d'{lowerName}" : $"de {lowerName}";

            // Keys follow fixed jc_ patterns around the gem key. For Amber they give
            // "jc_adv_amber_socket" and "Éclat d'ambre" for the shattered crystal.
            translations[$"jc_merged_gemstone_{key}"] = displayName;
            translations[$"jc_shattered_{key}_crystal"] = $"Éclat {definiteOf}";
            translations[$"jc_shattered_{key}_crystal_description"] = description;
            translations[$"jc_uncut_{key}_stone"] = $"{displayName} brute";
            translations[$"jc_uncut_{key}_stone_description"] = "Une gemme brute pouvant être taillée à la table du lapidaire.";
            translations[$"jc_{key}_socket"] = simpleName;
            translations[$"jc_{key}_socket_description"] = description;
            translations[$"jc_adv_{key}_socket"] = advancedName;
            translations[$"jc_adv_{key}_socket_description"] = description;
            translations[$"jc_perfect_{key}_socket"] = perfectName;
            translations[$"jc_perfect_{key}_socket_description"] = description;
            translations[$"jc_raw_{key}_gemstone"] = $"Formation {definiteOf}";
        }

        private static void AddEffectTranslation(Dictionary<string, string> translations,
            string effect, string name, string description, string detailedDescription)
        {
            // Spaces become underscores and ToLowerInvariant keeps accents and apostrophes. So
            // "Zaltevo Azurite Resilience" gives "jc_effect_zaltevo_azurite_resilience", and
            // "Égide perforante de l'ambre" gives "jc_effect_égide_perforante_de_l'ambre".
            string prefix = "jc_effect_" + effect.Replace(" ", "_").ToLowerInvariant();
            translations[prefix] = name;
            translations[prefix + "_desc"] = description;
            translations[prefix + "_desc_detail"] = detailedDescription;
        }
    }
}
