// Replaces Plugin.Settings (CrossSettings, Plugin.Settings.Abstractions.ISettings), written from the callers.
// Values are kept as text in a JSON file, rewritten on every change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// Only string and bool values are offered here, while the plugin's interface also has
    /// overloads for other value types and members such as Remove, Contains and Clear.
    /// </summary>
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        bool GetValueOrDefault(string key, bool defaultValue, string fileName = null);
        bool AddOrUpdateValue(string key, string value, string fileName = null);
        bool AddOrUpdateValue(string key, bool value, string fileName = null);
    }
}

namespace Plugin.Settings
{
    public class FileSettings : ISettings
    {
        readonly object _gate = new object();
        readonly string _path;
        Dictionary<string, string> _values;

        public FileSettings(string path) => _path = path;

        Dictionary<string, string> Values
        {
            get
            {
                if (_values != null) return _values;
                _values = File.Exists(_path)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(_path)) ?? new Dictionary<string, string>()
                    : new Dictionary<string, string>();
                return _values;
            }
        }

        string Get(string key)
        {
            lock (_gate) return Values.TryGetValue(key, out var v) ? v : null;
        }

        bool Set(string key, string value)
        {
            lock (_gate)
            {
                if (Values.TryGetValue(key, out var old) && old == value) return false;
                Values[key] = value;
                Save();
                return true;
            }
        }

        void Save()
        {
            var dir = Path.GetDirectoryName(_path);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllText(_path, JsonSerializer.Serialize(Values));
        }

        /// <summary>
        /// fileName is ignored in this stub, so every key shares the one JSON file, whereas in the
        /// plugin it names a separate settings store.
        /// </summary>
        public string GetValueOrDefault(string key, string defaultValue, string fileName = null) => Get(key) ?? defaultValue;
        public bool GetValueOrDefault(string key, bool defaultValue, string fileName = null) => bool.TryParse(Get(key), out var v) ? v : defaultValue;

        public bool AddOrUpdateValue(string key, string value, string fileName = null) => Set(key, value);
        public bool AddOrUpdateValue(string key, bool value, string fileName = null) => Set(key, value.ToString());
    }

    public static class CrossSettings
    {
        /// <summary>Kept in settings.json under the user's application data (torsaTix folder); a host or test may replace it.</summary>
        public static ISettings Current { get; set; } = new FileSettings(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "torsaTix", "settings.json"));
    }
}
