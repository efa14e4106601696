/*
 * Runs a shop the cat girl owns, storing its type, level, stock, price, total earnings and
 * next-turn bonus as MarkerManager strings that properties re-read on every access. Open picks a
 * type from the table and resets level, stock and price. Restock buys units with coins up to a
 * level-based cap, SetPrice sets the sale price, Operate spends an action to turn stock into
 * coins, and Upgrade raises the level. Restock, SetPrice, Operate and Upgrade first go through
 * CheckOpen, which treats an empty stored type as no shop.
 */
using System;

namespace 猫娘 {
    /// <summary>猫娘自己的店铺（完全自主经营）</summary>
    public static class NekoShopSystem {
        /// <summary>
        /// Each type has an opening cost, a base number of units sold per level per turn, and name
        /// and description keys.
        /// </summary>
        private static readonly (string id, int cost, int basePerTurn, string nameKey, string descKey)[] _types = {
            ("cafe", 50, 3, "nekoshop_name_cafe", "nekoshop_desc_cafe"),
            ("grocery", 30, 5, "nekoshop_name_grocery", "nekoshop_desc_grocery"),
            ("flower", 40, 2, "nekoshop_name_flower", "nekoshop_desc_flower"),
        };
        private static readonly Random _rand = new Random();
        /// <summary>
        /// Restocking costs 5 coins per unit, and capacity grows by 10 units per level. Prices must
        /// stay within 3–20, and upgrades start at 40 coins.
        /// </summary>
        private const int StockCost = 5;
        private const int StockPerLevel = 10;
        private const int MinPrice = 3;
        private const int MaxPrice = 20;
        private const int UpgradeBaseCost = 40;

        /// <summary>
        /// These properties read markers fresh each time, so a value changes right after
        /// MarkerManager.Set. Missing markers fall back to level 1, stock 0, price 8 and earnings
        /// 0.
        /// </summary>
        private static string Type => MarkerManager.Get("nekoshop_type") ?? "";
        private static int Level => MarkerManager.GetInt("nekoshop_lv", 1);
        private static int Stock => MarkerManager.GetInt("nekoshop_stock", 0);
        private static int Price => MarkerManager.GetInt("nekoshop_price", 8);
        private static int Earn => MarkerManager.GetInt("nekoshop_earn", 0);
        /// <summary>
        /// A shop counts as open only when a non-empty type is stored.
        /// </summary>
        private static bool IsOpen => Type != "";
        /// <summary>
        /// Level 1 holds 10 units and level 5 holds 50.
        /// </summary>
        private static int MaxStock => Level * StockPerLevel;
        /// <summary>
        /// Going from level 1 to 2 costs 40 coins, then each further level costs 30 more: 70, 100,
        /// 130.
        /// </summary>
        private static int UpgradeCost => UpgradeBaseCost + (Level - 1) * 30;

        /// <summary>
        /// An unknown id returns an entry with an empty id and a base of 0.
        /// </summary>
        private static (string id, int cost, int basePerTurn, string nameKey, string descKey) FindType(string id) {
            foreach (var t in _types)
                if (t.id == id)
                    return t;
            return ("", 0, 0, "", "");
        }

        public static void Display() {
            // With no shop open, every type is listed with its opening cost in place of the status
            // block.
            if (!IsOpen)
            {
                ConsoleHelper.DrawBox(LocManager.Get("nekoshop_title"), ConsoleColor.Yellow);
                ConsoleHelper.WriteLine();
                ConsoleHelper.WriteColoredLine(LocManager.Get("nekoshop_not_open"), ConsoleColor.DarkGray);
                ConsoleHelper.WriteLine();
                foreach (var t in _types)
                {
                    ConsoleHelper.WriteColoredLine("  [" + t.id + "] " + LocManager.Get(t.nameKey) + " — " + LocManager.Get("nekoshop_cost", t.cost), ConsoleColor.White);
                    ConsoleHelper.WriteColoredLine("      " + LocManager.Get(t.descKey), ConsoleColor.DarkGray);
                }
                ConsoleHelper.WriteLine();
                ConsoleHelper.WriteColoredLine(LocManager.Get("nekoshop_open_hint"), Constants.SystemColor);
                ConsoleHelper.WriteLine();
                return;
            }
            var info = FindType(Type);
            ConsoleHelper.DrawBox(LocManager.Get("nekoshop_title") + " — " + LocManager.Get(info.nameKey), ConsoleColor.Yellow);
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine(LocManager.Get("nekoshop_status", Level, Stock, MaxStock, Price), ConsoleColor.White);
            ConsoleHelper.WriteColoredLine(LocManager.Get("nekoshop_earn_show", Earn), ConsoleColor.Green);
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine(LocManager.Get("nekoshop_hint"), Constants.SystemColor);
            ConsoleHelper.WriteLine();
        }

        public static void Open(string id) {
            ConsoleHelper.DebugLog("开店: " + id);
            if (IsOpen)
            {
                ConsoleHelper.WriteCat(LocManager.Get("nekoshop_already_open"));
                ConsoleHelper.WriteLine();
                return;
            }
            var t = FindType(id);
            if (t.id == "")
            {
                ConsoleHelper.WriteCat(LocManager.Get("nekoshop_unknown_type"));
                ConsoleHelper.WriteLine();
                return;
            }
            // Coins are checked before any marker is written, so a refused open changes nothing.
            if (ShopManager.GetCoins() < t.cost)
            {
                ConsoleHelper.WriteCat(LocManager.Get("shop_no_coin"));
                ConsoleHelper.WriteLine();
                return;
            }
            ShopManager.SetCoins(ShopManager.GetCoins() - t.cost);
            // Opening stores the type and resets level to 1, stock to 0 and price to 8;
            // accumulated earnings are not reset here.
            MarkerManager.Set("nekoshop_type", id);
            MarkerManager.Set("nekoshop_lv", "1");
            MarkerManager.Set("nekoshop_stock", "0");
            MarkerManager.Set("nekoshop_price", "8");
            ConsoleHelper.WriteSuccess(LocManager.Get("nekoshop_opened", LocManager.Get(t.nameKey)));
            ConsoleHelper.WriteLine();
            Program.achievements?.Unlock("nekoshop_open");
        }

        /// <summary>进货（花钱补库存，容量随店铺等级增加）</summary>
        public static void Restock(int qty) {
            ConsoleHelper.DebugLog("进货: " + qty);
            if (!CheckOpen())
                return;
            // Zero or negative quantities are refused before capacity or coins are checked.
            if (qty < 1)
            {
                ConsoleHelper.WriteCat(LocManager.Get("nekoshop_stock_bad"));
                ConsoleHelper.WriteLine();
                return;
            }
            // The whole order must fit: with stock 7 at level 1 (cap 10), an order of 4 is refused
            // rather than trimmed to 3.
            if (Stock + qty > MaxStock)
            {
                ConsoleHelper.WriteCat(LocManager.Get("nekoshop_stock_full", MaxStock));
                ConsoleHelper.WriteLine();
                return;
            }
            // For example, 4 units cost 20 coins.
            var cost = qty * StockCost;
            if (ShopManager.GetCoins() < cost)
            {
                ConsoleHelper.WriteCat(LocManager.Get("shop_no_coin"));
                ConsoleHelper.WriteLine();
                return;
            }
            ShopManager.SetCoins(ShopManager.GetCoins() - cost);
            MarkerManager.Set("nekoshop_stock", (Stock + qty).ToString());
            ConsoleHelper.WriteSuccess(LocManager.Get("nekoshop_stock_ok", qty, cost));
            ConsoleHelper.WriteLine();
        }

        public static void SetPrice(int price) {
            ConsoleHelper.DebugLog("定价: " + price);
            if (!CheckOpen())
                return;
            // Both bounds are inclusive, so 3 and 20 are accepted.
            if (price < MinPrice || price > MaxPrice)
            {
                ConsoleHelper.WriteCat(LocManager.Get("nekoshop_price_bad", MinPrice, MaxPrice));
                ConsoleHelper.WriteLine();
                return;
            }
            MarkerManager.Set("nekoshop_price", price.ToString());
            ConsoleHelper.WriteSuccess(LocManager.Get("nekoshop_price_ok", price));
            ConsoleHelper.WriteLine();
        }

        /// <summary>营业（消耗 1 步 + 库存，销售额受定价和随机事件影响）</summary>
        public static void Operate() {
            ConsoleHelper.DebugLog("营业");
            if (!CheckOpen())
                return;
            if (Stock <= 0)
            {
                ConsoleHelper.WriteCat(LocManager.Get("nekoshop_no_stock"));
                ConsoleHelper.WriteLine();
                return;
            }
            if ((Program.days?.get_available_action() ?? 0) <= 0)
            {
                ConsoleHelper.WriteCat(LocManager.Get("career_no_action"));
                ConsoleHelper.WriteLine();
                return;
            }
            Program.days.change_action(1);
            Program.days.save();
            var info = FindType(Type);
            // A bonus left by the previous turn's buzz event is read and cleared before this
            // turn's roll. That way a buzz set below carries over to the next Operate only.
            var bonus = MarkerManager.GetInt("nekoshop_nextbonus", 0);
            MarkerManager.Set("nekoshop_nextbonus", "0");
            // Units offered are base × level + bonus + 0–2 random, capped by stock. For example,
            // cafe (3) at level 2 with no bonus offers 6–8.
            var sold = info.basePerTurn * Level + bonus + _rand.Next(3);
            sold = Math.Min(sold, Stock);
            if (sold < 0)
                sold = 0;
            var actualSold = sold;
            // 高定价使销量略降
            if (Price > 10)
            {
                double dropFactor = Math.Max(0.4, 1.0 - (Price - 10) * 0.05);
                actualSold = (int)(actualSold * dropFactor);
            }
            int earn = Price * actualSold;
            // 花店在春夏季收入更高
            if (info.id == "flower")
            {
                if (SeasonSystem.CurrentSeason == SeasonSystem.Season.Spring || SeasonSystem.CurrentSeason == SeasonSystem.Season.Summer)
                    earn = earn * 3 / 2;
            }
            // 随机事件
            var eventRoll = _rand.Next(100);
            string evtMsg = "";
            if (eventRoll < 15)
            {
                earn = earn * 3 / 2;
                evtMsg = LocManager.Get("nekoshop_event_big");
            }
            else if (eventRoll < 30)
            {
                earn = earn / 2;
                evtMsg = LocManager.Get("nekoshop_event_bad");
            }
            else if (eventRoll < 40)
            {
                MarkerManager.Set("nekoshop_nextbonus", "2");
                evtMsg = LocManager.Get("nekoshop_event_buzz");
            }
            // Stock drops by the units sold after the price cut, not by the offered count.
            MarkerManager.Set("nekoshop_stock", (Stock - actualSold).ToString());
            ShopManager.SetCoins(ShopManager.GetCoins() + earn);
            // Lifetime earnings unlock nekoshop_earn once they reach 500.
            var newEarn = Earn + earn;
            MarkerManager.Set("nekoshop_earn", newEarn.ToString());
            ConsoleHelper.WriteSuccess(LocManager.Get("nekoshop_operate_ok", actualSold, earn));
            ConsoleHelper.WriteLine();
            if (!string.IsNullOrEmpty(evtMsg))
            {
                ConsoleHelper.WriteColoredLine("  " + evtMsg, ConsoleColor.Cyan);
                ConsoleHelper.WriteLine();
            }
            if (newEarn >= 500)
                Program.achievements?.Unlock("nekoshop_earn");
        }

        public static void Upgrade() {
            ConsoleHelper.DebugLog("升级店铺");
            if (!CheckOpen())
                return;
            // Level 5 is the cap.
            if (Level >= 5)
            {
                ConsoleHelper.WriteCat(LocManager.Get("nekoshop_max"));
                ConsoleHelper.WriteLine();
                return;
            }
            var cost = UpgradeCost;
            if (ShopManager.GetCoins() < cost)
            {
                ConsoleHelper.WriteCat(LocManager.Get("shop_no_coin"));
                ConsoleHelper.WriteLine();
                return;
            }
            ShopManager.SetCoins(ShopManager.GetCoins() - cost);
            // Level is read again after this write, so the message and both achievement checks use
            // the new level.
            MarkerManager.Set("nekoshop_lv", (Level + 1).ToString());
            ConsoleHelper.WriteSuccess(LocManager.Get("nekoshop_upgrade_ok", Level));
            ConsoleHelper.WriteLine();
            if (Level >= 3)
                Program.achievements?.Unlock("nekoshop_lv3");
            if (Level >= 5)
                Program.achievements?.Unlock("nekoshop_lv5");
        }

        /// <summary>
        /// Prints the not-open message itself, so callers only need to return on false.
        /// </summary>
        private static bool CheckOpen() {
            if (IsOpen)
                return true;
            ConsoleHelper.WriteCat(LocManager.Get("nekoshop_not_open"));
            ConsoleHelper.WriteLine();
            return false;
        }
    }
}
