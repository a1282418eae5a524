// Stand-in for BepInEx's plug-in base, attributes, paths and Chainloader (BepInEx), only what the plug-in calls plus the loader.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public partial class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID; this.Name = Name;
            this.Version = System.Version.TryParse(Version, out var v) ? v : new Version(0, 0);
        }
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    // The stand-in loader starts only the plug-ins it is given, so the dependencies are not read.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public partial class BepInDependency : Attribute
    {
        [Flags] public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) { }
    }

    public partial class PluginInfo
    {
        public BepInPlugin Metadata { get; set; }
    }

    public static partial class Paths
    {
        public static string ConfigPath { get; set; } = Path.Combine(Environment.CurrentDirectory, "BepInEx", "config");
    }

    public abstract partial class BaseUnityPlugin : MonoBehaviour
    {
        // Created on first use from the [BepInPlugin] attribute, so they exist before (and in) Awake.
        private ManualLogSource _logger;
        private ConfigFile _config;
        public BepInPlugin Metadata => GetType().GetCustomAttribute<BepInPlugin>()
            ?? throw new InvalidOperationException($"{GetType()} has no [BepInPlugin]");
        public ManualLogSource Logger => _logger ??= new ManualLogSource(Metadata.Name);
        public ConfigFile Config => _config ??= new ConfigFile(Path.Combine(Paths.ConfigPath, Metadata.GUID + ".cfg"), false, Metadata);
    }
}

namespace BepInEx.Bootstrap
{
    public static partial class Chainloader
    {
        /// GUID -> plug-in; tests may add other GUIDs before Start and Clear() it for a new run.
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        /// Stand-in only: loads the given plug-in types the way BepInEx does, each Awake runs inside AddComponent.
        public static void Start(string configFolder, params Type[] pluginTypes)
        {
            Paths.ConfigPath = configFolder;
            Directory.CreateDirectory(configFolder);
            var manager = new GameObject("BepInEx_Manager");
            foreach (Type type in pluginTypes)
            {
                BepInPlugin meta = type.GetCustomAttribute<BepInPlugin>()
                    ?? throw new ArgumentException($"{type} has no [BepInPlugin]");
                PluginInfos[meta.GUID] = new PluginInfo { Metadata = meta };
                manager.AddComponent(type);
            }
        }
    }
}
