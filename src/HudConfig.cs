using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Configuration;
using UnityEngine;
using ValHUD.Layouts;
using ValHUD.UI;

namespace ValHUD
{
    internal static class HudConfig
    {
        public const int FoodCount = 3;

        // "00." sorts it above the element sections: a fresh install shows the general knobs right away.
        private const string General = "00. General";
        // The vanilla pieces: which ones ValHUD replaces sit together at the bottom of the settings window.
        private const string Vanilla = "92. Vanilla HUD";

        public static ConfigEntry<bool> Enabled;
        public static ConfigEntry<float> Scale, OffsetX, OffsetY;
        public static ConfigEntry<string> NumbersFont, TextFont;
        public static ConfigEntry<bool> NumbersBold, TextBold;

        // Edit mode, General-only: replaying them from a layout could switch edit mode on under the player's
        // feet, or move the key to one already in use.
        public static ConfigEntry<KeyboardShortcut> EditModeKey;
        public static ConfigEntry<bool> ShowGrid, SnapToGrid;
        public static ConfigEntry<float> GridSize;

        public static BarConfig Health, Stamina, Eitr, Adrenaline;
        public static SlotConfig Guardian;
        public static WeightConfig Weight;
        public static TalentEffectsConfig TalentEffects;
        public static XpBarConfig Xp;

        public static ConfigEntry<bool> HideHealth, HideStamina, HideEitr, HideAdrenaline, HideFood, HideGuardian, HideHealthPanel;

        private static ConfigFile _cfg;
        private static bool _suppress;

        public static ConfigEntry<string> Layout;
        private static ConfigEntry<string> LayoutBaseline;
        private static string _fingerprint;
        public const string DefaultLayout = "ValHUD";
        private const string BundledPrefix = "ValHUD.layouts.";
        private static Dictionary<string, string> _bundled;

        public static readonly Dictionary<string, PowerGlowConfig> PowerGlows = new Dictionary<string, PowerGlowConfig>();
        public static readonly List<SlotConfig> Foods = new List<SlotConfig>();

        // Settings whose change only needs a re-layout, not a rebuild.
        private static readonly HashSet<ConfigEntryBase> _layoutOnly = new HashSet<ConfigEntryBase>();
        public static readonly List<ElementConfig> Elements = new List<ElementConfig>();

        // Every setting a layout stores, in the order they were added.
        private static readonly List<ConfigEntryBase> _layoutEntries = new List<ConfigEntryBase>();
        private static readonly HashSet<ConfigEntryBase> _layoutEntrySet = new HashSet<ConfigEntryBase>();

        // Old names of the built-in layouts.
        private static readonly Dictionary<string, string> RenamedLayouts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "LansaNor", "ValHUD" },
            { "LansaNor Green", "ValHUD Green" }
        };

        // Keys that layouts never store.
        private static readonly HashSet<string> NotInLayouts = new HashSet<string>
        {
            "ApplyStyleToOtherFoods", "ForceVisible", "AutoHide", "AutoHideDelay", "FadeTime", "ShieldPreview",
            "EndurancePreview", "HideOriginal", "IconPreview", "TalentIconPreview", "PreviewCount"
        };

        // Keys that only count towards the fingerprint once they differ from their default.
        private static readonly HashSet<string> SkippedAtDefault = new HashSet<string>
        {
            "Style", "OrbSize", "OrbFillByArea", "ShowWhenNone", "OrbBackImage", "OrbLiquidImage", "OrbTintLiquid",
            "OrbGlassImage", "OrbFrameImage", "OrbFrameScale",
            "ShieldShow", "ShieldColor", "ShieldHeight", "ShieldOpacity", "ShieldStartColor", "ShieldStartOpacity",
            "ShieldGradientLength", "ShieldValueShow", "ShieldValueFormat", "ShieldValueFontSize", "ShieldValueColor",
            "ShieldValueAttach", "ShieldValueX", "ShieldValueY", "ShieldValueSpacing", "ShieldTextOutlineWidth",
            "ShieldTextOutlineColor", "ShieldTextShadow", "ShieldTextShadowColor", "ShieldTextShadowOffset",
            "ShieldTextShadowSoftness", "ShieldIconShow", "ShieldIconFile", "ShieldIconSize", "ShieldIconColor",
            "ShieldIconOutlineWidth", "ShieldIconOutlineColor", "ShieldIconShadow", "ShieldIconShadowColor",
            "ShieldIconShadowOffsetX", "ShieldIconShadowOffsetY", "ShieldIconGlow", "ShieldIconGlowColor",
            "ShieldIconGlowSize", "ShieldIconGlowIntensity",
            "ValueShowMax",
            "EnduranceShow", "EnduranceColor", "EnduranceOpacity", "EnduranceActiveOpacity", "EnduranceStartOpacity",
            "EnduranceGradientLength", "EnduranceActiveStartOpacity", "EnduranceActiveGradientLength", "EnduranceEdge",
            "EnduranceShimmer", "EnduranceFlash", "EnduranceFlashIntensity", "EnduranceFlashTime",
            "EnduranceFrontShape", "EnduranceFrontSlant", "EnduranceFrameImage", "EnduranceFrameScale",
            "ShieldFrontShape", "ShieldFrontSlant"
        };

        public static void Bind(ConfigFile cfg)
        {
            _cfg = cfg;
            var legacy = LegacyKeys.FromOldConfig(cfg.ConfigFilePath); // the old config's keys, if there are any
            var defaults = Presets.Get(HudPreset.Defaults); // the built-in defaults

            Enabled = cfg.Bind(General, "Enabled", true,
                new ConfigDescription("Turns the custom HUD on or off. Off brings the vanilla HUD back, which is handy to compare.",
                    null, Shown(999, "Enabled")));
            // Scale and the offsets only need a re-layout when they change.
            Scale = MovesOnly(cfg.Bind(General, "Scale", 0.7f,
                new ConfigDescription("Size of the whole HUD: every element and every distance (X, Y and the offsets inside each element) is multiplied by it. "
                    + "Example: 0.7 is the default; 1 makes everything about 40 % bigger.",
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
                new ConfigDescription("Font for numbers: bar values, food timers and the power's cooldown. Game = the game's own font."
                    + " To add one, put a .ttf or .otf file in plugins/ValHUD (or plugins/ValHUD/fonts) and restart the game."
                    + " Letters the font lacks come from the game font.",
                    new AcceptableValueList<string>(numberFonts), Shown(995, "Numbers: Font")));
            TextFont = cfg.Bind(General, "TextFont", "Game",
                new ConfigDescription("Font for names (the Forsaken power's name). Game = the game's own font."
                    + " To add one, put a .ttf or .otf file in plugins/ValHUD (or plugins/ValHUD/fonts) and restart the game."
                    + " Letters the font lacks come from the game font.",
                    new AcceptableValueList<string>(textFonts), Shown(993, "Names: Font")));
            NumbersBold = cfg.Bind(General, "NumberBold", false,
                new ConfigDescription($"Bold numbers: bar values, food timers and the power's cooldown. Some fonts have no bold of their own, and then it is drawn thicker artificially.",
                    null, Shown(994, "Numbers: Bold")));
            TextBold = cfg.Bind(General, "TextBold", true,
                new ConfigDescription($"Bold names (the Forsaken power's name). Some fonts have no bold of their own, and then it is drawn thicker artificially.",
                    null, Shown(992, "Names: Bold")));

            EditModeKey = cfg.Bind(General, "EditModeKey", new KeyboardShortcut(KeyCode.F8),
                new ConfigDescription("Key that opens edit mode in game: drag the HUD elements with the mouse, nudge them with the arrow keys and turn them with the mouse wheel."
                    + " Press it again to keep the changes, or Esc to undo them. Change it if another mod uses the same key. Not saved in layouts.",
                    null, Shown(991, "Edit Mode: Key")));
            ShowGrid = cfg.Bind(General, "ShowGrid", true,
                new ConfigDescription("Edit mode: draws a grid over the screen to line elements up. Its lines start at the middle of the screen, so the center lines are always there."
                    + " You can switch it on and off with G while editing. Not saved in layouts.",
                    null, Shown(990, "Edit Mode: Show Grid")));
            GridSize = cfg.Bind(General, "GridSize", 20f,
                new ConfigDescription("Edit mode: distance between grid lines, in the same units as X and Y (so it grows and shrinks with General > Scale)."
                    + " Also the step of Edit Mode: Snap To Grid. Example: 20 = a line every 20. Not saved in layouts.",
                    new AcceptableValueRange<float>(5f, 200f), Shown(989, "Edit Mode: Grid Size")));
            SnapToGrid = cfg.Bind(General, "SnapToGrid", true,
                new ConfigDescription("Edit mode: while you drag an element, its edges and its center jump to the nearest grid line, so elements line up exactly."
                    + " Hold Ctrl while dragging to move freely, or press S while editing to switch it on and off." + " The arrow keys never snap. Works with the grid hidden too. Not saved in layouts.",
                    null, Shown(988, "Edit Mode: Snap To Grid")));

            BindLayoutSettings(cfg);

            var pal = defaults.Palette;
            Health = Register(new BarConfig(cfg, "01. Health Bar", BarDefaults(defaults.Health, pal.Health, pal.HealthEnd, pal, "first-aid.png", 3f), false, null, shield: true));
            // The other bars auto-hide after 1s; health waits 3s.
            Stamina = Register(new BarConfig(cfg, "02. Stamina Bar", BarDefaults(defaults.Stamina, pal.Stamina, pal.StaminaEnd, pal, "sneaker-move.png"), false));
            Eitr = Register(new BarConfig(cfg, "03. Eitr Bar", BarDefaults(defaults.Eitr, pal.Eitr, pal.EitrEnd, pal, "lightning.png"), true, "no eitr at all (no eitr food active)"));
            Adrenaline = Register(new BarConfig(cfg, "04. Adrenaline Bar", BarDefaults(defaults.Adrenaline, pal.Adrenaline, pal.AdrenalineEnd, pal, "fire.png"), true, "no adrenaline at all (no adrenaline trinket equipped)"));

            Guardian = Register(new SlotConfig(cfg, "05. Forsaken Power", SlotDefaults(defaults.Guardian, pal, showName: defaults.GuardianShowName, guardian: true), isGuardian: true));
            BindPowerGlows(cfg);
            for (int i = 0; i < FoodCount; i++)
                Foods.Add(Register(new SlotConfig(cfg, string.Format("{0:00}. Food {1}", 6 + i, i + 1), SlotDefaults(defaults.Foods[i], pal, false, false), false)));

            Weight = Register(new WeightConfig(cfg, new WeightSpec()));
            Xp = Register(new XpBarConfig(cfg));
            TalentEffects = Register(new TalentEffectsConfig(cfg, new TalentEffectsSpec()));

            HideHealth = cfg.Bind(Vanilla, "HideHealth", true, new ConfigDescription("Hides the vanilla health bar (your Health Bar replaces it).", null, Shown(1000, "Hide Health Bar")));
            HideStamina = cfg.Bind(Vanilla, "HideStamina", true, new ConfigDescription("Hides the vanilla stamina bar (your Stamina Bar replaces it).", null, Shown(999, "Hide Stamina Bar")));
            HideEitr = cfg.Bind(Vanilla, "HideEitr", true, new ConfigDescription("Hides the vanilla eitr bar (your Eitr Bar replaces it).", null, Shown(998, "Hide Eitr Bar")));
            HideAdrenaline = cfg.Bind(Vanilla, "HideAdrenaline", true, new ConfigDescription("Hides the vanilla adrenaline bar (your Adrenaline Bar replaces it).", null, Shown(997, "Hide Adrenaline Bar")));
            HideFood = cfg.Bind(Vanilla, "HideFood", true, new ConfigDescription("Hides the vanilla food icons, their timers and the fork icon (your Food slots replace them).", null, Shown(996, "Hide Food")));
            HideGuardian = cfg.Bind(Vanilla, "HideGuardianPower", true, new ConfigDescription("Hides the vanilla Forsaken power icon (your Forsaken Power slot replaces it).", null, Shown(995, "Hide Forsaken Power")));
            HideHealthPanel = cfg.Bind(Vanilla, "HideHealthPanel", true, new ConfigDescription("Hides the whole vanilla health and food panel, its decorations included. Turn it off only if you want to see that panel next to your HUD.", null, Shown(994, "Hide Health Panel")));

            if (legacy != null) ApplyLegacyConfig(legacy);
            StartLayouts(); // before the first Relayout, so a layout saved last session is there from the first frame
            RefreshVisibility();
            cfg.SettingChanged += (_, __) => RefreshVisibility();
        }

        public static ResolvedHud Resolve()
        {
            var hud = new ResolvedHud
            {
                Health = Health.Resolve(),
                Stamina = Stamina.Resolve(),
                Eitr = Eitr.Resolve(),
                Adrenaline = Adrenaline.Resolve(),
                Guardian = Guardian.Resolve(),
                Weight = Weight.Resolve(),
                TalentEffects = TalentEffects.Resolve(),
                XpBar = Xp.ResolveBar(),
            };
            for (int i = 0; i < FoodCount; i++)
                hud.Foods.Add(Foods[i].Resolve());
            return hud;
        }

        public enum ChangeKind // What a settings edit needs: nothing, a re-layout, or rebuilt bars/icon/glow.
        {
            Ignore,
            Relayout,
            Rebuild
        }

        static ConfigEntry<float> F(string section, string key, float def, float min, float max, string desc) =>
            _cfg.Bind(section, key, def, new ConfigDescription(desc, new AcceptableValueRange<float>(min, max)));

        public static HudConfig.ChangeKind OnSettingChanged(ConfigEntryBase entry)
        {
            // Edit mode settings and the HUD's own writes need nothing redrawn.
            if (_suppress || entry == EditModeKey || entry == ShowGrid || entry == GridSize || entry == SnapToGrid) return ChangeKind.Ignore;

            var layoutAction = HandleLayoutEntry(entry);
            if (layoutAction != null) return layoutAction.Value;

            foreach (var bar in new[] { Health, Stamina, Eitr, Adrenaline })
            {
                if (entry == bar.ValueAttach) { Quiet(bar.ResetValuePlacement); _fingerprint = null; return ChangeKind.Rebuild; }
                if (entry == bar.IconAttach) { Quiet(bar.ResetIconPlacement); _fingerprint = null; return ChangeKind.Rebuild; }
                if (entry == bar.Style) { Quiet(bar.ApplyStyleDefaults); _fingerprint = null; return ChangeKind.Rebuild; } // the style writes its own sizes and positions too
            }
            if (entry == Xp.TextAttach) { Quiet(Xp.ResetTextPlacement); _fingerprint = null; return ChangeKind.Rebuild; }
            if (entry == Xp.IconAttach) { Quiet(Xp.ResetIconPlacement); _fingerprint = null; return ChangeKind.Rebuild; }
            if (entry == Xp.TalentAttach) { Quiet(Xp.ResetTalentIconPlacement); _fingerprint = null; return ChangeKind.Rebuild; }
            for (int i = 0; i < Foods.Count; i++)
                if (entry == Foods[i].ApplyStyleToOtherFoods)
                {
                    if (!Foods[i].ApplyStyleToOtherFoods.Value) return ChangeKind.Ignore; // only the button's press counts, not the value flipping back off
                    ApplyFoodStyle(i);
                    return ChangeKind.Rebuild;
                }

            OnLayoutValueChanged(entry); // after the reset handlers above, whose own writes must not count as changes

            return _layoutOnly.Contains(entry) ? ChangeKind.Relayout : ChangeKind.Rebuild;
        }

        /// <summary>Copies one food slot's style to the other food slots.</summary>
        private static void ApplyFoodStyle(int source)
        {
            bool wasSaving = _cfg.SaveOnConfigSet;
            _suppress = true;
            _cfg.SaveOnConfigSet = false;
            try
            {
                for (int i = 0; i < Foods.Count; i++)
                    if (i != source) Foods[source].CopyStyleTo(Foods[i]);
                Foods[source].ApplyStyleToOtherFoods.Value = false;
            }
            finally { _cfg.SaveOnConfigSet = wasSaving; _suppress = false; _cfg.Save(); }

            _fingerprint = null;
            Plugin.Log.LogInfo($"ValHUD: Food {source + 1} style copied to the other food slots.");
        }

        // Holds the config file's saves while many settings change at once, and writes them in one go on release.
        private static bool _holding;
        private static bool _heldSaveOnSet;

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
            _cfg.SaveOnConfigSet = _heldSaveOnSet; // back to what the settings window had set it to
            if (!save) return;
            try { _cfg.Save(); }
            catch (System.Exception e)
            {
                // The HUD keeps the changes; only the file could not be written.
                Plugin.Log.LogWarning($"ValHUD: could not write the settings file ({e.Message}); the changes apply until the game closes.");
            }
        }

        static void BindPowerGlows(ConfigFile cfg)
        {
            var powers = new[]
            {
                // power key, display name, glow colour, then the glow's default numbers and its second colour
                ("GP_Eikthyr", "Eikthyr", "00BEFFFF", 10f, 0.5f, 0.1f, "000000FF"),
                ("GP_TheElder", "The Elder", "008000FF", 10f, 0.5f, 0f, "000000FF"),
                ("GP_Bonemass", "Bonemass", "95B536FF", 20f, 0.5f, 4f, "000000FF"),
                ("GP_Moder", "Moder", "910000FF", 10f, 1.5f, 4f, "000000FF"),
                ("GP_Yagluth", "Yagluth", "B930E3FF", 16.5f, 1f, 3f, "000000FF"),
                ("GP_Queen", "The Queen", "8A7232FF", 10f, 0.5f, 0.5f, "000000FF"),
                ("GP_Fader", "Fader", "009800FF", 10f, 0.5f, 0.5f, "000000FF")
            };
            for (int i = 0; i < powers.Length; i++)
            {
                ColorUtility.TryParseHtmlString("#" + powers[i].Item3, out Color tint);
                ColorUtility.TryParseHtmlString("#" + powers[i].Item7, out Color outlineColor);
                string section = $"05.{(char)('a' + i)} Glow - {powers[i].Item2}";
                PowerGlows[powers[i].Item1] = Register(new PowerGlowConfig(cfg, section, powers[i].Item1,
                    powers[i].Item2, tint, powers[i].Item4, powers[i].Item5, powers[i].Item6, outlineColor));
            }
        }

        static void RefreshVisibility()
        {
            bool shown = false;
            foreach (var e in Elements)
            {
                try { shown |= e.RefreshVisibility(); }
                catch (System.Exception ex)
                {
                    Plugin.Log.LogWarning($"ValHUD: could not update which settings are listed ({ex.Message}).");
                }
            }
            if (shown) ConfigWindowRefresh.Request();
        }

        static T Register<T>(T e) where T : ElementConfig
        {
            Elements.Add(e);
            foreach (var entry in e.LayoutOnly) _layoutOnly.Add(entry);
            return e;
        }

        static ConfigurationManagerAttributes Shown(int order, string name) =>
            new ConfigurationManagerAttributes { Order = order, DispName = name };

        // Marks a setting whose change only needs a re-layout.
        static ConfigEntry<T> MovesOnly<T>(ConfigEntry<T> e)
        {
            _layoutOnly.Add(e);
            return e;
        }

        static BarSpec BarDefaults(BarSpec geom, Color c, Color end, Palette pal, string icon, float autoHideDelay = 1f)
        {
            var spec = new BarSpec
            {
                Color = c,
                ColorEnd = end,
                Background = pal.BarBackground,
                OutlineColor = pal.BarOutline,
                OutlineThickness = pal.BarOutlineWidth,
                IconColor = pal.Text,
                IconFile = icon,
                AutoHideDelay = autoHideDelay
            };
            BarConfig.CopyGeometry(geom, spec);
            spec.Text.Color = pal.Text;
            spec.Fx.GlowColor = c.WithAlpha(0.45f);
            spec.IconGlowColor = c.WithAlpha(0.55f);
            return spec;
        }

        static SlotSpec SlotDefaults(SlotGeom g, Palette pal, bool showName, bool guardian)
        {
            var spec = new SlotSpec
            {
                Anchor = g.Anchor,
                X = g.X, Y = g.Y, Size = g.Size,
                Shape = g.Shape,
                Rotation = g.Rotation,
                ShowName = showName,
                Color = pal.SlotColor,
                ColorEnd = pal.SlotColorEnd,
                BorderColor = pal.BorderColor,
                BorderWidth = pal.BorderWidth,
                Text = { Color = pal.Text },
                Fx = { GlowColor = pal.BorderColor.WithAlpha(0.45f) }
            };
            LayoutDefaults.ApplySlot(spec, guardian);
            return spec;
        }

        public static IEnumerable<ConfigEntryBase> LayoutEntries() => _layoutEntries;

        public static string CurrentLayout => Layout.Value ?? "";

        public static bool IsBuiltIn(string name) => BundledLayout(name) != null;

        public static List<string> BuiltInNames() =>
            Bundled().Keys.Where(n => BundledLayout(n) != null).OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList();

        // The layouts shipped inside the assembly, by name.
        static Dictionary<string, string> Bundled()
        {
            if (_bundled != null) return _bundled;
            _bundled = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                var assembly = typeof(HudConfig).Assembly;
                foreach (string resource in assembly.GetManifestResourceNames())
                {
                    if (!resource.StartsWith(BundledPrefix, StringComparison.Ordinal) || !resource.EndsWith(".json", StringComparison.OrdinalIgnoreCase)) continue;
                    using (var stream = assembly.GetManifestResourceStream(resource))
                    using (var reader = new StreamReader(stream))
                        _bundled[resource.Substring(BundledPrefix.Length, resource.Length - BundledPrefix.Length - ".json".Length)] = reader.ReadToEnd();
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning($"ValHUD: could not read the bundled layouts ({e.Message}).");
            }
            return _bundled;
        }

        // A saved layout of the same name takes the built-in one's place.
        static string BundledLayout(string name)
        {
            name = Canonical(name);
            if (name.Length == 0 || !Bundled().TryGetValue(name, out string json)) return null;
            return LayoutStore.Exists(name) ? null : json;
        }

        static string Canonical(string name)
        {
            name = name?.Trim() ?? "";
            if (RenamedLayouts.TryGetValue(name, out string renamed) && !Bundled().ContainsKey(name) && !LayoutStore.Exists(name))
                return renamed;
            return name;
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

        static void BindLayoutSettings(ConfigFile cfg)
        {
            Layout = cfg.Bind(General, "Layout", DefaultLayout,
                new ConfigDescription("The layout you are using: one of the built-in layouts or one you saved. A layout stores every element's settings plus Scale, the offsets and the fonts."
                    + " Use the panel in the settings window (F1) to load, save, save as, revert or delete."
                    + " Without the settings window: write a layout name here while the game is closed, and it is loaded at startup.",
                    null, new ConfigurationManagerAttributes { Order = 1000, CustomDrawer = LayoutPanel.Draw, HideSettingName = true, HideDefaultButton = true }));
            LayoutBaseline = cfg.Bind(General, "LayoutBaseline", "",
                new ConfigDescription("Internal: lets ValHUD tell whether the current layout has unsaved changes. Do not edit.",
                    null, new ConfigurationManagerAttributes { Browsable = false }));
        }

        static void StartLayouts()
        {
            foreach (var e in new ConfigEntryBase[] { Scale, OffsetX, OffsetY, NumbersFont, TextFont, NumbersBold, TextBold })
                AddLayoutEntry(e);
            foreach (var element in Elements)
                foreach (var e in element.All)
                    if (!NotInLayouts.Contains(e.Definition.Key)) AddLayoutEntry(e);

            try
            {
                Directory.CreateDirectory(LayoutStore.Dir);
                Plugin.Log.LogInfo("ValHUD: layouts folder: " + LayoutStore.Dir);
                string baseline = LayoutBaseline.Value ?? "";
                string baselineName = baseline.Contains("|") ? baseline.Substring(0, baseline.LastIndexOf('|')) : "";
                if (baseline.Length == 0)
                {
                    // No layout recorded yet: settings already changed by hand stay as an unnamed layout.
                    if (!_layoutEntries.All(x => object.Equals(x.BoxedValue, x.DefaultValue)))
                        Quiet(() => Layout.Value = "");
                    else
                    {
                        LoadLayout(CurrentLayout, out bool loaded);
                        if (!loaded) MarkSaved();
                    }
                }
                else if (CurrentLayout.Length > 0 && !string.Equals(baselineName, CurrentLayout, StringComparison.Ordinal))
                {
                    Plugin.Log.LogInfo($"ValHUD: loading layout \"{CurrentLayout}\" (changed in the config file).");
                    string message = LoadLayout(CurrentLayout, out bool ok);
                    if (!ok) Plugin.Log.LogWarning("ValHUD: " + message);
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning($"ValHUD: layout setup failed, the HUD keeps its current values ({e.Message}).");
            }
        }

        static void ApplyLegacyConfig(LayoutFile legacy)
        {
            int translated = 0;
            Quiet(() =>
            {
                foreach (var bar in new[] { Health, Stamina, Eitr, Adrenaline })
                    foreach (var e in new ConfigEntryBase[] { bar.StartShape, bar.StartSlant, bar.EndShape, bar.EndSlant, bar.ValueAttach, bar.IconAttach })
                        if (legacy.TryGet(e.Definition.Section, e.Definition.Key, out string value))
                        {
                            e.SetSerializedValue(value);
                            translated++;
                        }
                foreach (var food in Foods)
                    if (legacy.TryGet(food.EdibleStyle.Definition.Section, food.EdibleStyle.Definition.Key, out string value))
                    {
                        food.EdibleStyle.SetSerializedValue(value);
                        translated++;
                    }
            });
            if (translated > 0) Plugin.Log.LogInfo($"ValHUD: translated {translated} bar settings from an older version.");
        }

        static void AddLayoutEntry(ConfigEntryBase e)
        {
            if (_layoutEntrySet.Add(e)) _layoutEntries.Add(e);
        }

        static ChangeKind? HandleLayoutEntry(ConfigEntryBase entry)
        {
            if (entry == LayoutBaseline) return ChangeKind.Ignore;
            if (entry != Layout) return null;

            string previous = BaselineName();
            string message = LoadLayout(CurrentLayout, out bool ok);
            if (!ok)
            {
                Plugin.Log.LogWarning("ValHUD: " + message);
                Quiet(() => Layout.Value = previous);
            }
            return ChangeKind.Rebuild;
        }

        static void OnLayoutValueChanged(ConfigEntryBase entry)
        {
            if (_layoutEntrySet.Contains(entry)) _fingerprint = null;
        }

        public static string LoadLayout(string name, out bool ok)
        {
            ok = false;
            try
            {
                name = Canonical(name);
                if (name.Length == 0) return "No layout name given.";

                LayoutFile file;
                LoadStatus status;
                string error = null;
                string json = BundledLayout(name);
                if (json != null)
                {
                    file = LayoutStore.FromJson(json);
                    status = LoadStatus.Ok;
                    name = Bundled().Keys.First(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase));
                }
                else file = LayoutStore.TryLoad(name, out status, out error);

                if (status == LoadStatus.Missing) return $"There is no layout called \"{name}\".";
                if (status == LoadStatus.Corrupt)
                {
                    LayoutStore.Quarantine(name);
                    return $"\"{name}\" could not be read ({error}). It was renamed to \"{name}.json.corrupt\"; your HUD was not changed.";
                }
                if (LegacyKeys.Migrate(file))
                    Plugin.Log.LogInfo($"ValHUD: layout \"{name}\" uses older settings; they were translated.");

                string canonical = json != null ? name : LayoutStore.Sanitize(name);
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
                return $"Loading \"{name}\" failed: " + e.Message;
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
            if (!LayoutStore.Delete(name, out string error)) return $"Could not delete \"{name}\": " + error;
            if (string.Equals(name, CurrentLayout, StringComparison.OrdinalIgnoreCase))
                Quiet(() => Layout.Value = "");
            ok = true;
            Plugin.Log.LogInfo($"ValHUD: layout \"{name}\" deleted.");
            return $"Deleted \"{name}\".";
        }

        static string WriteLayout(string name, string basedOn, out bool ok)
        {
            var file = new LayoutFile { Name = name, BasedOn = basedOn ?? "", ModVersion = "1.6.1" };
            foreach (var e in _layoutEntries)
                file.Set(e.Definition.Section, e.Definition.Key, e.GetSerializedValue());
            ok = LayoutStore.Save(file, name, out string error);
            if (!ok) return $"Could not save \"{name}\": " + error;
            if (string.Equals(name, CurrentLayout, StringComparison.Ordinal)) MarkSaved();
            Plugin.Log.LogInfo($"ValHUD: layout \"{name}\" saved ({file.Count} settings).");
            return $"Saved \"{name}\".";
        }

        static int Apply(LayoutFile file)
        {
            int applied = 0;
            foreach (var e in _layoutEntries)
            {
                if (!file.TryGet(e.Definition.Section, e.Definition.Key, out string value)) continue;
                try
                {
                    e.SetSerializedValue(value);
                    applied++;
                }
                catch (Exception ex)
                {
                    Plugin.Log.LogWarning($"ValHUD: skipped [{e.Definition.Section}] {e.Definition.Key} ({ex.Message}).");
                }
            }
            return applied;
        }

        static string BasedOnOf(string name)
        {
            if (name.Length == 0 || IsBuiltIn(name)) return name;
            var file = LayoutStore.TryLoad(name, out LoadStatus status, out _);
            return status == LoadStatus.Ok ? file.BasedOn : "";
        }

        static void MarkSaved()
        {
            _fingerprint = Fingerprint();
            string baseline = CurrentLayout + "|" + _fingerprint;
            Quiet(() => LayoutBaseline.Value = baseline);
        }

        static string BaselineName()
        {
            string baseline = LayoutBaseline.Value ?? "";
            int bar = baseline.LastIndexOf('|');
            return bar <= 0 ? "" : baseline.Substring(0, bar);
        }

        // FNV-1a over every layout setting's section, key and value.
        static string Fingerprint()
        {
            ulong hash = 14695981039346656037UL;
            foreach (var e in _layoutEntries)
            {
                string section = e.Definition.Section;
                bool skipAtDefault = SkippedAtDefault.Contains(e.Definition.Key)
                    || section == WeightConfig.SectionName || section == XpBarConfig.SectionName || section == TalentEffectsConfig.SectionName;
                // Compared as written: a colour read back from the file is no longer equal to its float default.
                string value = e.GetSerializedValue();
                if (skipAtDefault && value == TomlTypeConverter.ConvertToString(e.DefaultValue, e.SettingType)) continue;

                string line = section + "\u0001" + e.Definition.Key + "\u0001" + value + "\n";
                foreach (byte b in Encoding.UTF8.GetBytes(line))
                {
                    hash ^= b;
                    hash *= 1099511628211UL;
                }
            }
            return hash.ToString("x16");
        }

        static void ResetLayoutEntries()
        {
            foreach (var e in _layoutEntries) e.BoxedValue = e.DefaultValue;
        }

        // Runs settings writes that must not trigger OnSettingChanged, then saves once.
        static void Quiet(Action action)
        {
            bool wasSuppressed = _suppress;
            bool wasSaving = _cfg.SaveOnConfigSet;
            _suppress = true;
            _cfg.SaveOnConfigSet = false;
            try { action(); }
            finally
            {
                _cfg.SaveOnConfigSet = wasSaving;
                _suppress = wasSuppressed;
                if (!wasSuppressed) _cfg.Save();
            }
        }
    }
}
