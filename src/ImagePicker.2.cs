/*
 * Draws a string config entry as a text field with a Choose/Close toggle that opens a button list
 * of the PNG files under the orbs subfolder of IconLoader.Dir. Which entries have their list open
 * is kept per entry in a shared set. The file list and its scan time are shared by every picker
 * and rescanned at most every two seconds while a list is open. Picking a row writes a path
 * relative to the icons directory, or an empty string for the "(none)" row, and closes that
 * entry's list. Draw turns any exception into an inline label and restores GUI.enabled afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx.Configuration;
using UnityEngine;

namespace ValHUD
{
    // A button list of the PNGs a user has dropped into icons/orbs.
    internal static class ImagePicker
    {
        public const string Subfolder = "orbs";

        /// <summary>
        /// Entries whose list is open, keyed by entry so several pickers can be open or closed
        /// independently.
        /// </summary>
        private static readonly HashSet<ConfigEntryBase> _open = new HashSet<ConfigEntryBase>();
        /// <summary>
        /// Paths relative to IconLoader.Dir with forward slashes, shared by all open pickers.
        /// </summary>
        private static List<string> _files = new List<string>();
        /// <summary>
        /// Starting at -100 makes Time.unscaledTime minus this exceed 2 on the first open, so the
        /// first draw scans at once.
        /// </summary>
        private static float _listedAt = -100f;

        private const string Dim = "#A8A8A8";

        private static GUIStyle _note;

        public static void Draw(ConfigEntryBase entry)
        {
            bool restoreEnabled = GUI.enabled;
            // The cast throws if the entry is not a ConfigEntry<string>, and that is shown through
            // the catch below like any other failure.
            try { DrawPicker((ConfigEntry<string>)entry); }
            catch (Exception e) { GUILayout.Label("ValHUD image list error: " + e.Message); }
            finally { GUI.enabled = restoreEnabled; }
        }

        private static void DrawPicker(ConfigEntry<string> entry)
        {
            if (_note == null) _note = new GUIStyle(GUI.skin.label) { richText = true, wordWrap = true };

            bool open = _open.Contains(entry);

            GUILayout.BeginVertical();

            GUILayout.BeginHorizontal();
            // An entry that holds null is shown as an empty field.
            string edited = GUILayout.TextField(entry.Value ?? "", GUILayout.ExpandWidth(true));
            // Assigns only when the text differs, so a frame with no typing doesn't write the
            // entry.
            if (edited != entry.Value) entry.Value = edited;
            if (GUILayout.Button(open ? "Close" : "Choose", GUILayout.ExpandWidth(false)))
            {
                // Opening also resets the scan time, so each open starts from a fresh directory
                // listing.
                if (open) _open.Remove(entry);
                else { _open.Add(entry); _listedAt = -100f; }
                // Flipping the local makes the list appear or vanish in this same frame, not the
                // next.
                open = !open;
            }
            GUILayout.EndHorizontal();

            if (open)
            {
                // Re-scan at most every couple of seconds, so files dropped in appear.
                if (Time.unscaledTime - _listedAt > 2f)
                {
                    _files = List();
                    _listedAt = Time.unscaledTime;
                }

                // The empty choice is the current one whenever the value is null, empty or only
                // whitespace.
                if (GUILayout.Button(Mark(string.IsNullOrWhiteSpace(entry.Value), "(none: drawn by ValHUD)")))
                    Pick(entry, "");

                foreach (string file in _files)
                {
                    // Same normalises the typed value before comparing, so a hand-typed path still
                    // gets the bullet.
                    if (GUILayout.Button(Mark(Same(entry.Value, file), file)))
                        Pick(entry, file);
                }

                // Also shown when listing failed, since List then returns an empty list.
                if (_files.Count == 0)
                    GUILayout.Label("<color=" + Dim + ">No PNG in icons/orbs yet.</color>", _note);

                GUILayout.BeginHorizontal();
                GUILayout.Label("<color=" + Dim + ">Your own PNGs: put them in icons/orbs (or type any path inside icons).</color>", _note);
                if (GUILayout.Button("Open folder", GUILayout.ExpandWidth(false))) OpenFolder();
                GUILayout.EndHorizontal();
            }

            GUILayout.EndVertical();
        }

        private static void Pick(ConfigEntry<string> entry, string value)
        {
            entry.Value = value;
            _open.Remove(entry);
        }

        private static List<string> List()
        {
            var result = new List<string>();
            try
            {
                string inside = IconLoader.Dir;
                string dir = Path.Combine(inside, Subfolder);
                // A missing folder just yields no files; OpenFolder is what creates it.
                if (!Directory.Exists(dir)) return result;

                // Each path is cut down to the part after IconLoader.Dir and uses forward slashes.
                // For example, "<icons>\orbs\fire\a.png" becomes "orbs/fire/a.png", which is the
                // form Pick stores and Same compares against. Subfolders are searched too.
                foreach (string file in Directory.GetFiles(dir, "*.png", SearchOption.AllDirectories))
                    result.Add(file.Substring(inside.Length).TrimStart('\\', '/').Replace('\\', '/'));
                // The sort ignores case, so "Blue.png" and "blue2.png" sit next to each other.
                result.Sort(StringComparer.OrdinalIgnoreCase);
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("ValHUD: could not list icons/orbs (" + e.Message + ").");
            }
            return result;
        }

        private static bool Same(string value, string file)
        {
            // An empty value never matches a file; the "(none)" row covers that case.
            if (string.IsNullOrWhiteSpace(value)) return false;
            string v = value.Trim().Replace('\\', '/');
            // For example, " orbs\Blue " becomes "orbs/Blue.png", which matches "orbs/blue.png"
            // because the comparison below ignores case.
            if (!v.EndsWith(".png", StringComparison.OrdinalIgnoreCase)) v += ".png";
            return string.Equals(v, file, StringComparison.OrdinalIgnoreCase);
        }

        private static string Mark(bool current, string text)
        {
            return current ? "● " + text : text;
        }

        private static void OpenFolder()
        {
            try
            {
                string dir = Path.Combine(IconLoader.Dir, Subfolder);
                // Creating the folder first lets the button work on a fresh install; it does
                // nothing if the folder is already there.
                Directory.CreateDirectory(dir);
                Application.OpenURL("file:///" + dir.Replace('\\', '/'));
            }
            catch (Exception e) { Plugin.Log.LogWarning("ValHUD: could not open icons/orbs (" + e.Message + ")."); }
        }
    }
}
