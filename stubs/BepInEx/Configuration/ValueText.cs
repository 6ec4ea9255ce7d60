// Stand-in for BepInEx's config value serialization (value <-> text in the .cfg file),
// written for this project; not the real loader.
using System;
using System.Globalization;
using UnityEngine;

namespace BepInEx.Configuration
{
    /// <summary>
    /// Turns setting values into the text of the .cfg file and back. Numbers use the invariant
    /// culture (round-trip), bools are "true"/"false", strings are written as they are, enums by
    /// name (flags as "A, B"), Color as RRGGBBAA hex and KeyboardShortcut as "F8 + LeftControl".
    /// Parsing throws FormatException on text that does not fit the type.
    /// </summary>
    internal static class ValueText
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static bool CanConvert(Type t) =>
            t == typeof(string) || t == typeof(bool) || t.IsEnum || t == typeof(Color) || t == typeof(KeyboardShortcut)
            || t == typeof(float) || t == typeof(double) || t == typeof(decimal)
            || t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(byte)
            || t == typeof(uint) || t == typeof(ulong) || t == typeof(ushort) || t == typeof(sbyte);

        public static string ToText(object value, Type t)
        {
            if (!CanConvert(t)) throw new ArgumentException("No config text form for type " + t.FullName);
            switch (value)
            {
                case null: return "";
                case string s: return s;
                case bool b: return b ? "true" : "false";
                case Color c: return ColorUtility.ToHtmlStringRGBA(c);
                case KeyboardShortcut k: return k.Serialize();
                case Enum e: return e.ToString();
                case IFormattable f: return f.ToString(null, Inv); // float/double print their shortest round-trip form
                default: return value.ToString();
            }
        }

        public static object FromText(string text, Type t)
        {
            if (!CanConvert(t)) throw new ArgumentException("No config text form for type " + t.FullName);
            if (text == null) throw new ArgumentNullException(nameof(text));
            if (t == typeof(string)) return text;
            string s = text.Trim();
            if (t == typeof(KeyboardShortcut)) return KeyboardShortcut.Deserialize(s);
            try
            {
                if (t == typeof(bool)) return bool.Parse(s);
                if (t == typeof(Color))
                {
                    if (ColorUtility.TryParseHtmlString("#" + s.TrimStart('#'), out Color c)) return c;
                    throw new FormatException();
                }
                if (t.IsEnum)
                {
                    if (s.Length == 0) throw new FormatException();
                    object v = Enum.Parse(t, s, true);
                    if (!t.IsDefined(typeof(FlagsAttribute), false) && !Enum.IsDefined(t, v)) throw new FormatException();
                    return v;
                }
                if (t == typeof(float)) return float.Parse(s, NumberStyles.Float, Inv);
                if (t == typeof(double)) return double.Parse(s, NumberStyles.Float, Inv);
                if (t == typeof(decimal)) return decimal.Parse(s, NumberStyles.Float, Inv);
                if (t == typeof(ulong)) return ulong.Parse(s, NumberStyles.Integer, Inv);
                return Convert.ChangeType(long.Parse(s, NumberStyles.Integer, Inv), t, Inv); // too big for t: OverflowException
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException || e is InvalidCastException)
            {
                throw new FormatException($"\"{text}\" is not a valid {t.Name} value.", e);
            }
        }
    }

    /// <summary>The public face of the text form: a value as the .cfg file writes it.</summary>
    public static class TomlTypeConverter
    {
        public static string ConvertToString(object value, Type valueType) => ValueText.ToText(value, valueType);
    }
}
