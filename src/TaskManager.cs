/*
 * Tracks two sets of quests and pays coins through ShopManager.AddCoins when a goal is reached.
 * Three daily quests are drawn at random from one pool, and the one-time quests come from a fixed
 * list. Load rebuilds both lists from an encrypted text file, fills in any one-time quests it
 * lacks, and redraws the daily quests once the game day has passed the stored one. Gameplay
 * reports actions to OnAction and affection changes to OnAffection, which advance matching quests.
 * Markers named once_ plus the quest id record paid one-time quests outside the quest file.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace 猫娘
{
    /// <summary>
    /// 任务系统：每日随机3个任务，完成奖励喵币
    /// </summary>
    public static class TaskManager
    {
        /// <summary>
        /// Quest is a struct, so code that changes a quest works on a copy taken from the list and
        /// must write it back by index.
        /// </summary>
        private struct Quest
        {
            public string Id;
            public int Goal;
            public int Progress;
            public int Reward;
            public bool Claimed;
            /// <summary>
            /// Set from the o_ id prefix when loading, and that is what sorts a quest into the
            /// one-time list.
            /// </summary>
            public bool Once; // 一次性任务标记
        }

        /// <summary>
        /// Daily quests for the day held in _day. There are three after each redraw.
        /// </summary>
        private static List<Quest> _daily = new List<Quest>();
        private static List<Quest> _once = new List<Quest>();
        /// <summary>
        /// Game day the daily quests were drawn for. Load compares it with the current day to
        /// decide whether to redraw.
        /// </summary>
        private static int _day;
        private static readonly Random _rand = new Random();

        // 每日随机池
        private static readonly (string Id, int Goal, int Reward)[] DailyPool =
        {
            ("pet",  3, 5),
            ("hug",  2, 5),
            ("game", 2, 8),
            ("chat", 3, 5),
            ("use",  1, 3),
            ("travel", 1, 10),
            ("buy",  1, 5),
            ("joke", 2, 3),
            ("sign", 1, 3),
            ("feed", 1, 5),
            ("whine", 1, 3),
        };

        // 一次性任务池（Id -> (Goal, Reward)）
        private static readonly (string Id, int Goal, int Reward)[] OncePool =
        {
            ("o_pet",      1, 5),
            ("o_hug",      1, 5),
            ("o_game",     1, 8),
            ("o_sign",     1, 3),
            ("o_joke",     1, 3),
            ("o_chat",     1, 5),
            ("o_travel",   1, 10),
            ("o_buy",      1, 5),
            ("o_use",      1, 5),
            ("o_feed",     1, 5),
            ("o_game_5",   5, 20),
            ("o_aff_50",   1, 15),
            ("o_aff_100",  1, 30),
        };

        /// <summary>
        /// Only calls Load.
        /// </summary>
        public static void Initialize()
        {
            Load();
        }

        /// <summary>
        /// Each non-empty line is either day=N or Id|Goal|Progress|Reward, with an optional |c for
        /// claimed. Lines with fewer than three fields are skipped. Numbers that cannot be parsed
        /// fall back to goal 1, progress 0 and reward 5. With no saved data, both lists are built
        /// fresh and the new draw is saved.
        /// </summary>
        public static void Load()
        {
            _daily.Clear();
            _once.Clear();
            string data = SaveHelper.LoadEncrypted(Constants.TaskFile);
            if (string.IsNullOrEmpty(data))
            {
                InitOnce();
                RefreshDaily();
                return;
            }
            foreach (string line in data.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (line.StartsWith("day="))
                {
                    // A bad number leaves _day at 0, which triggers a redraw below whenever the
                    // current day is above 0.
                    int.TryParse(line.Substring(4), out _day);
                    continue;
                }
                var p = line.Split('|');
                if (p.Length >= 3)
                {
                    var q = new Quest
                    {
                        Id = p[0],
                        Goal = int.TryParse(p[1], out var g) ? g : 1,
                        Progress = int.TryParse(p[2], out var pr) ? pr : 0,
                        Reward = p.Length >= 4 && int.TryParse(p[3], out var rw) ? rw : 5,
                        Claimed = p.Length >= 5 && p[4] == "c",
                        Once = p[0].StartsWith("o_") // 一次性任务ID以o_开头
                    };
                    if (q.Once) _once.Add(q);
                    else _daily.Add(q);
                }
            }
            // Adds any pool entry the file lacked, so one-time quests in OncePool appear even in
            // saves that do not list them.
            InitOnce(); // 确保一次性任务池里的都已生成
            // 跨天则刷新每日任务
            if ((Program.days?.day ?? 1) > _day)
                RefreshDaily();
        }

        // 初始化一次性任务（如果没存过就生成）
        private static void InitOnce()
        {
            // Missing one-time quests start with zero progress, and count as claimed when their
            // once_ marker already exists.
            foreach (var (id, goal, reward) in OncePool)
            {
                if (!_once.Exists(q => q.Id == id))
                {
                    // 检查是否已领取过
                    bool claimed = MarkerManager.Has("once_"+id);
                    _once.Add(new Quest { Id=id, Goal=goal, Reward=reward, Once=true, Claimed=claimed });
                }
            }
        }

        public static void Save()
        {
            var sb = new StringBuilder();
            // Stores the day the daily quests were drawn for, so loading on that day does not
            // reshuffle them and loading on a later day does.
            sb.AppendLine("day=" + _day);
            // Daily quests are written before one-time ones. Load separates them again by id
            // prefix, not by order.
            foreach (var q in _daily)
                sb.AppendLine($"{q.Id}|{q.Goal}|{q.Progress}|{q.Reward}{(q.Claimed?"|c":"")}");
            foreach (var q in _once)
                sb.AppendLine($"{q.Id}|{q.Goal}|{q.Progress}|{q.Reward}{(q.Claimed?"|c":"")}");
            SaveHelper.SaveEncrypted(Constants.TaskFile, sb.ToString());
        }

        /// <summary>
        /// Replaces the daily list with three fresh, unclaimed quests for the current day, using
        /// day 1 when no day tracker exists, and saves.
        /// </summary>
        public static void RefreshDaily()
        {
            _daily.Clear();
            _day = Program.days?.day ?? 1;
            // Fisher-Yates 洗牌取前 3
            var shuffled = new List<(string Id, int Goal, int Reward)>(DailyPool);
            // Each step swaps position i with a random j from 0 to i inclusive. At i = 10, any of
            // the 11 entries can land last.
            for (int i = shuffled.Count - 1; i > 0; i--)
            {
                int j = _rand.Next(i + 1);
                var tmp = shuffled[i]; shuffled[i] = shuffled[j]; shuffled[j] = tmp;
            }
            // Takes the first three of the shuffle, so no quest repeats within a day.
            for (int i = 0; i < 3 && i < shuffled.Count; i++)
                _daily.Add(new Quest { Id = shuffled[i].Id, Goal = shuffled[i].Goal, Reward = shuffled[i].Reward });
            Save();
        }

        // 动作触发（对应游戏主循环的选项）
        public static void OnAction(string actionId)
        {
            // Skill experience is added for every action, whether or not a quest matches.
            SkillTree.AddExp(actionId);
            bool changed = false;
            // Daily quest ids equal the action, and one-time ids add the o_ prefix, so buy
            // advances both buy and o_buy.
            changed |= DoProgress(_daily, actionId);
            changed |= DoProgress(_once, "o_" + actionId);
            // 一次性任务：普通游戏
            if (actionId == "game") changed |= DoProgress(_once, "o_game_5");
            // changed becomes true only when a quest pays out, so progress that does not finish a
            // quest does not trigger a save here.
            if (changed) Save();
        }

        // 好感度触发
        public static void OnAffection(int value)
        {
            // With a value of 120, o_aff_50 and o_aff_100 both pay out in the same call if neither
            // is claimed yet.
            bool changed = false;
            for (int i = 0; i < _once.Count; i++)
            {
                var q = _once[i];
                if (q.Claimed) continue;
                bool shouldClaim = false;
                // The marker is checked and set before paying, so the reward is paid at most once,
                // even if the quest list is rebuilt.
                if (q.Id == "o_aff_50" && value >= 50 && !MarkerManager.Has("once_o_aff_50")) { shouldClaim = true; MarkerManager.Set("once_o_aff_50", "1"); }
                if (q.Id == "o_aff_100" && value >= 100 && !MarkerManager.Has("once_o_aff_100")) { shouldClaim = true; MarkerManager.Set("once_o_aff_100", "1"); }
                if (shouldClaim)
                {
                    q.Claimed = true; changed = true;
                    ShopManager.AddCoins(q.Reward);
                    ConsoleHelper.WriteSuccess(LocManager.Get("task_complete", LocManager.Get("task_name_"+q.Id), q.Reward));
                    ConsoleHelper.WriteLine();
                    // q is a struct copy, so the change has to be written back into the list.
                    _once[i] = q;
                }
            }
            if (changed) Save();
        }

        private static bool DoProgress(List<Quest> list, string actionId)
        {
            bool changed = false;
            // For one-time quests, the key is built from the prefixed id, matching the keys
            // InitOnce and OnAffection use.
            string markerKey = "once_" + actionId;
            // A reference comparison picks out the one-time list, the only list whose rewards
            // depend on markers.
            bool isOncePool = list == _once;
            for (int i = 0; i < list.Count; i++)
            {
                var q = list[i];
                if (q.Claimed || q.Id != actionId) continue;
                q.Progress++;
                // On reaching its goal, a daily quest always pays. A one-time quest pays only if
                // its marker is absent; otherwise it stays unclaimed, with no reward and no hint.
                if (q.Progress >= q.Goal && !q.Claimed)
                {
                    // 一次性任务：已领取过（靠 marker 判断）则不再发奖
                    if (!isOncePool || !MarkerManager.Has(markerKey))
                    {
                        q.Claimed = true;
                        ShopManager.AddCoins(q.Reward);
                        ConsoleHelper.WriteSuccess(LocManager.Get("task_complete", LocManager.Get("task_name_"+q.Id), q.Reward));
                        ConsoleHelper.WriteLine();
                        changed = true;
                        if (isOncePool) MarkerManager.Set(markerKey, "1");
                    }
                }
                else
                    // 联动提示——告诉玩家进度
                    ConsoleHelper.WriteColoredLine("  " + LocManager.Get("task_progress_hint",
                        LocManager.Get("task_name_" + q.Id), q.Progress, q.Goal), ConsoleColor.DarkGray);
                // Stores the updated struct; without this, the increment and the claim would be
                // lost.
                list[i] = q;
            }
            return changed;
        }

        /// <summary>
        /// One-time quests get a section only while at least one is unclaimed, and only the
        /// unclaimed ones are listed. Daily quests follow, each with its progress or a claimed
        /// label, then a count of claimed against total.
        /// </summary>
        public static void Display()
        {
            // 一次性任务
            int done = 0;
            if (_once.Exists(q => !q.Claimed))
            {
                ConsoleHelper.DrawBox(LocManager.Get("task_title_once"), ConsoleColor.Cyan);
                ConsoleHelper.WriteLine();
                foreach (var q in _once)
                {
                    if (q.Claimed) { done++; continue; }
                    PrintQuest(q);
                }
                ConsoleHelper.WriteLine();
            }
            // 每日任务
            ConsoleHelper.DrawBox(LocManager.Get("task_title"), ConsoleColor.Yellow);
            ConsoleHelper.WriteLine();
            if (_daily.Count == 0)
            {
                ConsoleHelper.WriteSystem(LocManager.Get("task_empty"));
                ConsoleHelper.WriteLine();
                return;
            }
            int claimed = 0;
            for (int i = 0; i < _daily.Count; i++)
            {
                var q = _daily[i];
                string name = LocManager.Get("task_name_" + q.Id);
                string status = q.Claimed ? LocManager.Get("task_claimed") : $"{q.Progress}/{q.Goal}";
                ConsoleColor col = q.Claimed ? ConsoleColor.Green : ConsoleColor.White;
                ConsoleHelper.WriteColored($"  {i+1}. ", ConsoleColor.DarkGray);
                ConsoleHelper.WriteColored($"{name}  ", col);
                ConsoleHelper.WriteColoredLine($"{status}  +{q.Reward} {LocManager.Get("shop_coin_unit")}", q.Claimed ? ConsoleColor.Green : ConsoleColor.DarkGray);
                if (q.Claimed) claimed++;
            }
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine(LocManager.Get("task_progress", claimed, _daily.Count), ConsoleColor.DarkGray);
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// Prints one one-time quest as its name and reward, without progress.
        /// </summary>
        private static void PrintQuest(Quest q)
        {
            string name = LocManager.Get("task_name_" + q.Id);
            ConsoleColor col = q.Claimed ? ConsoleColor.Green : ConsoleColor.White;
            ConsoleHelper.WriteColored("  * ", ConsoleColor.DarkGray);
            ConsoleHelper.WriteColored($"{name}  ", col);
            ConsoleHelper.WriteColoredLine($"+{q.Reward} {LocManager.Get("shop_coin_unit")}", q.Claimed ? ConsoleColor.Green : ConsoleColor.DarkGray);
        }
    }
}
