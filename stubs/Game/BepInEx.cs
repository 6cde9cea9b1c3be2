// Stand-in for BepInEx 6 (IL2CPP): the plug-in attribute and base class, a config file that is read and
// written as .cfg text (every set Value is saved), a log source printing to the console, and coroutine start.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        private static GameObject s_Manager;
        public ManualLogSource Log { get; internal set; }
        public ConfigFile Config { get; internal set; }
        public abstract void Load();

        /// <summary>Adds the behaviour to the loader's own object, which lives as long as the game.</summary>
        public T AddComponent<T>() where T : MonoBehaviour => (s_Manager ??= new GameObject("BepInEx_Manager")).AddComponent<T>();
    }
}

namespace BepInEx.Unity.IL2CPP.Utils
{
    public static class MonoBehaviourExtensions
    {
        /// <summary>
        /// Runs the first step at once and returns nothing, unlike BepInEx's extension, which
        /// returns the Coroutine it starts.
        /// </summary>
        public static void StartCoroutine(this MonoBehaviour self, IEnumerator coroutine) => self.RunCoroutine(coroutine);
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        internal static event Action<string> Written;
        public ManualLogSource(string sourceName) => SourceName = sourceName;
        public string SourceName { get; }

        public void LogInfo(object data) => Write("Info", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error", data);

        private void Write(string level, object data) => Written?.Invoke($"[{level,-7}:{SourceName,10}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public abstract class ConfigEntryBase
    {
        public string Section { get; internal set; }
        public string Key { get; internal set; }
        public string Description { get; internal set; }
        internal abstract string Text { get; }
        internal abstract string DefaultText { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;
        internal ConfigFile File;
        internal T DefaultValue;

        public T Value
        {
            get => _value;
            set
            {
                // Sets and saves every time and raises no SettingChanged event, whereas BepInEx
                // skips a value equal to the current one and raises SettingChanged on a change.
                _value = value;
                File.Save();
            }
        }

        internal void Load(T value) => _value = value;
        internal override string Text => Format(_value);
        internal override string DefaultText => Format(DefaultValue);

        private static string Format(T value) =>
            value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public sealed class ConfigFile
    {
        private readonly Dictionary<(string, string), string> _read = new();
        private readonly List<ConfigEntryBase> _entries = new();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath))
            {
                string section = string.Empty;
                foreach (string raw in File.ReadAllLines(configPath))
                {
                    string line = raw.Trim();
                    if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                    else if (!line.StartsWith("#") && line.IndexOf('=') is int eq and > 0)
                        _read[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
                }
            }
            if (saveOnInit) Save();
        }

        public string ConfigFilePath { get; }

        /// <summary>Binds a setting: the value in the file wins over the default; binding a key again gives its entry.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (_entries.FirstOrDefault(e => e.Section == section && e.Key == key) is ConfigEntry<T> bound) return bound;
            var entry = new ConfigEntry<T> { Section = section, Key = key, Description = description, File = this, DefaultValue = defaultValue };
            entry.Load(defaultValue);
            if (_read.TryGetValue((section, key), out string text))
            {
                // Only FormatException is caught and nothing is logged, whereas BepInEx logs a
                // warning for any value it can't parse and keeps the default.
                try { entry.Load((T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture)); }
                catch (FormatException) { }
            }
            _entries.Add(entry);
            Save();
            return entry;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath)));
            using var writer = new StreamWriter(ConfigFilePath);
            foreach (var group in _entries.GroupBy(e => e.Section))
            {
                writer.WriteLine($"[{group.Key}]");
                foreach (ConfigEntryBase e in group)
                {
                    writer.WriteLine();
                    // No file header and no "# Setting type:" line are written, unlike BepInEx's
                    // config files, which carry both.
                    writer.WriteLine($"## {e.Description}");
                    writer.WriteLine($"# Default value: {e.DefaultText}");
                    writer.WriteLine($"{e.Key} = {e.Text}");
                }
                writer.WriteLine();
            }
        }
    }
}
