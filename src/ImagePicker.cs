/*
 * Draws two IMGUI pickers for string config entries that hold an image path, in place of a plain
 * text box. Draw shows an editable text field with a Choose toggle that unrolls a "none" entry and
 * every png found recursively under icons/orbs. DrawIconDropdown shows the current value as a
 * button that unrolls the pngs lying directly in the icons folder. Both keep their open state per
 * entry in one shared set and cache their file lists, rereading the disk at most every two seconds
 * while a list is open. A pick writes the value into the entry and closes its list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx.Configuration;
using UnityEngine;

namespace ValHUD
{
    /// <summary>
    /// Pickers in place of a typed path, for the settings that read one file: the icon
    /// and the orb art. Every png in the icons folder is listed as found.
    /// </summary>
    internal static class ImagePicker
    {
        /// <summary>
        /// Draw lists this subfolder recursively and OpenFolder creates it; listed values are
        /// relative to the icons folder, so each one begins with it.
        /// </summary>
        public const string Subfolder = "orbs";
        /// <summary>
        /// Grey used in the rich-text color tags of the hint labels.
        /// </summary>
        private const string Dim = "#A8A8A8";

        /// <summary>
        /// Entries whose list is currently unrolled, keyed by the entry object; both pickers read
        /// and write this one set.
        /// </summary>
        private static readonly HashSet<ConfigEntryBase> _open = new HashSet<ConfigEntryBase>();
        private static List<string> _files = new List<string>();
        /// <summary>
        /// Starts far in the past so the first age check (0 - (-100) = 100 &gt; 2) always triggers
        /// a listing.
        /// </summary>
        private static float _listedAt = -100f;
        /// <summary>
        /// Scroll position per entry for the icon dropdown, kept across frames so the view does not
        /// jump back to the top.
        /// </summary>
        private static readonly Dictionary<ConfigEntryBase, Vector2> _scroll = new Dictionary<ConfigEntryBase, Vector2>();
        /// <summary>
        /// Cache and timestamp for the icon dropdown, kept apart from the orb list because the two
        /// scan different folders.
        /// </summary>
        private static List<string> _icons = new List<string>();
        private static float _iconsListedAt = -100f;

        /// <summary>
        /// Built lazily inside a draw call, where GUI.skin is reachable, then reused by both
        /// pickers.
        /// </summary>
        private static GUIStyle _note;

        public static void Draw(ConfigEntryBase entry)
        {
            // Restored in finally so that any change to GUI.enabled during drawing, or a throw,
            // cannot leave later controls in the settings window disabled.
            bool guiWasEnabled = GUI.enabled;
            try
            {
                // A non-string entry fails the cast here; the exception is turned into a visible
                // label instead of escaping the GUI callback.
                DrawPicker((ConfigEntry<string>)entry);
            }
            catch (Exception e)
            {
                GUILayout.Label("ValHUD image list error: " + e.Message);
            }
            finally
            {
                GUI.enabled = guiWasEnabled;
            }
        }

        private static void DrawPicker(ConfigEntry<string> entry)
        {
            if (_note == null)
                _note = new GUIStyle(GUI.skin.label) { richText = true, wordWrap = true };

            bool open = _open.Contains(entry);
            GUILayout.BeginVertical();

            GUILayout.BeginHorizontal();
            // A null value is shown as empty; the entry is assigned only when the text differs, so
            // a null value becomes "" on the first frame.
            string typed = GUILayout.TextField(entry.Value ?? "", GUILayout.ExpandWidth(true));
            if (typed != entry.Value)
                entry.Value = typed;
            if (GUILayout.Button(open ? "Close" : "Choose", GUILayout.ExpandWidth(false)))
            {
                if (open)
                    _open.Remove(entry);
                else
                {
                    _open.Add(entry);
                    // Resetting the timestamp forces a fresh listing on the frame the list opens,
                    // so newly added files show at once.
                    _listedAt = -100f;
                }
                // The local flag is flipped too, so the list draws (or stops drawing) on this same
                // frame.
                open = !open;
            }
            GUILayout.EndHorizontal();

            if (open)
            {
                // Unscaled time keeps the refresh running when the game's time scale is zero;
                // between refreshes the cached list is drawn.
                if (Time.unscaledTime - _listedAt > 2f)
                {
                    _files = List();
                    _listedAt = Time.unscaledTime;
                }

                // Picking this stores the empty string; it is marked whenever the value is blank
                // or whitespace.
                if (GUILayout.Button(Mark(string.IsNullOrWhiteSpace(entry.Value), "(none: drawn by ValHUD)")))
                    Pick(entry, "");

                foreach (string file in _files)
                    if (GUILayout.Button(Mark(Same(entry.Value, file), file)))
                        Pick(entry, file);

                if (_files.Count == 0)
                    GUILayout.Label("<color=" + Dim + ">No PNG in icons/" + Subfolder + " yet.</color>", _note);

                GUILayout.BeginHorizontal();
                GUILayout.Label("<color=" + Dim + ">Your own PNGs: put them in icons/" + Subfolder + " (or type any path inside icons).</color>", _note);
                if (GUILayout.Button("Open folder", GUILayout.ExpandWidth(false)))
                    OpenFolder();
                GUILayout.EndHorizontal();
            }

            GUILayout.EndVertical();
        }

        /// <summary>
        /// Every png directly in the icons folder, by file name.
        /// </summary>
        private static List<string> ListIcons()
        {
            List<string> found = new List<string>();
            try
            {
                string directory = IconLoader.Dir;
                if (!Directory.Exists(directory))
                    return found;
                foreach (string file in Directory.GetFiles(directory, "*.png", SearchOption.TopDirectoryOnly))
                    found.Add(Path.GetFileName(file));
                // Example: b.png, Weight-gold.png and a.png sort as Weight-gold.png, a.png, b.png,
                // because the prefix check ignores case.
                found.Sort(delegate (string a, string b) {
                    // the weight icons top the list; the rest go by name
                    bool wa = a.StartsWith("weight", StringComparison.OrdinalIgnoreCase);
                    bool wb = b.StartsWith("weight", StringComparison.OrdinalIgnoreCase);
                    if (wa != wb)
                        return wa ? -1 : 1;
                    return StringComparer.OrdinalIgnoreCase.Compare(a, b);
                });
            }
            catch (Exception e)
            {
                // On failure the method returns whatever names were collected before the error,
                // possibly unsorted.
                Plugin.Log.LogWarning("ValHUD: could not list the icons folder (" + e.Message + ").");
            }
            return found;
        }

        private static void OpenIcons()
        {
            try
            {
                Application.OpenURL("file:///" + IconLoader.Dir.Replace('\\', '/'));
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("ValHUD: could not open the icons folder (" + e.Message + ").");
            }
        }

        /// <summary>
        /// A dropdown in place of the icon field: the box shows the current file, and a click
        /// unrolls every png found in the icons folder. A pick closes the list.
        /// </summary>
        public static void DrawIconDropdown(ConfigEntryBase entry)
        {
            bool guiWasEnabled = GUI.enabled;
            try
            {
                DrawIcons((ConfigEntry<string>)entry);
            }
            catch (Exception e)
            {
                GUILayout.Label("ValHUD icon list error: " + e.Message);
            }
            finally
            {
                GUI.enabled = guiWasEnabled;
            }
        }

        private static void DrawIcons(ConfigEntry<string> entry)
        {
            if (_note == null)
                _note = new GUIStyle(GUI.skin.label) { richText = true, wordWrap = true };

            bool open = _open.Contains(entry);
            // Blank values display the same "none" text that Draw offers as its first choice.
            string shown = string.IsNullOrWhiteSpace(entry.Value) ? "(none: drawn by ValHUD)" : entry.Value;
            GUILayout.BeginVertical();

            if (GUILayout.Button(shown + (open ? "  ▲" : "  ▼"), GUILayout.ExpandWidth(true)))
            {
                if (open)
                    _open.Remove(entry);
                else
                {
                    _open.Add(entry);
                    _iconsListedAt = -100f;
                }
                open = !open;
            }

            if (open)
            {
                // Same two-second refresh rule as in DrawPicker, on the icon cache's own
                // timestamp.
                if (Time.unscaledTime - _iconsListedAt > 2f)
                {
                    _icons = ListIcons();
                    _iconsListedAt = Time.unscaledTime;
                }

                Vector2 scroll;
                // An entry seen for the first time gets the default (0, 0), the top of the list.
                _scroll.TryGetValue(entry, out scroll);
                // Decided once, so the matching End call below follows the same branch as its
                // Begin; only more than 8 files get a fixed 220-pixel scroll area.
                bool scrolling = _icons.Count > 8;
                if (scrolling)
                    scroll = GUILayout.BeginScrollView(scroll, GUILayout.Height(220f));
                else
                    GUILayout.BeginVertical();

                foreach (string file in _icons)
                    if (GUILayout.Button(Mark(Same(entry.Value, file), file)))
                        Pick(entry, file);

                if (scrolling)
                    GUILayout.EndScrollView();
                else
                    GUILayout.EndVertical();
                // Stored even when not scrolling, where it keeps its old value.
                _scroll[entry] = scroll;

                GUILayout.BeginHorizontal();
                GUILayout.Label("<color=" + Dim + ">Your own PNGs: put them in the icons folder (white on transparent, or colored).</color>", _note);
                if (GUILayout.Button("Open folder", GUILayout.ExpandWidth(false)))
                    OpenIcons();
                GUILayout.EndHorizontal();
            }

            GUILayout.EndVertical();
        }

        /// <summary>
        /// Removing the entry from the open set makes the next frame draw the list closed.
        /// </summary>
        private static void Pick(ConfigEntry<string> entry, string value)
        {
            entry.Value = value;
            _open.Remove(entry);
        }

        /// <summary>
        /// Lists every png under icons/orbs including nested folders, as paths relative to the
        /// icons folder with forward slashes, sorted case-insensitively.
        /// </summary>
        private static List<string> List()
        {
            List<string> found = new List<string>();
            try
            {
                string root = IconLoader.Dir;
                string folder = Path.Combine(root, Subfolder);
                if (!Directory.Exists(folder))
                    return found;
                foreach (string file in Directory.GetFiles(folder, "*.png", SearchOption.AllDirectories))
                    found.Add(file.Substring(root.Length).TrimStart('\\', '/').Replace('\\', '/'));
                found.Sort(StringComparer.OrdinalIgnoreCase);
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("ValHUD: could not list icons/" + Subfolder + " (" + e.Message + ").");
            }
            return found;
        }

        /// <summary>
        /// Tells whether a stored value names a listed file; a blank value never matches.
        /// </summary>
        private static bool Same(string value, string file)
        {
            if (string.IsNullOrWhiteSpace(value))
                return false;
            string clean = value.Trim().Replace('\\', '/');
            // Trimming, slash conversion and the optional extension let typed values match: "
            // orbs\red " becomes orbs/red.png, compared ignoring case.
            if (!clean.EndsWith(".png", StringComparison.OrdinalIgnoreCase)) clean += ".png";
            return string.Equals(clean, file, StringComparison.OrdinalIgnoreCase);
        }

        private static string Mark(bool current, string text)
        {
            return current ? "● " + text : text;
        }

        private static void OpenFolder()
        {
            try
            {
                string folder = Path.Combine(IconLoader.Dir, Subfolder);
                // Creating the folder first means the button works even before any png has been
                // added.
                Directory.CreateDirectory(folder);
                Application.OpenURL("file:///" + folder.Replace('\\', '/'));
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("ValHUD: could not open icons/" + Subfolder + " (" + e.Message + ").");
            }
        }
    }
}
