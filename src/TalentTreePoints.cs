/*
 * Reads the TalentTree mod's spendable talent points by binding a static method from that plugin's
 * own assembly to a delegate. The first read of Available probes once. The probe checks Installed,
 * looks up the service type in the plugin instance's assembly, and picks the GetAvailablePoints
 * overload that takes one Player-compatible argument and returns int. TryRead then calls only that
 * delegate and clamps negatives to zero; on a throw it sets a failure flag that keeps Available
 * false for the rest of the session.
 */
using System;
using System.Reflection;
using BepInEx.Bootstrap;
using UnityEngine;

namespace ValHUD
{
    /*
     * TalentTree's "unspent talent points" for the XP bar's level-up icon.
     *
     * ValHUD reads only the mod's public static
     * "Core.TalentPointBudgetService.GetAvailablePoints(Player)".
     *
     * Reflection throughout.
     */
    internal static class TalentTreePoints
    {
        public const string Guid = "PrileVio.TalentTree";

        private const string ServiceType = "Core.TalentPointBudgetService";

        /// <summary>
        /// Cached after the first check, so the not-installed message is logged at most once.
        /// </summary>
        private static bool? _installed;
        /// <summary>
        /// Set at the start of Probe, so a probe that fails or finds nothing is not retried.
        /// </summary>
        private static bool _probed;
        private static bool _failed;
        private static Func<Player, int> _points;

        public static bool Installed
        {
            get
            {
                if (_installed != null) return _installed.Value;
                try { _installed = Chainloader.PluginInfos.ContainsKey(Guid); } catch { _installed = false; }
                if (!_installed.Value) Plugin.Log?.LogInfo("ValHUD: TalentTree is not installed; no Talent Effects and no talent icon.");
                return _installed.Value;
            }
        }

        /// <summary>True when TalentTree's spendable talent points can be read (installed + found + not read-failed).</summary>
        public static bool Available
        {
            get
            {
                if (!_probed) Probe();
                return _points != null && !_failed;
            }
        }

        /// <summary>TalentTree's unspent talent points. False if it can't be read.</summary>
        public static bool TryRead(Player player, out int points)
        {
            points = 0;
            if (player == null || !Available) return false;
            try
            {
                // Worked example: a reported -3 is shown as 0, while 5 stays 5.
                points = Math.Max(0, _points(player));
                return true;
            }
            catch (Exception e)
            {
                // Nothing in this class clears it, so one throw keeps Available false.
                _failed = true;
                Plugin.Log.LogWarning("ValHUD: reading TalentTree's unspent points failed (" + e.GetType().Name + ": " + e.Message + "); the talent icon stays hidden until the game restarts.");
                return false;
            }
        }

        /// <summary>
        /// Find "Core.TalentPointBudgetService.GetAvailablePoints(Player) : int" (static) in the
        /// plugin's own assembly.
        /// </summary>
        private static void Probe()
        {
            _probed = true;
            if (!Installed) return;
            try
            {
                Type service = null;
                // Only the plugin instance's own assembly is searched, so a type with the same
                // name in another assembly is never bound.
                if (Chainloader.PluginInfos.TryGetValue(Guid, out var info) && info?.Instance != null)
                    service = info.Instance.GetType().Assembly.GetType(ServiceType, false);

                if (service != null)
                {
                    // Overloads are filtered by hand because looking up by name alone would throw
                    // when several overloads exist; the parameter may be Player or any base type
                    // of it.
                    foreach (var m in service.GetMethods(BindingFlags.Public | BindingFlags.Static))
                    {
                        if (m.Name != "GetAvailablePoints" || m.ReturnType != typeof(int)) continue;
                        var ps = m.GetParameters();
                        if (ps.Length != 1 || !ps[0].ParameterType.IsAssignableFrom(typeof(Player))) continue;

                        // Binding to Func<Player, int> accepts a base-type parameter, because a
                        // delegate's parameter may be more derived than the method's.
                        _points = (Func<Player, int>)Delegate.CreateDelegate(typeof(Func<Player, int>), m);
                        Plugin.Log.LogInfo("ValHUD: TalentTree found; its unspent talent points can drive the XP bar's talent icon.");
                        return;
                    }
                }

                Plugin.Log.LogInfo("ValHUD: TalentTree's unspent talent points were not found (a newer version may have changed them); the talent icon won't be shown.");
            }
            catch (Exception e)
            {
                // Whatever threw, the delegate is left null, so Available reports false.
                _points = null;
                Plugin.Log.LogInfo("ValHUD: TalentTree's unspent talent points can't be read (" + e.GetType().Name + "); the talent icon won't be shown.");
            }
        }
    }
}
