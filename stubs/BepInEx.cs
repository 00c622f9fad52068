// Stand-in for the BepInEx mod loader, not the loader itself: the plug-in attribute and base
// class, the config file and the log source that a plug-in uses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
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

        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
            Version = version;
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }

        /// BepInEx/config/&lt;guid&gt;.cfg under the working folder.
        protected ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        // "Section.Key" to the value written in the file.
        readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public ConfigFile(string path)
        {
            // Only reads the file, so a missing file leaves every Bind on its default; unlike
            // BepInEx, this stub never creates or saves the config file.
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2).Trim();
                else if (!line.StartsWith("#") && eq > 0) _values[section + "." + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
            => Bind(section, key, defaultValue, new ConfigDescription(description, null));

        /// <summary>
        /// Each call makes a new entry, unlike BepInEx, which hands back the entry already bound
        /// for that section and key; the text is parsed with Convert.ChangeType, so an enum setting
        /// throws here where BepInEx reads it.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description)
        {
            T value = _values.TryGetValue(section + "." + key, out string raw)
                ? (T)Convert.ChangeType(raw, typeof(T), CultureInfo.InvariantCulture)
                : defaultValue;
            return new ConfigEntry<T>(description, value);
        }
    }

    public class ConfigEntry<T>
    {
        readonly ConfigDescription _description;
        T _value;

        public event EventHandler SettingChanged;

        internal ConfigEntry(ConfigDescription description, T value)
        {
            _description = description;
            Value = value;
        }

        /// A set is clamped to the acceptable range and raises SettingChanged when the value changes.
        public T Value
        {
            get => _value;
            set
            {
                if (_description.AcceptableValues != null) value = (T)_description.AcceptableValues.Clamp(value);
                if (EqualityComparer<T>.Default.Equals(value, _value)) return;
                _value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }

        public ConfigDescription(string description, AcceptableValueBase acceptableValues)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }
    }

    public abstract class AcceptableValueBase
    {
        internal abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        readonly T _min, _max;

        /// <summary>
        /// No check that min is at most max, unlike BepInEx, which throws for a reversed range.
        /// </summary>
        public AcceptableValueRange(T min, T max)
        {
            _min = min;
            _max = max;
        }

        internal override object Clamp(object value) => _min.CompareTo(value) > 0 ? _min : _max.CompareTo(value) < 0 ? _max : value;
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public void LogInfo(object data) => Write("Info", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error", data);

        void Write(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName}] {data}");
    }
}
