/*
 * Holds two fixed tables of flavour events and shows at most one of them to the player per call of
 * TriggerDailyEvent. Initialize must run first; until then the trigger returns without doing
 * anything. A trigger first picks one of the two tables, then picks an event from it by weighted
 * draw, with the day's weather raising some weights. PlayEvent prints the event's localized text
 * and applies its effects to the shared affection, coin and inventory state, saving affection and
 * items at once. Two helper checks, one for interaction counts and one for late hours, print extra
 * cat lines on their own.
 */
using System;

namespace 猫娘
{
    /// <summary>
    /// One event's fallback text and its effects on affection, coins and items, plus its share in
    /// the weighted draw.
    /// </summary>
    public class GameEvent
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Shown as the cat's speech; used only when the localized entry for this Id has fewer than
        /// three '|'-separated parts.
        /// </summary>
        public string CatLine { get; set; }
        /// <summary>
        /// Signed; a positive value raises affection and a negative one lowers it by its size, and
        /// zero leaves affection and its save untouched.
        /// </summary>
        public int AffectionDelta { get; set; }
        /// <summary>
        /// Only values above zero are paid out; zero or negative rewards are ignored.
        /// </summary>
        public int CoinReward { get; set; }
        /// <summary>
        /// The default of -1 means the event touches no item; any value of zero or more is used as
        /// an index into the item quantity table.
        /// </summary>
        public int ItemId { get; set; } = -1;
        /// <summary>
        /// Signed: positive adds that many of ItemId, negative takes that many away if the player
        /// has enough, and zero does nothing.
        /// </summary>
        public int ItemQty { get; set; }
        /// <summary>
        /// Relative chance within its own table, so an event with 10 comes up twice as often as one
        /// with 5 from the same table.
        /// </summary>
        public int Weight { get; set; } = 10;
    }

    public static class RandomEvents
    {
        /// <summary>
        /// Null until Initialize runs; holds 17 events whose weights sum to 142.
        /// </summary>
        private static GameEvent[] _dailyEvents;
        /// <summary>
        /// Null until Initialize runs; holds 15 events whose weights sum to 49.
        /// </summary>
        private static GameEvent[] _rareEvents;

        /// <summary>
        /// Rebuilds both tables from scratch; calling it again replaces the arrays with fresh
        /// copies.
        /// </summary>
        public static void Initialize()
        {
            _dailyEvents = new GameEvent[]
            {
                new GameEvent { Id = "bird_window", Title = "窗边的小鸟",
                    Description = "窗外飞来一只小鸟，叽叽喳喳地叫着。",
                    CatLine = "喵!!! 小鸟!!! 等等猫猫!!! (扑向窗户)", AffectionDelta = 1, Weight = 10},
                new GameEvent { Id = "sunbath", Title = "晒太阳",
                    Description = "阳光从窗户洒进来，在地板上照出一片温暖的光斑。",
                    CatLine = "喵~暖洋洋的好舒服喵~主人要不要也一起来晒太阳~", AffectionDelta = 1, Weight = 10},
                new GameEvent { Id = "found_coin", Title = "意外发现",
                    Description = "打扫房间时，猫娘在沙发底下发现了点东西。",
                    CatLine = "喵！主人快看猫猫找到了什么！沙发底下有亮晶晶的东西喵！", CoinReward = 5, Weight = 10},
                new GameEvent { Id = "hide_seek", Title = "捉迷藏",
                    Description = "一回到家，发现猫娘不见了...",
                    CatLine = "...喵！（从衣柜里跳出来）主人终于找到我了喵！", AffectionDelta = 1, Weight = 8},
                new GameEvent { Id = "hairball", Title = "毛球袭击",
                    Description = "猫娘在舔毛的时候...咳咳咳。",
                    CatLine = "喵...咳咳...毛球卡住了...主人能帮猫猫拍拍背喵?", AffectionDelta = 1, Weight = 6},
                new GameEvent { Id = "tail_chase", Title = "追尾巴",
                    Description = "猫娘突然开始原地转圈。",
                    CatLine = "喵喵喵喵喵喵!!! 今天一定要抓到自己的尾巴!!! ...(转了三分钟后晕倒了)", AffectionDelta = 1, Weight = 8},
                new GameEvent { Id = "kneading", Title = "踩奶时间",
                    Description = "猫娘跳上来，开始在主人腿上踩来踩去。",
                    CatLine = "喵~喵~喵~ (眯着眼睛，爪子一张一合)", AffectionDelta = 2, Weight = 10},
                new GameEvent { Id = "cardboard_box", Title = "纸箱的诱惑",
                    Description = "门口多了一个快递纸箱。",
                    CatLine = "喵!!! 是箱子!!! 猫猫最喜欢箱子了!!! (嗖地钻进去) 喵~这才是猫生的意义~", AffectionDelta = 1, Weight = 8},
                new GameEvent { Id = "knock_over", Title = "小小的意外",
                    Description = "客厅传来一声脆响...",
                    CatLine = "喵...主人...猫猫不是故意的...(用无辜的大眼睛看着你) 是杯子自己掉下去的喵!", AffectionDelta = -1, Weight = 6},

                new GameEvent { Id = "gift_mouse", Title = "猫娘的礼物",
                    Description = "早上起床，发现枕头旁边放着一只...电动老鼠。",
                    CatLine = "喵~这是猫猫最喜欢的玩具，送给主人喵~因为主人是猫猫最重要的人~",
                    AffectionDelta = 2, ItemId = 3, ItemQty = 1, Weight = 7},
                new GameEvent { Id = "rainy_day", Title = "雨天",
                    Description = "窗外下起了淅淅沥沥的小雨。",
                    CatLine = "喵...下雨了喵。不能出去玩好无聊...不过可以和主人窝在一起看雨喵~", AffectionDelta = 1, Weight = 8},
                new GameEvent { Id = "thunder", Title = "打雷了",
                    Description = "轰隆——！一道闪电划过天空。",
                    CatLine = "喵!!! 主人!!! 好可怕!!! (一头扎进主人怀里，耳朵压得低低的)",
                    AffectionDelta = 3, Weight = 5},
                new GameEvent { Id = "morning_stretch", Title = "猫娘伸懒腰",
                    Description = "清晨的阳光中，猫娘刚从窝里醒来。",
                    CatLine = "喵~~~呜！新的一天开始了喵！", AffectionDelta = 1, Weight = 10},
                new GameEvent { Id = "nap_time", Title = "午睡时间",
                    Description = "午后的阳光暖洋洋的，猫娘已经困得睁不开眼了。",
                    CatLine = "喵...zzz...主人别走...zzz", AffectionDelta = 1, Weight = 10},
                new GameEvent { Id = "window_watch", Title = "窗外风景",
                    Description = "猫娘蹲在窗台上，聚精会神地看着窗外。",
                    CatLine = "喵...主人快看！好漂亮的蝴蝶喵！飞走了...", AffectionDelta = 1, Weight = 8},
                new GameEvent { Id = "blanket_burrow", Title = "钻被窝",
                    Description = "天冷了，猫娘偷偷钻进了主人的被窝。",
                    CatLine = "喵~主人也进来嘛！里面可暖和了喵~", AffectionDelta = 2, Weight = 8},
                new GameEvent { Id = "paw_massage", Title = "踩奶按摩",
                    Description = "猫娘跳到你腿上来，开始用小爪子一下一下地踩。",
                    CatLine = "喵~喵~喵~这是猫娘专属按摩服务喵！", AffectionDelta = 2, Weight = 10},
            };

            // Rare events mostly carry larger affection gains or coin rewards; stray_cat has a
            // negative ItemQty, so it costs two of item 0 instead of granting them.
            _rareEvents = new GameEvent[]
            {
                new GameEvent { Id = "double_rainbow", Title = "双彩虹",
                    Description = "雨后，天空中出现了两道彩虹！",
                    CatLine = "喵!!! 主人快看!!! 是彩虹!!! 两道!!! 猫猫第一次见到喵!!! 太美了喵...", AffectionDelta = 5, CoinReward = 20, Weight = 3},
                new GameEvent { Id = "stray_cat", Title = "窗外的访客",
                    Description = "一只橘猫蹲在窗台上，和猫娘隔着玻璃对视。",
                    CatLine = "喵?? 你是谁?? 这是猫猫的家喵! ...不过看你好像很饿的样子...主人，我们能不能给它一点小鱼干喵?", AffectionDelta = 3, ItemId = 0, ItemQty = -2, Weight = 4},
                new GameEvent { Id = "catnip_frenzy", Title = "猫薄荷狂热",
                    Description = "猫娘不知从哪里翻出了一包猫薄荷...",
                    CatLine = "喵喵喵喵喵喵喵喵喵!!! nya~nya~NYA~!!! (在地上疯狂打滚) 喵~整个世界都在旋转喵~~~", AffectionDelta = 3, Weight = 3},
                new GameEvent { Id = "lost_voice", Title = "猫娘失声了",
                    Description = "今天猫娘好像不太对劲...",
                    CatLine = "... ... (张了张嘴，只发出很小的声音) ...喵...昨天叫太多了...今天说不出话了喵...", AffectionDelta = 1, CoinReward = 10, Weight = 3},
                new GameEvent { Id = "power_out", Title = "停电之夜",
                    Description = "突然，整个房间陷入一片黑暗。",
                    CatLine = "喵!? 主人还在吗!? ...猫猫有点怕黑喵...握住主人的手就不怕了...喵...好温暖。", AffectionDelta = 4, Weight = 3},
                new GameEvent { Id = "full_moon", Title = "满月之喵",
                    Description = "今晚的月亮又大又圆，猫娘坐在窗台上看着月亮。",
                    CatLine = "喵~今晚的月亮好漂亮喵~猫猫在想，月亮上是不是也有猫娘呢喵? 如果有的话，她一定也很想她的主人吧...", AffectionDelta = 3, CoinReward = 15, Weight = 3},
                new GameEvent { Id = "dream_talk", Title = "猫娘的梦话",
                    Description = "路过猫娘的窝时，听到她在说梦话。",
                    CatLine = "...主人...不要走...zzz...小鱼干...是我的...zzz...喵...最喜欢主人了...zzz...", AffectionDelta = 2, Weight = 3},
                new GameEvent { Id = "new_trick", Title = "新技能",
                    Description = "猫娘今天特别兴奋地跑到主人面前。",
                    CatLine = "主人主人! 猫猫学会了一个新技能喵! (一本正经地坐好) 看好了喵——握手! (伸出小爪子)", AffectionDelta = 3, CoinReward = 10, Weight = 4},
                new GameEvent { Id = "spring_cleaning", Title = "猫娘大扫除",
                    Description = "今天猫娘突然宣布要做大扫除。",
                    CatLine = "喵! 猫猫今天要帮主人打扫房间喵! ...(十分钟后) 喵...好累...猫猫已经打扫完...一个角落了喵...(趴下)", AffectionDelta = 1, Weight = 4},
                new GameEvent { Id = "midnight_zoom", Title = "午夜狂奔",
                    Description = "深夜，猫娘突然开始在房间里狂奔。",
                    CatLine = "喵喵喵喵喵喵!!! (从客厅冲到卧室，又从卧室冲到客厅，来回十次) 喵~舒服了~晚安主人~", AffectionDelta = 1, Weight = 3},
                new GameEvent { Id = "shooting_star", Title = "流星",
                    Description = "夜晚，一颗流星划过天际。",
                    CatLine = "喵！！主人快许愿喵！猫娘许了三个愿望...", AffectionDelta = 5, CoinReward = 20, Weight = 3},
                new GameEvent { Id = "lost_item", Title = "找到失物",
                    Description = "猫娘在沙发底下发现了遗失的毛线球和硬币。",
                    CatLine = "喵！主人快看猫娘发现了什么！", AffectionDelta = 3, ItemId = 2, ItemQty = 1, CoinReward = 5, Weight = 4},
                new GameEvent { Id = "rainbow_day", Title = "彩虹之日",
                    Description = "雨后，天空中出现了一道美丽的彩虹。",
                    CatLine = "喵！！！彩虹！！和主人一起看到的彩虹就是最好的宝藏喵~", AffectionDelta = 4, Weight = 4},
                new GameEvent { Id = "cat_choir", Title = "猫咪合唱",
                    Description = "不知从哪里来了好几只猫，在窗外开起了音乐会。",
                    CatLine = "喵~喵喵~主人觉得猫娘的歌声怎么样喵？", AffectionDelta = 4, CoinReward = 15, Weight = 3},
                new GameEvent { Id = "secret_admirer", Title = "秘密仰慕者",
                    Description = "猫娘在门口发现了一个系着蝴蝶结的小盒子，里面是闪闪发光的星辰石。",
                    CatLine = "喵？哇！猫娘有秘密粉丝了喵！主人不会吃醋吧喵~", AffectionDelta = 6, ItemId = 24, ItemQty = 1, Weight = 2},
            };
        }
        /// <summary>
        /// Runs only when MarkerManager.CheckDaily("daily_event") returns true. The marker is
        /// checked before the null test, so calling this before Initialize can still consume that
        /// check.
        /// </summary>
        public static void TriggerDailyEvent()
        {
            if (!MarkerManager.CheckDaily("daily_event")) return;
            if (_dailyEvents == null || _rareEvents == null) return;
            // Next(100) gives 0 to 99, so 75 of the 100 values pick the daily table and 25 pick
            // the rare one.
            var pool = _rand.Next(100) < 75 ? _dailyEvents : _rareEvents;
            var evt = PickRandomEvent(pool);
            // PickRandomEvent returns null only when the chosen table's weights add up to zero or
            // less, for example an empty table.
            if (evt == null) return;
            PlayEvent(evt);
        }

        /// <summary>
        /// Roulette-wheel pick: adds up each event's adjusted weight, draws r in [0, total), then
        /// walks the running sum and returns the first event whose sum passes r. With weights 10,
        /// 10, 10 and r = 25, the sums are 10, 20, 30, so the third event is returned.
        /// </summary>
        private static GameEvent PickRandomEvent(GameEvent[] pool)
        {
            int[] weights = new int[pool.Length];
            int total = 0;
            // Read once per draw, so each event in this pick uses the same weather.
            string weather = SeasonSystem.DailyWeather;
            for (int i = 0; i < pool.Length; i++)
            {
                int w = pool[i].Weight;
                // 天气影响权重
                if (weather == "rainy" || weather == "stormy")
                {
                    // Only the daily table holds these Ids. In rain, rainy_day goes from 8 to 16
                    // and thunder from 5 to 10, which lifts the daily total from 142 to 155.
                    if (pool[i].Id == "rainy_day" || pool[i].Id == "thunder")
                        w *= 2;
                }
                if (weather == "snowy" && pool[i].Id == "snowy")
                {
                    w *= 2;
                }
                weights[i] = w;
                total += w;
            }
            // Next(0, 0) returns 0, so with a zero total no sum passes r and the method returns
            // null.
            int r = _rand.Next(0, total);
            int accum = 0;
            for (int i = 0; i < pool.Length; i++)
            {
                accum += weights[i];
                if (r < accum) return pool[i];
            }
            return null;
        }

        /// <summary>
        /// Shows one event and applies its effects. The localized entry "randevent_" + Id holds
        /// title|description|cat line, and each part falls back to the event's own field when it is
        /// absent. Affection and items are saved right after they change. Coins go through
        /// ShopManager.AddCoins.
        /// </summary>
        private static void PlayEvent(GameEvent evt)
        {
            ConsoleHelper.WriteLine();
            ConsoleHelper.DrawSeparator('~', 40, ConsoleColor.DarkCyan);
            // Split always returns at least one element, so the title is always taken from the
            // localized text, even when the text has no '|'.
            var parts = LocManager.Get("randevent_" + evt.Id).Split('|');
            ConsoleHelper.WriteColoredLine(LocManager.Get("randevent_title", parts.Length > 0 ? parts[0] : evt.Title), ConsoleColor.Cyan);
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteSystem("  " + (parts.Length > 1 ? parts[1] : evt.Description));
            ConsoleHelper.WriteLine();
            ConsoleHelper.Sleep(400);
            ConsoleHelper.WriteCat(parts.Length > 2 ? parts[2] : evt.CatLine);
            ConsoleHelper.WriteLine();
            ConsoleHelper.Sleep(300);
            if (evt.AffectionDelta != 0)
            {
                bool gain = evt.AffectionDelta > 0;
                // change takes the size and a direction flag, not a signed delta: -1 becomes
                // change(1, false).
                Program.haogan.change(Math.Abs(evt.AffectionDelta), gain);
                Program.haogan.save();
                if (gain)
                    ConsoleHelper.WriteSuccess(LocManager.Get("randevent_aff_up", evt.AffectionDelta));
                else
                    ConsoleHelper.WriteError(LocManager.Get("randevent_aff_down", evt.AffectionDelta));
            }
            if (evt.CoinReward > 0) { ShopManager.AddCoins(evt.CoinReward); }
            if (evt.ItemId >= 0 && evt.ItemQty > 0)
            {
                // The grant path saves the item quantities through Program.item after adding.
                Program.item.getitem(evt.ItemId, evt.ItemQty);
                Program.item.saveitemquantity();
                ConsoleHelper.WriteSuccess(LocManager.Get("randevent_get_item", LocManager.Get("item_name_" + evt.ItemId), evt.ItemQty));
            }
            else if (evt.ItemId >= 0 && evt.ItemQty < 0)
            {
                int cost = Math.Abs(evt.ItemQty);
                // The cost is taken only when the whole amount is there; otherwise nothing is
                // removed and the "randevent_no_fish" line is shown instead.
                if (猫娘.item.quantity[evt.ItemId] >= cost)
                {
                    猫娘.item.quantity[evt.ItemId] -= cost;
                    Program.item.saveitemquantity();
                    ConsoleHelper.WriteColoredLine(LocManager.Get("randevent_use_item", LocManager.Get("item_name_" + evt.ItemId), cost), ConsoleColor.DarkGray);
                }
                else
                    ConsoleHelper.WriteColoredLine(LocManager.Get("randevent_no_fish"), ConsoleColor.DarkGray);
            }
            ConsoleHelper.DrawSeparator('~', 40, ConsoleColor.DarkCyan);
            ConsoleHelper.WriteLine();
        }

        // 互动里程碑彩蛋
        public static void CheckInteractionMilestone(int totalActionsToday)
        {
            // Only the exact counts 5 and 8 print anything; other counts, including those past 8,
            // print nothing, so each message appears once as long as the count only goes up.
            if (totalActionsToday == 5)
            {
                ConsoleHelper.WriteLine();
                ConsoleHelper.WriteCat(LocManager.Get("randevent_interact5"));
                ConsoleHelper.WriteLine();
            }
            else if (totalActionsToday == 8)
            {
                ConsoleHelper.WriteLine();
                ConsoleHelper.WriteCat(LocManager.Get("randevent_interact8"));
                ConsoleHelper.WriteLine();
            }
        }

        // 深夜对话 —— 每天深夜（23:00-05:00）首次检查时触发
        public static void CheckLateNight()
        {
            // The local clock hour from 23 through 4 counts as late night, so 23:00 through 04:59.
            int hour = DateTime.Now.Hour;
            if (hour >= 23 || hour < 5)
            {
                // The hour test comes first, so the daily marker is checked only during those
                // hours.
                if (!MarkerManager.CheckDaily("latenight")) return;
                ConsoleHelper.WriteLine();
                var lines = LocManager.Get("randevent_latenight").Split('|');
                // The text must hold at least two '|'-separated parts, or reading lines[1] throws.
                ConsoleHelper.WriteCat(lines[0]);
                ConsoleHelper.WriteLine();
                ConsoleHelper.WriteSystem(lines[1]);
                ConsoleHelper.WriteLine();
            }
        }

        /// <summary>
        /// One shared generator serves both the table choice and the weighted pick.
        /// </summary>
        private static Random _rand = new Random();
    }
}
