// Stand-in for BepInEx's Chainloader (finds, orders and starts plug-ins), written for this project;
// not the real loader.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        private static readonly ManualLogSource Log = new ManualLogSource("BepInEx");
        private static GameObject _manager;

        /// <summary>Loaded plug-ins by GUID.</summary>
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        /// <summary>The GameObject every plug-in component sits on (made again if it was destroyed).</summary>
        public static GameObject ManagerObject
        {
            get
            {
                if (_manager == null) // also true once the stand-in engine destroyed it
                {
                    _manager = new GameObject("BepInEx_Manager");
                    UnityEngine.Object.DontDestroyOnLoad(_manager);
                }
                return _manager;
            }
        }

        /// <summary>
        /// Loads every plug-in in the .dll files under the folder (subfolders too). A dll whose
        /// assembly the host already has (UnityEngine, BepInEx, the game, Harmony, or a plug-in the host
        /// references) is not loaded again; the host's copy is searched instead. Plug-ins load after
        /// their dependencies; one with a missing hard dependency, a GUID already loaded, or a failing
        /// constructor is skipped with a warning. Returns the plug-ins started by this call.
        /// </summary>
        public static List<PluginInfo> Start(string pluginsFolder)
        {
            var found = new List<Type>();
            if (!Directory.Exists(pluginsFolder))
            {
                Log.LogWarning("No plug-ins folder at " + pluginsFolder);
                return new List<PluginInfo>();
            }
            foreach (string dll in Directory.GetFiles(pluginsFolder, "*.dll", SearchOption.AllDirectories).OrderBy(p => p, StringComparer.Ordinal))
            {
                Assembly asm = LoadAssembly(dll);
                if (asm != null) found.AddRange(PluginTypes(asm));
            }
            return LoadTypes(found.Distinct(), false);
        }

        /// <summary>Starts one plug-in type the host already has (dependencies must be loaded first;
        /// a missing hard one throws). A type already loaded returns its instance.</summary>
        public static BaseUnityPlugin Load(Type pluginType)
        {
            if (pluginType == null) throw new ArgumentNullException(nameof(pluginType));
            if (!typeof(BaseUnityPlugin).IsAssignableFrom(pluginType) || pluginType.IsAbstract)
                throw new ArgumentException(pluginType.FullName + " is not a plug-in class (a non-abstract BaseUnityPlugin).");
            var meta = pluginType.GetCustomAttribute<BepInPlugin>(false)
                ?? throw new ArgumentException(pluginType.FullName + " has no [BepInPlugin] attribute.");
            if (PluginInfos.TryGetValue(meta.GUID, out PluginInfo had) && had.Instance != null && had.Instance.GetType() == pluginType)
                return had.Instance;
            var started = LoadTypes(new[] { pluginType }, true);
            return started[0].Instance;
        }

        /// <summary>Forgets every plug-in, destroys ManagerObject and empties ConfigFile.All (for a fresh test).</summary>
        public static void Reset()
        {
            PluginInfos.Clear();
            if (_manager != null) UnityEngine.Object.DestroyImmediate(_manager);
            _manager = null;
            ConfigFile.ForgetAll();
        }

        private static Assembly LoadAssembly(string path)
        {
            try
            {
                string name = AssemblyName.GetAssemblyName(path).Name;
                Assembly loaded = AppDomain.CurrentDomain.GetAssemblies()
                    .FirstOrDefault(a => string.Equals(a.GetName().Name, name, StringComparison.OrdinalIgnoreCase));
                if (loaded != null) return loaded;
                // One the host ships with (listed in its deps.json) comes from the host, not from the folder.
                string tpa = AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES") as string ?? "";
                if (tpa.Split(Path.PathSeparator).Any(p => string.Equals(Path.GetFileNameWithoutExtension(p), name, StringComparison.OrdinalIgnoreCase)))
                    return Assembly.Load(new AssemblyName(name));
                return Assembly.LoadFrom(path);
            }
            catch (Exception e) when (e is BadImageFormatException || e is FileLoadException || e is IOException)
            {
                Log.LogDebug($"Skipped {path}: {e.Message}");
                return null;
            }
        }

        private static IEnumerable<Type> PluginTypes(Assembly asm)
        {
            Type[] types;
            try { types = asm.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            catch (Exception e) { Log.LogWarning($"Skipped {asm.GetName().Name}: its types cannot be read ({e.Message})."); return Array.Empty<Type>(); }
            return types.Where(t => t.IsClass && !t.IsAbstract && typeof(BaseUnityPlugin).IsAssignableFrom(t)
                                    && t.GetCustomAttribute<BepInPlugin>(false) != null);
        }

        // Orders the types so that dependencies come first, then starts them one by one.
        private static List<PluginInfo> LoadTypes(IEnumerable<Type> types, bool strict)
        {
            var byGuid = new SortedDictionary<string, (Type type, PluginInfo info)>(StringComparer.Ordinal);
            foreach (Type t in types)
            {
                PluginInfo info = PluginInfo.For(t);
                string guid = info.Metadata.GUID;
                if (PluginInfos.ContainsKey(guid) || byGuid.ContainsKey(guid))
                {
                    Fail(strict, $"Skipped {t.FullName}: a plug-in with GUID {guid} is already loaded.");
                    continue;
                }
                byGuid[guid] = (t, info);
            }

            // Depth-first: each plug-in after the ones it depends on (hard or soft) among these types.
            var order = new List<string>();
            var state = new Dictionary<string, bool>(); // false: being visited, true: done
            void Visit(string guid)
            {
                if (state.ContainsKey(guid)) return; // done, or a cycle (then the hard-dependency check below skips it)
                state[guid] = false;
                foreach (BepInDependency d in byGuid[guid].info.Dependencies)
                    if (byGuid.ContainsKey(d.DependencyGUID)) Visit(d.DependencyGUID);
                state[guid] = true;
                order.Add(guid);
            }
            foreach (string guid in byGuid.Keys) Visit(guid);

            var started = new List<PluginInfo>();
            foreach (string guid in order)
            {
                var (type, info) = byGuid[guid];
                string missing = info.Dependencies.Where(d => d.IsHard && !PluginInfos.ContainsKey(d.DependencyGUID))
                    .Select(d => d.DependencyGUID).FirstOrDefault();
                if (missing != null)
                {
                    Fail(strict, $"Skipped {info.Metadata.Name} ({guid}): it needs the plug-in {missing}, which is not loaded.");
                    continue;
                }
                PluginInfos[guid] = info;
                try
                {
                    info.Instance = (BaseUnityPlugin)ManagerObject.AddComponent(type); // Awake runs in here
                }
                catch (Exception e)
                {
                    PluginInfos.Remove(guid);
                    Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                    Fail(strict, $"Skipped {info.Metadata.Name} ({guid}): it could not be created ({inner}).");
                    continue;
                }
                Log.LogInfo($"Loaded {info.Metadata.Name} {info.Metadata.Version}");
                started.Add(info);
            }
            return started;
        }

        private static void Fail(bool strict, string message)
        {
            if (strict) throw new InvalidOperationException(message);
            Log.LogWarning(message);
        }
    }
}
