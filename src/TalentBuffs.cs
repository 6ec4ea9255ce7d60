/*
 * Picks out status effects that belong to the TalentTree plugin by the assembly their runtime type
 * comes from. It either collects them for ValHUD's Talent Effects element or removes them from the
 * game's own HUD status list. Asm finds that assembly once from the plugin instance, and both
 * Collect and the Harmony postfix that Apply installs filter through IsTalentEffect. The postfix
 * removes entries only while the shared Hiding flag is true; a read failure in Collect or a throw
 * in the postfix clears the flag, which returns talent effects to the game's row. Sample serves
 * TalentTree's own icons, loaded once, for a preview.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Bootstrap;
using HarmonyLib;
using UnityEngine;

namespace ValHUD
{
    internal static class TalentBuffs
    {
        /// <summary>
        /// _resolved makes the lookup run only once, even when it finds nothing, so a missing
        /// plugin is not searched for on every call.
        /// </summary>
        private static Assembly _asm;
        private static bool _resolved;
        private static bool _failed;

        /// <summary>
        /// Cleared only inside this class; while true, Postfix removes talent effects from the
        /// game's list.
        /// </summary>
        public static bool Hiding;

        private static Assembly Asm
        {
            get
            {
                if (_resolved) return _asm;
                _resolved = true;
                try
                {
                    if (Chainloader.PluginInfos.TryGetValue(TalentTreePoints.Guid, out var info) && info?.Instance != null)
                        _asm = info.Instance.GetType().Assembly;
                }
                catch { _asm = null; }
                return _asm;
            }
        }

        /// <summary>
        /// Matching on the defining assembly catches every StatusEffect subclass declared in that
        /// assembly without naming any of them.
        /// </summary>
        public static bool IsTalentEffect(StatusEffect se)
            => Asm != null && se != null && se.GetType().Assembly == Asm;

        public static void Collect(Player player, List<StatusEffect> into)
        {
            // The caller's list is cleared first, so any early return leaves it empty instead of
            // holding its previous contents.
            into.Clear();
            if (_failed || player == null || Asm == null) return;
            try
            {
                var list = player.GetSEMan()?.GetStatusEffects();
                if (list == null) return;
                for (int i = 0; i < list.Count; i++)
                {
                    var se = list[i];
                    if (se == null || se.m_hidden || se.m_icon == null) continue;

                    if (!IsTalentEffect(se)) continue;
                    into.Add(se);
                }
            }
            catch (Exception e)
            {
                _failed = true;
                // With the element now left empty, clearing Hiding gives talent effects back to
                // the game's own status row.
                Hiding = false;
                Plugin.Log.LogWarning("ValHUD: reading TalentTree's status effects failed (" + e.GetType().Name + ": " + e.Message + "); the Talent Effects element stays empty until the game restarts.");
            }
        }

        private static List<Sprite> _samples;
        private static bool _samplesTried;

        /// <summary>One of TalentTree's own talent icons (sorted by name), or null
        /// when they can't be read. For the element's preview.</summary>
        public static Sprite Sample(int i)
        {
            if (!_samplesTried) LoadSamples();
            if (_samples == null || _samples.Count == 0) return null;
            // The uint casts keep the index in range even for negative or overflowing i: with 5
            // samples, i = 1 gives 7 % 5 = 2, and i = -1 wraps to 4294967289, giving 4.
            return _samples[(int)((uint)(i * 7) % (uint)_samples.Count)];
        }

        private static void LoadSamples()
        {
            _samplesTried = true;
            try
            {
                var registry = Asm?.GetType("Integration.IconRegistry", false);
                if (registry == null) return;
                var sprites = AccessTools.Field(registry, "_sprites");
                var get = AccessTools.Method(registry, "Get", new[] { typeof(string) });
                // Both members must exist and be static, and Get must return Sprite; otherwise
                // _samples stays null and Sample returns null.
                if (sprites == null || get == null || !sprites.IsStatic || get.ReturnType != typeof(Sprite) || !get.IsStatic) return;
                var dict = sprites.GetValue(null) as System.Collections.IDictionary;
                if (dict == null) return;
                var names = new List<string>();
                foreach (var k in dict.Keys) if (k is string s) names.Add(s);
                // Ordinal sorting gives an order that depends on neither dictionary enumeration
                // nor culture, so a given index always shows the same icon.
                names.Sort(StringComparer.Ordinal);
                var result = new List<Sprite>(names.Count);
                foreach (var n in names)
                {
                    // Names for which Get returns null are dropped, so the list can be shorter
                    // than the dictionary.
                    var s = (Sprite)get.Invoke(null, new object[] { n });
                    if (s != null) result.Add(s);
                }
                _samples = result;
            }
            catch (Exception e)
            {
                _samples = null;
                Plugin.Log.LogInfo("ValHUD: TalentTree's icons can't be read for the Talent Effects preview (" + e.GetType().Name + "); it uses ValHUD's own icon.");
            }
        }

        public static void Apply(Harmony harmony)
        {
            if (!TalentTreePoints.Installed) return;
            try
            {
                var m = AccessTools.Method(typeof(SEMan), nameof(SEMan.GetHUDStatusEffects), new[] { typeof(List<StatusEffect>) });
                if (m == null)
                {
                    Plugin.Log.LogInfo("ValHUD: SEMan.GetHUDStatusEffects was not found (the game changed); TalentTree's effects stay in the game's own status list.");
                    return;
                }
                harmony.Patch(m, postfix: new HarmonyMethod(typeof(TalentBuffs), nameof(Postfix)));
            }
            catch (Exception e)
            {
                Plugin.Log.LogInfo("ValHUD: could not take TalentTree's effects out of the game's status list (" + e.GetType().Name + "); they stay there.");
            }
        }

        private static void Postfix(List<StatusEffect> effects)
        {
            if (!Hiding || effects == null || effects.Count == 0) return;
            try
            {
                // Goes backwards so that RemoveAt does not shift an entry not yet checked into the
                // current index and skip it.
                for (int i = effects.Count - 1; i >= 0; i--)
                    if (IsTalentEffect(effects[i])) effects.RemoveAt(i);
            }
            catch { Hiding = false; }    // the game's own status row resumes
        }
    }
}
