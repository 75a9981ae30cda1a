// Stand-in for BepInEx, the plugin loader: the plugin base class and attribute, its log source and its
// config file (BepInEx/config/<GUID>.cfg under the current directory, "[Section]" and "Key = Value").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// The version argument is dropped in this stub, unlike BepInEx, where it becomes the
        /// attribute's Version property.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; }

        public string GUID { get; }
        public string Name { get; }
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        protected ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        readonly string _source;

        public ManualLogSource(string sourceName) { _source = sourceName; }

        public void LogInfo(object data) { Log("Info", data); }
        public void LogWarning(object data) { Log("Warning", data); }
        public void LogError(object data) { Log("Error", data); }

        /// <summary>
        /// This stub writes straight to standard output, unlike BepInEx, which passes each entry to
        /// its log listeners.
        /// </summary>
        void Log(string level, object data) { Console.WriteLine("[" + level + ":" + _source + "] " + data); }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        readonly string _path;
        readonly Dictionary<(string Section, string Key), string> _values = new Dictionary<(string, string), string>();

        public ConfigFile(string path)
        {
            _path = path;
            if (!File.Exists(path)) return;
            var section = "";
            foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                var eq = line.IndexOf('=');
                if (line.StartsWith("[")) section = line.Trim('[', ']');
                else if (eq > 0 && !line.StartsWith("#")) _values[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
        }

        /// <summary>The value saved in the file, else the default, which is then written.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var value = _values.TryGetValue((section, key), out var saved)
                ? (T)Convert.ChangeType(saved, typeof(T), CultureInfo.InvariantCulture) : defaultValue;
            return new ConfigEntry<T>(this, section, key) { Value = value };
        }

        internal void Save(string section, string key, object value)
        {
            _values[(section, key)] = Convert.ToString(value, CultureInfo.InvariantCulture);
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllLines(_path, _values.GroupBy(v => v.Key.Section)
                .SelectMany(g => new[] { "[" + g.Key + "]" }.Concat(g.Select(v => v.Key.Key + " = " + v.Value)).Append("")));
        }
    }

    public class ConfigEntry<T>
    {
        readonly ConfigFile _file;
        readonly string _section, _key;
        T _value;

        internal ConfigEntry(ConfigFile file, string section, string key) { _file = file; _section = section; _key = key; }

        /// <summary>Setting it saves the file.</summary>
        public T Value
        {
            get { return _value; }
            set { _value = value; _file.Save(_section, _key, value); }
        }
    }
}
