/*
 * Keeps the cat's personality, the tendency counters that can change it, the speech tone and the
 * custom catchphrase, all in MarkerManager. Callers pass each interaction to RecordInteraction.
 * CheckCultivate later switches to the personality whose counter leads the current one's by at
 * least 3, unless the lock is on. A manual Set switches directly and wipes all counters. The
 * current id picks the dialogue key prefix, mood bias and per-action bonuses, and Decorate appends
 * the tone suffix and, by chance, the catchphrase to lines the cat says.
 */
using System;

namespace 猫娘
{
    /// <summary>
    /// 性格养成系统
    /// 在 6 种基础性格里选一种当「当前性格」，性格会影响猫娘回应池、
    /// 心情倾向、部分互动的亲密度与能量获得；也可以根据主人平时
    /// 怎么对待猫娘来「养」出合适的性格——累计某类互动明显领先后，
    /// 性格换成与互动最契合的那一个（养成模式）。
    /// </summary>
    public static class PersonalitySystem
    {
        // id / 展示名 term / 气质描述 term / emoji
        private static readonly (string id, string name, string desc, string emoji)[] _personalities = new[]
        {
            ("tsundere", "person_name_tsundere", "person_desc_tsundere", "(=`~´)"),
            ("gentle",   "person_name_gentle",   "person_desc_gentle",   "(=^-^=)"),
            ("lively",   "person_name_lively",   "person_desc_lively",   "(*>w<*)"),
            ("lazy",     "person_name_lazy",     "person_desc_lazy",     "(-.-)zZ"),
            ("clingy",   "person_name_clingy",   "person_desc_clingy",   "(>w<)"),
            ("aloof",    "person_name_aloof",    "person_desc_aloof",    "(-_-)"),
        };

        /// <summary>
        /// Used only for the catchphrase roll in ApplyCatchphrase.
        /// </summary>
        private static readonly Random _rand = new Random();

        private static bool ExistsPersonality(string id)
        {
            // Exact, case-sensitive match against the six ids in _personalities.
            foreach (var p in _personalities) if (p.id == id) return true;
            return false;
        }

        /// <summary>按 id 取性格四元组（找不到返回默认）</summary>
        private static (string id, string name, string desc, string emoji) FindPersonality(string id)
        {
            foreach (var p in _personalities) if (p.id == id) return p;
            // An unknown id falls back to gentle's entry. A stored unrecognized id therefore shows
            // gentle's name and emoji, while CurrentId still returns the raw string.
            return _personalities[1]; // gentle
        }

        /// <summary>当前性格 id（未选过则默认 gentle）</summary>
        public static string CurrentId => MarkerManager.Get("personality") ?? "gentle";

        /// <summary>当前性格展示名</summary>
        public static string CurrentName => LocManager.Get(FindPersonality(CurrentId).name);

        /// <summary>当前性格 emoji</summary>
        public static string CurrentEmoji => FindPersonality(CurrentId).emoji;

        /// <summary>性格锁定开关</summary>
        public static bool IsLocked => MarkerManager.Has("personality_locked");

        /// <summary>是否 6 种性格都切换过</summary>
        private static bool AllSet()
        {
            // The starting gentle default counts only after personality_set_gentle has been
            // written by Set or CheckCultivate.
            foreach (var p in _personalities)
                if (!MarkerManager.Has("personality_set_" + p.id)) return false;
            return true;
        }

        /// <summary>某性格的「被养出来的倾向」计数</summary>
        private static int Tendency(string id) =>
            MarkerManager.GetInt("personality_tend_" + id, 0);

        /// <summary>手动切换性格</summary>
        public static void Set(string id)
        {
            if (!ExistsPersonality(id))
            {
                ConsoleHelper.WriteCat(LocManager.Get("person_unknown"));
                ConsoleHelper.WriteLine();
                return;
            }
            // Choosing the current personality does nothing, so counters are not cleared and no
            // achievement is checked.
            if (id == CurrentId)
            {
                ConsoleHelper.WriteCat(LocManager.Get("person_same", CurrentName));
                ConsoleHelper.WriteLine();
                return;
            }
            // Set also removes every tendency counter, unlike CheckCultivate, so after a manual
            // switch cultivation starts again from zero.
            MarkerManager.Set("personality", id);
            MarkerManager.Set("personality_set_" + id, "1");
            // 切换后清空养成倾向计数，重新由本次主人的相处方式决定
            foreach (var p in _personalities)
                MarkerManager.Remove("personality_tend_" + p.id);

            var sel = FindPersonality(id);
            ConsoleHelper.WriteCat(LocManager.Get("person_set", LocManager.Get(sel.name), sel.emoji));
            ConsoleHelper.WriteLine();
            // Only Set requests personality_first; CheckCultivate requests personality_cultivate
            // instead.
            Program.achievements?.Unlock("personality_first");
            if (AllSet()) Program.achievements?.Unlock("personality_all");
        }

        /// <summary>切换性格锁定</summary>
        public static void ToggleLock()
        {
            // The lock is the existence of the marker key; its stored value is never read.
            if (IsLocked)
            {
                MarkerManager.Remove("personality_locked");
                ConsoleHelper.WriteCat(LocManager.Get("person_unlock"));
            }
            else
            {
                MarkerManager.Set("personality_locked", "1");
                ConsoleHelper.WriteCat(LocManager.Get("person_lock"));
            }
            ConsoleHelper.WriteLine();
        }

        /// <summary>展示性格列表与当前性格</summary>
        public static void Display()
        {
            ConsoleHelper.DrawBox(LocManager.Get("person_title"), ConsoleColor.Cyan);
            ConsoleHelper.WriteLine();
            // Read once so every row compares against the same id.
            string current = CurrentId;
            foreach (var p in _personalities)
            {
                bool isCur = p.id == current;
                ConsoleHelper.WriteColored(
                    $"  [{p.id}] {p.emoji} {LocManager.Get(p.name)}", isCur ? ConsoleColor.Yellow : ConsoleColor.White);
                if (isCur)
                ConsoleHelper.WriteColored(
                    $"  [{LocManager.Get("person_current_tag")}]", ConsoleColor.Green);
                ConsoleHelper.WriteLine();
                ConsoleHelper.WriteColoredLine(
                    "      " + LocManager.Get(p.desc), ConsoleColor.DarkGray);
                // Shows the raw counters, which are the same numbers CheckCultivate compares.
                ConsoleHelper.WriteColoredLine(
                    "      " + LocManager.Get("person_tend") + " " + Tendency(p.id),
                    ConsoleColor.DarkGray);
            }
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine(
                LocManager.Get("person_hint") + (IsLocked ? " " + LocManager.Get("person_locked_tag") : ""),
                Constants.SystemColor);
            ConsoleHelper.WriteLine();
        }

        // ==================== 回应池 ====================

        /// <summary>当前性格回应池的键名前缀</summary>
        public static string GetDialoguePoolPrefix()
        {
            // For example gentle gives talk_person_gentle; an unrecognized stored id is used as it
            // stands.
            return "talk_person_" + CurrentId;
        }

        // ==================== 倾向 ====================

        /// <summary>当前性格对心情选择的倾向</summary>
        public static MoodSystem.CatVisibleMood GetMoodBias()
        {
            // lively and clingy both map to Happy, while gentle and any unrecognized id map to
            // Calm.
            switch (CurrentId)
            {
                case "tsundere": return MoodSystem.CatVisibleMood.Tsundere;
                case "lively":   return MoodSystem.CatVisibleMood.Happy;
                case "lazy":     return MoodSystem.CatVisibleMood.Lazy;
                case "clingy":   return MoodSystem.CatVisibleMood.Happy;
                case "aloof":    return MoodSystem.CatVisibleMood.Calm;
                default:         return MoodSystem.CatVisibleMood.Calm; // gentle
            }
        }

        // ==================== 互动亲密度 / 能量 ====================

        /// <summary>当前性格对某互动的亲密度加成</summary>
        public static int GetInteractionBonus(string actionId)
        {
            // Each personality adds 1 only for its own actions. lazy and aloof add 0 here and get
            // their bonuses from GetRestEnergyBonus and GetWorkCoinPercent.
            switch (CurrentId)
            {
                case "clingy": return (actionId == "hug" || actionId == "whine") ? 1 : 0; // 只在卖萌式互动示好
                case "lively": return actionId == "joke" ? 1 : 0;                          // 只在玩闹式互动示好
                case "gentle": return (actionId == "pet" || actionId == "chat") ? 1 : 0;   // 只在顺抚式互动示好
                case "tsundere": return actionId == "tease" ? 1 : 0;                       // 只在逗弄时示好
                default: return 0;
            }
        }

        /// <summary>慵懒性格：休息能量 +10</summary>
        public static int GetRestEnergyBonus()
        {
            return CurrentId == "lazy" ? 10 : 0;
        }

        /// <summary>冷淡性格：打工铜币 +10%</summary>
        public static int GetWorkCoinPercent()
        {
            // Returns a percentage (10 means +10%), not a coin amount.
            return CurrentId == "aloof" ? 10 : 0;
        }

        // ==================== 养成 ====================

        /// <summary>根据一次互动记录养成倾向</summary>
        public static void RecordInteraction(string actionId)
        {
            string tend;
            // Any action not listed counts toward gentle, including a null id, because a null
            // string switch falls to default.
            switch (actionId)
            {
                case "tease":  tend = "tsundere"; break;
                case "game":
                case "joke":   tend = "lively";   break;
                case "rest":   tend = "lazy";     break;
                case "hug":
                case "whine":  tend = "clingy";   break;
                case "work":   tend = "aloof";    break;
                default:       tend = "gentle";   break; // pet / chat
            }
            // Counters only grow here; Set is the only place that clears them.
            MarkerManager.Set("personality_tend_" + tend, (Tendency(tend) + 1).ToString());
        }

        /// <summary>每日结算时呼叫：倾向明显领先时切换性格（不提示命令来源，只淡淡一句）</summary>
        public static void CheckCultivate()
        {
            // While locked, the personality never changes here, but RecordInteraction keeps
            // raising the counters.
            if (IsLocked) return;
            string cur = CurrentId;
            int curT = Tendency(cur);
            string best = cur;
            // Starting at -1 makes the first entry the initial best. Because the comparison is
            // strict, ties keep the earliest entry in array order.
            int bestT = -1;
            foreach (var p in _personalities)
            {
                int t = Tendency(p.id);
                if (t > bestT) { bestT = t; best = p.id; }
            }
            // 领先当前性格 3 次以上才切换（防止一两个命令就改写性格）
            if (best != cur && bestT >= curT + 3)
            {
                // Example: current gentle at 2 with clingy at 5 switches, because 5 >= 2 + 3;
                // clingy at 4 does not. A tie at the top can never pass this check. Counters are
                // not reset here, so the new personality keeps its lead.
                MarkerManager.Set("personality", best);
                MarkerManager.Set("personality_set_" + best, "1");
                var sel = FindPersonality(best);
                ConsoleHelper.WriteLine();
                ConsoleHelper.WriteColoredLine(
                    LocManager.Get("person_evolve", LocManager.Get(sel.name), sel.emoji),
                    Constants.HighlightColor);
                ConsoleHelper.WriteLine();
                Program.achievements?.Unlock("personality_cultivate");
                if (AllSet()) Program.achievements?.Unlock("personality_all");
            }
        }

        // ==================== 语调与口癖 ====================

        /// <summary>当前说话语调</summary>
        public static string CurrentTone =>
            MarkerManager.Get("speech_tone") ?? "";

        /// <summary>
        /// The only valid tone ids; SetTone rejects anything else.
        /// </summary>
        private static readonly string[] _tones = new[] { "genki", "darui", "sweet", "cool", "soft", "tsun" };

        private static bool ExistsTone(string id)
        {
            foreach (var t in _tones) if (t == id) return true;
            return false;
        }

        /// <summary>是否 6 种语调都体验过</summary>
        private static bool AllTones()
        {
            // All six personality_set_-style tone markers must exist, and only SetTone writes
            // them.
            foreach (var t in _tones)
                if (!MarkerManager.Has("speech_tone_tried_" + t)) return false;
            return true;
        }

        /// <summary>切换语调</summary>
        public static void SetTone(string id)
        {
            if (!ExistsTone(id))
            {
                ConsoleHelper.WriteCat(LocManager.Get("tone_unknown"));
                ConsoleHelper.WriteLine();
                return;
            }
            // Unlike Set, choosing the current tone again is accepted and prints the confirmation
            // again.
            MarkerManager.Set("speech_tone", id);
            MarkerManager.Set("speech_tone_tried_" + id, "1");
            ConsoleHelper.WriteCat(LocManager.Get("tone_set", LocManager.Get("tone_name_" + id)));
            ConsoleHelper.WriteLine();
            if (AllTones()) Program.achievements?.Unlock("tone_all");
        }

        /// <summary>展示语调列表</summary>
        public static void DisplayTone()
        {
            ConsoleHelper.DrawBox(LocManager.Get("tone_title"), ConsoleColor.Cyan);
            ConsoleHelper.WriteLine();
            string cur = CurrentTone;
            foreach (var t in _tones)
            {
                // When no tone is set, CurrentTone is empty and no row is highlighted.
                bool isCur = t == cur;
                ConsoleHelper.WriteColored(
                    $"  [{t}] {LocManager.Get("tone_name_" + t)}  {LocManager.Get("tone_suffix_" + t)}",
                    isCur ? ConsoleColor.Yellow : ConsoleColor.White);
                if (isCur)
                    ConsoleHelper.WriteColored(
                        $"  [{LocManager.Get("person_current_tag")}]", ConsoleColor.Green);
                ConsoleHelper.WriteLine();
            }
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine(LocManager.Get("tone_hint"), Constants.SystemColor);
            ConsoleHelper.WriteLine();
        }

        /// <summary>设置专属口癖</summary>
        public static void SetCatchphrase(string text)
        {
            // Blank or whitespace-only text is refused first, then any text containing | or a
            // double quote.
            if (string.IsNullOrWhiteSpace(text))
            {
                ConsoleHelper.WriteCat(LocManager.Get("catch_empty"));
                ConsoleHelper.WriteLine();
                return;
            }
            if (text.Contains("|") || text.Contains("\""))
            {
                ConsoleHelper.WriteCat(LocManager.Get("catch_invalid"));
                ConsoleHelper.WriteLine();
                return;
            }
            // Stored as typed. A {0} in the text is replaced with Program.master only when
            // ApplyCatchphrase appends it.
            MarkerManager.Set("speech_catch", text);
            ConsoleHelper.WriteCat(LocManager.Get("catch_set", text));
            ConsoleHelper.WriteLine();
            Program.achievements?.Unlock("catch_set");
        }

        /// <summary>清除专属口癖</summary>
        public static void ClearCatchphrase()
        {
            // Once the key is removed, DisplayCatchphrase and ApplyCatchphrase both see no
            // catchphrase.
            MarkerManager.Remove("speech_catch");
            ConsoleHelper.WriteCat(LocManager.Get("catch_clear"));
            ConsoleHelper.WriteLine();
        }

        /// <summary>展示专属口癖</summary>
        public static void DisplayCatchphrase()
        {
            string cp = MarkerManager.Get("speech_catch");
            ConsoleHelper.DrawBox(LocManager.Get("catch_title"), ConsoleColor.Cyan);
            ConsoleHelper.WriteLine();
            // Null and empty both count as no catchphrase.
            if (string.IsNullOrEmpty(cp))
                ConsoleHelper.WriteCat(LocManager.Get("catch_none"));
            else
                ConsoleHelper.WriteCat(LocManager.Get("catch_show", cp));
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine(LocManager.Get("catch_hint"), Constants.SystemColor);
            ConsoleHelper.WriteLine();
        }

        /// <summary>把当前语调的句尾口癖接到猫娘回应末尾</summary>
        private static string ApplyTone(string text)
        {
            string tone = CurrentTone;
            if (string.IsNullOrEmpty(tone)) return text;
            string suffix = LocManager.Get("tone_suffix_" + tone);
            // An empty suffix, or one equal to its own key, is treated as missing, and the text is
            // returned unchanged.
            if (string.IsNullOrEmpty(suffix) || suffix == "tone_suffix_" + tone) return text;
            return text + suffix;
        }

        /// <summary>有概率把专属口癖接在一句话末尾</summary>
        private static string ApplyCatchphrase(string text)
        {
            string cp = MarkerManager.Get("speech_catch");
            if (string.IsNullOrEmpty(cp)) return text;
            // Next(100) gives 0 to 99, so 0 to 29 is a 30% chance per line. Only the appended uses
            // are counted, and catch_use is requested from the 20th on.
            if (_rand.Next(100) < 30)
            {
                int n = MarkerManager.GetInt("cnt_catch", 0) + 1;
                MarkerManager.Set("cnt_catch", n.ToString());
                if (n >= 20) Program.achievements?.Unlock("catch_use");
                // A null master makes {0} become an empty string.
                return text + " " + cp.Replace("{0}", Program.master ?? "");
            }
            return text;
        }

        /// <summary>对一段猫娘要说的话应用语调/口癖装饰</summary>
        public static string Decorate(string text)
        {
            // The tone is applied first, so the result reads text, tone suffix, a space, then the
            // catchphrase.
            return ApplyCatchphrase(ApplyTone(text));
        }
    }
}
