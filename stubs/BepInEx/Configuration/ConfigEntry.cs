// Stand-in for BepInEx's config entries (one bound setting and its value),
// written for this project; not the real loader.
using System;
using System.Collections.Generic;

namespace BepInEx.Configuration
{
    /// <summary>A setting bound in a ConfigFile, seen without its value type.</summary>
    public abstract class ConfigEntryBase
    {
        protected internal ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType,
            object defaultValue, ConfigDescription description)
        {
            if (!ValueText.CanConvert(settingType))
                throw new ArgumentException($"Settings of type {settingType.FullName} cannot be stored in a config file.", nameof(settingType));
            ConfigFile = configFile ?? throw new ArgumentNullException(nameof(configFile));
            Definition = definition ?? throw new ArgumentNullException(nameof(definition));
            SettingType = settingType;
            DefaultValue = defaultValue;
            Description = description ?? ConfigDescription.Empty;
            var av = Description.AcceptableValues;
            if (av != null && !settingType.IsAssignableFrom(av.ValueType))
                throw new ArgumentException($"[{definition.Section}] {definition.Key}: the acceptable values are {av.ValueType.Name}, the setting is {settingType.Name}.");
        }

        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }

        /// <summary>The value as an object; setting it works like setting ConfigEntry&lt;T&gt;.Value.</summary>
        public abstract object BoxedValue { get; set; }

        /// <summary>The value as the .cfg file writes it.</summary>
        public string GetSerializedValue() => ValueText.ToText(BoxedValue, SettingType);

        /// <summary>Sets the value from .cfg text; throws FormatException when the text does not fit the type.</summary>
        public void SetSerializedValue(string value) => BoxedValue = ValueText.FromText(value, SettingType);

        /// <summary>The value made acceptable (Description.AcceptableValues), unchanged when there is no rule.</summary>
        protected object ClampValue(object value) =>
            Description.AcceptableValues != null ? Description.AcceptableValues.Clamp(value) : value;

        /// <summary>Sets the value without raising events or saving (used when the file is read at Bind).</summary>
        internal abstract void SetQuietly(string serialized);

        private string _comments; // the lines above "Key = Value"; they never change, so they are made once

        /// <summary>The comment lines and the Key = Value line for the .cfg file.</summary>
        internal void Write(System.Text.StringBuilder sb)
        {
            if (_comments == null)
            {
                var c = new System.Text.StringBuilder();
                if (Description.Description.Length > 0)
                    foreach (string line in Description.Description.Replace("\r\n", "\n").Split('\n'))
                        c.Append("## ").Append(line).Append('\n');
                c.Append("# Setting type: ").Append(SettingType.Name).Append('\n');
                c.Append("# Default value: ").Append(ValueText.ToText(DefaultValue, SettingType)).Append('\n');
                if (Description.AcceptableValues != null)
                    c.Append(Description.AcceptableValues.ToDescriptionString()).Append('\n');
                else if (SettingType.IsEnum)
                    c.Append(SettingType.IsDefined(typeof(FlagsAttribute), false)
                            ? "# Acceptable values (any of these, joined by \", \"): " : "# Acceptable values: ")
                     .Append(string.Join(", ", Enum.GetNames(SettingType))).Append('\n');
                _comments = c.ToString();
            }
            sb.Append(_comments).Append(Definition.Key).Append(" = ").Append(GetSerializedValue()).Append('\n');
        }

        public override string ToString() => $"[{Definition.Section}] {Definition.Key} = {GetSerializedValue()}";
    }

    /// <summary>A bound setting of type T. Every new Value is made acceptable first; a real change
    /// raises SettingChanged here and on the ConfigFile, and saves the file when SaveOnConfigSet.</summary>
    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(configFile, definition, typeof(T), defaultValue, description)
        {
            _value = Accept(defaultValue);
        }

        /// <summary>Raised after the value really changed.</summary>
        public event EventHandler SettingChanged;

        public T Value
        {
            get => _value;
            set
            {
                T v = Accept(value);
                if (EqualityComparer<T>.Default.Equals(v, _value)) return;
                _value = v;
                ConfigFile.OnSettingChanged(this, () => SettingChanged?.Invoke(this, EventArgs.Empty));
            }
        }

        public override object BoxedValue
        {
            get => _value;
            // Another number type is converted (say a double for a float setting); other mismatches throw InvalidCastException.
            set => Value = !(value is T) && IsNumber(value?.GetType()) && IsNumber(typeof(T))
                ? (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture)
                : (T)value;
        }

        private static bool IsNumber(Type t) => t != null && (t.IsPrimitive && t != typeof(bool) && t != typeof(char) || t == typeof(decimal));

        private T Accept(T value) => (T)ClampValue(value);

        internal override void SetQuietly(string serialized) => _value = Accept((T)ValueText.FromText(serialized, typeof(T)));
    }
}
