/*
 * Item storage held in static arrays indexed by item number, so every item instance sees the same
 * data. Ids, names and descriptions are saved as one encrypted file and quantities as another;
 * per-item affection values are set in code. Instance methods load, save, validate and resize
 * these arrays. Items are gained silently through getitem or at random with a message. useitem
 * spends them to change affection, count gifts and pranks, and run special effects, then saves
 * affection and quantities. Display text comes from localized keys by index, not from the stored
 * names.
 */
using System;
using System.Text;

namespace 猫娘
{
    /// <summary>
    /// 物品系统：31 种物品的编号、名称、数量和好感值。数据是静态的，实例方法读写它们。
    /// 名称和描述显示时取文本键 item_name_N / item_desc_N。
    /// </summary>
    public class item
    {
        /// <summary>
        /// Count held per item index. Its length sets the item range for random drops, the item
        /// list and useitem's bounds check.
        /// </summary>
        public static int[] quantity = new int[Constants.ItemCount];
        public static int[] item_id = new int[Constants.ItemCount];
        public static string[] name = new string[Constants.ItemCount];
        /// <summary>
        /// Affection change for one use; a negative value marks a disliked item.
        /// </summary>
        public static int[] item_haogan_v = new int[Constants.ItemCount];
        private static string[] description = new string[Constants.ItemCount];
        /// <summary>
        /// Every draw in this class takes _randLock first, because one System.Random must not be
        /// used from several threads at once.
        /// </summary>
        private static readonly Random _rand = new Random();
        private static readonly object _randLock = new object();

        public void initialization()
        {
            // Replaces every array with a fresh zero-filled one of ItemCount entries, discarding
            // any loaded data.
            quantity = new int[Constants.ItemCount];
            item_id = new int[Constants.ItemCount];
            name = new string[Constants.ItemCount];
            description = new string[Constants.ItemCount];
            item_haogan_v = new int[Constants.ItemCount];
        }

        // ---- 物品表（编号\t名称\t描述，一行一个）----
        public bool loaditem()
        {
            string text = SaveHelper.LoadEncrypted(Constants.ItemFile);
            if (string.IsNullOrEmpty(text)) return false;
            // Blank lines are skipped, so the table length is the number of non-empty lines.
            string[] lines = text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            int[] ids = new int[lines.Length];
            string[] names = new string[lines.Length];
            string[] descs = new string[lines.Length];
            for (int i = 0; i < lines.Length; i++)
            {
                string[] p = lines[i].Split('\t');
                // A line without a tab, or with a non-numeric id, rejects the whole file. The
                // current arrays stay untouched because they are assigned only after every line
                // has parsed.
                if (p.Length < 2 || !int.TryParse(p[0], out ids[i])) return false;
                names[i] = p[1];
                // The description column is optional and defaults to "".
                descs[i] = p.Length > 2 ? p[2] : "";
            }
            item_id = ids;
            name = names;
            description = descs;
            return true;
        }

        public void saveitem()
        {
            if (item_id == null || name == null) return;
            var sb = new StringBuilder();
            // Writes only as many rows as both arrays cover. A missing description is written as
            // an empty column, so each row keeps three columns.
            for (int i = 0; i < item_id.Length && i < name.Length; i++)
            {
                string d = description != null && i < description.Length ? description[i] : "";
                sb.Append(item_id[i]).Append('\t').Append(name[i] ?? "").Append('\t').Append(d ?? "").Append('\n');
            }
            SaveHelper.SaveEncrypted(Constants.ItemFile, sb.ToString());
        }

        /// <summary>编号表重建为 0..n-1；名称和描述数组跟着变长，已有的保留。</summary>
        public void setid(int n)
        {
            // For example, n = 3 gives ids 0, 1, 2. Growing pads name and description with null;
            // shrinking cuts off the tail.
            item_id = new int[n];
            for (int i = 0; i < n; i++) item_id[i] = i;
            Array.Resize(ref name, n);
            Array.Resize(ref description, n);
        }

        public void setname(string itemName, int index)
        {
            // An out-of-range index is ignored without any message.
            if (name != null && index >= 0 && index < name.Length) name[index] = itemName;
        }

        public void setdescription(int index, string text)
        {
            if (description != null && index >= 0 && index < description.Length) description[index] = text;
        }

        /// <summary>编号表完整：n 项、编号依次、名称不空。</summary>
        public bool integrity_id(int n)
        {
            // Fails on a length mismatch, on an id that differs from its index, or on an empty
            // name. For example, ids 0, 2 with n = 2 fail.
            if (item_id == null || name == null || item_id.Length != n || name.Length != n) return false;
            for (int i = 0; i < n; i++)
                if (item_id[i] != i || string.IsNullOrEmpty(name[i])) return false;
            return true;
        }

        // ---- 数量（一行一个）----
        public bool loaditemquantity()
        {
            string text = SaveHelper.LoadEncrypted(Constants.ItemQuantityFile);
            if (string.IsNullOrEmpty(text)) return false;
            string[] lines = text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            int[] q = new int[lines.Length];
            for (int i = 0; i < lines.Length; i++)
                if (!int.TryParse(lines[i].Trim(), out q[i])) return false;
            quantity = q;
            return true;
        }

        public void saveitemquantity()
        {
            if (quantity == null) return;
            var sb = new StringBuilder();
            // One number per line, the same format loaditemquantity reads back.
            foreach (int q in quantity) sb.Append(q).Append('\n');
            SaveHelper.SaveEncrypted(Constants.ItemQuantityFile, sb.ToString());
        }

        public void setquantity(int n)
        {
            // A new array of n zero counts.
            quantity = new int[n];
        }

        public void setitemquantity(int index, int count)
        {
            if (quantity != null && index >= 0 && index < quantity.Length) quantity[index] = count;
        }

        public bool integrity_quantity(int n)
        {
            // Checks only the length; the count values themselves are not examined.
            return quantity != null && quantity.Length == n;
        }

        /// <summary>旧存档物品种数不同时改变长度，已有的数量保留。</summary>
        public void migrate_quantity(int n)
        {
            // Growing adds zero counts at the end; shrinking drops the counts of the last items.
            Array.Resize(ref quantity, n);
        }

        // ---- 好感值 ----
        public void setitemhaogan(int n)
        {
            // All values reset to zero until setitemhaogan_value fills them in.
            item_haogan_v = new int[n];
        }

        public void setitemhaogan_value(int index, int value)
        {
            if (item_haogan_v != null && index >= 0 && index < item_haogan_v.Length) item_haogan_v[index] = value;
        }

        // ---- 获得 ----
        /// <summary>静默加数量，提示由调用方输出。</summary>
        public void getitem(int id, int count)
        {
            // An out-of-range id is ignored.
            if (quantity == null || id < 0 || id >= quantity.Length) return;
            quantity[id] += count;
        }

        /// <summary>随机获得 count 个物品，逐个说出得到了什么。</summary>
        public void randomgetitem(int count)
        {
            if (quantity == null || quantity.Length == 0) return;
            // Each of the count draws is uniform over all indexes, so the same item can come up
            // more than once; a count of 0 or less gives nothing.
            for (int i = 0; i < count; i++)
            {
                int id;
                lock (_randLock) { id = _rand.Next(quantity.Length); }
                quantity[id]++;
                // The name shown comes from item_name_<id>, not from the name array.
                ConsoleHelper.WriteSuccess(LocManager.Get("item_get", LocManager.Get("item_name_" + id), 1));
            }
        }

        /// <summary>
        /// 互动后的掉落判定，j 是 0..5 的骰子：平时 0 掉落（1/6），运势“掉落提升”的日子 0、1 掉落（1/3）。
        /// </summary>
        public static void probability_getitem(int j)
        {
            if (j == 0 || (Program.IsDropBoosted() && j == 1))
            {
                ConsoleHelper.WriteCat(LocManager.Get("item_drop"));
                // The drop goes through Program.item, so nothing drops when it is null.
                Program.item?.randomgetitem(1);
            }
        }

        // ---- 列表 ----
        public void getitemlist()
        {
            ConsoleHelper.DrawBox(LocManager.Get("item_list_title"), ConsoleColor.Cyan);
            ConsoleHelper.WriteLine();
            if (quantity == null) return;
            for (int i = 0; i < quantity.Length; i++)
            {
                // {0:D2} pads the index, so 7 shows as [07]; items with a zero count are drawn in
                // dark grey.
                ConsoleHelper.WriteColoredLine(string.Format("  [{0:D2}] {1} ×{2}", i, LocManager.Get("item_name_" + i), quantity[i]),
                    quantity[i] > 0 ? ConsoleColor.White : ConsoleColor.DarkGray);
                ConsoleHelper.WriteColoredLine("       " + LocManager.Get("item_desc_" + i), ConsoleColor.DarkGray);
            }
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine(LocManager.Get("item_list_hint", LocManager.Get("cmd_useitem")), Constants.SystemColor);
            ConsoleHelper.WriteLine();
        }

        // ---- 使用（送给猫娘）----
        public void useitem(int index, int count)
        {
            if (quantity == null || index < 0 || index >= quantity.Length)
            {
                // The hint shows the highest valid index, which is length minus one, or 0 when
                // there is no array.
                ConsoleHelper.WriteCat(LocManager.Get("item_use_bad_id", (quantity?.Length ?? 1) - 1));
                ConsoleHelper.WriteLine();
                return;
            }
            // A count below 1 is treated as 1.
            if (count < 1) count = 1;
            string itemName = LocManager.Get("item_name_" + index);
            // Nothing is spent unless the full count is held.
            if (quantity[index] < count)
            {
                ConsoleHelper.WriteCat(LocManager.Get("item_use_none", itemName));
                ConsoleHelper.WriteLine();
                return;
            }
            quantity[index] -= count;

            // The per-use value times the count; for example, a value of 3 used twice gives 6. A
            // missing value entry counts as 0.
            int affection = (item_haogan_v != null && index < item_haogan_v.Length ? item_haogan_v[index] : 0) * count;
            // The wardrobe and accessory bonuses are added once per call, not once per item, and
            // only to a positive total.
            if (affection > 0) affection += WardrobeSystem.GetInteractionBonus("feed") + AccessorySystem.GetInteractionBonus("feed");
            // Called for every use, whatever the item's effect turns out to be.
            Program.CountAndAchieve("cnt_gift", 10, "gift_10");
            if (affection > 0)
            {
                Program.haogan.change(affection, true);
                ConsoleHelper.WriteCat(LocManager.Get("item_use_like", itemName, affection));
            }
            else if (affection < 0)
            {
                // 讨厌的物品算恶作剧
                Program.haogan.change(-affection, false);
                // change takes a size and a direction, so the negative total is flipped; a total
                // of -4 lowers affection by 4.
                ConsoleHelper.WriteCat(LocManager.Get("item_use_prank", itemName, -affection));
                // Pranks are counted per item given, so two disliked items add 2. All three
                // thresholds are checked again each time.
                int pranks = MarkerManager.GetInt("cnt_prank", 0) + count;
                MarkerManager.Set("cnt_prank", pranks.ToString());
                if (pranks >= 1) Program.achievements?.Unlock("prank_1");
                if (pranks >= 5) Program.achievements?.Unlock("prank_5");
                if (pranks >= 15) Program.achievements?.Unlock("prank_15");
            }
            else
                ConsoleHelper.WriteCat(LocManager.Get("item_use_plain", itemName));

            // Special effects run once for each item used.
            for (int k = 0; k < count; k++)
                UseSpecial(index);

            // Affection and quantities are written after every use.
            Program.haogan.save();
            saveitemquantity();
            ConsoleHelper.WriteLine();
        }

        /// <summary>16 神秘礼盒、17–19 恢复行动值、21 小鱼干礼盒的效果。</summary>
        private void UseSpecial(int index)
        {
            int roll;
            // Indexes not listed here have no extra effect.
            switch (index)
            {
                case 16:
                    // Four equally likely outcomes: coins, a random item, affection, or a good
                    // fortune.
                    lock (_randLock) { roll = _rand.Next(4); }
                    if (roll == 0)
                    {
                        int coin;
                        // Next's upper bound is exclusive, so this gives 10 to 50 coins; the
                        // affection draw below gives 3 to 8.
                        lock (_randLock) { coin = _rand.Next(10, 51); }
                        ConsoleHelper.WriteSuccess(LocManager.Get("item_box_coin", coin));
                        ShopManager.AddCoins(coin);
                    }
                    else if (roll == 1)
                    {
                        ConsoleHelper.WriteSuccess(LocManager.Get("item_box_item"));
                        randomgetitem(1);
                    }
                    else if (roll == 2)
                    {
                        int aff;
                        lock (_randLock) { aff = _rand.Next(3, 9); }
                        Program.haogan.change(aff, true);
                        ConsoleHelper.WriteSuccess(LocManager.Get("item_box_aff", aff));
                    }
                    else
                    {
                        // 好运势：双倍好感、好心情、掉落提升、幸运日
                        int[] good = { 0, 1, 2, 8 };
                        int fortune;
                        // One of the four listed fortune indexes, chosen uniformly.
                        lock (_randLock) { fortune = good[_rand.Next(good.Length)]; }
                        Program.SetFortune(fortune);
                        ConsoleHelper.WriteSuccess(LocManager.Get("item_box_fortune", LocManager.Get("fortune_" + fortune)));
                    }
                    break;
                case 17:
                case 18:
                    // Items 17 and 18 restore 2 actions; item 19 restores 3.
                    Program.days.RestoreAction(2);
                    ConsoleHelper.WriteSuccess(LocManager.Get("item_restore", 2));
                    break;
                case 19:
                    Program.days.RestoreAction(3);
                    ConsoleHelper.WriteSuccess(LocManager.Get("item_restore", 3));
                    break;
                case 21:
                    // Two of item 0 plus one random item, which can be item 21 itself.
                    getitem(0, 2);
                    ConsoleHelper.WriteSuccess(LocManager.Get("item_get", LocManager.Get("item_name_0"), 2));
                    randomgetitem(1);
                    break;
            }
        }
    }
}
