/*
 * Runs two static gameplay subsystems: a garden of four plots saved through SaveHelper, and a
 * cooking system whose progress is kept as MarkerManager flags. Each garden method calls Load
 * first, which reads the encrypted save only once per process. It then changes the in-memory plots
 * and Saves the whole array back. OnDayEnd clears the daily watering flag so that Water can add
 * one more watered day. Planting, watering and cooking each spend one action through Program.days
 * and report to TaskManager, while harvests and cooks raise counters that unlock achievements.
 * Cook refuses any recipe that TryDiscover has not yet flagged as discovered.
 */
using System;
using System.Linq;
using System.Text;

namespace 猫娘
{
    // ===== 花园系统 =====
    public static class GardenSystem
    {
        /// <summary>
        /// Fixed at four; it sizes _plots, bounds every plot index check, and sets how many lines
        /// Save writes.
        /// </summary>
        public static int PlotCount => 4;
        public static int PlantTypeCount => PlantDefs.Length;

        // 种: 名字key, 成熟天数, 产出物品ID, 产出数量, 季节(0=任意,1=春,2=夏,3=秋,4=冬)
        private static readonly (string, int, int, int, int)[] PlantDefs = new[]
        {
            ("plant_catmint", 2, 6, 1, 1),       // 春：猫薄荷
            ("plant_fishflower", 3, 0, 3, 2),    // 夏：鱼花
            ("plant_bellflower", 4, 4, 1, 1),    // 春：猫铃花
            ("plant_goldfish", 5, 10, 1, 3),     // 秋：金鱼果
            ("plant_clover", 3, -1, 50, 0),      // 任意：金币
            ("plant_catgrass", 2, 2, 1, 0),      // 任意：猫草
            ("plant_stove", 4, 7, 1, 4),         // 冬：暖炉花
            ("plant_moonflower", 5, 16, 1, 3),   // 秋：月光花
        };

        /// <summary>
        /// PlantId -1 marks an empty plot, and any other value indexes PlantDefs. WateredDays
        /// counts watered days plus fertilizer uses. WateredToday blocks a second watering until
        /// OnDayEnd clears it.
        /// </summary>
        private struct Plot { public int PlantId; public int PlantedDay; public int WateredDays; public bool WateredToday; }
        /// <summary>
        /// Default entries have PlantId 0, which would look like a planted first seed; Load
        /// replaces each one with PlantId -1 before parsing the file.
        /// </summary>
        private static Plot[] _plots = new Plot[PlotCount];
        private static readonly Random _rand = new Random();

        private static bool _loaded;
        private static void Load()
        {
            // The flag stops the file from being read more than once. Later calls use the
            // in-memory array, which each mutating method saves after changing it.
            if (_loaded) return; _loaded = true;
            string data = SaveHelper.LoadEncrypted(Constants.GardenFile);
            // Every plot is reset to empty before parsing, so a plot index missing from the file
            // stays empty.
            for (int i = 0; i < PlotCount; i++) _plots[i] = new Plot { PlantId = -1 };
            if (string.IsNullOrEmpty(data)) return;
            foreach (string line in data.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var f = line.Split('|');
                // A line needs at least five '|' fields and an index from 0 to 3, or it is
                // skipped. A field that fails to parse falls back to -1 for the plant and 0 for
                // the day counts. For example, "2|5|10|3|1" puts plant 5 in the third plot,
                // planted on day 10, watered on three days, already watered today.
                if (f.Length >= 5 && int.TryParse(f[0], out int idx) && idx >= 0 && idx < PlotCount)
                    _plots[idx] = new Plot
                    {
                        PlantId = int.TryParse(f[1], out int pid) ? pid : -1,
                        PlantedDay = int.TryParse(f[2], out int pd) ? pd : 0,
                        WateredDays = int.TryParse(f[3], out int wd) ? wd : 0,
                        WateredToday = f[4] == "1"
                    };
            }
        }

        private static void Save()
        {
            var sb = new StringBuilder();
            // Writes one line per plot in the same field order that Load parses, with WateredToday
            // stored as 1 or 0.
            for (int i = 0; i < PlotCount; i++)
                sb.AppendLine($"{i}|{_plots[i].PlantId}|{_plots[i].PlantedDay}|{_plots[i].WateredDays}|{(_plots[i].WateredToday ? 1 : 0)}");
            SaveHelper.SaveEncrypted(Constants.GardenFile, sb.ToString());
        }

        /// <summary>经营日结算时调用：重置浇水状态</summary>
        public static void OnDayEnd()
        {
            // Load runs before the reset. Otherwise, on a first call, Save would write the default
            // in-memory array over the stored plots.
            Load();
            for (int i = 0; i < PlotCount; i++) _plots[i].WateredToday = false;
            Save();
            // Falls back to day 1 when Program.days is null; the same fallback is used wherever
            // the garden reads the day.
            int day = Program.days?.day ?? 1;
            bool anyReady = false;
            // Stops at the first mature plot, so the green hint is printed at most once per day
            // end.
            for (int i = 0; i < PlotCount; i++)
                if (_plots[i].PlantId >= 0 && IsMature(i, day)) { anyReady = true; break; }
            if (anyReady) ConsoleHelper.WriteColoredLine("  [花园] " + LocManager.Get("garden_ready_hint"), ConsoleColor.Green);
        }

        // ===== 成熟判定：天数到了 且 浇水天数达到成熟天数 =====
        private static bool IsMature(int plotIdx, int day)
        {
            var p = _plots[plotIdx];
            if (p.PlantId < 0 || p.PlantId >= PlantDefs.Length) return false;
            int need = PlantDefs[p.PlantId].Item2;
            // Both conditions must hold. For example, catmint needs 2: planted on day 5 and
            // checked on day 7, it is mature only if WateredDays is at least 2.
            return (day - p.PlantedDay) >= need && p.WateredDays >= need;
        }

        /// <summary>自动种到第一个空格</summary>
        public static bool PlantAuto(int seedId)
        {
            Load();
            // The seed is checked here too, so a bad seed gets its own message before the search
            // for a free plot.
            if (seedId < 0 || seedId >= PlantDefs.Length) { ConsoleHelper.WriteSystem(LocManager.Get("garden_bad_seed")); ConsoleHelper.WriteLine(); return false; }
            for (int i = 0; i < PlotCount; i++)
                if (_plots[i].PlantId < 0) { Plant(i, seedId); return _plots[i].PlantId >= 0; }
            ConsoleHelper.WriteSystem(LocManager.Get("garden_full"));
            ConsoleHelper.WriteLine();
            return false;
        }

        public static void Plant(int plotIdx, int seedId)
        {
            Load();
            // Checks run in this order: lock, plot range, occupied plot, seed range. Each failure
            // prints a message and returns before any action is spent.
            if (!GrowthStage.CanGarden) { ConsoleHelper.WriteCat(LocManager.Get("garden_locked")); ConsoleHelper.WriteLine(); return; }
            if (plotIdx < 0 || plotIdx >= PlotCount) { ConsoleHelper.WriteSystem(LocManager.Get("garden_bad_plot")); ConsoleHelper.WriteLine(); return; }
            if (_plots[plotIdx].PlantId >= 0) { ConsoleHelper.WriteSystem(LocManager.Get("garden_occupied")); ConsoleHelper.WriteLine(); return; }
            if (seedId < 0 || seedId >= PlantDefs.Length) { ConsoleHelper.WriteSystem(LocManager.Get("garden_bad_seed")); ConsoleHelper.WriteLine(); return; }

            int day = Program.days?.day ?? 1;
            // The plot records today as its planting day, and its watering count starts again at
            // zero.
            _plots[plotIdx] = new Plot { PlantId = seedId, PlantedDay = day, WateredDays = 0, WateredToday = false };
            Save();
            ConsoleHelper.WriteSuccess(LocManager.Get("garden_planted", LocManager.Get(PlantDefs[seedId].Item1), plotIdx + 1));
            ConsoleHelper.WriteLine();
            // One action is spent and the day state saved only after the plot itself has been
            // saved.
            Program.days.change_action(1);
            Program.days.save();
            TaskManager.OnAction("garden");
        }

        public static void Water()
        {
            Load();
            if (!GrowthStage.CanGarden) { ConsoleHelper.WriteCat(LocManager.Get("garden_locked")); ConsoleHelper.WriteLine(); return; }
            int watered = 0;
            // Every planted plot not yet watered today gets one watered day, so WateredDays rises
            // by at most one per day through this path.
            for (int i = 0; i < PlotCount; i++)
                if (_plots[i].PlantId >= 0 && !_plots[i].WateredToday)
                {
                    _plots[i].WateredToday = true;
                    _plots[i].WateredDays++;   // 每浇一天累计1，成熟需浇满天数
                    watered++;
                }
            Save();
            // An action is charged only when at least one plot was actually watered.
            if (watered > 0)
            {
                ConsoleHelper.WriteSuccess(LocManager.Get("garden_watered", watered));
                Program.days.change_action(1);
                Program.days.save();
                TaskManager.OnAction("water");
            }
            else ConsoleHelper.WriteSystem(LocManager.Get("garden_water_none"));
            ConsoleHelper.WriteLine();
        }

        public static void Harvest(int plotIdx)
        {
            Load();
            if (plotIdx < 0 || plotIdx >= PlotCount || _plots[plotIdx].PlantId < 0)
            { ConsoleHelper.WriteSystem(LocManager.Get("garden_nothing")); ConsoleHelper.WriteLine(); return; }

            int day = Program.days?.day ?? 1;
            if (!IsMature(plotIdx, day))
            {
                // The remaining count uses elapsed days only. If enough days have passed but
                // watering lags, the count is zero or negative and is shown as 1. For example,
                // need 3, planted on day 4, today day 8 gives -1, shown as 1.
                int left = PlantDefs[_plots[plotIdx].PlantId].Item2 - (day - _plots[plotIdx].PlantedDay);
                ConsoleHelper.WriteSystem(LocManager.Get("garden_not_ready", Math.Max(1, left)));
                ConsoleHelper.WriteLine(); return;
            }

            var def = PlantDefs[_plots[plotIdx].PlantId];
            string name = LocManager.Get(def.Item1);
            int qty = def.Item4;
            // 季节匹配翻倍
            int season = def.Item5;
            // Season codes run from 1 to 4 and 0 means any season. The current season's integer
            // value plus one is compared with the code, so fishflower (code 2) yields 6 instead of
            // 3 when CurrentSeason's value is 1.
            if (season != 0 && (int)SeasonSystem.CurrentSeason + 1 == season)
                qty *= 2;
            // An output id of -1 pays coins instead of an item. Clover has season 0, so it always
            // pays 50.
            if (def.Item3 == -1)
            { ShopManager.AddCoins(qty); ConsoleHelper.WriteSuccess(LocManager.Get("garden_harvested_coin", name, qty)); }
            else
            {
                Program.item?.getitem(def.Item3, qty);
                Program.item?.saveitemquantity();
                ConsoleHelper.WriteSuccess(LocManager.Get("garden_harvested", name, qty, LocManager.Get("item_name_" + def.Item3)));
            }
            // The plot is emptied and saved before the counters and achievements are updated.
            _plots[plotIdx] = new Plot { PlantId = -1 }; Save();

            // 成就
            int harvestCount = MarkerManager.GetInt("cnt_harvest", 0) + 1;
            MarkerManager.Set("cnt_harvest", harvestCount.ToString());
            if (harvestCount >= 1) Program.achievements?.Unlock("garden_first");
            if (harvestCount >= 10) Program.achievements?.Unlock("garden_10");
            // The flag is keyed by output item id, so clover records "grown_plant_-1".
            MarkerManager.Set("grown_plant_" + def.Item3, "1");
            CheckAllPlants();

            ConsoleHelper.WriteLine();
        }

        // 所有植物全部收获过 → 解锁成就
        private static void CheckAllPlants()
        {
            // The output ids in PlantDefs are all distinct, so this unlock requires every plant to
            // have been harvested at least once.
            foreach (var p in PlantDefs)
                if (!MarkerManager.Has("grown_plant_" + p.Item3.ToString())) return;
            Program.achievements?.Unlock("garden_all");
        }

        public static void Display()
        {
            Load();
            ConsoleHelper.DrawBox(LocManager.Get("garden_title"), ConsoleColor.Green);
            ConsoleHelper.WriteLine();
            if (!GrowthStage.CanGarden)
            {
                ConsoleHelper.WriteSystem(LocManager.Get("garden_locked"));
                ConsoleHelper.WriteLine();
                return;
            }
            int day = Program.days?.day ?? 1;
            for (int i = 0; i < PlotCount; i++)
            {
                var p = _plots[i];
                string state, detail;
                // Shows one of three states: empty, mature, or growing with elapsed and required
                // days.
                if (p.PlantId < 0) { state = "[ ]"; detail = LocManager.Get("garden_empty"); }
                else if (IsMature(i, day)) { state = "[★]"; detail = LocManager.Get("garden_ready"); }
                else
                {
                    // Elapsed days can exceed the requirement while the plant is still immature
                    // because watering lags, which shows as, for example, "(5/3d)".
                    int grown = day - p.PlantedDay;
                    int need = PlantDefs[p.PlantId].Item2;
                    state = "[~]";
                    detail = $"{LocManager.Get(PlantDefs[p.PlantId].Item1)} ({grown}/{need}d){(p.WateredToday ? " " + LocManager.Get("garden_watered_icon") : "")}";
                }
                ConsoleHelper.WriteColored($"  地{i + 1} {state} ", ConsoleColor.White);
                ConsoleHelper.WriteColoredLine(detail, ConsoleColor.DarkGray);
            }
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine(LocManager.Get("garden_hint"), Constants.SystemColor);
            ConsoleHelper.WriteLine();
        }

        // 用肥料：催熟一天
        public static void Fertilize(int plotIdx)
        {
            Load();
            if (plotIdx < 0 || plotIdx >= PlotCount || _plots[plotIdx].PlantId < 0)
            { ConsoleHelper.WriteSystem(LocManager.Get("garden_nothing")); ConsoleHelper.WriteLine(); return; }
            // 检查肥料
            if (item.quantity == null || item.quantity.Length <= 25 || item.quantity[25] <= 0)
            { ConsoleHelper.WriteSystem(LocManager.Get("garden_no_fertilizer")); ConsoleHelper.WriteLine(); return; }
            // Slot 25 of item.quantity is the stock this check requires, and the length test
            // covers arrays shorter than 26. One unit is used and saved before the plot changes.
            item.quantity[25]--;
            Program.item?.saveitemquantity();
            // If PlantedDay is already 0, the clamp leaves it there and only the watering credit
            // below takes effect.
            _plots[plotIdx].PlantedDay = Math.Max(0, _plots[plotIdx].PlantedDay - 1); // 减1天 = 催熟1天
            // This is not limited by WateredToday, so fertilizing can raise WateredDays by more
            // than one per day.
            _plots[plotIdx].WateredDays++; // 肥料可代替一次浇水
            Save();
            ConsoleHelper.WriteSuccess(LocManager.Get("garden_fertilized", plotIdx + 1));
            ConsoleHelper.WriteLine();
        }
    }

    // ===== 烹饪系统 =====
    public static class CookingSystem
    {
        /// <summary>
        /// Ingredients is a flat list of (item id, count) pairs read two at a time. For example,
        /// {0,3,10,1} needs three of item 0 and one of item 10.
        /// </summary>
        private struct Recipe
        {
            public string Id; public int[] Ingredients; public int ResultItemId; public int ResultQty;
            public int MinCookSkill;  // 需要的烹饪熟练度
            public int AffBonus;      // 好感加成
        }

        /// <summary>
        /// A recipe's position in this array is the number that Cook accepts and that Display
        /// prints in brackets.
        /// </summary>
        private static readonly Recipe[] Recipes = new[]
        {
            new Recipe{ Id="grilled_fish",   Ingredients=new[]{0,2},                  ResultItemId=-1, ResultQty=0, MinCookSkill=1, AffBonus=8 },
            new Recipe{ Id="fish_feast",     Ingredients=new[]{0,3,10,1},             ResultItemId=-1, ResultQty=0, MinCookSkill=3, AffBonus=20 },
            new Recipe{ Id="catmint_tea",    Ingredients=new[]{6,1,0,1},              ResultItemId=-1, ResultQty=0, MinCookSkill=2, AffBonus=10 },
            new Recipe{ Id="love_bento",     Ingredients=new[]{10,1,1,1},             ResultItemId=-1, ResultQty=0, MinCookSkill=3, AffBonus=15 },
            new Recipe{ Id="energy_ball",    Ingredients=new[]{2,1,6,1},              ResultItemId=-1, ResultQty=0, MinCookSkill=2, AffBonus=0 },
            new Recipe{ Id="comfort_soup",   Ingredients=new[]{1,1,0,1},              ResultItemId=-1, ResultQty=0, MinCookSkill=1, AffBonus=5 },
            new Recipe{ Id="golden_treat",   Ingredients=new[]{10,2,6,2},             ResultItemId=-1, ResultQty=0, MinCookSkill=5, AffBonus=30 },
            new Recipe{ Id="party_platter",  Ingredients=new[]{10,1,1,2},             ResultItemId=-1, ResultQty=0, MinCookSkill=5, AffBonus=25 },
            new Recipe{ Id="sleepy_snack",   Ingredients=new[]{0,2,2,1},              ResultItemId=-1, ResultQty=0, MinCookSkill=2, AffBonus=3 },
            new Recipe{ Id="lucky_charm",    Ingredients=new[]{4,1,2,1},              ResultItemId=-1, ResultQty=0, MinCookSkill=4, AffBonus=5 },
            new Recipe{ Id="cat_pudding",    Ingredients=new[]{0,2,1,1},              ResultItemId=-1, ResultQty=0, MinCookSkill=1, AffBonus=6 },
            new Recipe{ Id="sun_soup",       Ingredients=new[]{1,2,2,1},              ResultItemId=-1, ResultQty=0, MinCookSkill=2, AffBonus=8 },
            new Recipe{ Id="wake_coffee",    Ingredients=new[]{6,2,0,2},              ResultItemId=-1, ResultQty=0, MinCookSkill=2, AffBonus=3 },
            new Recipe{ Id="rainbow_candy",  Ingredients=new[]{16,1,6,2},             ResultItemId=-1, ResultQty=0, MinCookSkill=3, AffBonus=12 },
            new Recipe{ Id="star_cake",      Ingredients=new[]{10,2,0,5},             ResultItemId=-1, ResultQty=0, MinCookSkill=5, AffBonus=25 },
            new Recipe{ Id="fish_pancake",   Ingredients=new[]{0,3,1,1},             ResultItemId=-1, ResultQty=0, MinCookSkill=2, AffBonus=8 },
            new Recipe{ Id="cream_stew",     Ingredients=new[]{1,2,2,1},             ResultItemId=-1, ResultQty=0, MinCookSkill=3, AffBonus=10 },
            new Recipe{ Id="moonlight_tea",  Ingredients=new[]{6,2,24,1},            ResultItemId=-1, ResultQty=0, MinCookSkill=5, AffBonus=30 },
            new Recipe{ Id="cat_sushi",      Ingredients=new[]{10,2,0,2},            ResultItemId=-1, ResultQty=0, MinCookSkill=4, AffBonus=18 },
            new Recipe{ Id="honey_drop",     Ingredients=new[]{0,1,6,1},             ResultItemId=-1, ResultQty=0, MinCookSkill=1, AffBonus=5 },
        };

        private static readonly Random _rand = new Random();

        private static bool _loaded;
        /// <summary>
        /// Only sets the flag; recipe progress is read from MarkerManager on demand, not loaded
        /// here.
        /// </summary>
        private static void Load()
        {
            if (_loaded) return;
            _loaded = true;
        }

        // 成长阶段达到后烹饪系统解锁
        public static bool IsUnlocked => GrowthStage.CanCook;

        // 条件发现：某道菜随烹饪熟练度达到要求，首次出现自动解锁
        public static void TryDiscover()
        {
            if (!IsUnlocked) return;
            // The cooking level defaults to 1 when no marker exists.
            int cookSkill = MarkerManager.GetInt("sk_lv_cook", 1);
            for (int i = 0; i < Recipes.Length; i++)
            {
                // Recipes already flagged are skipped, so each discovery is announced only once.
                if (MarkerManager.Has("recipe_" + Recipes[i].Id)) continue;
                int eff = SkillTree.HasPerk("cook", 4) ? cookSkill + 1 : cookSkill;  // 流畅技巧：软性发现加速
                // Example: cook level 2 with perk 4 gives an effective level of 3, which discovers
                // every recipe whose MinCookSkill is 3 or less.
                if (eff >= Recipes[i].MinCookSkill)
                {
                    MarkerManager.Set("recipe_" + Recipes[i].Id, "1");
                    ConsoleHelper.WriteColoredLine("  [烹饪] " + LocManager.Get("cook_discover", LocManager.Get("recipe_name_" + Recipes[i].Id)), ConsoleColor.DarkGray);
                }
            }
        }

        public static void Cook(string recipeId)
        {
            Load();
            if (!IsUnlocked)
            {
                ConsoleHelper.WriteCat(LocManager.Get("cook_locked"));
                ConsoleHelper.WriteLine();
                return;
            }
            // Discovery runs before the lookup, so a recipe that has just reached its threshold
            // can be cooked in the same call.
            TryDiscover();

            // recipeId is first parsed as an index, so "0" selects grilled_fish. Anything else,
            // including numbers out of range, is compared with Id, and no Id is a number.
            Recipe? found = null;
            // 支持按序号
            if (int.TryParse(recipeId, out int idxNum) && idxNum >= 0 && idxNum < Recipes.Length)
            {
                found = Recipes[idxNum];
            }
            else
            {
                foreach (var rec in Recipes) if (rec.Id == recipeId) { found = rec; break; }
            }
            if (found == null)
            { ConsoleHelper.WriteSystem(LocManager.Get("cook_unknown")); ConsoleHelper.WriteLine(); return; }

            Recipe r = found.Value;
            // 必须已经发现过这道菜
            if (!MarkerManager.Has("recipe_" + r.Id))
            { ConsoleHelper.WriteSystem(LocManager.Get("cook_not_discovered")); ConsoleHelper.WriteLine(); return; }

            // 烹饪熟练度门槛
            if (MarkerManager.GetInt("sk_lv_cook", 1) < r.MinCookSkill)
            {
                // This check uses the raw level without the perk bonus. A recipe discovered at
                // effective level 3 with a raw level of 2 is still refused here.
                ConsoleHelper.WriteSystem(LocManager.Get("cook_need_skill", r.MinCookSkill));
                ConsoleHelper.WriteLine();
                return;
            }

            // 检查材料
            var q = item.quantity;
            // Returns with no message when the inventory array is null.
            if (q == null) return;
            // All ingredients are checked before any is taken, so a shortage leaves the inventory
            // unchanged. An id past the end of the array counts as missing.
            for (int i = 0; i < r.Ingredients.Length; i += 2)
            {
                int id = r.Ingredients[i], need = r.Ingredients[i + 1];
                if (id >= q.Length || q[id] < need)
                {
                    ConsoleHelper.WriteSystem(LocManager.Get("cook_no_ingredients", LocManager.Get("item_name_" + id), need));
                    ConsoleHelper.WriteLine();
                    return;
                }
            }
            // 扣材料（生活技巧：50%几率少扣1个，产出不变）
            for (int i = 0; i < r.Ingredients.Length; i += 2)
            {
                int id = r.Ingredients[i];
                int need = r.Ingredients[i + 1];
                // With perk 2, a count above 1 is cut by one half the time, so a need of 2 uses 1
                // or 2. A need of 1 is never reduced.
                if (SkillTree.HasPerk("cook", 2) && need > 1 && _rand.Next(100) < 50) need--;
                q[id] -= need;
            }
            Program.item?.saveitemquantity();

            // 产出物品
            if (r.ResultItemId >= 0)
            {
                Program.item?.getitem(r.ResultItemId, r.ResultQty);
                Program.item?.saveitemquantity();
            }
            // 好感
            if (r.AffBonus > 0)
            {
                // Affection is added and saved only for recipes with a positive bonus.
                Program.haogan.change(r.AffBonus, true);
                Program.haogan.save();
            }
            // 特殊料理效果
            ApplySpecialEffect(r.Id);
            // 创意料理（技能树Lv5解锁）：特殊效果必定额外触发一次
            if (SkillTree.HasPerk("cook", 5))
            {
                // Perk 5 runs the special effect a second time and adds the affection bonus again.
                // For energy_ball, that restores 3 actions twice.
                ApplySpecialEffect(r.Id);
                Program.haogan.change(r.AffBonus, true);
            }

            ConsoleHelper.WriteSuccess(LocManager.Get("cook_success", LocManager.Get("recipe_name_" + r.Id)));
            if (r.AffBonus > 0)
                ConsoleHelper.WriteColoredLine("  +" + r.AffBonus + " " + LocManager.Get("status_affection"), ConsoleColor.Green);
            ConsoleHelper.WriteLine();

            // The action is charged only after every earlier check has passed and the ingredients
            // have been taken.
            Program.days.change_action(1);
            Program.days.save();
            TaskManager.OnAction("cook");

            // 成就
            int cookCount = MarkerManager.GetInt("cnt_cook", 0) + 1;
            // The counter rises on each successful cook. Thresholds 1, 10 and 20 unlock successive
            // achievements.
            MarkerManager.Set("cnt_cook", cookCount.ToString());
            if (cookCount >= 1) Program.achievements?.Unlock("cook_first");
            if (cookCount >= 10) Program.achievements?.Unlock("cook_10");
            if (cookCount >= 20) Program.achievements?.Unlock("cook_master_20");
            CheckAllRecipes();
        }

        // 特殊料理效果
        private static void ApplySpecialEffect(string recipeId)
        {
            // Recipes without a case here have no extra effect beyond affection.
            switch (recipeId)
            {
                case "energy_ball":  // 能量球：恢复3点行动力
                    Program.days.RestoreAction(3);
                    ConsoleHelper.WriteColoredLine("  +3 " + LocManager.Get("status_action"), ConsoleColor.Cyan);
                    break;
                case "catmint_tea":  // 猫薄荷茶：运势归零
                    Program.SetFortune(0);
                    ConsoleHelper.WriteColoredLine("  " + LocManager.Get("fortune_0"), Constants.HighlightColor);
                    break;
                case "sleepy_snack": // 安眠点心：提示
                    ConsoleHelper.WriteColoredLine("  " + LocManager.Get("cook_sleepy"), ConsoleColor.DarkGray);
                    break;
                case "lucky_charm":  // 幸运符：设置运势
                    Program.SetFortune(8);
                    ConsoleHelper.WriteColoredLine("  " + LocManager.Get("fortune_8"), Constants.HighlightColor);
                    break;
                case "comfort_soup": // 慰藉粥：心情加成
                    MoodSystem.OnInteraction("cook", true);
                    ConsoleHelper.WriteColoredLine("  " + LocManager.Get("cook_comfort"), ConsoleColor.Green);
                    break;
                case "fish_feast":   // 猫猫大餐：恢复行动力
                    Program.days.RestoreAction(2);
                    ConsoleHelper.WriteColoredLine("  +2 " + LocManager.Get("status_action"), ConsoleColor.Cyan);
                    break;
                case "cat_pudding":  // 猫猫布丁：心情加成
                    MoodSystem.OnInteraction("cook", true);
                    ConsoleHelper.WriteColoredLine("  " + LocManager.Get("cook_pudding_mood"), ConsoleColor.Green);
                    break;
                case "sun_soup":     // 太阳汤：恢复行动力
                    Program.days.RestoreAction(3);
                    ConsoleHelper.WriteColoredLine("  +3 " + LocManager.Get("status_action") + "  " + LocManager.Get("cook_sun_soup"), ConsoleColor.Cyan);
                    break;
                case "wake_coffee":  // 提神咖啡：额外行动
                    Program.days.RestoreAction(4);
                    ConsoleHelper.WriteColoredLine("  +4 " + LocManager.Get("status_action"), ConsoleColor.Cyan);
                    break;
                case "rainbow_candy":  // 彩虹糖：运势清零并获得金币
                    Program.SetFortune(0); // 运势清零
                    ShopManager.AddCoins(15);
                    ConsoleHelper.WriteColoredLine("  " + LocManager.Get("fortune_0") + "  +15 " + LocManager.Get("shop_coin_unit"), Constants.HighlightColor);
                    break;
                case "star_cake":  // 星星蛋糕：随机物品
                    Program.item?.randomgetitem(1);
                    Program.item?.saveitemquantity();
                    ConsoleHelper.WriteColoredLine("  " + LocManager.Get("cook_star_cake"), Constants.HighlightColor);
                    break;
            }
        }

        // ===== 全配方解锁检查 =====
        private static void CheckAllRecipes()
        {
            // Requires discovery flags for every recipe, not a record of having cooked each one.
            foreach (var r in Recipes)
                if (!MarkerManager.Has("recipe_" + r.Id)) return;
            Program.achievements?.Unlock("cook_all");
            // 新食材制料理解锁
            var newRecipes = new[] { "fish_pancake", "cream_stew", "moonlight_tea", "cat_sushi", "honey_drop" };
            // The second unlock also needs each listed id to be flagged; it is checked only once
            // cook_all has been reached.
            foreach (var n in newRecipes)
                if (!MarkerManager.Has("recipe_" + n)) return;
            Program.achievements?.Unlock("new_recipes_v34");
        }

        public static void Display()
        {
            Load();
            ConsoleHelper.DrawBox(LocManager.Get("cook_title"), ConsoleColor.Yellow);
            ConsoleHelper.WriteLine();
            if (!IsUnlocked)
            {
                ConsoleHelper.WriteSystem(LocManager.Get("cook_locked"));
                ConsoleHelper.WriteLine();
                return;
            }
            // Discovery runs first, so the list and the count below include recipes that have just
            // become available.
            TryDiscover();
            int discovered = 0;
            for (int i = 0; i < Recipes.Length; i++)
            {
                bool known = MarkerManager.Has("recipe_" + Recipes[i].Id);
                if (known) discovered++;
                // Undiscovered recipes show "???" and a placeholder line in place of their
                // ingredients and stats.
                string rname = known ? LocManager.Get("recipe_name_" + Recipes[i].Id) : "???";
                string rdesc = known ? LocManager.Get("recipe_desc_" + Recipes[i].Id) : LocManager.Get("cook_undiscovered");
                string mats = "";
                for (int j = 0; j < Recipes[i].Ingredients.Length; j += 2)
                {
                    if (j > 0) mats += " + ";
                    int id = Recipes[i].Ingredients[j];
                    int need = Recipes[i].Ingredients[j + 1];
                    mats += LocManager.Get("item_name_" + id) + "×" + need;
                }
                // The bracketed number is the index that Cook accepts as input.
                ConsoleHelper.WriteColored($"  [{i}] {rname}  ", known ? ConsoleColor.White : ConsoleColor.DarkGray);
                ConsoleHelper.WriteColoredLine(known ? mats : rdesc, ConsoleColor.DarkGray);
                if (known)
                    ConsoleHelper.WriteColoredLine($"    Lv{Recipes[i].MinCookSkill} | +{Recipes[i].AffBonus}好感", ConsoleColor.DarkGray);
            }
            ConsoleHelper.WriteLine();
            // Shows the discovered count out of the total, for example 7 of 20.
            ConsoleHelper.WriteColoredLine(LocManager.Get("cook_known", discovered, Recipes.Length), Constants.SystemColor);
            ConsoleHelper.WriteLine();
        }
    }
}
