/*
 * Runs a trading market for six goods with base prices, a daily random price roll, and buy and
 * sell commands that move coins through ShopManager. Every piece of state lives in MarkerManager
 * under per-good keys: today's price, yesterday's price, units held, last purchase cost, total
 * profit and trade count. Until RefreshDaily has run once, every price reads as its base value.
 * Display reads these keys to show trend and holdings. BuyGood and SellGood check the id and
 * limits before changing anything, and each successful trade ends by counting toward achievements.
 */
using System;

namespace 猫娘
{
    /// <summary>
    /// 货币与市场系统
    /// 养成铜币有了真正的去处。集市上有 6 种商品，价格每天波动，
    /// 手里的货品随时卖给猫换铜币，低价买进高价卖出就是赚钱。
    /// 季节对应的商品日常涨价 20%，鼓励跟着时节走。
    /// </summary>
    public static class MarketSystem
    {
        // id / 商品名 term / 基准价
        private static readonly (string id, string term, int price)[] _goods = new[]
        {
            ("fish",    "market_good_fish",    10),
            ("catnip",  "market_good_catnip",  20),
            ("milk",    "market_good_milk",    15),
            ("wool",    "market_good_wool",    25),
            ("toy",     "market_good_toy",     30),
            ("crystal", "market_good_crystal", 50),
        };

        private static readonly Random _rand = new Random();

        // 根据 id 取商品定义
        private static (string id, string term, int price) Find(string id)
        {
            // An unknown id returns an all-empty tuple, which callers detect by checking id == "".
            // Matching is exact and case-sensitive.
            foreach (var g in _goods) if (g.id == id) return g;
            return ("", "", 0);
        }

        /// <summary>当前价格（存在 marker 里的当日价）</summary>
        private static int GetPrice(string id)
        {
            // Before RefreshDaily has stored a price, the base price from _goods is returned.
            return MarkerManager.GetInt("market_price_" + id, Find(id).price);
        }

        /// <summary>季节对应的涨价幅度</summary>
        private static int GetSeasonBonus(string id)
        {
            // Each season raises exactly one good by 20. The bonus is added to the random change
            // as percentage points, not applied on top of it.
            var s = SeasonSystem.CurrentSeason;
            if (s == SeasonSystem.Season.Spring && id == "catnip") return 20;
            if (s == SeasonSystem.Season.Summer && id == "fish") return 20;
            if (s == SeasonSystem.Season.Autumn && id == "crystal") return 20;
            if (s == SeasonSystem.Season.Winter && id == "milk") return 20;
            return 0;
        }

        /// <summary>每日结算刷新</summary>
        public static void RefreshDaily()
        {
            foreach (var g in _goods)
            {
                int prev = GetPrice(g.id);
                // Next excludes its upper bound, so change ranges from -20 to 20.
                int change = _rand.Next(-20, 21); // 每日波动 ±20%
                int bonus = GetSeasonBonus(g.id);
                // Price is always built from the base price, not yesterday's, so it never drifts.
                // Integer division truncates toward zero: fish (10) at -19 gives 10 + (-190/100) =
                // 9, and winter milk (15) at +20 gives 15 + 15*40/100 = 21. The lowest reachable
                // price is 8 (fish at -20).
                int price = g.price + g.price * (change + bonus) / 100;
                if (price < 1) price = 1;
                // Yesterday's price is stored before today's is overwritten so Display can compare
                // the two.
                MarkerManager.Set("market_prev_" + g.id, prev.ToString());
                MarkerManager.Set("market_price_" + g.id, price.ToString());
            }
        }

        /// <summary>展示集市行情</summary>
        public static void Display()
        {
            ConsoleHelper.DrawBox(LocManager.Get("market_title"), ConsoleColor.Yellow);
            ConsoleHelper.WriteLine();

            int coins = ShopManager.GetCoins();
            ConsoleHelper.WriteColoredLine(
                LocManager.Get("market_coin", coins), ConsoleColor.Yellow);
            ConsoleHelper.WriteLine();

            foreach (var g in _goods)
            {
                int price = GetPrice(g.id);
                // With no stored previous price, prev equals price and the trend shows as flat.
                int prev = MarkerManager.GetInt("market_prev_" + g.id, price);
                int hold = MarkerManager.GetInt("market_hold_" + g.id, 0);
                string trend = price > prev ? LocManager.Get("market_up")
                             : price < prev ? LocManager.Get("market_down")
                             : LocManager.Get("market_flat");
                ConsoleHelper.WriteColored(
                    "  [" + g.id + "] " + LocManager.Get(g.term), ConsoleColor.White);
                ConsoleHelper.WriteColored(
                    "  " + price + "c " + trend + " ",
                    price > prev ? ConsoleColor.Green
                    : price < prev ? ConsoleColor.Red : ConsoleColor.DarkGray);
                ConsoleHelper.WriteColoredLine(
                    LocManager.Get("market_hold", hold), ConsoleColor.DarkGray);
            }
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine(LocManager.Get("market_hint"), Constants.SystemColor);
            ConsoleHelper.WriteLine();
        }

        /// <summary>买入指定商品（每种限持有 9 个）</summary>
        public static void BuyGood(string id)
        {
            var g = Find(id);
            if (g.id == "")
            {
                ConsoleHelper.WriteCat(LocManager.Get("market_unknown"));
                ConsoleHelper.WriteLine();
                return;
            }
            int hold = MarkerManager.GetInt("market_hold_" + g.id, 0);
            // Holdings are capped at 9 per good, and the cap is checked before any coins are
            // spent.
            if (hold >= 9)
            {
                ConsoleHelper.WriteCat(LocManager.Get("market_full"));
                ConsoleHelper.WriteLine();
                return;
            }
            int price = GetPrice(g.id);
            // If SpendCoins returns false, holdings and cost stay unchanged.
            if (!ShopManager.SpendCoins(price))
            {
                ConsoleHelper.WriteCat(LocManager.Get("shop_no_coin"));
                ConsoleHelper.WriteLine();
                return;
            }
            MarkerManager.Set("market_hold_" + g.id, (hold + 1).ToString());
            // Only the latest purchase price is kept. Buying at 10 and then at 14 makes every
            // later sale of that good measure profit against 14.
            MarkerManager.Set("market_cost_" + g.id, price.ToString());
            ConsoleHelper.WriteSuccess(
                LocManager.Get("market_buy_ok", LocManager.Get(g.term), price));
            ConsoleHelper.WriteLine();
            CountTrade();
        }

        /// <summary>卖出指定商品</summary>
        public static void SellGood(string id)
        {
            var g = Find(id);
            if (g.id == "")
            {
                ConsoleHelper.WriteCat(LocManager.Get("market_unknown"));
                ConsoleHelper.WriteLine();
                return;
            }
            int hold = MarkerManager.GetInt("market_hold_" + g.id, 0);
            if (hold <= 0)
            {
                ConsoleHelper.WriteCat(LocManager.Get("market_no_hold"));
                ConsoleHelper.WriteLine();
                return;
            }
            int price = GetPrice(g.id);
            MarkerManager.Set("market_hold_" + g.id, (hold - 1).ToString());
            ShopManager.AddCoins(price);
            // With no recorded cost, cost equals price and profit is 0. The cost is not cleared
            // after a sale, so it keeps applying to the remaining and future units.
            int cost = MarkerManager.GetInt("market_cost_" + g.id, price);
            int profit = price - cost;
            // Only positive profits are added to market_profit, so losses never lower it. The
            // achievement is requested whenever the running total is 100 or more.
            if (profit > 0)
            {
                int total = MarkerManager.GetInt("market_profit", 0) + profit;
                MarkerManager.Set("market_profit", total.ToString());
                if (total >= 100) Program.achievements?.Unlock("market_profit");
                ConsoleHelper.WriteSuccess(
                    LocManager.Get("market_sell_profit", LocManager.Get(g.term), price, profit));
            }
            else
            {
                ConsoleHelper.WriteSuccess(
                    LocManager.Get("market_sell_ok", LocManager.Get(g.term), price));
            }
            ConsoleHelper.WriteLine();
            CountTrade();
        }

        private static void CountTrade()
        {
            int n = MarkerManager.GetInt("cnt_trade", 0) + 1;
            MarkerManager.Set("cnt_trade", n.ToString());
            // n is at least 1 here, so market_first is requested on every trade, and
            // market_trade_10 from the tenth trade onward.
            if (n >= 1) Program.achievements?.Unlock("market_first");
            if (n >= 10) Program.achievements?.Unlock("market_trade_10");
        }
    }
}
