// Stand-in for BepInEx's configuration (setting names, descriptions, change events),
// written for this project; not the real loader.
using System;

namespace BepInEx.Configuration
{
    /// <summary>Where a setting lives: its [Section] and its Key. Compared by both, case-sensitively.</summary>
    public sealed class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public string Section { get; }
        public string Key { get; }

        public ConfigDefinition(string section, string key)
        {
            Check(section, nameof(section));
            Check(key, nameof(key));
            Section = section;
            Key = key;
        }

        // A name must survive a round trip through the file: not empty, no spaces at its ends,
        // no '=', brackets or line breaks, and no leading '#'.
        private static void Check(string s, string what)
        {
            if (s == null) throw new ArgumentNullException(what);
            if (s.Length == 0 || s.Trim() != s || s[0] == '#' || s.IndexOfAny(new[] { '=', '\n', '\r', '[', ']' }) >= 0)
                throw new ArgumentException($"\"{s}\" cannot be a config {what}: it is empty, has spaces at an end, starts with # or holds = [ ] or a line break.", what);
        }

        public bool Equals(ConfigDefinition o) => o != null && Section == o.Section && Key == o.Key;
        public override bool Equals(object o) => Equals(o as ConfigDefinition);
        public override int GetHashCode() => HashCode.Combine(Section, Key);
        public static bool operator ==(ConfigDefinition a, ConfigDefinition b) => a?.Equals(b) ?? b is null;
        public static bool operator !=(ConfigDefinition a, ConfigDefinition b) => !(a == b);
        public override string ToString() => Section + "." + Key;
    }

    /// <summary>A setting's description text, optional acceptable values, and tags (kept as given, by reference).</summary>
    public class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }

        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description ?? "";
            AcceptableValues = acceptableValues;
            Tags = tags ?? Array.Empty<object>();
        }

        public static ConfigDescription Empty { get; } = new ConfigDescription("");
    }

    /// <summary>Raised by ConfigFile.SettingChanged: the entry whose value changed.</summary>
    public sealed class SettingChangedEventArgs : EventArgs
    {
        public ConfigEntryBase ChangedSetting { get; }
        public SettingChangedEventArgs(ConfigEntryBase changedSetting) { ChangedSetting = changedSetting; }
    }
}
