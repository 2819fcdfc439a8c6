// Stand-in for the package Xam.Plugins.Settings (no registry serves it): the app's settings, kept as
// key/value strings in the data folder (settings.json), so they survive a restart of the app.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using Plugin.Settings.Abstractions;
using LanneViaStubs;

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();
    }

    internal class FileSettings : ISettings
    {
        private readonly object gate = new object();

        public string GetValueOrDefault(string key, string defaultValue) =>
            Read(key, out string value) ? value : defaultValue;

        public bool GetValueOrDefault(string key, bool defaultValue) =>
            Read(key, out string value) && bool.TryParse(value, out bool result) ? result : defaultValue;

        public int GetValueOrDefault(string key, int defaultValue) =>
            Read(key, out string value) && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int result) ? result : defaultValue;

        public Guid GetValueOrDefault(string key, Guid defaultValue) =>
            Read(key, out string value) && Guid.TryParse(value, out Guid result) ? result : defaultValue;

        // Kept as UTC ticks and read back as UTC, as the plugin does.
        public DateTime GetValueOrDefault(string key, DateTime defaultValue) =>
            Read(key, out string value) && long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out long ticks)
                ? new DateTime(ticks, DateTimeKind.Utc) : defaultValue;

        // A null string removes the key.
        public bool AddOrUpdateValue(string key, string value) => Write(key, value);

        public bool AddOrUpdateValue(string key, bool value) => Write(key, value.ToString());

        public bool AddOrUpdateValue(string key, int value) =>
            Write(key, value.ToString(CultureInfo.InvariantCulture));

        public bool AddOrUpdateValue(string key, Guid value) => Write(key, value.ToString());

        public bool AddOrUpdateValue(string key, DateTime value) =>
            Write(key, value.ToUniversalTime().Ticks.ToString(CultureInfo.InvariantCulture));

        private bool Read(string key, out string value)
        {
            // Each read loads and parses all of settings.json anew, and each write rewrites it,
            // where the plugin uses the platform's preference store.
            lock (gate)
                return Load().TryGetValue(key, out value);
        }

        private bool Write(string key, string value)
        {
            lock (gate)
            {
                Dictionary<string, string> all = Load();
                if (value == null)
                    all.Remove(key);
                else
                    all[key] = value;
                File.WriteAllText(DataFolder.PathOf("settings.json"), JsonSerializer.Serialize(all, new JsonSerializerOptions { WriteIndented = true }));
                return true;
            }
        }

        /// <summary>
        /// A settings.json that is not a JSON object of strings makes every read and write throw,
        /// since both load it first.
        /// </summary>
        private static Dictionary<string, string> Load()
        {
            string path = DataFolder.PathOf("settings.json");
            return File.Exists(path)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
                : new Dictionary<string, string>();
        }
    }
}

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);

        bool GetValueOrDefault(string key, bool defaultValue);

        int GetValueOrDefault(string key, int defaultValue);

        Guid GetValueOrDefault(string key, Guid defaultValue);

        DateTime GetValueOrDefault(string key, DateTime defaultValue);

        bool AddOrUpdateValue(string key, string value);

        bool AddOrUpdateValue(string key, bool value);

        bool AddOrUpdateValue(string key, int value);

        bool AddOrUpdateValue(string key, Guid value);

        bool AddOrUpdateValue(string key, DateTime value);
    }
}
