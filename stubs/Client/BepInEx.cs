// Stand-in for the game client's plug-in loader (BepInEx): plug-in attributes, the plug-in base class,
// its .cfg config file and its log.
using System;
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
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// The version is dropped here, unlike BepInEx, whose attribute parses it and keeps it as a
        /// Version property.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }

        public string GUID { get; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInProcess : Attribute
    {
        /// <summary>
        /// The process name is ignored here, so nothing limits which program loads the plug-in;
        /// BepInEx keeps the name, and its loader skips plug-ins made for other processes.
        /// </summary>
        public BepInProcess(string ProcessName)
        {
        }
    }

    public static class Paths
    {
        /// <summary>The folder of the plug-ins' .cfg files; the host sets it.</summary>
        public static string ConfigPath { get; set; } = "config";
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }

        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string _path;
        private readonly Dictionary<string, string> _saved = new Dictionary<string, string>();

        /// <summary>Reads the values saved in the file, if there is one.</summary>
        public ConfigFile(string path)
        {
            _path = path;
            string section = "";
            foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                string text = line.Trim();
                if (text.StartsWith("["))
                {
                    section = text.Trim('[', ']');
                }
                else if (!text.StartsWith("#") && text.Contains("="))
                {
                    _saved[section + "/" + text.Substring(0, text.IndexOf('=')).Trim()] = text.Substring(text.IndexOf('=') + 1).Trim();
                }
            }
        }

        public List<ConfigEntryBase> Entries { get; } = new List<ConfigEntryBase>();

        /// <summary>Raised when an entry's value changes.</summary>
        public event EventHandler SettingChanged;

        /// <summary>Takes the saved value when the file has one, else the default, and saves the file.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            ConfigEntry<T> entry = new ConfigEntry<T>(this, section, key, description, defaultValue);
            if (_saved.TryGetValue(section + "/" + key, out string saved))
            {
                entry.SetSerialized(saved, false);
            }

            // Binding the same section and key again adds a second entry here; BepInEx hands back
            // the entry already bound.
            Entries.Add(entry);
            Save();
            return entry;
        }

        internal void OnChanged()
        {
            Save();
            SettingChanged?.Invoke(this, EventArgs.Empty);
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
            File.WriteAllLines(_path, Entries.GroupBy(entry => entry.Section).SelectMany(section =>
                new[] { $"[{section.Key}]", "" }.Concat(section.SelectMany(entry => new[] { $"## {entry.Description}", $"{entry.Key} = {entry.Serialized}", "" }))));
        }
    }

    public abstract class ConfigEntryBase
    {
        public string Section { get; protected set; }
        public string Key { get; protected set; }
        public string Description { get; protected set; }

        internal abstract string Serialized { get; }

        /// <summary>Sets the value from its text in the .cfg file.</summary>
        public abstract void SetSerialized(string text, bool raise);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile _file;
        private T _value;

        internal ConfigEntry(ConfigFile file, string section, string key, string description, T value)
        {
            _file = file;
            Section = section;
            Key = key;
            Description = description;
            _value = value;
        }

        public T Value
        {
            get => _value;
            set
            {
                if (!EqualityComparer<T>.Default.Equals(_value, value))
                {
                    _value = value;
                    _file.OnChanged();
                }
            }
        }

        internal override string Serialized => Convert.ToString(_value, CultureInfo.InvariantCulture);

        public override void SetSerialized(string text, bool raise)
        {
            // Text that does not convert throws here; BepInEx logs a warning and keeps the old
            // value.
            T value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            if (raise)
            {
                Value = value;
            }
            else
            {
                _value = value;
            }
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _source;

        public ManualLogSource(string sourceName)
        {
            _source = sourceName;
        }

        public void LogInfo(object data) => Console.WriteLine($"[Info   :{_source}] {data}");

        public void LogWarning(object data) => Console.WriteLine($"[Warning:{_source}] {data}");

        public void LogError(object data) => Console.WriteLine($"[Error  :{_source}] {data}");
    }
}
