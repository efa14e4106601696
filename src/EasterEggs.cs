/*
 * Recognizes hidden chat commands and special calendar days, and plays scripted cat dialogue for
 * them, sometimes granting affection, items or coins. TryTrigger is the per-input entry point. It
 * first records short inputs in a rolling history, so a ten-step Konami sequence typed over
 * several inputs can be detected. It then tests for a run of 喵 characters and finally matches the
 * trimmed, lowercased text against a fixed table of phrases. CheckDateEasterEgg is a separate
 * entry point keyed on today's local month and day. Each effect splits a localized string on '|'
 * and prints the segments with pauses, so each string must hold as many segments as its effect
 * indexes, and rewards go through Program's shared objects, each saved right after it changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace 猫娘
{
    /// <summary>
    /// 彩蛋系统：隐藏指令 + Konami Code + 日期特殊事件
    /// </summary>
    public static class EasterEggs
    {
        /// <summary>
        /// Rolling window of recent short inputs, stored trimmed and lowercased with the oldest
        /// first. TrackInput caps it at 12 entries and empties it on any longer input, so the
        /// Konami sequence must be typed without a longer input in between.
        /// </summary>
        private static List<string> _inputHistory = new List<string>();
        /// <summary>
        /// These ten steps are compared against the tail of _inputHistory. Entries are stored
        /// lowercased, so typing B or A also matches the last two steps.
        /// </summary>
        private static readonly string[] KonamiCode = { "上", "上", "下", "下", "左", "右", "左", "右", "b", "a" };
        /// <summary>
        /// Set after the first Konami reward and never reset in this class, so the sequence pays
        /// out at most once per process run. It is not saved anywhere.
        /// </summary>
        private static bool _konamiTriggered = false;

        /// <summary>
        /// 检查输入是否触发了彩蛋，返回true表示已获取处理
        /// </summary>
        public static bool TryTrigger(string input)
        {
            // History is updated before any check, so every input, including ones handled below,
            // affects the Konami window. An input of three or more characters clears it.
            TrackInput(input);

            // The Konami check runs first, so the input that completes the sequence (the final a)
            // is consumed here and is not matched against the phrase table.
            if (!_konamiTriggered && CheckKonamiCode())
            {
                TriggerKonami();
                _konamiTriggered = true;
                return true;
            }

            // 连续8个以上的“喵”
            if (input.Trim().Length >= 8 && input.Trim().All(c => c == '喵'))
            {
                TriggerTenMeow();
                return true;
            }

            // Matching ignores case for Latin text and surrounding spaces, so 'Hello World '
            // matches 'hello world', but inner spacing must match exactly. Chinese and Japanese
            // text is unchanged by lowercasing.
            var lower = input.ToLowerInvariant().Trim();

            // Every Latin case label must be written in lowercase, because the switch value has
            // already been lowercased and an uppercase label could never match.
            switch (lower)
            {
                // ---- 中文/日文触发 ----
                case "我爱你":
                case "大好き":
                case "suki da":
                    TriggerLove();
                    return true;
                case "42":
                    Trigger42();
                    return true;
                case "sudo":
                case "sudo rm -rf":
                case "sudo rm -rf /":
                    TriggerSudo();
                    return true;
                case "激光笔":
                case "红外线":
                case "激光":
                    TriggerLaser();
                    return true;
                case "nya egg":
                case "nya secret":
                case "nya easter":
                    TriggerSecret();
                    return true;
                case "nya nya nya":
                    TriggerTripleNya();
                    return true;
                case "cat":
                case "/bin/cat":
                    TriggerCat();
                    return true;
                case "whoami":
                    TriggerWhoami();
                    return true;
                case "nya sudo 做三明治":
                case "nya sudo make sandwich":
                    TriggerSandwich();
                    return true;
                case "nya --version":
                case "nya version -a":
                    TriggerVersionAll();
                    return true;
                case "睡觉":
                case "sleep":
                    TriggerSleep();
                    return true;
                case "dog":
                case "狗狗":
                case "狗":
                    TriggerDog();
                    return true;
                case "唱歌":
                case "nya sing":
                    TriggerSing();
                    return true;
                case "nya hug":
                case "hug me":
                    TriggerNyaHug();
                    return true;
                case "几点":
                case "nya time":
                    TriggerTime();
                    return true;
                case "许愿":
                case "nya wish":
                    TriggerWish();
                    return true;
                case "你好世界":
                case "hello world":
                case "hello":
                    TriggerHelloWorld();
                    return true;
                case "喵了个咪":
                    TriggerMeowExclaim();
                    return true;
                case "摸鱼喵":
                case "摸鱼":
                case "slack":
                    TriggerSlack();
                    return true;
                case "しっぽ":
                case "尾巴":
                case "tail":
                    TriggerTail();
                    return true;
                case "咕噜咕噜":
                case "呼噜呼噜":
                case "purr":
                    TriggerPurr();
                    return true;
                case "box":
                case "盒子":
                case "箱子":
                    TriggerBox();
                    return true;
                case "毛线球":
                case "毛糸":
                case "yarn":
                    TriggerYarn();
                    return true;
                case "晚安":
                case "おやすみ":
                case "goodnight":
                    TriggerGoodnight();
                    return true;
                case "vim":
                case "emacs":
                    TriggerEditor();
                    return true;
                // Unrecognized text returns false so the caller can handle the input normally. The
                // only state change left behind is the history update above.
                default:
                    return false;
            }
        }

        /// <summary>
        /// 检查日期触发的节日彩蛋（在主页面启动时调用）
        /// </summary>
        public static void CheckDateEasterEgg()
        {
            // Local time is used, so the holiday is decided by the machine's clock and time zone.
            var now = DateTime.Now;

            // MarkerManager.CheckDaily is consulted before any date test. When it returns false,
            // no holiday message or reward is given.
            if (!MarkerManager.CheckDaily("easteregg"))
            {
                return;
            }

            // The branches are exclusive and keyed on month and day only, so at most one holiday
            // runs per call and the same dates recur every year.
            if (now.Month == 12 && now.Day == 25)
            {
                ConsoleHelper.WriteColoredLine(LocManager.Get("egg_xmas_banner"), ConsoleColor.Red);
                ConsoleHelper.WriteLine();
                ConsoleHelper.WriteCat(LocManager.Get("egg_xmas", Program.master));
                ConsoleHelper.WriteLine();
                // One of item 6 is granted and the counts are saved immediately, before the
                // affection change.
                Program.item.getitem(6, 1);
                Program.item.saveitemquantity();
                // Affection rises by 3. Every affection change in this class passes true as the
                // second argument.
                Program.haogan.change(3, true);
                Program.haogan.save();
                ConsoleHelper.WriteSuccess(LocManager.Get("egg_xmas_gift", LocManager.Get("item_name_6"), 1));
                ConsoleHelper.WriteLine();
            }
            else if (now.Month == 1 && now.Day == 1)
            {
                ConsoleHelper.WriteColoredLine(LocManager.Get("egg_newyear_banner"), ConsoleColor.DarkYellow);
                ConsoleHelper.WriteLine();
                ConsoleHelper.WriteCat(LocManager.Get("egg_newyear", Program.master));
                ConsoleHelper.WriteLine();
                // The New Year reward is 50 coins, and the same 50 is passed into the message so
                // the text matches the amount.
                ShopManager.AddCoins(50);
                ConsoleHelper.WriteSuccess(LocManager.Get("egg_newyear_gift", 50));
                ConsoleHelper.WriteLine();
            }
            else if (now.Month == 2 && now.Day == 14)
            {
                ConsoleHelper.WriteColoredLine(LocManager.Get("egg_valentine_banner"), ConsoleColor.Magenta);
                ConsoleHelper.WriteLine();
                // The Valentine string needs at least two segments. The first is spoken by the
                // cat; the second is printed as a system line after a half-second pause.
                var part = LocManager.Get("egg_valentine").Split('|');
                ConsoleHelper.WriteCat(part[0]);
                ConsoleHelper.WriteLine();
                ConsoleHelper.Sleep(500);
                ConsoleHelper.WriteSystem(part[1]);
                ConsoleHelper.WriteLine();
                // This is the largest date reward: +10 affection plus change_action(1) on the days
                // tracker, each saved right after.
                Program.haogan.change(10, true);
                Program.haogan.save();
                Program.days.change_action(1);
                Program.days.save();
                ConsoleHelper.WriteSuccess(LocManager.Get("egg_valentine_gift", 10));
                ConsoleHelper.WriteLine();
            }
            else if (now.Month == 10 && now.Day == 31)
            {
                // Halloween only prints text and grants nothing.
                ConsoleHelper.WriteColoredLine(LocManager.Get("egg_halloween_banner"), ConsoleColor.DarkYellow);
                ConsoleHelper.WriteLine();
                ConsoleHelper.WriteCat(LocManager.Get("egg_halloween"));
                ConsoleHelper.WriteLine();
            }
            else if (now.Month == 2 && now.Day == 22)
            {
                ConsoleHelper.WriteColoredLine(LocManager.Get("egg_catday_banner"), ConsoleColor.Yellow);
                ConsoleHelper.WriteLine();
                ConsoleHelper.WriteCat(LocManager.Get("egg_catday"));
                ConsoleHelper.WriteLine();
                // Cat Day grants three of item 0 and two of item 1, then saves the counts once for
                // both. The message shows the localized names of those same ids.
                Program.item.getitem(0, 3);
                Program.item.getitem(1, 2);
                Program.item.saveitemquantity();
                Program.haogan.change(3, true);
                Program.haogan.save();
                ConsoleHelper.WriteSuccess(LocManager.Get("egg_catday_gift", LocManager.Get("item_name_0"), 3, LocManager.Get("item_name_1"), 2));
                ConsoleHelper.WriteLine();
            }
        }

        #region 输入跟踪

        /// <summary>
        /// Maintains the Konami window. Inputs of up to two characters after trimming (directions
        /// like 上, letters like b, even an empty line) are appended, and the oldest entry is
        /// dropped past 12. Anything longer clears the window. Because an empty line is appended
        /// too, it occupies a slot and breaks a sequence in progress.
        /// </summary>
        private static void TrackInput(string input)
        {
            var trimmed = input.Trim().ToLowerInvariant();
            if (trimmed.Length <= 2)
            {
                _inputHistory.Add(trimmed);
                if (_inputHistory.Count > 12)
                    _inputHistory.RemoveAt(0);
            }
            else
            {
                _inputHistory.Clear();
            }
        }

        /// <summary>
        /// Compares only the last ten history entries with KonamiCode, in order, so up to two older
        /// entries are ignored. Fewer than ten entries can never match.
        /// </summary>
        private static bool CheckKonamiCode()
        {
            if (_inputHistory.Count < KonamiCode.Length)
                return false;

            // start is the index of the oldest of the last ten entries. For example, 12 entries
            // give start 2, so entries 2 to 11 are compared.
            int start = _inputHistory.Count - KonamiCode.Length;
            for (int i = 0; i < KonamiCode.Length; i++)
            {
                if (_inputHistory[start + i] != KonamiCode[i])
                    return false;
            }
            return true;
        }
        #endregion

        #region 彩蛋效果

        /// <summary>
        /// Prints a banner and the three segments of egg_konami with a one-second pause. It then
        /// grants five of each item id from 0 upward, 100 coins and the hidden_konami achievement.
        /// The string must hold at least three segments.
        /// </summary>
        private static void TriggerKonami()
        {
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteHighlight("╔══════════════════════════════════╗");
            ConsoleHelper.WriteHighlight("║  KONAMI CODE DETECTED!          ║");
            ConsoleHelper.WriteHighlight("║  ↑↑↓↓←→←→BA — Classic!         ║");
            ConsoleHelper.WriteHighlight("╚══════════════════════════════════╝");
            ConsoleHelper.WriteLine();
            var part = LocManager.Get("egg_konami").Split('|');
            ConsoleHelper.WriteCat(part[0]);
            ConsoleHelper.WriteLine();
            ConsoleHelper.Sleep(1000);
            ConsoleHelper.WriteCat(part[1]);
            ConsoleHelper.WriteLine();
            // The number of item ids rewarded is the smaller of Constants.ItemCount and the length
            // of item.quantity. A null array counts as zero, so the loop is skipped.
            int count = Math.Min(Constants.ItemCount, item.quantity?.Length ?? 0);
            for (int i = 0; i < count; i++)
            {
                Program.item.getitem(i, 5);
            }
            // Counts are saved once after the loop rather than per item.
            Program.item.saveitemquantity();
            ShopManager.AddCoins(100);
            ConsoleHelper.WriteSuccess(LocManager.Get("egg_konami_reward"));
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteCat(part[2]);
            ConsoleHelper.WriteLine();
            // The null-conditional call skips the achievement when Program.achievements is null.
            // The item and coin rewards have already been applied by then.
            Program.achievements?.Unlock("hidden_konami");
        }

        /// <summary>
        /// Affection of 80 or more selects egg_love_high and adds 3; below 80 selects egg_love_low
        /// and adds 5. For example, 85 gives the high text and +3, and 40 gives the low text and
        /// +5. Both reads happen before the change, so text and bonus agree. The chosen string
        /// needs three segments.
        /// </summary>
        private static void TriggerLove()
        {
            ConsoleHelper.WriteLine();
            var part = LocManager.Get(Program.haogan.get() >= 80 ? "egg_love_high" : "egg_love_low").Split('|');
            ConsoleHelper.WriteCat(part[0]);
            ConsoleHelper.WriteLine();
            ConsoleHelper.Sleep(500);
            ConsoleHelper.WriteCat(part[1]);
            ConsoleHelper.WriteLine();
            ConsoleHelper.Sleep(500);
            ConsoleHelper.WriteCat(part[2]);
            ConsoleHelper.WriteLine();
            int bonus = Program.haogan.get() >= 80 ? 3 : 5;
            Program.haogan.change(bonus, true);
            Program.haogan.save();
            Program.days.change_action(1);
            Program.days.save();
        }

        /// <summary>
        /// Shows three segments of egg_42, the last as a system line. It then adds 1 affection and
        /// unlocks hidden_42 when achievements exist.
        /// </summary>
        private static void Trigger42()
        {
            ConsoleHelper.WriteLine();
            var part = LocManager.Get("egg_42").Split('|');
            ConsoleHelper.WriteCat(part[0]);
            ConsoleHelper.WriteLine();
            ConsoleHelper.Sleep(800);
            ConsoleHelper.WriteCat(part[1]);
            ConsoleHelper.WriteLine();
            ConsoleHelper.Sleep(500);
            ConsoleHelper.WriteSystem(part[2]);
            ConsoleHelper.WriteLine();
            Program.haogan.change(1, true);
            Program.haogan.save();
            Program.achievements?.Unlock("hidden_42");
        }

        /// <summary>
        /// Prints a green prompt line formatted with Program.master, then two cat lines. It changes
        /// no stats and only unlocks hidden_sudo.
        /// </summary>
        private static void TriggerSudo()
        {
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine(LocManager.Get("egg_sudo_prompt", Program.master), ConsoleColor.DarkGreen);
            ConsoleHelper.Sleep(500);
            var part = LocManager.Get("egg_sudo").Split('|');
            ConsoleHelper.WriteCat(part[0]);
            ConsoleHelper.WriteLine();
            ConsoleHelper.Sleep(300);
            ConsoleHelper.WriteCat(part[1]);
            ConsoleHelper.WriteLine();
            Program.achievements?.Unlock("hidden_sudo");
        }

        /// <summary>
        /// Plays three red dots stepping right between the first two segments. It then gives +2
        /// affection, one action through change_action(1), an item-drop roll via
        /// Program.RollItemDrops, and hidden_laser.
        /// </summary>
        private static void TriggerLaser()
        {
            ConsoleHelper.WriteLine();
            var part = LocManager.Get("egg_laser").Split('|');
            ConsoleHelper.WriteCat(part[0]);
            ConsoleHelper.WriteLine();
            ConsoleHelper.Sleep(300);
            ConsoleHelper.WriteColoredLine("  .", ConsoleColor.Red);
            ConsoleHelper.Sleep(200);
            ConsoleHelper.WriteColoredLine("   .", ConsoleColor.Red);
            ConsoleHelper.Sleep(200);
            ConsoleHelper.WriteColoredLine("    .", ConsoleColor.Red);
            ConsoleHelper.Sleep(300);
            ConsoleHelper.WriteSystem(part[1]);
            ConsoleHelper.WriteLine();
            ConsoleHelper.Sleep(500);
            ConsoleHelper.WriteCat(part[2]);
            ConsoleHelper.WriteLine();
            Program.haogan.change(2, true);
            Program.haogan.save();
            Program.days.change_action(1);
            Program.days.save();
            Program.RollItemDrops();
            Program.achievements?.Unlock("hidden_laser");
        }

        /// <summary>
        /// Shows a framed box of localized lines filled with the version text and the assembly's
        /// last write date in yyyy-MM-dd form. It grants no rewards.
        /// </summary>
        private static void TriggerSecret()
        {
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteHighlight("╔══════════════════════════════════╗");
            ConsoleHelper.WriteHighlight(LocManager.Get("egg_secret_line1"));
            ConsoleHelper.WriteHighlight("╠══════════════════════════════════╣");
            ConsoleHelper.WriteHighlight(LocManager.Get("egg_secret_line2", Program.VersionText));
            ConsoleHelper.WriteHighlight(LocManager.Get("egg_secret_line3", GetBuildDate().ToString("yyyy-MM-dd")));
            ConsoleHelper.WriteHighlight(LocManager.Get("egg_secret_line4"));
            ConsoleHelper.WriteHighlight("╚══════════════════════════════════╝");
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteCat(LocManager.Get("egg_secret_found"));
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// Picks one segment of egg_triple_nya at random, so the string may hold any number of
        /// segments, including one.
        /// </summary>
        private static void TriggerTripleNya()
        {
            ConsoleHelper.WriteLine();
            var part = LocManager.Get("egg_triple_nya").Split('|');
            ConsoleHelper.WriteCat(part[new Random().Next(part.Length)]);
            ConsoleHelper.WriteLine();
        }

        private static void TriggerCat()
        {
            ConsoleHelper.WriteLine();
            var part = LocManager.Get("egg_cat").Split('|');
            ConsoleHelper.WriteCat(part[0]);
            ConsoleHelper.WriteLine();
            ConsoleHelper.Sleep(400);
            ConsoleHelper.WriteSystem(part[1]);
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// The first segment has its literal {0} replaced by Program.master, rather than the name
        /// being passed as a format argument. The second segment is spoken by the cat.
        /// </summary>
        private static void TriggerWhoami()
        {
            ConsoleHelper.WriteLine();
            var part = LocManager.Get("egg_whoami").Split('|');
            ConsoleHelper.WriteColoredLine(part[0].Replace("{0}", Program.master), ConsoleColor.Cyan);
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteCat(part[1]);
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// Needs three segments. It rewards exactly one of item 0 and saves the counts.
        /// </summary>
        private static void TriggerSandwich()
        {
            ConsoleHelper.WriteLine();
            var part = LocManager.Get("egg_sandwich").Split('|');
            ConsoleHelper.WriteCat(part[0]);
            ConsoleHelper.WriteLine();
            ConsoleHelper.Sleep(500);
            ConsoleHelper.WriteCat(part[1]);
            ConsoleHelper.WriteLine();
            ConsoleHelper.Sleep(300);
            ConsoleHelper.WriteCat(part[2]);
            ConsoleHelper.WriteLine();
            Program.item.getitem(0, 1);
            Program.item.saveitemquantity();
            ConsoleHelper.WriteSuccess(LocManager.Get("egg_sandwich_reward"));
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// Prints a status block from current values: version text, affection, mood and coin
        /// balance, each passed into its own localized line. Nothing is changed.
        /// </summary>
        private static void TriggerVersionAll()
        {
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine(LocManager.Get("egg_ver_line1", Program.VersionText), ConsoleColor.Cyan);
            ConsoleHelper.WriteColoredLine(LocManager.Get("egg_ver_line2", Program.haogan.get()), ConsoleColor.Cyan);
            ConsoleHelper.WriteColoredLine(LocManager.Get("egg_ver_line3"), ConsoleColor.Cyan);
            ConsoleHelper.WriteColoredLine(LocManager.Get("egg_ver_line4", Program.haogan.Mood), ConsoleColor.Cyan);
            ConsoleHelper.WriteColoredLine(LocManager.Get("egg_ver_line5", ShopManager.Coins), ConsoleColor.Cyan);
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteCat(LocManager.Get("egg_ver_cat"));
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// Reached from the all-喵 check rather than the phrase table. It needs three segments and
        /// adds 1 affection.
        /// </summary>
        private static void TriggerTenMeow()
        {
            ConsoleHelper.WriteLine();
            var part = LocManager.Get("egg_10meow").Split('|');
            ConsoleHelper.WriteCat(part[0]);
            ConsoleHelper.WriteLine();
            ConsoleHelper.Sleep(500);
            ConsoleHelper.WriteSystem(part[1]);
            ConsoleHelper.WriteLine();
            ConsoleHelper.Sleep(300);
            ConsoleHelper.WriteCat(part[2]);
            ConsoleHelper.WriteLine();
            Program.haogan.change(1, true);
            Program.haogan.save();
        }

        /// <summary>
        /// Needs three segments, the last printed as a system line, and adds 1 affection.
        /// </summary>
        private static void TriggerSleep()
        {
            ConsoleHelper.WriteLine();
            var part = LocManager.Get("egg_sleep").Split('|');
            ConsoleHelper.WriteCat(part[0]);
            ConsoleHelper.WriteLine();
            ConsoleHelper.Sleep(500);
            ConsoleHelper.WriteCat(part[1]);
            ConsoleHelper.WriteLine();
            ConsoleHelper.Sleep(500);
            ConsoleHelper.WriteSystem(part[2]);
            ConsoleHelper.WriteLine();
            Program.haogan.change(1, true);
            Program.haogan.save();
        }

        /// <summary>
        /// egg_dog needs five segments. The first and last are fixed, and one of segments 1 to 3 is
        /// chosen at random for the middle line.
        /// </summary>
        private static void TriggerDog()
        {
            ConsoleHelper.WriteLine();
            var part = LocManager.Get("egg_dog").Split('|');
            ConsoleHelper.WriteCat(part[0]);
            ConsoleHelper.WriteLine();
            ConsoleHelper.Sleep(400);
            var choices = new[] { part[1], part[2], part[3] };
            ConsoleHelper.WriteCat(choices[new Random().Next(choices.Length)]);
            ConsoleHelper.WriteLine();
            ConsoleHelper.Sleep(400);
            ConsoleHelper.WriteCat(part[4]);
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// Segments 1 to 3 are printed as magenta lyric lines framed by ♪ marks, between an opening
        /// and a closing cat line. It then adds 2 affection.
        /// </summary>
        private static void TriggerSing()
        {
            ConsoleHelper.WriteLine();
            var part = LocManager.Get("egg_sing").Split('|');
            ConsoleHelper.WriteCat(part[0]);
            ConsoleHelper.WriteLine();
            ConsoleHelper.Sleep(500);
            ConsoleHelper.WriteColoredLine("  ♪ " + part[1] + " ♪", ConsoleColor.Magenta);
            ConsoleHelper.Sleep(400);
            ConsoleHelper.WriteColoredLine("  ♪ " + part[2] + " ♪", ConsoleColor.Magenta);
            ConsoleHelper.Sleep(400);
            ConsoleHelper.WriteColoredLine("  ♪ " + part[3] + " ♪", ConsoleColor.Magenta);
            ConsoleHelper.Sleep(500);
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteCat(part[4]);
            ConsoleHelper.WriteLine();
            Program.haogan.change(2, true);
            Program.haogan.save();
        }

        /// <summary>
        /// Needs three segments. It adds 1 affection and one action via change_action(1), each
        /// saved.
        /// </summary>
        private static void TriggerNyaHug()
        {
            ConsoleHelper.WriteLine();
            var part = LocManager.Get("egg_nyahug").Split('|');
            ConsoleHelper.WriteCat(part[0]);
            ConsoleHelper.WriteLine();
            ConsoleHelper.Sleep(300);
            ConsoleHelper.WriteSystem(part[1]);
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteCat(part[2]);
            ConsoleHelper.WriteLine();
            Program.haogan.change(1, true);
            Program.haogan.save();
            Program.days.change_action(1);
            Program.days.save();
        }

        /// <summary>
        /// Shows the current time in 24-hour HH:mm:ss form through a literal {0} replacement, then
        /// picks a comment by hour, so egg_time needs seven segments. For example, 13:30 gives
        /// segment 2.
        /// </summary>
        private static void TriggerTime()
        {
            ConsoleHelper.WriteLine();
            var timeText = DateTime.Now.ToString("HH:mm:ss");
            var part = LocManager.Get("egg_time").Split('|');
            ConsoleHelper.WriteCat(part[0].Replace("{0}", timeText));
            ConsoleHelper.WriteLine();
            ConsoleHelper.Sleep(300);
            int hour = DateTime.Now.Hour;
            int index;
            // The tests run in order and cover all 24 hours: 6–11 gives 1, 12–13 gives 2, 14–17
            // gives 3, 18–21 gives 4, 22–23 and hour 0 give 5, and 1–5 gives 6. For example, 00:40
            // gives index 5 and 03:00 gives 6.
            if (hour >= 6 && hour < 12)
                index = 1;
            else if (hour >= 12 && hour < 14)
                index = 2;
            else if (hour >= 14 && hour < 18)
                index = 3;
            else if (hour >= 18 && hour < 22)
                index = 4;
            else if (hour >= 22 || hour < 1)
                index = 5;
            else
                index = 6;
            ConsoleHelper.WriteCat(part[index]);
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// Waits for a line through Ui.ReadLine and ignores its content. The reply is one of
        /// segments 1 to 5 chosen at random, so egg_wish needs six segments. It then adds 1
        /// affection.
        /// </summary>
        private static void TriggerWish()
        {
            ConsoleHelper.WriteLine();
            var part = LocManager.Get("egg_wish").Split('|');
            ConsoleHelper.WriteCat(part[0]);
            ConsoleHelper.WriteLine();
            ConsoleHelper.Sleep(600);
            ConsoleHelper.WriteColored("  " + LocManager.Get("egg_wish_prompt"), ConsoleColor.Cyan);
            Ui.ReadLine();
            ConsoleHelper.WriteLine();
            ConsoleHelper.Sleep(500);
            var answers = new[] { part[1], part[2], part[3], part[4], part[5] };
            ConsoleHelper.WriteCat(answers[new Random().Next(answers.Length)]);
            ConsoleHelper.WriteLine();
            Program.haogan.change(1, true);
            Program.haogan.save();
        }

        /// <summary>
        /// Prints every '|' segment of the localized string as a cat line, pausing delay
        /// milliseconds after each one, including the last. A string with no '|' prints as a single
        /// line.
        /// </summary>
        private static void PlayEgg(string key, int delay = 400)
        {
            foreach (var line in LocManager.Get(key).Split('|'))
            {
                ConsoleHelper.WriteCat(line);
                ConsoleHelper.WriteLine();
                ConsoleHelper.Sleep(delay);
            }
        }

        /// <summary>
        /// The PlayEgg effects differ only in key and in whether they add 1 affection. Hello, tail,
        /// purr, yarn and editor add it; meow exclaim, slack, box and goodnight only print.
        /// </summary>
        private static void TriggerHelloWorld()
        {
            ConsoleHelper.WriteLine();
            PlayEgg("egg_hello");
            Program.haogan.change(1, true);
            Program.haogan.save();
        }

        private static void TriggerMeowExclaim()
        {
            ConsoleHelper.WriteLine();
            PlayEgg("egg_meow_exclaim");
        }

        /// <summary>
        /// Shared by the 摸鱼喵, 摸鱼 and slack inputs; it prints only.
        /// </summary>
        private static void TriggerSlack()
        {
            ConsoleHelper.WriteLine();
            PlayEgg("egg_slack");
        }

        private static void TriggerTail()
        {
            ConsoleHelper.WriteLine();
            PlayEgg("egg_tail");
            Program.haogan.change(1, true);
            Program.haogan.save();
        }

        private static void TriggerPurr()
        {
            ConsoleHelper.WriteLine();
            PlayEgg("egg_purr");
            Program.haogan.change(1, true);
            Program.haogan.save();
        }

        /// <summary>
        /// Shared by the box, 盒子 and 箱子 inputs; it prints only.
        /// </summary>
        private static void TriggerBox()
        {
            ConsoleHelper.WriteLine();
            PlayEgg("egg_box");
        }

        private static void TriggerYarn()
        {
            ConsoleHelper.WriteLine();
            PlayEgg("egg_yarn");
            Program.haogan.change(1, true);
            Program.haogan.save();
        }

        private static void TriggerGoodnight()
        {
            ConsoleHelper.WriteLine();
            PlayEgg("egg_goodnight");
        }

        /// <summary>
        /// Shared by the vim and emacs inputs, and adds 1 affection.
        /// </summary>
        private static void TriggerEditor()
        {
            ConsoleHelper.WriteLine();
            PlayEgg("egg_editor");
            Program.haogan.change(1, true);
            Program.haogan.save();
        }

        /// <summary>
        /// Uses the local last write time of the running assembly's file as the build date, so
        /// copying or rewriting that file changes the date shown by TriggerSecret.
        /// </summary>
        private static DateTime GetBuildDate()
        {
            return File.GetLastWriteTime(Assembly.GetExecutingAssembly().Location);
        }
        #endregion
    }
}
