// Stands in for Xamarin.Essentials.Preferences of the Xamarin.Essentials package.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Key/value settings kept across app runs in the app's shared preferences: one file in the
    /// app's "shared_prefs" folder, rewritten on every change.
    /// </summary>
    public static class Preferences
    {
        private static readonly object _lock = new object();

        private static string FilePath
        {
            get
            {
                var folder = Path.Combine(Path.GetDirectoryName(FileSystem.AppDataDirectory), "shared_prefs");
                Directory.CreateDirectory(folder);
                // Xamarin.Essentials keeps these in Android's SharedPreferences under the package
                // name plus ".xamarinessentials", stored as XML. This stub writes the same values
                // as indented JSON to a temporary file, which then replaces the old one.
                return Path.Combine(folder, Platform.AppContext.PackageName + ".xamarinessentials.json");
            }
        }

        public static bool ContainsKey(string key)
        {
            lock (_lock)
            {
                return Load().ContainsKey(key);
            }
        }

        public static bool Get(string key, bool defaultValue) => GetValue(key, defaultValue);

        public static void Set(string key, bool value) => SetValue(key, value);

        private static T GetValue<T>(string key, T defaultValue)
        {
            lock (_lock)
            {
                if (!Load().TryGetValue(key, out var token) || token == null || token.Type == JTokenType.Null)
                    return defaultValue;
                try
                {
                    return token.ToObject<T>();
                }
                catch (Exception)
                {
                    // A value stored under another type reads as missing, as on the phone.
                    return defaultValue;
                }
            }
        }

        private static void SetValue<T>(string key, T value)
        {
            lock (_lock)
            {
                var values = Load();
                values[key] = JToken.FromObject(value);
                Save(values);
            }
        }

        private static Dictionary<string, JToken> Load()
        {
            var path = FilePath;
            if (!File.Exists(path))
                return new Dictionary<string, JToken>();
            var text = File.ReadAllText(path);
            return JsonConvert.DeserializeObject<Dictionary<string, JToken>>(text) ?? new Dictionary<string, JToken>();
        }

        private static void Save(Dictionary<string, JToken> values)
        {
            var path = FilePath;
            var temp = path + ".tmp";
            File.WriteAllText(temp, JsonConvert.SerializeObject(values, Formatting.Indented));
            File.Move(temp, path, true);
        }
    }
}
