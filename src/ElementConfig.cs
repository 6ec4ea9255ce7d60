using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace ValHUD
{
    // Where a setting sits in BepInEx's configuration settings window: its
    // display name and its position (higher Order = shown further up). Keep
    // the keys in step with BepInEx.ConfigurationManager's
    // ConfigurationManagerAttributes, whose fields it reads by name.
    internal sealed class ConfigurationManagerAttributes
    {
        public int? Order;
        public bool? Browsable;
        public bool? HideSettingName;
        public bool? HideDefaultButton;
        public Action<ConfigEntryBase> CustomDrawer;
        public string DispName;
    }

    // The configuration entries of one element, with the binding, ordering,
    // labelling and visibility handling every section shares.
    internal abstract class ElementConfig
    {
        protected readonly ConfigFile Cfg;
        protected readonly string Section;
        private int _order = 1000;   // bound fields get falling positions; the window shows higher Orders first
        private readonly Dictionary<ConfigEntryBase, ConfigurationManagerAttributes> _attrs =
            new Dictionary<ConfigEntryBase, ConfigurationManagerAttributes>();

        // Settings bound as layout settings.
        public readonly List<ConfigEntryBase> LayoutOnly = new List<ConfigEntryBase>();
        // Every entry of this section, in the order it is bound.
        public readonly List<ConfigEntryBase> All = new List<ConfigEntryBase>();

        /// <summary>
        /// An entry may carry several rules; it is hidden when any of them is false.
        /// </summary>
        private readonly List<(ConfigEntryBase entry, Func<bool> when)> _showRules =
            new List<(ConfigEntryBase, Func<bool>)>();

        protected ElementConfig(ConfigFile cfg, string section)
        {
            Cfg = cfg;
            Section = section;
        }

        /// <summary>
        /// BepInEx clamps values outside min..max into that range.
        /// </summary>
        protected ConfigEntry<float> F(string key, float def, float min, float max, string desc, bool layout = false)
        {
            // This attributes object goes into the description's tags and also stays in _attrs.
            // Later changes to it from Present, UseEditor or RefreshVisibility therefore reach the
            // settings window without binding again.
            ConfigurationManagerAttributes a = NextOrder();
            ConfigEntry<float> e = Cfg.Bind(Section, key, def, new ConfigDescription(desc, new AcceptableValueRange<float>(min, max), a));
            Track(e, layout, a);
            return e;
        }

        protected ConfigEntry<int> I(string key, int def, int min, int max, string desc, bool layout = false)
        {
            ConfigurationManagerAttributes a = NextOrder();
            ConfigEntry<int> e = Cfg.Bind(Section, key, def, new ConfigDescription(desc, new AcceptableValueRange<int>(min, max), a));
            Track(e, layout, a);
            return e;
        }

        protected ConfigEntry<T> B<T>(string key, T def, string desc, bool layout = false)
        {
            ConfigurationManagerAttributes a = NextOrder();
            ConfigEntry<T> e = Cfg.Bind(Section, key, def, new ConfigDescription(desc, null, a));
            Track(e, layout, a);
            return e;
        }

        // Every setting takes the position it is bound at, so the settings
        // window shows the file's sections in the order of their bindings.
        private ConfigurationManagerAttributes NextOrder()
        {
            // The first setting bound takes 1000, the next 999, and so on.
            return new ConfigurationManagerAttributes { Order = _order-- };
        }

        private void Track(ConfigEntryBase e, bool layout, ConfigurationManagerAttributes attrs)
        {
            // All keeps bind order; Present and AllBut list leftover entries in that order.
            All.Add(e);
            _attrs[e] = attrs;
            if (layout) LayoutOnly.Add(e);
        }

        // Names and positions the given settings: each one's place in the
        // settings window is its position in the list, from the top down, and
        // each label becomes the name the setting is shown under.
        // Settings that are left out of the list sit at the bottom, in the order
        // they are bound, and say so in the log.
        protected void Present(params (ConfigEntryBase entry, string label)[] items)
        {
            // Numbering restarts at 1000 and replaces the bind positions. For example, three
            // listed settings take 1000, 999 and 998, and the unlisted ones continue from 997.
            int order = 1000;   // the window shows higher Orders first
            HashSet<ConfigEntryBase> placed = new HashSet<ConfigEntryBase>();
            foreach ((ConfigEntryBase e, string label) in items)
            {
                // A null entry, such as a setting this element left unbound, is skipped without a
                // warning.
                if (e == null) continue;
                // placed.Add runs first, so a repeated entry keeps its first position and label.
                if (!placed.Add(e) || !_attrs.TryGetValue(e, out ConfigurationManagerAttributes a))
                {
                    Plugin.Log?.LogWarning("ValHUD: [" + Section + "] " + e.Definition.Key +
                        " is listed twice or is not part of this section.");
                    continue;
                }
                a.Order = order--;
                a.DispName = label;
            }
            // Unlisted entries follow below every listed one, in bind order.
            foreach (ConfigEntryBase e in All)
                if (!placed.Contains(e))
                {
                    _attrs[e].Order = order--;
                    Plugin.Log?.LogWarning("ValHUD: [" + Section + "] " + e.Definition.Key +
                        " has no place in the settings window; it is shown at the bottom.");
                }
        }

        // Gives an entry an editor of its own in the settings window, instead
        // of a text box.
        protected void UseEditor(ConfigEntryBase entry, Action<ConfigEntryBase> editor)
        {
            // The entry must have been bound through this section; any other entry throws
            // KeyNotFoundException.
            _attrs[entry].CustomDrawer = editor;
        }

        // Shows the entries only while the rule holds; RefreshVisibility
        // checks the rules.
        protected void ShowWhen(Func<bool> when, params ConfigEntryBase[] entries)
        {
            foreach (ConfigEntryBase e in entries)
                if (e != null && _attrs.ContainsKey(e)) _showRules.Add((e, when));
        }

        // The section's entries that are not in the given list.
        protected ConfigEntryBase[] AllBut(params ConfigEntryBase[] keep)
        {
            HashSet<ConfigEntryBase> keeping = new HashSet<ConfigEntryBase>(keep);
            List<ConfigEntryBase> rest = new List<ConfigEntryBase>();
            foreach (ConfigEntryBase e in All)
                if (!keeping.Contains(e)) rest.Add(e);
            return rest.ToArray();
        }

        // Whether a file-name setting is set (visibility rules use this).
        protected static bool Has(ConfigEntry<string> file)
        {
            return file != null && !string.IsNullOrWhiteSpace(file.Value);
        }

        // Re-evaluates the rules and sets which entries the settings window
        // shows; a rule that throws shows its entries. Returns whether
        // anything changed.
        public bool RefreshVisibility()
        {
            bool changed = false;
            // All rules are evaluated before any entry changes, so an entry with several rules
            // ends up hidden if any rule is false, whatever their order.
            HashSet<ConfigEntryBase> hidden = new HashSet<ConfigEntryBase>();
            foreach ((ConfigEntryBase e, Func<bool> when) in _showRules)
            {
                bool show;
                // A rule that throws, for instance on a setting left null, keeps its entries
                // visible.
                try { show = when(); }
                catch { show = true; }
                if (!show) hidden.Add(e);
            }
            foreach ((ConfigEntryBase e, Func<bool> when) in _showRules)
            {
                // A shown entry gets null rather than true, so it carries no Browsable value at
                // all, as before any rule hid it.
                bool? value = hidden.Contains(e) ? (bool?)false : null;
                ConfigurationManagerAttributes attrs = _attrs[e];
                // The result is true only when some entry actually flipped; repeated entries from
                // several rules change once at most.
                if (attrs.Browsable != value)
                {
                    attrs.Browsable = value;
                    changed = true;
                }
            }
            return changed;
        }

        // Text style and shadow/glow settings, bound by BindText and
        // BindEffects.
        protected ConfigEntry<float> TextOutlineWidth;
        protected ConfigEntry<float> TextShadowOffset;
        protected ConfigEntry<float> TextShadowSoftness;
        protected ConfigEntry<Color> TextOutlineColor;
        protected ConfigEntry<Color> TextShadowColor;
        protected ConfigEntry<bool> TextShadow;

        protected ConfigEntry<bool> ShadowEnabled;
        protected ConfigEntry<bool> GlowEnabled;
        protected ConfigEntry<Color> ShadowColor;
        protected ConfigEntry<Color> GlowColor;
        protected ConfigEntry<float> ShadowOffsetX;
        protected ConfigEntry<float> ShadowOffsetY;
        protected ConfigEntry<float> GlowSize;
        protected ConfigEntry<float> GlowIntensity;

        // Shows the shadow settings only while the shadow is on.
        protected void ShowEffectRules()
        {
            // Call this after BindEffects. Before it the fields are null, ShowWhen drops them and
            // no rule is made.
            ShowWhen(() => ShadowEnabled.Value,
                ShadowColor, ShadowOffsetX, ShadowOffsetY);
        }

        protected void ShowTextRules()
        {
            // Call this after BindText, for the same reason as ShowEffectRules.
            ShowWhen(() => TextShadow.Value, TextShadowColor, TextShadowOffset, TextShadowSoftness);
        }

        // Binds one text's style settings (outline and shadow); `what` names
        // the text, `group` the element's group setting, d holds the defaults.
        protected void BindText(string what, TextStyle d, string group)
        {
            // The keys are fixed, so a section holds one text style. `what` and `group` only
            // change the descriptions.
            TextOutlineWidth = F("TextOutlineWidth", d.OutlineWidth, 0f, 1f,
                "Dark outline around " + what + "; it keeps the text readable on bright backgrounds such as snow. " +
                "0 = none, 0.2 = thin, 0.5 = thick.");
            TextOutlineColor = B("TextOutlineColor", d.OutlineColor,
                "Color of the outline around " + what + " (see " + group + ": Outline Width).");
            TextShadow = B("TextShadow", d.Shadow,
                "Drop shadow under " + what + ". " + group + ": Shadow Offset and " + group + ": Shadow Softness shape it.");
            TextShadowColor = B("TextShadowColor", d.ShadowColor,
                "Color of the shadow under " + what + "; its alpha (the last two digits) is how dark it is.");
            TextShadowOffset = F("TextShadowOffset", d.ShadowOffset, 0f, 1f,
                "How far the shadow of " + what + " falls, down and to the right. 0 = right under the text.");
            TextShadowSoftness = F("TextShadowSoftness", d.ShadowSoftness, 0f, 1f,
                "Blur of the shadow under " + what + ": 0 = sharp, 1 = very soft.");
        }

        // Reads a text's bound outline and shadow settings; color is the
        // element's base colour.
        protected TextStyle ResolveText(Color color)
        {
            // BindText must run first, because unbound fields are null here.
            return new TextStyle
            {
                Color = color,
                OutlineWidth = TextOutlineWidth.Value,
                OutlineColor = TextOutlineColor.Value,
                Shadow = TextShadow.Value,
                ShadowColor = TextShadowColor.Value,
                ShadowOffset = TextShadowOffset.Value,
                ShadowSoftness = TextShadowSoftness.Value
            };
        }

        // Binds one element's shadow and glow settings; group is the element's
        // group setting, textGroup the group whose texts carry shadow settings
        // of their own. d holds the defaults.
        protected void BindEffects(EffectSpec d, string group, string textGroup)
        {
            // The keys are fixed, as in BindText, so a section holds one shadow and glow set.
            ShadowEnabled = B("ShadowEnabled", d.Shadow,
                "Drop shadow under this element's shape (the texts have their own, see " +
                textGroup + ": Shadow).");
            ShadowColor = B("ShadowColor", d.ShadowColor,
                "Color of the drop shadow; its alpha (the last two digits) is how dark it is.");
            ShadowOffsetX = F("ShadowOffsetX", d.ShadowOffset.x, -30f, 30f,
                "How far the drop shadow falls sideways (positive = right). It falls the same way on screen even when the element is rotated, vertical or reversed.");
            ShadowOffsetY = F("ShadowOffsetY", d.ShadowOffset.y, -30f, 30f,
                "How far the drop shadow falls up or down (negative = down).");
            GlowEnabled = B("GlowEnabled", d.Glow,
                "Soft glow around this element's shape. " + group + ": Glow Color, " + group +
                ": Glow Size and " + group + ": Glow Intensity shape it.");
            GlowColor = B("GlowColor", d.GlowColor,
                "Color of the glow; its alpha (the last two digits) is how strong it is. Example: " +
                "FFD27F73 = warm gold at about 45 %.");
            GlowSize = F("GlowSize", d.GlowSize, 1f, 80f,
                "How far the glow spreads out from the edge.");
            GlowIntensity = F("GlowIntensity", d.GlowIntensity, 0f, 3f,
                "How the glow fades: 1 = evenly from " + group + ": Glow Color to transparent; " +
                "up to 3 = brighter, with a solid band close to the edge; below 1 = fainter.");
        }

        // Reads an element's bound shadow and glow settings into one spec.
        protected EffectSpec ResolveEffects()
        {
            // BindEffects must run first, because unbound fields are null here.
            return new EffectSpec
            {
                Shadow = ShadowEnabled.Value,
                ShadowColor = ShadowColor.Value,
                ShadowOffset = new Vector2(ShadowOffsetX.Value, ShadowOffsetY.Value),
                Glow = GlowEnabled.Value,
                GlowColor = GlowColor.Value,
                GlowSize = GlowSize.Value,
                GlowIntensity = GlowIntensity.Value
            };
        }
    }
}
