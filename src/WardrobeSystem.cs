/*
 * Runs two shops of wearable items, outfits and accessories, each backed by a fixed table and
 * persisted through MarkerManager. Each shop keeps one flag per owned item and one string for the
 * item currently worn, where empty means nothing is worn. Buy checks the id, ownership and coins
 * before it deducts the price and sets the owned flag. Wear requires ownership and only changes
 * the worn string. Other systems read the worn items through DailyAffBonus, DailyCoinBonus and
 * GetInteractionBonus, and AccessorySystem also reads WardrobeSystem.Current to add bonuses for
 * three outfit and accessory pairs.
 */
using System;
using System.Linq;

namespace 猫娘
{
    public static class WardrobeSystem
    {
        /// <summary>
        /// Each row holds the id, the price in coins, the daily affection bonus, the daily coin
        /// bonus, the interaction id that earns extra affection ("" for none, "all" for every
        /// interaction) and the size of that extra.
        /// </summary>
        private static readonly (string id, int price, int affBonus, int coinBonus, string autoAction, int bonus)[] _outfits = new[]
        {
            ("ribbon", 40, 1, 0, "", 0),
            ("scarf", 60, 0, 0, "pet", 1),
            ("hat", 80, 0, 0, "chat", 1),
            ("cape", 120, 0, 3, "", 0),
            ("yukata", 100, 1, 0, "", 0),
            ("maid", 150, 0, 0, "feed", 2),
            ("dress", 200, 1, 0, "all", 1),
            ("tail", 90, 0, 5, "", 0),
        };

        private static bool Owned(string id) => MarkerManager.Has("dress_owned_" + id);
        /// <summary>
        /// The worn outfit id; a missing entry reads as an empty string, which every caller treats
        /// as wearing nothing.
        /// </summary>
        public static string Current => MarkerManager.Get("dress_current") ?? "";

        /// <summary>
        /// When no row matches, FirstOrDefault returns the default tuple whose id is null, which is
        /// why callers test o.id == null.
        /// </summary>
        private static (string id, int price, int affBonus, int coinBonus, string autoAction, int bonus) Find(string id)
            => _outfits.FirstOrDefault(o => o.id == id);

        /// <summary>
        /// Counts owned outfits by checking one marker flag per table row.
        /// </summary>
        private static int CountOwned() => _outfits.Count(o => Owned(o.id));

        /// <summary>
        /// Rejects an unknown id, an outfit already owned, or too few coins, in that order; each
        /// case shows a message and changes no state.
        /// </summary>
        public static void Buy(string id)
        {
            var o = Find(id);
            if (o.id == null) { ConsoleHelper.WriteCat(LocManager.Get("wardrobe_unknown")); ConsoleHelper.WriteLine(); return; }
            if (Owned(id)) { ConsoleHelper.WriteCat(LocManager.Get("wardrobe_owned_already")); ConsoleHelper.WriteLine(); return; }
            if (ShopManager.GetCoins() < o.price) { ConsoleHelper.WriteCat(LocManager.Get("shop_no_coin")); ConsoleHelper.WriteLine(); return; }
            // Coins are deducted before the owned flag is set; buying the 150-coin maid outfit
            // with 200 coins leaves 50.
            ShopManager.SetCoins(ShopManager.GetCoins() - o.price);
            MarkerManager.Set("dress_owned_" + id, "1");
            ConsoleHelper.WriteSuccess(LocManager.Get("wardrobe_bought", LocManager.Get("wardrobe_name_" + id)));
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine("  " + LocManager.Get("wardrobe_buff_" + id), ConsoleColor.DarkGray);
            ConsoleHelper.WriteLine();
            // The achievement checks run on every purchase, so the first-purchase unlock is
            // requested again on each later one; 8 is the full table size.
            int c = CountOwned();
            if (c >= 1) Program.achievements?.Unlock("dress_first");
            if (c >= 5) Program.achievements?.Unlock("dress_5");
            if (c >= 8) Program.achievements?.Unlock("dress_all");
            // Runs after the owned flag is written, so the completion check sees the new item.
            CollectionSystem.CheckCompletionRewards();
        }

        /// <summary>
        /// Replaces any outfit already worn; only existence and ownership are checked.
        /// </summary>
        public static void Wear(string id)
        {
            var o = Find(id);
            if (o.id == null) { ConsoleHelper.WriteCat(LocManager.Get("wardrobe_unknown")); ConsoleHelper.WriteLine(); return; }
            if (!Owned(id)) { ConsoleHelper.WriteCat(LocManager.Get("wardrobe_not_owned")); ConsoleHelper.WriteLine(); return; }
            MarkerManager.Set("dress_current", id);
            ConsoleHelper.WriteSuccess(LocManager.Get("wardrobe_wear", LocManager.Get("wardrobe_name_" + id)));
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine("  " + LocManager.Get("wardrobe_buff_" + id), ConsoleColor.DarkGray);
            ConsoleHelper.WriteLine();
        }

        public static void TakeOff()
        {
            // When nothing is worn, only a message is shown and the stored value is left alone.
            if (string.IsNullOrEmpty(Current)) { ConsoleHelper.WriteCat(LocManager.Get("wardrobe_none")); ConsoleHelper.WriteLine(); return; }
            MarkerManager.Set("dress_current", "");
            ConsoleHelper.WriteSuccess(LocManager.Get("wardrobe_takeoff"));
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// Daily affection from the worn outfit, for example 1 for ribbon; it is 0 when nothing is
        /// worn or the stored id is not in the table.
        /// </summary>
        public static int DailyAffBonus
        {
            get
            {
                string id = Current;
                if (string.IsNullOrEmpty(id)) return 0;
                var o = Find(id);
                return o.id == null ? 0 : o.affBonus;
            }
        }

        /// <summary>
        /// Same lookup as DailyAffBonus but for coins, for example 5 for the tail outfit.
        /// </summary>
        public static int DailyCoinBonus
        {
            get
            {
                string id = Current;
                if (string.IsNullOrEmpty(id)) return 0;
                var o = Find(id);
                return o.id == null ? 0 : o.coinBonus;
            }
        }

        // 穿上后对应类别互动（或全部互动）获得额外好感
        public static int GetInteractionBonus(string actionId)
        {
            string id = Current;
            if (string.IsNullOrEmpty(id)) return 0;
            var o = Find(id);
            if (o.id == null) return 0;
            // An "all" outfit adds its bonus for any action id; otherwise only an exact match
            // counts, so maid with feed returns 2 and maid with pet returns 0.
            if (o.autoAction == "all") return o.bonus;
            return o.autoAction == actionId ? o.bonus : 0;
        }

        /// <summary>
        /// Lists every outfit with its price; owned ones are green with the decor_done label and
        /// have their buff line hidden.
        /// </summary>
        public static void DisplayBoutique()
        {
            ConsoleHelper.DrawBox(LocManager.Get("boutique_title"), ConsoleColor.Magenta);
            ConsoleHelper.WriteLine();
            foreach (var o in _outfits)
            {
                bool own = Owned(o.id);
                ConsoleHelper.WriteColoredLine($"  [{o.id}] {LocManager.Get("wardrobe_name_" + o.id)} — {o.price}c {(own ? LocManager.Get("decor_done") : "")}", own ? ConsoleColor.Green : ConsoleColor.White);
                if (!own) ConsoleHelper.WriteColoredLine("      " + LocManager.Get("wardrobe_buff_" + o.id), ConsoleColor.DarkGray);
            }
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine(LocManager.Get("boutique_hint"), Constants.SystemColor);
            ConsoleHelper.WriteLine();
        }

        public static void DisplayWardrobe()
        {
            ConsoleHelper.DrawBox(LocManager.Get("wardrobe_title"), ConsoleColor.Cyan);
            ConsoleHelper.WriteLine();
            string cur = Current;
            if (!string.IsNullOrEmpty(cur))
            {
                ConsoleHelper.WriteColored(LocManager.Get("wardrobe_current_label"), ConsoleColor.White);
                ConsoleHelper.WriteColoredLine(LocManager.Get("wardrobe_name_" + cur) + "  " + LocManager.Get("wardrobe_buff_" + cur), ConsoleColor.Yellow);
            }
            else ConsoleHelper.WriteColoredLine(LocManager.Get("wardrobe_no_current"), ConsoleColor.DarkGray);
            ConsoleHelper.WriteLine();
            foreach (var o in _outfits)
            {
                bool own = Owned(o.id);
                bool wearing = cur == o.id;
                // Wearing outranks owning, so the worn outfit shows [*], other owned outfits show
                // [o] and unowned ones show [-].
                string mark = wearing ? " [*]" : own ? " [o]" : " [-]";
                ConsoleHelper.WriteColoredLine($"  [{o.id}] {LocManager.Get("wardrobe_name_" + o.id)}{mark}", wearing ? ConsoleColor.Yellow : own ? ConsoleColor.Green : ConsoleColor.DarkGray);
            }
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine(LocManager.Get("wardrobe_hint"), Constants.SystemColor);
            ConsoleHelper.WriteLine();
        }
    }

    /// <summary>
    /// Mirrors WardrobeSystem for accessories, using acc_ marker and text keys, and adds pair
    /// bonuses that depend on the worn outfit.
    /// </summary>
    public static class AccessorySystem
    {
        // id, 价格, 每日好感, 每日金币, autoAction, bonus
        private static readonly (string id, int price, int affBonus, int coinBonus, string autoAction, int bonus)[] _accessories = new[]
        {
            ("acc_bow", 30, 1, 0, "", 0),
            ("acc_bell", 45, 0, 0, "pet", 1),
            ("acc_pearl", 60, 0, 2, "", 0),
            ("acc_star", 40, 0, 0, "chat", 1),
            ("acc_tailbow", 55, 0, 3, "", 0),
            ("acc_scarf", 35, 0, 0, "hug", 1),
            ("acc_glasses", 50, 0, 0, "feed", 1),
            ("acc_crown", 120, 0, 0, "all", 1),
        };

        /// <summary>
        /// Ownership flags and the worn accessory use their own acc_owned_ and acc_current keys,
        /// kept apart from the outfit keys.
        /// </summary>
        private static bool Owned(string id) => MarkerManager.Has("acc_owned_" + id);
        public static string Current => MarkerManager.Get("acc_current") ?? "";

        private static (string id, int price, int affBonus, int coinBonus, string autoAction, int bonus) Find(string id)
            => _accessories.FirstOrDefault(o => o.id == id);

        private static int CountOwned() => _accessories.Count(o => Owned(o.id));

        // 搭配联动：特定服装+配件组合额外加成
        private static (int aff, int coin) ComboBonus()
        {
            string acc = Current, dress = WardrobeSystem.Current;
            // Both an accessory and an outfit must be worn, and any pair other than the three
            // below gives nothing.
            if (string.IsNullOrEmpty(acc) || string.IsNullOrEmpty(dress)) return (0, 0);
            if (dress == "dress" && acc == "acc_crown") return (2, 0);  // 圣裙王冠每日好感+2
            if (dress == "maid" && acc == "acc_bow") return (0, 2);     // 女仆蝴蝶结每日金币+2
            if (dress == "yukata" && acc == "acc_pearl") return (1, 0); // 浴衣珍珠每日好感+1
            return (0, 0);
        }

        /// <summary>
        /// Returns the text key for the active pair; it tests the same three pairs as ComboBonus,
        /// so the message shown matches the bonus paid.
        /// </summary>
        private static string ComboName()
        {
            string acc = Current, dress = WardrobeSystem.Current;
            if (string.IsNullOrEmpty(acc) || string.IsNullOrEmpty(dress)) return "";
            if (dress == "dress" && acc == "acc_crown") return "acc_combo_dress_crown";
            if (dress == "maid" && acc == "acc_bow") return "acc_combo_maid_bow";
            if (dress == "yukata" && acc == "acc_pearl") return "acc_combo_yukata_pearl";
            return "";
        }

        public static void Buy(string id)
        {
            // Takes the same checks, in the same order, as an outfit purchase, after writing a
            // debug line with the id.
            ConsoleHelper.DebugLog("买配饰: " + id);
            var o = Find(id);
            if (o.id == null) { ConsoleHelper.WriteCat(LocManager.Get("accessory_unknown")); ConsoleHelper.WriteLine(); return; }
            if (Owned(id)) { ConsoleHelper.WriteCat(LocManager.Get("accessory_owned_already")); ConsoleHelper.WriteLine(); return; }
            if (ShopManager.GetCoins() < o.price) { ConsoleHelper.WriteCat(LocManager.Get("shop_no_coin")); ConsoleHelper.WriteLine(); return; }
            ShopManager.SetCoins(ShopManager.GetCoins() - o.price);
            MarkerManager.Set("acc_owned_" + id, "1");
            ConsoleHelper.WriteSuccess(LocManager.Get("accessory_bought", LocManager.Get("acc_name_" + id)));
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine("  " + LocManager.Get("acc_buff_" + id), ConsoleColor.DarkGray);
            ConsoleHelper.WriteLine();
            // The thresholds of 1, 5 and 8 line up with the eight accessory rows.
            int c = CountOwned();
            if (c >= 1) Program.achievements?.Unlock("acc_first");
            if (c >= 5) Program.achievements?.Unlock("acc_5");
            if (c >= 8) Program.achievements?.Unlock("acc_all");
            CollectionSystem.CheckCompletionRewards();
        }

        public static void Wear(string id)
        {
            ConsoleHelper.DebugLog("戴配饰: " + id);
            var o = Find(id);
            if (o.id == null) { ConsoleHelper.WriteCat(LocManager.Get("accessory_unknown")); ConsoleHelper.WriteLine(); return; }
            if (!Owned(id)) { ConsoleHelper.WriteCat(LocManager.Get("accessory_not_owned")); ConsoleHelper.WriteLine(); return; }
            MarkerManager.Set("acc_current", id);
            ConsoleHelper.WriteSuccess(LocManager.Get("accessory_wear", LocManager.Get("acc_name_" + id)));
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine("  " + LocManager.Get("acc_buff_" + id), ConsoleColor.DarkGray);
            ConsoleHelper.WriteLine();
            // The pair is checked after the new accessory is stored, so putting on acc_crown while
            // the dress outfit is worn shows the pair message and requests the acc_combo
            // achievement.
            string comboKey = ComboName();
            if (!string.IsNullOrEmpty(comboKey))
            {
                ConsoleHelper.WriteColoredLine("  " + LocManager.Get("acc_combo_msg", LocManager.Get(comboKey)), ConsoleColor.Magenta);
                ConsoleHelper.WriteLine();
                Program.achievements?.Unlock("acc_combo");
            }
        }

        public static void TakeOff()
        {
            if (string.IsNullOrEmpty(Current)) { ConsoleHelper.WriteCat(LocManager.Get("accessory_none")); ConsoleHelper.WriteLine(); return; }
            MarkerManager.Set("acc_current", "");
            ConsoleHelper.WriteSuccess(LocManager.Get("accessory_takeoff"));
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// Adds the accessory's own daily affection to the pair bonus: acc_crown with the dress
        /// outfit gives 0 + 2 = 2, separate from the outfit's own bonus in WardrobeSystem.
        /// </summary>
        public static int DailyAffBonus
        {
            get
            {
                int b = 0;
                string id = Current;
                if (!string.IsNullOrEmpty(id)) { var o = Find(id); if (o.id != null) b += o.affBonus; }
                b += ComboBonus().aff;
                return b;
            }
        }

        /// <summary>
        /// For example, acc_bow worn with the maid outfit gives 0 coins from the accessory plus 2
        /// from the pair.
        /// </summary>
        public static int DailyCoinBonus
        {
            get
            {
                int b = 0;
                string id = Current;
                if (!string.IsNullOrEmpty(id)) { var o = Find(id); if (o.id != null) b += o.coinBonus; }
                b += ComboBonus().coin;
                return b;
            }
        }

        // 戴上后对应类别互动（或全部互动）获得额外好感
        public static int GetInteractionBonus(string actionId)
        {
            string id = Current;
            if (string.IsNullOrEmpty(id)) return 0;
            var o = Find(id);
            if (o.id == null) return 0;
            // The "all" entry, acc_crown, matches any action, while acc_scarf gives its 1 only for
            // hug.
            if (o.autoAction == "all") return o.bonus;
            return o.autoAction == actionId ? o.bonus : 0;
        }

        public static void DisplayShop()
        {
            ConsoleHelper.DrawBox(LocManager.Get("accshop_title"), ConsoleColor.Magenta);
            ConsoleHelper.WriteLine();
            foreach (var o in _accessories)
            {
                bool own = Owned(o.id);
                // Owned accessories reuse the decor_done label and have their buff line hidden.
                ConsoleHelper.WriteColoredLine($"  [{o.id}] {LocManager.Get("acc_name_" + o.id)} — {o.price}c {(own ? LocManager.Get("decor_done") : "")}", own ? ConsoleColor.Green : ConsoleColor.White);
                if (!own) ConsoleHelper.WriteColoredLine("      " + LocManager.Get("acc_buff_" + o.id), ConsoleColor.DarkGray);
            }
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine(LocManager.Get("accshop_hint"), Constants.SystemColor);
            ConsoleHelper.WriteLine();
        }

        public static void Display()
        {
            ConsoleHelper.DrawBox(LocManager.Get("accessory_title"), ConsoleColor.Cyan);
            ConsoleHelper.WriteLine();
            string cur = Current;
            if (!string.IsNullOrEmpty(cur))
            {
                ConsoleHelper.WriteColored(LocManager.Get("accessory_current_label"), ConsoleColor.White);
                ConsoleHelper.WriteColoredLine(LocManager.Get("acc_name_" + cur) + "  " + LocManager.Get("acc_buff_" + cur), ConsoleColor.Yellow);
                // The pair line appears only inside this branch, because ComboName needs an
                // accessory to be worn.
                string comboKey = ComboName();
                if (!string.IsNullOrEmpty(comboKey)) ConsoleHelper.WriteColoredLine("  " + LocManager.Get("acc_combo_msg", LocManager.Get(comboKey)), ConsoleColor.Magenta);
            }
            else ConsoleHelper.WriteColoredLine(LocManager.Get("accessory_no_current"), ConsoleColor.DarkGray);
            ConsoleHelper.WriteLine();
            foreach (var o in _accessories)
            {
                bool own = Owned(o.id);
                bool wearing = cur == o.id;
                // Uses the same marks as the outfit list: [*] worn, [o] owned, [-] not owned.
                string mark = wearing ? " [*]" : own ? " [o]" : " [-]";
                ConsoleHelper.WriteColoredLine($"  [{o.id}] {LocManager.Get("acc_name_" + o.id)}{mark}", wearing ? ConsoleColor.Yellow : own ? ConsoleColor.Green : ConsoleColor.DarkGray);
            }
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine(LocManager.Get("accessory_hint"), Constants.SystemColor);
            ConsoleHelper.WriteLine();
        }
    }
}
