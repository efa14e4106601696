/*
 * Runs a five-floor adventure whose progress lives in the "adv_floor" marker, so one run spans
 * several calls. Start checks action points and energy, records the action cost, sets floor 1 and
 * plays it; Next resumes from the stored floor. PlayFloor charges energy, counts the floor and, on
 * floors 1 to 4, plays one random encounter and advances the floor. On floor 5 it plays the boss
 * instead, which sets the floor back to 0 and ends the run. Encounters change coins, items or
 * energy, and some call MaybeDiscover, which grants the next unfound discovery marker in order.
 */
using System;

namespace 猫娘
{
    public static class AdventureSystem
    {
        const int MaxFloor = 5;
        static readonly Random _rand = new Random();
        /// <summary>
        /// Order matters: MaybeDiscover grants these front to back, and entry i is shown with the
        /// name key "adventure_discover_name_" + (i + 1).
        /// </summary>
        static readonly string[] Discoveries = { "adv_discover_1", "adv_discover_2", "adv_discover_3", "adv_discover_4", "adv_discover_5" };

        /// <summary>
        /// 0, the default, means no run is in progress; 1 to MaxFloor is the floor the next
        /// PlayFloor call will play.
        /// </summary>
        static int Floor
        {
            get { return MarkerManager.GetInt("adv_floor", 0); }
            set { MarkerManager.Set("adv_floor", value.ToString()); }
        }

        public static void Start()
        {
            // A null days object counts as zero available actions, so the run does not start and
            // the non-null use of days below is never reached.
            if ((Program.days?.get_available_action() ?? 0) < 2)
            {
                ConsoleHelper.WriteCat(LocManager.Get("adventure_no_action"));
                ConsoleHelper.WriteLine();
                return;
            }
            // This entry check only reads energy; the 10 per floor is charged in PlayFloor.
            if (MarkerManager.GetInt("need_energy", 100) < 30)
            {
                ConsoleHelper.WriteCat(LocManager.Get("adventure_no_energy"));
                ConsoleHelper.WriteLine();
                return;
            }
            // The action cost is recorded and saved before any floor is played, so it stands even
            // if the first floor stops for lack of energy.
            Program.days.change_action(2);
            Program.days.save();
            Floor = 1;

            ConsoleHelper.DrawBox(LocManager.Get("adventure_title"), ConsoleColor.Magenta);
            ConsoleHelper.WriteLine();
            foreach (string line in LocManager.GetList("adventure_intro"))
            {
                ConsoleHelper.WriteCat(line.Replace("{0}", Program.name));
                ConsoleHelper.WriteLine();
                ConsoleHelper.Sleep(350);
            }
            ConsoleHelper.WriteLine();
            Program.achievements?.Unlock("adv_first");
            PlayFloor();
        }

        public static void Next()
        {
            // A stored floor below 1 means the last run ended at the boss or none was started, so
            // Start runs again with its action and energy checks.
            if (Floor < 1) { Start(); return; }
            PlayFloor();
        }

        static void PlayFloor()
        {
            int floor = Floor;
            // Returning here leaves Floor unchanged, so a later Next retries the same floor once
            // energy allows.
            if (MarkerManager.GetInt("need_energy", 100) < 10)
            {
                ConsoleHelper.WriteCat(LocManager.Get("adventure_no_energy"));
                ConsoleHelper.WriteLine();
                return;
            }
            Program.ConsumeEnergy(10);

            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine(LocManager.Get("adventure_floor", floor, MaxFloor), Constants.HighlightColor);
            ConsoleHelper.WriteLine();

            // This counter totals floors played across every run, boss floors included, and keeps
            // unlocking "adv_10" on each floor from the tenth onward.
            int floorCount = MarkerManager.GetInt("cnt_adv", 0) + 1;
            MarkerManager.Set("cnt_adv", floorCount.ToString());
            if (floorCount >= 10) Program.achievements?.Unlock("adv_10");

            // The early return skips the floor increment below, because PlayBoss has already reset
            // Floor to 0.
            if (floor >= MaxFloor)
            {
                PlayBoss();
                return;
            }

            // Next(4) yields 0 to 3, giving each encounter a one-in-four chance.
            switch (_rand.Next(4))
            {
                case 0: PlayTreasure(); break;
                case 1: PlayEvent(); break;
                case 2: PlayBattle(); break;
                default: PlayTrap(); break;
            }

            Floor = floor + 1;
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine(LocManager.Get("adventure_next_hint"), ConsoleColor.DarkGray);
            ConsoleHelper.WriteLine();
        }

        static void PlayTreasure()
        {
            string[] lines = LocManager.GetList("adventure_treasure_lines");
            ConsoleHelper.WriteCat(lines[_rand.Next(lines.Length)].Replace("{0}", Program.name));
            ConsoleHelper.WriteLine();

            int roll = _rand.Next(100);
            // The perk bonus moves both thresholds up by 15. Example: a roll of 30 is an item
            // without the bonus (30 < 60) but coins with it (30 < 40).
            int bonus = SkillTree.HasPerk("luck", 4) ? 15 : 0;
            if (roll < 25 + bonus)
            {
                // Next(20, 51) excludes 51, so the base is 20 to 50 coins, or 25 to 55 with the
                // other perk.
                int coin = _rand.Next(20, 51) + (SkillTree.HasPerk("luck", 2) ? 5 : 0);
                ShopManager.AddCoins(coin);
                ConsoleHelper.WriteSuccess(LocManager.Get("adventure_treasure_coin", coin));
                ConsoleHelper.WriteLine();
            }
            else if (roll < 60 + bonus)
            {
                Program.item?.randomgetitem(1);
                Program.item?.saveitemquantity();
            }
            else
            {
                ConsoleHelper.WriteColoredLine(LocManager.Get("adventure_treasure_empty"), ConsoleColor.DarkGray);
                ConsoleHelper.WriteLine();
            }
            MaybeDiscover(20);
            // Counted on every treasure encounter, including empty ones.
            CountTreasure();
        }

        static void PlayEvent()
        {
            string[] lines = LocManager.GetList("adventure_event_lines");
            ConsoleHelper.WriteCat(lines[_rand.Next(lines.Length)].Replace("{0}", Program.name));
            ConsoleHelper.WriteLine();

            int outcome = _rand.Next(3);
            if (outcome == 0)
            {
                ShopManager.AddCoins(_rand.Next(10, 26));
                ConsoleHelper.WriteSuccess(LocManager.Get("adventure_event_good"));
                ConsoleHelper.WriteLine();
            }
            else if (outcome == 1)
            {
                Program.item?.randomgetitem(1);
                Program.item?.saveitemquantity();
            }
            else
            {
                // Next(5, 16) gives a loss of 5 to 15, applied by writing the reduced total back
                // through SetCoins.
                int loss = _rand.Next(5, 16);
                ShopManager.SetCoins(ShopManager.GetCoins() - loss);
                ConsoleHelper.WriteError(LocManager.Get("adventure_event_bad", loss));
                ConsoleHelper.WriteLine();
            }
            MaybeDiscover(15);
        }

        static void PlayBattle()
        {
            string[] lines = LocManager.GetList("adventure_battle_lines");
            ConsoleHelper.WriteCat(lines[_rand.Next(lines.Length)].Replace("{0}", Program.name));
            ConsoleHelper.WriteLine();
            ConsoleHelper.Sleep(400);

            // A win gives 15 to 35 coins and a 15% discovery chance; a loss costs 5 to 15 coins
            // and gives no discovery.
            int winRate = Program.IsDoubleAffection() ? 75 : 55;
            if (_rand.Next(100) < winRate)
            {
                int coin = _rand.Next(15, 36);
                ShopManager.AddCoins(coin);
                ConsoleHelper.WriteSuccess(LocManager.Get("adventure_battle_win", coin));
                ConsoleHelper.WriteLine();
                MaybeDiscover(15);
            }
            else
            {
                int loss = _rand.Next(5, 16);
                ShopManager.SetCoins(ShopManager.GetCoins() - loss);
                ConsoleHelper.WriteError(LocManager.Get("adventure_battle_lose", loss));
                ConsoleHelper.WriteLine();
            }
        }

        static void PlayTrap()
        {
            string[] lines = LocManager.GetList("adventure_trap_lines");
            ConsoleHelper.WriteCat(lines[_rand.Next(lines.Length)].Replace("{0}", Program.name));
            ConsoleHelper.WriteLine();

            // Three outcomes, one in three each: lose 10 to 30 coins, pay a further 10 energy on
            // top of the floor's cost, or nothing. Traps never trigger a discovery.
            int outcome = _rand.Next(3);
            if (outcome == 0)
            {
                int loss = _rand.Next(10, 31);
                ShopManager.SetCoins(ShopManager.GetCoins() - loss);
                ConsoleHelper.WriteError(LocManager.Get("adventure_trap_coin", loss));
                ConsoleHelper.WriteLine();
            }
            else if (outcome == 1)
            {
                Program.ConsumeEnergy(10);
                ConsoleHelper.WriteError(LocManager.Get("adventure_trap_energy"));
                ConsoleHelper.WriteLine();
            }
            else
            {
                ConsoleHelper.WriteColoredLine(LocManager.Get("adventure_trap_none"), ConsoleColor.DarkGray);
                ConsoleHelper.WriteLine();
            }
        }

        static void PlayBoss()
        {
            ConsoleHelper.WriteColoredLine(LocManager.Get("adventure_boss_title"), ConsoleColor.Magenta);
            ConsoleHelper.WriteLine();
            foreach (string line in LocManager.GetList("adventure_boss_lines"))
            {
                ConsoleHelper.WriteCat(line.Replace("{0}", Program.name));
                ConsoleHelper.WriteLine();
                ConsoleHelper.Sleep(400);
            }
            ConsoleHelper.WriteLine();

            // The fight is best of three independent 55% rolls, won with two or more: 3 × 0.55² ×
            // 0.45 + 0.55³ ≈ 0.575.
            int wins = 0;
            for (int i = 0; i < 3; i++)
                if (_rand.Next(100) < 55) wins++;

            if (wins >= 2)
            {
                int reward = _rand.Next(80, 151);
                ShopManager.AddCoins(reward);
                Program.item?.randomgetitem(2);
                Program.item?.saveitemquantity();
                ConsoleHelper.WriteSuccess(LocManager.Get("adventure_boss_win", reward));
                ConsoleHelper.WriteLine();
                Program.achievements?.Unlock("adv_clear");
                // A chance of 100 always passes the roll, so a win grants the next unfound
                // discovery if any remain.
                MaybeDiscover(100);
                PhotoAlbum.Snap("adventure_clear");
            }
            else
            {
                ConsoleHelper.WriteError(LocManager.Get("adventure_boss_lose"));
                ConsoleHelper.WriteLine();
            }
            // Runs on both win and loss, so the next Next call goes through Start again.
            Floor = 0;
            ConsoleHelper.WriteLine();
        }

        static void MaybeDiscover(int chance)
        {
            // Next(100) yields 0 to 99, so a chance of 20 passes on 20 of the 100 values.
            if (_rand.Next(100) >= chance) return;
            // Only the first missing marker is granted per call; once all five exist, nothing is
            // shown.
            for (int i = 0; i < Discoveries.Length; i++)
            {
                if (!MarkerManager.Has(Discoveries[i]))
                {
                    MarkerManager.Set(Discoveries[i], "1");
                    ConsoleHelper.WriteSuccess(LocManager.Get("adventure_discover",
                        LocManager.Get("adventure_discover_name_" + (i + 1))));
                    ConsoleHelper.WriteLine();
                    CheckAllDiscover();
                    return;
                }
            }
        }

        /// <summary>
        /// Called only right after a new discovery, so "adv_all" and the completion check fire when
        /// the last one is found.
        /// </summary>
        static void CheckAllDiscover()
        {
            foreach (string d in Discoveries)
                if (!MarkerManager.Has(d)) return;
            Program.achievements?.Unlock("adv_all");
            CollectionSystem.CheckCompletionRewards();
        }

        static void CountTreasure()
        {
            int count = MarkerManager.GetInt("cnt_treasure", 0) + 1;
            MarkerManager.Set("cnt_treasure", count.ToString());
            // Counts across all runs, so the threshold of 20 can be reached over many adventures.
            if (count >= 20) Program.achievements?.Unlock("adv_treasure");
        }
    }
}
