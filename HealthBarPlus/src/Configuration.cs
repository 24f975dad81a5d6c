/*
 * Loads the plugin's settings from a .cfg file named after the plugin GUID in the BepInEx config
 * folder and exposes them as read-only static properties. InitConfiguration must run first: it
 * creates the ConfigFile, binds the entries, runs CheckConfiguration, logs the values when debug
 * is on, and saves the file. Until then every property dereferences a null entry and throws. Other
 * classes read the properties on each use, so they see the bound entry's current value.
 */
using System;
using System.IO;
using BepInEx;
using BepInEx.Configuration;

namespace Health_Bar_Plus;

public static class Configuration
{
    /// <summary>
    /// Created in InitValues; each ConfigEntry below is bound to it, and InitConfiguration saves it
    /// after the checks.
    /// </summary>
    private static ConfigFile _configFile;

    // -----------------------------
    // ---------- General ----------
    // -----------------------------

    private static ConfigEntry<bool> _enable;
    private static ConfigEntry<bool> _lifeInPercentage;
    /// <summary>
    /// Bound with default 46; if the file holds another value, say 12, CheckConfiguration logs a
    /// warning and writes 46 back.
    /// </summary>
    private static ConfigEntry<int> _nexusID;

    public static bool Enable => _enable.Value;
    public static bool LifeInPercentage => _lifeInPercentage.Value;
    public static int NexusID => _nexusID.Value;

    // -----------------------------
    // ---------- Debug ------------
    // -----------------------------

    private static ConfigEntry<bool> _debug;

    public static bool Debug => _debug.Value;


    // ------------------------------
    // ---------- Methods -----------
    // ------------------------------

    public static void InitConfiguration()
    {
        HealthBarPlus.Logger.LogInfo("Trying to load configuration");
        InitValues();
        CheckConfiguration();

        if (_debug.Value)
        {
            HealthBarPlus.Logger.LogWarning("[DEBUG] Configuration.initConfiguration : enable = " + _enable.Value);
            HealthBarPlus.Logger.LogWarning("[DEBUG] Configuration.initConfiguration : lifeInPercentage = " + _lifeInPercentage.Value);
            HealthBarPlus.Logger.LogWarning("[DEBUG] Configuration.initConfiguration : nexusID = " + _nexusID.Value);
            HealthBarPlus.Logger.LogWarning("[DEBUG] Configuration.initConfiguration : debug = " + _debug.Value);
        }

        // Saving after CheckConfiguration writes any reset value back to disk, so a changed
        // NexusID is restored in the file too.
        _configFile.Save();
        HealthBarPlus.Logger.LogInfo("Succesfully loaded configuration");
    }

    private static void InitValues()
    {
        // The second argument asks ConfigFile to save as soon as it is created, so a missing file
        // is written out with the defaults.
        _configFile = new ConfigFile(Path.Combine(Paths.ConfigPath, HealthBarPlus.PluginGuid + ".cfg"), true);

        // Bind returns the value already stored under this section and key if there is one,
        // otherwise the given default; the description is written into the file above the key.
        _enable = _configFile.Bind("General",
            "enable",
            true,
            "Description : Enable / disable the mod" + Environment.NewLine
            + "Values : true; false");

        _lifeInPercentage = _configFile.Bind("General",
            "lifeInPercentage",
            false,
            "Description : Show the life in percentage" + Environment.NewLine
            + "Values : true; false");

        _nexusID = _configFile.Bind("General",
            "NexusID",
            46,
            "Nexus mod ID for updates, don't touch it");

        _debug = _configFile.Bind("Debug",
            "debug",
            false,
            "Description : Enable / disable the debug mode" + Environment.NewLine
            + "Values : true; false");
    }

    /// <summary>
    /// Compares the loaded values with what the plugin expects and resets an entry to its default,
    /// logging the previous value before overwriting it.
    /// </summary>
    private static void CheckConfiguration()
    {
        if (_enable.Value && !_enable.Value)
        {
            HealthBarPlus.Logger.LogWarning("Config \"enable\" was resseted to default : true (before " + _enable.Value + ")");
            _enable.Value = true;
        }

        if (_lifeInPercentage.Value && !_lifeInPercentage.Value)
        {
            HealthBarPlus.Logger.LogWarning("Config \"lifeInPercentage\" was resseted to default : false (before " + _lifeInPercentage.Value + ")");
            _lifeInPercentage.Value = false;
        }

        if (_nexusID.Value != 46)
        {
            HealthBarPlus.Logger.LogWarning("Config \"nexusID\" was resseted to default : 46 (before " + _nexusID.Value + ")");
            _nexusID.Value = 46;
        }

        if (_debug.Value && !_debug.Value)
        {
            HealthBarPlus.Logger.LogWarning("Config \"debug\" was resseted to default : true (before " + _debug.Value + ")");
            _debug.Value = false;
        }
    }
}
