/*
 * Keeps a flat set of string markers in memory and persists them through SaveHelper as key=value
 * lines in Constants.MarkerFile. Load reads the file into a fresh dictionary. After that, each
 * Set, Remove and CheckDaily changes the dictionary under one lock and rewrites the whole file,
 * pruning keys that end in a date more than 30 days old. CheckDaily builds per-day keys from a
 * prefix, and MigrateFromFile moves a value from an older standalone file into a marker.
 */
using System;
using System.Collections.Generic;

namespace 猫娘
{
    public static class MarkerManager
    {
        private const string MarkerFile = Constants.MarkerFile;
        /// <summary>
        /// The whole marker set lives here; Load swaps in a new dictionary.
        /// </summary>
        private static Dictionary<string, string> _markers = new Dictionary<string, string>();
        private static readonly object _lock = new object();

        public static bool IsLoaded { get; private set; }

        /// <summary>
        /// Not locked, and IsLoaded is set before reading, so a missing or empty file still counts
        /// as loaded, with no markers.
        /// </summary>
        public static void Load()
        {
            _markers = new Dictionary<string, string>();
            IsLoaded = true;
            string content = SaveHelper.ReadAllText(MarkerFile);
            if (string.IsNullOrEmpty(content)) return;
            foreach (var line in content.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int idx = line.IndexOf('=');
                // idx > 0 skips lines without '=' and lines with an empty key. Splitting at the
                // first '=' lets values contain '=' but not keys, and a repeated key keeps its
                // last value.
                if (idx > 0)
                {
                    string key = line.Substring(0, idx);
                    string val = line.Substring(idx + 1);
                    _markers[key] = val;
                }
            }
        }

        public static void Save()
        {
            // Pruning runs before every write, so dated markers older than 30 days leave the file
            // on the next change.
            CleanupOldMarkers();
            var lines = new List<string>();
            foreach (var kv in _markers)
                lines.Add(kv.Key + "=" + kv.Value);
            // Keys and values must not contain line breaks, or they split into separate entries on
            // reload.
            SaveHelper.WriteAllText(MarkerFile, string.Join("\r\n", lines));
        }

        public static void Set(string key, string value = "1")
        {
            lock (_lock) { _markers[key] = value; Save(); }
        }

        public static bool Has(string key)
        {
            lock (_lock) { return _markers.ContainsKey(key); }
        }

        public static string Get(string key)
        {
            lock (_lock) { _markers.TryGetValue(key, out var v); return v; }
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            lock (_lock)
            {
                if (_markers.TryGetValue(key, out var v))
                {
                    if (int.TryParse(v, out int i)) return i;
                }
                return defaultValue;
            }
        }

        public static void Remove(string key)
        {
            lock (_lock) { _markers.Remove(key); Save(); }
        }

        public static bool HasPrefix(string prefix)
        {
            lock (_lock)
            {
                foreach (var key in _markers.Keys)
                    if (key.StartsWith(prefix)) return true;
                return false;
            }
        }

        /// <summary>
        /// Returns true only on the first call per prefix per local calendar day, recording and
        /// saving that day's key; later calls that day return false.
        /// </summary>
        public static bool CheckDaily(string prefix)
        {
            string todayKey = prefix + "_" + DateTime.Now.ToString("yyyyMMdd");
            lock (_lock)
            {
                if (_markers.ContainsKey(todayKey)) return false;
                _markers[todayKey] = "1";
                Save();
                return true;
            }
        }

        private static void CleanupOldMarkers()
        {
            // Every key whose last eight characters parse as yyyyMMdd counts here, not only
            // CheckDaily keys. The parsed midnight is compared with the current time minus 30
            // days, so a date exactly 30 days back is removed once that day's midnight has passed.
            DateTime cutoff = DateTime.Now.AddDays(-30);
            var toRemove = new List<string>();
            foreach (var key in _markers.Keys)
            {
                if (key.Length < 8) continue;
                string dateStr = key.Substring(key.Length - 8);
                if (DateTime.TryParseExact(dateStr, "yyyyMMdd", null,
                    System.Globalization.DateTimeStyles.None, out DateTime date)
                    && date < cutoff)
                    toRemove.Add(key);
            }
            foreach (var k in toRemove) _markers.Remove(k);
        }

        // ── Migration helpers ──

        public static void MigrateFromFile(string oldFilename, string markerKey)
        {
            if (!SaveHelper.FileExists(oldFilename)) return;
            string val = SaveHelper.ReadFirstLine(oldFilename) ?? "1";
            // Set saves before the old file is deleted, so the value is on disk first; a null
            // first line is stored as "1".
            Set(markerKey, val);
            SaveHelper.DeleteFile(oldFilename);
        }
    }
}
