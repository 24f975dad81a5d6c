/*
 * Patches Character.Damage so that a player attacker with the Overexertion gem effect loses a
 * fixed amount from their Rested status duration. The size of that amount depends on the penalty
 * value. Prepare resolves the ComfortTweaks and Jewelcrafting members by reflection once and fills
 * the static fields that the patch and helpers share. Prefix runs before other prefixes and
 * records the Rested effect, its m_ttl before the call, and the fixed cost in __state. Postfix
 * runs after other postfixes and writes m_ttl from those saved values.
 */
using HarmonyLib;
using BepInEx;
using System;
using System.Reflection;
using Jewelcrafting;
using Jotunn.Entities;
using BepInEx.Logging;
using Jotunn.Managers;
using Jotunn.Configs;
using UnityEngine;

namespace QuanoDex
{
    internal static class ZaltevoGemTweaks
    {
        /// <summary>
        /// Name passed to GetEffectPower; it must match the name the effect is registered under.
        /// </summary>
        private const string OverexertionEffect = "Overexertion";
        /// <summary>
        /// Fixed amounts taken from Rested's m_ttl, picked by GetFixedRestedCost from the penalty
        /// value.
        /// </summary>
        private const float SimpleRestedCost = 15f;
        private const float AdvancedRestedCost = 25f;
        private const float PerfectRestedCost = 45f;

        /// <summary>
        /// Carries data from Prefix to Postfix of the same Damage call through Harmony's __state; a
        /// null Rested tells Postfix to do nothing.
        /// </summary>
        private struct RestedCostState
        {
            public StatusEffect Rested;
            public float OriginalTtl;
            public float FixedCost;
        }

        [HarmonyPatch(typeof(Character), nameof(Character.Damage))]
        private static class OverexertionFixedRestedCostPatch
        {
            /// <summary>
            /// Harmony calls Prepare before patching and skips the patch when it returns false, so
            /// the patch is absent if any reflected member is missing.
            /// </summary>
            private static bool Prepare()
            {
                return ResolveMembers();
            }

            [HarmonyPrefix, HarmonyPriority(Priority.First)]
            private static void Prefix(HitData hit, ref RestedCostState __state)
            {
                // Returning here leaves __state at its default, with Rested null, so Postfix makes
                // no change.
                if (!API.IsLoaded() || !IsComfortTweaksEnabled() || hit?.GetAttacker() is not Player player)
                {
                    return;
                }

                // The closed generic GetEffectPower<Config> returns the config struct boxed, and
                // Penalty is read from it by reflection.
                object effect = getEffectPowerMethod.Invoke(null, new object[] { player, OverexertionEffect });
                float penalty = Convert.ToSingle(penaltyField.GetValue(effect));
                StatusEffect rested = player.GetSEMan().GetStatusEffect(RestedHash);
                // A penalty of zero or below means no Overexertion power, so nothing is recorded.
                if (rested == null || penalty <= 0f) return;

                __state.Rested = rested;
                __state.OriginalTtl = rested.m_ttl;
                __state.FixedCost = GetFixedRestedCost(penalty);
            }

            [HarmonyPostfix, HarmonyPriority(Priority.Last)]
            private static void Postfix(RestedCostState __state)
            {
                if (__state.Rested != null)
                {
                    // Built from the m_ttl saved before the call, so any change made to it during
                    // Damage is replaced; for example 600 saved and cost 25 gives 575.
                    __state.Rested.m_ttl = __state.OriginalTtl - __state.FixedCost;
                }
            }
        }

        private static readonly int RestedHash = "Rested".GetStableHashCode();
        private static bool ResolveMembers()
        {
            // The '+' is reflection syntax for the nested type Config inside Overexertion.
            Type configType = AccessTools.TypeByName("ComfortTweaks.gems.Overexertion+Config");
            Type comfortTweaksType = AccessTools.TypeByName("ComfortTweaks.ComfortTweaks");
            if (configType == null || comfortTweaksType == null)
            {
                return false;
            }

            penaltyField = AccessTools.Field(configType, "Penalty");
            comfortEnabledField = AccessTools.Field(comfortTweaksType, "isEnabled");
            comfortEnabledValueProperty = comfortEnabledField?.FieldType.GetProperty("Value");
            // Picks the generic two-parameter GetEffectPower overload and closes it over the
            // ComfortTweaks config type.
            foreach (MethodInfo candidate in typeof(API).GetMethods(BindingFlags.Public | BindingFlags.Static))
            {
                if (candidate.Name == nameof(API.GetEffectPower) && candidate.IsGenericMethodDefinition &&
                    candidate.GetParameters().Length == 2)
                {
                    getEffectPowerMethod = candidate.MakeGenericMethod(configType);
                    break;
                }
            }

            return getEffectPowerMethod != null && penaltyField != null && comfortEnabledField != null &&
                comfortEnabledValueProperty != null;
        }

        private static MethodInfo getEffectPowerMethod;
        private static FieldInfo penaltyField;
        private static FieldInfo comfortEnabledField;
        private static PropertyInfo comfortEnabledValueProperty;

        private static bool IsComfortTweaksEnabled()
        {
            object value = comfortEnabledField.GetValue(null);
            // A null isEnabled value counts as disabled; otherwise Value is unboxed as bool.
            return value != null && (bool)comfortEnabledValueProperty.GetValue(value, null);
        }

        private static float GetFixedRestedCost(float penalty)
        {
            // Thresholds: below 1.5 gives 15, below 3 gives 25, anything else gives 45; so 1 → 15,
            // 1.5 → 25, 3 → 45.
            if (penalty <= 0f) return 0f;
            if (penalty < 1.5f) return SimpleRestedCost;
            if (penalty < 3f) return AdvancedRestedCost;
            return PerfectRestedCost;
        }
    }
}
