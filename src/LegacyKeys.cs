using System;
using System.Collections.Generic;
using System.IO;
using ValHUD.Layouts;

namespace ValHUD
{
    // Rewrites the keys of older layouts into the current ones: the single slant setting,
    // Start/End attach points (now positions around the bar, per direction) and the old
    // edible blink switch. A false return means there was nothing to rewrite.
    internal static class LegacyKeys
    {
        /// <summary>
        /// Changes the section in place. Each step runs only while the newer key is absent, so
        /// running it twice changes nothing.
        /// </summary>
        public static bool MigrateSection(Dictionary<string, string> k)
        {
            bool changed = false;

            // Slant used to be one setting plus a style. PointEnd puts the point on the end;
            // every other style goes on the start (None becomes Flat) with a flat end.
            if (k.TryGetValue("SlantStyle", out string style) && !k.ContainsKey("StartShape"))
            {
                // Without an amount the slant becomes "0".
                string amount = k.TryGetValue("SlantAmount", out string a) ? a : "0";
                if (style == "PointEnd")
                {
                    k["StartShape"] = "Flat"; k["StartSlant"] = "0";
                    k["EndShape"] = "Point"; k["EndSlant"] = amount;
                }
                else
                {
                    // Any other style name is copied as a start shape as it is.
                    k["StartShape"] = style == "None" ? "Flat" : style;
                    k["StartSlant"] = amount;
                    k["EndShape"] = "Flat"; k["EndSlant"] = "0";
                }
                changed = true;
            }

            bool reversed = k.TryGetValue("FillDirection", out string direction) && direction == "Reversed";
            bool vertical = k.TryGetValue("Orientation", out string orientation) && orientation == "Vertical";

            foreach (string key in new[] { "ValueAttach", "IconAttach" })
            {
                if (!k.TryGetValue(key, out string old)) continue;
                if (old != "Start" && old != "End") continue;

                // End means the far side unless the bar is reversed. For example, End on a
                // reversed horizontal bar becomes Left and Start becomes Right.
                bool far = old == "End" ^ reversed;
                if (vertical) k[key] = far ? "Top" : "Bottom";
                else k[key] = far ? "Right" : "Left";
                changed = true;
            }

            if (k.TryGetValue("BlinkWhenEdible", out string blink) && !k.ContainsKey("EdibleStyle"))
            {
                // It was either off or Blink; nothing in it chose the other two.
                if (string.Equals(blink.Trim(), "false", StringComparison.OrdinalIgnoreCase))
                {
                    // Only "false" is written; a true value leaves the EdibleStyle default in
                    // place.
                    k["EdibleStyle"] = "None";
                    changed = true;
                }
            }
            return changed;
        }

        public static bool Migrate(LayoutFile f)
        {
            bool changed = false;
            // Every section is checked, since each can hold bar or slot keys.
            foreach (var section in f.Values.Values)
                changed |= MigrateSection(section);
            return changed;
        }

        // Reads the Section/Key=value pairs of an old config file into a layout; null when
        // the file is missing, unreadable or holds nothing that needed migrating.
        public static LayoutFile FromOldConfig(string path)
        {
            try
            {
                if (!File.Exists(path)) return null;

                var f = new LayoutFile();
                string section = null;
                foreach (string raw in File.ReadAllLines(path))
                {
                    string line = raw.Trim();
                    // Blank lines and lines starting with # are skipped.
                    if (line.Length == 0 || line.StartsWith("#")) continue;
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        section = line.Substring(1, line.Length - 2).Trim();
                        continue;
                    }

                    int eq = line.IndexOf('=');
                    // Keys before the first section header, and lines with no key before "=", are
                    // ignored.
                    if (section == null || eq <= 0) continue;
                    f.Set(section, line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim());
                }

                // A config with nothing old in it returns null, so an import happens only when
                // something was rewritten.
                return Migrate(f) ? f : null;
            }
            catch (Exception e) { Plugin.Log.LogWarning("ValHUD: could not check the config for old settings (" + e.Message + ")."); return null; }
        }
    }
}
