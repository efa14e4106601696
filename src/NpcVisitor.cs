/*
 * Four static game systems share one set of helpers: saved markers, localized text, console
 * output, coins and achievements. NpcVisitor keeps five visitors' friendship, visit counts and
 * last visit day in an encrypted save file, and keeps the current visitor and stays left in
 * markers. A visitor may arrive on a day check, is used up by ConsumeStay, and can be chatted
 * with, played with or given gifts, each of which raises friendship and pays milestone rewards.
 * HolidaySystem grants one reward per holiday per year, DateSystem plays a season-based date for
 * coins and affection, and CollectionSystem totals these systems' markers and saved NPC data into
 * a completion percentage.
 */
using System;
using System.Collections.Generic;

namespace 猫娘
{
    /// <summary>
    /// NPC 访客系统：5个NPC+专属对话+好感度Lv1-5
    /// </summary>
    public static class NpcVisitor
    {
        /// <summary>
        /// Array positions are the NPC indexes written to the save file and used in reward markers,
        /// so reordering these ids changes which saved line and which markers belong to each NPC.
        /// </summary>
        private static readonly string[] NpcIds = { "tora", "mike", "shiro", "kuro", "hana" };
        /// <summary>
        /// Minimum affection for each NPC, parallel to NpcIds by index. For example, shiro at index
        /// 2 only appears once affection is at least 50.
        /// </summary>
        private static readonly int[] NpcMinAff = { 30, 0, 50, 0, 40 };

        /// <summary>
        /// Per-NPC saved state. It is a struct, so the code changes fields in place through the
        /// array element. Copying an element into a local and changing that would not persist.
        /// </summary>
        private struct NpcData
        {
            public int Friendship;
            public int VisitCount;
            public int LastVisitDay;
        }
        /// <summary>
        /// Fixed at five entries to match NpcIds. Load and Save both walk NpcIds.Length, so the two
        /// must stay the same size.
        /// </summary>
        private static NpcData[] _npcs = new NpcData[5];
        private static string _currentVisitor = null;
        /// <summary>
        /// Number of ConsumeStay calls left before the current visitor leaves. It is set to 3 on
        /// arrival and mirrored in the npc_stays marker.
        /// </summary>
        private static int _visitorStays = 0;
        private static readonly Random _rand = new Random();
        /// <summary>
        /// Set true before the file is read, so Load reads the save file once per process. Later
        /// calls keep the in-memory state.
        /// </summary>
        private static bool _loaded = false;

        public static string CurrentVisitor { get { return _currentVisitor; } }
        public static bool IsVisiting { get { return !string.IsNullOrEmpty(_currentVisitor); } }

        /// <summary>
        /// Each line of the save file is index|friendship|visits|lastDay. Lines with fewer than
        /// four fields, or with an index that is not a number or is outside 0..4, are skipped. A
        /// field that does not parse becomes 0. If two lines share an index, the later one wins.
        /// </summary>
        private static void Load()
        {
            if (_loaded) return;
            _loaded = true;
            string data = SaveHelper.LoadEncrypted(Constants.NpcFile);
            // Resets every slot first, so an NPC with no line in the file keeps zeros, with
            // LastVisitDay 0.
            for (int i = 0; i < NpcIds.Length; i++) _npcs[i] = new NpcData();
            // The current visitor and the stays left come from markers and are not stored in
            // npcs.nyasave, so they are restored even when that file is missing or empty.
            _currentVisitor = MarkerManager.Get("npc_visiting");
            _visitorStays = MarkerManager.GetInt("npc_stays", 0);
            if (string.IsNullOrEmpty(data)) return;
            string[] lines = data.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string line in lines)
            {
                string[] p = line.Split('|');
                if (p.Length < 4) continue;
                int idx; if (!int.TryParse(p[0], out idx) || idx < 0 || idx >= NpcIds.Length) continue;
                int f, v, d;
                _npcs[idx] = new NpcData
                {
                    Friendship = int.TryParse(p[1], out f) ? f : 0,
                    VisitCount = int.TryParse(p[2], out v) ? v : 0,
                    LastVisitDay = int.TryParse(p[3], out d) ? d : 0
                };
            }
        }

        /// <summary>
        /// Rewrites the whole file with one line per NPC in index order, the same layout that Load
        /// and CollectionSystem read back.
        /// </summary>
        private static void Save()
        {
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < NpcIds.Length; i++)
                sb.AppendLine(i + "|" + _npcs[i].Friendship + "|" + _npcs[i].VisitCount + "|" + _npcs[i].LastVisitDay);
            SaveHelper.SaveEncrypted(Constants.NpcFile, sb.ToString());
        }

        /// <summary>
        /// Expected to be called with the current day number. Each call with no visitor present has
        /// an 8% chance to start a visit.
        /// </summary>
        public static void CheckAppear(int day)
        {
            Load();
            if (IsVisiting) return;
            if (_rand.Next(100) < 8)
            {
                int aff = Program.haogan?.get() ?? 0;
                var eligible = new List<int>();
                for (int i = 0; i < NpcIds.Length; i++)
                {
                    // An NPC qualifies after at least five days since its last visit and once
                    // affection has reached its minimum. LastVisitDay starts at 0, so an NPC never
                    // visited qualifies by day from day 5 onward.
                    if (day - _npcs[i].LastVisitDay >= 5 && aff >= NpcMinAff[i])
                    {
                        // Index 3 (kuro) only qualifies between 20:00 and 04:59 by local clock
                        // time.
                        if (i == 3) { int h = DateTime.Now.Hour; if (h >= 20 || h < 5) eligible.Add(i); }
                        else eligible.Add(i);
                    }
                }
                if (eligible.Count == 0) return;
                int idx = eligible[_rand.Next(eligible.Count)];
                _currentVisitor = NpcIds[idx];
                // Visit state goes into both the fields and the markers, so Load in a later
                // session can restore an ongoing visit.
                _visitorStays = 3;
                _npcs[idx].VisitCount++;
                _npcs[idx].LastVisitDay = day;
                MarkerManager.Set("npc_visiting", _currentVisitor);
                MarkerManager.Set("npc_stays", _visitorStays.ToString());
                // Saves right away so the visit count and day persist before any of the rewards
                // and output below.
                Save();
                string name = GetNpcName(idx);
                ConsoleHelper.WriteLine();
                ConsoleHelper.DrawSeparator('~', 36, ConsoleColor.Magenta);
                ConsoleHelper.WriteColoredLine(LocManager.Get("visitor_arrived", name), ConsoleColor.Magenta);
                ConsoleHelper.WriteLine();
                ConsoleHelper.WriteCat(LocManager.Get("npc_greet_" + NpcIds[idx]));
                ConsoleHelper.WriteLine();
                ConsoleHelper.DrawSeparator('~', 36, ConsoleColor.Magenta);
                ConsoleHelper.WriteLine();
                PhotoAlbum.Snap("first_visitor"); Program.achievements?.Unlock("visitor_first");
                MemorySystem.RecordSpecial("visitor");
                // Runs after VisitCount was raised above, so the NPC who just arrived counts as
                // visited.
                CheckAllVisitors();
                // Each arrival adds 1 friendship, capped at 100, and the result is saved again
                // below.
                _npcs[idx].Friendship = Math.Min(100, _npcs[idx].Friendship + 1);
                if (_npcs[idx].Friendship >= 50) Program.achievements?.Unlock("visitor_friend");
                Save();
            }
        }

        /// <summary>
        /// Uses up one stay of the current visitor. At zero or below it prints the farewell, clears
        /// the visitor and removes both markers. _visitorStays itself is left at its value until
        /// the next arrival sets it to 3.
        /// </summary>
        public static void ConsumeStay()
        {
            Load();
            if (!IsVisiting) return;
            _visitorStays--;
            MarkerManager.Set("npc_stays", _visitorStays.ToString());
            if (_visitorStays <= 0)
            {
                // If the stored visitor id is not in NpcIds, the index is -1 and GetNpcName
                // returns "???".
                string name = GetNpcName(GetNpcIndex(_currentVisitor));
                ConsoleHelper.WriteColoredLine("  [" + name + "] " + LocManager.Get("visitor_left", name), ConsoleColor.DarkGray);
                ConsoleHelper.WriteLine();
                _currentVisitor = null;
                MarkerManager.Remove("npc_visiting"); MarkerManager.Remove("npc_stays");
            }
        }

        /// <summary>
        /// With no visitor it lists the history of each NPC visited at least once. Otherwise it
        /// shows the current visitor's box, personality text and stays left.
        /// </summary>
        public static void Display()
        {
            Load();
            if (!IsVisiting)
            {
                ConsoleHelper.WriteSystem(LocManager.Get("visitor_none"));
                ConsoleHelper.WriteLine();
                bool any = false;
                for (int i = 0; i < NpcIds.Length; i++)
                {
                    if (_npcs[i].VisitCount > 0)
                    {
                        // The history heading is printed once, before the first NPC that has
                        // visits.
                        if (!any) { ConsoleHelper.WriteColoredLine(LocManager.Get("visitor_history"), ConsoleColor.DarkGray); any = true; }
                        // Friendship 0-100 maps to levels by steps of 20, and the text key is
                        // capped at 4. For example, 45 gives friend_lv_2 and 100 gives 5, shown as
                        // friend_lv_4.
                        int level = _npcs[i].Friendship / 20;
                        string levelName = LocManager.Get("friend_lv_" + Math.Min(level, 4));
                        ConsoleHelper.WriteColoredLine("  " + GetNpcName(i) + " — " + levelName + " (" + LocManager.Get("visitor_visits", _npcs[i].VisitCount) + ")", ConsoleColor.DarkGray);
                    }
                }
                ConsoleHelper.WriteLine();
                return;
            }
            int idx = GetNpcIndex(_currentVisitor);
            string name = GetNpcName(idx);
            string personality = LocManager.Get("npc_personality_" + NpcIds[idx]);
            ConsoleHelper.DrawBox(name, ConsoleColor.Magenta);
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine("  " + personality, ConsoleColor.DarkGray);
            ConsoleHelper.WriteColoredLine(LocManager.Get("visitor_stays", _visitorStays), ConsoleColor.Cyan);
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine(LocManager.Get("visitor_hint"), Constants.SystemColor);
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// Any index out of range, including -1 from GetNpcIndex, falls back to "???" instead of
        /// reading past the array.
        /// </summary>
        private static string GetNpcName(int idx) { return idx >= 0 && idx < NpcIds.Length ? LocManager.Get("npc_name_" + NpcIds[idx]) : "???"; }
        private static int GetNpcIndex(string id) { for (int i = 0; i < NpcIds.Length; i++) if (NpcIds[i] == id) return i; return -1; }
        /// <summary>
        /// Checks two achievements: one once every NPC has been visited, and one once the first
        /// three NPCs (tora, mike, shiro) have each been visited.
        /// </summary>
        private static void CheckAllVisitors()
        {
            bool all = true;
            for (int i = 0; i < NpcIds.Length; i++) if (_npcs[i].VisitCount == 0) { all = false; break; }
            if (all) Program.achievements?.Unlock("npc_all5");
            // 原有三角色成就兼容
            bool firstThree = true;
            for (int i = 0; i < 3; i++) if (_npcs[i].VisitCount == 0) { firstThree = false; break; }
            if (firstThree) Program.achievements?.Unlock("visitor_all");
        }

        // ========== 与访客交互 ==========
        public static bool Chat(string name)
        {
            Load();
            if (!IsVisiting) { ConsoleHelper.WriteSystem(LocManager.Get("npc_not_visiting")); ConsoleHelper.WriteLine(); return false; }
            int idx = GetNpcIndex(_currentVisitor);
            if (idx < 0) return false;
            // A list whose first entry starts with the key prefix is treated as untranslated, so
            // the default line with the NPC name is used instead.
            string[] lines = LocManager.GetList("npc_chat_" + NpcIds[idx]);
            if (lines.Length > 0 && !lines[0].StartsWith("npc_chat_"))
                ConsoleHelper.WriteCat(lines[_rand.Next(lines.Length)]);
            else
                ConsoleHelper.WriteCat(LocManager.Get("npc_chat_default", GetNpcName(idx)));
            ConsoleHelper.WriteLine();
            // 聊天+1好感
            _npcs[idx].Friendship = Math.Min(100, _npcs[idx].Friendship + 1);
            Save();
            // Called after Save, so the raised friendship is already on disk when a milestone
            // reward is paid.
            CheckFriendshipReward(idx);
            Program.CountAndAchieve("cnt_npc_chat", 20, "npc_chat_20");
            return true;
        }

        public static bool Play(string name)
        {
            Load();
            if (!IsVisiting) { ConsoleHelper.WriteSystem(LocManager.Get("npc_not_visiting")); ConsoleHelper.WriteLine(); return false; }
            int idx = GetNpcIndex(_currentVisitor);
            if (idx < 0) return false;
            // 40%+好感度/3 赢
            int winChance = 40 + _npcs[idx].Friendship / 3;
            int roll = _rand.Next(100);
            string npcName = GetNpcName(idx);
            if (roll < winChance)
            {
                ConsoleHelper.WriteCat(LocManager.Get("npc_play_win", npcName));
                _npcs[idx].Friendship = Math.Min(100, _npcs[idx].Friendship + 2);
                Program.item?.randomgetitem(1);
            }
            else if (roll < winChance + 30)
            {
                ConsoleHelper.WriteCat(LocManager.Get("npc_play_draw", npcName));
                _npcs[idx].Friendship = Math.Min(100, _npcs[idx].Friendship + 1);
            }
            else
            {
                ConsoleHelper.WriteCat(LocManager.Get("npc_play_lose", npcName));
            }
            ConsoleHelper.WriteLine();
            Save();
            CheckFriendshipReward(idx);
            // A game uses one action from the day system, and the day state is saved at once.
            Program.days.change_action(1); Program.days.save();
            Program.CountAndAchieve("cnt_npc_play", 10, "npc_play_10");
            return true;
        }

        public static bool GiveGift(string name, int itemId)
        {
            Load();
            if (!IsVisiting) { ConsoleHelper.WriteSystem(LocManager.Get("npc_not_visiting")); ConsoleHelper.WriteLine(); return false; }
            int idx = GetNpcIndex(_currentVisitor);
            if (idx < 0) return false;
            // The gift needs a held item. A missing inventory array, an id outside the array or a
            // quantity of 0 or less refuses the gift and consumes nothing.
            if (item.quantity == null || itemId < 0 || itemId >= item.quantity.Length || item.quantity[itemId] <= 0)
            {
                ConsoleHelper.WriteCat(LocManager.Get("npc_gift_no_item")); ConsoleHelper.WriteLine();
                return false;
            }
            // The item is taken and the inventory saved before friendship changes, so the
            // deduction is stored even if later steps fail.
            item.quantity[itemId]--;
            Program.item?.saveitemquantity();
            // 送礼：稀有物品+10好感，中级+5，普通+3
            int gain = itemId >= 20 ? 10 : itemId >= 10 ? 5 : 3;
            _npcs[idx].Friendship = Math.Min(100, _npcs[idx].Friendship + gain);
            Save();
            ConsoleHelper.WriteCat(LocManager.Get("npc_gift_ok", GetNpcName(idx), LocManager.Get("item_name_" + itemId)));
            ConsoleHelper.WriteLine();
            // 20% of gifts return one random item from the visitor.
            if (_rand.Next(100) < 20)
            {
                Program.item?.randomgetitem(1);
                ConsoleHelper.WriteColoredLine("  " + LocManager.Get("npc_gift_return"), ConsoleColor.Green);
            }
            CheckFriendshipReward(idx);
            Program.CountAndAchieve("cnt_npc_gift", 10, "npc_gift_10");
            return true;
        }

        // 好感度Lv1-5系统（20/40/60/80/100）
        private static void CheckFriendshipReward(int idx)
        {
            // Rewards are tied to the highest 20-step threshold reached, from 20 to 100, and a
            // per-NPC marker keeps each one from paying twice. Only the threshold of the level now
            // reached is checked; no gain is above 10, so no level is skipped.
            int newLevel = _npcs[idx].Friendship / 20;
            // For example, friendship 59 gives level 2 and threshold 40, so the marker is
            // npc_reward_<idx>_40.
            int levelThreshold = newLevel * 20;
            if (levelThreshold < 20) return;
            // The marker key holds the NPC index and the threshold, so each NPC can earn each
            // milestone once across sessions.
            string marker = "npc_reward_" + idx + "_" + levelThreshold;
            if (MarkerManager.Has(marker)) return;
            MarkerManager.Set(marker, "1");
            ConsoleHelper.WriteLine();
            string name = GetNpcName(idx);
            ConsoleHelper.WriteColoredLine("  [" + name + "] " + LocManager.Get("npc_friend_milestone", levelThreshold), ConsoleColor.Magenta);
            // Only 40 (one random item), 60 (30 coins) and 100 (a per-NPC achievement) carry
            // rewards. Reaching 20 or 80 only prints the milestone message.
            if (levelThreshold >= 100) Program.achievements?.Unlock("npc_bff_" + NpcIds[idx]);
            if (levelThreshold == 40) Program.item?.randomgetitem(1);
            if (levelThreshold == 60) ShopManager.AddCoins(30);
            ConsoleHelper.WriteLine();
        }
    }

    /// <summary>
    /// 节日系统：10个节日+专属祝福+奖励
    /// </summary>
    public static class HolidaySystem
    {
        /// <summary>
        /// Duration counts days including the start day. A holiday covers Month/Day through
        /// Duration - 1 days later.
        /// </summary>
        private struct Holiday
        {
            public string Id;
            public int Month, Day, Duration;
            public int Coins, Affection, Items;
        }
        /// <summary>
        /// Order matters: CheckToday stops at the first entry whose window contains today. For
        /// example, on Feb 14 valentine comes before spring_fest.
        /// </summary>
        private static readonly Holiday[] Holidays = {
            new Holiday { Id = "newyear", Month = 1, Day = 1, Duration = 1, Coins = 10, Affection = 5, Items = 2 },
            new Holiday { Id = "valentine", Month = 2, Day = 14, Duration = 1, Coins = 5, Affection = 10, Items = 1 },
            new Holiday { Id = "catday", Month = 2, Day = 22, Duration = 1, Coins = 22, Affection = 5, Items = 3 },
            new Holiday { Id = "spring_fest", Month = 1, Day = 22, Duration = 29, Coins = 50, Affection = 15, Items = 3 }, // 农历近似
            new Holiday { Id = "tanabata", Month = 7, Day = 7, Duration = 1, Coins = 7, Affection = 7, Items = 1 },
            new Holiday { Id = "midautumn", Month = 9, Day = 15, Duration = 3, Coins = 30, Affection = 8, Items = 2 }, // 农历近似
            new Holiday { Id = "halloween", Month = 10, Day = 31, Duration = 1, Coins = 10, Affection = 3, Items = 2 },
            new Holiday { Id = "christmas", Month = 12, Day = 24, Duration = 2, Coins = 25, Affection = 5, Items = 2 },
            new Holiday { Id = "childrens_day", Month = 6, Day = 1, Duration = 1, Coins = 10, Affection = 3, Items = 1 },
            new Holiday { Id = "moon_festival", Month = 8, Day = 15, Duration = 1, Coins = 15, Affection = 5, Items = 1 } // 农历近似
        };

        /// <summary>
        /// Set only by TriggerHoliday and kept only in memory, so it is null in any session where
        /// no holiday was triggered.
        /// </summary>
        private static string _currentHoliday = null;
        private static bool _loaded = false;

        private static void Load()
        {
            if (_loaded) return;
            _loaded = true;
        }

        /// <summary>
        /// Returns the id of a holiday triggered now, or null. Its rewards are paid at most once
        /// per holiday per calendar year, through the holiday_&lt;id&gt;_&lt;year&gt; marker.
        /// </summary>
        public static string CheckToday()
        {
            Load();
            DateTime now = DateTime.Now;
            foreach (var h in Holidays)
            {
                // 1月22-2月19的近似春节
                if (h.Id == "spring_fest" && !((now.Month == 1 && now.Day >= 22 && now.Day <= 31) || (now.Month == 2 && now.Day <= 19))) continue;
                // The start date is built in the current year. For christmas, duration 2 gives Dec
                // 24 through Dec 25, and midautumn covers Sep 15-17.
                DateTime start = new DateTime(now.Year, h.Month, h.Day);
                DateTime end = start.AddDays(h.Duration - 1);
                if (now.Date >= start && now.Date <= end)
                {
                    string marker = "holiday_" + h.Id + "_" + now.Year;
                    // When the first matching holiday has already paid out this year, the method
                    // returns null without checking later entries. An overlapping holiday listed
                    // later is not reached that day.
                    if (MarkerManager.Has(marker)) return null;
                    MarkerManager.Set(marker, "1");
                    TriggerHoliday(h);
                    return h.Id;
                }
            }
            return null;
        }

        public static string GetCurrentHolidayName()
        {
            return string.IsNullOrEmpty(_currentHoliday) ? null : LocManager.Get("holiday_name_" + _currentHoliday);
        }

        /// <summary>
        /// True only after a holiday was triggered in this process and its name text is not empty.
        /// </summary>
        public static bool IsHolidayActive { get { return !string.IsNullOrEmpty(GetCurrentHolidayName()); } }

        /// <summary>
        /// Prints the greeting lines with a 300 ms pause after each, then grants the table's coins,
        /// affection and random items, with each reward guarded by a value above 0. Affection is
        /// saved right after it changes.
        /// </summary>
        private static void TriggerHoliday(Holiday h)
        {
            _currentHoliday = h.Id;
            ConsoleHelper.WriteLine();
            ConsoleHelper.DrawSeparator('★', 36, Constants.HighlightColor);
            ConsoleHelper.WriteColoredLine("  " + LocManager.Get("holiday_name_" + h.Id), Constants.HighlightColor);
            ConsoleHelper.WriteLine();
            string[] greet = LocManager.GetList("holiday_greet_" + h.Id);
            if (greet.Length > 0 && !greet[0].StartsWith("holiday_greet_"))
            {
                foreach (string line in greet)
                { ConsoleHelper.WriteCat(line); ConsoleHelper.WriteLine(); ConsoleHelper.Sleep(300); }
            }
            else
            { ConsoleHelper.WriteCat(LocManager.Get("holiday_default_greet", LocManager.Get("holiday_name_" + h.Id))); ConsoleHelper.WriteLine(); }
            ConsoleHelper.WriteLine();
            if (h.Coins > 0) { ShopManager.AddCoins(h.Coins); ConsoleHelper.WriteSuccess(LocManager.Get("holiday_reward_coins", h.Coins)); ConsoleHelper.WriteLine(); }
            if (h.Affection > 0) { Program.haogan?.change(h.Affection, true); Program.haogan?.save(); ConsoleHelper.WriteSuccess(LocManager.Get("holiday_reward_aff", h.Affection)); ConsoleHelper.WriteLine(); }
            if (h.Items > 0) { Program.item?.randomgetitem(h.Items); ConsoleHelper.WriteSuccess(LocManager.Get("holiday_reward_items", h.Items)); ConsoleHelper.WriteLine(); }
            ConsoleHelper.DrawSeparator('★', 36, Constants.HighlightColor);
            ConsoleHelper.WriteLine();
            PhotoAlbum.Snap("holiday_" + h.Id); Program.achievements?.Unlock("holiday_first");
            if (h.Id == "childrens_day") Program.achievements?.Unlock("holiday_child");
            if (h.Id == "moon_festival") Program.achievements?.Unlock("holiday_moon");
            // Runs after the current holiday's marker was set in CheckToday, so this holiday
            // counts toward the season checks.
            CheckSeasonalHolidays();
        }

        private static void CheckSeasonalHolidays()
        {
            // HasPrefix matches the year-suffixed markers, so a holiday seen in any year counts.
            // The four seasons each need at least one of their listed holidays.
            bool spring = MarkerManager.HasPrefix("holiday_spring_fest") || MarkerManager.HasPrefix("holiday_valentine") || MarkerManager.HasPrefix("holiday_catday");
            bool summer = MarkerManager.HasPrefix("holiday_tanabata");
            bool autumn = MarkerManager.HasPrefix("holiday_midautumn") || MarkerManager.HasPrefix("holiday_halloween");
            bool winter = MarkerManager.HasPrefix("holiday_christmas") || MarkerManager.HasPrefix("holiday_newyear");
            if (spring && summer && autumn && winter) Program.achievements?.Unlock("holiday_all4");
            if (MarkerManager.HasPrefix("holiday_catday")) Program.achievements?.Unlock("holiday_catday");
        }
    }

    /// <summary>
    /// 约会系统：按季节4种约会，完整叙事
    /// </summary>
    public static class DateSystem
    {
        /// <summary>
        /// Refuses without charging anything when affection is below 50. The 50 coins must be spent
        /// successfully before two actions are used and the date is played.
        /// </summary>
        public static bool Start()
        {
            int aff = Program.haogan?.get() ?? 0;
            if (aff < 50) { ConsoleHelper.WriteCat(LocManager.Get("date_locked")); ConsoleHelper.WriteLine(); return false; }
            if (!ShopManager.SpendCoins(50)) { ConsoleHelper.WriteCat(LocManager.Get("date_no_coins")); ConsoleHelper.WriteLine(); return false; }
            Program.days.change_action(2); Program.days.save();
            // 根据季节选择约会类型
            string type;
            // Spring gives picnic, Summer festival, Autumn starwatch, and any other season indoor.
            SeasonSystem.Season season = SeasonSystem.CurrentSeason;
            if (season == SeasonSystem.Season.Spring) type = "picnic";
            else if (season == SeasonSystem.Season.Summer) type = "festival";
            else if (season == SeasonSystem.Season.Autumn) type = "starwatch";
            else type = "indoor";
            // The seen marker is set before the date plays. date_all4 below needs all four types,
            // so dates in all four seasons are needed.
            MarkerManager.Set("date_seen_" + type, "1");
            PlayDate(type, aff);
            ReplaySystem.Log("date_" + type);
            // The date count is kept in a marker, so it persists between sessions.
            int cnt = MarkerManager.GetInt("cnt_date", 0) + 1; MarkerManager.Set("cnt_date", cnt.ToString());
            if (cnt >= 5) Program.achievements?.Unlock("date_5");
            if (cnt >= 10) Program.achievements?.Unlock("date_10");
            if (MarkerManager.Has("date_seen_picnic") && MarkerManager.Has("date_seen_festival") && MarkerManager.Has("date_seen_starwatch") && MarkerManager.Has("date_seen_indoor"))
                Program.achievements?.Unlock("date_all4");
            TaskManager.OnAction("date");
            return true;
        }

        private static void PlayDate(string type, int aff)
        {
            ConsoleHelper.WriteLine();
            ConsoleHelper.DrawSeparator('*', 36, Constants.HighlightColor);
            ConsoleHelper.WriteColoredLine("  " + LocManager.Get("date_title_" + type), Constants.HighlightColor);
            ConsoleHelper.WriteLine();
            // 三场景
            PlayScene(LocManager.GetList("date_" + type + "_s1"), 1);
            // Affection picks the middle-scene variant: below 100 is 0, 100-199 is 1, 200-499 is
            // 2, 500 and up is 3.
            int affLvl = aff >= 500 ? 3 : aff >= 200 ? 2 : aff >= 100 ? 1 : 0;
            string[] s2 = LocManager.GetList("date_" + type + "_s2_" + affLvl);
            // Falls back to variant 0 when the chosen list is empty or its first entry starts with
            // "date_", which is treated as untranslated text.
            if (s2.Length == 0 || s2[0].StartsWith("date_")) s2 = LocManager.GetList("date_" + type + "_s2_0");
            PlayScene(s2, 2);
            PlayScene(LocManager.GetList("date_" + type + "_s3"), 3);
            // For example, affection 250 gives level 2 and a reward of 5 + 2*3 = 11 affection.
            int reward = 5 + affLvl * 3;
            Program.haogan.change(reward, true); Program.haogan.save();
            ConsoleHelper.WriteSuccess(LocManager.Get("date_reward", reward));
            ConsoleHelper.DrawSeparator('*', 36, Constants.HighlightColor);
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// A line prefix picks the speaker: [C] cat, [M] master, [S] system, and the 3-character
        /// prefix is removed. Lines without a prefix are spoken by the cat. Each line is followed
        /// by a 400 ms pause, and scenes 1 and 2 get 300 ms more.
        /// </summary>
        private static void PlayScene(string[] lines, int sceneNum)
        {
            if (lines.Length == 0) return;
            foreach (string line in lines)
            {
                if (line.StartsWith("[C]")) ConsoleHelper.WriteCat(line.Substring(3));
                else if (line.StartsWith("[M]")) ConsoleHelper.WriteMaster(line.Substring(3));
                else if (line.StartsWith("[S]")) ConsoleHelper.WriteSystem(line.Substring(3));
                else ConsoleHelper.WriteCat(line);
                ConsoleHelper.WriteLine();
                ConsoleHelper.Sleep(400);
            }
            if (sceneNum < 3) ConsoleHelper.Sleep(300);
        }
    }

    /// <summary>
    /// 收集图鉴系统：9类统一管理
    /// </summary>
    public static class CollectionSystem
    {
        private static readonly string[] FishIds = { "fish_2", "fish_3", "fish_4", "fish_5" };
        /// <summary>
        /// Ids are item numbers checked as grown_plant_&lt;id&gt; markers. An entry below 0 is
        /// never counted as done but is still part of the total.
        /// </summary>
        private static readonly int[] PlantItemIds = { 6, 0, 4, 10, -1, 2, 7, 16 };
        private static readonly string[] RecipeIds = {
            "grilled_fish","fish_feast","catmint_tea","love_bento","energy_ball","comfort_soup",
            "golden_treat","party_platter","sleepy_snack","lucky_charm","cat_pudding","sun_soup",
            "wake_coffee","rainbow_candy","star_cake","fish_pancake","cream_stew","moonlight_tea",
            "cat_sushi","honey_drop"
        };
        /// <summary>
        /// Must match NpcVisitor's order, because the visit count is read from the save file by
        /// index.
        /// </summary>
        private static readonly string[] NpcIds = { "tora", "mike", "shiro", "kuro", "hana" };
        /// <summary>
        /// Must match HolidaySystem's Ids, because counting uses the holiday_&lt;id&gt; marker
        /// prefix.
        /// </summary>
        private static readonly string[] HolidayIds = { "newyear", "valentine", "catday", "spring_fest", "tanabata", "midautumn", "halloween", "christmas", "childrens_day", "moon_festival" };
        private static readonly string[] WeatherIds = { "sunny", "cloudy", "rainy", "windy", "snowy", "stormy" };
        private static readonly string[] DressIds = { "ribbon", "scarf", "hat", "cape", "yukata", "maid", "dress", "tail" };
        private static readonly string[] AdventureIds = { "adv_discover_1", "adv_discover_2", "adv_discover_3", "adv_discover_4", "adv_discover_5" };

        /// <summary>
        /// Returns how many entries of one category are done, mostly by checking markers. An
        /// unknown category returns 0.
        /// </summary>
        private static int CountCategory(string category)
        {
            int count = 0;
            switch (category)
            {
                case "fish":
                    foreach (string id in FishIds)
                        if (MarkerManager.Has(id)) count++;
                    break;
                case "plant":
                    foreach (int pid in PlantItemIds)
                    {
                        if (pid >= 0 && MarkerManager.Has("grown_plant_" + pid)) count++;
                    }
                    break;
                case "recipe":
                    foreach (string id in RecipeIds)
                        if (MarkerManager.Has("recipe_" + id)) count++;
                    break;
                case "npc":
                    foreach (string id in NpcIds)
                    {
                        int idx = GetNpcIndex(id);
                        // Reads the save file again for each NPC, so the count reflects what
                        // NpcVisitor last saved, not its in-memory state.
                        if (idx >= 0 && GetNpcVisitCount(idx) > 0) count++;
                    }
                    break;
                case "holiday":
                    foreach (string id in HolidayIds)
                        if (MarkerManager.HasPrefix("holiday_" + id)) count++;
                    break;
                case "weather":
                    foreach (string id in WeatherIds)
                        if (MarkerManager.Has("weather_seen_" + id)) count++;
                    break;
                case "item":
                    if (item.quantity != null)
                        for (int i = 0; i < item.quantity.Length; i++)
                            if (item.quantity[i] > 0) count++;
                    break;
                case "dress":
                    foreach (string id in DressIds)
                        if (MarkerManager.Has("dress_owned_" + id)) count++;
                    break;
                case "adventure":
                    foreach (string id in AdventureIds)
                        if (MarkerManager.Has(id)) count++;
                    break;
            }
            return count;
        }

        private static int TotalCategory(string category)
        {
            switch (category)
            {
                case "fish": return FishIds.Length;
                case "plant": return PlantItemIds.Length;
                case "recipe": return RecipeIds.Length;
                case "npc": return NpcIds.Length;
                case "holiday": return HolidayIds.Length;
                case "weather": return WeatherIds.Length;
                // The item count is every inventory slot with quantity above 0. It measures what
                // is currently held, so it drops when items are used. Its length is not tied to
                // ItemCount.
                case "item": return Constants.ItemCount; // 总道具种数
                case "dress": return DressIds.Length;
                case "adventure": return AdventureIds.Length;
            }
            return 0;
        }

        private static int GetNpcIndex(string id)
        {
            for (int i = 0; i < NpcIds.Length; i++) if (NpcIds[i] == id) return i;
            return -1;
        }

        /// <summary>
        /// Returns the visit count (third field) from the first line whose index matches. Only
        /// three fields are needed here, while NpcVisitor.Load needs four.
        /// </summary>
        private static int GetNpcVisitCount(int idx)
        {
            // 从 npcs.nyasave 读取访问次数
            string data = SaveHelper.LoadEncrypted(Constants.NpcFile);
            if (string.IsNullOrEmpty(data)) return 0;
            foreach (string line in data.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] p = line.Split('|');
                if (p.Length < 3) continue;
                int i; if (!int.TryParse(p[0], out i) || i != idx) continue;
                int v; return int.TryParse(p[2], out v) ? v : 0;
            }
            return 0;
        }

        /// <summary>
        /// Adds done and total over all nine categories, so larger categories weigh more in the
        /// percentage than small ones.
        /// </summary>
        public static int GetCompletionPercent()
        {
            string[] cats = { "fish", "plant", "recipe", "npc", "holiday", "weather", "item", "dress", "adventure" };
            int total = 0, done = 0;
            foreach (string c in cats)
            {
                done += CountCategory(c);
                total += TotalCategory(c);
            }
            // Integer division rounds down. For example, 40 of 97 is 41%. The total is
            // 4+8+20+5+10+6+31+8+5 = 97 collection entries.
            return total > 0 ? done * 100 / total : 0;
        }

        /// <summary>
        /// Coin rewards at 25%, 50% and 75% (20, 50 and 100 coins) are paid once each through
        /// markers. The achievement unlocks are attempted on every call while the percentage is at
        /// or above the threshold.
        /// </summary>
        public static void CheckCompletionRewards()
        {
            int pct = GetCompletionPercent();
            if (pct >= 25 && !MarkerManager.Has("collection_reward_25")) { MarkerManager.Set("collection_reward_25", "1"); ShopManager.AddCoins(20); }
            if (pct >= 25) Program.achievements?.Unlock("collection_25");
            if (pct >= 50 && !MarkerManager.Has("collection_reward_50")) { MarkerManager.Set("collection_reward_50", "1"); ShopManager.AddCoins(50); }
            if (pct >= 50) Program.achievements?.Unlock("collection_50");
            if (pct >= 75 && !MarkerManager.Has("collection_reward_75")) { MarkerManager.Set("collection_reward_75", "1"); ShopManager.AddCoins(100); }
            if (pct >= 75) Program.achievements?.Unlock("collection_75");
            if (pct >= 100) Program.achievements?.Unlock("collection_100");
        }

        /// <summary>
        /// Checks rewards first, so opening the collection can grant coins before the table is
        /// shown.
        /// </summary>
        public static void Display()
        {
            CheckCompletionRewards();
            ConsoleHelper.DrawBox(LocManager.Get("collection_title"), ConsoleColor.Cyan);
            ConsoleHelper.WriteLine();
            string[] cats = { "fish", "plant", "recipe", "npc", "holiday", "weather", "item", "dress", "adventure" };
            foreach (string c in cats)
            {
                int done = CountCategory(c);
                int total = TotalCategory(c);
                string name = LocManager.Get("collection_cat_" + c);
                // The category name is left-aligned in a 6-character field, and a count turns
                // green only when done equals total.
                ConsoleHelper.WriteColored(string.Format("  {0,-6} ", name), ConsoleColor.White);
                ConsoleHelper.WriteColoredLine(done + "/" + total, done == total ? ConsoleColor.Green : ConsoleColor.DarkGray);
            }
            ConsoleHelper.WriteLine();
            int pct = GetCompletionPercent();
            ConsoleHelper.WriteColoredLine(LocManager.Get("collection_total", pct), Constants.HighlightColor);
            ConsoleHelper.WriteLine();
        }
    }
}
