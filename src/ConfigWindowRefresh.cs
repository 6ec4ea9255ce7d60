using System;
using System.Reflection;
using BepInEx.Bootstrap;

namespace ValHUD
{
    // Asks BepInEx's ConfigurationManager to rebuild its settings list while
    // its window is open, so that settings whose visibility changed show up.
    // If the manager or its rebuild method cannot be found, or the rebuild
    // fails, it says so once in the log and stops trying; closing and
    // reopening the window shows the current settings then.
    internal static class ConfigWindowRefresh
    {
        private static bool _pending;
        private static bool _failed;
        private static object _manager;
        private static MethodInfo _rebuild;
        private static MemberInfo _displaying;

        public static void Request()
        {
            // After a failure, requests are dropped, so Tick never tries again.
            if (!_failed) _pending = true;
        }

        // Clears a pending request also while no window is open.
        public static void Tick()
        {
            if (!_pending || _failed) return;
            // The request is cleared before the attempt, so a closed window or a failure uses it
            // up. Only a new Request brings another attempt.
            _pending = false;
            try
            {
                // The lookup repeats until it succeeds once. A failed lookup sets _failed, which
                // stops every later Tick.
                if (_manager == null && !Find()) return;
                if (!IsOpen()) return;   // the next window builds its own list
                _rebuild.Invoke(_manager, null);
            }
            catch (Exception e)
            {
                _failed = true;
                // Invoke wraps an exception thrown inside the rebuild in a
                // TargetInvocationException, so the inner message is the one worth logging.
                Plugin.Log.LogInfo("ValHUD: the settings window cannot be refreshed while open (" +
                    (e.InnerException ?? e).Message +
                    "); close and reopen it to see settings that apply again.");
            }
        }

        private static bool Find()
        {
            foreach (BepInEx.PluginInfo info in Chainloader.PluginInfos.Values)
            {
                object instance = info.Instance;
                if (instance == null) continue;
                Type type = instance.GetType();
                // The manager is matched by its full type name through reflection, so no reference
                // to ConfigurationManager is needed at build time.
                if (type.FullName != "ConfigurationManager.ConfigurationManager") continue;
                _rebuild = type.GetMethod("BuildSettingList",
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                // DisplayingWindow is accepted as either a property or a field.
                _displaying = (MemberInfo)type.GetProperty("DisplayingWindow",
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) ??
                    type.GetField("DisplayingWindow", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                // A manager that lacks either member counts as not found.
                if (_rebuild == null || _displaying == null) break;
                _manager = instance;
                return true;
            }
            _failed = true;
            Plugin.Log.LogInfo("ValHUD: could not find the ConfigurationManager's list-rebuild method; close and reopen the settings window to see settings that apply again.");
            return false;
        }

        private static bool IsOpen()
        {
            object value = _displaying is PropertyInfo prop ? prop.GetValue(_manager, null) :
                ((FieldInfo)_displaying).GetValue(_manager);
            // Anything other than a boolean true counts as closed.
            return value is bool b && b;
        }
    }
}
