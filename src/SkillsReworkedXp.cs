/*
 * Reads another mod's character Level and XP through reflection, and lets ValHUD hide that mod's
 * own Level XP bar. The first read of Available runs Probe once. Probe checks Installed, finds the
 * calculator and plugin types in the loaded assemblies, checks each member's signature and binds
 * the members to typed delegates, then runs ProbePoints for the optional attribute-point reader.
 * TryRead and TryReadPoints call only those delegates, and a throw from either sets its own
 * failure flag, which keeps the matching Available property false. HideOriginal works apart from
 * the probe: it finds the other mod's bar under the Hud and zeroes its scale, remembering the old
 * scale so it can be restored.
 */
using System;
using System.Reflection;
using BepInEx.Bootstrap;
using UnityEngine;

namespace ValHUD
{
    /*
     * Reads SkillsReworked's character Level and XP, so the XP bar can show both.
     *
     * Everything is taken from the static "LevelXpCalculator" class's
     * "GetCurrentLevelFraction(Skills.Skill)" (the part of a Level already gained, from 0 to 1),
     * "GetRequirementForLevel(int)" (the XP needed for the next Level) and
     * "GetPlayerLevel(Player)", with the skill named by the plugin's "LevelSkillType".
     *
     * SkillsReworked's own Level XP bar can be hidden while ValHUD's own bar takes over.
     *
     * Reflection throughout; the bar hides itself while the value can't be read.
     */
    internal static class SkillsReworkedXp
    {
        /// <summary>
        /// Key looked up in BepInEx's loaded-plugin table to decide Installed.
        /// </summary>
        public const string Guid = "PrileVio.SkillsReworked";

        /// <summary>
        /// Full type names that FindType looks up in every loaded assembly; if a name no longer
        /// matches, Probe logs a warning and binds nothing instead of throwing.
        /// </summary>
        private const string CalculatorType = "SkillsReworked.Systems.Progression.LevelXpCalculator";
        private const string PluginType = "SkillsReworked.Bootstrap.SkillsReworkedPlugin";
        private const string PointsType = "SkillsReworked.Systems.Attributes.AttributePointService";
        /// <summary>
        /// Child object name FindOriginal looks for under the Hud.
        /// </summary>
        private const string OriginalBarName = "SkillsReworked_LevelXpBar";

        /// <summary>
        /// Null until first asked; Installed caches the answer, so the not-installed message is
        /// logged at most once.
        /// </summary>
        private static bool? _installed;
        /// <summary>
        /// Set at the start of Probe, so a probe that fails or returns early is not retried;
        /// _failed is set by TryRead on a throw and is never cleared in this class.
        /// </summary>
        private static bool _probed;
        private static bool _failed;
        /// <summary>
        /// _level is bound last and Probe's catch clears it, so a non-null _level means every other
        /// Level delegate is bound too, which is why Available tests only _level.
        /// </summary>
        private static Func<Skills.SkillType> _levelType;
        private static Func<Skills, Skills.SkillType, Skills.Skill> _getSkill;
        private static Func<Player, int> _level;
        private static Func<Skills.Skill, float> _fraction;
        private static Func<int, float> _requirement;

        /// <summary>
        /// Bound by ProbePoints only after all Level delegates succeed, so the points reader
        /// depends on the Level probe.
        /// </summary>
        private static Func<Player, int> _points;
        private static bool _pointsFailed;    // couldn't read it at least once

        public static bool Installed
        {
            get
            {
                if (_installed != null) return _installed.Value;
                // A throw from the plugin table counts as not installed, so no exception reaches
                // HUD code.
                try { _installed = Chainloader.PluginInfos.ContainsKey(Guid); } catch { _installed = false; }
                if (!_installed.Value) Plugin.Log?.LogInfo("ValHUD: SkillsReworked is not installed; no XP bar.");
                return _installed.Value;
            }
        }

        public static bool Available
        {
            get
            {
                // The first read starts the probe; later reads only check fields.
                if (!_probed) Probe();
                return _level != null && !_failed;
            }
        }

        /// <summary>
        /// SkillsReworked's Level, and the XP the character has "so far": the
        /// fraction of the way to the next Level times what the next Level needs.
        /// False if it can't be read (not installed / SkillsReworked changed).
        /// </summary>
        public static bool TryRead(Player player, out XpReading r)
        {
            // The out value is reset first, so every false return leaves a default reading.
            r = default(XpReading);
            if (player == null || !Available) return false;
            try
            {
                var skills = player.GetSkills();
                if (skills == null) return false;
                // A null Skills or Skill returns false without setting _failed, so the next call
                // tries again.
                var skill = _getSkill(skills, _levelType());
                if (skill == null) return false;

                int level = _level(player);
                float fraction = _fraction(skill);       // the fraction itself can be NaN on a weird accumulator
                float needed = _requirement(level);
                // Values that are not finite are replaced before use so the bar never gets NaN or
                // infinity; a negative requirement counts as 0, which makes Xp 0.
                if (float.IsNaN(fraction) || float.IsInfinity(fraction)) fraction = 0f;
                if (float.IsNaN(needed) || float.IsInfinity(needed) || needed < 0f) needed = 0f;
                // Clamped only after the NaN check, because Mathf.Clamp01 passes NaN through
                // unchanged.
                fraction = Mathf.Clamp01(fraction);
                r.Level = level;
                r.Fraction = fraction;
                r.Needed = needed;
                // Worked example: a fraction of 0.25 with needed 400 gives Xp 100; a fraction of
                // 1.3 is first clamped to 1, so Xp equals needed.
                r.Xp = fraction * needed;
                return true;
            }
            catch (Exception e)
            {
                // After one throw, reading stays off for the session, because Available checks
                // _failed and nothing resets it.
                _failed = true;
                Plugin.Log.LogWarning("ValHUD: reading SkillsReworked's Level failed (" + e.GetType().Name + ": " + e.Message + "); the XP bar is not updated until the game restarts.");
                return false;
            }
        }


        public static bool PointsAvailable
        {
            get
            {
                // False whenever the Level reading is unavailable, even if the points delegate is
                // bound.
                return Available && _points != null && !_pointsFailed;
            }
        }

        /// <summary>SkillsReworked's "available attribute points". False if it can't be read.</summary>
        public static bool TryReadPoints(Player player, out int points)
        {
            points = 0;
            if (player == null || !PointsAvailable) return false;
            try
            {
                // A negative count from the other mod is shown as 0; for example, -2 becomes 0 and
                // 4 stays 4.
                points = Math.Max(0, _points(player));
                return true;
            }
            catch (Exception e)
            {
                _pointsFailed = true;
                Plugin.Log.LogWarning("ValHUD: reading SkillsReworked's unspent points failed (" + e.GetType().Name + ": " + e.Message + "); the level-up icon stays hidden until the game restarts.");
                return false;
            }
        }

        /// <summary>
        /// SkillsReworked's own "unspent attribute points", so the XP bar's level-up icon appears
        /// when it has some to spend. AttributePointService (public static int GetAvailablePoints(Player)).
        /// </summary>
        private static void ProbePoints()
        {
            try
            {
                var service = FindType(PointsType);
                if (service != null)
                {
                    // Overloads are checked by hand (name, int return, one parameter that accepts
                    // a Player) because a lookup by name alone would throw when several overloads
                    // exist.
                    foreach (var m in service.GetMethods(BindingFlags.Public | BindingFlags.Static))
                    {
                        if (m.Name != "GetAvailablePoints" || m.ReturnType != typeof(int)) continue;
                        var ps = m.GetParameters();
                        if (ps.Length != 1 || !ps[0].ParameterType.IsAssignableFrom(typeof(Player))) continue;
                        // Binding to Func<Player, int> also works when the parameter is a base
                        // type of Player, because a delegate's parameter may be more derived than
                        // the method's.
                        _points = (Func<Player, int>)Delegate.CreateDelegate(typeof(Func<Player, int>), m);
                        return;
                    }
                }
                // Reached when the type or a matching method is missing; _points stays null, so
                // PointsAvailable is false.
                Plugin.Log.LogInfo("ValHUD: SkillsReworked's unspent attribute points were not found; the level-up icon won't be shown.");
            }
            catch (Exception e)
            {
                _points = null;
                Plugin.Log.LogInfo("ValHUD: SkillsReworked's unspent attribute points can't be read (" + e.GetType().Name + "); the level-up icon won't be shown.");
            }
        }

        /// <summary>
        /// Resolve "LevelXpCalculator.GetCurrentLevelFraction(Skills.Skill) : float",
        /// "GetRequirementForLevel(int) : float", "GetPlayerLevel(Player) : int",
        /// "SkillsReworkedPlugin.LevelSkillType" and "Skills.GetSkill(Skills.SkillType)".
        /// </summary>
        private static void Probe()
        {
            // Set before anything can fail, so an early return or a throw still counts as probed
            // and the probe is not repeated every frame.
            _probed = true;
            if (!Installed) return;
            try
            {
                var calculator = FindType(CalculatorType);
                var plugin = FindType(PluginType);
                if (calculator == null || plugin == null) { NotWhereExpected("its classes were not found"); return; }

                // GetGetMethod(true) also returns a non-public getter, and the flags accept a
                // non-public static property as well.
                var typeGetter = plugin.GetProperty("LevelSkillType", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)?.GetGetMethod(true);
                // These lookups need the exact parameter type, so any change to the parameter list
                // returns null and fails the check below.
                var fraction = calculator.GetMethod("GetCurrentLevelFraction", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(Skills.Skill) }, null);
                var requirement = calculator.GetMethod("GetRequirementForLevel", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(int) }, null);
                MethodInfo levelOf = null;
                foreach (var m in calculator.GetMethods(BindingFlags.Public | BindingFlags.Static))
                {
                    if (m.Name != "GetPlayerLevel" || m.ReturnType != typeof(int)) continue;
                    var ps = m.GetParameters();
                    if (ps.Length == 1 && ps[0].ParameterType.IsAssignableFrom(typeof(Player))) { levelOf = m; break; }
                }
                // The game's own Skills.GetSkill, later bound as an open instance delegate whose
                // first argument is the Skills object.
                var getSkill = typeof(Skills).GetMethod("GetSkill", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(Skills.SkillType) }, null);
                // Every member and its return type is checked before any delegate is created, so a
                // partial match binds nothing; GetPlayerLevel's int return was already checked in
                // the loop.
                if (typeGetter == null || typeGetter.ReturnType != typeof(Skills.SkillType)
                    || fraction == null || fraction.ReturnType != typeof(float)
                    || requirement == null || requirement.ReturnType != typeof(float)
                    || levelOf == null || getSkill == null || getSkill.ReturnType != typeof(Skills.Skill))
                { NotWhereExpected("LevelXpCalculator / LevelSkillType are not as expected"); return; }

                _levelType = (Func<Skills.SkillType>)Delegate.CreateDelegate(typeof(Func<Skills.SkillType>), typeGetter);
                _getSkill = (Func<Skills, Skills.SkillType, Skills.Skill>)Delegate.CreateDelegate(typeof(Func<Skills, Skills.SkillType, Skills.Skill>), getSkill);
                _fraction = (Func<Skills.Skill, float>)Delegate.CreateDelegate(typeof(Func<Skills.Skill, float>), fraction);
                _requirement = (Func<int, float>)Delegate.CreateDelegate(typeof(Func<int, float>), requirement);
                _level = (Func<Player, int>)Delegate.CreateDelegate(typeof(Func<Player, int>), levelOf);
                Plugin.Log.LogInfo("ValHUD: SkillsReworked found; its Level and XP will be shown in the XP bar.");
                ProbePoints();
            }
            catch (Exception e)
            {
                // Available tests only _level, so clearing it is enough to turn TryRead off even
                // if other delegates were already bound.
                _level = null;
                Plugin.Log.LogWarning("ValHUD: SkillsReworked's Level can't be read (" + e.GetType().Name + ": " + e.Message + "); the XP bar won't be shown.");
            }
        }

        private static void NotWhereExpected(string what)
        {
            Plugin.Log.LogWarning("ValHUD: SkillsReworked is installed, but ValHUD can't read its Level ("
                + what + "); a newer version may have changed it. The XP bar won't be shown.");
        }

        /// <summary>
        /// Returns the first match in load order; an assembly whose GetType throws is skipped.
        /// </summary>
        private static Type FindType(string fullName)
        {
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = null;
                try { t = a.GetType(fullName, false); } catch { }
                if (t != null) return t;
            }
            return null;
        }

        /* ---- the original Level XP bar ---- */

        private static Transform _original;
        private static bool _hidden;
        private static Vector3 _originalScale;
        private static float _nextLookup;

        /// <summary>
        /// Safe to call every frame: hide=true re-zeroes the scale whenever it is not zero, and
        /// hide=false restores the saved scale only once.
        /// </summary>
        public static void HideOriginal(Hud hud, bool hide)
        {
            if (!Installed || hud == null) return;      // nothing to hide without the mod
            try
            {
                // A destroyed bar compares equal to null under Unity's equality, so this branch
                // also handles a bar that was removed or rebuilt.
                if (_original == null)
                {
                    _hidden = false;                    // the bar is gone; look it up again
                    // Lookups are limited to one per second of unscaled time, so a missing bar
                    // costs at most one hierarchy search a second, even while the game is paused.
                    if (!hide || Time.unscaledTime < _nextLookup) return;
                    _nextLookup = Time.unscaledTime + 1f;
                    _original = FindOriginal(hud);
                    if (_original == null) return;      // not built yet
                }

                if (hide)
                {
                    // The scale is saved only on the first hide; a later save would record zero,
                    // and restoring would then leave the bar hidden.
                    if (!_hidden) { _originalScale = _original.localScale; _hidden = true; }
                    if (_original.localScale != Vector3.zero) _original.localScale = Vector3.zero;
                }
                else if (_hidden)
                {
                    _original.localScale = _originalScale;
                    _hidden = false;
                }
            }
            catch { /* the bar just stays visible */ }
        }

        private static Transform FindOriginal(Hud hud)
        {
            Transform t = null;

            // sibling of Valheim's health bar under the same parent

            if (hud.m_healthBarRoot != null && hud.m_healthBarRoot.parent != null)
                t = hud.m_healthBarRoot.parent.Find(OriginalBarName);

            // Falls back to a direct child of the Hud's root object when the health-bar route
            // finds nothing.
            if (t == null && hud.m_rootObject != null)
                t = hud.m_rootObject.transform.Find(OriginalBarName);

            return t;
        }
    }
}
