/*
 * Harmony postfix on Character.GetHoverName that replaces the returned name with the localized
 * m_name followed by the character's health, shown as current/max or, when LifeInPercentage is
 * set, as a percentage.
 */
using System;
using BepInEx.Logging;
using HarmonyLib;
using Object = UnityEngine.Object;

namespace Health_Bar_Plus;

[HarmonyPatch(typeof(Character))]
public static class PatchedCharacter
{
    [HarmonyPatch(nameof(Character.GetHoverName))]
    [HarmonyPostfix]
    public static void GetHoverName(Character __instance, ref string __result)
    {
        // Both values are rounded to one decimal before display, so a health of 37.46 out of 120
        // appears as 37.5/120.
        double actualLife = Math.Round(__instance.GetHealth(), 1);
        double maxLife = Math.Round(__instance.GetMaxHealth(), 1);
        String lifeToShow = actualLife + "/" + maxLife;


        if (Configuration.LifeInPercentage)
        {
            // Computed from the already rounded values; for example 30 out of 120 gives 0.25 * 100
            // = 25%.
            lifeToShow = Math.Round((actualLife / maxLife) * 100, 1) + "%";
        }

        // Built from m_name rather than __result, so the game's original hover text is not reused;
        // __result is only written to the debug log below.
        String hoverName = Localization.instance.Localize(__instance.m_name) + " - " + lifeToShow;

        if (Configuration.Debug)
        {
            HealthBarPlus.Logger.LogWarning("[DEBUG] PatchedCharacter.GetHoverName : mobName = " + __result);
            HealthBarPlus.Logger.LogWarning("[DEBUG] PatchedCharacter.GetHoverName : actualLife = " + actualLife);
            HealthBarPlus.Logger.LogWarning("[DEBUG] PatchedCharacter.GetHoverName : maxLife = " + maxLife);
            HealthBarPlus.Logger.LogWarning("[DEBUG] PatchedCharacter.GetHoverName : lifeToShow = " + lifeToShow);
            HealthBarPlus.Logger.LogWarning("[DEBUG] PatchedCharacter.GetHoverName : hoverName = " + hoverName);
        }

        // Assigning the ref result replaces the string the game displays for the hovered
        // character.
        __result = hoverName;
    }
}
