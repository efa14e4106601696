/*
 * Runs a six-chapter story unlocked by affection thresholds and keeps all progress in
 * MarkerManager flags. CheckProgress is the entry point: it marks and plays each chapter whose
 * threshold the given affection reaches. PlayChapter shows the intro lines, takes one choice,
 * counts it as a friend or love choice, and pays a reward. The sixth chapter instead hands off to
 * PlayEnding, which picks the ending from the two counts. Display reads the same flags to list
 * each chapter's status.
 */
using System;

namespace 猫娘
{
    public static class StoryLine
    {
        /// <summary>
        /// Affection needed for chapters 1 to 6, where index i belongs to chapter i + 1; the array
        /// length sets how many chapters are checked and listed.
        /// </summary>
        private static readonly int[] ChapterAff = { 25, 50, 100, 200, 300, 500 };
        private static readonly string[] ChapterNames = { "初遇", "磨合", "依赖", "告白", "约定", "永远" };

        /// <summary>
        /// In-memory copies of the persisted choice counts; Load refreshes them before use, and
        /// each increment is written straight back.
        /// </summary>
        private static int _friendChoices, _loveChoices;

        private static void Load()
        {
            _friendChoices = MarkerManager.GetInt("storyline_friend", 0);
            _loveChoices = MarkerManager.GetInt("storyline_love", 0);
        }

        /// <summary>
        /// Returns the highest chapter number that has a done flag, not a count of flags: if only
        /// chapter 3's flag exists the result is 3.
        /// </summary>
        public static int GetCurrentChapter()
        {
            // 返回已完成的最后一章（0 = 序章）
            int ch = 0;
            for (int i = 1; i <= ChapterAff.Length; i++)
                if (MarkerManager.Has($"storyline_chapter_{i}_done")) ch = i;
            return ch;
        }

        public static void CheckProgress(int affection)
        {
            // Refresh the counts first so PlayChapter increments the persisted values rather than
            // stale ones.
            Load();
            for (int i = 0; i < ChapterAff.Length; i++)
            {
                int ch = i + 1;
                // Chapters are checked in ascending order, so one call with affection 120 and no
                // flags set plays chapters 1, 2 and 3 in turn.
                if (affection >= ChapterAff[i] && !MarkerManager.Has($"storyline_chapter_{ch}_done"))
                {
                    // The done flag is written before the scene plays, so later calls skip this
                    // chapter whatever choice is made.
                    MarkerManager.Set($"storyline_chapter_{ch}_done", "1");
                    PlayChapter(ch);
                }
            }
        }

        /// <summary>
        /// Shows one chapter scene; the choice, its tally and the reward happen only when the
        /// chapter has at least one option, while the closing separator, photo and replay log
        /// always run.
        /// </summary>
        private static void PlayChapter(int chapter)
        {
            string title = LocManager.Get($"storyline_ch{chapter}_title");
            string[] intro = LocManager.GetList($"storyline_ch{chapter}_intro");
            string[] opts = LocManager.GetList($"storyline_ch{chapter}_opts");

            ConsoleHelper.WriteLine();
            ConsoleHelper.DrawSeparator('◆', 40, Constants.HighlightColor);
            ConsoleHelper.WriteColoredLine($"  {LocManager.Get("storyline_chapter_label", chapter)} — {title}", Constants.HighlightColor);
            ConsoleHelper.WriteLine();
            foreach (var line in intro)
            {
                // Any {0} in a localized line is replaced with the player's name.
                ConsoleHelper.WriteCat(line.Replace("{0}", Program.name));
                ConsoleHelper.WriteLine();
                ConsoleHelper.Sleep(450);
            }
            ConsoleHelper.WriteLine();

            if (opts.Length >= 1)
            {
                ConsoleHelper.WriteColored(LocManager.Get("storyline_choose"), ConsoleColor.Cyan);
                ConsoleHelper.WriteLine();
                for (int i = 0; i < opts.Length; i++)
                    ConsoleHelper.WriteColoredLine($"  [{i + 1}] {opts[i]}", ConsoleColor.White);
                ConsoleHelper.WriteColored("> ", ConsoleColor.White);
                var input = Ui.ReadLine()?.Trim();
                int pick = 0;
                // Input that is not a number from 1 to the option count falls back to the first
                // option, so empty input counts as pick 0.
                if (int.TryParse(input, out int n) && n >= 1 && n <= opts.Length) pick = n - 1;

                // 第六章（永远）的选择不计入 love/friend 统计
                if (chapter < 6)
                {
                    // The first option counts as a friend choice and every other option counts as
                    // a love choice.
                    if (pick == 0) { _friendChoices++; MarkerManager.Set("storyline_friend", _friendChoices.ToString()); }
                    else { _loveChoices++; MarkerManager.Set("storyline_love", _loveChoices.ToString()); }
                }

                var result = LocManager.GetList($"storyline_ch{chapter}_result_{pick}");
                // Result lines are shown only when the list is non-empty and its first line does
                // not begin with storyline_ch.
                if (result.Length != 0 && !result[0].StartsWith("storyline_ch"))
                {
                    ConsoleHelper.WriteLine();
                    foreach (var line in result)
                    {
                        ConsoleHelper.WriteCat(line.Replace("{0}", Program.name));
                        ConsoleHelper.WriteLine();
                        ConsoleHelper.Sleep(400);
                    }
                }

                // 第6章是终章，选择后进入结局
                if (chapter == 6)
                {
                    PlayEnding();
                }
                else
                {
                    // The reward grows with the chapter: chapter 3 passes 15 to the affection
                    // change and adds 30 coins.
                    int reward = chapter * 5;
                    Program.haogan.change(reward, true);
                    Program.haogan.save();
                    ShopManager.AddCoins(chapter * 10);
                    ConsoleHelper.WriteSuccess(LocManager.Get("storyline_reward", reward, chapter * 10));
                }
            }

            ConsoleHelper.DrawSeparator('◆', 40, Constants.HighlightColor);
            ConsoleHelper.WriteLine();
            PhotoAlbum.Snap($"storyline_ch{chapter}");
            ReplaySystem.Log($"storyline_ch{chapter}");
        }

        /// <summary>
        /// Picks the ending from the counts: more love choices gives love, more friend choices
        /// gives friend, and a tie, including 0 to 0, gives family; for example love 3 and friend 2
        /// yields love.
        /// </summary>
        private static void PlayEnding()
        {
            Load();
            string ending;
            if (_loveChoices > _friendChoices) ending = "love";
            else if (_friendChoices > _loveChoices) ending = "friend";
            else ending = "family";

            ConsoleHelper.WriteLine();
            foreach (var line in LocManager.GetList($"storyline_ending_{ending}"))
            {
                ConsoleHelper.WriteCat(line.Replace("{0}", Program.name));
                ConsoleHelper.WriteLine();
                ConsoleHelper.Sleep(500);
            }
            ConsoleHelper.WriteLine();

            // The achievement key always equals ending_ followed by the chosen ending name.
            string achKey = ending == "love" ? "ending_love" : ending == "friend" ? "ending_friend" : "ending_family";
            Program.achievements?.Unlock(achKey);
            PhotoAlbum.Snap($"ending_{ending}");
            MarkerManager.Set($"ending_{ending}", "1");
            ReplaySystem.Log($"ending_{ending}");
            // Chapter 6 skips the per-chapter reward, so this fixed 30 affection and 300 coins is
            // its only payout.
            Program.haogan.change(30, true);
            Program.haogan.save();
            ShopManager.AddCoins(300);
            ConsoleHelper.WriteSuccess(LocManager.Get("storyline_ending_reward"));
        }

        public static void Display()
        {
            int cur = GetCurrentChapter();
            ConsoleHelper.DrawBox(LocManager.Get("storyline_title"), ConsoleColor.Magenta);
            ConsoleHelper.WriteLine();
            for (int i = 0; i < ChapterAff.Length; i++)
            {
                int ch = i + 1;
                string title = LocManager.Get($"storyline_ch{ch}_title");
                // Every chapter up to the highest done one shows as done, even if its own flag is
                // absent.
                bool done = ch <= cur;
                int req = ChapterAff[i];
                // A chapter that is not done shows ready once current affection meets its
                // threshold, and otherwise shows the amount required; a null affection object
                // counts as 0.
                string status = done ? LocManager.Get("storyline_done")
                               : (Program.haogan?.get() ?? 0) >= req ? LocManager.Get("storyline_ready")
                               : LocManager.Get("storyline_need_aff", req);
                ConsoleHelper.WriteColored($"  [{ch}] {title} ", done ? ConsoleColor.Green : ConsoleColor.White);
                ConsoleHelper.WriteColoredLine(status, done ? ConsoleColor.Green : ConsoleColor.DarkGray);
            }
            ConsoleHelper.WriteLine();
            // The total of 6 is written literally and matches the length of ChapterAff.
            ConsoleHelper.WriteColoredLine(LocManager.Get("storyline_progress", cur, 6), Constants.HighlightColor);
            ConsoleHelper.WriteLine();
        }
    }
}
