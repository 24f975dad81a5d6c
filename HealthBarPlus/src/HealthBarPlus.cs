/*
 * BepInEx entry point for Valheim. On Awake it registers its own log source, loads the
 * configuration, and applies the Harmony patches in the assembly only when the mod is enabled. The
 * GUID serves as both the config file name and the Harmony ID, and ValheimVersion is the value the
 * main-menu patch compares with the game's version label.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;


namespace Health_Bar_Plus;

[BepInPlugin(_pluginGuid, _pluginName, _pluginVersion)]
[BepInProcess("valheim.exe")]
public class HealthBarPlus : BaseUnityPlugin
{
    // ------------------------------
    // ---------- Properties --------
    // ------------------------------
    public static string PluginGuid { get => _pluginGuid; }
    public static string ValheimVersion { get => _valheimVersion; }

    // ---------------------------
    // ---------- Fields ---------
    // ---------------------------

    private const string _pluginGuid = "com.velsatra.health_bar_plus";
    private const string _pluginName = "Health Bar Plus";
    private const string _pluginVersion = "1.1.3";

    private const string _valheimVersion = "0.146.11";
    /// <summary>
    /// Shared by all classes; its messages reach BepInEx's log output only after Awake adds it to
    /// Logger.Sources.
    /// </summary>
    public static ManualLogSource Logger = new ManualLogSource(_pluginName);


    // ------------------------------
    // ---------- Methods -----------
    // ------------------------------

    public void Awake()
    {
        BepInEx.Logging.Logger.Sources.Add(Logger);

        // Must run before Configuration.Enable is read below, because the config entries are only
        // bound inside this call.
        Configuration.InitConfiguration();

        if (Configuration.Enable)
        {
            Harmony harmony = new(_pluginGuid);
            // PatchAll scans this assembly for [HarmonyPatch] classes, here PatchedCharacter and
            // PatchedFejdStartup; when the mod is disabled neither the hover text nor the version
            // check is applied.
            harmony.PatchAll();
        }
        else if (!Configuration.Enable && Configuration.Debug)
        {
            Logger.LogWarning("[DEBUG] Mod disable, patch skipped.");
        }

        Logger.LogInfo($"Succesfully loaded {_pluginName} {_pluginVersion}");
    }
}
