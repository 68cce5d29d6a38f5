/*
 * Stand-in for BepInEx's configuration: entries bound by section and key, read from and written to
 * a plain .cfg text file. Values are kept as text for entries the file has but nothing bound yet.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public sealed class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public string Section { get; }
        public string Key { get; }
        /// <summary>
        /// This stub accepts any section and key text, unlike BepInEx, whose ConfigDefinition
        /// throws ArgumentException for characters the .cfg format cannot hold (such as '=', '[',
        /// ']' or a newline) and for leading or trailing whitespace.
        /// </summary>
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }
        public bool Equals(ConfigDefinition o) => o != null && o.Section == Section && o.Key == Key;
        public override bool Equals(object o) => Equals(o as ConfigDefinition);
        public override int GetHashCode() => HashCode.Combine(Section, Key);
        public override string ToString() => Section + "." + Key;
    }

    public sealed class ConfigDescription
    {
        public string Description { get; }
        /// <summary>
        /// A null description is stored here as an empty string. BepInEx's ConfigDescription throws
        /// ArgumentNullException for it instead.
        /// </summary>
        public ConfigDescription(string description) { Description = description ?? ""; }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile file, ConfigDefinition definition, Type type, object defaultValue, ConfigDescription description)
        {
            ConfigFile = file; Definition = definition; SettingType = type; DefaultValue = defaultValue;
            Description = description ?? new ConfigDescription("");
        }

        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        public string GetSerializedValue() => Serialize(BoxedValue, SettingType);
        /// <summary>Throws when the text does not parse as the setting's type.</summary>
        public void SetSerializedValue(string value) => BoxedValue = Parse(value, SettingType);

        internal static string Serialize(object value, Type type)
        {
            if (value == null) return "";
            if (type == typeof(bool)) return (bool)value ? "true" : "false";
            return value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
        }

        internal static object Parse(string text, Type type)
        {
            text = (text ?? "").Trim();
            if (type == typeof(string)) return text;
            if (type.IsEnum) return Enum.Parse(type, text, true);
            if (type == typeof(bool)) return bool.Parse(text);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        T _value;
        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(file, definition, typeof(T), defaultValue, description) { _value = defaultValue; }

        public event EventHandler SettingChanged;

        public T Value
        {
            get => _value;
            set
            {
                if (Equals(_value, value)) return;
                _value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                ConfigFile.OnSettingChanged();
            }
        }

        public override object BoxedValue { get => Value; set => Value = (T)value; }
    }

    public sealed class ConfigFile : IEnumerable<KeyValuePair<ConfigDefinition, ConfigEntryBase>>
    {
        readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        readonly Dictionary<ConfigDefinition, string> _orphans = new Dictionary<ConfigDefinition, string>();
        readonly BepInPlugin _owner;

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;

        public ConfigFile(string path, bool saveOnInit, BepInPlugin owner = null)
        {
            ConfigFilePath = path; _owner = owner;
            if (File.Exists(path)) Reload();
            else if (saveOnInit) Save();
        }

        public int Count => _entries.Count;
        public IEnumerable<ConfigDefinition> Keys => _entries.Keys;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>
        /// This stub binds a setting of any type T. BepInEx first checks that its TOML type
        /// converter can handle T and throws ArgumentException when it cannot. A later Bind of the
        /// same section and key with another T still fails at the cast.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description = null)
        {
            var def = new ConfigDefinition(section, key);
            if (_entries.TryGetValue(def, out var existing)) return (ConfigEntry<T>)existing;
            var entry = new ConfigEntry<T>(this, def, defaultValue, description);
            if (_orphans.TryGetValue(def, out var text))
            {
                try { entry.SetSerializedValue(text); } catch (Exception) { }
                _orphans.Remove(def);
            }
            _entries[def] = entry;
            if (SaveOnConfigSet) Save();
            return entry;
        }

        internal void OnSettingChanged() { if (SaveOnConfigSet) Save(); }

        /// <summary>Reads the file again: bound entries take its values, the rest is kept as text.</summary>
        public void Reload()
        {
            string section = "";
            foreach (var raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2); continue; }
                int eq = line.IndexOf('=');
                if (eq < 0) continue;
                var def = new ConfigDefinition(section, line.Substring(0, eq).Trim());
                string value = line.Substring(eq + 1).Trim();
                if (_entries.TryGetValue(def, out var entry))
                {
                    bool save = SaveOnConfigSet;
                    SaveOnConfigSet = false;
                    try { entry.SetSerializedValue(value); } catch (Exception) { }
                    SaveOnConfigSet = save;
                }
                else _orphans[def] = value;
            }
        }

        public void Save()
        {
            var sb = new StringBuilder();
            if (_owner != null) sb.Append("## Settings file was created by plugin ").Append(_owner.Name).Append(" v").Append(_owner.Version)
                .Append("\n## Plugin GUID: ").Append(_owner.GUID).Append("\n\n");
            var sections = _entries.Keys.Select(d => d.Section).Concat(_orphans.Keys.Select(d => d.Section)).Distinct().OrderBy(s => s, StringComparer.Ordinal);
            foreach (var section in sections)
            {
                sb.Append('[').Append(section).Append("]\n\n");
                foreach (var kv in _entries.Where(k => k.Key.Section == section))
                {
                    var e = kv.Value;
                    if (e.Description.Description.Length > 0) sb.Append("## ").Append(e.Description.Description.Replace("\n", "\n## ")).Append('\n');
                    sb.Append("# Setting type: ").Append(e.SettingType.Name).Append('\n');
                    sb.Append("# Default value: ").Append(ConfigEntryBase.Serialize(e.DefaultValue, e.SettingType)).Append('\n');
                    if (e.SettingType.IsEnum) sb.Append("# Acceptable values: ").Append(string.Join(", ", Enum.GetNames(e.SettingType))).Append('\n');
                    sb.Append(kv.Key.Key).Append(" = ").Append(e.GetSerializedValue()).Append("\n\n");
                }
                foreach (var kv in _orphans.Where(k => k.Key.Section == section))
                    sb.Append(kv.Key.Key).Append(" = ").Append(kv.Value).Append("\n\n");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath)));
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }

        public IEnumerator<KeyValuePair<ConfigDefinition, ConfigEntryBase>> GetEnumerator() => _entries.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
