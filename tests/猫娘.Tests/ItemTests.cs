/*
 * Checks the item store through console sessions and in-process calls on the shared static
 * Program.item. The console test parses each printed item list into counts and compares the first
 * with the last. Fresh resets the store to 31 items with default affections before each in-process
 * test. The in-process tests cover special items that restore actions or open boxes, feeding
 * bonuses from the outfit and accessory, and saving, loading and resizing counts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace 猫娘.Tests
{
    public class ItemTests
    {
        // In-process tests use GameRun's static setup too: its own working folder and the text table.
        public ItemTests() { _ = GameRun.Bin; }

        /// <summary>
        /// Typed before the first list; afterwards every count is at least 5.
        /// </summary>
        static readonly string[] Konami = { "上", "上", "下", "下", "左", "右", "左", "右", "b", "a" };

        /// <summary>Counts from each item list printed, in order.</summary>
        static List<int[]> Lists(string output)
        {
            var lists = new List<int[]>();
            foreach (string part in output.Split(new[] { GameRun.Text("item_list_title") }, StringSplitOptions.None).Skip(1))
            {
                var m = Regex.Matches(part, @"\[(\d\d)\] .* ×(\d+)");
                lists.Add(m.Cast<Match>().Take(31).Select(x => int.Parse(x.Groups[2].Value)).ToArray());
            }
            return lists;
        }

        [Fact]
        public void UseByIdAndPromptRefuseWrongIdAndCountsSurviveRestart()
        {
            using (var g = new GameRun())
            {
                string use = GameRun.Text("cmd_useitem"), list = GameRun.Text("cmd_itemlist");
                // Trace: list; use 0; use with a prompt answered 1; use 99 is refused; use 8 is a
                // prank; list. Only items 0, 1 and 8 drop by one.
                var input = Konami.Concat(new[] { list, use + " 0", use, "1", use + " 99", use + " 8", list }).ToArray();
                string o = g.Console(input);
                var lists = Lists(o);
                int[] before = lists.First(), after = lists.Last();
                Assert.Equal(31, before.Length);
                Assert.Equal(31, after.Length);
                Assert.True(before.All(q => q >= 5));
                for (int i = 0; i < 31; i++)
                    Assert.Equal(before[i] - (i == 0 || i == 1 || i == 8 ? 1 : 0), after[i]);
                Assert.Contains(GameRun.Text("item_use_like", GameRun.Text("item_name_0"), 2), o);
                Assert.Contains(GameRun.Text("item_use_bad_id", 30), o);
                Assert.Contains(GameRun.Text("item_use_prank", GameRun.Text("item_name_8"), 3), o);
                Assert.Contains("cnt_prank=1", File.ReadAllText(g.DataPath(Constants.MarkerFile)));

                // Restart: the saved counts come back (the day's startup events already ran).
                Assert.Equal(after, Lists(g.Console(list)).Single());
            }
        }

        /// <summary>
        /// This rebuilds the static store with 31 slots, zero counts and the default affection per
        /// item.
        /// </summary>
        static void Fresh()
        {
            var it = Program.item;
            it.initialization();
            it.setquantity(31);
            it.setitemhaogan(31);
            for (int i = 0; i < 31; i++) it.setitemhaogan_value(i, Constants.DefaultItemAffection[i]);
        }

        [Fact]
        public void SpecialItemsRestoreActionsOpenBoxesAndRefuseWhatIsNotHeld()
        {
            Fresh();
            var it = Program.item;
            var days = Program.days;
            var aff = Program.haogan;
            aff.change(100, true);
            // One each of items 16 to 21.
            for (int i = 16; i <= 21; i++) it.getitem(i, 1);

            // Five actions are spent. Item 19 gives 3 back (2 spent), and item 17 gives 2 (0).
            // Item 18 would go below zero and floors at 0. Affection goes -5, then +3, so it ends
            // at a0 - 2.
            days.action = 5;
            int a0 = aff.get();
            it.useitem(19, 1);                       // +3 actions, disliked (-5)
            Assert.Equal(2, days.action);
            Assert.Equal(a0 - 5, aff.get());
            it.useitem(17, 1);                       // +2 actions
            Assert.Equal(0, days.action);
            it.useitem(18, 1);                       // +2 actions (floor 0), +3
            Assert.Equal(0, days.action);
            Assert.Equal(a0 - 2, aff.get());

            int sum = item.quantity.Sum();
            // The box is consumed (-1) and yields two fish and one item (+3), a net of +2.
            it.useitem(21, 1);                       // gift box: 2 fish and one random item
            Assert.Equal(sum + 2, item.quantity.Sum());
            Assert.True(item.quantity[0] >= 2);

            Program.SetFortune(-1);
            sum = item.quantity.Sum();
            int coins = ShopManager.GetCoins(), a1 = aff.get();
            it.useitem(16, 1);                       // mystery box: coins, item, affection or fortune
            bool fortune = Program.IsDoubleAffection() || Program.IsGoodMood() || Program.IsDropBoosted() || Program.IsLuckyDay();
            // The box itself is used up, so an unchanged total means it produced an item.
            Assert.True(ShopManager.GetCoins() > coins || item.quantity.Sum() == sum || aff.get() > a1 || fortune);
            item.quantity[16] = 0;                   // a box may hold another box

            // Refused: not held, out of range. Nothing changes.
            sum = item.quantity.Sum();
            a1 = aff.get();
            it.useitem(16, 1);
            // Ids 31 and -1 fall outside 0 to 30 and are refused with nothing consumed.
            it.useitem(31, 1);
            it.useitem(-1, 1);
            Assert.Equal(sum, item.quantity.Sum());
            Assert.Equal(a1, aff.get());
        }

        [Fact]
        public void AGiftCountsAndTheFeedingOutfitAndAccessoryAddTheirBonus()
        {
            Fresh();
            var it = Program.item;
            // At 100, feeding item 0 gives +2 (102). A second feed with the maid dress and the
            // glasses adds 2, 2 and 1 more, making 107, and each feed counts as a gift.
            Program.haogan.value(100);
            it.getitem(0, 2);
            int gifts = MarkerManager.GetInt("cnt_gift", 0);
            it.useitem(0, 1);
            Assert.Equal(102, Program.haogan.get());
            MarkerManager.Set("dress_current", "maid");
            MarkerManager.Set("acc_current", "acc_glasses");
            it.useitem(0, 1);
            MarkerManager.Remove("dress_current");
            MarkerManager.Remove("acc_current");
            Assert.Equal(102 + 2 + 2 + 1, Program.haogan.get());
            Assert.Equal(gifts + 2, MarkerManager.GetInt("cnt_gift", 0));
        }

        [Fact]
        public void SaveLoadKeepsCountsAndAnOldShortSaveIsMigrated()
        {
            Fresh();
            var it = Program.item;
            // Ids and names are saved, then 7 of item 3 are added and the counts saved.
            // initialization clears the store, so the later checks see only what loads.
            it.setid(31);
            for (int i = 0; i < 31; i++) it.setname("n" + i, i);
            it.saveitem();
            it.getitem(3, 7);
            it.saveitemquantity();
            it.initialization();
            Assert.True(it.loaditem() && it.integrity_id(31));
            Assert.True(it.loaditemquantity() && it.integrity_quantity(31));
            Assert.Equal(7, item.quantity[3]);

            // A save from the 26-item days: counts kept, resized to 31.
            it.migrate_quantity(26);
            it.saveitemquantity();
            it.initialization();
            Assert.True(it.loaditemquantity());
            Assert.False(it.integrity_quantity(31));
            it.migrate_quantity(31);
            Assert.Equal(31, item.quantity.Length);
            Assert.Equal(7, item.quantity[3]);
        }
    }
}
