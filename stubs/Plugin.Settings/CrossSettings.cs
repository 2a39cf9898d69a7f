// Stand-in for the Plugin.Settings library (not served by any registry), written from the app's
// callers: plain settings kept in a file in the app's data folder, so they survive a restart as
// Android's preferences do.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        bool GetValueOrDefault(string key, bool defaultValue, string fileName = null);
        long GetValueOrDefault(string key, long defaultValue, string fileName = null);
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        bool AddOrUpdateValue(string key, bool value, string fileName = null);
        bool AddOrUpdateValue(string key, long value, string fileName = null);
        bool AddOrUpdateValue(string key, string value, string fileName = null);
        void Remove(string key, string fileName = null);
        bool Contains(string key, string fileName = null);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        static readonly Lazy<ISettings> implementation = new Lazy<ISettings>(() => new FileSettings());

        public static ISettings Current => implementation.Value;
    }

    /// <summary>
    /// Every method ignores fileName and keeps all keys in one settings.json under the user profile
    /// folder. Plugin.Settings on Android instead uses fileName to choose a separate named
    /// preferences store.
    /// </summary>
    class FileSettings : ISettings
    {
        readonly object gate = new object();

        static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "settings.json");

        Dictionary<string, string> Load()
        {
            return File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath))
                : new Dictionary<string, string>();
        }

        string Get(string key)
        {
            lock (gate)
            {
                return Load().TryGetValue(key, out var value) ? value : null;
            }
        }

        bool Set(string key, string value)
        {
            lock (gate)
            {
                var values = Load();
                if (value == null)
                    values.Remove(key);
                else
                    values[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
                return true;
            }
        }

        public bool GetValueOrDefault(string key, bool defaultValue, string fileName = null) => bool.TryParse(Get(key), out var value) ? value : defaultValue;

        public long GetValueOrDefault(string key, long defaultValue, string fileName = null) => long.TryParse(Get(key), out var value) ? value : defaultValue;

        public string GetValueOrDefault(string key, string defaultValue, string fileName = null) => Get(key) ?? defaultValue;

        public bool AddOrUpdateValue(string key, bool value, string fileName = null) => Set(key, value.ToString());

        public bool AddOrUpdateValue(string key, long value, string fileName = null) => Set(key, value.ToString());

        public bool AddOrUpdateValue(string key, string value, string fileName = null) => Set(key, value);

        public void Remove(string key, string fileName = null) => Set(key, null);

        public bool Contains(string key, string fileName = null) => Get(key) != null;
    }
}
