using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace ValHUD
{
    // Attributes read by the configuration manager's settings window.
    internal sealed class ConfigurationManagerAttributes
    {
        public int? Order;              // top to bottom
        public bool? Browsable;         // false hides the entry everywhere
        public bool? HideSettingName;
        public bool? HideDefaultButton;

        // A custom editor drawn in place of the generic row, e.g. a picker for a small set of known values.
        public Action<ConfigEntryBase> CustomDrawer;

        // The name shown in the settings window instead of the key.
        public string DispName;
    }

    // Declares an element's config entries in one place: each instance names the one Bind per setting,
    // gives it a valid range, a plain-language description and the placement in the settings window —
    // so a change is made once.
    internal abstract class ElementConfig
    {
        protected readonly ConfigFile Cfg;
        protected readonly string Section;

        // Text effects: the game's own text outline plus a soft shadow under the letters.
        protected ConfigEntry<float> TextOutlineWidth, TextShadowOffset, TextShadowSoftness;
        protected ConfigEntry<Color> TextOutlineColor, TextShadowColor;
        protected ConfigEntry<bool> TextShadow;

        // Element effects applied to the shape the element draws: a soft coloured glow around it
        // and a drop shadow behind it.
        protected ConfigEntry<bool> ShadowEnabled, GlowEnabled;
        protected ConfigEntry<Color> ShadowColor, GlowColor;
        protected ConfigEntry<float> ShadowOffsetX, ShadowOffsetY, GlowSize, GlowIntensity;

        private int _order = 1000;
        private readonly Dictionary<ConfigEntryBase, ConfigurationManagerAttributes> _attrs
            = new Dictionary<ConfigEntryBase, ConfigurationManagerAttributes>();

        public readonly List<ConfigEntryBase> LayoutOnly = new List<ConfigEntryBase>();
        public readonly List<ConfigEntryBase> All = new List<ConfigEntryBase>();

        protected ElementConfig(ConfigFile cfg, string section) { Cfg = cfg; Section = section; }

        /// <summary>
        /// Values outside min..max are clamped by the range on load and on edit. A layout entry
        /// also goes into LayoutOnly, so callers can treat position and size settings apart from
        /// looks.
        /// </summary>
        protected ConfigEntry<float> F(string key, float def, float min, float max, string desc, bool layout = false)
        {
            // Attributes are created before Bind so the same instance is both handed to the
            // settings window and kept in _attrs; Present later edits it in place.
            ConfigurationManagerAttributes attrs = NextOrder();
            ConfigEntry<float> entry = Cfg.Bind(Section, key, def, new ConfigDescription(desc, new AcceptableValueRange<float>(min, max), attrs));
            Track(entry, layout, attrs);
            return entry;
        }

        /// <summary>
        /// Not range-checked: colors and bools have no meaningful range, so any value of T is
        /// accepted.
        /// </summary>
        protected ConfigEntry<T> B<T>(string key, T def, string desc, bool layout = false)
        {
            ConfigurationManagerAttributes attrs = NextOrder();
            ConfigEntry<T> entry = Cfg.Bind(Section, key, def, new ConfigDescription(desc, null, attrs));
            Track(entry, layout, attrs);
            return entry;
        }

        // Order is assigned up front; Present relabels names and keeps the order. If the two ever
        // disagree the entry still appears, at the bottom.
        private ConfigurationManagerAttributes NextOrder()
        {
            // Bind order gives 1000, 999, 998… Present overwrites these numbers, so this only
            // matters for a section that never calls Present.
            return new ConfigurationManagerAttributes { Order = _order-- };
        }

        private void Track(ConfigEntryBase e, bool layout, ConfigurationManagerAttributes attrs)
        {
            All.Add(e);
            // Keyed by entry, so Present and UseEditor can reach the attributes already handed to
            // the settings window.
            _attrs[e] = attrs;
            if (layout) LayoutOnly.Add(e);
        }

        // Sets the settings-window name of each entry, in the order given. Everything else keeps its
        // key as the name.
        protected void Present(params (ConfigEntryBase entry, string displayName)[] items)
        {
            // Call Present after every F, B, BindText and BindEffects of the section. An entry
            // bound later keeps its NextOrder number and can collide with the numbers assigned
            // here.
            int order = 1000;
            HashSet<ConfigEntryBase> placed = new HashSet<ConfigEntryBase>();
            foreach (var (e, name) in items)
            {
                if (e == null) continue;
                ConfigurationManagerAttributes attrs;
                // Add runs first, so a repeated entry is caught even when it belongs to the
                // section. A listed entry from another section is skipped but still counts as
                // placed.
                if (!placed.Add(e) || !_attrs.TryGetValue(e, out attrs))
                    Plugin.Log?.LogWarning("ValHUD: [" + Section + "] " + e.Definition.Key + " is listed twice or is not part of this section.");
                else
                {
                    attrs.Order = order--;
                    attrs.DispName = name;
                }
            }
            // Unlisted entries continue the countdown after the last listed one. Example: 12
            // listed entries get 1000..989, and the first unlisted gets 988.
            foreach (var e in All)
                if (!placed.Contains(e))
                {
                    _attrs[e].Order = order--;
                    Plugin.Log?.LogWarning("ValHUD: [" + Section + "] " + e.Definition.Key + " has no place in the settings window; it is shown at the bottom.");
                }
        }

        // Replaces the generic row of an entry with a custom editor (e.g. a picker enumerating the
        // game's skill icons). The description stays the hover tooltip.
        protected void UseEditor(ConfigEntryBase entry, Action<ConfigEntryBase> editor)
        {
            // Only for entries bound through F or B of this instance; any other entry has no
            // attributes and the lookup throws.
            _attrs[entry].CustomDrawer = editor;
        }

        // The six text-effect entries of this element: outline plus drop shadow under the letters.
        protected void BindText(string what, TextStyle d, string group)
        {
            // Outline, offset and softness share 0..1 so the descriptions' examples (0.2 thin, 0.5
            // thick) stay inside the range.
            TextOutlineWidth = F("TextOutlineWidth", d.OutlineWidth, 0f, 1f,
                "Dark outline around " + what + "; it keeps the text readable on bright backgrounds such as snow. 0 = none, 0.2 = thin, 0.5 = thick.");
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

        // The effect of the six text-effect entries, resolved once per draw.
        protected TextStyle ResolveText(Color color)
        {
            // Values are read on every call, so an edit in the settings window shows on the next
            // draw without a restart.
            return new TextStyle
            {
                Color = color,
                OutlineWidth = TextOutlineWidth.Value,
                OutlineColor = TextOutlineColor.Value,
                Shadow = TextShadow.Value,
                ShadowColor = TextShadowColor.Value,
                ShadowOffset = TextShadowOffset.Value,
                ShadowSoftness = TextShadowSoftness.Value,
            };
        }

        // Adds the drop shadow and the glow entries at the end of the section. The glow and drop
        // shadow belong to the element's shape, not to its text.
        protected void BindEffects(EffectSpec d, string group, string textGroup)
        {
            ShadowEnabled = B("ShadowEnabled", d.Shadow,
                "Drop shadow under this element's shape (the texts have their own, see " + textGroup + ": Shadow).");
            ShadowColor = B("ShadowColor", d.ShadowColor,
                "Color of the drop shadow; its alpha (the last two digits) is how dark it is.");
            // X and Y are separate floats because the range attribute applies to one number;
            // ResolveEffects joins them into a Vector2.
            ShadowOffsetX = F("ShadowOffsetX", d.ShadowOffset.x, -30f, 30f,
                "How far the drop shadow falls sideways (positive = right). It falls the same way on screen even when the element is rotated, vertical or reversed.");
            ShadowOffsetY = F("ShadowOffsetY", d.ShadowOffset.y, -30f, 30f,
                "How far the drop shadow falls up or down (negative = down).");
            GlowEnabled = B("GlowEnabled", d.Glow,
                "Soft glow around this element's shape. " + group + ": Glow Color, " + group + ": Glow Size and " + group + ": Glow Intensity shape it.");
            GlowColor = B("GlowColor", d.GlowColor,
                "Color of the glow; its alpha (the last two digits) is how strong it is. Example: FFD27F73 = warm gold at about 45 %.");
            // The minimum of 1 keeps the glow from spreading zero distance.
            GlowSize = F("GlowSize", d.GlowSize, 1f, 80f,
                "How far the glow spreads out from the edge.");
            GlowIntensity = F("GlowIntensity", d.GlowIntensity, 0f, 3f,
                "How the glow fades: 1 = evenly from " + group + ": Glow Color to transparent; up to 3 = brighter, with a solid band close to the edge; below 1 = fainter.");
        }

        /// <summary>
        /// BindEffects must have run first; otherwise the fields are null and this throws.
        /// </summary>
        protected EffectSpec ResolveEffects()
        {
            return new EffectSpec
            {
                Shadow = ShadowEnabled.Value,
                ShadowColor = ShadowColor.Value,
                ShadowOffset = new Vector2(ShadowOffsetX.Value, ShadowOffsetY.Value),
                Glow = GlowEnabled.Value,
                GlowColor = GlowColor.Value,
                GlowSize = GlowSize.Value,
                GlowIntensity = GlowIntensity.Value,
            };
        }
    }
}
