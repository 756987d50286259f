// Stand-in for BepInEx 5, the mod loader: the plug-in base class and attribute, the logger, and
// a ConfigFile that reads and writes the plug-in's .cfg file under BepInEx/config.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text;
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
        public string Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }
    }

    public static class Paths
    {
        /// <summary>BepInEx/config under the game's folder, here the folder the host runs in.</summary>
        public static string ConfigPath => Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), false);
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public void LogInfo(object data) => Console.WriteLine($"[Info   :{SourceName}] {data}");
        public void LogError(object data) => Console.WriteLine($"[Error  :{SourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }

        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
        public abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; }
        public T MaxValue { get; }

        public AcceptableValueRange(T minValue, T maxValue)
        {
            // Unlike BepInEx, whose constructor throws when the minimum is not below the maximum,
            // this stub accepts any pair.
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0) return MinValue;
            if (MaxValue.CompareTo(value) < 0) return MaxValue;
            return value;
        }

        public override string ToDescriptionString() => $"# Acceptable value range: From {MinValue} to {MaxValue}";
    }

    public abstract class ConfigEntryBase
    {
        public string Section { get; internal set; }
        public string Key { get; internal set; }
        public object DefaultValue { get; internal set; }
        public ConfigDescription Description { get; internal set; }
        public abstract object BoxedValue { get; set; }
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        private T m_value;

        /// <summary>
        /// Value has no setter in this stub; in BepInEx, setting it clamps the value, raises
        /// SettingChanged and, by default, saves the file.
        /// </summary>
        public T Value => m_value;

        public override object BoxedValue
        {
            get => m_value;
            set => m_value = (T)(Description.AcceptableValues?.Clamp(value) ?? value);
        }
    }

    /// <summary>An ini-style file: [Section] headers, "## description" comments and "Key = value" lines.</summary>
    public class ConfigFile
    {
        private readonly string m_path;
        private readonly Dictionary<string, string> m_saved = new Dictionary<string, string>();
        private readonly List<ConfigEntryBase> m_entries = new List<ConfigEntryBase>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            m_path = configPath;
            if (File.Exists(m_path))
            {
                string section = "";
                foreach (string raw in File.ReadAllLines(m_path))
                {
                    string line = raw.Trim();
                    if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                    else if (!line.StartsWith("#") && line.Contains("="))
                    {
                        int eq = line.IndexOf('=');
                        m_saved[section + "." + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                    }
                }
            }
            if (saveOnInit) Save();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            // Binding the same section and key twice adds a second entry here and writes it to the
            // file twice, whereas BepInEx returns the entry already bound.
            var entry = new ConfigEntry<T> { Section = section, Key = key, DefaultValue = defaultValue, Description = configDescription };
            entry.BoxedValue = defaultValue;
            if (m_saved.TryGetValue(section + "." + key, out string text))
            {
                // A value that doesn't parse keeps the default.
                try { entry.BoxedValue = TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text); }
                catch (Exception) { }
            }
            m_entries.Add(entry);
            Save();
            return entry;
        }

        private static string Write(object value)
        {
            return value is bool b ? (b ? "true" : "false") : TypeDescriptor.GetConverter(value.GetType()).ConvertToInvariantString(value);
        }

        private void Save()
        {
            var text = new StringBuilder();
            string section = null;
            foreach (var entry in m_entries)
            {
                if (entry.Section != section)
                {
                    section = entry.Section;
                    text.Append($"[{section}]\n\n");
                }
                text.Append($"## {entry.Description.Description}\n");
                text.Append($"# Setting type: {entry.DefaultValue.GetType().Name}\n");
                text.Append($"# Default value: {Write(entry.DefaultValue)}\n");
                if (entry.Description.AcceptableValues != null) text.Append(entry.Description.AcceptableValues.ToDescriptionString() + "\n");
                else if (entry.DefaultValue is Enum) text.Append($"# Acceptable values: {string.Join(", ", Enum.GetNames(entry.DefaultValue.GetType()))}\n");
                text.Append($"{entry.Key} = {Write(entry.BoxedValue)}\n\n");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(m_path));
            File.WriteAllText(m_path, text.ToString());
        }
    }
}
