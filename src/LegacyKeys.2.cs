/*
 * Rewrites older key names and values in a layout's sections into the ones read now, and can build
 * a layout from an INI-style config file. MigrateSection edits one section's key-to-value map in
 * place and reports whether it changed anything. Migrate runs it over every section. FromOldConfig
 * parses the file into a LayoutFile and keeps the result only when migration changed something.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx.Configuration;

namespace ValHUD
{
    internal static class LegacyKeys
    {
        /// Pre-v0.16 shape controls, turned into their v0.16 meaning in place:
        /// SlantStyle/SlantAmount -> StartShape/StartSlant/EndShape/EndSlant.
        public static bool MigrateSection(Dictionary<string, string> k)
        {
            bool changed = false;

            // Runs only while StartShape is absent, so migrating a section twice does not
            // overwrite shapes that are already converted.
            if (k.TryGetValue("SlantStyle", out string style) && !k.ContainsKey("StartShape"))
            {
                // A missing SlantAmount is treated as "0".
                string amount = k.TryGetValue("SlantAmount", out string a) ? a : "0";
                if (style == "PointEnd")
                {
                    // Only the end is pointed; the start stays flat.
                    k["StartShape"] = "Flat"; k["StartSlant"] = "0";
                    k["EndShape"] = "Point";  k["EndSlant"] = amount;
                }
                else
                {
                    // For example, SlantStyle=Point with SlantAmount=10 becomes StartShape Point,
                    // StartSlant 10, EndShape Flat, EndSlant 0, while "None" becomes a flat start.
                    k["StartShape"] = style == "None" ? "Flat" : style;
                    k["StartSlant"] = amount;
                    k["EndShape"] = "Flat"; k["EndSlant"] = "0";
                }
                changed = true;
            }

            // A missing FillDirection counts as not reversed, and a missing Orientation as not
            // vertical.
            string fill = k.TryGetValue("FillDirection", out string f) ? f : "Normal";
            bool reversed = fill == "Reversed";
            k.TryGetValue("Orientation", out string orient);
            bool vertical = orient == "Vertical";
            foreach (string key in new[] { "ValueAttach", "IconAttach" })
            {
                if (!k.TryGetValue(key, out string v)) continue;
                // Values that are already edge names are skipped, so a second pass changes
                // nothing.
                if (v != "Start" && v != "End") continue;
                // End on a normal bar, or Start on a reversed one, is the far end. For example, a
                // horizontal reversed bar with End becomes Left, and a vertical normal bar with
                // End becomes Top.
                bool far = v == "End" ^ reversed;
                k[key] = vertical ? (far ? "Top" : "Bottom") : (far ? "Right" : "Left");
                changed = true;
            }

            // Only an explicit "false" maps to EdibleStyle None, and only when EdibleStyle isn't
            // already set; "true" leaves the default in place.
            if (k.TryGetValue("BlinkWhenEdible", out string b) && !k.ContainsKey("EdibleStyle")
                && string.Equals(b.Trim(), "false", StringComparison.OrdinalIgnoreCase))
            {
                k["EdibleStyle"] = "None";
                changed = true;
            }

            return changed;
        }

        public static bool Migrate(LayoutFile f)
        {
            bool changed = false;
            foreach (Dictionary<string, string> section in f.Values.Values)
            {
                // The non-short-circuit |= makes every section get migrated even after one has
                // reported a change.
                changed |= MigrateSection(section);
            }
            return changed;
        }

        /// v0.16 -> v0.17: pull the old config file's own values into a layout, so
        /// an existing player keeps their HUD. Returns null for a fresh install
        /// (no file, or a file that says nothing we recognise).
        public static LayoutFile FromOldConfig(string path)
        {
            try
            {
                if (!File.Exists(path)) return null;

                LayoutFile f = new LayoutFile();
                string section = null;

                foreach (string line in File.ReadAllLines(path))
                {
                    string t = line.Trim();
                    // Blank lines and lines starting with # are skipped.
                    if (t.Length == 0 || t.StartsWith("#")) continue;
                    if (t.StartsWith("[") && t.EndsWith("]"))
                    {
                        // "[ Health ]" gives the section "Health".
                        section = t.Substring(1, t.Length - 2).Trim();
                        continue;
                    }
                    int eq = t.IndexOf('=');
                    // Lines before the first section header, and lines with no key before the '=',
                    // are ignored.
                    if (section == null || eq <= 0) continue;
                    // The line is split at its first '=', so "Format = {0}={1}" gives key "Format"
                    // and value "{0}={1}".
                    f.Set(section, t.Substring(0, eq).Trim(), t.Substring(eq + 1).Trim());
                }

                // A file whose sections hold none of the keys MigrateSection rewrites gives null,
                // not a layout.
                return Migrate(f) ? f : null;
            }
            catch (Exception ex)
            {
                // Read or parse failures are logged and treated like a fresh install.
                Plugin.Log.LogWarning("ValHUD: could not check the config for old settings ("
                                      + ex.Message + ").");
                return null;
            }
        }
    }
}
