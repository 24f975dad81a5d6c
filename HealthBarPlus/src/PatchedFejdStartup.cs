/*
 * Postfix on the main menu's SetupGui that reads the game version from the version label and logs
 * an error when it differs from the version the plugin declares.
 */
using HarmonyLib;
using UnityEngine.UI;

namespace Health_Bar_Plus;

[HarmonyPatch(typeof(FejdStartup))]
public static class PatchedFejdStartup
{
    [HarmonyPatch(nameof(FejdStartup.SetupGui))]
    [HarmonyPostfix]
    public static void SetupGui(FejdStartup __instance)
    {
        // Takes the second space-separated token and cuts it at '@', so a label "X 1.2@b" yields
        // "1.2"; the label must contain at least one space.
        string valheimVersion = __instance.m_versionLabel.text.Split(' ')[1].Split('@')[0];

        if (HealthBarPlus.ValheimVersion != valheimVersion)
        {
            HealthBarPlus.Logger.LogError($"Plugin is for valheim v{HealthBarPlus.ValheimVersion} and the game version is {valheimVersion}");
            HealthBarPlus.Logger.LogError("It may not work correctly, wait for the plugin update if so !");
        }
    }
}
