// Stand-in for the Xam.Plugins.Settings package (not served here): the settings store that
// CPSettings uses, kept as a small JSON file in the app's personal folder so values survive a
// restart.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// This stub reads and writes only string and int values. The plugin's ISettings also has
    /// overloads for other types, such as bool, long, double and DateTime, and it has Remove, Clear
    /// and Contains.
    /// </summary>
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);
        int GetValueOrDefault(string key, int defaultValue);
        bool AddOrUpdateValue(string key, string value);
        bool AddOrUpdateValue(string key, int value);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();
    }

    public class FileSettings : ISettings
    {
        private static readonly object locker = new object();

        private static string FilePath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create),
                "Settings.json");

        private static Dictionary<string, string> Load()
        {
            if (!File.Exists(FilePath))
                return new Dictionary<string, string>();
            return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath));
        }

        public string GetValueOrDefault(string key, string defaultValue)
        {
            lock (locker)
            {
                return Load().TryGetValue(key, out string value) ? value : defaultValue;
            }
        }

        public int GetValueOrDefault(string key, int defaultValue)
        {
            string value = GetValueOrDefault(key, (string)null);
            return value == null ? defaultValue : int.Parse(value, CultureInfo.InvariantCulture);
        }

        public bool AddOrUpdateValue(string key, string value)
        {
            lock (locker)
            {
                var values = Load();
                values[key] = value;
                File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
                return true;
            }
        }

        public bool AddOrUpdateValue(string key, int value)
        {
            return AddOrUpdateValue(key, value.ToString(CultureInfo.InvariantCulture));
        }
    }
}
