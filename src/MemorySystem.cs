/*
 * Holds up to ten short memories of the player's last travel, game, action and special events.
 * Each memory is kept once per id with the game day it was recorded, and one of them can be turned
 * into a line of recalled dialogue. The list loads lazily from an encrypted file on first use and
 * is rewritten in full after every Record, under one lock shared by loading, recording and
 * reading. GetMemoryLine keeps memories from the last three game days, passes a random chance,
 * picks one at random and formats it from localized text, with built-in fallbacks when a text key
 * is untranslated.
 */
using System;
using System.Collections.Generic;

namespace 猫娘
{
    /// <summary>
    /// Remembers recent player activities and triggers contextual recall dialogue
    /// when the player returns, making it feel like the cat remembers them.
    /// </summary>
    public static class MemorySystem
    {
        /// <summary>
        /// Value may itself contain '|' (RecordGame writes game|won), which Load handles by
        /// treating only the last field as the day.
        /// </summary>
        private struct Memory
        {
            public string Id;
            public string Value;
            public int DayRecorded;
        }

        private static List<Memory> _memories;
        private static readonly object _lock = new object();
        /// <summary>
        /// Used only inside _lock in GetMemoryLine, since a Random instance is not thread-safe.
        /// </summary>
        private static readonly Random _rand = new Random();
        private static bool _loaded;

        // ── Load ──

        private static void Load()
        {
            // Double-checked load: _loaded is set before reading, so a missing or empty file
            // leaves an empty list that is not reread.
            if (_loaded) return;
            lock (_lock)
            {
                if (_loaded) return;
                _loaded = true;
                _memories = new List<Memory>();
                string content = SaveHelper.LoadEncrypted(Constants.MemoryFile);
                if (string.IsNullOrEmpty(content)) return;
                foreach (var line in content.Split(new[] { '\r', '\n' },
                    StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] parts = line.Split(new[] { '|' });
                    // Value is everything between the id and the last field. For example,
                    // last_game|fishing|won|4 gives Value fishing|won and day 4. Lines with fewer
                    // than three fields or a non-numeric day are dropped.
                    if (parts.Length >= 3 && int.TryParse(parts[parts.Length - 1], out int day))
                    {
                        _memories.Add(new Memory
                        {
                            Id = parts[0],
                            Value = string.Join("|", parts, 1, parts.Length - 2),
                            DayRecorded = day
                        });
                    }
                }
            }
        }

        // ── Save ──

        private static void Save()
        {
            var sb = new System.Text.StringBuilder();
            foreach (var m in _memories)
                sb.AppendLine(m.Id + "|" + m.Value + "|" + m.DayRecorded);
            SaveHelper.SaveEncrypted(Constants.MemoryFile, sb.ToString());
        }

        // ── Record ──

        public static void Record(string id, string value)
        {
            Load();
            lock (_lock)
            {
                int day = Program.days?.day ?? 1;
                // Each id is kept once: re-recording removes the old entry and appends the new
                // one, so the list stays in recording order with the oldest at index 0.
                _memories.RemoveAll(m => m.Id == id);
                _memories.Add(new Memory { Id = id, Value = value, DayRecorded = day });
                // Caps the list at ten by dropping the oldest entries; a null Program.days above
                // records day 1.
                while (_memories.Count > 10)
                    _memories.RemoveAt(0);
                Save();
            }
        }

        public static void RecordTravel(string locationId)
        {
            // The map's own table knows the name (some name keys differ from the id, e.g. loc_mtn_name).
            string name = MapManager.GetLocation(locationId)?.Name;
            // A null or empty name, or one still starting with loc_ like an unresolved key, falls
            // back to the raw id.
            if (string.IsNullOrEmpty(name) || name.StartsWith("loc_"))
                name = locationId;
            Record("last_travel", name);
        }

        public static void RecordGame(string gameName, bool won)
        {
            Record("last_game", gameName + "|" + (won ? "won" : "lost"));
        }

        public static void RecordInteraction(string actionId)
        {
            Record("last_action", actionId);
        }

        public static void RecordSpecial(string eventId)
        {
            // Each event id gets its own entry. GetMemoryLine reads only the id, never this date.
            Record("special_" + eventId, DateTime.Now.ToString("yyyy-MM-dd"));
        }

        // ── Retrieve ──

        public static string GetMemoryLine()
        {
            Load();
            lock (_lock)
            {
                if (_memories.Count == 0) return null;
                int currentDay = Program.days?.day ?? 1;

                var recent = new List<Memory>();
                foreach (var m in _memories)
                {
                    // Keeps memories at most three game days old: on day 7, one from day 4
                    // qualifies and one from day 3 does not. Memories with a later day than the
                    // current one also pass.
                    if (currentDay - m.DayRecorded <= 3)
                        recent.Add(m);
                }
                if (recent.Count == 0) return null;

                int chance = SkillTree.HasPerk("sense", 3) ? 30 : 15;
                // Next(100) is 0–99, so a line appears 15% of the time, or 30% when
                // SkillTree.HasPerk("sense", 3) holds.
                if (_rand.Next(100) >= chance) return null;

                var selected = recent[_rand.Next(recent.Count)];

                if (selected.Id == "last_travel")
                {
                    string fmt = LocManager.Get("mem_recall_travel");
                    // A result still starting with the key prefix is treated as an untranslated
                    // key and replaced by a built-in Chinese line.
                    if (fmt.StartsWith("mem_recall_"))
                        return "主人，上次去" + selected.Value + "好好玩喵~";
                    return fmt.Replace("{0}", selected.Value);
                }

                if (selected.Id == "last_game")
                {
                    // Splits the game|won or game|lost value written by RecordGame; anything other
                    // than won counts as a loss.
                    string[] parts = selected.Value.Split(new[] { '|' });
                    string game = parts.Length > 0 ? parts[0] : selected.Value;
                    bool won = parts.Length > 1 && parts[1] == "won";
                    string fmt = LocManager.Get(won ? "mem_recall_game_won" : "mem_recall_game_lost");
                    if (fmt.StartsWith("mem_recall_game"))
                        return won
                            ? "上次" + game + "猫猫赢了，今天也要玩喵！"
                            : "上次" + game + "输了...今天猫猫要赢回来喵！";
                    return fmt.Replace("{0}", game);
                }

                if (selected.Id == "last_action")
                {
                    // The action id is looked up as mem_recall_<id> for a display name, falling
                    // back to the id itself, then formatted into mem_recall_action.
                    string actionName = LocManager.Get("mem_recall_" + selected.Value);
                    if (actionName.StartsWith("mem_recall_"))
                        actionName = selected.Value;
                    return LocManager.Get("mem_recall_action", actionName);
                }

                if (selected.Id.StartsWith("special_"))
                {
                    // 8 is the length of special_. Only birthday, merchant and visitor have their
                    // own lines; other events share mem_special_other.
                    string eventName = selected.Id.Substring(8);
                    if (eventName == "birthday" || eventName == "merchant" || eventName == "visitor")
                        return LocManager.Get("mem_special_" + eventName);
                    return LocManager.Get("mem_special_other");
                }
            }
            // Reached for ids passed to Record under other names, which produce no line.
            return null;
        }
    }
}
