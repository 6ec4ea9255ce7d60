/*
 * Draws the layout section of the settings tab. It shows the status of the loaded layout and its
 * Save, Revert and Delete buttons, a Save as row with a new name, grids of built-in and saved
 * layouts to load, and a button that opens the layouts folder. The layout name lists are cached
 * and refreshed every two seconds, and also after any action, because Done resets the scan time.
 * Revert, Delete, loading over unsaved changes and Save as over an existing name go through a
 * two-click confirmation. Only one action can be armed at a time, and the armed button reads
 * "Click again to confirm". Results and prompts appear as one coloured message line, and all state
 * is static.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ValHUD
{
    // The tab's layout area: what's loaded, whether there are unsaved changes, and the
    // built-in or saved layouts to load.
    internal static class LayoutPanel
    {
        /// <summary>
        /// Layout buttons per row in each grid.
        /// </summary>
        private const int Columns = 3;
        /// <summary>
        /// How long a first click stays armed, waiting for the second one.
        /// </summary>
        private const float ConfirmSeconds = 4f;

        private const string Warn = "#FFB74D";
        private const string Good = "#81C784";
        private const string Bad = "#E57373";
        private const string Dim = "#A8A8A8";

        /// <summary>
        /// Null means a name should be suggested again from the current layout on the next draw.
        /// </summary>
        private static string _newName;
        /// <summary>
        /// Key of the action waiting for its second click, or null; _armedUntil is its deadline in
        /// unscaled seconds.
        /// </summary>
        private static string _armed;
        private static float _armedUntil;
        private static string _message = "";
        private static string _messageColor = Dim;

        private static List<string> _saved = new List<string>();
        private static List<string> _builtInNames = new List<string>();
        /// <summary>
        /// Starting at -100 forces a scan on the first draw.
        /// </summary>
        private static float _listedAt = -100f;

        private static GUIStyle _text;

        public static void Draw(BepInEx.Configuration.ConfigEntryBase entry)
        {
            bool restoreEnabled = GUI.enabled;
            try { DrawPanel(); }
            catch (Exception e) { GUILayout.Label("ValHUD layout panel error: " + e.Message); }
            finally { GUI.enabled = restoreEnabled; }
        }

        private static void DrawPanel()
        {
            if (_text == null) _text = new GUIStyle(GUI.skin.label) { richText = true, wordWrap = true };

            if (Time.unscaledTime - _listedAt > 2f)
            {
                _saved = LayoutStore.List();
                _builtInNames = HudConfig.BuiltInNames();
                _listedAt = Time.unscaledTime;
            }
            // Expired arming is cleared here, so the button labels go back to their normal text.
            if (_armed != null && Time.unscaledTime > _armedUntil) _armed = null;

            string current = HudConfig.CurrentLayout;
            bool hasCurrent = current.Length > 0;
            bool modified = HudConfig.IsModified;
            // A loaded layout counts as built-in when its name matches a built-in name, ignoring
            // case.
            bool builtIn = hasCurrent && _builtInNames.Any(n => string.Equals(n, current, StringComparison.OrdinalIgnoreCase));

            // Suggest gives "My Layout" when nothing is loaded, "My X" for a built-in X, and "X
            // copy" for a user layout X.
            if (_newName == null) _newName = Suggest(current, builtIn);

            GUILayout.BeginVertical(GUI.skin.box);

            // Status.
            string kind = !hasCurrent ? "not saved yet" : builtIn ? "built-in, read-only" : "your layout";
            // Esc swaps the angle brackets, so a layout name cannot open or close a rich-text tag
            // in this label.
            Text("<size=15><b>Layout: " + Esc(hasCurrent ? current : "(unsaved)") + "</b></size>   " + Color(Dim, kind));

            // The status line is chosen in this order: unsaved values first, then no changes, then
            // changes to a built-in, then changes to a user layout.
            if (!hasCurrent)
                Text(Color(Warn, "● These values are not in any layout yet. Type a name below and press Save as to keep them."));
            else if (!modified)
                Text(Color(Good, "✓ No unsaved changes."));
            else if (builtIn)
                Text(Color(Warn, "● Modified. A built-in layout can't be overwritten: Save as to keep your version, or Revert to drop it."));
            else
                Text(Color(Warn, "● Unsaved changes. Save writes them to \"" + Esc(current) + "\"; Revert drops them."));

            // The actions that apply to what's loaded.
            GUILayout.BeginHorizontal();
            // Save needs a loaded user layout that has changes; built-in layouts can only be
            // copied with Save as.
            GUI.enabled = hasCurrent && !builtIn && modified;
            if (GUILayout.Button("Save"))
            {
                Done(HudConfig.SaveLayout(out bool worked), worked);
            }

            GUI.enabled = hasCurrent && modified;
            // Confirm is only called after a click. The first click arms "revert" and shows the
            // prompt, and a second click within four seconds reverts.
            if (GUILayout.Button(Label("revert", "Revert")) && Confirm("revert", "Click Revert again to drop your changes and reload \"" + current + "\"."))
            {
                Done(HudConfig.RevertLayout(out bool worked), worked);
            }

            // Delete does not depend on unsaved changes, but a built-in layout can never be
            // deleted.
            GUI.enabled = hasCurrent && !builtIn;
            if (GUILayout.Button(Label("delete", "Delete")) && Confirm("delete", "Click Delete again to delete \"" + current + "\" for good."))
            {
                Done(HudConfig.DeleteLayout(current, out bool worked), worked);
            }
            // Resets GUI.enabled so the controls below stay clickable whatever the last button
            // needed.
            GUI.enabled = true;
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.Label("New name:", GUILayout.ExpandWidth(false));
            // Names typed here are cut off at 64 characters.
            _newName = GUILayout.TextField(_newName ?? "", 64, GUILayout.MinWidth(160));
            if (GUILayout.Button(Label("saveas", "Save as"), GUILayout.ExpandWidth(false))) SaveAs();
            GUILayout.EndHorizontal();

            Text(Color(Dim, "Save as copies what you see into a new layout and switches to it. The layout you started from is not changed."));

            // What you can load.
            Text("<b>Built-in layouts</b>");
            Grid(_builtInNames, current, modified);

            Text("<b>Your layouts</b>");
            if (_saved.Count == 0)
                Text(Color(Dim, "None yet. Use Save as to create one."));
            else
                Grid(_saved, current, modified);

            Text(Color(Dim, "Click a layout to load it. To share one, send its .json file; to use a friend's, put it in the layouts folder."));

            if (GUILayout.Button("Open layouts folder", GUILayout.ExpandWidth(false))) OpenFolder();

            if (_message.Length > 0) Text(Color(_messageColor, Esc(_message)));

            GUILayout.EndVertical();
        }

        private static void Grid(List<string> names, string current, bool modified)
        {
            // Fills rows of three. Five names give the rows [0, 1, 2] and [3, 4, filler].
            for (int i = 0; i < names.Count; i += Columns)
            {
                GUILayout.BeginHorizontal();
                for (int k = i; k < i + Columns; k++)
                {
                    // Empty filler cells keep the last row's buttons the same width as the rows
                    // above.
                    if (k >= names.Count) { GUILayout.Label("", GUILayout.ExpandWidth(true)); continue; }

                    string name = names[k];
                    bool active = string.Equals(name, current, StringComparison.OrdinalIgnoreCase);

                    // The loaded layout is disabled and marked with a bullet instead of being
                    // loadable.
                    GUI.enabled = !active;
                    // Each name has its own confirm key, so arming one layout never confirms a
                    // click on another.
                    string id = "load:" + name;
                    string label = active ? "● " + name : Label(id, name);
                    if (GUILayout.Button(label, GUILayout.ExpandWidth(true)))
                    {
                        // With no unsaved changes a click loads at once; otherwise it takes a
                        // second click on the same name within four seconds.
                        if (!modified || Confirm(id, "Your unsaved changes will be lost. Click \"" + name + "\" again to load it."))
                        {
                            Done(HudConfig.LoadLayout(name, out bool worked), worked);
                            // Clears the name field so the next draw suggests a name from the
                            // layout just loaded.
                            if (worked) _newName = null;
                        }
                    }
                    GUI.enabled = true;
                }
                GUILayout.EndHorizontal();
            }
        }

        private static void SaveAs()
        {
            string name = LayoutStore.Sanitize(_newName);
            // The name is sanitized before it is compared with the saved list, ignoring case.
            bool replacing = _saved.Any(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            // Asks for a second click only when the name matches a saved layout other than the
            // loaded one. Saving under the loaded layout's own name goes straight through.
            if (replacing && !string.Equals(name, HudConfig.CurrentLayout, StringComparison.OrdinalIgnoreCase)
                && !Confirm("saveas", "\"" + name + "\" already exists. Click Save as again to replace it."))
                return;

            Done(HudConfig.SaveLayoutAs(_newName, out bool worked), worked);
        }

        private static void OpenFolder()
        {
            try
            {
                System.IO.Directory.CreateDirectory(LayoutStore.Dir);
                Application.OpenURL("file:///" + LayoutStore.Dir.Replace('\\', '/'));
            }
            catch (Exception e) { Done("Could not open the folder: " + e.Message, false); }
        }

        private static string Suggest(string current, bool builtIn)
        {
            if (current.Length == 0) return "My Layout";
            return builtIn ? "My " + current : current + " copy";
        }

        // True once the same action is confirmed twice in a few seconds, so a misplaced click
        // doesn't throw away work or a layout.
        private static bool Confirm(string key, string prompt)
        {
            // A second call with the same key before the deadline returns true and disarms.
            if (_armed == key && Time.unscaledTime <= _armedUntil)
            {
                _armed = null;
                return true;
            }

            // Any other key, or a late click, replaces the armed action and restarts the
            // four-second window. Clicking Delete after Revert therefore arms Delete, not Revert.
            _armed = key;
            _armedUntil = Time.unscaledTime + ConfirmSeconds;
            _message = prompt;
            _messageColor = Warn;
            return false;
        }

        private static string Label(string key, string text)
        {
            return _armed == key ? "Click again to confirm" : text;
        }

        private static void Done(string message, bool ok)
        {
            // A null message clears the line rather than failing.
            _message = message ?? "";
            _messageColor = ok ? Good : Bad;
            // Finishing any action disarms whatever was waiting for a second click.
            _armed = null;
            _listedAt = -100f;   // Rescan, so a new or deleted layout shows up.
        }

        private static void Text(string richText) { GUILayout.Label(richText, _text); }
        private static string Color(string hex, string text) { return "<color=" + hex + ">" + text + "</color>"; }
        /// <summary>
        /// Replaces &lt; and &gt; with look-alike characters; null becomes an empty string.
        /// </summary>
        private static string Esc(string s) { return (s ?? "").Replace("<", "‹").Replace(">", "›"); }
    }
}
