// Stand-in for BepInEx's KeyboardShortcut config type, written for this project; not the real loader.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BepInEx.Configuration
{
    /// <summary>
    /// A main key plus modifier keys that must be held with it. In the .cfg file it reads
    /// "F8 + LeftControl" (main key first); "None" or an empty text is the empty shortcut.
    /// </summary>
    public readonly struct KeyboardShortcut : IEquatable<KeyboardShortcut>
    {
        public static readonly KeyboardShortcut Empty = new KeyboardShortcut();

        private readonly KeyCode[] _modifiers; // null on the empty shortcut; no None, no duplicates, not the main key

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            MainKey = mainKey;
            _modifiers = mainKey == KeyCode.None || modifiers == null
                ? null
                : modifiers.Where(m => m != KeyCode.None && m != mainKey).Distinct().ToArray();
        }

        public KeyCode MainKey { get; }
        public IEnumerable<KeyCode> Modifiers => _modifiers ?? Array.Empty<KeyCode>();

        /// <summary>True on the frame the main key goes down while every modifier is held.</summary>
        public bool IsDown() => MainKey != KeyCode.None && UnityInput.Current.GetKeyDown(MainKey) && ModifiersHeld();

        /// <summary>True while the main key and every modifier are held.</summary>
        public bool IsPressed() => MainKey != KeyCode.None && UnityInput.Current.GetKey(MainKey) && ModifiersHeld();

        private bool ModifiersHeld()
        {
            foreach (KeyCode m in Modifiers)
                if (!UnityInput.Current.GetKey(m)) return false;
            return true;
        }

        public string Serialize() =>
            MainKey == KeyCode.None ? "None" : string.Join(" + ", new[] { MainKey }.Concat(Modifiers));

        /// <summary>Reads "F8 + LeftControl"; throws FormatException on an unknown key name.</summary>
        public static KeyboardShortcut Deserialize(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return Empty;
            var keys = new List<KeyCode>();
            foreach (string part in text.Split('+'))
            {
                string name = part.Trim();
                if (name.Length == 0 || char.IsDigit(name[0]) || name[0] == '-' || !Enum.TryParse(name, true, out KeyCode k) || !Enum.IsDefined(typeof(KeyCode), k))
                    throw new FormatException($"\"{text}\" is not a keyboard shortcut: \"{name}\" is not a key name.");
                keys.Add(k);
            }
            return new KeyboardShortcut(keys[0], keys.Skip(1).ToArray());
        }

        public bool Equals(KeyboardShortcut o) =>
            MainKey == o.MainKey && new HashSet<KeyCode>(Modifiers).SetEquals(o.Modifiers);
        public override bool Equals(object o) => o is KeyboardShortcut k && Equals(k);
        public override int GetHashCode()
        {
            int h = (int)MainKey;
            foreach (KeyCode m in Modifiers) h ^= (int)m * 397; // order of modifiers does not matter
            return h;
        }
        public static bool operator ==(KeyboardShortcut a, KeyboardShortcut b) => a.Equals(b);
        public static bool operator !=(KeyboardShortcut a, KeyboardShortcut b) => !a.Equals(b);
        public override string ToString() => Serialize();
    }
}
