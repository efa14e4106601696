/*
 * Handles a one-time vow and the dates that follow it. Propose checks for full affection and 500
 * coins, takes the coins, plays a ceremony, lets the player choose a title, and sets the "vowed"
 * marker that IsVowed reads. Until then Interact only shows Display's requirement screen.
 * Afterwards it runs a date gated by MarkerManager.CheckDaily("vow_date"), which gives coins, may
 * give an item and counts toward an achievement. Propose also logs "vow" with ReplaySystem, so the
 * ceremony text becomes replayable.
 */
using System;

namespace 猫娘
{
    public static class VowSystem
    {
        public static bool IsVowed { get { return MarkerManager.Has("vowed"); } }
        static readonly Random _rand = new Random();

        public static void Interact()
        {
            if (!IsVowed)
            {
                Display();
                return;
            }
            // The daily check is keyed on "vow_date", separately from other daily limits.
            if (!MarkerManager.CheckDaily("vow_date"))
            {
                ConsoleHelper.WriteCat(LocManager.Get("vow_date_limit"));
                ConsoleHelper.WriteLine();
                return;
            }
            ConsoleHelper.WriteLine();
            ConsoleHelper.DrawSeparator('♥', 40, Constants.HighlightColor);
            foreach (string line in LocManager.GetList("vow_date_lines"))
            {
                ConsoleHelper.WriteCat(line.Replace("{0}", Program.name));
                ConsoleHelper.WriteLine();
                ConsoleHelper.Sleep(400);
            }
            ConsoleHelper.DrawSeparator('♥', 40, Constants.HighlightColor);
            ConsoleHelper.WriteLine();

            // Each date gives 15 to 30 coins, plus item 24 when a roll of 0 to 99 falls below 40.
            ShopManager.AddCoins(_rand.Next(15, 31));
            if (_rand.Next(100) < 40)
            {
                Program.item?.getitem(24, 1);
                Program.item?.saveitemquantity();
                ConsoleHelper.WriteSuccess(LocManager.Get("vow_date_item"));
                ConsoleHelper.WriteLine();
            }
            // This count is what Display shows after the vow, and it keeps unlocking "vow_date_10"
            // on each date from the tenth onward.
            int count = MarkerManager.GetInt("cnt_vow_date", 0) + 1;
            MarkerManager.Set("cnt_vow_date", count.ToString());
            if (count >= 10) Program.achievements?.Unlock("vow_date_10");
        }

        public static void Display()
        {
            ConsoleHelper.DrawBox(LocManager.Get("vow_title"), ConsoleColor.Magenta);
            ConsoleHelper.WriteLine();
            // A null affection object counts as 0, so the affection line shows as unmet.
            int affection = Program.haogan?.get() ?? 0;
            int coins = ShopManager.GetCoins();

            if (IsVowed)
            {
                ConsoleHelper.WriteColoredLine(LocManager.Get("vow_done_msg", Program.name), ConsoleColor.Green);
                ConsoleHelper.WriteLine();
                ConsoleHelper.WriteColoredLine(LocManager.Get("vow_date_count", MarkerManager.GetInt("cnt_vow_date", 0)), ConsoleColor.White);
                ConsoleHelper.WriteLine();
                ConsoleHelper.WriteColoredLine(LocManager.Get("vow_interact_hint"), Constants.SystemColor);
            }
            else
            {
                // MaxAffection and 500 coins are the same thresholds Propose enforces. Keep the
                // two in step.
                ConsoleHelper.WriteColoredLine(LocManager.Get("vow_need_aff", affection, Constants.MaxAffection), affection >= Constants.MaxAffection ? ConsoleColor.Green : ConsoleColor.White);
                // Each requirement line turns green once it is met, so the player can see which
                // one is still missing.
                ConsoleHelper.WriteColoredLine(LocManager.Get("vow_need_coin", coins, 500), coins >= 500 ? ConsoleColor.Green : ConsoleColor.White);
                ConsoleHelper.WriteLine();
                ConsoleHelper.WriteColoredLine(LocManager.Get("vow_hint"), Constants.SystemColor);
            }
            ConsoleHelper.WriteLine();
        }

        public static void Propose()
        {
            if (IsVowed)
            {
                ConsoleHelper.WriteCat(LocManager.Get("vow_already"));
                ConsoleHelper.WriteLine();
                return;
            }
            // The checks run in order and stop at the first that fails: already vowed, then
            // affection, then coins.
            int affection = Program.haogan?.get() ?? 0;
            if (affection < Constants.MaxAffection)
            {
                ConsoleHelper.WriteCat(LocManager.Get("vow_need_aff", affection, Constants.MaxAffection));
                ConsoleHelper.WriteLine();
                return;
            }
            if (ShopManager.GetCoins() < 500)
            {
                ConsoleHelper.WriteCat(LocManager.Get("vow_need_coin", ShopManager.GetCoins(), 500));
                ConsoleHelper.WriteLine();
                return;
            }
            // Coins are taken before the choice is read, so the cost is paid whatever the input.
            ShopManager.SetCoins(ShopManager.GetCoins() - 500);

            ConsoleHelper.WriteLine();
            ConsoleHelper.DrawSeparator('♥', 40, Constants.HighlightColor);
            foreach (string line in LocManager.GetList("vow_ceremony"))
            {
                ConsoleHelper.WriteCat(line.Replace("{0}", Program.name));
                ConsoleHelper.WriteLine();
                ConsoleHelper.Sleep(500);
            }
            ConsoleHelper.WriteLine();

            string[] options = LocManager.GetList("vow_options");
            ConsoleHelper.WriteColored(LocManager.Get("storyline_choose"), ConsoleColor.Cyan);
            ConsoleHelper.WriteLine();
            for (int i = 0; i < options.Length; i++)
                ConsoleHelper.WriteColoredLine("  [" + (i + 1) + "] " + options[i], ConsoleColor.White);
            ConsoleHelper.WriteColored("> ", ConsoleColor.White);
            string input = Ui.ReadLine()?.Trim();
            int choice = 0;
            int parsed;
            // Blank, null, non-numeric or out-of-range input falls back to the first option.
            // Example: "3" with four options gives choice 2.
            if (int.TryParse(input, out parsed) && parsed >= 1 && parsed <= options.Length) choice = parsed - 1;

            string[] titles = LocManager.GetList("vow_titles");
            // If the title list is shorter than the option list, the first title is used, and a
            // built-in fallback string is used when there are no titles at all.
            string title = choice < titles.Length ? titles[choice] : (titles.Length > 0 ? titles[0] : "灵魂伴侣");
            // From here IsVowed is true, so Interact runs dates and a second Propose is refused.
            MarkerManager.Set("vowed", "1");
            MarkerManager.Set("player_title", title);
            Program.achievements?.Unlock("vow_done");
            PhotoAlbum.Snap("vow");
            ReplaySystem.Log("vow");

            ConsoleHelper.WriteLine();
            foreach (string line in LocManager.GetList("vow_final"))
            {
                // In these lines {0} is the player's name and {1} is the chosen title.
                ConsoleHelper.WriteCat(line.Replace("{0}", Program.name).Replace("{1}", title));
                ConsoleHelper.WriteLine();
                ConsoleHelper.Sleep(500);
            }
            ConsoleHelper.DrawSeparator('♥', 40, Constants.HighlightColor);
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteSuccess(LocManager.Get("vow_reward"));
            ConsoleHelper.WriteLine();
        }
    }
}
