/*
 * Lets the cat girl take paid jobs from a fixed table, with each job unlocked once affection
 * reaches its threshold. Work checks the job, affection, remaining actions and energy in that
 * order. It then spends an action and energy and pays coins scaled by the job's level, a
 * personality percentage and a random event. It also adds experience toward the next level. Job
 * level and experience are stored in MarkerManager under per-job keys, so Display and Work read
 * the same saved progress.
 */
using System;

namespace 猫娘 {
    /// <summary>猫娘自己做的事赚钱，亲密度解锁工种</summary>
    public static class CareerSystem {
        /// <summary>工种：编号、所需亲密度、基础收入、能量消耗、名称键、描述键</summary>
        private static readonly (string id, int needAff, int coin, int energy, string nameKey, string descKey)[] _jobs = {
            ("fish", 30, 15, 20, "career_name_fish", "career_desc_fish"),
            ("cafe", 60, 25, 25, "career_name_cafe", "career_desc_cafe"),
            ("flower", 100, 35, 30, "career_name_flower", "career_desc_flower"),
            ("model", 200, 60, 40, "career_name_model", "career_desc_model"),
        };
        /// <summary>
        /// Shared by every Work call; it only rolls the 0–99 event value.
        /// </summary>
        private static readonly Random _rand = new Random();

        /// <summary>
        /// Linear lookup by id. An unknown id yields a tuple whose id is the empty string, which
        /// Work treats as no such job.
        /// </summary>
        private static (string id, int needAff, int coin, int energy, string nameKey, string descKey) Find(string id) {
            foreach (var j in _jobs)
                if (j.id == id)
                    return j;
            return ("", 0, 0, 0, "", "");
        }

        /// <summary>
        /// Level defaults to 1 and experience to 0 until a marker has been saved for that job.
        /// </summary>
        private static int GetLevel(string id) => MarkerManager.GetInt("career_lv_" + id, 1);
        private static int GetXp(string id) => MarkerManager.GetInt("career_xp_" + id, 0);

        /// <summary>
        /// Adds 20% of the base for each level above 1, using integer math so fractions drop: fish
        /// (15) at level 2 gives 15 + 15*1*20/100 = 18, and at level 3 gives 21.
        /// </summary>
        private static int CalcCoin((string id, int needAff, int coin, int energy, string nameKey, string descKey) job, int lv) {
            // 基础 → 基础×(1+0.2×(Lv-1))
            return job.coin + job.coin * (lv - 1) * 20 / 100;
        }

        public static void Display() {
            ConsoleHelper.DrawBox(LocManager.Get("career_title"), ConsoleColor.Cyan);
            ConsoleHelper.WriteLine();
            // A missing affection object counts as 0, so every job is shown as locked.
            var aff = Program.haogan?.get() ?? 0;
            foreach (var j in _jobs)
            {
                var ok = aff >= j.needAff;
                var lv = GetLevel(j.id);
                // Locked jobs are grey; unlocked ones turn green at level 5, the highest level
                // Work raises a job to.
                var color = ok ? (lv >= 5 ? ConsoleColor.Green : ConsoleColor.White) : ConsoleColor.DarkGray;
                var status = ok ? LocManager.Get("career_level", lv) + " " + LocManager.Get("career_income", CalcCoin(j, lv)) : LocManager.Get("career_need_aff", j.needAff);
                ConsoleHelper.WriteColored("  [" + j.id + "] " + LocManager.Get(j.nameKey) + " ", color);
                ConsoleHelper.WriteColoredLine(status, color);
                if (ok)
                    ConsoleHelper.WriteColoredLine("      " + LocManager.Get(j.descKey), ConsoleColor.DarkGray);
            }
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine(LocManager.Get("career_hint"), Constants.SystemColor);
            ConsoleHelper.WriteLine();
        }

        /// <summary>猫娘打工（消耗 1 步 + 能量，获得金币，积累经验升级）</summary>
        public static void Work(string id) {
            var j = Find(id);
            if (j.id == "")
            {
                ConsoleHelper.WriteCat(LocManager.Get("career_unknown"));
                ConsoleHelper.WriteLine();
                return;
            }
            // The checks run in order (affection, actions, energy) and each stops with its own
            // message. Missing affection or day objects count as 0, so the request is refused,
            // while missing energy defaults to 100.
            if ((Program.haogan?.get() ?? 0) < j.needAff)
            {
                ConsoleHelper.WriteCat(LocManager.Get("career_need_aff", j.needAff));
                ConsoleHelper.WriteLine();
                return;
            }
            if ((Program.days?.get_available_action() ?? 0) <= 0)
            {
                ConsoleHelper.WriteCat(LocManager.Get("career_no_action"));
                ConsoleHelper.WriteLine();
                return;
            }
            if (MarkerManager.GetInt("need_energy", 100) < j.energy)
            {
                ConsoleHelper.WriteCat(LocManager.Get("career_no_energy"));
                ConsoleHelper.WriteLine();
                return;
            }
            // Nothing is spent until all four checks pass, so a refused request costs nothing. The
            // action is counted and saved before income is worked out.
            Program.days.change_action(1);
            Program.days.save();
            // The energy spent is ten less than the amount the check above required, floored at 0:
            // fish needs 20 and spends 10.
            Program.ConsumeEnergy(Math.Max(0, j.energy - 10));
            PersonalitySystem.RecordInteraction("work");
            var lv = GetLevel(j.id);
            var income = CalcCoin(j, lv);
            // A positive personality percentage raises pay, e.g. 20% on 25 gives 25 + 5 = 30; zero
            // or negative values leave income unchanged.
            var coinPct = PersonalitySystem.GetWorkCoinPercent();
            if (coinPct > 0)
                income += income * coinPct / 100;

            // 工作随机事件
            var roll = _rand.Next(100);
            string evtMsg = "";
            if (roll < 15)
            {
                income += income / 2;
                evtMsg = LocManager.Get("career_event_bonus");
            }
            else if (roll < 30)
            {
                income = Math.Max(1, income / 2);
                evtMsg = LocManager.Get("career_event_fail");
            }

            ShopManager.AddCoins(income);
            ConsoleHelper.WriteSuccess(LocManager.Get("career_work_ok", LocManager.Get(j.nameKey), income));
            ConsoleHelper.WriteLine();
            if (!string.IsNullOrEmpty(evtMsg))
            {
                ConsoleHelper.WriteColoredLine("  " + evtMsg, ConsoleColor.Cyan);
                ConsoleHelper.WriteLine();
            }
            // 经验与升级
            var xp = GetXp(j.id) + 1;
            if (xp >= 5 && lv < 5)
            {
                lv++;
                xp = 0;
                MarkerManager.Set("career_lv_" + j.id, lv.ToString());
                ConsoleHelper.WriteSuccess(LocManager.Get("career_level_up", LocManager.Get(j.nameKey), lv));
                ConsoleHelper.WriteLine();
                if (lv >= 5)
                    Program.achievements?.Unlock("career_lv5");
            }
            // Experience is saved on every path, including the reset value after a level-up.
            MarkerManager.Set("career_xp_" + j.id, xp.ToString());
            // A running total of works across all jobs drives the work_first and work_10
            // achievements.
            var work = MarkerManager.GetInt("cnt_work", 0) + 1;
            MarkerManager.Set("cnt_work", work.ToString());
            if (work >= 1)
                Program.achievements?.Unlock("work_first");
            if (work >= 10)
                Program.achievements?.Unlock("work_10");
            CheckAllJobs();
        }

        /// <summary>
        /// Unlocks career_all once affection meets every job's threshold. It returns at the first
        /// job still locked and looks at affection only, not at job levels.
        /// </summary>
        private static void CheckAllJobs() {
            var aff = Program.haogan?.get() ?? 0;
            foreach (var j in _jobs)
                if (aff < j.needAff)
                    return;
            Program.achievements?.Unlock("career_all");
        }
    }
}
