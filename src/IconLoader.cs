using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ValHUD
{
    // PNG files from the plug-in's icons folder, as sprites. Each file is read once.
    internal static class IconLoader
    {
        public static string Dir => Path.Combine(Plugin.Folder, "icons");

        private static readonly Dictionary<string, Sprite> _cache = new Dictionary<string, Sprite>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The sprite for a file inside icons/, or null when it is missing or unreadable.</summary>
        public static Sprite Get(string file, bool logMissing)
        {
            if (string.IsNullOrWhiteSpace(file)) return null;
            if (!file.EndsWith(".png", StringComparison.OrdinalIgnoreCase)) file += ".png";
            // A file found missing stays missing; a sprite the game destroyed is read again.
            if (_cache.TryGetValue(file, out var cached) && (ReferenceEquals(cached, null) || cached != null)) return cached;
            string path = Path.Combine(Dir, file);
            Sprite sprite = null;
            try
            {
                if (File.Exists(path))
                {
                    var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false) { name = Path.GetFileNameWithoutExtension(file) };
                    if (tex.LoadImage(File.ReadAllBytes(path)))
                    {
                        tex.filterMode = FilterMode.Bilinear;
                        tex.wrapMode = TextureWrapMode.Clamp;
                        sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 100f);
                        sprite.name = tex.name;
                    }
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning($"ValHUD: could not read icons/{file} ({e.Message}).");
            }
            // A missing file is remembered too, so it is looked for and reported once.
            if (sprite == null && logMissing)
                Plugin.Log.LogWarning($"ValHUD: icons/{file} was not found; the built-in shape is used.");
            _cache[file] = sprite;
            return sprite;
        }
    }

    // The player's own pictures for the forsaken powers: icons/powers/<power>.png.
    internal static class PowerIcons
    {
        /// <summary>The power's name without the "(Clone)" an instantiated copy carries.</summary>
        public static string Key(StatusEffect se) => se.name.Replace("(Clone)", "").Trim();

        private static readonly HashSet<string> _logged = new HashSet<string>();

        public static Sprite Custom(string key)
        {
            var sprite = IconLoader.Get(Path.Combine("powers", key + ".png"), false);
            // The first look-up of a power names the file it looks for.
            if (_logged.Add(key))
                Plugin.Log.LogInfo($"ValHUD: the power {key} looks for icons/powers/{key}.png: " + (sprite != null ? "found." : "not found, the game's icon is used."));
            return sprite;
        }
    }
}
