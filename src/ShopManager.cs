/*
 * Keeps the player's coin balance and a fixed catalogue of shop entries, and handles buying,
 * selling and claiming rewards earned by achievement count. Initialize must run before
 * DisplayShop, GetItem or Buy can find anything. LoadCoins sets the balance that every other coin
 * method reads and changes. Each write to the balance here is followed by SaveCoins, which stores
 * it in an encrypted save file. Purchases and sales also save the inventory and pass events on to
 * the achievement, task and marker systems.
 */
using System;
using System.Linq;

namespace 猫娘
{
    /// <summary>
    /// 商店管理器
    /// </summary>
    public class ShopManager
    {
        /// <summary>
        /// Catalogue built by Initialize. It is null until then, and DisplayShop and GetItem test
        /// for that.
        /// </summary>
        private static ShopItem[] _shopItems;
        /// <summary>
        /// In-memory balance. Every method here that changes it calls SaveCoins straight after, so
        /// the file stays in step.
        /// </summary>
        private static int _coins;
        /// <summary>
        /// Older plaintext balance file. LoadCoins reads it once and then deletes it.
        /// </summary>
        private const string CoinsFileOld = "coins.txt";

        public static int Coins => _coins;

        public static void Initialize()
        {
            // Entries 0 to 19 use localisation keys numbered one above their shop Id, so shop Id 0
            // reads shop_name_1 and shop_desc_1.
            Func<int, string> N = id => LocManager.Get("shop_name_" + id);
            Func<int, string> D = id => LocManager.Get("shop_desc_" + id);
            // Shop Ids 0 to 37 are unique, and GetItem finds entries by Id, not by array index.
            // Ids 0 to 19 grant the item with the same number. Ids 20 to 27 are seeds with ItemId
            // -1, which Buy refuses. Ids 28 to 37 grant items 20 to 24 and 26 to 30.
            _shopItems = new ShopItem[]
            {
                new ShopItem{Id=0, Name=N(1), Description=D(1), Price=5, ItemId=0, Quantity=1},
                new ShopItem{Id=1, Name=N(2), Description=D(2), Price=15, ItemId=1, Quantity=1},
                new ShopItem{Id=2, Name=N(3), Description=D(3), Price=20, ItemId=2, Quantity=1},
                new ShopItem{Id=3, Name=N(4), Description=D(4), Price=30, ItemId=3, Quantity=1},
                new ShopItem{Id=4, Name=N(5), Description=D(5), Price=40, ItemId=4, Quantity=1},
                new ShopItem{Id=5, Name=N(6), Description=D(6), Price=50, ItemId=5, Quantity=1},
                new ShopItem{Id=6, Name=N(7), Description=D(7), Price=65, ItemId=6, Quantity=1},
                new ShopItem{Id=7, Name=N(8), Description=D(8), Price=80, ItemId=7, Quantity=1},
                new ShopItem{Id=8, Name=N(9), Description=D(9), Price=8, ItemId=8, Quantity=1},
                new ShopItem{Id=9, Name=N(10), Description=D(10), Price=12, ItemId=9, Quantity=1},
                new ShopItem{Id=10, Name=N(11), Description=D(11), Price=95, ItemId=10, Quantity=1},
                new ShopItem{Id=11, Name=N(12), Description=D(12), Price=120, ItemId=11, Quantity=1},
                new ShopItem{Id=12, Name=N(13), Description=D(13), Price=10, ItemId=12, Quantity=1},
                new ShopItem{Id=13, Name=N(14), Description=D(14), Price=15, ItemId=13, Quantity=1},
                new ShopItem{Id=14, Name=N(15), Description=D(15), Price=18, ItemId=14, Quantity=1},
                new ShopItem{Id=15, Name=N(16), Description=D(16), Price=25, ItemId=15, Quantity=1},
                new ShopItem{Id=16, Name=N(17), Description=D(17), Price=35, ItemId=16, Quantity=1},
                new ShopItem{Id=17, Name=N(18), Description=D(18), Price=30, ItemId=17, Quantity=1},
                new ShopItem{Id=18, Name=N(19), Description=D(19), Price=50, ItemId=18, Quantity=1},
                new ShopItem{Id=19, Name=N(20), Description=D(20), Price=25, ItemId=19, Quantity=1},
                // 种子商品
                new ShopItem{Id=20, Name=LocManager.Get("seed_shop_0"), Description=LocManager.Get("seed_shop_desc_0"), Price=8,  ItemId=-1, Quantity=0},
                new ShopItem{Id=21, Name=LocManager.Get("seed_shop_1"), Description=LocManager.Get("seed_shop_desc_1"), Price=8,  ItemId=-1, Quantity=0},
                new ShopItem{Id=22, Name=LocManager.Get("seed_shop_2"), Description=LocManager.Get("seed_shop_desc_2"), Price=10, ItemId=-1, Quantity=0},
                new ShopItem{Id=23, Name=LocManager.Get("seed_shop_3"), Description=LocManager.Get("seed_shop_desc_3"), Price=12, ItemId=-1, Quantity=0},
                new ShopItem{Id=24, Name=LocManager.Get("seed_shop_4"), Description=LocManager.Get("seed_shop_desc_4"), Price=15, ItemId=-1, Quantity=0},
                new ShopItem{Id=25, Name=LocManager.Get("seed_shop_5"), Description=LocManager.Get("seed_shop_desc_5"), Price=8,  ItemId=-1, Quantity=0},
                new ShopItem{Id=26, Name=LocManager.Get("seed_shop_6"), Description=LocManager.Get("seed_shop_desc_6"), Price=12, ItemId=-1, Quantity=0},
                new ShopItem{Id=27, Name=LocManager.Get("seed_shop_7"), Description=LocManager.Get("seed_shop_desc_7"), Price=15, ItemId=-1, Quantity=0},
                // 高难游戏奖励商品
                new ShopItem{Id=28, Name=LocManager.Get("item_name_20"), Description=LocManager.Get("item_desc_20"), Price=25, ItemId=20, Quantity=1},
                new ShopItem{Id=29, Name=LocManager.Get("item_name_21"), Description=LocManager.Get("item_desc_21"), Price=40, ItemId=21, Quantity=1},
                new ShopItem{Id=30, Name=LocManager.Get("item_name_22"), Description=LocManager.Get("item_desc_22"), Price=20, ItemId=22, Quantity=1},
                new ShopItem{Id=31, Name=LocManager.Get("item_name_23"), Description=LocManager.Get("item_desc_23"), Price=35, ItemId=23, Quantity=1},
                new ShopItem{Id=32, Name=LocManager.Get("item_name_24"), Description=LocManager.Get("item_desc_24"), Price=200,ItemId=24, Quantity=1},
                new ShopItem{Id=33, Name=LocManager.Get("item_name_26"), Description=LocManager.Get("item_desc_26"), Price=30, ItemId=26, Quantity=1},
                new ShopItem{Id=34, Name=LocManager.Get("item_name_27"), Description=LocManager.Get("item_desc_27"), Price=50, ItemId=27, Quantity=1},
                new ShopItem{Id=35, Name=LocManager.Get("item_name_28"), Description=LocManager.Get("item_desc_28"), Price=20, ItemId=28, Quantity=1},
                new ShopItem{Id=36, Name=LocManager.Get("item_name_29"), Description=LocManager.Get("item_desc_29"), Price=35, ItemId=29, Quantity=1},
                new ShopItem{Id=37, Name=LocManager.Get("item_name_30"), Description=LocManager.Get("item_desc_30"), Price=250,ItemId=30, Quantity=1},
            };
        }

        /// <summary>
        /// Sets the balance at startup. A leftover plaintext file wins: its first line is parsed,
        /// falling back to 20 coins, then rewritten encrypted and the plaintext deleted. Otherwise
        /// the encrypted file is read, and a missing or empty one starts the player at 20 coins and
        /// saves that.
        /// </summary>
        public static void LoadCoins()
        {
            // 兼容旧版明文 coins.txt
            if (SaveHelper.FileExists(CoinsFileOld))
            {
                // TryParse leaves _coins at 0 when it fails, so the else branch overwrites it with
                // the starting 20.
                if (int.TryParse(SaveHelper.ReadFirstLine(CoinsFileOld), out _coins))
                    SaveCoins();
                else
                {
                    _coins = 20;
                    SaveCoins();
                }
                // The plaintext file is deleted only after the encrypted save, so this migration
                // runs once.
                SaveHelper.DeleteFile(CoinsFileOld);
                return;
            }
            string data = SaveHelper.LoadEncrypted(Constants.CoinsFile);
            if (!string.IsNullOrEmpty(data))
            {
                // A value that is present but cannot be parsed leaves the balance at 0, and it is
                // not rewritten until the next change.
                int.TryParse(data.Trim(), out _coins);
                return;
            }
            _coins = 20;
            SaveCoins();
        }

        public static void SaveCoins()
        {
            // The balance is stored as a plain decimal string inside the encrypted file, the
            // format LoadCoins parses back.
            SaveHelper.SaveEncrypted(Constants.CoinsFile, _coins.ToString());
        }

        public static int GetCoins() => _coins;

        public static void SetCoins(int value)
        {
            // Negative targets are clamped, so SetCoins(-5) leaves 0 coins.
            _coins = Math.Max(0, value);
            SaveCoins();
            Program.achievements?.CheckCoinAchievements(_coins);
        }

        /// <summary>
        /// Unlike SpendCoins, this prints the gain and the new total and re-checks coin
        /// achievements. SellItem and the task rewards pay out through it.
        /// </summary>
        public static void AddCoins(int amount)
        {
            _coins += amount;
            SaveCoins();
            ConsoleHelper.WriteSuccess(LocManager.Get("ui_coin_add", amount, _coins));
            Program.achievements?.CheckCoinAchievements(_coins);
        }

        /// <summary>
        /// Deducts only when the whole amount is covered. When it returns false, the balance and
        /// the file are untouched.
        /// </summary>
        public static bool SpendCoins(int amount)
        {
            if (_coins >= amount)
            {
                _coins -= amount;
                SaveCoins();
                return true;
            }
            return false;
        }

        // ==================== 成就点兑奖励 ====================
        // (标记key, 名称loc, 描述loc, 所需成就点, 奖励类型title/decor/item/buff)
        private static readonly (string Mark, string NameKey, string DescKey, int Need, string Kind)[] Rewards =
        {
            ("reward_title_1", "reward_title_1_name", "reward_title_1_desc", 10,  "title"),
            ("reward_title_2", "reward_title_2_name", "reward_title_2_desc", 20,  "title"),
            ("reward_title_3", "reward_title_3_name", "reward_title_3_desc", 40,  "title"),
            ("reward_decor_1", "reward_decor_1_name", "reward_decor_1_desc", 15,  "decor"),
            ("reward_decor_2", "reward_decor_2_name", "reward_decor_2_desc", 25,  "decor"),
            ("reward_item_1",  "reward_item_1_name",  "reward_item_1_desc",  30,  "item"),
            ("reward_item_2",  "reward_item_2_name",  "reward_item_2_desc",  50,  "item"),
            ("reward_buff_1",  "reward_buff_1_name",  "reward_buff_1_desc",  60,  "buff")
        };

        /// <summary>查看/领取成就点奖励</summary>
        public static void DisplayRewards()
        {
            // Points are the count of unlocked achievements, or 0 when that system is absent. They
            // are only compared with each reward's threshold and are never deducted.
            int pts = Program.achievements?.UnlockedCount ?? 0;
            ConsoleHelper.DrawBox(LocManager.Get("reward_title"), ConsoleColor.Magenta);
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine(LocManager.Get("reward_points", pts), ConsoleColor.Yellow);
            ConsoleHelper.WriteLine();
            for (int i = 0; i < Rewards.Length; i++)
            {
                var r = Rewards[i];
                bool claimed = MarkerManager.Has(r.Mark);
                string name = LocManager.Get(r.NameKey);
                string desc = LocManager.Get(r.DescKey);
                // Green marks a claimed reward, white one the player can claim now, and dark gray
                // one still out of reach. With 25 points, the 20-point title shows white and the
                // 30-point item gray.
                ConsoleColor color = claimed ? ConsoleColor.Green : (pts >= r.Need ? ConsoleColor.White : ConsoleColor.DarkGray);
                // Rewards are numbered from 1 to match the index RedeemReward expects.
                ConsoleHelper.WriteColored($"  [{i+1}] {name} ({r.Need}点) ", color);
                ConsoleHelper.WriteColoredLine(claimed ? LocManager.Get("reward_claimed") : desc, color);
            }
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine(LocManager.Get("reward_hint"), Constants.SystemColor);
            ConsoleHelper.WriteLine();
        }

        /// <summary>领取第 index（1起）个奖励，成功返回 true</summary>
        public static bool RedeemReward(int index)
        {
            // The index is 1-based, so valid values run from 1 to the reward count, which is 8.
            if (index < 1 || index > Rewards.Length) return false;
            var r = Rewards[index - 1];
            // A marker keyed by the reward's Mark records the claim, so each reward can be claimed
            // only once.
            if (MarkerManager.Has(r.Mark))
            { ConsoleHelper.WriteSystem(LocManager.Get("reward_already")); ConsoleHelper.WriteLine(); return false; }
            int pts = Program.achievements?.UnlockedCount ?? 0;
            if (pts < r.Need)
            { ConsoleHelper.WriteCat(LocManager.Get("reward_no_points")); ConsoleHelper.WriteLine(); return false; }

            // The claim marker is written before the reward kind is applied.
            MarkerManager.Set(r.Mark, "1");
            switch (r.Kind)
            {
                // The title is stored as text localised at claim time, not as a key.
                case "title": MarkerManager.Set("player_title", LocManager.Get(r.NameKey)); break;
                case "decor": MarkerManager.Set("decor_" + r.Mark, "1"); break;
                // Grants one random item and saves the inventory. Nothing happens when the item
                // system is absent.
                case "item":  Program.item?.randomgetitem(1); Program.item?.saveitemquantity(); break;
                case "buff":  MarkerManager.Set("buff_permanent_luck", "1"); break;
            }
            ConsoleHelper.WriteSuccess(LocManager.Get("reward_ok", LocManager.Get(r.NameKey)));
            ConsoleHelper.WriteLine();
            return true;
        }

        // ==================== 出售物品 ====================
        // 收购价 ≈ 商店原价的 40%（最低 1 喵币）
        private static readonly int[] _itemPrices = {
            5,15,20,30,40,50,65,80,
            8,12,
            95,120,
            10,15,18,25,35,30,50,25,25,40,20,35,200,10,30,50,20,35,250
        };

        /// <summary>出售指定数量的物品（无安全物品）</summary>
        public static bool SellItem(int itemId, int qty)
        {
            // itemId indexes _itemPrices directly, so valid ids are 0 to 30.
            if (itemId < 0 || itemId >= _itemPrices.Length) return false;
            // As in Buy, a quantity below 1 is bumped to 1.
            if (qty < 1) qty = 1;
            // Items 16 and 24 are refused outright.
            if (itemId == 16 || itemId == 24) { ConsoleHelper.WriteCat(LocManager.Get("sell_cannot")); ConsoleHelper.WriteLine(); return false; }
            // item.quantity holds owned counts by item id. A null or shorter array means nothing
            // can be sold.
            if (item.quantity == null || itemId >= item.quantity.Length) return false;
            if (item.quantity[itemId] < qty) { ConsoleHelper.WriteCat(LocManager.Get("sell_no_item")); ConsoleHelper.WriteLine(); return false; }
            // Buy-back is 40 percent of list price, truncated, with a floor of 1. A 30-coin item
            // pays 12, and an 8-coin item pays 3 (320/100).
            int price = _itemPrices[itemId] * 40 / 100; if (price < 1) price = 1;
            // Selling 3 of that 30-coin item pays 36.
            int total = price * qty;
            // The inventory is reduced and saved before coins are added. AddCoins saves and
            // announces the new balance itself.
            item.quantity[itemId] -= qty;
            Program.item?.saveitemquantity();
            AddCoins(total);
            ConsoleHelper.WriteSuccess(LocManager.Get("sell_ok", LocManager.Get("item_name_" + itemId), qty, total));
            ConsoleHelper.WriteLine();
            return true;
        }

        /// <summary>
        /// Prints every catalogue entry, including the seeds that Buy refuses.
        /// </summary>
        public static void DisplayShop()
        {
            if (_shopItems == null) { ConsoleHelper.WriteError(LocManager.Get("ui_shop_noinit")); return; }

            ConsoleHelper.DrawBox(LocManager.Get("ui_shop_title"), ConsoleColor.Yellow);
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColored(LocManager.Get("ui_shop_coin_fmt", _coins), ConsoleColor.Yellow);
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteLine();

            ConsoleHelper.WriteColoredLine(LocManager.Get("ui_shop_header"), ConsoleColor.Cyan);
            ConsoleHelper.DrawSeparator('-', 48, ConsoleColor.DarkGray);

            foreach (var item in _shopItems)
            {
                // A row is white when the balance covers one unit and gray otherwise. Names are
                // padded to 8 columns and prices right-aligned in 4.
                ConsoleHelper.WriteColoredLine(
                    $"  {item.Id}   {item.Name,-8}  {item.Price,4}{LocManager.Get("shop_coin_unit")}  {item.Description}",
                    _coins >= item.Price ? ConsoleColor.White : ConsoleColor.DarkGray);
            }

            ConsoleHelper.DrawSeparator('-', 48, ConsoleColor.DarkGray);
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteSystem(LocManager.Get("ui_shop_hint"));
            ConsoleHelper.WriteLine();
        }

        public static ShopItem GetItem(int shopId)
        {
            // Linear search by Id. It returns null before Initialize or for an unknown Id.
            if (_shopItems == null) return null;
            foreach (var item in _shopItems)
                if (item.Id == shopId) return item;
            return null;
        }

        /// <summary>
        /// Checks run in a fixed order. The entry must exist, qty below 1 becomes 1, seed entries
        /// and quantities above 99 are refused, and then the full cost must be covered. Only after
        /// all of these pass are coins taken and the item granted.
        /// </summary>
        public static bool Buy(int shopId, int qty = 1)
        {
            ConsoleHelper.DebugLog("购买: 商品" + shopId + " x" + qty);
            var selected = GetItem(shopId);

            if (selected == null)
            {
                ConsoleHelper.WriteCat(LocManager.Get("ui_shop_noitem"));
                ConsoleHelper.WriteLine();
                return false;
            }

            if (qty < 1) qty = 1;
            // Seeds get the same message as a missing entry. The quantity cap message is shown
            // only for real items.
            if (selected.ItemId < 0 || qty > 99)
            {
                ConsoleHelper.WriteCat(selected.ItemId < 0 ? LocManager.Get("ui_shop_noitem") : LocManager.Get("ui_shop_max"));
                ConsoleHelper.WriteLine();
                return false;
            }

            // Cost is price times quantity, so 2 of shop Id 10 at 95 each costs 190.
            int totalCost = selected.Price * qty;
            if (_coins < totalCost)
            {
                // The message receives the total and the shortfall; a cost of 190 with 150 coins
                // reports 40 missing.
                ConsoleHelper.WriteCat(LocManager.Get("ui_shop_nocoins", Program.master, totalCost, totalCost - _coins));
                ConsoleHelper.WriteLine();
                return false;
            }

            // The balance was already checked above, so this deducts directly instead of calling
            // SpendCoins.
            _coins -= totalCost;
            SaveCoins();

            // Grants Quantity units per purchase, so qty 3 of a one-unit entry adds 3 items.
            Program.item.getitem(selected.ItemId, selected.Quantity * qty);
            Program.item.saveitemquantity();

            if (qty == 1)
                ConsoleHelper.WriteSuccess(LocManager.Get("ui_shop_ok", selected.Name, _coins));
            else
                ConsoleHelper.WriteSuccess(LocManager.Get("ui_shop_ok_bulk", selected.Name, qty, totalCost, _coins));
            ConsoleHelper.WriteLine();

            // The achievement, task, counter and photo hooks run only after a successful purchase.
            Program.achievements?.CheckItemAchievements(item.quantity);
            TaskManager.OnAction("buy");
            // 购物计数
            int c = MarkerManager.GetInt("cnt_shop", 0) + 1;
            // The counter is kept in markers and counts purchases, not units, so buying 5 at once
            // adds 1.
            MarkerManager.Set("cnt_shop", c.ToString());
            // Unlock is called again on every purchase from the tenth onward.
            if (c >= 10) Program.achievements?.Unlock("shop_10");
            PhotoAlbum.Snap("first_shop");
            return true;
        }
    }
}
