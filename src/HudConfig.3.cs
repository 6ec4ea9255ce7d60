using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Configuration;
using UnityEngine;
using ValHUD.UI;

namespace ValHUD
{
    // Every user setting of the HUD, the layouts built from them, and the translation
    // from config values to the resolved model the builder works with.
    //
    // Each element (Health, Stamina, Eitr, Adrenaline bars, the Forsaken power, the
    // three food slots and each power's glow) has its own section. A layout stores
    // every element's settings plus Scale, the offsets and the fonts; edit-mode keys,
    // visibility timing and the style-copy boxes are not part of a layout.
    internal static class HudConfig
    {
        // Keep the slot count in step with the Foods list below.
        public const int FoodCount = 3;

        private const string General = "00. General";
        private const string Vanilla = "92. Vanilla HUD";

        public static ConfigEntry<bool> Enabled;
        public static ConfigEntry<float> Scale;
        public static ConfigEntry<float> OffsetX;
        public static ConfigEntry<float> OffsetY;

        public static ConfigEntry<string> NumbersFont;
        public static ConfigEntry<string> TextFont;
        public static ConfigEntry<bool> NumbersBold;
        public static ConfigEntry<bool> TextBold;

        public static ConfigEntry<KeyboardShortcut> EditModeKey;
        public static ConfigEntry<bool> ShowGrid;
        public static ConfigEntry<bool> SnapToGrid;
        public static ConfigEntry<float> GridSize;

        public static BarConfig Health;
        public static BarConfig Stamina;
        public static BarConfig Eitr;
        public static BarConfig Adrenaline;

        // The Forsaken power slot; Foods[] holds one slot per food.
        public static SlotConfig Guardian;
        public static readonly System.Collections.Generic.Dictionary<string, PowerGlowConfig> PowerGlows =
            new System.Collections.Generic.Dictionary<string, PowerGlowConfig>();
        public static readonly System.Collections.Generic.List<SlotConfig> Foods = new System.Collections.Generic.List<SlotConfig>();
        public static ConfigEntry<bool> HideHealth;
        public static ConfigEntry<bool> HideStamina;
        public static ConfigEntry<bool> HideEitr;
        public static ConfigEntry<bool> HideAdrenaline;
        public static ConfigEntry<bool> HideFood;
        public static ConfigEntry<bool> HideGuardian;
        public static ConfigEntry<bool> HideHealthPanel;

        public enum ChangeKind
        {
            Ignore,
            Relayout,   // only positions and sizes changed
            Rebuild
        }

        private static ConfigFile _cfg;
        private static bool _suppress;
        private static bool _holding;
        private static bool _heldSaveOnSet;

        // ============================================================ layouts state
        public static ConfigEntry<string> Layout;
        private static ConfigEntry<string> LayoutBaseline;
        private static string _fingerprint;

        public const string DefaultLayout = "LansaNor";
        private const string BundledPrefix = "ValHUD.layouts.";
        private static Dictionary<string, string> _bundled;

        private static readonly HashSet<ConfigEntryBase> _layoutOnly = new HashSet<ConfigEntryBase>();
        public static readonly List<ElementConfig> Elements = new List<ElementConfig>();
        private static readonly List<ConfigEntryBase> _layoutEntries = new List<ConfigEntryBase>();
        private static readonly HashSet<ConfigEntryBase> _layoutEntrySet = new HashSet<ConfigEntryBase>();

        // Keys that stay the player's own and are never stored in a layout.
        private static readonly HashSet<string> NotInLayouts = new HashSet<string>
        {
            "ApplyStyleToOtherFoods", "ForceVisible", "AutoHide", "AutoHideDelay", "FadeTime"
        };

        // Keys that only count for the "changed" marker once they leave their default.
        private static readonly HashSet<string> SkippedAtDefault = new HashSet<string>
        {
            "Style", "OrbSize", "OrbFillByArea", "ShowWhenNone", "OrbBackImage", "OrbLiquidImage",
            "OrbTintLiquid", "OrbGlassImage", "OrbFrameImage", "OrbFrameScale"
        };

        // ============================================================ bind
        // Defaults come from the built-in preset; the chosen layout is applied on top
        // in StartLayouts.
        public static void Bind(ConfigFile cfg)
        {
            _cfg = cfg;
            // Values an older version wrote under keys that changed since.
            var legacy = LegacyKeys.FromOldConfig(cfg.ConfigFilePath);

            PresetData world = Presets.Get(HudPreset.Defaults);

            // General
            Enabled = cfg.Bind(General, "Enabled", true,
                new ConfigDescription("Turns the custom HUD on or off. Off brings the vanilla HUD back, which is handy to compare.", null, Shown(999, "Enabled")));
            Scale = MovesOnly(cfg.Bind(General, "Scale", 0.7f,
                new ConfigDescription("Size of the whole HUD: every element and every distance (X, Y and the offsets inside each element) is multiplied by it. Example: 0.7 is the default; 1 makes everything about 40 % bigger.",
                    new AcceptableValueRange<float>(0.1f, 4f), Shown(998, "Scale"))));
            OffsetX = MovesOnly(cfg.Bind(General, "OffsetX", 0f,
                new ConfigDescription("Moves every element sideways at once (positive = right). Handy to fit the whole HUD to a very wide or narrow screen.",
                    new AcceptableValueRange<float>(-2000f, 2000f), Shown(997, "Offset X"))));
            OffsetY = MovesOnly(cfg.Bind(General, "OffsetY", 0f,
                new ConfigDescription("Moves every element up or down at once (positive = up).",
                    new AcceptableValueRange<float>(-2000f, 2000f), Shown(996, "Offset Y"))));

            string[] numberFonts = FontManager.Available("RussoOne-Regular.ttf");
            string[] textFonts = FontManager.Available("Game");
            NumbersFont = cfg.Bind(General, "NumberFont", "RussoOne-Regular.ttf",
                new ConfigDescription("Font for numbers: bar values, food timers and the power's cooldown. Game = the game's own font. To add one, put a .ttf or .otf file in plugins/ValHUD (or plugins/ValHUD/fonts) and restart the game. Letters the font lacks come from the game font.",
                    new AcceptableValueList<string>(numberFonts), Shown(995, "Numbers: Font")));
            TextFont = cfg.Bind(General, "TextFont", "Game",
                new ConfigDescription("Font for names (the Forsaken power's name). Game = the game's own font. To add one, put a .ttf or .otf file in plugins/ValHUD (or plugins/ValHUD/fonts) and restart the game. Letters the font lacks come from the game font.",
                    new AcceptableValueList<string>(textFonts), Shown(993, "Names: Font")));
            NumbersBold = cfg.Bind(General, "NumberBold", false,
                new ConfigDescription("Bold numbers: bar values, food timers and the power's cooldown. Some fonts have no bold of their own, and then it is drawn thicker artificially.", null, Shown(994, "Numbers: Bold")));
            TextBold = cfg.Bind(General, "TextBold", true,
                new ConfigDescription("Bold names (the Forsaken power's name). Some fonts have no bold of their own, and then it is drawn thicker artificially.", null, Shown(992, "Names: Bold")));

            // Edit mode
            EditModeKey = cfg.Bind(General, "EditModeKey", new KeyboardShortcut(KeyCode.F8),
                new ConfigDescription("Key that opens edit mode in game: drag the HUD elements with the mouse, nudge them with the arrow keys and turn them with the mouse wheel. Press it again to keep the changes, or Esc to undo them. Change it if another mod uses the same key. Not saved in layouts.", null, Shown(991, "Edit Mode: Key")));
            ShowGrid = cfg.Bind(General, "ShowGrid", true,
                new ConfigDescription("Edit mode: draws a grid over the screen to line elements up. Its lines start at the middle of the screen, so the center lines are always there. You can switch it on and off with G while editing. Not saved in layouts.", null, Shown(990, "Edit Mode: Show Grid")));
            GridSize = cfg.Bind(General, "GridSize", 20f,
                new ConfigDescription("Edit mode: distance between grid lines, in the same units as X and Y (so it grows and shrinks with General > Scale). Also the step of Edit Mode: Snap To Grid. Example: 20 = a line every 20. Not saved in layouts.",
                    new AcceptableValueRange<float>(5f, 200f), Shown(989, "Edit Mode: Grid Size")));
            SnapToGrid = cfg.Bind(General, "SnapToGrid", true,
                new ConfigDescription("Edit mode: while you drag an element, its edges and its center jump to the nearest grid line, so elements line up exactly. Hold Ctrl while dragging to move freely, or press S while editing to switch it on and off. The arrow keys never snap. Works with the grid hidden too. Not saved in layouts.", null, Shown(988, "Edit Mode: Snap To Grid")));

            // Layout picker
            BindLayoutSettings(cfg);

            // --- bars: geometry and look defaults from the preset's palette.
            Palette pal = world.Palette;

            Health = Register(new BarConfig(cfg, "01. Health Bar",
                BarDefaults(world.Health, pal.Health, pal.HealthEnd, pal, "first-aid.png", autoHideDelay: 3f)));
            Stamina = Register(new BarConfig(cfg, "02. Stamina Bar",
                BarDefaults(world.Stamina, pal.Stamina, pal.StaminaEnd, pal, "sneaker-move.png")));
            Eitr = Register(new BarConfig(cfg, "03. Eitr Bar",
                BarDefaults(world.Eitr, pal.Eitr, pal.EitrEnd, pal, "sparkle.png"), fillable: true,
                noData: "no eitr at all (no eitr food active)"));
            Adrenaline = Register(new BarConfig(cfg, "04. Adrenaline Bar",
                BarDefaults(world.Adrenaline, pal.Adrenaline, pal.AdrenalineEnd, pal, "fire.png"), fillable: true,
                noData: "no adrenaline at all (no adrenaline trinket equipped)"));

            // --- the forsaken power: geometry, shape, name, and the same look ---
            Guardian = Register(new SlotConfig(cfg, "05. Forsaken Power",
                SlotDefaults(world.Guardian, pal, world.GuardianShowName, guardian: true),
                cooldownSidecar: true));

            // --- each power's own glow colors ------------------------------------
            BindPowerGlows(cfg);

            for (int i = 0; i < FoodCount; i++)
            {
                Foods.Add(Register(new SlotConfig(cfg, $"{6 + i:00}. Food {i + 1}",
                    SlotDefaults(world.Foods[i], pal, false, false), cooldownSidecar: false)));
            }

            // --- vanilla HUD ---
            HideHealth     = cfg.Bind(Vanilla, "HideHealth",        true,
                new ConfigDescription("Hides the vanilla health bar (your Health Bar replaces it).", null, new ConfigurationManagerAttributes { Order = 1000, DispName = "Hide Health Bar" }));
            HideStamina    = cfg.Bind(Vanilla, "HideStamina",       true,
                new ConfigDescription("Hides the vanilla stamina bar (your Stamina Bar replaces it).", null, new ConfigurationManagerAttributes { Order = 999, DispName = "Hide Stamina Bar" }));
            HideEitr       = cfg.Bind(Vanilla, "HideEitr",          true,
                new ConfigDescription("Hides the vanilla eitr bar (your Eitr Bar replaces it).", null, new ConfigurationManagerAttributes { Order = 998, DispName = "Hide Eitr Bar" }));
            HideAdrenaline = cfg.Bind(Vanilla, "HideAdrenaline",    true,
                new ConfigDescription("Hides the vanilla adrenaline bar (your Adrenaline Bar replaces it).", null, new ConfigurationManagerAttributes { Order = 997, DispName = "Hide Adrenaline Bar" }));
            HideFood       = cfg.Bind(Vanilla, "HideFood",          true,
                new ConfigDescription("Hides the vanilla food icons, their timers and the fork icon (your Food slots replace them).", null, new ConfigurationManagerAttributes { Order = 996, DispName = "Hide Food" }));
            HideGuardian   = cfg.Bind(Vanilla, "HideGuardianPower", true,
                new ConfigDescription("Hides the vanilla Forsaken power icon (your Forsaken Power slot replaces it).", null, new ConfigurationManagerAttributes { Order = 995, DispName = "Hide Forsaken Power" }));
            HideHealthPanel = cfg.Bind(Vanilla, "HideHealthPanel",   true,
                new ConfigDescription("Hides the whole vanilla health and food panel, its decorations included. Turn it off only if you want to see that panel next to your HUD.", null, new ConfigurationManagerAttributes { Order = 994, DispName = "Hide Health Panel" }));

            // Migration last: when a key changed its name or meaning, the saved value has to
            // win over a fallback just written.
            if (legacy != null) ApplyLegacyConfig(legacy);
            StartLayouts();
        }

        // Converts the live config into the apply model. Pure reads, callable any time.
        public static ResolvedHud Resolve()
        {
            var h = new ResolvedHud
            {
                Health = Health.Resolve(),
                Stamina = Stamina.Resolve(),
                Eitr = Eitr.Resolve(),
                Adrenaline = Adrenaline.Resolve(),
                Guardian = Guardian.Resolve()
            };
            for (int i = 0; i < FoodCount; i++)
                h.Foods.Add(Foods[i].Resolve());
            return h;
        }

        // ============================================================ reaction to UI changes
        // Returns how the HUD has to react.
        public static ChangeKind OnSettingChanged(ConfigEntryBase entry)
        {
            // Program-written changes must NOT trigger a rebuild here - the writer
            // sets the HUD itself once.
            if (_suppress) return ChangeKind.Ignore;
            // Edit mode settings: no rebuild.
            if (ReferenceEquals(entry, EditModeKey) || ReferenceEquals(entry, ShowGrid)
                || ReferenceEquals(entry, GridSize) || ReferenceEquals(entry, SnapToGrid))
                return ChangeKind.Ignore;

            // The layout panel's own entries, before the generic handling.
            if (HandleLayoutEntry(entry) is ChangeKind lk) return lk;

            // Placement and style choices reset their dependent settings in one go,
            // then the rebuild reads the cleaned values.
            foreach (var b in new[] { Health, Stamina, Eitr, Adrenaline })
            {
                if (ReferenceEquals(entry, b.ValueAttach)) { Quiet(b.ResetValuePlacement); _fingerprint = null; return ChangeKind.Rebuild; }
                if (ReferenceEquals(entry, b.IconAttach)) { Quiet(b.ResetIconPlacement); _fingerprint = null; return ChangeKind.Rebuild; }
                if (ReferenceEquals(entry, b.Style)) { Quiet(b.ApplyStyleDefaults); _fingerprint = null; return ChangeKind.Rebuild; }
            }

            // The style-copy boxes ("Apply this style to other foods").
            for (int i = 0; i < Foods.Count; i++)
            {
                if (!ReferenceEquals(entry, Foods[i].ApplyStyleToOtherFoods)) continue;
                if (!Foods[i].ApplyStyleToOtherFoods.Value) return ChangeKind.Ignore; // they just untick themselves
                ApplyFoodStyle(i);
                return ChangeKind.Rebuild;
            }

            // Keeps the "is this layout changed" marker up to date.
            OnLayoutValueChanged(entry);

            // Only position and size changed: move the live elements in place instead
            // of rebuilding the whole HUD.
            if (_layoutOnly.Contains(entry)) return ChangeKind.Relayout;

            return ChangeKind.Rebuild;
        }

        // Writes one food's style onto the other food slots, one save at the end.
        private static void ApplyFoodStyle(int source)
        {
            bool saveOnSet = _cfg.SaveOnConfigSet;
            _suppress = true;
            _cfg.SaveOnConfigSet = false;
            try
            {
                for (int t = 0; t < Foods.Count; t++)
                    if (t != source) Foods[source].CopyStyleTo(Foods[t]);
                Foods[source].ApplyStyleToOtherFoods.Value = false; // untick on the source
            }
            finally
            {
                _cfg.SaveOnConfigSet = saveOnSet;
                _suppress = false;
                _cfg.Save();
            }
            _fingerprint = null;
            Plugin.Log.LogInfo($"ValHUD: Food {source + 1} style copied to the other food slots.");
        }

        // A panel action changes many settings at once. Holding saves around it turns
        // its writes into one file save at the end; ReleaseSaves(false) skips the save.
        public static void HoldSaves()
        {
            if (_holding) return;
            _holding = true;
            _heldSaveOnSet = _cfg.SaveOnConfigSet;
            _cfg.SaveOnConfigSet = false;
        }

        public static void ReleaseSaves(bool save)
        {
            if (!_holding) return;
            _holding = false;
            _cfg.SaveOnConfigSet = _heldSaveOnSet;
            if (!save) return;
            try { _cfg.Save(); }
            catch (System.Exception e)
            {
                Plugin.Log.LogWarning($"ValHUD: could not write the settings file ({e.Message}); the changes apply until the game closes.");
            }
        }

        // ============================================================ power glows

        private static void BindPowerGlows(ConfigFile cfg)
        {
            var powers = new[]
            {
                ("GP_Eikthyr", "Eikthyr",  "00BEFFFF", 10f, 0.5f, 0.1f, "000000FF"),
                ("GP_TheElder", "The Elder", "008000FF", 10f, 0.5f, 0.0f, "000000FF"),
                ("GP_Bonemass", "Bonemass", "95B536FF", 20f, 0.5f, 4f, "000000FF"),
                ("GP_Moder", "Moder",     "910000FF", 10f, 1.5f, 4f, "000000FF"),
                ("GP_Yagluth", "Yagluth",  "B930E3FF", 16.5f, 1f, 3f, "000000FF"),
                ("GP_Queen", "The Queen", "8A7232FF", 10f, 0.5f, 0.5f, "000000FF"),
                ("GP_Fader", "Fader",     "009800FF", 10f, 0.5f, 0.5f, "000000FF"),
            };
            // Sections follow the Forsaken power (05.a Glow - Eikthyr .. 05.g Glow - Fader).
            for (int i = 0; i < powers.Length; i++)
            {
                var p = powers[i];
                UnityEngine.ColorUtility.TryParseHtmlString("#" + p.Item3, out var c);
                UnityEngine.ColorUtility.TryParseHtmlString("#" + p.Item7, out var gin);
                string section = $"05.{(char)('a' + i)} Glow - {p.Item2}";
                PowerGlows[p.Item1] = Register(new PowerGlowConfig(cfg, section, p.Item1, p.Item2,
                    c, p.Item4, p.Item5, p.Item6, gin));
            }
        }

        // Registers an element, and its layout-only entries in the set that may be
        // applied as a relayout.
        private static T Register<T>(T e) where T : ElementConfig
        {
            Elements.Add(e);
            foreach (var entry in e.LayoutOnly) _layoutOnly.Add(entry);
            return e;
        }

        // Display order and name in the settings window.
        private static ConfigurationManagerAttributes Shown(int order, string name)
            => new ConfigurationManagerAttributes { Order = order, DispName = name };

        // A setting that only moves or resizes the HUD.
        private static ConfigEntry<T> MovesOnly<T>(ConfigEntry<T> e)
        { _layoutOnly.Add(e); return e; }

        private static ConfigEntry<float> F(string section, string key, float def, float min, float max, string desc)
            => _cfg.Bind(section, key, def, new ConfigDescription(desc, new AcceptableValueRange<float>(min, max)));

        // Bar defaults: the preset's shape with the given main and end color.
        private static BarSpec BarDefaults(BarSpec geom, UnityEngine.Color c, UnityEngine.Color end, Palette pal, string icon,
            float autoHideDelay = 1f)
        {
            var s = new BarSpec
            {
                Color = c, ColorEnd = end,
                Background = pal.BarBackground,
                OutlineColor = pal.BarOutline, OutlineThickness = pal.BarOutlineWidth,
                IconColor = pal.Text, IconFile = icon,
                AutoHideDelay = autoHideDelay
            };
            BarConfig.CopyGeometry(geom, s);
            s.Text.Color = pal.Text;
            s.Fx.GlowColor = c.WithAlpha(0.45f);
            s.IconGlowColor = c.WithAlpha(0.55f);
            return s;
        }

        private static SlotSpec SlotDefaults(SlotGeom g, Palette pal, bool showName, bool guardian)
        {
            var s = new SlotSpec
            {
                Anchor = g.Anchor, X = g.X, Y = g.Y, Size = g.Size,
                Shape = g.Shape, Rotation = g.Rotation,
                ShowName = showName,
                Color = pal.SlotColor, ColorEnd = pal.SlotColorEnd,
                BorderColor = pal.BorderColor, BorderWidth = pal.BorderWidth,
                Text = { Color = pal.Text },
                Fx = { GlowColor = pal.BorderColor.WithAlpha(0.45f) }
            };
            LayoutDefaults.ApplySlot(s, guardian);
            return s;
        }

        // ============================================================ layouts

        public static IEnumerable<ConfigEntryBase> LayoutEntries() => _layoutEntries;

        public static string CurrentLayout => Layout.Value ?? "";

        public static bool IsBuiltIn(string name) => BundledLayout(name) != null;

        // The bundled layouts a saved layout of the same name doesn't hide, sorted by name.
        public static List<string> BuiltInNames()
            => Bundled().Keys
                .Where(n => BundledLayout(n) != null)
                .OrderBy(n => n, StringComparer.OrdinalIgnoreCase)
                .ToList();

        // The layouts shipped inside the assembly, read once.
        private static Dictionary<string, string> Bundled()
        {
            if (_bundled != null) return _bundled;
            _bundled = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                var asm = typeof(HudConfig).Assembly;
                foreach (string res in asm.GetManifestResourceNames())
                {
                    if (!res.StartsWith(BundledPrefix, StringComparison.Ordinal)
                        || !res.EndsWith(".json", StringComparison.OrdinalIgnoreCase)) continue;
                    using (Stream stream = asm.GetManifestResourceStream(res))
                    using (var reader = new StreamReader(stream))
                    {
                        string name = res.Substring(BundledPrefix.Length, res.Length - BundledPrefix.Length - ".json".Length);
                        _bundled[name] = reader.ReadToEnd();
                    }
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning($"ValHUD: could not read the bundled layouts ({e.Message}).");
            }
            return _bundled;
        }

        // The bundled layout's text, or null when there is none or a saved layout has its name.
        private static string BundledLayout(string name)
        {
            name = name?.Trim() ?? "";
            if (name.Length == 0 || !Bundled().TryGetValue(name, out string json)) return null;
            return LayoutStore.Exists(name) ? null : json;
        }

        public static bool IsModified
        {
            get
            {
                if (CurrentLayout.Length == 0) return true;
                if (_fingerprint == null) _fingerprint = Fingerprint();
                return LayoutBaseline.Value != CurrentLayout + "|" + _fingerprint;
            }
        }

        private static void BindLayoutSettings(ConfigFile cfg)
        {
            Layout = cfg.Bind(General, "Layout", DefaultLayout,
                new ConfigDescription("The layout you are using: one of the built-in layouts or one you saved. A layout stores every element's settings plus Scale, the offsets and the fonts. Use the panel in the settings window (F1) to load, save, save as, revert or delete. Without the settings window: write a layout name here while the game is closed, and it is loaded at startup.",
                    null, new ConfigurationManagerAttributes
                    {
                        Order = 1000,
                        CustomDrawer = LayoutPanel.Draw,
                        HideSettingName = true,
                        HideDefaultButton = true
                    }));
            LayoutBaseline = cfg.Bind(General, "LayoutBaseline", "",
                new ConfigDescription("Internal: lets ValHUD tell whether the current layout has unsaved changes. Do not edit.",
                    null, new ConfigurationManagerAttributes { Browsable = false }));
        }

        // Collects the entries a layout stores, then loads the layout named in the config.
        private static void StartLayouts()
        {
            foreach (var entry in new ConfigEntryBase[] { Scale, OffsetX, OffsetY, NumbersFont, TextFont, NumbersBold, TextBold })
                AddLayoutEntry(entry);
            foreach (var element in Elements)
                foreach (var entry in element.All)
                    if (!NotInLayouts.Contains(entry.Definition.Key)) AddLayoutEntry(entry);

            try
            {
                Directory.CreateDirectory(LayoutStore.Dir);
                Plugin.Log.LogInfo("ValHUD: layouts folder: " + LayoutStore.Dir);
                string baseline = LayoutBaseline.Value ?? "";
                string baselineName = baseline.Contains("|") ? baseline.Substring(0, baseline.LastIndexOf('|')) : "";
                if (baseline.Length == 0)
                {
                    // No baseline yet: settings changed by hand keep their values as an
                    // unnamed layout, untouched settings take the chosen layout.
                    if (!_layoutEntries.All(x => Equals(x.BoxedValue, x.DefaultValue)))
                    {
                        Quiet(() => Layout.Value = "");
                    }
                    else
                    {
                        LoadLayout(CurrentLayout, out bool loaded);
                        if (!loaded) MarkSaved();
                    }
                }
                else if (CurrentLayout.Length > 0 && !string.Equals(baselineName, CurrentLayout, StringComparison.Ordinal))
                {
                    Plugin.Log.LogInfo($"ValHUD: loading layout \"{CurrentLayout}\" (changed in the config file).");
                    string message = LoadLayout(CurrentLayout, out bool loaded);
                    if (!loaded) Plugin.Log.LogWarning("ValHUD: " + message);
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning($"ValHUD: layout setup failed, the HUD keeps its current values ({e.Message}).");
            }
        }

        private static void ApplyLegacyConfig(LayoutFile legacy)
        {
            int count = 0;
            Quiet(() =>
            {
                foreach (var bar in new[] { Health, Stamina, Eitr, Adrenaline })
                {
                    foreach (var entry in new ConfigEntryBase[] { bar.StartShape, bar.StartSlant, bar.EndShape, bar.EndSlant, bar.ValueAttach, bar.IconAttach })
                    {
                        if (legacy.TryGet(entry.Definition.Section, entry.Definition.Key, out string value))
                        {
                            entry.SetSerializedValue(value);
                            count++;
                        }
                    }
                }
                foreach (var food in Foods)
                {
                    ConfigEntryBase style = food.EdibleStyle;
                    if (legacy.TryGet(style.Definition.Section, style.Definition.Key, out string value))
                    {
                        style.SetSerializedValue(value);
                        count++;
                    }
                }
            });
            if (count > 0)
                Plugin.Log.LogInfo($"ValHUD: translated {count} bar settings from an older version.");
        }

        private static void AddLayoutEntry(ConfigEntryBase e)
        {
            if (_layoutEntrySet.Add(e)) _layoutEntries.Add(e);
        }

        // Null when the entry is not one of the layout panel's own.
        private static ChangeKind? HandleLayoutEntry(ConfigEntryBase entry)
        {
            if (ReferenceEquals(entry, LayoutBaseline)) return ChangeKind.Ignore;
            if (!ReferenceEquals(entry, Layout)) return null;

            string wanted = CurrentLayout;
            string previous = BaselineName();
            string message = LoadLayout(wanted, out bool ok);
            if (!ok)
            {
                Plugin.Log.LogWarning("ValHUD: " + message);
                Quiet(() => Layout.Value = previous);
            }
            return ChangeKind.Rebuild;
        }

        private static void OnLayoutValueChanged(ConfigEntryBase entry)
        {
            if (_layoutEntrySet.Contains(entry)) _fingerprint = null;
        }

        public static string LoadLayout(string name, out bool ok)
        {
            ok = false;
            try
            {
                name = (name ?? "").Trim();
                if (name.Length == 0) return "No layout name given.";

                LayoutFile file;
                LoadStatus status;
                string error = null;
                string bundled = BundledLayout(name);
                if (bundled != null)
                {
                    file = LayoutStore.FromJson(bundled);
                    status = LoadStatus.Ok;
                    name = Bundled().Keys.First(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase));
                }
                else
                {
                    file = LayoutStore.TryLoad(name, out status, out error);
                }

                if (status == LoadStatus.Missing)
                    return $"There is no layout called \"{name}\".";
                if (status == LoadStatus.Corrupt)
                {
                    LayoutStore.Quarantine(name);
                    return $"\"{name}\" could not be read ({error}). It was renamed to \"{name}.json.corrupt\"; your HUD was not changed.";
                }

                if (LegacyKeys.Migrate(file))
                    Plugin.Log.LogInfo($"ValHUD: layout \"{name}\" uses older settings; they were translated.");

                string canonical = bundled != null ? name : LayoutStore.Sanitize(name);
                int applied = 0;
                Quiet(() =>
                {
                    ResetLayoutEntries();
                    applied = Apply(file);
                    Layout.Value = canonical;
                });
                MarkSaved();
                ValHudController.RequestRebuild();
                ok = true;
                Plugin.Log.LogInfo($"ValHUD: layout \"{canonical}\" loaded ({applied} settings).");
                return $"Loaded \"{canonical}\".";
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning($"ValHUD: loading \"{name}\" failed ({e.Message}).");
                return $"Loading \"{name}\" failed: {e.Message}";
            }
        }

        public static string SaveLayout(out bool ok)
        {
            ok = false;
            string name = CurrentLayout;
            if (name.Length == 0) return "This layout has no name yet: use Save as.";
            if (IsBuiltIn(name)) return "Built-in layouts can't be changed: use Save as to keep your version.";
            return WriteLayout(name, BasedOnOf(name), out ok);
        }

        public static string SaveLayoutAs(string wanted, out bool ok)
        {
            ok = false;
            string name = LayoutStore.Sanitize(wanted);
            if (name.Length == 0)
            {
                if (!LayoutStore.IsReservedName(wanted)) return "Type a name first.";
                return $"\"{wanted?.Trim()}\" is a name Windows keeps for devices (CON, NUL, COM1...). Choose another name.";
            }
            if (IsBuiltIn(name)) return $"\"{name}\" is the name of a built-in layout. Choose another name.";

            string basedOn = IsBuiltIn(CurrentLayout) ? CurrentLayout : BasedOnOf(CurrentLayout);
            string message = WriteLayout(name, basedOn, out ok);
            if (ok)
            {
                Quiet(() => Layout.Value = name);
                MarkSaved();
            }
            return message;
        }

        public static string RevertLayout(out bool ok)
        {
            ok = false;
            if (CurrentLayout.Length == 0) return "This layout was never saved, so there is nothing to go back to.";
            return LoadLayout(CurrentLayout, out ok);
        }

        public static string DeleteLayout(string name, out bool ok)
        {
            ok = false;
            if (IsBuiltIn(name)) return "Built-in layouts can't be deleted.";
            if (!LayoutStore.Delete(name, out string error)) return $"Could not delete \"{name}\": {error}";
            if (string.Equals(name, CurrentLayout, StringComparison.OrdinalIgnoreCase))
                Quiet(() => Layout.Value = "");
            ok = true;
            Plugin.Log.LogInfo($"ValHUD: layout \"{name}\" deleted.");
            return $"Deleted \"{name}\".";
        }

        private static string WriteLayout(string name, string basedOn, out bool ok)
        {
            var file = new LayoutFile { Name = name, BasedOn = basedOn ?? "", ModVersion = "1.3.0" };
            foreach (var entry in _layoutEntries)
                file.Set(entry.Definition.Section, entry.Definition.Key, entry.GetSerializedValue());

            ok = LayoutStore.Save(file, name, out string error);
            if (!ok) return $"Could not save \"{name}\": {error}";
            if (string.Equals(name, CurrentLayout, StringComparison.Ordinal)) MarkSaved();
            Plugin.Log.LogInfo($"ValHUD: layout \"{name}\" saved ({file.Count} settings).");
            return $"Saved \"{name}\".";
        }

        // Writes the layout's values onto the layout entries; returns how many were set.
        private static int Apply(LayoutFile f)
        {
            int applied = 0;
            foreach (var entry in _layoutEntries)
            {
                if (!f.TryGet(entry.Definition.Section, entry.Definition.Key, out string value)) continue;
                try
                {
                    entry.SetSerializedValue(value);
                    applied++;
                }
                catch (Exception e)
                {
                    Plugin.Log.LogWarning($"ValHUD: skipped [{entry.Definition.Section}] {entry.Definition.Key} ({e.Message}).");
                }
            }
            return applied;
        }

        // The built-in layout a layout started from.
        private static string BasedOnOf(string name)
        {
            if (name.Length == 0 || IsBuiltIn(name)) return name;
            LayoutFile file = LayoutStore.TryLoad(name, out LoadStatus status, out string _);
            if (status != LoadStatus.Ok) return "";
            return file.BasedOn;
        }

        private static void MarkSaved()
        {
            _fingerprint = Fingerprint();
            string baseline = CurrentLayout + "|" + _fingerprint;
            Quiet(() => LayoutBaseline.Value = baseline);
        }

        private static string BaselineName()
        {
            string baseline = LayoutBaseline.Value ?? "";
            int bar = baseline.LastIndexOf('|');
            return bar <= 0 ? "" : baseline.Substring(0, bar);
        }

        // FNV-1a over every layout entry's section, key and value.
        private static string Fingerprint()
        {
            ulong hash = 14695981039346656037UL;
            foreach (var entry in _layoutEntries)
            {
                if (SkippedAtDefault.Contains(entry.Definition.Key) && Equals(entry.BoxedValue, entry.DefaultValue)) continue;
                string line = entry.Definition.Section + "\u0001" + entry.Definition.Key + "\u0001" + entry.GetSerializedValue() + "\n";
                foreach (byte b in Encoding.UTF8.GetBytes(line))
                {
                    hash ^= b;
                    hash *= 1099511628211UL;
                }
            }
            return hash.ToString("x16");
        }

        private static void ResetLayoutEntries()
        {
            foreach (var entry in _layoutEntries)
                entry.BoxedValue = entry.DefaultValue;
        }

        // Runs program-written changes without reacting to them, then saves once.
        private static void Quiet(Action action)
        {
            bool wasSuppressed = _suppress;
            bool saveOnSet = _cfg.SaveOnConfigSet;
            _suppress = true;
            _cfg.SaveOnConfigSet = false;
            try
            {
                action();
            }
            finally
            {
                _cfg.SaveOnConfigSet = saveOnSet;
                _suppress = wasSuppressed;
                if (!wasSuppressed) _cfg.Save();
            }
        }
    }
}
