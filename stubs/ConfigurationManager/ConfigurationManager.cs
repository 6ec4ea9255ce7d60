// Stand-in for the settings window plug-in (BepInEx.ConfigurationManager), written for this
// project; not the real window. It lists the settings of every loaded ConfigFile, placed, named,
// hidden and drawn as each entry's ConfigurationManagerAttributes tag says (any plug-in's own copy
// of that class, read by field name, as the real window does), and draws them through IMGUI while
// open. The list is built when the window opens and when BuildSettingList is called, not every
// frame, so a setting whose Browsable changed shows up only after a rebuild.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;

namespace ConfigurationManager
{
    [BepInPlugin(GUID, "Configuration Manager", "18.0")]
    public class ConfigurationManager : BaseUnityPlugin
    {
        public const string GUID = "com.bepis.bepinex.configurationmanager";

        // One listed setting, as its tag read when the list was built.
        private sealed class Setting
        {
            public ConfigEntryBase Entry;
            public string Plugin, Section, Name;
            public int Order;
            public bool HideName;
            public Action<ConfigEntryBase> Drawer;
        }

        private ConfigEntry<KeyboardShortcut> _key;
        private List<Setting> _settings = new List<Setting>();
        private bool _displaying;
        private string _search = "";
        private Vector2 _scroll;
        private Rect _rect = new Rect(100f, 40f, 800f, 1000f);

        /// <summary>Whether the window is shown. Opening it builds the list.</summary>
        public bool DisplayingWindow
        {
            get => _displaying;
            set
            {
                if (_displaying == value) return;
                _displaying = value;
                if (value) BuildSettingList();
            }
        }

        private void Awake()
        {
            _key = Config.Bind("General", "Show config manager", new KeyboardShortcut(KeyCode.F1),
                new ConfigDescription("The key that opens and closes this window."));
        }

        private void Update()
        {
            if (_key.Value.IsDown()) DisplayingWindow = !DisplayingWindow;
        }

        /// <summary>Reads every loaded ConfigFile again: plug-ins by name, their sections by name,
        /// settings by Order (higher first), then by name. Browsable = false is left out.</summary>
        public void BuildSettingList()
        {
            var list = new List<Setting>();
            foreach (ConfigFile file in ConfigFile.All)
            {
                string plugin = file.OwnerMetadata?.Name ?? Path.GetFileNameWithoutExtension(file.ConfigFilePath);
                foreach (KeyValuePair<ConfigDefinition, ConfigEntryBase> pair in file)
                {
                    Setting s = Read(pair.Value, plugin);
                    if (s != null) list.Add(s);
                }
            }
            _settings = list.OrderBy(s => s.Plugin, StringComparer.OrdinalIgnoreCase)
                .ThenBy(s => s.Section, StringComparer.OrdinalIgnoreCase)
                .ThenByDescending(s => s.Order)
                .ThenBy(s => s.Name, StringComparer.OrdinalIgnoreCase).ToList();
        }

        private static Setting Read(ConfigEntryBase entry, string plugin)
        {
            var s = new Setting { Entry = entry, Plugin = plugin, Section = entry.Definition.Section, Name = entry.Definition.Key };
            object tag = entry.Description?.Tags?.FirstOrDefault(t => t?.GetType().Name == "ConfigurationManagerAttributes");
            if (tag == null) return s;
            if (Field<bool?>(tag, "Browsable") == false) return null;
            s.Order = Field<int?>(tag, "Order") ?? 0;
            string name = Field<string>(tag, "DispName");
            if (!string.IsNullOrEmpty(name)) s.Name = name;
            s.HideName = Field<bool?>(tag, "HideSettingName") == true;
            s.Drawer = Field<Action<ConfigEntryBase>>(tag, "CustomDrawer");
            return s;
        }

        private static T Field<T>(object tag, string name) =>
            tag.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public)?.GetValue(tag) is T v ? v : default;

        private void OnGUI()
        {
            if (_displaying) _rect = GUILayout.Window(GUID.GetHashCode(), _rect, DrawWindow, "Configuration Manager");
        }

        // A search box, then each plug-in's name, its sections' names and their settings.
        private void DrawWindow(int id)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label("Search:", GUILayout.ExpandWidth(false));
            _search = GUILayout.TextField(_search ?? "");
            GUILayout.EndHorizontal();

            _scroll = GUILayout.BeginScrollView(_scroll);
            string plugin = null, section = null;
            foreach (Setting s in _settings)
            {
                if (!Matches(s)) continue;
                if (s.Plugin != plugin)
                {
                    plugin = s.Plugin;
                    section = null;
                    GUILayout.Label("<b>" + plugin + "</b>");
                }
                if (s.Section != section)
                {
                    section = s.Section;
                    GUILayout.Label("[" + section + "]");
                }
                GUILayout.BeginHorizontal();
                // A switch carries its name on the toggle itself, so a click on the name flips it.
                bool toggle = s.Drawer == null && s.Entry.SettingType == typeof(bool);
                if (!s.HideName && !toggle) GUILayout.Label(s.Name, GUILayout.Width(220f));
                bool enabled = GUI.enabled;
                try
                {
                    if (s.Drawer != null) s.Drawer(s.Entry);
                    else DrawPlain(s.Entry, s.Name);
                }
                catch (Exception e)
                {
                    GUILayout.Label("Error: " + e.Message);
                }
                GUI.enabled = enabled;
                GUILayout.EndHorizontal();
            }
            GUILayout.EndScrollView();
            GUI.DragWindow();
        }

        // The search box narrows the list to settings whose name, key or section holds the text.
        private bool Matches(Setting s)
        {
            string q = _search?.Trim() ?? "";
            return q.Length == 0 || s.Name.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0
                || s.Entry.Definition.Key.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0
                || s.Section.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        // The editor of a setting without a CustomDrawer: a toggle, a button a value, or its text.
        private static void DrawPlain(ConfigEntryBase entry, string name)
        {
            Type type = entry.SettingType;
            if (type == typeof(bool))
            {
                bool on = (bool)entry.BoxedValue;
                if (GUILayout.Toggle(on, name) != on) entry.BoxedValue = !on;
            }
            else if (type.IsEnum)
            {
                foreach (object v in Enum.GetValues(type))
                {
                    bool current = v.Equals(entry.BoxedValue);
                    if (GUILayout.Button((current ? "● " : "") + v) && !current) entry.BoxedValue = v;
                }
            }
            else
            {
                string text = entry.GetSerializedValue();
                string typed = GUILayout.TextField(text);
                if (typed == text) return;
                try { entry.SetSerializedValue(typed); }
                catch (Exception) { } // text that does not parse leaves the value as it was
            }
        }
    }
}
