// Stand-in for BepInEx.Configuration (BepInEx): a real .cfg file with bound entries, orphaned keys, ranges and change events.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Logging;

namespace BepInEx.Configuration
{
    public sealed partial class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }
        public string Section { get; }
        public string Key { get; }
        public bool Equals(ConfigDefinition other) => other != null && Section == other.Section && Key == other.Key;
        public override bool Equals(object obj) => Equals(obj as ConfigDefinition);
        public override int GetHashCode() => (Section, Key).GetHashCode();
        public override string ToString() => Section + "." + Key;
    }

    public partial class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        { Description = description ?? ""; AcceptableValues = acceptableValues; }
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public static ConfigDescription Empty { get; } = new ConfigDescription("");
    }

    public abstract partial class AcceptableValueBase
    {
        public abstract object Clamp(object value);
        public abstract string ToDescriptionString();
    }

    public partial class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue)
        {
            // Equal bounds pass here, unlike BepInEx, whose constructor throws ArgumentException
            // unless minValue is strictly lower than maxValue, and throws ArgumentNullException on
            // null bounds.
            if (maxValue.CompareTo(minValue) < 0) throw new ArgumentException("maxValue must be >= minValue");
            MinValue = minValue; MaxValue = maxValue;
        }
        public T MinValue { get; }
        public T MaxValue { get; }
        public override object Clamp(object value) =>
            MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
        public override string ToDescriptionString() =>
            $"# Acceptable value range: From {TomlTypeConverter.ToText(MinValue)} to {TomlTypeConverter.ToText(MaxValue)}";
    }

    /// Text <-> value: invariant numbers, enums by name, bools as true/false, strings as they are.
    public static partial class TomlTypeConverter
    {
        public static string ToText(object value) => value switch
        {
            null => "",
            bool b => b ? "true" : "false",
            Enum e => e.ToString(),
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString(),
        };

        public static object FromText(string text, Type type)
        {
            text = text.Trim();
            // Strings come back as read, only trimmed. BepInEx unescapes backslash sequences when
            // reading and escapes them when writing, and ToText above skips that as well.
            if (type == typeof(string)) return text;
            if (type == typeof(bool)) return bool.Parse(text);
            if (type.IsEnum) return Enum.Parse(type, text, true);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }

    public abstract partial class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description)
        {
            ConfigFile = configFile; Definition = definition; SettingType = settingType;
            DefaultValue = defaultValue; Description = description ?? ConfigDescription.Empty;
        }
        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }
        internal int Order;

        public string GetSerializedValue() => TomlTypeConverter.ToText(BoxedValue);

        /// Unreadable text is logged and ignored, so the entry keeps its value (as BepInEx does).
        public void SetSerializedValue(string value)
        {
            try { BoxedValue = TomlTypeConverter.FromText(value ?? "", SettingType); }
            catch (Exception e) { ConfigFile.Log.LogWarning($"Config value of setting \"{Definition}\" could not be parsed and will be ignored. Reason: {e.Message}; Value: {value}"); }
        }

        protected T ClampValue<T>(T value) =>
            Description.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(value) : value;

        public void WriteDescription(TextWriter writer)
        {
            foreach (string line in Description.Description.Split('\n').Where(l => l.Trim().Length > 0))
                writer.WriteLine("## " + line.TrimEnd('\r'));
            writer.WriteLine("# Setting type: " + SettingType.Name);
            writer.WriteLine("# Default value: " + TomlTypeConverter.ToText(DefaultValue));
            // For a Flags enum, BepInEx adds a line saying several values may be set at once,
            // separated by commas. This stub writes only the names.
            if (Description.AcceptableValues != null) writer.WriteLine(Description.AcceptableValues.ToDescriptionString());
            else if (SettingType.IsEnum) writer.WriteLine("# Acceptable values: " + string.Join(", ", Enum.GetNames(SettingType)));
        }
    }

    public sealed partial class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;
        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(file, definition, typeof(T), defaultValue, description)
        {
            _value = ClampValue(defaultValue);
        }
        public event EventHandler SettingChanged;

        /// Setting clamps to the range; a real change raises SettingChanged and saves when SaveOnConfigSet.
        public T Value
        {
            get => _value;
            set
            {
                value = ClampValue(value);
                if (EqualityComparer<T>.Default.Equals(_value, value)) return;
                _value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                if (ConfigFile.SaveOnConfigSet) ConfigFile.Save();
            }
        }
        public override object BoxedValue { get => Value; set => Value = (T)value; }
    }

    public partial class ConfigFile
    {
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        private readonly Dictionary<ConfigDefinition, (string text, int order)> _orphans = new Dictionary<ConfigDefinition, (string, int)>();
        private readonly BepInPlugin _owner;
        private int _order;
        internal readonly ManualLogSource Log = new ManualLogSource("BepInEx");

        public ConfigFile(string configPath, bool saveOnInit) : this(configPath, saveOnInit, null) { }
        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            _owner = ownerMetadata;
            if (File.Exists(ConfigFilePath)) Reload();
            else if (saveOnInit) Save();
        }

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;
        public ConfigEntryBase this[string section, string key] => _entries[new ConfigDefinition(section, key)];

        /// Reads the file: bound keys take its values, the others are kept as orphans for a later Bind.
        public void Reload()
        {
            _orphans.Clear();
            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line[0] == '#') continue;
                if (line[0] == '[' && line[line.Length - 1] == ']') { section = line.Substring(1, line.Length - 2).Trim(); continue; }
                int eq = line.IndexOf('=');
                if (eq < 0) continue;
                var def = new ConfigDefinition(section, line.Substring(0, eq).Trim());
                string value = line.Substring(eq + 1).Trim();
                if (_entries.TryGetValue(def, out var entry)) entry.SetSerializedValue(value);
                else _orphans[def] = (value, _order++);
            }
        }

        /// Sections in ordinal order; keys in bind order, then keys kept from the file.
        public void Save()
        {
            var all = _entries.Select(p => (def: p.Key, entry: p.Value, text: p.Value.GetSerializedValue(), order: p.Value.Order))
                .Concat(_orphans.Select(p => (def: p.Key, entry: (ConfigEntryBase)null, text: p.Value.text, order: p.Value.order)));
            var sb = new StringWriter(CultureInfo.InvariantCulture) { NewLine = "\n" };
            if (_owner != null)
            {
                sb.WriteLine($"## Settings file was created by plugin {_owner.Name} v{_owner.Version}");
                sb.WriteLine($"## Plugin GUID: {_owner.GUID}");
                sb.WriteLine();
            }
            foreach (var section in all.GroupBy(x => x.def.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                sb.WriteLine($"[{section.Key}]");
                foreach (var x in section.OrderBy(x => x.entry == null).ThenBy(x => x.order))
                {
                    sb.WriteLine();
                    x.entry?.WriteDescription(sb);
                    sb.WriteLine($"{x.def.Key} = {x.text}");
                }
                sb.WriteLine();
            }
            string dir = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllText(ConfigFilePath, sb.ToString(), new UTF8Encoding(false));
        }

        /// Returns the entry bound to the key, or binds a new one that takes the file's stored text if there is one.
        public ConfigEntry<T> Bind<T>(ConfigDefinition configDefinition, T defaultValue, ConfigDescription configDescription = null)
        {
            // Unlike BepInEx, there is no check here that T has a text converter. BepInEx throws
            // ArgumentException at bind time for an unsupported type. Here such a type only shows
            // up later, when its stored text fails to parse and is logged.
            if (_entries.TryGetValue(configDefinition, out var existing)) return (ConfigEntry<T>)existing;
            var entry = new ConfigEntry<T>(this, configDefinition, defaultValue, configDescription) { Order = _order++ };
            _entries[configDefinition] = entry;
            if (_orphans.TryGetValue(configDefinition, out var stored))
            {
                _orphans.Remove(configDefinition);
                entry.SetSerializedValue(stored.text);
            }
            if (SaveOnConfigSet) Save();
            return entry;
        }

        /// Drops the key (bound or orphaned) from what Save writes.
        public bool Remove(ConfigDefinition key)
        {
            // BepInEx's Remove only drops the bound entry and does not save. This stub also
            // forgets an orphaned key, and it saves when SaveOnConfigSet is set.
            bool removed = _entries.Remove(key) | _orphans.Remove(key);
            if (removed && SaveOnConfigSet) Save();
            return removed;
        }
    }
}
