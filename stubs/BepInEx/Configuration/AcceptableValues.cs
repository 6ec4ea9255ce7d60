// Stand-in for BepInEx's acceptable-value rules for settings (ranges and lists),
// written for this project; not the real loader.
using System;
using System.Globalization;
using System.Linq;

namespace BepInEx.Configuration
{
    /// <summary>A rule a setting's value must meet; ConfigEntry runs every new value through Clamp.</summary>
    public abstract class AcceptableValueBase
    {
        protected AcceptableValueBase(Type valueType) { ValueType = valueType; }

        public Type ValueType { get; }
        /// <summary>The nearest acceptable value to the given one.</summary>
        public abstract object Clamp(object value);
        public abstract bool IsValid(object value);
        /// <summary>The "# Acceptable ..." comment line written above the setting in the .cfg file.</summary>
        public abstract string ToDescriptionString();

        internal static string Text(object v) => v is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : v?.ToString();
    }

    /// <summary>MinValue..MaxValue, both included; values outside are clamped to the nearer end.</summary>
    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue) : base(typeof(T))
        {
            if (minValue == null) throw new ArgumentNullException(nameof(minValue));
            if (maxValue == null) throw new ArgumentNullException(nameof(maxValue));
            if (minValue.CompareTo(maxValue) > 0)
                throw new ArgumentException($"The range's minimum ({Text(minValue)}) is above its maximum ({Text(maxValue)}).");
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }

        public override object Clamp(object value)
        {
            if (!(value is T v)) return MinValue;
            if (v is float f && float.IsNaN(f) || v is double d && double.IsNaN(d)) return MinValue;
            if (MinValue.CompareTo(v) > 0) return MinValue;
            if (MaxValue.CompareTo(v) < 0) return MaxValue;
            return v;
        }

        public override bool IsValid(object value) =>
            value is T v && MinValue.CompareTo(v) <= 0 && MaxValue.CompareTo(v) >= 0 && !(v is float f && float.IsNaN(f)) && !(v is double d && double.IsNaN(d));

        public override string ToDescriptionString() => $"# Acceptable value range: From {Text(MinValue)} to {Text(MaxValue)}";
    }

    /// <summary>
    /// One of a fixed list. A value not in the list is replaced by the list's first value
    /// (not by the setting's default).
    /// </summary>
    public class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T>
    {
        public AcceptableValueList(params T[] acceptableValues) : base(typeof(T))
        {
            if (acceptableValues == null) throw new ArgumentNullException(nameof(acceptableValues));
            if (acceptableValues.Length == 0) throw new ArgumentException("The list of acceptable values is empty.", nameof(acceptableValues));
            AcceptableValues = acceptableValues;
        }

        public virtual T[] AcceptableValues { get; }

        public override object Clamp(object value) => IsValid(value) ? value : AcceptableValues[0];

        public override bool IsValid(object value) => value is T v && AcceptableValues.Any(a => v.Equals(a));

        public override string ToDescriptionString() =>
            "# Acceptable values: " + string.Join(", ", AcceptableValues.Select(a => Text(a)));
    }
}
