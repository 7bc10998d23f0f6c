// Stand-in for BepInEx's plugin loading: the attributes, BaseUnityPlugin, and a chainloader that
// loads a plugin class as BepInEx does.
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; }
        public string GUID { get; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) { }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        // as in BepInEx, made from the plugin's own attribute before Awake
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile();
            Logger = new ManualLogSource(info?.Name ?? GetType().Name);
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }

    public class PluginInfo
    {
        public BaseUnityPlugin Instance { get; internal set; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        /// <summary>Loads each [BepInPlugin] class of the assembly onto a GameObject of its own; Awake runs.</summary>
        public static void Load(Assembly assembly)
        {
            foreach (var type in assembly.GetTypes())
            {
                var metadata = type.GetCustomAttribute<BepInPlugin>();
                if (metadata == null || !typeof(BaseUnityPlugin).IsAssignableFrom(type)) continue;
                var info = new PluginInfo();
                PluginInfos[metadata.GUID] = info;
                info.Instance = (BaseUnityPlugin)new GameObject("BepInEx_Manager").AddComponent(type);
            }
        }
    }
}
