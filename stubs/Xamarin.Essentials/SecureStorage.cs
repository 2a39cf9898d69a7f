// Stand-in for Xamarin.Essentials' SecureStorage and DeviceInfo: the served Xamarin.Essentials 1.8.1
// has only a reference build for this platform, where every call throws. Written from the app's
// callers. SecureStorage keeps its entries in a file in the app's data folder; DeviceInfo is the
// Android device's, which the device program may set.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        static readonly object gate = new object();

        static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "securestorage.json");

        static Dictionary<string, string> Load()
        {
            return File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath))
                : new Dictionary<string, string>();
        }

        static void Save(Dictionary<string, string> values)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
        }

        public static Task<string> GetAsync(string key)
        {
            lock (gate)
            {
                return Task.FromResult(Load().TryGetValue(key, out var value) ? value : null);
            }
        }

        public static Task SetAsync(string key, string value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            lock (gate)
            {
                var values = Load();
                values[key] = value;
                Save(values);
            }
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            lock (gate)
            {
                var values = Load();
                bool removed = values.Remove(key);
                Save(values);
                return removed;
            }
        }
    }

    public enum DeviceType
    {
        Unknown,
        Physical,
        Virtual
    }

    public static class DeviceInfo
    {
        public static string Platform { get; set; } = "Android";

        public static string VersionString { get; set; } = "11";

        public static DeviceType DeviceType { get; set; } = DeviceType.Virtual;

        public static string Model { get; set; } = "Android SDK built for x86";

        public static string Idiom { get; set; } = "Phone";

        public static string Manufacturer { get; set; } = "Google";
    }
}
