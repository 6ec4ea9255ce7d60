/*
 * Builds preset layout data on demand and caches it per HudPreset. Get returns null for Custom
 * without touching the cache. For any other value it calls Build once, runs each of the four bars
 * through LayoutDefaults.ApplyBar, and stores the result, so every later call returns that same
 * instance. Build only knows Defaults, which uses the short helpers C, G and B and the static
 * forged-iron palette. Every other preset builds to null, and that null is cached too.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ValHUD
{
    /// A named arrangement: where every element sits, its shape, and its colors.
    internal static class Presets
    {
        /// <summary>
        /// Holds null entries for presets Build does not know, so they are not rebuilt on each
        /// call.
        /// </summary>
        private static readonly Dictionary<HudPreset, PresetData> _cache =
            new Dictionary<HudPreset, PresetData>();

        public static PresetData Get(HudPreset p)
        {
            // Custom means user-set values, so there is no preset data to return.
            if (p == HudPreset.Custom) return null;

            if (!_cache.TryGetValue(p, out PresetData d))
            {
                d = Build(p);
                if (d != null)
                {
                    // Only the four bars go through ApplyBar. Slot geometry and the palette are
                    // cached as Build made them.
                    foreach (BarSpec b in new[] { d.Health, d.Stamina, d.Eitr, d.Adrenaline })
                    {
                        LayoutDefaults.ApplyBar(b);
                    }
                }
                _cache[p] = d;
            }
            return d;
        }

        /// <summary>
        /// Takes hex without the leading "#", which is added here before parsing.
        /// </summary>
        private static Color C(string hex)
        {
            ColorUtility.TryParseHtmlString("#" + hex, out Color c);
            return c;
        }

        /// <summary>
        /// Builds one slot's placement: anchor, offset, size, shape and rotation.
        /// </summary>
        private static SlotGeom G(HudAnchor a, float x, float y, float size,
                                  SlotShape shape, float rot)
        {
            return new SlotGeom { Anchor = a, X = x, Y = y, Size = size, Shape = shape, Rotation = rot };
        }

        /// <summary>
        /// Builds a bar with its placement, thickness, value font size, the shape and slant of each
        /// end, orientation, fill direction and rotation.
        /// </summary>
        private static BarSpec B(HudAnchor a, float x, float y, float length, float thickness,
                                 float font, BarEnd start, float startSlant, BarEnd end, float endSlant,
                                 BarOrientation o, FillDirection d, float rot)
        {
            return new BarSpec
            {
                Anchor = a, X = x, Y = y, Length = length, Thickness = thickness,
                ValueFontSize = font,
                StartShape = start, StartSlant = startSlant,
                EndShape = end, EndSlant = endSlant,
                Orientation = o, Direction = d, Rotation = rot,
            };
        }

        /// <summary>
        /// Runs only from Get, after the type's static fields, including ForgedIronPalette declared
        /// below, have been set.
        /// </summary>
        private static PresetData Build(HudPreset p)
        {
            switch (p)
            {
                case HudPreset.Defaults:
                    // All elements are anchored at bottom center. The three food slots sit 171.4
                    // apart at x = -171.4, 0 and 171.4. Health and Eitr sit left at x = -85.7 with
                    // Reversed fill, and Stamina and Adrenaline sit right at x = 85.7 with Normal
                    // fill. Each pair shares a row, at y = 114.3 above y = 68.6, and every bar has
                    // a flat start and a pointed end.
                    return new PresetData
                    {
                        Guardian = G(HudAnchor.BottomCenter, 0f, 97.1f, 137.1f, SlotShape.Circle, 0f),
                        GuardianShowName = false,
                        Foods = new[]
                        {
                            G(HudAnchor.BottomCenter, -171.4f, 221.4f, 100f, SlotShape.Diamond, 0f),
                            G(HudAnchor.BottomCenter,    0f,   221.4f, 100f, SlotShape.Diamond, 0f),
                            G(HudAnchor.BottomCenter,  171.4f, 221.4f, 100f, SlotShape.Diamond, 0f),
                        },
                        Health     = B(HudAnchor.BottomCenter,  -85.7f, 114.3f, 742.9f, 42.9f, 34.3f, BarEnd.Flat, 0f, BarEnd.Point, 20.0f, BarOrientation.Horizontal, FillDirection.Reversed, 0f),
                        Stamina    = B(HudAnchor.BottomCenter,   85.7f, 114.3f, 600.0f, 31.4f, 28.6f, BarEnd.Flat, 0f, BarEnd.Point, 15.7f, BarOrientation.Horizontal, FillDirection.Normal,   0f),
                        Eitr       = B(HudAnchor.BottomCenter,  -85.7f,  68.6f, 600.0f, 14.3f, 20.0f, BarEnd.Flat, 0f, BarEnd.Point,  8.6f, BarOrientation.Horizontal, FillDirection.Reversed, 0f),
                        Adrenaline = B(HudAnchor.BottomCenter,   85.7f,  68.6f, 485.7f, 14.3f, 20.0f, BarEnd.Flat, 0f, BarEnd.Point,  8.6f, BarOrientation.Horizontal, FillDirection.Normal,   0f),
                        Palette = ForgedIronPalette,
                    };

                // Unknown presets yield null, and Get caches that null and skips ApplyBar.
                default:
                    return null;
            }
        }

        // Forged iron palette.
        private static readonly Palette ForgedIronPalette = new Palette
        {
            SlotColor             = C("3E3424"),
            SlotColorEnd          = C("7B6538"),
            BorderColor           = C("B8860B"),
            BorderWidth           = 3f,
            BarOutline            = C("B8860B"),
            BarOutlineWidth       = 2f,
            Health                = C("7B1F16"),
            HealthEnd             = C("B01C12"),
            Stamina               = C("9A6A0D"),
            StaminaEnd            = C("B8860B"),
            Eitr                  = C("5C3B05"),
            EitrEnd               = C("8E6409"),
            Adrenaline            = C("2B2618"),
            AdrenalineEnd         = C("4E462F"),
            BarBackground         = C("0E0E0E"),
            Text                  = C("F0E2B8"),
        };
    }
}
