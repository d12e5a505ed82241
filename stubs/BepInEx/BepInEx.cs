// Stand-in for BepInEx: the plug-in base class with its Config (a real config file under
// BepInEx/config, written with defaults and descriptions and read back at the next start;
// AcceptableValueRange clamps) and Logger (lines to the console), and the loader that starts a
// plug-in as BepInEx does: a GameObject with the plug-in component, whose Awake runs at once.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID, Name, Version;
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; Version = version; }
    }

    public static class Paths
    {
        // The game folder; BepInEx lives in its BepInEx folder.
        public static string GameRootPath = Directory.GetCurrentDirectory();
        public static string BepInExRootPath => Path.Combine(GameRootPath, "BepInEx");
        public static string ConfigPath => Path.Combine(BepInExRootPath, "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), info);
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        // Loads each plug-in type on a GameObject of its own, as BepInEx does at game start.
        public static T Load<T>() where T : BaseUnityPlugin
        {
            var info = typeof(T).GetCustomAttribute<BepInPlugin>();
            Console.WriteLine($"[Info   :   BepInEx] Loading [{info.Name} {info.Version}]");
            var go = new GameObject("BepInEx_Manager");
            return go.AddComponent<T>();
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName;
        public ManualLogSource(string name) { SourceName = name; }
        void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName,10}] {data}");
        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);
    }
}

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue, MaxValue;
        public AcceptableValueRange(T min, T max) { MinValue = min; MaxValue = max; }
        public override object Clamp(object value) =>
            MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
    }

    public class ConfigDescription
    {
        public string Description;
        public AcceptableValueBase AcceptableValues;
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null) { Description = description; AcceptableValues = acceptableValues; }
    }

    public abstract class ConfigEntryBase
    {
        public string Section, Key;
        public ConfigDescription Description;
        public object DefaultValue;
        public abstract object BoxedValue { get; set; }
        public Type SettingType;
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        internal ConfigFile file;
        T value;
        public T Value
        {
            get => value;
            set
            {
                this.value = Description.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(value) : value;
                file?.Save();
            }
        }
        public override object BoxedValue { get => value; set => Value = (T)value; }
    }

    // Written after every Bind with each entry's description, type, default and value, as
    // BepInEx does; values already in the file are read back.
    public class ConfigFile
    {
        public string ConfigFilePath;
        readonly BepInPlugin owner;
        readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();
        readonly Dictionary<(string, string), string> stored = new Dictionary<(string, string), string>();

        public ConfigFile(string path, BepInPlugin owner)
        {
            ConfigFilePath = path;
            this.owner = owner;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (line.StartsWith("#") || line.Length == 0) continue;
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2); continue; }
                int eq = line.IndexOf('=');
                if (eq > 0) stored[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description)
        {
            var e = new ConfigEntry<T> { Section = section, Key = key, Description = description, DefaultValue = defaultValue, SettingType = typeof(T) };
            e.Value = stored.TryGetValue((section, key), out var text) && TryParse(text, out T v) ? v : defaultValue;
            e.file = this;
            entries.Add(e);
            Save();
            return e;
        }

        static bool TryParse<T>(string text, out T value)
        {
            try { value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); return true; }
            catch (Exception) { value = default; return false; }
        }

        static string Write(object v) => v is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : v is bool b ? (b ? "true" : "false") : v?.ToString() ?? "";

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            using (var w = new StreamWriter(ConfigFilePath))
            {
                w.WriteLine($"## Settings file was created by plugin {owner.Name} v{owner.Version}");
                w.WriteLine($"## Plugin GUID: {owner.GUID}");
                // Only entries bound in this run are written, so any key in the file that nothing
                // has bound yet is lost at the next save; BepInEx keeps such orphaned entries and
                // writes them back.
                foreach (var group in entries.GroupBy(e => e.Section))
                {
                    w.WriteLine();
                    w.WriteLine($"[{group.Key}]");
                    foreach (var e in group)
                    {
                        w.WriteLine();
                        w.WriteLine("## " + e.Description.Description);
                        w.WriteLine("# Setting type: " + e.SettingType.Name);
                        // Unlike BepInEx, no "# Acceptable value range" line is written for an
                        // entry with an AcceptableValueRange, although its value is still clamped.
                        w.WriteLine("# Default value: " + Write(e.DefaultValue));
                        w.WriteLine($"{e.Key} = {Write(e.BoxedValue)}");
                    }
                }
            }
        }
    }
}
