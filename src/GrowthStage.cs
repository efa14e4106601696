/*
 * Works out the cat's life stage from the day count. When the day crosses a stage boundary, it
 * saves the new stage in the marker store and runs a one-time transition: a log line, a photo,
 * achievements, an on-screen scene and the stage rewards. Load reads the saved stage lazily once
 * markers are available. CheckTransition compares the day-based stage with the last stage it saw,
 * so rewards fire only when it is called after the day changes. The public properties and helpers
 * work the stage out from the day again on each read, and gate features and bonuses on it.
 */
using System;

namespace 猫娘
{
    /// <summary>
    /// 猫娘成长阶段系统
    /// 第16/51/181天触发不可逆的成长，并发放阶段奖励
    /// </summary>
    public static class GrowthStage
    {
        public enum CatStage { Kitten = 0, Growing = 1, Adult = 2, Veteran = 3 }

        /// <summary>
        /// _currentStage is the stage last recorded and becomes oldStage on a transition;
        /// _lastChecked is what CheckTransition compares against. Both hold Kitten until Load fills
        /// them.
        /// </summary>
        private static CatStage _currentStage;
        private static CatStage _lastChecked;
        /// <summary>
        /// Set once Load has read or seeded the marker, so the marker is read at most once per run.
        /// </summary>
        private static bool _loaded;

        /// <summary>当前阶段（按天数计算）</summary>
        public static CatStage CurrentStage
        {
            get
            {
                Load();
                // A missing days object counts as day 1, which maps to Kitten.
                return StageForDay(Program.days?.day ?? 1);
            }
        }

        /// <summary>阶段符号（可用于 UI 显示）</summary>
        public static string StageEmoji
        {
            get
            {
                switch (CurrentStage)
                {
                    case CatStage.Kitten:   return "·幼·";
                    case CatStage.Growing:  return "·长·";
                    case CatStage.Adult:    return "·成·";
                    case CatStage.Veteran:  return "·星·";
                    default:                return "😺";
                }
            }
        }
        public static string StageName => LocManager.Get("stage_name_" + CurrentStage.ToString().ToLower());

        /// <summary>
        /// Each bound is an inclusive upper limit: day 15 is Kitten, 16 to 50 Growing, 51 to 180
        /// Adult, and 181 onward Veteran. Zero or negative days also give Kitten.
        /// </summary>
        private static CatStage StageForDay(int day)
        {
            if (day <= 15) return CatStage.Kitten;
            if (day <= 50) return CatStage.Growing;
            if (day <= 180) return CatStage.Adult;
            return CatStage.Veteran;
        }

        private static void Load()
        {
            if (_loaded) return;
            // Returning without setting _loaded lets a later call retry once markers exist; until
            // then both fields keep their Kitten defaults.
            if (!MarkerManager.IsLoaded) return; // marker 还没加载，延迟到有数据后
            _loaded = true;

            string saved = MarkerManager.Get("growth_stage");
            if (!string.IsNullOrEmpty(saved) && Enum.TryParse(saved, out CatStage stage))
            {
                _currentStage = stage;
                _lastChecked = stage;
            }
            else
            {
                // With no usable saved value, the stage is seeded from today and saved. Because
                // _lastChecked matches today's stage, a CheckTransition on the same day returns
                // false and grants nothing.
                _currentStage = StageForDay(Program.days?.day ?? 1);
                _lastChecked = _currentStage;
                MarkerManager.Set("growth_stage", _currentStage.ToString());
            }
        }

        /// <summary>
        /// 检查是否需要成长阶段切换
        /// </summary>
        public static bool CheckTransition()
        {
            Load();

            CatStage expected = StageForDay(Program.days?.day ?? 1);
            // Repeated calls on the same day return false after the first transition, so rewards
            // are granted once per stage change.
            if (expected == _lastChecked) return false;

            // Only the target stage is handled. Going from day 10 straight to day 60 moves Kitten
            // to Adult, unlocking only stage_adult and paying only the Adult rewards.
            _lastChecked = expected;
            CatStage oldStage = _currentStage;
            _currentStage = expected;
            MarkerManager.Set("growth_stage", expected.ToString());

            ConsoleHelper.DebugLog($"成长阶段切换: {oldStage} -> {expected}");
            PhotoAlbum.Snap("stage_" + expected.ToString().ToLower());

            // 成就解锁
            switch (expected)
            {
                case CatStage.Growing:  Program.achievements?.Unlock("stage_growing"); break;
                case CatStage.Adult:    Program.achievements?.Unlock("stage_adult"); break;
                case CatStage.Veteran:  Program.achievements?.Unlock("stage_veteran"); break;
            }
            if (expected == CatStage.Veteran)
                Program.achievements?.Unlock("stage_all"); // 已到传奇期，视为见过全程

            // The stage rewards are paid inside PlayTransitionAnimation, so leaving this call out
            // would also drop them.
            PlayTransitionAnimation(oldStage, expected);
            ReplaySystem.Log("stage_" + expected.ToString().ToLower());
            return true;
        }

        private static void PlayTransitionAnimation(CatStage from, CatStage to)
        {
            ConsoleHelper.WriteLine();
            ConsoleHelper.DrawSeparator('★', 36, Constants.HighlightColor);
            ConsoleHelper.WriteColoredLine(LocManager.Get("stage_transition_title"), Constants.HighlightColor);
            ConsoleHelper.WriteLine();

            var dialogues = LocManager.GetList("stage_transition_" + to.ToString().ToLower());
            if (dialogues.Length > 0)
            {
                foreach (var d in dialogues)
                {
                    ConsoleHelper.WriteCat(d);
                    ConsoleHelper.WriteLine();
                    ConsoleHelper.Sleep(400);
                }
            }

            ConsoleHelper.WriteLine();
            // StageEmoji works the stage out from the day again, which matches `to` here because
            // CheckTransition derived `to` from the same day.
            ConsoleHelper.WriteSuccess(LocManager.Get("stage_transition_done", LocManager.Get("stage_name_" + to.ToString().ToLower()), StageEmoji));
            ConsoleHelper.WriteLine();
            ConsoleHelper.DrawSeparator('★', 36, Constants.HighlightColor);
            ConsoleHelper.WriteLine();

            // Rewards: Growing gives haogan 5 and 30 coins; Adult gives 10 and 100 coins plus 2
            // random items; Veteran gives 20 with an explicit save, 365 coins and 5 items. Kitten
            // has no case and gets nothing.
            switch (to)
            {
                case CatStage.Growing:
                    Program.haogan.change(5, true);
                    ShopManager.AddCoins(30);
                    break;
                case CatStage.Adult:
                    Program.haogan.change(10, true);
                    ShopManager.AddCoins(100);
                    Program.item?.randomgetitem(2);
                    break;
                case CatStage.Veteran:
                    Program.haogan.change(20, true);
                    Program.haogan.save();
                    ShopManager.AddCoins(365);
                    Program.item?.randomgetitem(5);
                    break;
            }
        }

        // ==================== 阶段奖励 ====================

        public static int GetAffectionBonus(string actionId)
        {
            // Kitten adds 1 only for pet and hug, Veteran adds 1 for every action, and Growing and
            // Adult add 0.
            if (CurrentStage == CatStage.Kitten)
            {
                if (actionId == "pet" || actionId == "hug") return 1;
            }
            if (CurrentStage == CatStage.Veteran) return 1;
            return 0;
        }

        /// <summary>成长期后解锁烹饪</summary>
        public static bool CanCook => CurrentStage >= CatStage.Growing;

        /// <summary>成熟期后解锁庭院</summary>
        public static bool CanGarden => CurrentStage >= CatStage.Adult;

        /// <summary>
        /// Returns a localization key, not the art itself. The default branch cannot be reached
        /// with the four defined stages.
        /// </summary>
        public static string GetCatArtKey()
        {
            switch (CurrentStage)
            {
                case CatStage.Kitten:   return "cat_art_kitten";
                case CatStage.Growing:  return "cat_art_growing";
                case CatStage.Adult:    return "cat_art_adult";
                case CatStage.Veteran:  return "cat_art_veteran";
                default:                return "cat_art_adult";
            }
        }
    }
}
