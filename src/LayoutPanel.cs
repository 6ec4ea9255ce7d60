/*
 * Draws the layout panel with Unity's immediate-mode GUILayout, so DrawPanel runs again on every
 * GUI event and keeps its state in static fields between calls. Each pass reads the current layout
 * name and modified flag from HudConfig, then shows the Save, Revert and Delete buttons, a Save as
 * row, and grids of built-in and saved layouts. Destructive actions need a second click on the
 * same button, tracked through a string key and a deadline in Confirm. Every HudConfig result goes
 * through Done, which shows the message, clears any pending confirmation and forces the layout
 * lists to be read again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using ValHUD.Layouts;

namespace ValHUD
{
    internal static class LayoutPanel
    {
        /// <summary>
        /// Buttons per row in Grid.
        /// </summary>
        private const int Columns = 3;
        /// <summary>
        /// How long a first click on a destructive button stays armed, in unscaled seconds.
        /// </summary>
        private const float ConfirmSeconds = 4f;
        /// <summary>
        /// The layouts folder and built-in names are read at most this often, not on every GUI
        /// event.
        /// </summary>
        private const float ListRefreshSeconds = 2f;
        /// <summary>
        /// Hex colors used inside rich-text color tags.
        /// </summary>
        private const string Warn = "#FFB74D";
        private const string Good = "#81C784";
        private const string Bad = "#E57373";
        private const string Dim = "#A8A8A8";

        /// <summary>
        /// Null means the Save as box is refilled from Suggest on the next draw. A successful load
        /// clears it so the suggestion follows the new layout.
        /// </summary>
        private static string _newName;
        /// <summary>
        /// Key of the button waiting for its second click ("revert", "delete", "saveas" or "load:"
        /// plus a name), or null when nothing is armed.
        /// </summary>
        private static string _armed;
        private static float _armedUntil;
        /// <summary>
        /// Built on the first draw, because GUI.skin can only be read inside Unity's GUI callbacks.
        /// </summary>
        private static GUIStyle _text;
        private static string _message = "";
        private static string _messageColor = Dim;
        private static List<string> _saved = new List<string>();
        private static List<string> _builtInNames = new List<string>();
        /// <summary>
        /// Starts far in the past so the first draw always reads the lists (for example 5 - (-100)
        /// = 105 &gt; 2).
        /// </summary>
        private static float _listedAt = -100f;

        /// <summary>
        /// DrawPanel turns GUI.enabled on and off per button. Saving it first and restoring it in
        /// finally keeps an exception from leaving later controls disabled, and the exception is
        /// shown as a label instead of escaping.
        /// </summary>
        public static void Draw(BepInEx.Configuration.ConfigEntryBase entry)
        {
            bool enabled = GUI.enabled;
            try
            {
                DrawPanel();
            }
            catch (Exception ex)
            {
                GUILayout.Label("ValHUD layout panel error: " + ex.Message);
            }
            finally
            {
                GUI.enabled = enabled;
            }
        }

        private static void DrawPanel()
        {
            if (_text == null)
            {
                _text = new GUIStyle(GUI.skin.label) { richText = true, wordWrap = true };
            }

            if (Time.unscaledTime - _listedAt > ListRefreshSeconds)
            {
                _saved = LayoutStore.List();
                _builtInNames = HudConfig.BuiltInNames();
                _listedAt = Time.unscaledTime;
            }

            // Once the deadline passes, the armed button's caption goes back from "Click again to
            // confirm" to its normal text.
            if (_armed != null && Time.unscaledTime > _armedUntil) _armed = null;

            string current = HudConfig.CurrentLayout;
            // An empty CurrentLayout means the live values belong to no named layout.
            bool tracked = current.Length > 0;
            bool changed = HudConfig.IsModified;
            bool builtIn = tracked && _builtInNames.Any(n =>
                string.Equals(n, current, StringComparison.OrdinalIgnoreCase));

            // Filled only when empty, so the user's typing survives later repaints.
            if (_newName == null) _newName = Suggest(current, builtIn);

            GUILayout.BeginVertical(GUI.skin.box);

            string origin = !tracked ? "not saved yet"
                          : builtIn  ? "built-in, read-only"
                          :            "your layout";
            Text("<size=15><b>Layout: " + Esc(tracked ? current : "(unsaved)") + "</b></size>   "
                 + Color(Dim, origin));

            if (!tracked)
                Text(Color(Warn, "● These values are not in any layout yet. "
                                 + "Type a name below and press Save as to keep them."));
            else if (!changed)
                Text(Color(Good, "✓ No unsaved changes."));
            else if (builtIn)
                Text(Color(Warn, "● Modified. A built-in layout can't be overwritten: "
                                 + "Save as to keep your version, or Revert to drop it."));
            else
                Text(Color(Warn, "● Unsaved changes. Save writes them to \"" + Esc(current)
                                 + "\"; Revert drops them."));

            GUILayout.BeginHorizontal();
            // Save needs a tracked, changed layout that is not built-in, because built-in layouts
            // are never overwritten.
            GUI.enabled = tracked && !builtIn && changed;
            if (GUILayout.Button("Save"))
            {
                Done(HudConfig.SaveLayout(out bool ok), ok);
            }
            GUI.enabled = tracked && changed;
            // The && stops Confirm from running unless the button was clicked. The first click
            // arms "revert" and shows the prompt, and a second click within four seconds performs
            // the revert.
            if (GUILayout.Button(Label("revert", "Revert")) && Confirm("revert",
                "Click Revert again to drop your changes and reload \"" + current + "\"."))
            {
                Done(HudConfig.RevertLayout(out bool ok), ok);
            }
            GUI.enabled = tracked && !builtIn;
            if (GUILayout.Button(Label("delete", "Delete")) && Confirm("delete",
                "Click Delete again to delete \"" + current + "\" for good."))
            {
                Done(HudConfig.DeleteLayout(current, out bool ok), ok);
            }
            GUI.enabled = true;
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.Label("New name:", GUILayout.ExpandWidth(false));
            // Input is capped at 64 characters.
            _newName = GUILayout.TextField(_newName ?? "", 64,
                GUILayout.MinWidth(160f));
            if (GUILayout.Button(Label("saveas", "Save as"), GUILayout.ExpandWidth(false)))
            {
                SaveAs();
            }
            GUILayout.EndHorizontal();
            Text(Color(Dim, "Save as copies what you see into a new layout and switches to "
                            + "it. The layout you started from is not changed."));

            Text("<b>Built-in layouts</b>");
            Grid(_builtInNames, current, changed);

            Text("<b>Your layouts</b>");
            if (_saved.Count == 0)
                Text(Color(Dim, "None yet. Use Save as to create one."));
            else
                Grid(_saved, current, changed);

            Text(Color(Dim, "Click a layout to load it. To share one, send its .json file; "
                            + "to use a friend's, put it in the layouts folder."));

            if (GUILayout.Button("Open layouts folder", GUILayout.ExpandWidth(false)))
            {
                OpenFolder();
            }

            if (_message.Length > 0) Text(Color(_messageColor, Esc(_message)));

            GUILayout.EndVertical();
        }

        private static void Grid(List<string> names, string current, bool modified)
        {
            // Lays names out in rows of Columns. A short last row is padded with empty expanding
            // labels so its buttons keep the same width. With 4 names, the second row holds one
            // button and two blanks.
            for (int i = 0; i < names.Count; i += Columns)
            {
                GUILayout.BeginHorizontal();
                for (int j = i; j < i + Columns; j++)
                {
                    if (j >= names.Count)
                    {
                        GUILayout.Label("", GUILayout.ExpandWidth(true));
                        continue;
                    }
                    string name = names[j];
                    bool isCurrent = string.Equals(name, current, StringComparison.OrdinalIgnoreCase);
                    // The current layout is shown disabled, marked with "●", and cannot be
                    // reloaded onto itself.
                    GUI.enabled = !isCurrent;
                    string armKey = "load:" + name;
                    string caption = isCurrent ? "● " + name : Label(armKey, name);
                    if (GUILayout.Button(caption, GUILayout.ExpandWidth(true)))
                    {
                        // Loading asks for confirmation only when there are unsaved changes.
                        // Otherwise the first click loads.
                        if (!modified || Confirm(armKey,
                            "Your unsaved changes will be lost. Click \"" + name + "\" again to load it."))
                        {
                            Done(HudConfig.LoadLayout(name, out bool ok), ok);
                            if (ok) _newName = null;
                        }
                    }
                    GUI.enabled = true;
                }
                GUILayout.EndHorizontal();
            }
        }

        private static void SaveAs()
        {
            // The clash check uses the sanitized name, case-insensitively. Replacing the current
            // layout under its own name needs no confirmation. SaveLayoutAs still receives the raw
            // text.
            string name = LayoutStore.Sanitize(_newName);
            bool clash = _saved.Any(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            if (clash && !string.Equals(name, HudConfig.CurrentLayout, StringComparison.OrdinalIgnoreCase)
                && !Confirm("saveas", "\"" + name + "\" already exists. Click Save as again to replace it."))
            {
                return;
            }
            Done(HudConfig.SaveLayoutAs(_newName, out bool ok), ok);
        }

        private static void OpenFolder()
        {
            try
            {
                // The folder is created first so the file URL opened next points at an existing
                // directory.
                Directory.CreateDirectory(LayoutStore.Dir);
                Application.OpenURL("file:///" + LayoutStore.Dir.Replace('\\', '/'));
            }
            catch (Exception ex)
            {
                Done("Could not open the folder: " + ex.Message, false);
            }
        }

        /// Where Save as starts: a name derived from the current layout.
        private static string Suggest(string current, bool builtIn)
        {
            // For example: no layout gives "My Layout", a built-in "Classic" gives "My Classic",
            // and a user layout "Mine" gives "Mine copy".
            if (current.Length == 0) return "My Layout";
            return builtIn ? "My " + current : current + " copy";
        }

        /// Two-step confirmation for the destructive buttons. Pressing the same
        /// button again within a few seconds is the confirmation.
        private static bool Confirm(string key, string prompt)
        {
            // Returns true only for a second call with the same key before the deadline. Any other
            // call arms its own key, which replaces the previous armed key, restarts the
            // four-second window and shows the prompt in the warning color.
            if (_armed == key && Time.unscaledTime <= _armedUntil)
            {
                _armed = null;
                return true;
            }
            _armed = key;
            _armedUntil = Time.unscaledTime + ConfirmSeconds;
            _message = prompt;
            _messageColor = Warn;
            return false;
        }

        private static string Label(string key, string text)
        {
            // Swaps the caption only on the button whose key is armed.
            return _armed == key ? "Click again to confirm" : text;
        }

        private static void Done(string message, bool ok)
        {
            // Clears any armed confirmation so a finished action cannot be confirmed twice.
            _message = message ?? "";
            _messageColor = ok ? Good : Bad;
            _armed = null;
            _listedAt = -100f; // force the next repaint to re-read the folder
        }

        private static void Text(string richText)
        {
            GUILayout.Label(richText, _text);
        }

        private static string Color(string hex, string text)
        {
            return "<color=" + hex + ">" + text + "</color>";
        }

        /// Escape the only two characters that start a rich-text tag so a "<" can
        /// neither spawn a tag nor silently swallow the rest of the label.
        private static string Esc(string s)
        {
            // Look-alike angle characters replace the tag brackets, so names still read naturally.
            return (s ?? "").Replace("<", "‹").Replace(">", "›");
        }
    }
}
