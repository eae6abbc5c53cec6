// Stand-in for BepInEx, the plug-in loader: the plug-in base class with its Logger (to the console)
// and Config, a config file that persists to BepInEx/config/<GUID>.cfg, and its entries. Not BepInEx.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID, Name, Version;
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; Version = version; }
    }
    public static class Paths { public static string ConfigPath = Path.Combine("BepInEx", "config"); }
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        protected ConfigFile Config { get; }
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        readonly string source;
        public ManualLogSource(string source) { this.source = source; }
        void Log(string level, object m) => Console.WriteLine("[" + level + " : " + source + "] " + m);
        public void LogInfo(object m) => Log("Info", m);
        public void LogWarning(object m) => Log("Warning", m);
        public void LogError(object m) => Log("Error", m);
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        readonly string path;
        readonly Dictionary<string, string> loaded = new Dictionary<string, string>();
        readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();
        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (var l in File.ReadAllLines(path).Select(x => x.Trim()))
            {
                if (l.StartsWith("[")) section = l.Trim('[', ']');
                else if (l.Contains("=") && !l.StartsWith("#")) loaded[section + "." + l.Split('=')[0].Trim()] = l.Substring(l.IndexOf('=') + 1).Trim();
            }
        }
        /// <summary>
        /// Binding the same section and key twice adds a second entry in this stub, whereas BepInEx
        /// returns the entry already bound.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var e = new ConfigEntry<T>(this, section, key, defaultValue, description);
            if (loaded.TryGetValue(section + "." + key, out var s)) e.Text = s;
            entries.Add(e);
            Save();
            return e;
        }
        internal void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            // Each entry is written with only its description as a comment, whereas BepInEx also
            // writes the setting's type and default value.
            File.WriteAllLines(path, entries.GroupBy(e => e.Section).SelectMany(g => new[] { "[" + g.Key + "]" }
                .Concat(g.SelectMany(e => new[] { "# " + e.Description, e.Key + " = " + e.Text, "" }))));
        }
    }
    public abstract class ConfigEntryBase
    {
        public string Section, Key, Description;
        internal abstract string Text { get; set; }
    }
    public class ConfigEntry<T> : ConfigEntryBase
    {
        readonly ConfigFile file;
        T value;
        internal ConfigEntry(ConfigFile file, string section, string key, T def, string description)
        { this.file = file; Section = section; Key = key; value = def; Description = description; }
        public T Value { get => value; set { if (Equals(this.value, value)) return; this.value = value; file.Save(); } }
        static readonly TypeConverter conv = TypeDescriptor.GetConverter(typeof(T));
        internal override string Text
        {
            get => conv.ConvertToInvariantString(value);
            set { try { this.value = (T)conv.ConvertFromInvariantString(value); } catch (Exception) { } }
        }
    }
}
