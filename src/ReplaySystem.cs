/*
 * Keeps a fixed catalogue of replayable scenes and stores, for each one that is logged, the local
 * date it was first seen under a "replay_" + id marker. Display lists the logged scenes, numbered
 * from 1 in catalogue order. Replay takes that number, rebuilds the same list, looks the entry up
 * again and plays its localized lines with a speaker per line. Because the list is rebuilt on
 * every call, a number means a position among logged scenes in catalogue order, not the order in
 * which they were seen.
 */
using System;
using System.Collections.Generic;

namespace 猫娘
{
    public static class ReplaySystem
    {
        // id, 名称key, 数据key
        static readonly (string id, string nameKey, string dataKey)[] _entries = new[]
        {
            ("storyline_ch1", "storyline_ch1_title", "storyline_ch1_intro"),
            ("storyline_ch2", "storyline_ch2_title", "storyline_ch2_intro"),
            ("storyline_ch3", "storyline_ch3_title", "storyline_ch3_intro"),
            ("storyline_ch4", "storyline_ch4_title", "storyline_ch4_intro"),
            ("storyline_ch5", "storyline_ch5_title", "storyline_ch5_intro"),
            ("storyline_ch6", "storyline_ch6_title", "storyline_ch6_intro"),
            ("ending_friend", "ach_name_ending_friend", "storyline_ending_friend"),
            ("ending_love", "ach_name_ending_love", "storyline_ending_love"),
            ("ending_family", "ach_name_ending_family", "storyline_ending_family"),
            ("vow", "vow_title", "vow_ceremony"),
            ("stage_growing", "stage_name_growing", "stage_transition_growing"),
            ("stage_adult", "stage_name_adult", "stage_transition_adult"),
            ("stage_veteran", "stage_name_veteran", "stage_transition_veteran"),
            ("date_picnic", "date_title_picnic", "date_picnic_s1"),
            ("date_festival", "date_title_festival", "date_festival_s1"),
            ("date_starwatch", "date_title_starwatch", "date_starwatch_s1"),
            ("date_indoor", "date_title_indoor", "date_indoor_s1")
        };

        /// <summary>
        /// A linear scan that returns the first entry with a matching id.
        /// </summary>
        static (string id, string nameKey, string dataKey) Find(string id)
        {
            foreach (var e in _entries) if (e.id == id) return e;
            // An empty tuple means not found. Log detects it by comparing its id with the requested
            // id.
            return ("", "", "");
        }

        /// <summary>
        /// Ids not in the catalogue are ignored. Only the first call for a known id stores a date,
        /// so later calls keep the original yyyy-MM-dd value.
        /// </summary>
        public static void Log(string id)
        {
            var e = Find(id);
            if (e.id != id) return;
            if (!MarkerManager.Has("replay_" + id))
                MarkerManager.Set("replay_" + id, DateTime.Now.ToString("yyyy-MM-dd"));
        }

        /// <summary>
        /// The order follows _entries and not the stored dates, which keeps Display's numbering
        /// stable until another scene is logged.
        /// </summary>
        static List<(string id, string nameKey, string date)> GetLogged()
        {
            var list = new List<(string, string, string)>();
            foreach (var e in _entries)
            {
                if (MarkerManager.Has("replay_" + e.id))
                    list.Add((e.id, e.nameKey, MarkerManager.Get("replay_" + e.id)));
            }
            return list;
        }

        public static void Display()
        {
            ConsoleHelper.DrawBox(LocManager.Get("replay_title"), ConsoleColor.Cyan);
            ConsoleHelper.WriteLine();
            var list = GetLogged();
            if (list.Count == 0)
            {
                ConsoleHelper.WriteSystem(LocManager.Get("replay_empty"));
                ConsoleHelper.WriteLine();
                return;
            }
            for (int i = 0; i < list.Count; i++)
            {
                // These 1-based numbers are the ones Replay accepts.
                ConsoleHelper.WriteColored("  [" + (i + 1) + "] ", ConsoleColor.Cyan);
                ConsoleHelper.WriteColored(LocManager.Get(list[i].nameKey) + " ", ConsoleColor.White);
                ConsoleHelper.WriteColoredLine(list[i].date, ConsoleColor.DarkGray);
            }
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine(LocManager.Get("replay_hint"), Constants.SystemColor);
            ConsoleHelper.WriteLine();
        }

        public static void Replay(int number)
        {
            var list = GetLogged();
            // Valid numbers run from 1 to the current count; with nothing logged, every number is
            // rejected.
            if (number < 1 || number > list.Count)
            {
                ConsoleHelper.WriteCat(LocManager.Get("replay_invalid"));
                ConsoleHelper.WriteLine();
                return;
            }
            var e = Find(list[number - 1].id);
            ConsoleHelper.WriteLine();
            ConsoleHelper.DrawSeparator('◆', 40, Constants.HighlightColor);
            ConsoleHelper.WriteColoredLine("  " + LocManager.Get(e.nameKey), Constants.HighlightColor);
            ConsoleHelper.WriteLine();

            string[] lines = LocManager.GetList(e.dataKey);
            // An empty list, or one whose first line is just the key itself, is treated as having
            // no text, and a message is shown instead.
            if (lines.Length == 0 || lines[0] == e.dataKey)
            {
                ConsoleHelper.WriteSystem(LocManager.Get("replay_missing"));
                ConsoleHelper.WriteLine();
            }
            else
            {
                foreach (string line in lines)
                {
                    PlayLine(line.Replace("{0}", Program.name));
                    ConsoleHelper.WriteLine();
                    ConsoleHelper.Sleep(350);
                }
            }
            ConsoleHelper.DrawSeparator('◆', 40, Constants.HighlightColor);
            ConsoleHelper.WriteLine();
            // Unlocked after any valid number, even when the scene text is missing.
            Program.achievements?.Unlock("replay_first");
        }

        /// <summary>
        /// A "[C]", "[M]" or "[S]" prefix picks the cat, master or system style, and its three
        /// characters are stripped. Example: "[M]hi" is written as master text "hi". Lines without
        /// a prefix are written as cat text.
        /// </summary>
        static void PlayLine(string line)
        {
            if (line.StartsWith("[C]")) ConsoleHelper.WriteCat(line.Substring(3));
            else if (line.StartsWith("[M]")) ConsoleHelper.WriteMaster(line.Substring(3));
            else if (line.StartsWith("[S]")) ConsoleHelper.WriteSystem(line.Substring(3));
            else ConsoleHelper.WriteCat(line);
        }
    }
}
