// Stand-in for BepInEx's plug-in base class, plug-in attributes, PluginInfo and Paths,
// written for this project; not the real loader.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    /// <summary>Marks a plug-in class: its unique GUID, display name and version ("1.2.3").</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            if (string.IsNullOrEmpty(GUID)) throw new ArgumentException("A plug-in needs a GUID.", nameof(GUID));
            this.GUID = GUID;
            this.Name = Name ?? GUID;
            // Text that is not a version (say "1.0-beta") reads as 0.0.0.
            this.Version = System.Version.TryParse(Version, out var v) ? v : new System.Version(0, 0, 0);
        }

        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }

        public override string ToString() => $"{Name} {Version} ({GUID})";
    }

    /// <summary>Another plug-in this one needs (hard: not loaded without it) or can use (soft: loaded first when present).</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class BepInDependency : Attribute
    {
        [Flags]
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID ?? throw new ArgumentNullException(nameof(DependencyGUID));
            this.Flags = Flags;
        }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
        internal bool IsHard => (Flags & DependencyFlags.SoftDependency) == 0;
    }

    /// <summary>What the loader knows of a plug-in. Instance is null until the plug-in's component exists.</summary>
    public class PluginInfo
    {
        internal PluginInfo(BepInPlugin metadata, string location, IEnumerable<BepInDependency> dependencies)
        {
            Metadata = metadata;
            Location = location;
            Dependencies = dependencies?.ToArray() ?? Array.Empty<BepInDependency>();
        }

        internal static PluginInfo For(Type pluginType) => new PluginInfo(
            pluginType.GetCustomAttribute<BepInPlugin>(false)
                ?? throw new InvalidOperationException(pluginType.FullName + " has no [BepInPlugin] attribute."),
            pluginType.Assembly.Location,
            pluginType.GetCustomAttributes<BepInDependency>(false));

        public BepInPlugin Metadata { get; }
        public BaseUnityPlugin Instance { get; internal set; }
        /// <summary>Path of the plug-in's dll ("" for an assembly loaded from memory).</summary>
        public string Location { get; }
        public IEnumerable<BepInDependency> Dependencies { get; }

        public override string ToString() => Metadata.ToString();
    }

    /// <summary>The loader's folders. The host may set them; by default they sit under ./BepInEx.</summary>
    public static class Paths
    {
        private static string _root, _config, _plugins;

        public static string BepInExRootPath
        {
            get => _root ?? Path.Combine(Directory.GetCurrentDirectory(), "BepInEx");
            set => _root = value == null ? null : Path.GetFullPath(value);
        }
        /// <summary>Defaults to BepInExRootPath/config.</summary>
        public static string ConfigPath
        {
            get => _config ?? Path.Combine(BepInExRootPath, "config");
            set => _config = value == null ? null : Path.GetFullPath(value);
        }
        /// <summary>Defaults to BepInExRootPath/plugins.</summary>
        public static string PluginPath
        {
            get => _plugins ?? Path.Combine(BepInExRootPath, "plugins");
            set => _plugins = value == null ? null : Path.GetFullPath(value);
        }
    }

    /// <summary>
    /// Base class of a plug-in. Its constructor reads the class's [BepInPlugin] and sets up Info,
    /// Config (BepInEx/config/GUID.cfg) and Logger (named after the plug-in).
    /// </summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            Type type = GetType();
            // While the Chainloader loads this type its PluginInfo is already registered, Instance not set yet.
            var meta = type.GetCustomAttribute<BepInPlugin>(false)
                ?? throw new InvalidOperationException(type.FullName + " has no [BepInPlugin] attribute.");
            if (Chainloader.PluginInfos.TryGetValue(meta.GUID, out PluginInfo info) && info.Instance == null && info.Metadata.GUID == meta.GUID
                && info.Location == type.Assembly.Location)
            {
                Info = info;
            }
            else
            {
                Info = PluginInfo.For(type);
                Info.Instance = this;
            }
            Logger = new ManualLogSource(meta.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"), true, meta);
        }

        public PluginInfo Info { get; }
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}
