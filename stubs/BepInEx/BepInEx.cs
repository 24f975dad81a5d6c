// Stand-in for BepInEx, the mod loader: plug-in attributes, paths, the chainloader, configuration
// files and log sources.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = System.Version.TryParse(Version, out var v) ? v : new Version(0, 0);
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInProcess : Attribute
    {
        public string ProcessName { get; }
        public BepInProcess(string ProcessName) { this.ProcessName = ProcessName; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        [Flags] public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }
        /// <summary>
        /// The minimum version is dropped here, whereas BepInEx keeps it and refuses to load a
        /// plug-in whose dependency is older.
        /// </summary>
        public BepInDependency(string DependencyGUID, string MinimumDependencyVersion) : this(DependencyGUID) { }
    }

    public static class Paths
    {
        static string s_configPath;
        /// <summary>
        /// Anyone can set this, and it falls back to a folder under the working directory; in
        /// BepInEx the loader sets the path itself and there is no public setter.
        /// </summary>
        public static string ConfigPath
        {
            get => s_configPath ?? Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
            set => s_configPath = value;
        }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
        public string Location { get; internal set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public PluginInfo Info { get; }
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var metadata = GetType().GetCustomAttribute<BepInPlugin>();
            Info = Chainloader.PluginInfos.Values.FirstOrDefault(i => i.Metadata == metadata) ?? new PluginInfo { Metadata = metadata };
            Logger = Logging.Logger.CreateLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), false);
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
        public static GameObject ManagerObject { get; private set; }
        static readonly ManualLogSource s_log = Logging.Logger.CreateLogSource("BepInEx");

        /// <summary>Finds the plug-ins in the assemblies, orders them by dependency and starts each one.</summary>
        public static void LoadPlugins(params Assembly[] assemblies) => LoadPlugins(assemblies.SelectMany(a => a.GetTypes()).ToArray());

        /// <summary>Starts the plug-in classes that are installed, ordered by dependency.</summary>
        public static void LoadPlugins(params Type[] pluginTypes)
        {
            // Takes types instead of plug-in DLLs from the plugins folder, and ignores
            // BepInProcess, which BepInEx uses to skip plug-ins meant for another process.
            if (ManagerObject == null)
            {
                ManagerObject = new GameObject("BepInEx_Manager");
                UnityEngine.Object.DontDestroyOnLoad(ManagerObject);
            }
            var found = pluginTypes
                .Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract && t.GetCustomAttribute<BepInPlugin>() != null)
                .ToDictionary(t => t.GetCustomAttribute<BepInPlugin>().GUID);
            var done = new HashSet<string>(PluginInfos.Keys);
            void Load(string guid, Type type)
            {
                if (!done.Add(guid)) return;
                foreach (var dep in type.GetCustomAttributes<BepInDependency>())
                {
                    if (found.TryGetValue(dep.DependencyGUID, out var depType)) Load(dep.DependencyGUID, depType);
                    if (!PluginInfos.ContainsKey(dep.DependencyGUID) && dep.Flags.HasFlag(BepInDependency.DependencyFlags.HardDependency))
                    {
                        s_log.LogError($"Could not load [{guid}] because it has missing dependencies: {dep.DependencyGUID}");
                        return;
                    }
                }
                var info = new PluginInfo { Metadata = type.GetCustomAttribute<BepInPlugin>(), Location = type.Assembly.Location };
                PluginInfos[guid] = info;
                s_log.LogInfo($"Loading [{info.Metadata.Name} {info.Metadata.Version}]");
                info.Instance = (BaseUnityPlugin)ManagerObject.AddComponent(type);
            }
            foreach (var pair in found) Load(pair.Key, pair.Value);
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigDescription
    {
        public string Description { get; }
        /// <summary>
        /// Acceptable values and tags are dropped, unlike BepInEx, which keeps them and uses the
        /// acceptable values to limit a setting.
        /// </summary>
        public ConfigDescription(string description, object acceptableValues = null, params object[] tags) { Description = description; }
    }

    public abstract class ConfigEntryBase
    {
        public ConfigFile ConfigFile { get; internal set; }
        public string Section { get; internal set; }
        public string Key { get; internal set; }
        public ConfigDescription Description { get; internal set; }
        public object DefaultValue { get; internal set; }
        public abstract object BoxedValue { get; set; }
        internal string Serialized() => BoxedValue is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : BoxedValue is bool b ? (b ? "true" : "false") : $"{BoxedValue}";
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        T m_value;
        public event EventHandler SettingChanged;
        public T Value
        {
            get => m_value;
            set
            {
                // Stores the value as given, while BepInEx first clamps it to the entry's
                // acceptable values.
                if (Equals(m_value, value)) return;
                m_value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                if (ConfigFile.SaveOnConfigSet) ConfigFile.Save();
            }
        }
        public override object BoxedValue { get => m_value; set => Value = (T)value; }
        internal void Load(T value) => m_value = value;
    }

    public class ConfigFile
    {
        readonly Dictionary<(string, string), ConfigEntryBase> m_entries = new Dictionary<(string, string), ConfigEntryBase>();
        readonly Dictionary<(string, string), string> m_fromFile = new Dictionary<(string, string), string>();
        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath)) Reload();
            else if (saveOnInit) Save();
        }

        /// <summary>
        /// Only refreshes the values used by later binds, whereas BepInEx also updates entries that
        /// are already bound.
        /// </summary>
        public void Reload()
        {
            string section = "";
            foreach (var raw in File.ReadAllLines(ConfigFilePath))
            {
                var line = raw.Trim();
                if (line.StartsWith("#") || line.Length == 0) continue;
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2); continue; }
                var eq = line.IndexOf('=');
                if (eq > 0) m_fromFile[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            if (m_entries.TryGetValue((section, key), out var existing)) return (ConfigEntry<T>)existing;
            var entry = new ConfigEntry<T> { ConfigFile = this, Section = section, Key = key, Description = configDescription, DefaultValue = defaultValue };
            entry.Load(defaultValue);
            if (m_fromFile.TryGetValue((section, key), out var text))
            {
                try { entry.Load((T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text)); }
                catch (Exception) { }
            }
            m_entries[(section, key)] = entry;
            return entry;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            using var writer = new StreamWriter(ConfigFilePath);
            // Writes only bound entries with their descriptions. BepInEx also writes each
            // setting's type, default and acceptable values, and keeps values read from the file
            // that no entry has bound.
            foreach (var group in m_entries.Values.GroupBy(e => e.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                writer.WriteLine($"[{group.Key}]");
                writer.WriteLine();
                foreach (var e in group)
                {
                    foreach (var line in (e.Description?.Description ?? "").Split('\n'))
                        if (line.Trim().Length > 0) writer.WriteLine("## " + line.TrimEnd('\r'));
                    writer.WriteLine($"{e.Key} = {e.Serialized()}");
                    writer.WriteLine();
                }
            }
        }
    }
}

namespace BepInEx.Logging
{
    public enum LogLevel { None = 0, Fatal = 1, Error = 2, Warning = 4, Message = 8, Info = 16, Debug = 32, All = 63 }

    public class LogEventArgs : EventArgs
    {
        public object Data { get; }
        public LogLevel Level { get; }
        public ILogSource Source { get; }
        public LogEventArgs(object data, LogLevel level, ILogSource source) { Data = data; Level = level; Source = source; }
        public override string ToString() => $"[{Level}:{Source.SourceName}] {Data}";
    }

    public interface ILogSource { string SourceName { get; } }
    public interface ILogListener { void LogEvent(object sender, LogEventArgs eventArgs); }

    public class ConsoleLogListener : ILogListener
    {
        public void LogEvent(object sender, LogEventArgs eventArgs) => Console.WriteLine(eventArgs);
    }

    public static class Logger
    {
        public static ICollection<ILogSource> Sources { get; } = new List<ILogSource>();
        public static ICollection<ILogListener> Listeners { get; } = new List<ILogListener> { new ConsoleLogListener() };

        public static ManualLogSource CreateLogSource(string sourceName)
        {
            var source = new ManualLogSource(sourceName);
            Sources.Add(source);
            return source;
        }
    }

    public class ManualLogSource : ILogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public void Log(LogLevel level, object data)
        {
            if (!Logger.Sources.Contains(this)) return;
            foreach (var listener in Logger.Listeners.ToList()) listener.LogEvent(this, new LogEventArgs(data, level, this));
        }

        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
    }
}
