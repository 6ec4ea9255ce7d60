using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using ValHUD.UI;

namespace ValHUD
{
    // The fonts the player can choose (the game's own, or a .ttf/.otf file beside the plug-in or
    // in its fonts folder) and the text materials made from them, one a text style.
    internal static class FontManager
    {
        public const string Game = "Game";

        private static readonly Dictionary<string, TMP_FontAsset> _fonts = new Dictionary<string, TMP_FontAsset>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, Material> _materials = new Dictionary<string, Material>();

        private static IEnumerable<string> Files()
        {
            foreach (string dir in new[] { Plugin.Folder, Path.Combine(Plugin.Folder, "fonts") })
            {
                if (!Directory.Exists(dir)) continue;
                foreach (string f in Directory.GetFiles(dir))
                    if (f.EndsWith(".ttf", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".otf", StringComparison.OrdinalIgnoreCase))
                        yield return f;
            }
        }

        /// <summary>"Game", the given default, then every font file found.</summary>
        public static string[] Available(string first) =>
            new[] { Game, first }.Concat(Files().Select(Path.GetFileName)).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();

        /// <summary>The chosen font for numbers or for names; null means the game's own.</summary>
        public static TMP_FontAsset Font(bool numeric)
        {
            string name = (numeric ? HudConfig.NumbersFont : HudConfig.TextFont).Value;
            if (string.IsNullOrEmpty(name) || name == Game) return null;
            if (_fonts.TryGetValue(name, out var font)) return font;
            string path = Files().FirstOrDefault(f => string.Equals(Path.GetFileName(f), name, StringComparison.OrdinalIgnoreCase));
            if (path == null) Plugin.Log.LogWarning($"ValHUD: the font \"{name}\" was not found; the game's font is used.");
            else
            {
                font = TMP_FontAsset.CreateFontAsset(new Font(path));
                // Letters the font lacks come from the game's font.
                if (TMP_Settings.defaultFontAsset != null) font.fallbackFontAssetTable.Add(TMP_Settings.defaultFontAsset);
            }
            _fonts[name] = font;
            return font;
        }

        /// <summary>The font's material with the style's outline and shadow; null keeps the default.</summary>
        public static Material Material(bool numeric, TextStyle style)
        {
            var font = Font(numeric) ?? TMP_Settings.defaultFontAsset;
            if (font == null || font.material == null) return null;
            string key = font.name + "|" + style.MaterialKey;
            if (_materials.TryGetValue(key, out var m)) return m;
            m = new Material(font.material) { name = "ValHUD " + key };
            m.SetFloat("_OutlineWidth", style.OutlineWidth);
            m.SetColor("_OutlineColor", style.OutlineColor);
            if (style.Shadow)
            {
                m.EnableKeyword("UNDERLAY_ON");
                m.SetColor("_UnderlayColor", style.ShadowColor);
                m.SetFloat("_UnderlayOffsetX", style.ShadowOffset);
                m.SetFloat("_UnderlayOffsetY", -style.ShadowOffset);
                m.SetFloat("_UnderlaySoftness", style.ShadowSoftness);
            }
            _materials[key] = m;
            return m;
        }
    }
}
