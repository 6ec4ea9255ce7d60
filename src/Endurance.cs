using System;
using System.Reflection;
using System.Reflection.Emit;

namespace ValHUD
{
    /// Optional bridge to the Path of Valheiman passive tree: its "Endurance"
    /// is a health floor you may not cross. ValHUD draws a layer over your bar
    /// for the headroom you still have (health above the floor).
    ///
    /// This is the one place ValHUD reaches into another mod's code. It does it
    /// defensively: if PoV isn't installed, or its API changes, ValHUD says so
    /// in the log and the layer simply never draws. Nothing else degrades.
    internal static class Endurance
    {
        private const string TypeName = "PassiveTree.Endurance, PathOfValheiman";

        private static bool _probed;
        private static bool _failed;
        private static Func<float> _threshold;
        private static Func<bool> _active;  // null unless PoV exposes it

        /// True once the probe found a usable reader and no read has failed since.
        /// One failure disables it for the session.
        public static bool Available
        {
            get
            {
                if (!_probed) Probe();
                return _threshold != null && !_failed;
            }
        }

        /// Current endurance threshold and whether it's active, or false if
        /// unavailable (PoV not installed, or its API unrecognised).
        public static bool TryRead(out float threshold, out bool? active)
        {
            threshold = 0f;
            active = null;
            if (!Available) return false;

            try
            {
                threshold = _threshold();
                if (_active != null && threshold > 0f) active = _active();
            }
            catch (Exception ex)
            {
                _failed = true;  // stop calling it; Available goes false from here on
                threshold = 0f;
                active = null;
                Plugin.Log.LogWarning("ValHUD: reading Path of Valheiman's Endurance failed ("
                    + ex.GetType().Name + ": " + ex.Message
                    + "); the Endurance layer is not shown until the game restarts.");
                return false;
            }

            // NaN, Infinity or a negative value would break the layer's arithmetic.
            if (float.IsNaN(threshold) || float.IsInfinity(threshold) || threshold < 0f)
            {
                threshold = 0f;
            }

            LogThreshold(threshold);
            return true;
        }

        private static int _loggedThreshold = -1;

        private static void LogThreshold(float threshold)
        {
            int whole = (int)Math.Round(threshold);
            if (whole == _loggedThreshold) return;
            _loggedThreshold = whole;
            // Only when the whole-number value changes, not on every read.
            Plugin.Log.LogInfo(whole > 0
                ? $"ValHUD: endurance threshold is now {whole}."
                : "ValHUD: no endurance threshold right now (it is 0).");
        }

        private static void Probe()
        {
            _probed = true;

            Type t;
            try
            {
                t = Type.GetType(TypeName, throwOnError: false);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogInfo("ValHUD: Path of Valheiman's Endurance can't be looked up ("
                                   + ex.Message + "); it won't be shown.");
                return;
            }
            if (t == null)
            {
                Plugin.Log.LogInfo("ValHUD: Path of Valheiman not found; no Endurance layer to show.");
                return;
            }

            // PoV's accessor: PassiveTree.Endurance.S.Threshold. Resolve the
            // accessor property and the Threshold extension generically, then
            // compile a direct call, so we never reference PoV at compile time
            // and never invoke per frame.
            MethodInfo getS = t.GetMethod("get_S",
                BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic,
                null, Type.EmptyTypes, null);

            MethodInfo thresholdExt = null;
            if (getS != null && !getS.ReturnType.IsValueType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Public | BindingFlags.Static))
                {
                    if (m.Name != "Threshold" || m.ReturnType != typeof(float)) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 1 && ps[0].ParameterType == getS.ReturnType)
                    {
                        thresholdExt = m;
                        break;
                    }
                }
            }

            if (getS == null || thresholdExt == null)
            {
                Plugin.Log.LogWarning("ValHUD: Path of Valheiman is installed, but its Endurance is "
                    + "not where ValHUD expects it (PassiveTree.Endurance.S / Threshold); a newer "
                    + "version may have changed it. The Endurance layer won't be shown.");
                return;
            }

            try
            {
                DynamicMethod dm = new DynamicMethod("ValHUD_ReadEndurance", typeof(float),
                    Type.EmptyTypes, typeof(Endurance).Module, skipVisibility: true);
                ILGenerator il = dm.GetILGenerator();
                il.Emit(OpCodes.Call, getS);
                il.Emit(OpCodes.Call, thresholdExt);
                il.Emit(OpCodes.Ret);
                Func<float> f = (Func<float>)dm.CreateDelegate(typeof(Func<float>));
                f();   // prove it call-compatible now, not on the first frame
                _threshold = f;
                _active = ActiveReader(t, getS);

                Plugin.Log.LogInfo("ValHUD: Path of Valheiman found; its Endurance will be shown on the health bar.");
            }
            catch (Exception ex)
            {
                _threshold = null;
                _active = null;
                Plugin.Log.LogWarning("ValHUD: Path of Valheiman's Endurance can't be read ("
                    + ex.GetType().Name + ": " + ex.Message + "); it won't be shown.");
            }
        }

        /// When PoV exposes Active(player, endurance), ask it whether the floor is
        /// active for the local player rather than redoing its bookkeeping.
        /// Returns null when that method isn't there or can't be called.
        private static Func<bool> ActiveReader(Type t, MethodInfo getS)
        {
            try
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Public | BindingFlags.Static))
                {
                    if (m.Name != "Active" || m.ReturnType != typeof(bool)) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length != 2 || ps[1].ParameterType != getS.ReturnType) continue;
                    if (!ps[0].ParameterType.IsAssignableFrom(typeof(Player))) continue;

                    FieldInfo lp = typeof(Player).GetField("m_localPlayer",
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                    if (lp == null) return null;

                    DynamicMethod dm = new DynamicMethod("ValHUD_ReadEnduranceActive", typeof(bool),
                        Type.EmptyTypes, typeof(Endurance).Module, skipVisibility: true);
                    ILGenerator il = dm.GetILGenerator();
                    il.Emit(OpCodes.Ldsfld, lp);
                    il.Emit(OpCodes.Call, getS);
                    il.Emit(OpCodes.Call, m);
                    il.Emit(OpCodes.Ret);
                    Func<bool> f = (Func<bool>)dm.CreateDelegate(typeof(Func<bool>));
                    f();
                    return f;
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogInfo("ValHUD: Path of Valheiman's Endurance.Active isn't usable ("
                    + ex.GetType().Name + "); health is compared with the threshold instead.");
            }
            return null;
        }
    }
}
