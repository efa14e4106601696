/*
 * Sends the cat on one expedition at a time and pays out when she returns. All state lives in
 * MarkerManager markers. While she is out, exp_away holds the destination id and exp_back_day the
 * return day; exp_done_<id> records each destination ever finished, and exp_count the total.
 * Depart spends an action and sets the away markers. OnDayEnd clears them and grants coins, items
 * and achievements once the day reaches the return day. Display and ListPlaces only read the
 * markers.
 */
using System;

namespace 猫娘 {
    /// <summary>远征：猫娘出门几天，回来那天的日终带回喵币和物品</summary>
    public static class ExpeditionSystem {
        /// <summary>目的地：编号、天数、基础喵币、物品数、名称键、描述键</summary>
        private static readonly (string id, int days, int coin, int items, string nameKey, string descKey)[] _places = {
            ("hill", 1, 20, 1, "expedition_name_hill", "expedition_desc_hill"),
            ("sea", 2, 35, 2, "expedition_name_sea", "expedition_desc_sea"),
            ("forest", 3, 45, 2, "expedition_name_forest", "expedition_desc_forest"),
            ("snow", 3, 60, 3, "expedition_name_snow", "expedition_desc_snow"),
        };
        /// <summary>
        /// Shared random source for the coin bonus.
        /// </summary>
        private static readonly Random _rand = new Random();

        /// <summary>出门中的目的地编号，在家时为空</summary>
        private static string Away => MarkerManager.Get("exp_away");
        /// <summary>回来的那一天（日终时新的一天达到它就回来）</summary>
        private static int BackDay => MarkerManager.GetInt("exp_back_day", 0);

        /// <summary>
        /// Linear search by id. An unknown or empty id returns the entry with an empty id, which
        /// every caller tests with id == "". A stored exp_away value that is not in the table
        /// therefore counts as being at home.
        /// </summary>
        private static (string id, int days, int coin, int items, string nameKey, string descKey) Find(string id) {
            foreach (var p in _places)
                if (p.id == id)
                    return p;
            return ("", 0, 0, 0, "", "");
        }

        public static void Display() {
            ConsoleHelper.DrawBox(LocManager.Get("expedition_title"), ConsoleColor.Cyan);
            ConsoleHelper.WriteLine();
            // Away is null at home; passing "" makes Find return the empty entry.
            var away = Find(Away ?? "");
            if (away.id != "")
                ConsoleHelper.WriteColoredLine(LocManager.Get("expedition_status_away", LocManager.Get(away.nameKey), BackDay), ConsoleColor.Yellow);
            else
                ConsoleHelper.WriteColoredLine(LocManager.Get("expedition_status_home"), ConsoleColor.Yellow);
            ConsoleHelper.WriteColoredLine(LocManager.Get("expedition_count", MarkerManager.GetInt("exp_count", 0)), ConsoleColor.White);
            ConsoleHelper.WriteLine();
            ListPlaces();
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine(LocManager.Get("expedition_hint"), Constants.SystemColor);
            ConsoleHelper.WriteLine();
        }

        private static void ListPlaces() {
            foreach (var p in _places)
            {
                // The check mark means the destination was finished at least once, whether or not
                // she is out now.
                var done = MarkerManager.Has("exp_done_" + p.id);
                ConsoleHelper.WriteColoredLine("  [" + p.id + "] " + LocManager.Get(p.nameKey) + "  " + LocManager.Get("expedition_days", p.days) + (done ? " ✓" : ""), ConsoleColor.White);
                ConsoleHelper.WriteColoredLine("      " + LocManager.Get(p.descKey), ConsoleColor.DarkGray);
            }
        }

        /// <summary>出发（消耗 1 步，出门期间不能再出发）</summary>
        public static void Depart(string id) {
            ConsoleHelper.DebugLog("远征: " + id);
            // The input is trimmed and lowercased, so " Sea " matches "sea".
            var p = Find((id ?? "").Trim().ToLowerInvariant());
            if (p.id == "")
            {
                ConsoleHelper.WriteCat(LocManager.Get("expedition_unknown"));
                ListPlaces();
                ConsoleHelper.WriteLine();
                return;
            }
            var away = Find(Away ?? "");
            if (away.id != "")
            {
                ConsoleHelper.WriteCat(LocManager.Get("expedition_already", LocManager.Get(away.nameKey), BackDay));
                ConsoleHelper.WriteLine();
                return;
            }
            // With no day tracker the available count is taken as 0, so she cannot depart.
            if ((Program.days?.get_available_action() ?? 0) <= 0)
            {
                ConsoleHelper.WriteCat(LocManager.Get("career_no_action"));
                ConsoleHelper.WriteLine();
                return;
            }
            // The action is charged and the day state saved before the away markers are written.
            Program.days.change_action(1);
            Program.days.save();
            // The return day is the current day plus the trip length. For example, day 4 plus the
            // 3-day snow trip gives 7, and OnDayEnd pays out on the first call with a day of 7 or
            // more.
            int back = Program.days.day + p.days;
            MarkerManager.Set("exp_away", p.id);
            MarkerManager.Set("exp_back_day", back.ToString());
            ConsoleHelper.WriteCat(LocManager.Get("expedition_depart", LocManager.Get(p.nameKey), p.days));
            ConsoleHelper.WriteLine();
        }

        /// <summary>日终结算：到了回来的那天就带回奖励</summary>
        public static void OnDayEnd(int day) {
            var p = Find(Away ?? "");
            // Nothing happens at home or before the return day. Any later day also triggers the
            // return, so she still comes back if the exact day was passed.
            if (p.id == "" || day < BackDay)
                return;
            // The markers are removed before any reward is granted, so a later day end does not
            // pay the same trip again.
            MarkerManager.Remove("exp_away");
            MarkerManager.Remove("exp_back_day");
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteCat(LocManager.Get("expedition_return", LocManager.Get(p.nameKey)));
            // 喵币在基础值上浮动 0~50%
            int coin = p.coin + _rand.Next(p.coin / 2 + 1);
            ShopManager.AddCoins(coin);
            // When Program.item is null the items are skipped, but the coins above are still
            // added.
            Program.item?.randomgetitem(p.items);
            Program.item?.saveitemquantity();
            MarkerManager.Set("exp_done_" + p.id, "1");
            var cnt = MarkerManager.GetInt("exp_count", 0) + 1;
            MarkerManager.Set("exp_count", cnt.ToString());
            // Unlock is called on every return; exp_5 is requested once the count reaches 5.
            Program.achievements?.Unlock("exp_first");
            if (cnt >= 5)
                Program.achievements?.Unlock("exp_5");
            // exp_all needs a done marker for every destination in _places, so adding a
            // destination raises the requirement.
            bool all = true;
            foreach (var e in _places)
                if (!MarkerManager.Has("exp_done_" + e.id))
                    all = false;
            if (all)
                Program.achievements?.Unlock("exp_all");
        }
    }
}
