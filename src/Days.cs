/*
 * Tracks the in-game calendar: the current day and how many actions have been spent on it, stored
 * as a two-line text file. Callers spend actions through change_action. CheckDayEnd advances the
 * day once the spent count reaches MAX_ACTION, runs the nightly updates of needs, bonuses and
 * daily systems, plays the bedtime dialogue, then resets the count and saves. initialization loads
 * the names used in that dialogue, and load and save handle the day and action values.
 */
using System;




namespace 猫娘
{
    public class Days
    {
        /// <summary>
        /// Static, so every instance shares these names. initialization replaces the defaults with
        /// localized or saved values.
        /// </summary>
        private static string name = Constants.DefaultName;
        private static string master = Constants.DefaultMaster;
        private haogan haogan = Program.haogan;
        /// <summary>
        /// Recomputed on every read, so a furniture bonus counts immediately. For example, 5 plus a
        /// bonus of 1 allows 6 actions.
        /// </summary>
        public static int MAX_ACTION => Constants.MaxAction + RoomDecor.DailyActionBonus;
        public int day;
        /// <summary>
        /// Counts actions spent today, not actions remaining; get_available_action gives the
        /// remainder.
        /// </summary>
        public int action;

        public void initialization()
        {
            master = LocManager.Get("default_master");
            name = LocManager.Get("default_name");
            if (SaveHelper.FileExists(Constants.CallFile))
            {
                // ?? only catches a null read, so a file holding only whitespace gives an empty
                // string.
                master = SaveHelper.ReadAllText(Constants.CallFile)?.Trim() 
                    ?? LocManager.Get("default_master");
            }
            if (SaveHelper.FileExists(Constants.NameFile))
            {
                name = SaveHelper.ReadAllText(Constants.NameFile)?.Trim() 
                    ?? LocManager.Get("default_name");
            }
        }

        /// <summary>
        /// A positive value spends actions. Each point also uses up merchant and visitor stay time
        /// and 10 energy, so value 2 uses 20 energy. A negative value gives actions back without
        /// those effects. This method neither saves nor checks for day end.
        /// </summary>
        public void change_action(int value)
        {
            action += value;
            ConsoleHelper.UpdateTitle();
            RandomEvents.CheckInteractionMilestone(action);
            if (value > 0)
            {
                WanderingMerchant.ConsumeStay();
                NpcVisitor.ConsumeStay();
                Program.ConsumeEnergy(value * 10);
            }
        }

        public void RestoreAction(int amount)
        {
            // Clamped at zero and saved immediately, so action 1 with amount 3 becomes 0.
            action = Math.Max(0, action - amount);
            save();
            ConsoleHelper.UpdateTitle();
        }

        public bool CheckDayEnd()
        {
            // The day ends only once spent actions reach MAX_ACTION (furniture adds to it).
            if (action < MAX_ACTION)
                return false;

            // The day number goes up before the nightly updates, so the calls below receive the
            // new day.
            day++;
            ConsoleHelper.DebugLog($"日期更新 -> 第 {day} 天");
            // Hunger defaults to 100 when the marker is missing and drops by 20 each night, with a
            // floor of 0: 100 becomes 80, and after five nights it is 0. Below 10 the affection
            // change applies, and below 30 the mood system is sent a "prank" interaction.
            int hunger = MarkerManager.GetInt("need_hunger", 100);
            hunger = Math.Max(0, hunger - 20);
            MarkerManager.Set("need_hunger", hunger.ToString());
            MarkerManager.Set("need_energy", "100");
            if (hunger < 10)
            {
                Program.haogan.change(2, false);
            }
            if (hunger < 30)
            {
                MoodSystem.OnInteraction("prank", false);
            }
            StoryLine.CheckProgress(Program.haogan.get());
            // Adds the daily coin and affection bonuses from room decor, wardrobe and accessories
            // together.
            ShopManager.AddCoins(RoomDecor.DailyCoinBonus + WardrobeSystem.DailyCoinBonus + AccessorySystem.DailyCoinBonus);
            Program.haogan.change(RoomDecor.DailyAffBonus + WardrobeSystem.DailyAffBonus + AccessorySystem.DailyAffBonus, true);
            if (MarkerManager.Has("vowed"))
            {
                ShopManager.AddCoins(5);
            }
            TaskManager.RefreshDaily();
            WanderingMerchant.CheckAppear(day);
            SeasonSystem.RefreshWeather();
            MarketSystem.RefreshDaily();
            SportsDaySystem.OnDayEnd(day);
            ExpeditionSystem.OnDayEnd(day);
            MoodSystem.OnDayEnd();
            PersonalitySystem.CheckCultivate();
            GrowthStage.CheckTransition();
            GardenSystem.OnDayEnd();
            NpcVisitor.CheckAppear(day);
            HolidaySystem.CheckToday();
            MapManager.ResetToHome();
            Program.haogan.CheckDayStory(day);
            CatDiary.TryWriteDiary();

            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteCat(LocManager.Get("sys_bedtime", master));
            ConsoleHelper.WriteLine();
            // Each ReadKey pauses between dialogue lines. In debug mode they return at once.
            ConsoleHelper.ReadKey();
            ConsoleHelper.WriteMaster(LocManager.Get("sys_goodnight_master", name));
            ConsoleHelper.WriteLine();
            ConsoleHelper.ReadKey();
            ConsoleHelper.WriteCat(LocManager.Get("sys_goodnight_cat", master));
            ConsoleHelper.ReadKey();
            ConsoleHelper.WriteLine();

            ConsoleHelper.WriteCat(LocManager.Get("sys_morning", master, master));
            ConsoleHelper.ReadKey();

            // Reset and save happen only after the dialogue, so the title then shows the full
            // allowance for the new day.
            action = 0;
            save();
            ConsoleHelper.UpdateTitle();
            ConsoleHelper.WriteLine();
            return true;
        }
        
        public int get_available_action()
        {
            return MAX_ACTION - action;
        }

        public void save()
        {
            // Writes e.g. "day = 3\r\naction = 2", which load reads back by line prefix.
            SaveHelper.WriteAllText(Constants.DaysFile, $"day = {day}\r\naction = {action}");
        }

        public void load()
        {
            if (SaveHelper.FileExists(Constants.DaysFile))
            {
                // A null read counts as no lines, which leaves day and action unchanged. A value
                // that fails to parse sets that field to 0, because TryParse writes 0 on failure.
                string[] lines = SaveHelper.ReadAllLines(Constants.DaysFile) ?? new string[0];
                for (int i = 0; i < lines.Length; i++)
                {
                    if (lines[i].StartsWith("day = "))
                    {
                        int.TryParse(lines[i].Substring(6), out day);
                    }
                    if (lines[i].StartsWith("action = "))
                    {
                        int.TryParse(lines[i].Substring(9), out action);
                    }
                }
            }
            else
            {
                // With no save file, a fresh game starts on day 1 with no actions spent.
                day = 1;
                action = 0;
            }
        }
    }
}
