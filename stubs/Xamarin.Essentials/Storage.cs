// Stand-in for Xamarin.Essentials (not served by any registry here): Preferences and SecureStorage, kept in JSON
// files under the device's data folder so values last from one start to the next.
// Data folder: $ANDROID_DATA, else <AppContext.BaseDirectory>/data (resolved at each call).
// Files: <data>/shared_prefs/preferences.json and <data>/shared_prefs/securestorage.json (plain text).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    internal static class JsonStore
    {
        internal static readonly object Lock = new object();

        internal static string PathOf(string fileName)
        {
            var data = Environment.GetEnvironmentVariable("ANDROID_DATA");
            if (string.IsNullOrEmpty(data)) data = Path.Combine(AppContext.BaseDirectory, "data");
            return Path.Combine(data, "shared_prefs", fileName);
        }

        // Values are string, bool or long (DateTime as ToBinary()).
        internal static Dictionary<string, object> Load(string fileName)
        {
            var values = new Dictionary<string, object>();
            var path = PathOf(fileName);
            if (!File.Exists(path)) return values;
            try
            {
                using var doc = JsonDocument.Parse(File.ReadAllText(path));
                foreach (var property in doc.RootElement.EnumerateObject())
                {
                    var v = property.Value;
                    values[property.Name] = v.ValueKind switch
                    {
                        JsonValueKind.True => true,
                        JsonValueKind.False => false,
                        JsonValueKind.Number => v.GetInt64(),
                        JsonValueKind.String => v.GetString(),
                        _ => null
                    };
                }
            }
            catch (JsonException)
            {
                Console.Error.WriteLine($"[preferences] {path} is not valid JSON; starting empty");
            }
            return values;
        }

        internal static void Save(string fileName, Dictionary<string, object> values)
        {
            var path = PathOf(fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var temp = path + ".tmp";
            File.WriteAllText(temp, JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true }));
            File.Move(temp, path, true);
        }
    }

    public static class Preferences
    {
        private const string FileName = "preferences.json";

        public static bool ContainsKey(string key)
        {
            lock (JsonStore.Lock) return JsonStore.Load(FileName).ContainsKey(key);
        }

        public static void Remove(string key)
        {
            lock (JsonStore.Lock)
            {
                var values = JsonStore.Load(FileName);
                if (values.Remove(key)) JsonStore.Save(FileName, values);
            }
        }

        public static string Get(string key, string defaultValue)
            => Read(key) is string s ? s : defaultValue;

        // A string entry holding "true"/"false" (server parameters are stored as strings) is read as a bool too.
        public static bool Get(string key, bool defaultValue)
            => Read(key) switch
            {
                bool b => b,
                string s when bool.TryParse(s, out var parsed) => parsed,
                _ => defaultValue
            };

        public static DateTime Get(string key, DateTime defaultValue)
            => Read(key) is long binary ? DateTime.FromBinary(binary) : defaultValue;

        // As on Android, setting a null string removes the key.
        public static void Set(string key, string value) => Write(key, value);

        public static void Set(string key, bool value) => Write(key, value);

        public static void Set(string key, DateTime value) => Write(key, value.ToBinary());

        private static object Read(string key)
        {
            lock (JsonStore.Lock) return JsonStore.Load(FileName).TryGetValue(key, out var value) ? value : null;
        }

        private static void Write(string key, object value)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            lock (JsonStore.Lock)
            {
                var values = JsonStore.Load(FileName);
                if (value == null) values.Remove(key);
                else values[key] = value;
                JsonStore.Save(FileName, values);
            }
        }
    }

    public static class SecureStorage
    {
        private const string FileName = "securestorage.json";

        public static Task<string> GetAsync(string key)
        {
            lock (JsonStore.Lock)
                return Task.FromResult(JsonStore.Load(FileName).TryGetValue(key, out var value) ? value as string : null);
        }

        public static Task SetAsync(string key, string value)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            if (value == null) throw new ArgumentNullException(nameof(value));
            lock (JsonStore.Lock)
            {
                var values = JsonStore.Load(FileName);
                values[key] = value;
                // The value goes into the JSON file unencrypted, whereas Xamarin.Essentials
                // encrypts it with the platform key store (Android Keystore, iOS Keychain) before
                // saving it.
                JsonStore.Save(FileName, values);
            }
            return Task.CompletedTask;
        }
    }
}
