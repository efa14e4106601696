/*
 * Keeps the catalogue of achievements, tracks which ones the player has unlocked and when, and
 * stores that state in an encrypted save file through SaveHelper. The constructor builds the fixed
 * list in memory, all locked. Load then copies saved unlock flags and times onto it. Each
 * successful Unlock prints a banner, rewrites the whole file through Save and, unless the id is
 * itself a count-based meta achievement, re-runs the meta checks. The public Check methods take
 * current game values from callers and unlock every tier whose threshold is met. GetProgress and
 * DisplayAll show how far each locked entry has come. Load should run before any Unlock, because
 * Save writes out only what is in memory and would otherwise replace earlier saved progress with
 * locked defaults.
 */
using System;
using System.Collections.Generic;
using System.Text;


namespace 猫娘
{
    /// <summary>
    /// Owns the single achievement list. Every lookup by id uses List.Find, which returns the first
    /// match, so ids must stay distinct or later entries with the same id can never be reached.
    /// </summary>
    public class AchievementManager
    {
        /// <summary>
        /// Kept in registration order. That order is also used for saving and for listing entries
        /// within each category.
        /// </summary>
        private List<Achievement> _achievements;
        /// <summary>
        /// Re-entrancy guard. It is set while CheckMetaAchievements runs, so the Unlock calls that
        /// method makes do not start another meta check.
        /// </summary>
        private bool _checkingMeta;

        /// <summary>
        /// Read by both Load and Save, so the two always use the same file name from Constants.
        /// </summary>
        private static string SaveFileName => Constants.AchievementFile;

        /// <summary>
        /// Only builds the in-memory catalogue with everything locked. Saved state arrives later
        /// through a separate Load call.
        /// </summary>
        public AchievementManager()
        {
            _achievements = new List<Achievement>();
            InitializeAchievements();
        }

        /// <summary>
        /// Registers every known achievement in display order. Name and Description are looked up
        /// through LocManager once, here, from the ach_name_ and ach_desc_ keys. Category and
        /// Hidden are both derived from the id. Adding an entry therefore needs a new line here,
        /// matching localization keys and, if the id prefix is new, a rule in GetCategory.
        /// </summary>
        private void InitializeAchievements()
        {
            // Local factory that keeps each catalogue line down to id, emoji and the two
            // localization keys.
            Func<string, string, string, string, Achievement> a = delegate(string id, string emoji, string nameKey, string descKey)
            {
                return new Achievement
                {
                    Id = id,
                    Emoji = emoji,
                    Name = LocManager.Get(nameKey),
                    Description = LocManager.Get(descKey),
                    Category = GetCategory(id),
                    Hidden = IsHidden(id)
                };
            };
            // Emoji strings are only printed next to names and are never matched, so repeats such
            // as [G] or [友] across different ids do not affect lookups.
            _achievements.AddRange(new Achievement[]
            {
                a("first_run","[*]","ach_name_first_run","ach_desc_first_run"),
                a("affection_50","[<3]","ach_name_affection_50","ach_desc_affection_50"),
                a("affection_100","[<33]","ach_name_affection_100","ach_desc_affection_100"),
                a("affection_200","[<333]","ach_name_affection_200","ach_desc_affection_200"),
                a("affection_500","[<3333]","ach_name_affection_500","ach_desc_affection_500"),
                a("register_7","[7d]","ach_name_register_7","ach_desc_register_7"),
                a("register_30","[30d]","ach_name_register_30","ach_desc_register_30"),
                a("register_100","[100d]","ach_name_register_100","ach_desc_register_100"),
                a("day_100","[D100]","ach_name_day_100","ach_desc_day_100"),
                a("day_365","[D365]","ach_name_day_365","ach_desc_day_365"),
                a("game_10","[G]","ach_name_game_10","ach_desc_game_10"),
                a("collector","[C]","ach_name_collector","ach_desc_collector"),
                a("collector_plus","[CC]","ach_name_collector_plus","ach_desc_collector_plus"),
                a("rich","[$]","ach_name_rich","ach_desc_rich"),
                a("coin_1000","[$$]","ach_name_coin_1000","ach_desc_coin_1000"),
                a("mute_cycle","[<>]","ach_name_mute_cycle","ach_desc_mute_cycle"),
                a("game_rps_win","[R]","ach_name_game_rps_win","ach_desc_game_rps_win"),
                a("reaction_king","[Z]","ach_name_reaction_king","ach_desc_reaction_king"),
                a("story_100","[S]","ach_name_story_100","ach_desc_story_100"),
                a("prank_1","[!]","ach_name_prank_1","ach_desc_prank_1"),
                a("prank_5","[!!]","ach_name_prank_5","ach_desc_prank_5"),
                a("prank_15","[!!!]","ach_name_prank_15","ach_desc_prank_15"),
                a("travel_all","[M]","ach_name_travel_all","ach_desc_travel_all"),
                a("speed_50","[>>]","ach_name_speed_50","ach_desc_speed_50"),
                a("speed_100","[>>>]","ach_name_speed_100","ach_desc_speed_100"),
                a("speed_200","[>>>>]","ach_name_speed_200","ach_desc_speed_200"),
                a("speed_500","[>>>>>]","ach_name_speed_500","ach_desc_speed_500"),
                a("ach_5","[★]","ach_name_ach_5","ach_desc_ach_5"),
                a("ach_10","[★★]","ach_name_ach_10","ach_desc_ach_10"),
                a("ach_20","[★★★]","ach_name_ach_20","ach_desc_ach_20"),
                a("ach_30","[★★★★]","ach_name_ach_30","ach_desc_ach_30"),
                a("ach_40","[★★★★★]","ach_name_ach_40","ach_desc_ach_40"),
                a("ach_50","[★☆]","ach_name_ach_50","ach_desc_ach_50"),
                a("ach_60","[◆◇]","ach_name_ach_60","ach_desc_ach_60"),
                a("ach_70","[◆★]","ach_name_ach_70","ach_desc_ach_70"),
                a("shop_10","[B]","ach_name_shop_10","ach_desc_shop_10"),
                a("chat_20","[T]","ach_name_chat_20","ach_desc_chat_20"),
                a("gacha_5","[G]","ach_name_gacha_5","ach_desc_gacha_5"),
                a("feast_3","[F]","ach_name_feast_3","ach_desc_feast_3"),
                a("whine_5","[W]","ach_name_whine_5","ach_desc_whine_5"),
                a("launch_10","[▶]","ach_name_launch_10","ach_desc_launch_10"),
                a("launch_50","[▶▶]","ach_name_launch_50","ach_desc_launch_50"),
                a("launch_100","[▶▶▶]","ach_name_launch_100","ach_desc_launch_100"),
                a("launch_500","[▶▶▶▶]","ach_name_launch_500","ach_desc_launch_500"),
                a("travel_20","[✈]","ach_name_travel_20","ach_desc_travel_20"),
                a("travel_50","[✈✈]","ach_name_travel_50","ach_desc_travel_50"),
                a("travel_allx3","[✈✈✈]","ach_name_travel_allx3","ach_desc_travel_allx3"),
                a("affection_999","[<3∞]","ach_name_affection_999","ach_desc_affection_999"),
                a("coin_5000","[$$$]","ach_name_coin_5000","ach_desc_coin_5000"),
                a("streak_7","[7r]","ach_name_streak_7","ach_desc_streak_7"),
                a("all_games","[AG]","ach_name_all_games","ach_desc_all_games"),
                a("memory_clear","[MC]","ach_name_memory_clear","ach_desc_memory_clear"),
                a("math_perfect","[M★]","ach_name_math_perfect","ach_desc_math_perfect"),
                a("dice_win3","[D★]","ach_name_dice_win3","ach_desc_dice_win3"),
                a("skill_max1","[Sk]","ach_name_skill_max1","ach_desc_skill_max1"),
                a("skill_max5","[SK]","ach_name_skill_max5","ach_desc_skill_max5"),
                a("stage_growing","[苗]","ach_name_stage_growing","ach_desc_stage_growing"),
                a("stage_adult","[猫]","ach_name_stage_adult","ach_desc_stage_adult"),
                a("stage_veteran","[冠]","ach_name_stage_veteran","ach_desc_stage_veteran"),
                a("stage_all","[耀]","ach_name_stage_all","ach_desc_stage_all"),
                a("mood_all","[颜]","ach_name_mood_all","ach_desc_mood_all"),
                a("garden_first","[叶]","ach_name_garden_first","ach_desc_garden_first"),
                a("garden_10","[花]","ach_name_garden_10","ach_desc_garden_10"),
                a("garden_all","[林]","ach_name_garden_all","ach_desc_garden_all"),
                a("cook_first","[勺]","ach_name_cook_first","ach_desc_cook_first"),
                a("cook_10","[盘]","ach_name_cook_10","ach_desc_cook_10"),
                a("cook_all","[厨]","ach_name_cook_all","ach_desc_cook_all"),
                a("visitor_first","[爪]","ach_name_visitor_first","ach_desc_visitor_first"),
                a("visitor_friend","[友]","ach_name_visitor_friend","ach_desc_visitor_friend"),
                a("visitor_all","[众]","ach_name_visitor_all","ach_desc_visitor_all"),
                a("holiday_first","[庆]","ach_name_holiday_first","ach_desc_holiday_first"),
                a("holiday_all4","[典]","ach_name_holiday_all4","ach_desc_holiday_all4"),
                a("holiday_catday","[喵]","ach_name_holiday_catday","ach_desc_holiday_catday"),
                a("diary_20","[书]","ach_name_diary_20","ach_desc_diary_20"),
                a("joke_10","[笑]","ach_name_joke_10","ach_desc_joke_10"),
                a("jealous_5","[醋]","ach_name_jealous_5","ach_desc_jealous_5"),
                a("anniversary_4","[纪]","ach_name_anniversary_4","ach_desc_anniversary_4"),
                a("perk_charm5","[魅]","ach_name_perk_charm5","ach_desc_perk_charm5"),
                a("perk_sport5","[速]","ach_name_perk_sport5","ach_desc_perk_sport5"),
                a("perk_cook5","[厨]","ach_name_perk_cook5","ach_desc_perk_cook5"),
                a("perk_sense5","[感]","ach_name_perk_sense5","ach_desc_perk_sense5"),
                a("perk_luck5","[运]","ach_name_perk_luck5","ach_desc_perk_luck5"),
                a("npc_chat_20","[聊]","ach_name_npc_chat_20","ach_desc_npc_chat_20"),
                a("npc_play_10","[玩]","ach_name_npc_play_10","ach_desc_npc_play_10"),
                a("npc_gift_10","[赠]","ach_name_npc_gift_10","ach_desc_npc_gift_10"),
                a("npc_bff_tora","[虎]","ach_name_npc_bff_tora","ach_desc_npc_bff_tora"),
                a("npc_bff_mike","[毛]","ach_name_npc_bff_mike","ach_desc_npc_bff_mike"),
                a("npc_bff_shiro","[白]","ach_name_npc_bff_shiro","ach_desc_npc_bff_shiro"),
                a("npc_bff_kuro","[黑]","ach_name_npc_bff_kuro","ach_desc_npc_bff_kuro"),
                a("npc_bff_hana","[花]","ach_name_npc_bff_hana","ach_desc_npc_bff_hana"),
                a("ach_90","[◆★☆]","ach_name_ach_90","ach_desc_ach_90"),
                a("sport_travel_50","[旅]","ach_name_sport_travel_50","ach_desc_sport_travel_50"),
                a("cook_master_20","[烹]","ach_name_cook_master_20","ach_desc_cook_master_20"),
                a("weather_all","[天]","ach_name_weather_all","ach_desc_weather_all"),
                a("visit_library","[馆]","ach_name_visit_library","ach_desc_visit_library"),
                a("holiday_child","[童]","ach_name_holiday_child","ach_desc_holiday_child"),
                a("holiday_moon","[月]","ach_name_holiday_moon","ach_desc_holiday_moon"),
                a("save_master","[存]","ach_name_save_master","ach_desc_save_master"),
                a("ach_100","[◆★◆]","ach_name_ach_100","ach_desc_ach_100"),
                a("ending_friend","[友]","ach_name_ending_friend","ach_desc_ending_friend"),
                a("ending_love","[恋]","ach_name_ending_love","ach_desc_ending_love"),
                a("ending_family","[家]","ach_name_ending_family","ach_desc_ending_family"),
                a("collection_25","[集]","ach_name_collection_25","ach_desc_collection_25"),
                a("collection_50","[鉴]","ach_name_collection_50","ach_desc_collection_50"),
                a("collection_75","[录]","ach_name_collection_75","ach_desc_collection_75"),
                a("collection_100","[全]","ach_name_collection_100","ach_desc_collection_100"),
                a("new_items_v34","[宝]","ach_name_new_items_v34","ach_desc_new_items_v34"),
                a("new_recipes_v34","[谱]","ach_name_new_recipes_v34","ach_desc_new_recipes_v34"),
                a("gift_10","[礼]","ach_name_gift_10","ach_desc_gift_10"),
                a("date_5","[约]","ach_name_date_5","ach_desc_date_5"),
                a("date_10","[恋]","ach_name_date_10","ach_desc_date_10"),
                a("date_all4","[季]","ach_name_date_all4","ach_desc_date_all4"),
                a("pet_50","[抚]","ach_name_pet_50","ach_desc_pet_50"),
                a("hug_50","[拥]","ach_name_hug_50","ach_desc_hug_50"),
                a("npc_all5","[伍]","ach_name_npc_all5","ach_desc_npc_all5"),
                a("ach_80","[◆◇◆]","ach_name_ach_80","ach_desc_ach_80"),
                a("vow_done","[V]","ach_name_vow_done","ach_desc_vow_done"),
                a("vow_date_10","[V10]","ach_name_vow_date_10","ach_desc_vow_date_10"),
                a("dress_first","[D]","ach_name_dress_first","ach_desc_dress_first"),
                a("dress_5","[D5]","ach_name_dress_5","ach_desc_dress_5"),
                a("dress_all","[D*]","ach_name_dress_all","ach_desc_dress_all"),
                a("adv_first","[A]","ach_name_adv_first","ach_desc_adv_first"),
                a("adv_clear","[A!]","ach_name_adv_clear","ach_desc_adv_clear"),
                a("adv_10","[A10]","ach_name_adv_10","ach_desc_adv_10"),
                a("adv_treasure","[At]","ach_name_adv_treasure","ach_desc_adv_treasure"),
                a("adv_all","[A*]","ach_name_adv_all","ach_desc_adv_all"),
                a("work_first","[Wk]","ach_name_work_first","ach_desc_work_first"),
                a("work_10","[W10]","ach_name_work_10","ach_desc_work_10"),
                a("career_lv5","[L5]","ach_name_career_lv5","ach_desc_career_lv5"),
                a("career_all","[L*]","ach_name_career_all","ach_desc_career_all"),
                a("theme_first","[T]","ach_name_theme_first","ach_desc_theme_first"),
                a("theme_all","[T*]","ach_name_theme_all","ach_desc_theme_all"),
                a("market_first","[M]","ach_name_market_first","ach_desc_market_first"),
                a("market_trade_10","[M10]","ach_name_market_trade_10","ach_desc_market_trade_10"),
                a("market_profit","[M$]","ach_name_market_profit","ach_desc_market_profit"),
                a("replay_first","[R]","ach_name_replay_first","ach_desc_replay_first"),
                a("hidden_konami","[K]","ach_name_hidden_konami","ach_desc_hidden_konami"),
                a("hidden_42","[42]","ach_name_hidden_42","ach_desc_hidden_42"),
                a("hidden_sudo","[sudo]","ach_name_hidden_sudo","ach_desc_hidden_sudo"),
                a("hidden_laser","[光]","ach_name_hidden_laser","ach_desc_hidden_laser"),
                a("ach_110","[◆◇◆◇]","ach_name_ach_110","ach_desc_ach_110"),
                a("ach_120","[◆★◆★]","ach_name_ach_120","ach_desc_ach_120"),
                a("ach_130","[★☆★☆★]","ach_name_ach_130","ach_desc_ach_130"),
                a("ach_140","[☆★☆★☆]","ach_name_ach_140","ach_desc_ach_140"),
                a("acc_first","[饰]","ach_name_acc_first","ach_desc_acc_first"),
                a("acc_5","[饰5]","ach_name_acc_5","ach_desc_acc_5"),
                a("acc_all","[饰*]","ach_name_acc_all","ach_desc_acc_all"),
                a("acc_combo","[组]","ach_name_acc_combo","ach_desc_acc_combo"),
                a("new_place_first","[拓]","ach_name_new_place_first","ach_desc_new_place_first"),
                a("new_places_all","[拓*]","ach_name_new_places_all","ach_desc_new_places_all"),
                a("new_places_allx3","[拓3]","ach_name_new_places_allx3","ach_desc_new_places_allx3"),
                a("nekoshop_open","[店]","ach_name_nekoshop_open","ach_desc_nekoshop_open"),
                a("nekoshop_lv3","[店3]","ach_name_nekoshop_lv3","ach_desc_nekoshop_lv3"),
                a("nekoshop_lv5","[店5]","ach_name_nekoshop_lv5","ach_desc_nekoshop_lv5"),
                a("nekoshop_earn","[钱]","ach_name_nekoshop_earn","ach_desc_nekoshop_earn"),
                a("sport_first","[运]","ach_name_sport_first","ach_desc_sport_first"),
                a("sport_gold","[金]","ach_name_sport_gold","ach_desc_sport_gold"),
                a("sport_champion","[冠]","ach_name_sport_champion","ach_desc_sport_champion"),
                a("sport_all","[全]","ach_name_sport_all","ach_desc_sport_all"),
                a("spend_first","[消]","ach_name_spend_first","ach_desc_spend_first"),
                a("spend_10","[消10]","ach_name_spend_10","ach_desc_spend_10"),
                a("spend_all","[消*]","ach_name_spend_all","ach_desc_spend_all"),
                a("ach_150","[◆◇◆◇◆]","ach_name_ach_150","ach_desc_ach_150"),
                a("ach_160","[◇◆◇◆◇]","ach_name_ach_160","ach_desc_ach_160"),
                a("personality_first","[性]","ach_name_personality_first","ach_desc_personality_first"),
                a("personality_all","[性*]","ach_name_personality_all","ach_desc_personality_all"),
                a("personality_cultivate","[变]","ach_name_personality_cultivate","ach_desc_personality_cultivate"),
                a("avatar_expr","[脸]","ach_name_avatar_expr","ach_desc_avatar_expr"),
                a("avatar_color","[色]","ach_name_avatar_color","ach_desc_avatar_color"),
                a("avatar_full","[我]","ach_name_avatar_full","ach_desc_avatar_full"),
                a("catch_set","[口]","ach_name_catch_set","ach_desc_catch_set"),
                a("catch_use","[碎]","ach_name_catch_use","ach_desc_catch_use"),
                a("tone_all","[调]","ach_name_tone_all","ach_desc_tone_all"),
                a("ach_170","[◇◆◇◆◇◆]","ach_name_ach_170","ach_desc_ach_170"),
                a("exp_first","[征]","ach_name_exp_first","ach_desc_exp_first"),
                a("exp_5","[征5]","ach_name_exp_5","ach_desc_exp_5"),
                a("exp_all","[征*]","ach_name_exp_all","ach_desc_exp_all"),
            });
        }

        /// <summary>
        /// Maps an id to one of eight category keys by testing prefixes and exact ids in a fixed
        /// order. The first matching rule wins, and anything unmatched falls to content. For
        /// example, skill_max1 becomes game, exp_5 becomes travel and date_5 becomes behavior.
        /// sport_first is listed by exact id under game, but sport_travel_50 and cook_master_20
        /// match no rule and become content.
        /// </summary>
        private static string GetCategory(string id)
        {
            // Tested first, so any hidden_ id lands in the hidden group whatever else its name
            // contains.
            if (id.StartsWith("hidden_")) return "hidden";
            if (id.StartsWith("affection_")||id.StartsWith("speed_")||id=="story_100") return "affection";
            if (id.StartsWith("collection_")||id=="collector"||id=="collector_plus"||id=="rich"
             ||id.StartsWith("coin_")||id.StartsWith("new_items_")||id.StartsWith("new_recipes_")
             ||id.StartsWith("dress_")||id.StartsWith("theme_")||id.StartsWith("market_")
             ||id.StartsWith("acc_")) return "collection";
            if (id.StartsWith("game_")||id=="reaction_king"||id.StartsWith("memory_")
             ||id.StartsWith("math_")||id.StartsWith("dice_")||id.StartsWith("skill_")
             ||id.StartsWith("rps_")||id=="sport_first"||id=="sport_gold"
             ||id=="sport_champion"||id=="sport_all") return "game";
            // new_place has no trailing underscore, so it catches both new_place_first and
            // new_places_all.
            if (id.StartsWith("travel_")||id.StartsWith("visit_")||id.StartsWith("new_place")
             ||id.StartsWith("spend_")||id.StartsWith("exp_")) return "travel";
            if (id.StartsWith("prank_")||id.StartsWith("shop_")||id.StartsWith("chat_")
             ||id.StartsWith("gacha_")||id.StartsWith("feast_")||id.StartsWith("whine_")
             ||id=="mute_cycle"||id.StartsWith("gift_")||id.StartsWith("date_")
             ||id.StartsWith("pet_")||id.StartsWith("hug_")||id.StartsWith("jealous_")
             ||id.StartsWith("anniversary_")||id.StartsWith("joke_")
             ||id.StartsWith("replay_")) return "behavior";
            // The ach_ prefix puts all count-based meta achievements in this group.
            if (id.StartsWith("launch_")||id.StartsWith("ach_")||id.StartsWith("register_")
             ||id.StartsWith("day_")||id.StartsWith("streak_")) return "milestone";
            // Default group. DisplayAll lists it second to last, just before hidden.
            return "content";
        }

        /// <summary>
        /// The same hidden_ prefix drives both the hidden category and the masked ??? display of
        /// locked entries.
        /// </summary>
        private static bool IsHidden(string id)
        {
            return id.StartsWith("hidden_");
        }

        /// <summary>
        /// Reads the decrypted save text and applies each line of the form id|unlocked|time to the
        /// matching catalogue entry. Null and empty data are both treated as a first run: first_run
        /// is unlocked, which also writes a fresh save file through Unlock and Save, and nothing
        /// else is read.
        /// </summary>
        public void Load()
        {
            string data = SaveHelper.LoadEncrypted(SaveFileName);
            if (string.IsNullOrEmpty(data))
            {
                Unlock("first_run");
                return;
            }

            // Splitting on both \r and \n and dropping empty entries accepts either line ending
            // and skips blank lines.
            string[] lines = data.Split(new[]{'\r','\n'}, StringSplitOptions.RemoveEmptyEntries);
            foreach (string line in lines)
            {
                var parts = line.Split('|');
                // Lines with fewer than three fields are ignored, and any fields after the third
                // are ignored too.
                if (parts.Length >= 3)
                {
                    // Ids with no catalogue entry are skipped. Entries that are absent from the
                    // file keep their locked defaults.
                    var ach = _achievements.Find(delegate(Achievement a) { return a.Id == parts[0]; });
                    if (ach != null && parts.Length >= 3)
                    {
                        bool unlocked;
                        // Save writes True or False, and bool.TryParse ignores case. If parsing
                        // fails, unlocked is false, so the entry is set to locked.
                        bool.TryParse(parts[1], out unlocked);
                        ach.Unlocked = unlocked;
                        // An empty time field leaves UnlockedAt unchanged. Save writes an empty
                        // field for locked entries.
                        if (parts[2].Length > 0)
                        {
                            DateTime dt;
                            // If the text does not parse, dt is DateTime.MinValue, and that value
                            // is what gets stored.
                            DateTime.TryParse(parts[2], out dt);
                            ach.UnlockedAt = dt;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites the full file from memory on every call, one line per catalogue entry, locked
        /// ones included. For example, first_run|True| is followed by its time in yyyy-MM-dd
        /// HH:mm:ss, and rich|False| has an empty time field.
        /// </summary>
        public void Save()
        {
            var sb = new StringBuilder();
            foreach (var ach in _achievements)
            {
                // UnlockedAt is nullable. The fixed yyyy-MM-dd HH:mm:ss pattern is the text that
                // Load parses back.
                sb.AppendLine($"{ach.Id}|{ach.Unlocked}|{(ach.UnlockedAt.HasValue ? ach.UnlockedAt.Value.ToString("yyyy-MM-dd HH:mm:ss") : "")}");
            }
            SaveHelper.SaveEncrypted(SaveFileName, sb.ToString());
        }

        /// <summary>
        /// Marks one achievement as unlocked and reports whether this call changed anything.
        /// Unknown ids and already unlocked ones return false with no output, so callers can pass
        /// the same id repeatedly. A successful unlock stamps the time, prints a banner, saves at
        /// once and may cascade into meta achievements.
        /// </summary>
        public bool Unlock(string id)
        {
            var ach = _achievements.Find(delegate(Achievement a) { return a.Id == id; });
            // Returning before any state change keeps repeated calls silent and leaves the first
            // UnlockedAt in place.
            if (ach == null || ach.Unlocked) return false;

            ach.Unlocked = true;
            // Local time, matching the zone-less format that Save writes.
            ach.UnlockedAt = DateTime.Now;

            ConsoleHelper.WriteLine();
            ConsoleHelper.DrawSeparator('★', 36,Constants.HighlightColor);
            ConsoleHelper.WriteColoredLine(LocManager.Get("ach_unlock_title"),Constants.HighlightColor);
            ConsoleHelper.WriteColoredLine($"  {ach.Emoji} {ach.Name}", Constants.SuccessColor);
            ConsoleHelper.WriteColoredLine($"  {ach.Description}", Constants.SystemColor);
            ConsoleHelper.DrawSeparator('★', 36,Constants.HighlightColor);
            ConsoleHelper.WriteLine();

            // Saving on each unlock keeps the unlock even if the program exits before any later
            // save.
            Save();

            // Skipped for ach_ ids and while a meta check is already running, so the Unlock calls
            // made by CheckMetaAchievements neither recurse nor re-enter it. The try/finally
            // clears the flag even if a check throws. Without it, every later unlock would skip
            // meta checks.
            if (!_checkingMeta && !id.StartsWith("ach_"))
            {
                _checkingMeta = true;
                try { CheckMetaAchievements(); }
                finally { _checkingMeta = false; }
            }
            return true;
        }

        /// <summary>
        /// Returns the first entry with this id, or null when there is none.
        /// </summary>
        public Achievement GetAchievement(string id)
        {
            return _achievements.Find(delegate(Achievement a) { return a.Id == id; });
        }

        /// <summary>
        /// Counts how many of the eight listed accessory ids have an acc_owned_ marker. The acc_all
        /// target of 8 in GetProgress matches the length of this list.
        /// </summary>
        private static int CountOwnedAccessories()
        {
            int owned = 0;
            string[] accessoryIds = { "acc_bow", "acc_bell", "acc_pearl", "acc_star", "acc_tailbow", "acc_scarf", "acc_glasses", "acc_crown" };
            foreach (string id in accessoryIds)
                if (MarkerManager.Has("acc_owned_" + id)) owned++;
            return owned;
        }

        /// <summary>
        /// Builds a current/target string for achievements that have a counter, reading live values
        /// from MarkerManager, ShopManager, Program.haogan or the register file. Ids without a case
        /// return null, and DisplayAll then shows ??? instead. Values are not capped, so 23 counted
        /// travels shows 23/20 for travel_20.
        /// </summary>
        public static string GetProgress(string id)
        {
            switch (id)
            {
                case "travel_20": { int v = MarkerManager.GetInt("cnt_travel", 0); return $"{v}/20"; }
                case "travel_50": { int v = MarkerManager.GetInt("cnt_travel", 0); return $"{v}/50"; }
                case "launch_10": { int v = MarkerManager.GetInt("cnt_launch", 0); return $"{v}/10"; }
                case "launch_50": { int v = MarkerManager.GetInt("cnt_launch", 0); return $"{v}/50"; }
                // When Program.haogan is null the count falls back to 0, giving 0/10.
                case "game_10": { int g = Program.haogan?.GameWins ?? 0; return $"{g}/10"; }
                case "gacha_5": { int v = MarkerManager.GetInt("cnt_gacha", 0); return $"{v}/5"; }
                case "shop_10": { int v = MarkerManager.GetInt("cnt_shop", 0); return $"{v}/10"; }
                case "chat_20": { int v = MarkerManager.GetInt("cnt_chat", 0); return $"{v}/20"; }
                case "feast_3": { int v = MarkerManager.GetInt("cnt_feast", 0); return $"{v}/3"; }
                case "whine_5": { int v = MarkerManager.GetInt("cnt_whine", 0); return $"{v}/5"; }
                case "prank_1": { int v = MarkerManager.GetInt("cnt_prank", 0); return $"{v}/1"; }
                case "prank_5": { int v = MarkerManager.GetInt("cnt_prank", 0); return $"{v}/5"; }
                case "prank_15": { int v = MarkerManager.GetInt("cnt_prank", 0); return $"{v}/15"; }
                case "coin_1000": { int c = ShopManager.GetCoins(); return $"{c}/1000"; }
                case "coin_5000": { int c = ShopManager.GetCoins(); return $"{c}/5000"; }
                case "launch_100": { int v = MarkerManager.GetInt("cnt_launch", 0); return $"{v}/100"; }
                case "launch_500": { int v = MarkerManager.GetInt("cnt_launch", 0); return $"{v}/500"; }
                // The first line of the register file is read as the day count. If it is not a
                // number, or is null, int.TryParse fails, v stays 0 and the text is 0/7.
                case "register_7": { int.TryParse(SaveHelper.ReadFirstLine(Constants.RegisterFile), out int v); return $"{v}/7"; }
                case "register_30": { int.TryParse(SaveHelper.ReadFirstLine(Constants.RegisterFile), out int v); return $"{v}/30"; }
                case "register_100": { int.TryParse(SaveHelper.ReadFirstLine(Constants.RegisterFile), out int v); return $"{v}/100"; }
                case "cook_10": { int v = MarkerManager.GetInt("cnt_cook", 0); return $"{v}/10"; }
                case "garden_10": { int v = MarkerManager.GetInt("cnt_harvest", 0); return $"{v}/10"; }
                case "joke_10": { int v = MarkerManager.GetInt("cnt_joke", 0); return $"{v}/10"; }
                case "spend_10": { int v = MarkerManager.GetInt("cnt_scene_spend", 0); return $"{v}/10"; }
                case "date_5": { int v = MarkerManager.GetInt("cnt_date", 0); return $"{v}/5"; }
                case "date_10": { int v = MarkerManager.GetInt("cnt_date", 0); return $"{v}/10"; }
                case "gift_10": { int v = MarkerManager.GetInt("cnt_gift", 0); return $"{v}/10"; }
                case "pet_50": { int v = MarkerManager.GetInt("cnt_pet", 0); return $"{v}/50"; }
                case "hug_50": { int v = MarkerManager.GetInt("cnt_hug", 0); return $"{v}/50"; }
                case "jealous_5": { int v = MarkerManager.GetInt("cnt_jealous", 0); return $"{v}/5"; }
                case "anniversary_4": { int v = MarkerManager.GetInt("cnt_anniversary", 0); return $"{v}/4"; }
                case "diary_20": { int v = MarkerManager.GetInt("cnt_diary", 0); return $"{v}/20"; }
                // Uses the cnt_catch counter against a target of 20.
                case "catch_use": { int v = MarkerManager.GetInt("cnt_catch", 0); return $"{v}/20"; }
                case "exp_5": { int v = MarkerManager.GetInt("exp_count", 0); return $"{v}/5"; }
                case "acc_5": { int o = CountOwnedAccessories(); return $"{o}/5"; }
                case "acc_all": { int o = CountOwnedAccessories(); return $"{o}/8"; }
                // Counts two independent markers, so setting only the expression gives 1/2.
                case "avatar_full": { int c=0; if(MarkerManager.Has("avatar_expr"))c++; if(MarkerManager.Has("avatar_color"))c++; return $"{c}/2"; }
                // The level defaults to 1 when no marker exists, so a fresh game shows 1/3 rather
                // than 0/3.
                case "nekoshop_lv3": { int lv = MarkerManager.GetInt("nekoshop_lv",1); return $"{lv}/3"; }
                case "nekoshop_lv5": { int lv = MarkerManager.GetInt("nekoshop_lv",1); return $"{lv}/5"; }
                case "nekoshop_earn": { int e = MarkerManager.GetInt("nekoshop_earn",0); return $"{e}/500"; }
                // Each of the three sports counts once it has a sports_played_ marker, however
                // often it was played.
                case "sport_all": { int s=0; string[] sk={"race","jump","catch"}; foreach(string k in sk) if(MarkerManager.Has("sports_played_"+k))s++; return $"{s}/3"; }
                case "new_places_all": { int s=0; string[] pl={"forest","snowmountain","castle","nightmarket"}; foreach(string q in pl) if(MarkerManager.Has("visited_"+q))s++; return $"{s}/4"; }
                case "personality_all": { int s=0; string[] ps={"tsundere","gentle","lively","lazy","clingy","aloof"}; foreach(string q in ps) if(MarkerManager.Has("personality_set_"+q))s++; return $"{s}/6"; }
                case "tone_all": { int s=0; string[] ts={"genki","darui","sweet","cool","soft","tsun"}; foreach(string q in ts) if(MarkerManager.Has("speech_tone_tried_"+q))s++; return $"{s}/6"; }
                // A skill counts when its level is at least 5, and unset levels default to 1.
                // skill_max1 and skill_max5 share this count, so two maxed skills show 2/1 and
                // 2/5.
                case "skill_max1": { int s=0; string[] sk={"charm","sport","cook","sense","luck"}; foreach(string k in sk) if(MarkerManager.GetInt("sk_lv_"+k,1)>=5)s++; return $"{s}/1"; }
                case "skill_max5": { int s=0; string[] sk={"charm","sport","cook","sense","luck"}; foreach(string k in sk) if(MarkerManager.GetInt("sk_lv_"+k,1)>=5)s++; return $"{s}/5"; }
                // Each of the four listed expedition keys counts once its exp_done_ marker exists.
                case "exp_all": { int s=0; string[] ex={"hill","sea","forest","snow"}; foreach(string e in ex) if(MarkerManager.Has("exp_done_"+e))s++; return $"{s}/4"; }
                default: return null;
            }
        }

        /// <summary>
        /// Prints the whole catalogue grouped by category, in the fixed order of cats. That array
        /// holds all eight values GetCategory can return, so each entry appears exactly once, in
        /// registration order within its group. A summary of unlocked versus total follows.
        /// </summary>
        public void DisplayAll()
        {
            ConsoleHelper.DrawBox(LocManager.Get("ach_title"),Constants.HighlightColor);
            ConsoleHelper.WriteLine();

            string[] cats = { "affection", "collection", "game", "travel", "behavior", "milestone", "content", "hidden" };
            int unlockedCount = 0;

            foreach (string cat in cats)
            {
                // Headers are printed lazily, so a category with no entries produces neither a
                // header nor a trailing blank line.
                bool hasHeader = false;
                foreach (Achievement ach in _achievements)
                {
                    if (ach.Category != cat) continue;
                    if (!hasHeader)
                    {
                        ConsoleHelper.WriteColoredLine($"  {LocManager.Get("ach_cat_" + cat)}", System.ConsoleColor.Cyan);
                        ConsoleHelper.DrawSeparator('-', 36, System.ConsoleColor.DarkGray);
                        hasHeader = true;
                    }

                    // Unlocked entries show name, date and description. Locked hidden ones reveal
                    // nothing. Other locked entries show the description, with progress when
                    // GetProgress has a counter for them.
                    if (ach.Unlocked)
                    {
                        // Counted during this same pass rather than through UnlockedCount. Both
                        // visit every entry once, so they agree.
                        unlockedCount++;
                        ConsoleHelper.WriteColored($"  {ach.Emoji} {ach.Name}", Constants.SuccessColor);
                        ConsoleHelper.WriteColoredLine($" ✓ {ach.UnlockedAt:yyyy-MM-dd}", Constants.SystemColor);
                        ConsoleHelper.WriteColoredLine($"    {ach.Description}", Constants.SystemColor);
                    }
                    else if (ach.Hidden)
                    {
                        ConsoleHelper.WriteColoredLine($"  [?] ???", System.ConsoleColor.DarkGray);
                    }
                    else
                    {
                        string prog = GetProgress(ach.Id);
                        if (prog != null)
                            ConsoleHelper.WriteColoredLine($"  [ ] {ach.Description} ({prog})", System.ConsoleColor.DarkGray);
                        else
                            ConsoleHelper.WriteColoredLine($"  [ ] ??? — {ach.Description}", System.ConsoleColor.DarkGray);
                    }
                }
                if (hasHeader) ConsoleHelper.WriteLine();
            }

            ConsoleHelper.WriteLine();
            // The ach_progress text is formatted with the unlocked count and the full catalogue
            // size.
            ConsoleHelper.WriteColored(LocManager.Get("ach_progress", unlockedCount, _achievements.Count),Constants.HighlightColor);
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// Unlocks every registration tier reached, and Unlock treats tiers already owned as
        /// no-ops. With totalDays 40, register_30 and then register_7 are attempted, but
        /// register_100 is not.
        /// </summary>
        public void CheckRegisterAchievements(int totalDays)
        {
            if (totalDays >= 100) Unlock("register_100");
            if (totalDays >= 30) Unlock("register_30");
            if (totalDays >= 7) Unlock("register_7");
        }

        /// <summary>
        /// Same tiered pattern for affection. The top tier is tied to Constants.MaxAffection rather
        /// than a literal, and the rest run from 500 down to 50.
        /// </summary>
        public void CheckAffectionAchievements(int value)
        {
            if (value >= Constants.MaxAffection) Unlock("affection_999");
            if (value >= 500) Unlock("affection_500");
            if (value >= 200) Unlock("affection_200");
            if (value >= 100) Unlock("affection_100");
            if (value >= 50) Unlock("affection_50");
        }

        /// <summary>
        /// quantities holds one count per item. collector needs every count to be at least 5,
        /// collector_plus needs every count to be at least 10, and rich looks only at the first
        /// element. For [10, 12, 7], all5 is true and all10 is false, so only collector unlocks;
        /// rich does not, since 10 is below 50.
        /// </summary>
        public void CheckItemAchievements(int[] quantities)
        {
            // Null or empty input returns early, which also guards the quantities[0] read below.
            if (quantities == null || quantities.Length < 1) return;
            bool all5 = true;
            bool all10 = true;
            foreach (int q in quantities)
            {
                if (q < 5) all5 = false;
                if (q < 10) all10 = false;
            }
            if (all10) Unlock("collector_plus");
            if (all5) Unlock("collector");
            if (quantities[0] >= 50) Unlock("rich");
        }

        /// <summary>
        /// A total of 6000 unlocks both coin tiers, while 1500 unlocks only coin_1000.
        /// </summary>
        public void CheckCoinAchievements(int coins)
        {
            if (coins >= 5000) Unlock("coin_5000");
            if (coins >= 1000) Unlock("coin_1000");
        }

        /// <summary>
        /// Unlocks each speed tier whose affection threshold was reached within its day limit, and
        /// returns the id of the last tier this call newly unlocked, or null. With affection 120 on
        /// day 5, speed_50 fails its limit of 3 days and speed_100 passes, so the result is
        /// speed_100. On day 2 with 250 affection on a fresh save, three tiers unlock and speed_200
        /// is returned.
        /// </summary>
        public string CheckSpeedMilestones(int affection, int day)
        {
            // Day values below 1 are rejected before any tier is tried.
            if (day < 1) return null;
            string result = null;
            // result is only replaced when Unlock returns true, so tiers the player already owns
            // are not reported again.
            if (day <= 3 && affection >= 50) { if(Unlock("speed_50")) result="speed_50"; }
            if (day <= 7 && affection >= 100) { if(Unlock("speed_100")) result="speed_100"; }
            if (day <= 10 && affection >= 200) { if(Unlock("speed_200")) result="speed_200"; }
            if (day <= 20 && affection >= 500) { if(Unlock("speed_500")) result="speed_500"; }
            return result;
        }

        /// <summary>
        /// Unlocks every count milestone reached, from 5 up to 170 unlocked achievements. The count
        /// is taken once, before any of these unlocks, so meta achievements unlocked here are not
        /// counted until the next non-meta unlock triggers another check. Example: with 4 unlocked,
        /// a fifth non-meta unlock gives a count of 5, which unlocks ach_5 and brings the total to
        /// 6.
        /// </summary>
        private void CheckMetaAchievements()
        {
            int count = UnlockedCount;
            if (count >= 5) Unlock("ach_5");
            if (count >= 10) Unlock("ach_10");
            if (count >= 20) Unlock("ach_20");
            if (count >= 30) Unlock("ach_30");
            if (count >= 40) Unlock("ach_40");
            if (count >= 50) Unlock("ach_50");
            if (count >= 60) Unlock("ach_60");
            if (count >= 70) Unlock("ach_70");
            if (count >= 80) Unlock("ach_80");
            if (count >= 90) Unlock("ach_90");
            if (count >= 100) Unlock("ach_100");
            if (count >= 110) Unlock("ach_110");
            if (count >= 120) Unlock("ach_120");
            if (count >= 130) Unlock("ach_130");
            if (count >= 140) Unlock("ach_140");
            if (count >= 150) Unlock("ach_150");
            if (count >= 160) Unlock("ach_160");
            if (count >= 170) Unlock("ach_170");
        }

        /// <summary>
        /// Counted afresh on each read by scanning the whole list. Meta and hidden entries are
        /// included.
        /// </summary>
        public int UnlockedCount
        {
            get
            {
                int count = 0;
                foreach (var ach in _achievements)
                    if (ach.Unlocked) count++;
                return count;
            }
        }

        /// <summary>
        /// Size of the full catalogue, hidden entries included. It is fixed after construction,
        /// since only InitializeAchievements adds entries.
        /// </summary>
        public int TotalCount => _achievements.Count;
    }
}
