/*
 * Runs a weekly sports day in which days are grouped into rounds of seven. Within a round,
 * training raises a state score that is added to every competition result. Train and Compete each
 * spend one action. Compete runs one of three reaction-time minigames timed with a Stopwatch
 * around Ui.ReadLine, adds the state score and a skill-tree luck perk, and hands the total to
 * AwardMedal for a medal and coins. Round, state score, training count, medal tallies and played
 * markers live in MarkerManager, and OnDayEnd resets the state score and training count when the
 * round changes.
 */
using System;
using System.Diagnostics;

namespace 猫娘 {
    /// <summary>运动会：训练提升各竞技分数，迷你小游戏决定奖牌</summary>
    public static class SportsDaySystem {
        private static readonly Random _rand = new Random();
        private static readonly (string id, string nameKey, string descKey)[] _events = {
            ("race", "sport_name_race", "sport_desc_race"),
            ("jump", "sport_name_jump", "sport_desc_jump"),
            ("catch", "sport_name_catch", "sport_desc_catch"),
        };
        /// <summary>
        /// Days 0–6 are round 1 and day 7 starts round 2; a missing day object gives round 1.
        /// </summary>
        private static int Round => (Program.days?.day ?? 0) / 7 + 1;
        /// <summary>
        /// This is the training score for the current round: Train raises it and OnDayEnd resets
        /// it.
        /// </summary>
        private static int State => MarkerManager.GetInt("sports_state", 0);
        private static int TrainedThis => MarkerManager.GetInt("sports_train_this", 0);

        private static (string id, string nameKey, string descKey) Find(string id) {
            foreach (var e in _events)
                if (e.id == id)
                    return e;
            return ("", "", "");
        }

        /// <summary>每日结算，检查是否换届（每 7 天一届）</summary>
        public static void OnDayEnd(int day) {
            // Uses the same formula as Round, applied to the day passed in. The reset happens only
            // when the result differs from the saved round, which defaults to 1, so day 6 leaves
            // round 1 alone and day 7 clears the state and training count.
            var round = day / 7 + 1;
            var current = MarkerManager.GetInt("sports_round_current", 1);
            if (round != current)
            {
                MarkerManager.Set("sports_round_current", round.ToString());
                MarkerManager.Set("sports_state", "0");
                MarkerManager.Set("sports_train_this", "0");
            }
        }

        public static void Display() {
            ConsoleHelper.DrawBox(LocManager.Get("sport_title"), ConsoleColor.Cyan);
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine(LocManager.Get("sport_round", Round), ConsoleColor.Yellow);
            ConsoleHelper.WriteColoredLine(LocManager.Get("sport_state", State), ConsoleColor.White);
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine(LocManager.Get("sport_medals", MarkerManager.GetInt("sports_gold", 0), MarkerManager.GetInt("sports_silver", 0), MarkerManager.GetInt("sports_bronze", 0)), ConsoleColor.Yellow);
            ConsoleHelper.WriteLine();
            foreach (var e in _events)
            {
                // A played marker adds a check mark; OnDayEnd does not clear these markers.
                var played = MarkerManager.Has("sports_played_" + e.id);
                ConsoleHelper.WriteColoredLine("  [" + e.id + "] " + LocManager.Get(e.nameKey) + (played ? " ✓" : ""), ConsoleColor.White);
                ConsoleHelper.WriteColoredLine("      " + LocManager.Get(e.descKey), ConsoleColor.DarkGray);
            }
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine(LocManager.Get("sport_hint"), Constants.SystemColor);
            ConsoleHelper.WriteLine();
        }

        /// <summary>训练（消耗 1 步 + 10 能量，竞技分数+1）</summary>
        public static void Train() {
            ConsoleHelper.DebugLog("训练");
            if ((Program.days?.get_available_action() ?? 0) <= 0)
            {
                ConsoleHelper.WriteCat(LocManager.Get("career_no_action"));
                ConsoleHelper.WriteLine();
                return;
            }
            // Training is allowed at most 3 times per round, so training adds at most 3 to the
            // state score within a round.
            if (TrainedThis >= 3)
            {
                ConsoleHelper.WriteCat(LocManager.Get("sport_train_max"));
                ConsoleHelper.WriteLine();
                return;
            }
            // A missing energy marker counts as 100, so training passes this check.
            if (MarkerManager.GetInt("need_energy", 100) < 10)
            {
                ConsoleHelper.WriteCat(LocManager.Get("career_no_energy"));
                ConsoleHelper.WriteLine();
                return;
            }
            Program.days.change_action(1);
            Program.days.save();
            Program.ConsumeEnergy(10);
            // State is re-read after the write, so the message shows the new score.
            MarkerManager.Set("sports_state", (State + 1).ToString());
            MarkerManager.Set("sports_train_this", (TrainedThis + 1).ToString());
            ConsoleHelper.WriteSuccess(LocManager.Get("sport_train_ok", State));
            ConsoleHelper.WriteLine();
        }

        /// <summary>参赛</summary>
        public static void Compete(string id) {
            ConsoleHelper.DebugLog("参赛: " + id);
            var e = Find(id);
            if (e.id == "")
            {
                ConsoleHelper.WriteCat(LocManager.Get("sport_unknown"));
                ConsoleHelper.WriteLine();
                return;
            }
            // Unlike Train, competing needs no energy. The action is spent before the minigame, so
            // it is used up whatever the result.
            if ((Program.days?.get_available_action() ?? 0) <= 0)
            {
                ConsoleHelper.WriteCat(LocManager.Get("career_no_action"));
                ConsoleHelper.WriteLine();
                return;
            }
            Program.days.change_action(1);
            Program.days.save();
            int luck;
            // Any event other than race or jump runs the catch game; Find has already rejected
            // unknown ids.
            if (e.id == "race")
                luck = PlayRace();
            else if (e.id == "jump")
                luck = PlayJump();
            else
                luck = PlayCatch();
            // 技能树幸运加成
            var luckBonus = SkillTree.HasPerk("luck", 3) ? 1 : 0;
            var total = luck + State + luckBonus;
            // The event is marked played before awarding, so AwardMedal's sport_all check counts
            // it.
            MarkerManager.Set("sports_played_" + e.id, "1");
            AwardMedal(total);
        }

        private static void AwardMedal(int total) {
            string medal;
            int coins;
            // Gold needs 7, the top score, silver needs 5 or more, and anything lower still earns
            // bronze, so every entry pays at least 6 coins.
            if (total >= 7)
            {
                medal = "gold";
                coins = 20;
            }
            else if (total >= 5)
            {
                medal = "silver";
                coins = 12;
            }
            else
            {
                medal = "bronze";
                coins = 6;
            }
            // Per-medal counters use the keys sports_gold, sports_silver and sports_bronze, the
            // same keys Display shows.
            var cnt = MarkerManager.GetInt("sports_" + medal, 0) + 1;
            MarkerManager.Set("sports_" + medal, cnt.ToString());
            ShopManager.AddCoins(coins);
            ConsoleHelper.WriteSuccess(LocManager.Get("sport_result", LocManager.Get("sport_medal_" + medal), coins));
            ConsoleHelper.WriteLine();
            Program.achievements?.Unlock("sport_first");
            if (medal == "gold")
                Program.achievements?.Unlock("sport_gold");
            // sport_champion needs a third gold counted by the running gold total, which OnDayEnd
            // leaves untouched.
            if (medal == "gold" && cnt >= 3)
                Program.achievements?.Unlock("sport_champion");
            // sport_all needs a played marker for every event in the table.
            bool all = true;
            foreach (var e in _events)
                if (!MarkerManager.Has("sports_played_" + e.id))
                    all = false;
            if (all)
                Program.achievements?.Unlock("sport_all");
        }

        /// <summary>赛跑：看到 RUN! 按回车，反应越快越好</summary>
        private static int PlayRace() {
            ConsoleHelper.WriteColoredLine(LocManager.Get("sport_race_intro"), ConsoleColor.Cyan);
            ConsoleHelper.WriteLine();
            ConsoleHelper.Sleep(600);
            ConsoleHelper.WriteColored(LocManager.Get("sport_race_go"), ConsoleColor.Yellow);
            // Timing starts after the prompt is written and stops when ReadLine returns, so it
            // covers the whole time until Enter.
            var sw = Stopwatch.StartNew();
            Ui.ReadLine(); // 等待玩家按键
            sw.Stop();
            var ms = (int)sw.ElapsedMilliseconds;
            // Under 300 ms scores 3, under 600 ms scores 2, under 1000 ms scores 1, and anything
            // slower scores 0; 450 ms scores 2.
            var bonus = ms < 300 ? 3 : ms < 600 ? 2 : ms < 1000 ? 1 : 0;
            ConsoleHelper.WriteColoredLine(LocManager.Get("sport_race_result", ms), ConsoleColor.Yellow);
            ConsoleHelper.WriteLine();
            return bonus;
        }

        /// <summary>跳跃：随机等待后起跳，反应越快越好</summary>
        private static int PlayJump() {
            ConsoleHelper.WriteColoredLine(LocManager.Get("sport_jump_intro"), ConsoleColor.Cyan);
            ConsoleHelper.WriteLine();
            ConsoleHelper.Sleep(600);
            int score = 0;
            for (int i = 1; i <= 3; i++)
            {
                // The wait before each signal varies from 800 to 1999 ms, since the upper bound of
                // Next is exclusive.
                var delay = _rand.Next(800, 2000);
                ConsoleHelper.WriteColoredLine(LocManager.Get("sport_jump_round", i), ConsoleColor.Cyan);
                ConsoleHelper.WriteCat(LocManager.Get("sport_jump_ready"));
                ConsoleHelper.WriteLine();
                ConsoleHelper.Sleep(delay);
                ConsoleHelper.WriteColored(LocManager.Get("sport_jump_go"), ConsoleColor.Yellow);
                var sw = Stopwatch.StartNew();
                Ui.ReadLine(); // 等待玩家按键
                sw.Stop();
                // Each of the 3 rounds scores a point only under 250 ms, giving 0–3 in total.
                if (sw.ElapsedMilliseconds < 250)
                    score++;
            }
            ConsoleHelper.WriteColoredLine(LocManager.Get("sport_jump_result", score), ConsoleColor.Yellow);
            ConsoleHelper.WriteLine();
            return score;
        }

        /// <summary>接球：看到信号按回车，反应越快越好</summary>
        private static int PlayCatch() {
            ConsoleHelper.WriteColoredLine(LocManager.Get("sport_catch_intro"), ConsoleColor.Cyan);
            ConsoleHelper.WriteLine();
            ConsoleHelper.Sleep(600);
            int score = 0;
            for (int i = 1; i <= 3; i++)
            {
                var delay = _rand.Next(800, 2000);
                ConsoleHelper.WriteColoredLine(LocManager.Get("sport_catch_round", i), ConsoleColor.Cyan);
                ConsoleHelper.WriteCat(LocManager.Get("sport_catch_ready"));
                ConsoleHelper.WriteLine();
                ConsoleHelper.Sleep(delay);
                ConsoleHelper.WriteColored(LocManager.Get("sport_catch_go"), ConsoleColor.Yellow);
                var sw = Stopwatch.StartNew();
                Ui.ReadLine(); // 等待玩家按键
                sw.Stop();
                // Catching is more lenient than jumping: any round answered under 400 ms earns its
                // point.
                if (sw.ElapsedMilliseconds < 400)
                    score++;
            }
            ConsoleHelper.WriteColoredLine(LocManager.Get("sport_catch_result", score), ConsoleColor.Yellow);
            ConsoleHelper.WriteLine();
            return score;
        }
    }
}
