/*
 * Runs nine small console mini-games and pays out their rewards. start picks one game at random,
 * weighting each game by its in-memory play count plus one, runs it, and then hands it to
 * MarkGamePlayed. MarkGamePlayed logs the play to MemorySystem and markers, and unlocks an
 * achievement once all nine markers exist. Each game reads typed lines through Ui and prints
 * localized text through LocManager. When a game finishes it changes affection through the shared
 * haogan object, adds coins through ShopManager (doubled on a lucky day), and may roll item drops
 * or give items. RecordWin and the _won flag pass a win on to the win counter and to the memory
 * entry written afterwards. Until initialization runs, messages use the literal defaults in the
 * static name fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
namespace 猫娘
{
    /// <summary>
    /// Holds two kinds of state. The play counts and the two names are static fields shared by
    /// every instance. The haogan and days fields and the _won flag belong to each instance.
    /// </summary>
    public class games
    {
        /// <summary>
        /// Copied from Program when the instance is built. Most games change affection through this
        /// reference. RockPaperScissors and DiceGame read affection through Program.haogan, and
        /// FishingGame writes through Program.haogan.
        /// </summary>
        haogan haogan = Program.haogan;
        Days days = Program.days;
        /// <summary>
        /// Sets the static master and name used in almost every game message. Because both fields
        /// are static, one call affects all instances.
        /// </summary>
        public void initialization()
        {
            // Each setting loads only if its file exists. Otherwise the language's default stays.
            master = LocManager.Get("default_master");
            name = LocManager.Get("default_name");
            if (SaveHelper.FileExists(Constants.CallFile))
            {
                // A file that exists but is empty yields an empty string, not the default, because
                // Trim returns an empty string and ?? replaces only null.
                master = SaveHelper.ReadAllText(Constants.CallFile)?.Trim() ?? LocManager.Get("default_master");
            }
            if (SaveHelper.FileExists(Constants.NameFile))
            {
                name = SaveHelper.ReadAllText(Constants.NameFile)?.Trim() ?? LocManager.Get("default_name");
            }
        }
        private static string name = "猫娘";
        private static string master = "主人";
        /// <summary>
        /// Holds one counter per game, indexed by game number minus one. It is static and kept only
        /// in memory here, so all instances share it and it starts at zero each run.
        /// </summary>
        private static int[] _gamePlayCount = new int[9];
        /// <summary>
        /// Set true by RecordWin and by a won Rock-Paper-Scissors match. MarkGamePlayed reads it
        /// after each game returns and tells MemorySystem the outcome.
        /// </summary>
        private bool _won;
        /// <summary>
        /// Plays exactly one game per call. It picks a game by weight, counts the play, dispatches
        /// on the game number, and then calls MarkGamePlayed. MarkGamePlayed runs whether the game
        /// ended in a win, a loss or the exit word. Games 1 and 2 share GuessGame: game 1 is the
        /// box version labelled with the first memory item, and game 2 is the number version. Both
        /// use the range 1 to 10.
        /// </summary>
        public void start()
        {
            Random rnd = new Random();

            int selected = PickWeightedGame(rnd);
            // The count rises before the game runs, so a game exited at once still raises its
            // weight for later picks.
            _gamePlayCount[selected - 1]++;

            switch (selected)
            {
                case 1:
                    GuessGame(LocManager.Get("mem_item_0"), 10, false);
                    MarkGamePlayed(1);
                    break;
                case 2:
                    GuessGame(LocManager.Get("game_guess_number_item"), 10, true);
                    MarkGamePlayed(2);
                    break;
                case 3:
                    RockPaperScissors();
                    MarkGamePlayed(3);
                    break;
                case 4:
                    MemoryGame();
                    MarkGamePlayed(4);
                    break;
                case 5:
                    SlotMachine();
                    MarkGamePlayed(5);
                    break;
                case 6:
                    ReactionGame();
                    MarkGamePlayed(6);
                    break;
                case 7:
                    DiceGame();
                    MarkGamePlayed(7);
                    break;
                case 8:
                    MathGame();
                    MarkGamePlayed(8);
                    break;
                case 9:
                    FishingGame();
                    MarkGamePlayed(9);
                    break;
            }
        }

        /// <summary>
        /// Weights each game by its play count plus one. The plus one keeps never-played games
        /// possible, and games played more often come up more often. Example: all counts are zero
        /// except game 3 at 2, giving weights 1, 1, 3, 1 and so on, with a total of 11. A roll of 0
        /// gives game 1, a roll of 1 gives game 2, and rolls 2 to 4 give game 3.
        /// </summary>
        private int PickWeightedGame(Random rnd)
        {
            int totalWeight = 0;
            for (int i = 0; i < 9; i++)
                totalWeight += _gamePlayCount[i] + 1;
            int roll = rnd.Next(totalWeight);
            for (int i = 0; i < 9; i++)
            {
                roll -= _gamePlayCount[i] + 1;
                if (roll < 0)
                    return i + 1;
            }
            return rnd.Next(1, 10);
        }

        /// <summary>
        /// Picks one secret from 1 to maxValue and allows five scored guesses. Text that is not a
        /// number, or a number outside 1..maxValue, prints a message and does not use up a guess. A
        /// hit pays affection and coins scaled by the guesses left. Five misses fall through to the
        /// consolation after the loop, and the exit word leaves with no reward at all.
        /// </summary>
        private void GuessGame(string itemName, int maxValue, bool isNumberGame)
        {
            Random rnd = new Random();
            int secret = rnd.Next(1, maxValue + 1);
            int remaining = 5;

            // The two hint strings differ only by mode. The box mode passes itemName into its clue
            // text.
            var hint = isNumberGame
                ? LocManager.Get("game_guess_number_clue")
                : LocManager.Get("game_guess_box_clue", itemName);
            ConsoleHelper.WriteCat(LocManager.Get("game_guess_prompt", master, maxValue, hint, master, remaining));
            ConsoleHelper.WriteLine();
            ConsoleHelper.Sleep(800);

            var hint2 = isNumberGame ? LocManager.Get("game_guess_number_hint2") : LocManager.Get("game_guess_box_hint2");
            ConsoleHelper.WriteCat(LocManager.Get("game_guess_prompt2", master, hint2));
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteSystem(LocManager.Get("game_exit_hint", LocManager.Get("game_exit")));
            ConsoleHelper.WriteLine();

            while (true)
            {
                // The ! adds no check. A null line fails both the exit comparison and
                // int.TryParse, so it is treated as not a number and the loop asks again.
                string input = Ui.ReadLine()!;

                if (input == LocManager.Get("game_exit"))
                {
                    ConsoleHelper.WriteCat(LocManager.Get("game_exit_msg", master));
                    ConsoleHelper.WriteLine();
                    return;
                }

                if (!int.TryParse(input, out int guess))
                {
                    ConsoleHelper.WriteCat(LocManager.Get("game_guess_notnum", master));
                    ConsoleHelper.WriteLine();
                    continue;
                }

                // The range checks come after parsing and before the comparison with secret. Zero
                // or a negative value gets its own message, and a value above maxValue uses the
                // mode's too-high text.
                if (guess > maxValue)
                {
                    ConsoleHelper.WriteCat(LocManager.Get(isNumberGame ? "game_guess_toobig" : "game_guess_box_high", master));
                    ConsoleHelper.WriteLine();
                    continue;
                }

                if (guess < 1)
                {
                    ConsoleHelper.WriteCat(LocManager.Get("game_guess_negative", master));
                    ConsoleHelper.WriteLine();
                    continue;
                }

                if (guess == secret)
                {
                    // remaining still counts the current guess here, because it drops only after a
                    // miss. A first-try win has remaining 5, which gives 1+5/2=3 affection,
                    // 3+10=13 coins and the perfect bonus. A win on the fifth guess has remaining
                    // 1, which gives 1 affection and 5 coins. Four or more left means the win came
                    // on guess one or two; two or three left means guess three or four.
                    int rewardHaogan = 1 + remaining / 2;
                    int rewardKan = 3 + remaining * 2;
                    string bonus = "";
                    if (remaining >= 4) bonus = LocManager.Get("game_guess_perfect");
                    else if (remaining >= 2) bonus = LocManager.Get("game_guess_fast");

                    ConsoleHelper.WriteSuccess(LocManager.Get("game_guess_win", master) + bonus);
                    ConsoleHelper.WriteLine();
                    haogan.change(rewardHaogan, true);
                    haogan.save();
                    RecordWin();
                    // The lucky-day check doubles only the coins. Affection was already applied
                    // above and is not doubled.
                    if (Program.IsLuckyDay())
                    {
                        rewardKan *= 2;
                        ConsoleHelper.WriteSuccess(LocManager.Get("fortune_lucky"));
                    }
                    ShopManager.AddCoins(rewardKan);
                    return;
                }
                remaining--;
                // The judge text is worked out before the out-of-guesses check. On the fifth miss
                // it is never shown, and the loop exits straight to the losing message.
                string judge = guess < secret
                    ? (isNumberGame ? LocManager.Get("game_guess_low") : LocManager.Get("game_guess_box_low"))
                    : (isNumberGame ? LocManager.Get("game_guess_high") : LocManager.Get("game_guess_box_high"));

                if (remaining <= 0)
                    break;

                ConsoleHelper.WriteCat(LocManager.Get("game_guess_hint", $"{judge}{master}", master, remaining));
                ConsoleHelper.WriteLine();
            }

            // Reached only after all 5 valid guesses miss. A loss still raises affection by 2 and
            // calls RollItemDrops.
            ConsoleHelper.WriteCat(LocManager.Get("game_guess_lose", master, secret));
            ConsoleHelper.WriteLine();
            haogan.change(2, true);
            haogan.save();
            Program.RollItemDrops();
        }

        /// <summary>
        /// Plays best of three: the loop runs until either side has two round wins. Draws and
        /// unrecognised choices add nothing. Input is matched to the choice names after lowering
        /// both sides with the invariant culture.
        /// </summary>
        private void RockPaperScissors()
        {
            Random rnd = new Random();
            ConsoleHelper.WriteCat(LocManager.Get("game_rps_title", master));
            ConsoleHelper.WriteLine();
            ConsoleHelper.Sleep(500);
            ConsoleHelper.WriteCat(LocManager.Get("game_rps_prompt"));
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteSystem(LocManager.Get("game_exit_hint", LocManager.Get("game_exit")));
            ConsoleHelper.WriteLine();

            int playerScore = 0, catScore = 0;
            // The order matters: index 0 is rock, 1 is scissors and 2 is paper. Each choice beats
            // the one after it, wrapping from paper back to rock. The result formula and the
            // deliberate-loss rule both rely on this order.
            string[] choices = [LocManager.Get("game_rps_rock"), LocManager.Get("game_rps_scissors"), LocManager.Get("game_rps_paper")];

            while (playerScore < 2 && catScore < 2)
            {
                ConsoleHelper.WriteColored(LocManager.Get("game_rps_you"), Constants.MasterColor);
                string? input = Ui.ReadLine();
                if (input == LocManager.Get("game_exit"))
                {
                    ConsoleHelper.WriteCat(LocManager.Get("game_quit_rps", master));
                    ConsoleHelper.WriteLine();
                    return;
                }

                int playerIndex = -1;
                string lower = input!.ToLowerInvariant();
                for (int i = 0; i < choices.Length; i++)
                {
                    if (lower == choices[i].ToLowerInvariant())
                    {
                        playerIndex = i;
                        break;
                    }
                }

                if (playerIndex == -1)
                {
                    ConsoleHelper.WriteCat(LocManager.Get("game_rps_invalid", master));
                    ConsoleHelper.WriteLine();
                    continue;
                }

                int catIndex;
                int haoganVal = Program.haogan.get();
                // (playerIndex + 1) % 3 is the choice the player's throw beats, so these branches
                // make the cat lose on purpose. At affection 80 or more both rolls can apply: 20%
                // plus 80% of 8% gives about 26.4% forced losses per round, on top of the ordinary
                // random third. From 50 to 79 the forced rate is 8%.
                if (haoganVal >= 80 && rnd.Next(100) < 20) catIndex = (playerIndex + 1) % 3;
                else if (haoganVal >= 50 && rnd.Next(100) < 8) catIndex = (playerIndex + 1) % 3;
                else catIndex = rnd.Next(0, 3);
                ConsoleHelper.WriteColored(LocManager.Get("game_rps_cat", name) + choices[catIndex], Constants.CatColor);
                ConsoleHelper.WriteLine();
                ConsoleHelper.Sleep(500);

                // A result of 0 is a draw, 1 means the cat's choice beats the player's, and 2
                // means the player's choice wins. Example: player rock 0 against cat paper 2 gives
                // (0-2+3)%3 = 1, a cat round. Player rock 0 against cat scissors 1 gives 2, a
                // player round.
                int result = ((playerIndex - catIndex) + 3) % 3;
                if (result == 0)
                {
                    ConsoleHelper.WriteSystem(LocManager.Get("game_rps_draw"));
                }
                else if (result == 1)
                {
                    ConsoleHelper.WriteCat(LocManager.Get("game_rps_round_lose", choices[catIndex], choices[playerIndex]));
                    catScore++;
                }
                else
                {
                    ConsoleHelper.WriteSuccess(LocManager.Get("game_rps_round_win", choices[playerIndex], choices[catIndex]));
                    playerScore++;
                }
                ConsoleHelper.WriteLine();
            }

            // A match win pays 3 affection, item drops, 8 coins (16 on a lucky day) and an
            // achievement. It sets _won directly instead of calling RecordWin, so this game does
            // not raise haogan.GameWins. Reaching the else branch means the cat won two rounds,
            // which pays 1 affection.
            if (playerScore >= 2)
            {
                ConsoleHelper.WriteSuccess(LocManager.Get("game_rps_win"));
                ConsoleHelper.WriteLine();
                haogan.change(3, true);
                haogan.save();
                Program.RollItemDrops();
                int rewardKan = 8;
                if (Program.IsLuckyDay()) rewardKan *= 2;
                ShopManager.AddCoins(rewardKan);
                Program.achievements?.Unlock("game_rps_win");
                _won = true;
            }
            else
            {
                ConsoleHelper.WriteCat(LocManager.Get("game_rps_lose"));
                ConsoleHelper.WriteLine();
                haogan.change(1, true);
                haogan.save();
            }
        }

        /// <summary>
        /// Runs up to six rounds, each with one more box than the last. A round is won by typing
        /// the number of the box that holds the phrase named in the hint, and any other input ends
        /// the game. A wrong answer pays 1 affection and item drops. The exit word pays that only
        /// after at least one cleared round. Clearing all six rounds pays the full prize.
        /// </summary>
        private void MemoryGame()
        {
            Random rnd = new Random();
            ConsoleHelper.WriteCat(LocManager.Get("game_mem_title", master));
            ConsoleHelper.WriteLine();
            ConsoleHelper.Sleep(600);
            ConsoleHelper.WriteCat(LocManager.Get("game_mem_distract"));
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteSystem(LocManager.Get("game_exit_hint", LocManager.Get("game_exit")));
            ConsoleHelper.WriteLine();
            ConsoleHelper.Sleep(400);

            string[] phrases = [LocManager.Get("mem_item_0"), LocManager.Get("mem_item_1"), LocManager.Get("mem_item_2"), LocManager.Get("mem_item_3"), LocManager.Get("mem_item_4"), LocManager.Get("mem_item_5"), LocManager.Get("mem_item_6"), LocManager.Get("mem_item_7")];

            // 假标题：猫娘会用不同语气重新讲同一件事
            string[][] decoys =
            [
                LocManager.GetList("mem_decoy_0"),  LocManager.GetList("mem_decoy_1"),  LocManager.GetList("mem_decoy_2"),  LocManager.GetList("mem_decoy_3"),
                LocManager.GetList("mem_decoy_4"),  LocManager.GetList("mem_decoy_5"),  LocManager.GetList("mem_decoy_6"),  LocManager.GetList("mem_decoy_7"),
            ];
            int level = 0;   // 当前关卡
            int maxLevel = 6; // 最多6关,4~9个箱子
            while (level < maxLevel)
            {
                level++;
                int boxCount = 3 + level;   // 第1关4个箱子，最后一关9个箱子
                // answerBox is 1-based like the box labels. answerIdx picks both the phrase and
                // the decoy list used for this round.
                int answerBox = rnd.Next(1, boxCount + 1);
                int answerIdx = rnd.Next(phrases.Length);
                string answer = phrases[answerIdx];

                // 高级模式：某些箱子放假标题（和答案同一事情但不同说法）
                string[] contents = new string[boxCount + 1];
                bool[] used = new bool[phrases.Length];
                HashSet<string> usedDecoys = new();
                for (int i = 1; i <= boxCount; i++)
                {
                    if (i == answerBox) { contents[i] = answer; used[answerIdx] = true; continue; }
                    // 第3关起，35%概率放假标题；真标题用完时也放假标题
                    bool noPhraseLeft = Enumerable.Range(0, phrases.Length).All(k => k == answerIdx || used[k]);
                    if (level >= 3 && (rnd.Next(100) < 35 || noPhraseLeft))
                    {
                        string decoy;
                        int tries = 0;
                        // Makes up to ten draws to avoid a decoy already used this round. After
                        // ten, a repeat is accepted, so a short decoy list cannot stall the loop.
                        // The question mark added below is the only on-screen difference between a
                        // decoy and a real phrase.
                        do { decoy = decoys[answerIdx][rnd.Next(decoys[answerIdx].Length)]; tries++; }
                        while (usedDecoys.Contains(decoy) && tries < 10);
                        usedDecoys.Add(decoy);
                        contents[i] = decoy + "?"; // 假标题加问号
                    }
                    else
                    {
                        int idx; do { idx = rnd.Next(phrases.Length); }
                        while (idx == answerIdx || used[idx]);
                        used[idx] = true;
                        contents[i] = phrases[idx];
                    }
                }

                ConsoleHelper.WriteSystem(LocManager.Get("game_mem_level", level, maxLevel, boxCount));
                ConsoleHelper.WriteColored(LocManager.Get("game_mem_hint_box", answer), ConsoleColor.Green);
                ConsoleHelper.WriteLine();
                ConsoleHelper.WriteCat(LocManager.Get("game_mem_look"));
                ConsoleHelper.Sleep(300);

                for (int i = 1; i <= boxCount; i++)
                {
                    // The answer box is printed in green and every other box in dark gray,
                    // matching the green hint line above, so the colour marks the right box.
                    if (i == answerBox)
                        ConsoleHelper.WriteColored($"  [{i}] {contents[i]}", ConsoleColor.Green);
                    else
                        ConsoleHelper.WriteColored($"  [{i}] {contents[i]}", ConsoleColor.DarkGray);
                    ConsoleHelper.WriteLine();
                    // The per-box delay shrinks with level, from 140 ms at round 1 to 90 ms at
                    // round 6. The viewing pause below shrinks from 2200 ms to 700 ms.
                    ConsoleHelper.Sleep(150 - level * 10);
                }

                ConsoleHelper.Sleep(2500 - level * 300);

                // 高级模式：提示箱子被对调
                if (level >= 5)
                {
                    // From round 5 only this message is printed. answerBox and contents are left
                    // unchanged, so the layout shown is still the one the question asks about.
                    ConsoleHelper.WriteCat(LocManager.Get("game_mem_swap"));
                    ConsoleHelper.WriteLine();
                    ConsoleHelper.Sleep(400);
                }

                // Clearing the screen hides the boxes before the question is asked. Without it the
                // answer would stay visible.
                Ui.Clear();

                ConsoleHelper.WriteCat(LocManager.Get("game_mem_ask", answer));
                ConsoleHelper.WriteLine();
                string? input = Ui.ReadLine();
                if (input == LocManager.Get("game_exit"))
                {
                    // level - 1 is the number of rounds cleared, because the current round was not
                    // answered.
                    ConsoleHelper.WriteCat(LocManager.Get("game_mem_exit_progress", master, level - 1, maxLevel));
                    ConsoleHelper.WriteLine();
                    if (level > 1) { haogan.change(1, true); haogan.save(); Program.RollItemDrops(); }
                    return;
                }

                // Input that is not a number fails TryParse and counts as a wrong box, which ends
                // the game.
                if (int.TryParse(input, out int guessBox) && guessBox == answerBox)
                {
                    ConsoleHelper.WriteSuccess(LocManager.Get("game_mem_win", answerBox, answer));
                    ConsoleHelper.WriteLine();
                    // Only the sixth round's win pays here. Earlier wins just pause and continue
                    // to the next, larger round.
                    if (level == maxLevel)
                    {
                        ConsoleHelper.WriteSuccess(LocManager.Get("game_mem_all", maxLevel, master));
                        ConsoleHelper.WriteLine();
                        haogan.change(4, true);
                        haogan.save();
                        RecordWin();
                        Program.achievements?.Unlock("memory_clear");
                        int rewardKan = 15; if (Program.IsLuckyDay()) rewardKan *= 2; ShopManager.AddCoins(rewardKan);
                        // 全通奖：随机一个物品
                        Program.item.randomgetitem(1);
                    }
                    ConsoleHelper.Sleep(500);
                }
                else
                {
                    ConsoleHelper.WriteCat(LocManager.Get("game_mem_lose", answerBox, answer));
                    ConsoleHelper.WriteLine();
                    // 显示部分其他箱子内容
                    ConsoleHelper.WriteSystem(LocManager.Get("game_mem_contents", string.Join(", ", contents.Where((_, idx) => idx > 0 && idx != answerBox && idx <= boxCount).Take(3)) + "..."));
                    ConsoleHelper.WriteLine();
                    ConsoleHelper.WriteCat(LocManager.Get("game_mem_progress", level - 1, maxLevel));
                    ConsoleHelper.WriteLine();
                    haogan.change(1, true);
                    haogan.save();
                    Program.RollItemDrops();
                    return;
                }
            }
        }

        /// <summary>
        /// Plays three spins of three reels. Winnings are summed in totalWin and paid once after
        /// the loop. Exiting between spins stops further spins but still pays what was already won.
        /// Affection rises by 1 however the game ends.
        /// </summary>
        private void SlotMachine()
        {
            Random rnd = new Random();
            // symbols needs at least six entries, one for each weight below.
            string[] symbols = LocManager.GetList("game_slot_symbols");
            int totalWin = 0;
            int spins = 3;

            ConsoleHelper.WriteCat(LocManager.Get("game_slot_title", master, spins));
            ConsoleHelper.WriteLine();
            ConsoleHelper.Sleep(600);
            ConsoleHelper.WriteCat(LocManager.Get("game_slot_rule"));
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteSystem(LocManager.Get("game_exit_hint", LocManager.Get("game_exit")));
            ConsoleHelper.WriteLine();

            for (int s = 1; s <= spins; s++)
            {
                ConsoleHelper.WriteColoredLine(LocManager.Get("game_slot_spin", s), ConsoleColor.Cyan);
                ConsoleHelper.Sleep(500);
                ConsoleHelper.WriteSystem(LocManager.Get("game_slot_spinning"));
                for (int i = 0; i < 3; i++) { ConsoleHelper.Sleep(300); ConsoleHelper.WriteColored(".", Constants.SystemColor); }
                ConsoleHelper.WriteLine();
                ConsoleHelper.Sleep(300);

                // The weights total 12. Symbol 0 lands on a reel with chance 3/12, symbol 1 with
                // 1/12, and each of the rest with 2/12. So three of symbol 1 comes up about once
                // in 1728 spins, and three of symbol 0 about once in 64.
                int[] weights = [3, 1, 2, 2, 2, 2]; // 猫娘权重更低=更少出现，鱼多
                int r1 = WeightedRandom(rnd, weights);
                int r2 = WeightedRandom(rnd, weights);
                int r3 = WeightedRandom(rnd, weights);

                ConsoleHelper.WriteColoredLine($"  {symbols[r1]} {symbols[r2]} {symbols[r3]}", ConsoleColor.Yellow);
                ConsoleHelper.WriteLine();
                ConsoleHelper.Sleep(400);

                // The triple case is tested first, so a triple never also pays as a pair. Three of
                // symbol 1 pays 50 coins, two items and a recorded win. Three of symbol 0 pays 25
                // coins and one item. Any other triple pays 20.
                if (r1 == r2 && r2 == r3)
                {
                    if (r1 == 1)
                    {
                        // 三连猫娘 = Jackpot！
                        ConsoleHelper.WriteSuccess($"  {LocManager.Get("game_slot_jackpot", master)}");
                        ConsoleHelper.WriteLine();
                        totalWin += 50;
                        Program.item.randomgetitem(2); // 2个随机物品
                        RecordWin();
                    }
                    else if (r1 == 0)
                    {
                        ConsoleHelper.WriteSuccess($"  {LocManager.Get("game_slot_triple_fish")}");
                        ConsoleHelper.WriteLine();
                        totalWin += 25;
                        Program.item.randomgetitem(1);
                    }
                    else
                    {
                        ConsoleHelper.WriteSuccess($"  {LocManager.Get("game_slot_triple", symbols[r1])}");
                        ConsoleHelper.WriteLine();
                        totalWin += 20;
                    }
                }
                else if (r1 == r2 || r2 == r3 || r1 == r3)
                {
                    // These checks look at all three reels, not only at the matching pair. Reels
                    // 2, 2, 1 pay the symbol-1 pair prize of 10, and reels 3, 3, 0 pay the
                    // symbol-0 pair prize of 5.
                    if (r1 == 1 || r2 == 1 || r3 == 1)
                    {
                        ConsoleHelper.WriteCat(LocManager.Get("game_slot_pair_cat"));
                        ConsoleHelper.WriteLine();
                        totalWin += 10;
                    }
                    else if (r1 == 0 || r2 == 0 || r3 == 0)
                    {
                        ConsoleHelper.WriteCat(LocManager.Get("game_slot_pair_fish"));
                        ConsoleHelper.WriteLine();
                        totalWin += 5;
                    }
                    else
                    {
                        // When there is a pair but r1 differs from r2, the pair must include r3
                        // (r1 == r3 or r2 == r3), so r3 is the matched symbol.
                        var matchedSymbol = r1 == r2 ? r1 : r3;
                        ConsoleHelper.WriteCat(LocManager.Get("game_slot_pair", symbols[matchedSymbol]));
                        ConsoleHelper.WriteLine();
                        totalWin += 3;
                    }
                }
                else
                {
                    ConsoleHelper.WriteCat(LocManager.Get("game_slot_miss", name));
                    ConsoleHelper.WriteLine();
                }

                if (s < spins)
                {
                    ConsoleHelper.WriteSystem(LocManager.Get("game_slot_continue"));
                    string? input = Ui.ReadLine();
                    if (input == LocManager.Get("game_exit"))
                    {
                        ConsoleHelper.WriteCat(LocManager.Get("game_slot_exit", master));
                        ConsoleHelper.WriteLine();
                        break;
                    }
                }
            }

            ConsoleHelper.DrawSeparator('-', 36, ConsoleColor.DarkGray);
            if (totalWin > 0)
            {
                // The doubling applies once to the summed prize, after all spins.
                if (Program.IsLuckyDay()) totalWin *= 2;
                ShopManager.AddCoins(totalWin);
                ConsoleHelper.WriteSuccess(LocManager.Get("game_slot_total", totalWin, master));
            }
            else { ConsoleHelper.WriteCat(LocManager.Get("game_slot_none")); }
            ConsoleHelper.WriteLine();
            haogan.change(1, true);
            haogan.save();
        }

        /// <summary>
        /// Runs three timed rounds. After a random wait of 1000 to 2999 ms the prompt is printed,
        /// and a stopwatch runs until the player's line is read. Each round's time maps to a score,
        /// and the sum becomes coins. The best time decides whether a win is recorded and the
        /// achievement unlocked. Exiting mid-game pays nothing.
        /// </summary>
        private void ReactionGame()
        {
            Random rnd = new Random();
            int rounds = 3;
            int totalScore = 0;
            // Starts at int.MaxValue so the first completed round always replaces it.
            int bestRound = int.MaxValue;

            ConsoleHelper.WriteCat(LocManager.Get("game_react_title", master));
            ConsoleHelper.WriteLine();
            ConsoleHelper.Sleep(600);
            ConsoleHelper.WriteCat(LocManager.Get("game_react_rounds", rounds));
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteSystem(LocManager.Get("game_exit_hint", LocManager.Get("game_exit")));
            ConsoleHelper.WriteLine();

            for (int r = 1; r <= rounds; r++)
            {
                ConsoleHelper.WriteColoredLine(LocManager.Get("game_react_round", r), ConsoleColor.Cyan);
                int delay = rnd.Next(1000, 3000);
                ConsoleHelper.WriteCat(LocManager.Get("game_react_ready"));
                ConsoleHelper.WriteLine();
                ConsoleHelper.Sleep(delay);

                ConsoleHelper.WriteColored(LocManager.Get("game_react_meow"), ConsoleColor.Yellow);
                var timer = Stopwatch.StartNew();
                // 等玩家按回车
                if (Ui.ReadLine() == LocManager.Get("game_exit"))
                {
                    // Shows the average score of the rounds done so far. Every finished round adds
                    // at least 1, so totalScore > 0 exactly when r - 1 is at least 1, which keeps
                    // the division away from zero. Exiting in round 1 shows a question mark
                    // instead.
                    ConsoleHelper.WriteCat(LocManager.Get("game_react_exit", master, totalScore > 0 ? (totalScore / (double)(r - 1)).ToString("F0") : "?"));
                    ConsoleHelper.WriteLine();
                    return;
                }
                timer.Stop();
                int ms = (int)timer.ElapsedMilliseconds;

                string grade;
                int roundScore;
                // The thresholds are checked from fastest up. Example: rounds of 250 ms, 450 ms
                // and 900 ms score 20 + 15 + 5 = 40 coins (80 on a lucky day), with a best time of
                // 250 ms.
                if (ms < 300) { grade = LocManager.Get("game_react_sss"); roundScore = 20; }
                else if (ms < 500) { grade = LocManager.Get("game_react_ss"); roundScore = 15; }
                else if (ms < 800) { grade = LocManager.Get("game_react_s"); roundScore = 10; }
                else if (ms < 1200) { grade = LocManager.Get("game_react_a"); roundScore = 5; }
                else if (ms < 2000) { grade = LocManager.Get("game_react_b"); roundScore = 3; }
                else { grade = LocManager.Get("game_react_c"); roundScore = 1; }

                ConsoleHelper.WriteSuccess(LocManager.Get("game_react_score", ms, grade));
                ConsoleHelper.WriteLine();
                totalScore += roundScore;
                if (ms < bestRound) bestRound = ms;
                ConsoleHelper.Sleep(500);
            }

            ConsoleHelper.DrawSeparator('-', 36, ConsoleColor.DarkGray);
            if (Program.IsLuckyDay()) totalScore *= 2;
            ShopManager.AddCoins(totalScore);
            ConsoleHelper.WriteSuccess(LocManager.Get("game_react_total", totalScore, bestRound));
            ConsoleHelper.WriteLine();
            haogan.change(2, true);
            haogan.save();
            // A best round under 500 ms records a win, and under 300 ms it also unlocks the
            // achievement. The 250 ms example above does both.
            if (bestRound < 500) { RecordWin(); }
            if (bestRound < 300) Program.achievements?.Unlock("reaction_king");
        }

        /// <summary>
        /// Draws a roll from 0 to total-1 and subtracts each weight in turn until the roll goes
        /// negative, so index i is chosen with chance weights[i]/total. With [3,1,2,2,2,2], rolls 0
        /// to 2 give 0, roll 3 gives 1, and rolls 4 and 5 give 2.
        /// </summary>
        private static int WeightedRandom(Random rnd, int[] weights)
        {
            int total = 0;
            for (int i = 0; i < weights.Length; i++) total += weights[i];
            int roll = rnd.Next(total);
            for (int i = 0; i < weights.Length; i++)
            {
                roll -= weights[i];
                if (roll < 0) return i;
            }
            return weights.Length - 1;
        }

        /// <summary>
        /// First side to two round wins takes the match. Each line the player enters rolls one die
        /// for each side; any line that is not the exit word counts, including an empty one. Equal
        /// dice are a draw and score nothing.
        /// </summary>
        private void DiceGame()
        {
            Random rnd = new Random();
            ConsoleHelper.WriteCat(LocManager.Get("game_dice_title", master));
            ConsoleHelper.WriteLine();
            ConsoleHelper.Sleep(500);
            ConsoleHelper.WriteCat(LocManager.Get("game_dice_enter"));
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteSystem(LocManager.Get("game_exit_hint", LocManager.Get("game_exit")));
            ConsoleHelper.WriteLine();

            int playerScore = 0, catScore = 0;
            // Read once per game, so an affection change during the match does not alter the cat's
            // odds until the next game.
            int haoganVal = Program.haogan.get();

            while (playerScore < 2 && catScore < 2)
            {
                string? input = Ui.ReadLine();
                if (input == LocManager.Get("game_exit"))
                {
                    ConsoleHelper.WriteCat(LocManager.Get("game_quit_rps", master));
                    ConsoleHelper.WriteLine();
                    return;
                }

                // 掷骰动画
                ConsoleHelper.WriteSystem(LocManager.Get("game_slot_spinning"));
                for (int i = 0; i < 3; i++) { ConsoleHelper.Sleep(200); ConsoleHelper.WriteColored(".", Constants.SystemColor); }
                ConsoleHelper.WriteLine();
                ConsoleHelper.Sleep(300);

                // 玩家骰子：纯随机 1-6
                int playerDice = rnd.Next(1, 7);
                // 好感度高时猫娘会故意掷小点数
                int catDice;
                // These branches make the cat roll below the player's die. At 80 or more this
                // happens in 15% plus 85% of 8% of rounds, about 21.8%. Math.Max keeps the die at
                // least 1, so a player roll of 1 still ties, and a player roll of 2 minus 2
                // becomes 1.
                if (haoganVal >= 80 && rnd.Next(100) < 15) catDice = Math.Max(1, playerDice - rnd.Next(1, 3));
                else if (haoganVal >= 50 && rnd.Next(100) < 8) catDice = Math.Max(1, playerDice - 1);
                else catDice = rnd.Next(1, 7);

                ConsoleHelper.WriteCat(LocManager.Get("game_dice_cat_roll", name, catDice));
                ConsoleHelper.WriteLine();
                ConsoleHelper.Sleep(300);
                ConsoleHelper.WriteColored(LocManager.Get("game_dice_you_roll", playerDice), Constants.MasterColor);
                ConsoleHelper.WriteLine();
                ConsoleHelper.Sleep(300);

                // The score line lists the cat's round wins first, then the player's.
                if (playerDice > catDice)
                {
                    ConsoleHelper.WriteSuccess(LocManager.Get("game_dice_win_round"));
                    ConsoleHelper.WriteLine();
                    playerScore++;
                }
                else if (catDice > playerDice)
                {
                    ConsoleHelper.WriteCat(LocManager.Get("game_dice_lose_round"));
                    ConsoleHelper.WriteLine();
                    catScore++;
                }
                else
                {
                    ConsoleHelper.WriteSystem(LocManager.Get("game_dice_draw"));
                    ConsoleHelper.WriteLine();
                }

                ConsoleHelper.WriteColored(LocManager.Get("game_dice_score", catScore, playerScore), ConsoleColor.Cyan);
                ConsoleHelper.WriteLine();
            }

            // A match win pays 3 affection, a recorded win, 8 coins (16 on a lucky day) and item
            // drops, and passes the dice-win counter key to CountAndAchieve. A loss pays 1
            // affection.
            if (playerScore >= 2)
            {
                ConsoleHelper.WriteSuccess(LocManager.Get("game_dice_win"));
                ConsoleHelper.WriteLine();
                haogan.change(3, true);
                haogan.save();
                RecordWin();
                int rewardKan = 8;
                if (Program.IsLuckyDay()) rewardKan *= 2;
                ShopManager.AddCoins(rewardKan);
                Program.RollItemDrops();
                Program.CountAndAchieve("cnt_dice_win", 3, "dice_win3");
            }
            else
            {
                ConsoleHelper.WriteCat(LocManager.Get("game_dice_lose"));
                ConsoleHelper.WriteLine();
                haogan.change(1, true);
                haogan.save();
            }
            ConsoleHelper.Sleep(500);
        }

        /// <summary>
        /// Asks five addition or subtraction questions. A wrong answer, or one that is not a
        /// number, is marked wrong, shows the right answer and moves on. Rewards are tiered by the
        /// number correct, and the exit word ends the game with no reward.
        /// </summary>
        private void MathGame()
        {
            Random rnd = new Random();
            ConsoleHelper.WriteCat(LocManager.Get("game_math_title", master));
            ConsoleHelper.WriteLine();
            ConsoleHelper.Sleep(500);
            ConsoleHelper.WriteSystem(LocManager.Get("game_exit_hint", LocManager.Get("game_exit")));
            ConsoleHelper.WriteLine();

            int correct = 0;
            int total = 5;

            for (int i = 1; i <= total; i++)
            {
                bool isAdd = rnd.Next(2) == 0;
                int a = rnd.Next(1, 21);
                // b is drawn from 1 to a, so a - b ranges from 0 to 19 and a + b from 2 to 40.
                int b = rnd.Next(1, a + 1); // 确保不为负
                int answer = isAdd ? a + b : a - b;
                string op = isAdd ? "+" : "-";

                ConsoleHelper.WriteColoredLine(LocManager.Get("game_math_question", i, a, op, b), ConsoleColor.Cyan);
                ConsoleHelper.WriteLine();
                string? input = Ui.ReadLine();
                if (input == LocManager.Get("game_exit"))
                {
                    ConsoleHelper.WriteCat(LocManager.Get("game_exit_msg", master)); ConsoleHelper.WriteLine();
                    return;
                }

                if (int.TryParse(input, out int guess) && guess == answer)
                {
                    ConsoleHelper.WriteSuccess(LocManager.Get("game_math_correct"));
                    ConsoleHelper.WriteLine();
                    correct++;
                }
                else
                {
                    ConsoleHelper.WriteCat(LocManager.Get("game_math_wrong", answer));
                    ConsoleHelper.WriteLine();
                }
            }

            ConsoleHelper.DrawSeparator('-', 36, ConsoleColor.DarkGray);
            ConsoleHelper.WriteSuccess(LocManager.Get("game_math_score", correct, total));
            ConsoleHelper.WriteLine();
            // Five correct pays 4 affection, a recorded win, 12 coins, an item and a counter
            // update. Three or four correct pays 2 affection and 5 coins, and only four also
            // records a win. Zero to two correct pays 1 affection.
            if (correct == total)
            {
                ConsoleHelper.WriteSuccess(LocManager.Get("game_math_perfect", master));
                ConsoleHelper.WriteLine();
                haogan.change(4, true);
                haogan.save();
                RecordWin();
                int rewardKan = 12;
                if (Program.IsLuckyDay()) rewardKan *= 2;
                ShopManager.AddCoins(rewardKan);
                Program.item.randomgetitem(1);
                Program.CountAndAchieve("cnt_math_perfect", 3, "math_perfect");
            }
            else if (correct >= 3)
            {
                ConsoleHelper.WriteCat(LocManager.Get("game_math_good", master));
                ConsoleHelper.WriteLine();
                haogan.change(2, true);
                haogan.save();
                int rewardKan = 5;
                if (Program.IsLuckyDay()) rewardKan *= 2;
                ShopManager.AddCoins(rewardKan);
                if (correct >= 4) RecordWin();
            }
            else
            {
                ConsoleHelper.WriteCat(LocManager.Get("game_math_ok"));
                ConsoleHelper.WriteLine();
                haogan.change(1, true);
                haogan.save();
            }
            ConsoleHelper.Sleep(500);
        }

        /// <summary>
        /// gameId runs from 1 to 9 and indexes the localized name list at gameId - 1, so that list
        /// needs nine entries. The loop returns at the first game without a marker, so the unlock
        /// is reached only once all nine are marked. After that it is called again on every later
        /// play.
        /// </summary>
        private void MarkGamePlayed(int gameId)
        {
            // The memory is the cat's: the player's win is its loss.
            MemorySystem.RecordGame(LocManager.GetList("mem_game_names")[gameId - 1], !_won);
            MarkerManager.Set("played_game_" + gameId, "1");
            for (int i = 1; i <= 9; i++)
                if (!MarkerManager.Has("played_game_" + i)) return;
            Program.achievements?.Unlock("all_games");
        }

        /// <summary>
        /// Runs fishing directly, skipping the weighted pick and the play counter, but still logs
        /// the play through MarkGamePlayed.
        /// </summary>
        public void FishOnly() { FishingGame(); MarkGamePlayed(9); }

        /// <summary>
        /// Plays three casts, each timed from the bite prompt until the line is read; faster
        /// reactions land better fish. Scores are summed into coins paid once at the end, plus 1
        /// affection if anything was caught.
        /// </summary>
        private void FishingGame()
        {
            Random rnd = new Random();
            ConsoleHelper.WriteCat(LocManager.Get("game_fish_title", master));
            ConsoleHelper.WriteLine();
            ConsoleHelper.Sleep(500);
            ConsoleHelper.WriteCat(LocManager.Get("game_fish_rule"));
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteSystem(LocManager.Get("game_exit_hint", LocManager.Get("game_exit")));
            ConsoleHelper.WriteLine();

            int totalFish = 0;
            bool gotSilverFish = false;
            int casts = 3;

            for (int c = 1; c <= casts; c++)
            {
                ConsoleHelper.WriteColoredLine(LocManager.Get("game_fish_cast", c), ConsoleColor.Cyan);
                ConsoleHelper.WriteSystem(LocManager.Get("game_fish_wait"));
                ConsoleHelper.WriteLine();
                // rnd.Next(1000, 4001) returns 1000 to 4000, which is halved to a wait of 500 to
                // 2000 ms.
                int waitMs = rnd.Next(1000, 4001) / 2;
                ConsoleHelper.Sleep(waitMs);

                ConsoleHelper.WriteColored(LocManager.Get("game_fish_bite"), ConsoleColor.Yellow);
                var timer = Stopwatch.StartNew();
                string? input = Ui.ReadLine();
                timer.Stop();
                int ms = (int)timer.ElapsedMilliseconds;

                // The exit word returns at once, so catches from earlier casts in totalFish are
                // not paid.
                if (input == LocManager.Get("game_exit"))
                {
                    ConsoleHelper.WriteCat(LocManager.Get("game_fish_exit", master)); ConsoleHelper.WriteLine();
                    return;
                }

                string fishName; int fishScore;
                // Example: a 350 ms reaction scores 25 and sets gotSilverFish, a 1000 ms reaction
                // scores 8, and a 3000 ms reaction is a miss worth 0.
                if (ms < 400) { fishName = LocManager.Get("game_fish_5"); fishScore = 25; gotSilverFish = true; }
                else if (ms < 800) { fishName = LocManager.Get("game_fish_4"); fishScore = 15; }
                else if (ms < 1500) { fishName = LocManager.Get("game_fish_3"); fishScore = 8; }
                else if (ms < 2500) { fishName = LocManager.Get("game_fish_2"); fishScore = 3; }
                else { fishName = LocManager.Get("game_fish_miss"); fishScore = 0; }

                if (fishScore > 0)
                {
                    // Maps the score back to one marker per fish tier. The first catch of a tier
                    // sets its marker and prints the new-fish line; later catches of that tier
                    // skip both.
                    string fishMarker = fishScore >= 25 ? "fish_5" : fishScore >= 15 ? "fish_4" : fishScore >= 8 ? "fish_3" : "fish_2";
                    if (!MarkerManager.Has(fishMarker))
                    {
                        MarkerManager.Set(fishMarker, "1");
                        ConsoleHelper.WriteSuccess(LocManager.Get("game_fish_new", fishName));
                        ConsoleHelper.WriteLine();
                    }
                    ConsoleHelper.WriteSuccess(LocManager.Get("game_fish_catch", fishName, fishScore));
                    ConsoleHelper.WriteLine();
                    totalFish += fishScore;
                }
                else { ConsoleHelper.WriteCat(LocManager.Get("game_fish_miss_msg")); ConsoleHelper.WriteLine(); }
            }

            ConsoleHelper.DrawSeparator('-', 36, ConsoleColor.DarkGray);
            if (totalFish > 0)
            {
                // A recorded win needs at least one cast under 400 ms. A game with no catch
                // changes neither coins nor affection.
                if (Program.IsLuckyDay()) totalFish *= 2;
                ShopManager.AddCoins(totalFish);
                ConsoleHelper.WriteSuccess(LocManager.Get("game_fish_total", totalFish, master));
                ConsoleHelper.WriteLine();
                Program.haogan.change(1, true);
                Program.haogan.save();
                if (gotSilverFish) RecordWin();
            }
            else { ConsoleHelper.WriteCat(LocManager.Get("game_fish_skunk")); ConsoleHelper.WriteLine(); }
        }

        /// <summary>
        /// Every win recorded by the games goes through here. It sets _won for MarkGamePlayed,
        /// raises GameWins and saves. The check runs on each win once GameWins is 10 or more, so
        /// the unlock and Snap calls repeat on later wins as well.
        /// </summary>
        private void RecordWin()
        {
            _won = true;
            haogan.GameWins++;
            haogan.save();
            if (haogan.GameWins >= 10) { Program.achievements?.Unlock("game_10"); PhotoAlbum.Snap("game_10"); }
        }
    }
}
