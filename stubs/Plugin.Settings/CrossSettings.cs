// Stand-in for Plugin.Settings (Xam.Plugins.Settings; its netstandard build throws): own code, not the vendor's.
// Values persist in a key=value text file, so they survive an app restart. The file is named by the environment
// variable ALRABEX_SETTINGS (default ~/.alrabex-settings), read again on every access, so two phone hosts can
// keep apart users. DateTime is stored as UTC ticks and read back with DateTimeKind.Utc, as the plugin does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        DateTime GetValueOrDefault(string key, DateTime defaultValue, string fileName = null);
        int GetValueOrDefault(string key, int defaultValue, string fileName = null);
        bool AddOrUpdateValue(string key, string value, string fileName = null);
        bool AddOrUpdateValue(string key, DateTime value, string fileName = null);
        bool AddOrUpdateValue(string key, int value, string fileName = null);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();
    }

    sealed class FileSettings : ISettings
    {
        static readonly object gate = new object();

        static string FilePath => Environment.GetEnvironmentVariable("ALRABEX_SETTINGS") is string p && p != ""
            ? p : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".alrabex-settings");

        static Dictionary<string, string> Read(string path)
        {
            var values = new Dictionary<string, string>();
            if (File.Exists(path))
                foreach (var line in File.ReadAllLines(path))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0) values[line.Substring(0, eq)] = line.Substring(eq + 1).Replace("\\n", "\n").Replace("\\r", "\r").Replace("\\\\", "\\");
                }
            return values;
        }

        static string Get(string key) { lock (gate) return Read(FilePath).TryGetValue(key, out var v) ? v : null; }

        static bool Set(string key, string value)
        {
            lock (gate)
            {
                var path = FilePath;
                var values = Read(path);
                values[key] = value ?? "";
                var dir = Path.GetDirectoryName(Path.GetFullPath(path));
                Directory.CreateDirectory(dir);
                File.WriteAllLines(path, values.Select(kv => kv.Key + "=" + kv.Value.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r")));
                return true;
            }
        }

        /// <summary>
        /// The fileName argument of every overload is ignored, so all keys share one file, while
        /// the plugin uses fileName to pick a separate preferences store.
        /// </summary>
        public string GetValueOrDefault(string key, string defaultValue, string fileName = null) => Get(key) ?? defaultValue;
        public DateTime GetValueOrDefault(string key, DateTime defaultValue, string fileName = null) =>
            long.TryParse(Get(key), out var ticks) ? new DateTime(ticks, DateTimeKind.Utc) : defaultValue;
        public int GetValueOrDefault(string key, int defaultValue, string fileName = null) =>
            int.TryParse(Get(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : defaultValue;
        public bool AddOrUpdateValue(string key, string value, string fileName = null) => Set(key, value);
        public bool AddOrUpdateValue(string key, DateTime value, string fileName = null) =>
            Set(key, value.ToUniversalTime().Ticks.ToString(CultureInfo.InvariantCulture));
        public bool AddOrUpdateValue(string key, int value, string fileName = null) => Set(key, value.ToString(CultureInfo.InvariantCulture));
    }
}
