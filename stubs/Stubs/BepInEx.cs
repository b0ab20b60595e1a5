/*
 * Stand-in for the BepInEx mod loader: the plug-in attributes, BaseUnityPlugin with its Logger,
 * Paths.ConfigPath, log sources with listeners, and the Chainloader that finds the [BepInPlugin]
 * classes in the loaded plug-in assemblies and adds each, dependencies first, to the manager
 * game object, so that its Awake runs. At its end, the one member of the loader's own fork of
 * Harmony that the plug-in calls, UnpatchSelf.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = new Version(Version);
        }

        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        [Flags]
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = Logging.Logger.CreateLogSource(metadata?.Name ?? GetType().Name);
        }

        protected ManualLogSource Logger { get; }
    }

    public static class Paths
    {
        /// <summary>
        /// The folder of the configuration files; the host sets it under its own root.
        /// </summary>
        public static string ConfigPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "BepInEx", "config");
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static GameObject ManagerObject { get; private set; }

        public static IEnumerable<Assembly> LoadFolder(string folder) =>
            Directory.Exists(folder) ? Directory.GetFiles(folder, "*.dll").OrderBy(p => p).Select(Assembly.LoadFrom).ToArray() : Array.Empty<Assembly>();

        /// <summary>
        /// Adds every plug-in class of the assemblies to one manager object, each after the
        /// plug-ins it depends on.
        /// </summary>
        public static void Start(IEnumerable<Assembly> assemblies)
        {
            var plugins = assemblies.SelectMany(a => a.GetTypes())
                .Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract && t.GetCustomAttribute<BepInPlugin>() != null)
                .ToDictionary(t => t.GetCustomAttribute<BepInPlugin>().GUID);
            var log = Logging.Logger.CreateLogSource("BepInEx");
            ManagerObject = new GameObject("BepInEx_Manager");
            var visited = new HashSet<string>();
            void Load(string guid)
            {
                if (!visited.Add(guid)) return;
                Type type = plugins[guid];
                foreach (BepInDependency dependency in type.GetCustomAttributes<BepInDependency>())
                    if (plugins.ContainsKey(dependency.DependencyGUID)) Load(dependency.DependencyGUID);
                BepInPlugin metadata = type.GetCustomAttribute<BepInPlugin>();
                log.LogInfo($"Loading [{metadata.Name} {metadata.Version}]");
                ManagerObject.AddComponent(type);
            }
            foreach (string guid in plugins.Keys.OrderBy(g => g)) Load(guid);
            log.LogInfo("Chainloader startup complete");
        }
    }
}

namespace BepInEx.Logging
{
    [Flags]
    public enum LogLevel { None = 0, Fatal = 1, Error = 2, Warning = 4, Message = 8, Info = 16, Debug = 32, All = 63 }

    public sealed class LogEventArgs : EventArgs
    {
        public LogEventArgs(object data, LogLevel level, ManualLogSource source) { Data = data; Level = level; Source = source; }
        public object Data { get; }
        public LogLevel Level { get; }
        public ManualLogSource Source { get; }
        public override string ToString() => $"[{Level,-7}:{Source.SourceName,10}] {Data}";
    }

    public interface ILogListener : IDisposable
    {
        void LogEvent(object sender, LogEventArgs eventArgs);
    }

    public sealed class ManualLogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        public string SourceName { get; }
        public void Log(LogLevel level, object data) { foreach (ILogListener listener in Logger.Listeners.ToArray()) listener.LogEvent(this, new LogEventArgs(data, level, this)); }
        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogError(object data) => Log(LogLevel.Error, data);
    }

    public static class Logger
    {
        public static List<ILogListener> Listeners { get; } = new List<ILogListener>();
        public static ManualLogSource CreateLogSource(string sourceName) => new ManualLogSource(sourceName);
    }
}

namespace HarmonyLib
{
    /// <summary>
    /// Stand-in for the loader's own fork of Harmony, whose UnpatchSelf removes every patch made
    /// under the instance's id; Lib.Harmony's UnpatchAll(id) does that work.
    /// </summary>
    public static class HarmonyForkExtensions
    {
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
