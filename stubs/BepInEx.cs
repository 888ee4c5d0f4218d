// Stand-in for BepInEx, the mod loader, which no registry serves: only the members that the plug-in,
// the start and the tests call. Settings live in memory; nothing is logged or written to disk.
using System;
using System.Collections.Generic;
using System.Globalization;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) { }
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; } = new ConfigFile();
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly Dictionary<(string, string), ConfigEntryBase> entries = new Dictionary<(string, string), ConfigEntryBase>();

        public ConfigEntryBase this[string section, string key] => entries[(section, key)];

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            var entry = new ConfigEntry<T>(defaultValue, configDescription);
            // Binding the same section and key again replaces the entry in this stub, whereas
            // BepInEx hands back the entry already bound.
            entries[(section, key)] = entry;
            return entry;
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }
    }

    public abstract class ConfigEntryBase
    {
        /// <summary>Sets the value from its text, as a settings editor or the config file does.</summary>
        public abstract void SetSerializedValue(string value);
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigDescription description;
        private T value;

        public event EventHandler SettingChanged;

        public ConfigEntry(T defaultValue, ConfigDescription description)
        {
            this.description = description;
            value = defaultValue;
        }

        public T Value
        {
            get => value;
            set
            {
                if (description?.AcceptableValues != null) value = (T)description.AcceptableValues.Clamp(value);
                if (Equals(this.value, value)) return;
                this.value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public override void SetSerializedValue(string value)
        {
            // Text that does not convert to T throws here; BepInEx catches that failure and logs a
            // warning instead.
            Value = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            AcceptableValues = acceptableValues;
        }

        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        private readonly T minValue;
        private readonly T maxValue;

        public AcceptableValueRange(T minValue, T maxValue)
        {
            this.minValue = minValue;
            this.maxValue = maxValue;
        }

        public override object Clamp(object value)
        {
            if (minValue.CompareTo(value) > 0) return minValue;
            if (maxValue.CompareTo(value) < 0) return maxValue;
            return value;
        }
    }
}
