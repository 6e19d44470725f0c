// Plain stand-in for the BepInEx plugin loader: attributes, a console logger, a read-only config.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    public class BepInPlugin : Attribute
    {
        public readonly string GUID, Name;
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; }
    }

    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency }
        public BepInDependency(string guid, DependencyFlags flags) { }
    }

    public class PluginInfo { public string Location; }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
        public PluginInfo Info { get; }

        protected BaseUnityPlugin()
        {
            var plugin = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new(plugin.Name);
            Config = new(Path.Combine("BepInEx", "config", plugin.GUID + ".cfg"));
            Info = new() { Location = GetType().Assembly.Location };
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        readonly string name;
        public ManualLogSource(string name) => this.name = name;
        public void LogInfo(object data) => Console.WriteLine("[Info   :" + name + "] " + data);
        public void LogError(object data) => Console.WriteLine("[Error  :" + name + "] " + data);
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T> { public T Value { get; set; } }

    public class ConfigFile
    {
        readonly string[] lines;

        /// <summary>
        /// A missing file gives no lines, so every Bind returns its default; real BepInEx also
        /// writes bound entries with their defaults back to the file, which this stub never does.
        /// </summary>
        public ConfigFile(string path) => lines = File.Exists(path) ? File.ReadAllLines(path) : new string[0];

        // The `key = value` line under [section], else the default.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            string current = null;
            foreach (string line in lines.Select(l => l.Trim()))
            {
                string[] pair = line.Split('=');
                if (line.StartsWith("[")) current = line.Trim('[', ']');
                else if (current == section && pair.Length == 2 && pair[0].Trim() == key)
                    return new() { Value = (T)Convert.ChangeType(pair[1].Trim(), typeof(T), CultureInfo.InvariantCulture) };
            }
            return new() { Value = defaultValue };
        }
    }
}
