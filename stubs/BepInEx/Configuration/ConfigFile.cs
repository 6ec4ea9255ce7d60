// Stand-in for BepInEx's ConfigFile (a plug-in's .cfg settings file), written for this project;
// not the real loader.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Logging;

namespace BepInEx.Configuration
{
    /// <summary>
    /// A .cfg file of [Section] headers, "# " comment lines and "Key = Value" lines. Values read
    /// from the file wait as orphans until their key is bound; Bind then returns the saved value.
    /// Enumerating a ConfigFile yields every bound entry in bind order.
    /// </summary>
    public class ConfigFile : IEnumerable<KeyValuePair<ConfigDefinition, ConfigEntryBase>>
    {
        private static readonly List<ConfigFile> _all = new List<ConfigFile>();
        private static readonly ManualLogSource Log = new ManualLogSource("BepInEx");

        /// <summary>Every ConfigFile created so far, oldest first (Chainloader.Reset empties it).</summary>
        public static IReadOnlyList<ConfigFile> All { get { lock (_all) return _all.ToArray(); } }
        internal static void ForgetAll() { lock (_all) _all.Clear(); }

        private readonly object _lock = new object();
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        private readonly List<ConfigEntryBase> _order = new List<ConfigEntryBase>();
        private readonly Dictionary<ConfigDefinition, string> _orphans = new Dictionary<ConfigDefinition, string>();
        private bool _reloading;

        public ConfigFile(string configPath, bool saveOnInit) : this(configPath, saveOnInit, null) { }

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
        {
            if (string.IsNullOrEmpty(configPath)) throw new ArgumentException("No config file path.", nameof(configPath));
            ConfigFilePath = Path.GetFullPath(configPath);
            OwnerMetadata = ownerMetadata;
            if (File.Exists(ConfigFilePath)) Reload();
            else if (saveOnInit) Save();
            lock (_all) _all.Add(this);
        }

        public string ConfigFilePath { get; }
        public BepInPlugin OwnerMetadata { get; }

        /// <summary>True (the default): every bind and every value change writes the file at once.
        /// False: nothing is written until Save().</summary>
        public bool SaveOnConfigSet { get; set; } = true;

        /// <summary>Raised after any entry's value really changed.</summary>
        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        public int Count { get { lock (_lock) return _order.Count; } }
        public IEnumerable<ConfigDefinition> Keys { get { lock (_lock) return _order.Select(e => e.Definition).ToArray(); } }
        public bool ContainsKey(ConfigDefinition key) { lock (_lock) return _entries.ContainsKey(key); }

        /// <summary>The bound entry; KeyNotFoundException when the key is not bound.</summary>
        public ConfigEntryBase this[ConfigDefinition key] { get { lock (_lock) return _entries[key]; } }
        public ConfigEntryBase this[string section, string key] => this[new ConfigDefinition(section, key)];

        public IEnumerator<KeyValuePair<ConfigDefinition, ConfigEntryBase>> GetEnumerator()
        {
            KeyValuePair<ConfigDefinition, ConfigEntryBase>[] snapshot;
            lock (_lock) snapshot = _order.Select(e => new KeyValuePair<ConfigDefinition, ConfigEntryBase>(e.Definition, e)).ToArray();
            return ((IEnumerable<KeyValuePair<ConfigDefinition, ConfigEntryBase>>)snapshot).GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null) =>
            Bind(new ConfigDefinition(section, key), defaultValue, configDescription);

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(new ConfigDefinition(section, key), defaultValue, new ConfigDescription(description));

        /// <summary>Binds a setting, or returns the entry already bound for that key (same T; another T throws).</summary>
        public ConfigEntry<T> Bind<T>(ConfigDefinition definition, T defaultValue, ConfigDescription configDescription = null)
        {
            if (definition == null) throw new ArgumentNullException(nameof(definition));
            ConfigEntry<T> entry;
            lock (_lock)
            {
                if (_entries.TryGetValue(definition, out ConfigEntryBase bound))
                {
                    if (bound is ConfigEntry<T> same) return same;
                    throw new InvalidOperationException($"[{definition.Section}] {definition.Key} is already bound as {bound.SettingType.Name}, not {typeof(T).Name}.");
                }
                entry = new ConfigEntry<T>(this, definition, defaultValue, configDescription);
                if (_orphans.TryGetValue(definition, out string saved))
                {
                    _orphans.Remove(definition);
                    try { entry.SetQuietly(saved); }
                    catch (FormatException e)
                    {
                        Log.LogWarning($"{Path.GetFileName(ConfigFilePath)}: [{definition.Section}] {definition.Key}: {e.Message} The default is used.");
                    }
                }
                _entries.Add(definition, entry);
                _order.Add(entry);
            }
            if (SaveOnConfigSet) TrySave();
            return entry;
        }

        /// <summary>Writes the file: bound entries with their comments, then unbound (orphan) values.
        /// Sections come in the order they were first bound. Throws on an I/O failure.</summary>
        public void Save()
        {
            lock (_lock)
            {
                var sb = new StringBuilder();
                if (OwnerMetadata != null)
                    sb.Append("## Settings file was created by plugin ").Append(OwnerMetadata.Name).Append(" v").Append(OwnerMetadata.Version)
                      .Append('\n').Append("## Plugin GUID: ").Append(OwnerMetadata.GUID).Append("\n\n");
                // Sections in the order they were first bound, then sections that hold only orphans.
                var bySection = new Dictionary<string, List<ConfigEntryBase>>();
                var sections = new List<string>();
                foreach (ConfigEntryBase e in _order)
                {
                    if (!bySection.TryGetValue(e.Definition.Section, out var list))
                    {
                        bySection[e.Definition.Section] = list = new List<ConfigEntryBase>();
                        sections.Add(e.Definition.Section);
                    }
                    list.Add(e);
                }
                var orphans = _orphans.OrderBy(o => o.Key.Section, StringComparer.Ordinal).ThenBy(o => o.Key.Key, StringComparer.Ordinal).ToList();
                sections.AddRange(orphans.Select(o => o.Key.Section).Distinct().Where(s => !bySection.ContainsKey(s)));
                foreach (string section in sections)
                {
                    sb.Append('[').Append(section).Append("]\n");
                    if (bySection.TryGetValue(section, out var entries))
                        foreach (ConfigEntryBase e in entries)
                        {
                            sb.Append('\n');
                            e.Write(sb);
                        }
                    foreach (var o in orphans.Where(o => o.Key.Section == section))
                        sb.Append('\n').Append(o.Key.Key).Append(" = ").Append(o.Value).Append('\n');
                    sb.Append('\n');
                }
                string dir = Path.GetDirectoryName(ConfigFilePath);
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                File.WriteAllText(ConfigFilePath, sb.ToString(), new UTF8Encoding(false));
            }
        }

        /// <summary>Reads the file again: bound entries take its values (raising SettingChanged where they
        /// change), the rest become orphans. Values that do not parse are skipped with a warning.</summary>
        public void Reload()
        {
            var read = new List<(ConfigDefinition def, string value)>();
            string section = null;
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2).Trim(); continue; }
                int eq = line.IndexOf('=');
                if (section == null || eq <= 0) continue;
                try { read.Add((new ConfigDefinition(section, line.Substring(0, eq).Trim()), line.Substring(eq + 1).Trim())); }
                catch (ArgumentException) { } // a name the file format cannot hold: not ours
            }

            var apply = new List<(ConfigEntryBase entry, string value)>();
            lock (_lock)
            {
                _orphans.Clear();
                foreach (var (def, value) in read)
                {
                    if (_entries.TryGetValue(def, out ConfigEntryBase e)) apply.Add((e, value));
                    else _orphans[def] = value;
                }
            }
            _reloading = true;
            try
            {
                foreach (var (entry, value) in apply)
                {
                    try { entry.SetSerializedValue(value); }
                    catch (FormatException e) { Log.LogWarning($"{Path.GetFileName(ConfigFilePath)}: [{entry.Definition.Section}] {entry.Definition.Key}: {e.Message} Kept {entry.GetSerializedValue()}."); }
                }
            }
            finally { _reloading = false; }
        }

        // Called by ConfigEntry<T> after its value really changed.
        internal void OnSettingChanged(ConfigEntryBase entry, Action raiseEntryEvent)
        {
            Safely(raiseEntryEvent, entry);
            Safely(() => SettingChanged?.Invoke(this, new SettingChangedEventArgs(entry)), entry);
            if (SaveOnConfigSet && !_reloading) TrySave();
        }

        // A failing listener is logged and does not stop the value from being set.
        private static void Safely(Action a, ConfigEntryBase entry)
        {
            try { a(); }
            catch (Exception e) { Log.LogError($"A SettingChanged handler for [{entry.Definition.Section}] {entry.Definition.Key} failed: {e}"); }
        }

        private void TrySave()
        {
            try { Save(); }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Log.LogWarning($"Could not write {ConfigFilePath}: {e.Message}");
            }
        }

        public override string ToString() => ConfigFilePath;
    }
}
