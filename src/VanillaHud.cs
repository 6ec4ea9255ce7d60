/*
 * Hides the game's own HUD bars and food display by scaling their Transforms to zero while ValHUD
 * is active and the matching config option asks for it, and brings them back otherwise. Set saves
 * each Transform's original scale on the first hide, then restores it and removes the entry on the
 * next unhide. Prune drops entries whose Transforms Unity has destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ValHUD
{
    internal static class VanillaHud
    {
        public static void Apply(Hud hud, bool modActive)
        {
            bool hide = modActive;

            Set(hud.m_healthBarRoot,   hide && HudConfig.HideHealth.Value);
            Set(hud.m_staminaBar2Root, hide && HudConfig.HideStamina.Value);
            Set(hud.m_eitrBarRoot,     hide && HudConfig.HideEitr.Value);
            Set(hud.m_adrenalineBarRoot, hide && HudConfig.HideAdrenaline.Value);
            Set(hud.m_gpRoot,          hide && HudConfig.HideGuardian.Value);

            Set(hud.m_healthPanel,     hide && HudConfig.HideHealthPanel.Value);
            // One flag drives every food element, so the bar, icons, text and timers hide and
            // return together.
            bool food = hide && HudConfig.HideFood.Value;
            Set(hud.m_foodBarRoot, food);
            Set(hud.m_foodBaseBar, food);
            Set(hud.m_foodIcon,    food);
            Set(hud.m_foodText,    food);
            SetAll(hud.m_foodBars,  food);
            SetAll(hud.m_foodIcons, food);
            SetAll(hud.m_foodTime,  food);
        }

        public static void Prune()
        {
            var dead = new List<Transform>();
            // Destroyed Transforms compare equal to null under Unity's equality; they are
            // collected first and removed afterwards, because removing while enumerating Keys
            // would throw.
            foreach (var k in _hidden.Keys) if (k == null) dead.Add(k);
            foreach (var d in dead) _hidden.Remove(d);
        }

        private static void SetAll<T>(T[] items, bool hide) where T : Component
        {
            if (items == null) return;
            foreach (var c in items) Set(c, hide);
        }

        private static void Set(Component c, bool hide)
        {
            if (c == null) return;

            var t = c.transform;
            if (hide)
            {
                // Only the first hide records the scale; a later one would store zero, and
                // restoring it would leave the element invisible.
                if (!_hidden.ContainsKey(t)) _hidden[t] = t.localScale;
                if (t.localScale != Vector3.zero) t.localScale = Vector3.zero;
            }
            else
            {
                // Unhiding a Transform this class never hid does nothing, so elements scaled by
                // other code keep their scale.
                if (_hidden.TryGetValue(t, out var orig))
                {
                    t.localScale = orig;
                    _hidden.Remove(t);
                }
            }
        }

        private static readonly Dictionary<Transform, Vector3> _hidden = new Dictionary<Transform, Vector3>();
    }
}
