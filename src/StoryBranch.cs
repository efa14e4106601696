/*
 * Presents a one-time numbered choice at each affection threshold, reads the player's answer from
 * the console, applies that option's reward and remembers the choice. Choices live in a
 * threshold→index dictionary mirrored in story_branch_<threshold> markers, loaded lazily for the
 * six known thresholds. TryTrigger is the entry point and shows a branch only if none is recorded.
 * ShowBranchOptions records the choice, prints localized responses, then applies rewards through
 * ApplyBranchEffect, which ends by saving affection.
 */
using System;
using System.Collections.Generic;

namespace 猫娘
{
    /// <summary>
    /// Narrative branching at affection milestones. At certain thresholds,
    /// the player is presented with choices that provide different rewards.
    /// </summary>
    public static class StoryBranch
    {
        /// <summary>
        /// Maps a threshold to a 0-based option index; having a key means that branch is done.
        /// </summary>
        private static Dictionary<int, int> _choices = new Dictionary<int, int>();
        private static bool _loaded;
        /// <summary>
        /// Load restores choices only for these thresholds.
        /// </summary>
        private static readonly int[] Thresholds = new[] { 30, 50, 100, 200, 300, 500 };

        private static void Load()
        {
            if (_loaded) return;
            // Not locked; _loaded is set before the markers are read.
            _loaded = true;
            foreach (int t in Thresholds)
            {
                // -1 stands for no stored choice, since saved choices are always 0 or more.
                int val = MarkerManager.GetInt("story_branch_" + t, -1);
                if (val >= 0)
                    _choices[t] = val;
            }
        }

        // ── Public API ──

        /// <summary>
        /// Check if a branch event should trigger at this threshold.
        /// Returns true if a branch was presented.
        /// </summary>
        public static bool TryTrigger(int threshold)
        {
            Load();
            // Already-chosen thresholds return false. Otherwise the result is true, even when
            // ShowBranchOptions finds too few options and silently records choice 0.
            if (_choices.ContainsKey(threshold)) return false;
            ShowBranchOptions(threshold);
            return true;
        }

        // ── Private ──

        private static void ShowBranchOptions(int threshold)
        {
            string[] options = LocManager.GetList("story_br_" + threshold + "_opts");
            // With fewer than two options, the branch is marked done as choice 0 and no reward is
            // applied, so it never comes back.
            if (options.Length < 2) { _choices[threshold] = 0; MarkerManager.Set("story_branch_" + threshold, "0"); return; }

            ConsoleHelper.WriteLine();
            ConsoleHelper.DrawSeparator('◇', 36, Constants.HighlightColor);
            ConsoleHelper.WriteColoredLine(
                LocManager.Get("story_br_title", threshold),
                Constants.HighlightColor);
            ConsoleHelper.WriteLine();

            for (int i = 0; i < options.Length; i++)
                ConsoleHelper.WriteColoredLine($"  [{i + 1}] {options[i]}", ConsoleColor.White);

            ConsoleHelper.WriteColored("> ", ConsoleColor.White);
            var input = Ui.ReadLine()?.Trim();

            int choice = 0;
            // Empty, non-numeric or out-of-range input falls to the first option: with three
            // options, "3" gives index 2 and "4" gives 0.
            if (int.TryParse(input, out int p) && p >= 1 && p <= options.Length)
                choice = p - 1;

            // The choice is stored before responses and rewards, so an interruption after this
            // point does not reshow the branch.
            _choices[threshold] = choice;
            MarkerManager.Set("story_branch_" + threshold, choice.ToString());

            // Show response
            string[] resp = LocManager.GetList("story_br_" + threshold + "_" + choice);
            // Responses are skipped when the list is empty or its first line still starts with
            // story_br_, which is treated as an untranslated key. {0} becomes the player's name,
            // and the lines are shown 400 ms apart.
            if (resp.Length > 0 && !resp[0].StartsWith("story_br_"))
            {
                ConsoleHelper.WriteLine();
                foreach (string line in resp)
                {
                    ConsoleHelper.WriteCat(line.Replace("{0}", Program.name));
                    ConsoleHelper.WriteLine();
                    ConsoleHelper.Sleep(400);
                }
            }

            ApplyBranchEffect(threshold, choice);
            ConsoleHelper.DrawSeparator('◇', 36, Constants.HighlightColor);
            ConsoleHelper.WriteLine();
        }

        private static void ApplyBranchEffect(int threshold, int branch)
        {
            // Branch indexes beyond those listed fall to each final else, and at 30 any non-zero
            // branch gives the item. Example: threshold 200, branch 1 changes affection by 5 and
            // grants three random items.
            switch (threshold)
            {
                case 30:
                    if (branch == 0) Program.haogan.change(2, true);
                    else Program.item?.randomgetitem(1);
                    break;
                case 50:
                    if (branch == 0) Program.haogan.change(3, true);
                    else if (branch == 1) { Program.haogan.change(2, true); Program.item?.randomgetitem(1); }
                    else { Program.haogan.change(1, false); ShopManager.AddCoins(5); }
                    break;
                case 100:
                    if (branch == 0) Program.haogan.change(5, true);
                    else if (branch == 1) Program.haogan.change(10, true);
                    else { Program.haogan.change(3, true); ConsoleHelper.WriteSuccess(LocManager.Get("story_br_100_2_extra")); }
                    break;
                case 200:
                    if (branch == 0) { Program.haogan.change(8, true); ShopManager.AddCoins(50); }
                    else if (branch == 1) { Program.haogan.change(5, true); Program.item?.randomgetitem(3); }
                    else Program.haogan.change(12, true);
                    break;
                case 300:
                    if (branch == 0) { Program.haogan.change(10, true); Program.item?.randomgetitem(3); ShopManager.AddCoins(100); }
                    else if (branch == 1) Program.haogan.change(15, true);
                    else { Program.haogan.change(8, true); ShopManager.AddCoins(200); }
                    break;
                case 500:
                    if (branch == 0) { Program.haogan.change(20, true); Program.item?.randomgetitem(5); }
                    else if (branch == 1) { Program.haogan.change(25, true); ShopManager.AddCoins(500); }
                    else Program.haogan.change(30, true);
                    break;
            }
            // Affection is saved after every call, including thresholds with no case.
            Program.haogan.save();
        }

        /// <summary>
        /// Get the player's branch choice for a threshold (0-based; 0 when not chosen).
        /// </summary>
        public static int GetChoice(int threshold)
        {
            // Loads first so persisted choices are visible even before any TryTrigger this
            // session.
            Load();
            _choices.TryGetValue(threshold, out int val);
            return val;
        }
    }
}
