/*
 * Stand-in for the BepInEx loader: the plug-in attribute and base class, the log source, the
 * config folder, and the Chainloader that the host uses to load plug-in types.
 */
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
    public sealed class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; Version = new Version(version); }
    }

    public sealed class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
        public string Location { get; internal set; } = "";
        public override string ToString() => $"{Metadata?.Name} {Metadata?.Version}";
    }

    public static class Paths
    {
        /// <summary>The folder of the plug-ins' .cfg files; the host sets it before loading.</summary>
        public static string ConfigPath { get; set; } = Path.Combine("BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var meta = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(meta?.Name ?? GetType().Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, (meta?.GUID ?? GetType().Name) + ".cfg"), false, meta);
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        /// <summary>Host side: puts the plug-in on a kept game object (Awake runs) and lists it.</summary>
        public static BaseUnityPlugin Load(Type pluginType)
        {
            var meta = pluginType.GetCustomAttribute<BepInPlugin>() ?? throw new ArgumentException(pluginType + " has no BepInPlugin");
            var info = new PluginInfo { Metadata = meta, Location = pluginType.Assembly.Location };
            PluginInfos[meta.GUID] = info;
            var host = new GameObject(meta.Name);
            UnityEngine.Object.DontDestroyOnLoad(host);
            info.Instance = (BaseUnityPlugin)host.AddComponent(pluginType);
            return info.Instance;
        }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        void Write(string level, object message) => Console.WriteLine($"[{level,-7}:{SourceName,10}] {message}");
        public void LogInfo(object message) => Write("Info", message);
        public void LogMessage(object message) => Write("Message", message);
        public void LogWarning(object message) => Write("Warning", message);
        public void LogError(object message) => Write("Error", message);
        public void LogDebug(object message) => Write("Debug", message);
    }
}

namespace HarmonyLib
{
    /// <summary>The two HarmonyX calls the mod makes, handed on to Lib.Harmony.</summary>
    public static class HarmonyXExtensions
    {
        public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
