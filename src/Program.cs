/*
 * Entry point and command loop of the pet program, together with the command handlers it
 * dispatches to. Main either opens the PetWindow GUI or allocates a console and runs CoreMain.
 * CoreMain loads all saves in a fixed order in InitData, shows the welcome screen, fortune and
 * daily events, and then reads commands until exit. Each line goes first to EasterEggs, then to
 * ProcessPrefixCommand for "喵喵" and "nya" lines, and then to ProcessCommand, which tries
 * argument-taking prefixes before an exact lookup in _exactCommands. The static fields haogan,
 * days, item, name, master, achievements and the daily fortune are shared and changed by most
 * handlers. Exit and restart go through SafeShutdown and SafeRestart, which save the subsystems
 * first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace 猫娘
{
    public partial class Program
    {
        /// <summary>
        /// This shared instance is changed by nearly every handler. Handlers follow each change
        /// with haogan.save().
        /// </summary>
        public static haogan haogan = new haogan();        // 好感度
        public static Days days = new Days();                // 天数记录
        public static item item = new item();                // 物品系统
        /// <summary>
        /// name and master are set in ShowWelcome from their files. "nya name" and "nya call"
        /// replace them at runtime.
        /// </summary>
        public static string name;                              // 猫娘名
        public static string master;                            // 主人称呼
        /// <summary>
        /// _randLock guards rand inside RollItemDrops. Other handlers call rand directly.
        /// </summary>
        private static readonly Random rand = new Random();
        private static readonly object _randLock = new object();
        /// <summary>
        /// Holds the startup command that ParseArgs builds until CoreMain runs it and clears it.
        /// After that it holds each line read in the loop.
        /// </summary>
        public static string input;                             // 当前输入
        /// <summary>
        /// Mirrors the "true"/"false" text in the speak file. DoMute and DoUnmute change both
        /// together.
        /// </summary>
        private static bool jinyan = false;                 // 被禁言状态
        public static bool debug = false;                  // debug / -debug
        private static bool silent = false;                // -s 静默
        private static bool showHelpAndExit = false;        // -h
        private static bool showVersionAndExit = false;     // -v
        private static string langOverride = null;         // -lang xx

        // CLI 参数
        private static bool autoUpdate = true;
        /// <summary>
        /// Null until InitData creates it. The many ?. calls on it tolerate that.
        /// </summary>
        public static AchievementManager achievements;

        // 每日运势
        // 0=双倍好感 1=好心情 2=掉落提升 3=没心情 4=懒散
        // 5=嘲讽日 6=摸鱼日 7=返程 8=幸运日 9=冥想日
        private static int dailyFortuneType = -1;

        // ===== 安全退出/重启 =====
        private static string[] startupArgs;

        // 被动成就统计
        private static int _launchCount;
        // 重启时带上的会话开关（启动指令和 -lang 不带：语言已存进 lang.dat）
        private static readonly string[] SessionFlags = { "-n", "n", "debug", "-debug", "-s", "silent", "--silent", "s" };
        /// <summary>
        /// Set by CheckUpdate during InitData, then read and cleared once by PromptUpdateIfAny
        /// after the welcome screen.
        /// </summary>
        private static string _pendingUpdateVer;

        // 指令路由：精确匹配用 Dictionary
        private static Dictionary<string, Action> _exactCommands;
        /// <summary>
        /// Keys here are lower case, and ProcessPrefixCommand lower-cases the line before looking
        /// it up. _exactCommands uses the default case-sensitive comparer.
        /// </summary>
        private static Dictionary<string, Action> _nyaCommands;

        // ===== 安全退出事件 =====
        public static event Action OnBeforeExit;

        /// <summary>
        /// Runs OnBeforeExit handlers, then saves achievements, markers, tasks, coins, affection,
        /// days and item quantities, and then ends the process. Each of the two stages swallows its
        /// own exceptions. A failing save skips the remaining saves in that block, but the process
        /// still exits.
        /// </summary>
        public static void SafeShutdown(int exitCode = 0)
        {
            // Subscribers run before the saves, so any state they change is included in them.
            try { OnBeforeExit?.Invoke(); } catch { }
            try
            {
                achievements?.Save();
                MarkerManager.Save();
                TaskManager.Save();
                ShopManager.SaveCoins();
                haogan?.save();
                days?.save();
                item?.saveitemquantity();
            }
            catch { }
            // Environment.Exit ends the whole process from any thread, including a GUI callback.
            Environment.Exit(exitCode);
        }
        /// <summary>
        /// Saves in the same order as SafeShutdown unless save is false, then starts this
        /// executable again and exits. DoReset and DoNyaLoadSlot pass false because they have just
        /// deleted or replaced the save files. Saving the in-memory state would write the old data
        /// back over them.
        /// </summary>
        private static void SafeRestart(string extraArgs = null, bool save = true)
        {
            if (save) try { OnBeforeExit?.Invoke(); } catch { }
            if (save) try
            {
                achievements?.Save();
                MarkerManager.Save();
                TaskManager.Save();
                ShopManager.SaveCoins();
                haogan?.save();
                days?.save();
                item?.saveitemquantity();
            }
            catch { }
            // BuildRestartArgs decides the new process's mode and session flags.
            var next = System.Diagnostics.Process.Start(Assembly.GetExecutingAssembly().Location, BuildRestartArgs(extraArgs));
            // Unix 下新进程只在本进程还在时拥有终端：藏起窗口，等它结束并带回它的退出码
            if (Environment.OSVersion.Platform == PlatformID.Unix && next != null)
            {
                // Invoke runs Hide on each form's owning thread. The collection is copied with
                // ToArray before the loop.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray()) f.Invoke((Action)(() => { f.Hide(); Application.DoEvents(); }));
                next.WaitForExit();
                // The parent exits with the child's exit code, so a script that waits on this
                // process sees the child's result.
                Environment.Exit(next.ExitCode);
            }
            // On other platforms, or when no process handle came back, this exits at once with 0.
            Environment.Exit(0);
        }

        /// <summary>
        /// Keeps only startup arguments listed in SessionFlags, in their original order, and then
        /// appends extraArgs. With no extraArgs in console mode, it adds "-console" so the new
        /// process does not fall into Main's default GUI branch. Example: startup "-n foo" in
        /// console mode gives "-n -console". Arguments are joined with spaces and are not quoted.
        /// </summary>
        private static string BuildRestartArgs(string extraArgs)
        {
            var parts = new List<string>();
            if (startupArgs != null)
                foreach (var a in startupArgs)
                    if (Array.IndexOf(SessionFlags, a) >= 0) parts.Add(a);
            if (string.IsNullOrEmpty(extraArgs) && Ui.Mode == Ui.UiMode.Console) extraArgs = "-console";
            // Any non-empty extraArgs, such as "-gui", replaces the automatic "-console".
            if (!string.IsNullOrEmpty(extraArgs)) parts.Add(extraArgs);
            return string.Join(" ", parts);
        }

        // ---- 跨模式运行时切换 ----

        /// <summary>GUI→控制台：重启进程（让 WinForms 退出），新实例以 -console 启动。</summary>
        public static void SwitchToConsole() => SafeRestart("-console");

        /// <summary>控制台→GUI：重启进程，新实例以 -gui 启动。</summary>
        private static void DoGuiSwitch()
        {
            // 重启时去掉原有模式开关并追加 -gui
            ConsoleHelper.WriteSystem(LocManager.Get("gui_switching"));
            ConsoleHelper.WriteLine();
            // Passing "-gui" keeps BuildRestartArgs from adding "-console". With no console flag
            // present, Main's GUI branch runs in the new process.
            SafeRestart("-gui");
        }

        // ========== 辅助方法 ==========
        public static void RollItemDrops()
        {
            // Makes one base drop roll, one more with luck Lv5 and one more when the
            // "buff_permanent_luck" marker exists. Then comes a 30% weather item on rainy, windy,
            // snowy or stormy days. Item quantities are saved once at the end.
            int j;
            // Next(0, 6) gives a value from 0 to 5 to probability_getitem.
            lock (_randLock) { j = rand.Next(0, 6); }
            // The namespace prefix names the item type rather than the static field also called
            // item.
            猫娘.item.probability_getitem(j);
            // 技能/成就加成：额外触发掉落判定
            if (SkillTree.HasPerk("luck", 5))
            {
                lock (_randLock) { j = rand.Next(0, 6); }
                猫娘.item.probability_getitem(j);
            }
            if (MarkerManager.Has("buff_permanent_luck"))
            {
                lock (_randLock) { j = rand.Next(0, 6); }
                猫娘.item.probability_getitem(j);
            }
            // 天气道具加成
            int weatherItem = SeasonSystem.GetWeatherDropItemId();
            // Example: on a snowy day, a roll under 30 gives one of item 23.
            if (weatherItem >= 0 && rand.Next(100) < 30)
            {
                item.getitem(weatherItem, 1);
            }
            // Drops above are saved here, so callers do not save quantities themselves after this.
            item.saveitemquantity();
        }

        /// <summary>创建带自定义 User-Agent 的 WebClient</summary>
        private static System.Net.WebClient NewWebClient()
        {
            // Every download in this file uses this client, so all requests carry the assembly
            // version in their User-Agent.
            var wc = new System.Net.WebClient();
            var ver = Assembly.GetExecutingAssembly().GetName().Version;
            wc.Headers.Add("User-Agent", $"NekoCat/{ver} (Windows; .NET; https://nekocat.example/neko-girl)");
            return wc;
        }

        /// <summary>
        /// Streams the file through MD5 and returns 32 lower-case hex digits, with the dashes from
        /// BitConverter removed. It is used by the "MD5" startup argument and to check a downloaded
        /// update.
        /// </summary>
        public static string CalculateMD5Hash(string filePath)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            using (var stream = File.OpenRead(filePath))
            {
                var hash = md5.ComputeHash(stream);
                return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            }
        }

        public static bool riqiduibi(DateTime a, DateTime b)
        {
            // 日期比较: 如果 b 比 a 晚至少一天则返回 true
            if (b.Year > a.Year) return true;
            // Compares calendar fields only and ignores time. Example: a at 23:59 and b at 00:01
            // on the next day gives true; b on the same day or earlier gives false.
            if (b.Year == a.Year)
            {
                if (b.Month > a.Month) return true;
                if (b.Month == a.Month) return b.Day > a.Day;
            }
            return false;
        }

        // ========== 主函数 ==========

        // ---- AllocConsole (kernel32) ----
        [DllImport("kernel32.dll")]
        static extern bool AllocConsole();

        /// <summary>供外部（GUI窗口）获取当前程序版本号，确保版本唯一来源。</summary>
        public static string VersionText => Constants.AppVersion;

        /// <summary>
        /// Records args for restarts and parses the flags, then picks the mode. With no console
        /// flag and no help or version request, the GUI window runs on this thread and Main returns
        /// when it closes. Otherwise console mode allocates a console, switches output to UTF-8 and
        /// enters CoreMain.
        /// </summary>
        static void Main(string[] args)
        {
            startupArgs = args;
            // Parsing happens before the mode choice so that help and version flags can force the
            // console branch.
            ParseArgs(args);

            // ===== 默认进入图形化模式 =====
            // 无参数 且 未显示帮助/版本 时自动打开桌宠窗口。
            // 带 "console" 参数（或 --console / -console）时走控制台分支。
            if (!showHelpAndExit && !showVersionAndExit
                && (args == null || (Array.IndexOf(args, "-console") < 0
                                  && Array.IndexOf(args, "--console") < 0
                                  && Array.IndexOf(args, "console") < 0)))
            {
                Ui.Mode = Ui.UiMode.Gui;
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new PetWindow());
                return;
            }

            Ui.Mode = Ui.UiMode.Console;
            AllocConsoleIfNeeded();
            // Setting the encoding can throw when no console is attached; the failure is ignored.
            try { Console.OutputEncoding = Encoding.UTF8; } catch { }
            Ui.SetTitle("猫娘");
            CoreMain();
        }

        /// <summary>
        /// The result of AllocConsole is ignored. On systems without kernel32 the call throws, and
        /// the exception is swallowed.
        /// </summary>
        private static void AllocConsoleIfNeeded()
        {
            try { AllocConsole(); } catch { }
        }

        // ===== 核心主循环 =====
        public static void CoreMain()
        {
            // In debug mode, opens a timestamped debug log under logs/. In console mode it also
            // routes console output through TeeTextWriter, together with a second log file. A
            // failure during this setup is ignored and the session continues without logs.
            if (debug)
            {
                try
                {
                    var ts = DateTime.Now.ToString("yyyyMMdd_HHmmss");
                    Directory.CreateDirectory("logs");
                    ConsoleHelper.InitDebugLog("logs/debug_" + ts + ".log");
                    // 控制台模式下主日志镜像到 console 日志，GUI 模式仅 debug 日志
                    if (Ui.Mode == Ui.UiMode.Console)
                    {
                        // The original writer is captured before SetOut, so it can still be passed
                        // to TeeTextWriter with the file.
                        var orig = Console.Out;
                        // AutoFlush writes each line to the log as it is written.
                        var sw = new StreamWriter("logs/console_" + ts + ".log", false, Encoding.UTF8) { AutoFlush = true };
                        Console.SetOut(new TeeTextWriter(orig, sw));
                    }
                }
                catch { }
            }
            ConsoleHelper.DebugLog("debug 模式已启用（跳过动画/网络/延迟）");
            // LocManager must be initialised before any text lookup, including the help and
            // version output just below.
            LocManager.Init(langOverride);

            // ---- 立即退出型指令 ----
            if (showHelpAndExit)
            {
                DoNyaHelp();
                return;
            }
            if (showVersionAndExit)
            {
                // Version output needs only LocManager, so it returns before InitData loads any
                // save.
                ConsoleHelper.WriteCat(LocManager.Get("ui_version_fmt", VersionText));
                ConsoleHelper.WriteLine();
                return;
            }

            // ---- 启动动画 ----
            if (!debug && Ui.Mode == Ui.UiMode.Console)
                ShowStartupAnimation();

            // ---- 初始化 ----
            InitData();

            // ---- 欢迎界面 ----
            ShowWelcome();

            // ---- 每日运势 ----
            ShowDailyFortune();

            // ---- 更新提醒（等欢迎信息显示完再提示）----
            PromptUpdateIfAny();

            // ---- 触发今日特殊事件 ----
            BirthdaySystem.Trigger();
            // The daily events from here on use name and master, which ShowWelcome has just set.
            CheckMasterBirthday();
            RandomEvents.TriggerDailyEvent();
            RandomEvents.CheckLateNight();
            EasterEggs.CheckDateEasterEgg();
            HolidaySystem.CheckToday();

            // ---- 处理启动参数 ----
            if (!string.IsNullOrEmpty(input))
            {
                // The startup command runs once, echoed as if typed, through the same three-stage
                // dispatch as the loop. input is cleared first.
                string startupCmd = input;
                input = null;
                ConsoleHelper.WriteColored("> " + startupCmd, ConsoleColor.White);
                ConsoleHelper.WriteLine();
                if (!EasterEggs.TryTrigger(startupCmd) && !ProcessPrefixCommand(startupCmd))
                    ProcessCommand(startupCmd);
            }

            // ---- 主循环 ----
            while (true)
            {
                // Any exception from one command is caught here, so the loop keeps running.
                // Details are printed only in debug mode.
                try
                {
                    // 检查交互事件（事件处理完再继续）
                    if (!string.IsNullOrEmpty(haogan.PendingEvent))
                    {
                        // A pending event from haogan takes this turn instead of a prompt.
                        // days.CheckDayEnd still runs before the loop continues.
                        HandleInteractiveEvent();
                        days.CheckDayEnd();
                        continue;
                    }

                    // Runs before every prompt.
                    days.CheckDayEnd();
                    ConsoleHelper.WriteColored("> ", ConsoleColor.White);
                    input = Ui.ReadLine();

                    // EOF: stdin 已关闭（管道结束或重定向 EOF），无输入则退出避免空转忙循环。
                    // 通过脚本/管道执行时会得到 null，用于脚本驱动测试的自主终止。
                    if (input == null) { SafeShutdown(0); break; }

                    // Empty lines are skipped without reaching any dispatcher.
                    if (string.IsNullOrEmpty(input)) continue;

                    ConsoleHelper.DebugLog("指令: " + input);
                    // Easter eggs take precedence over every command. A match in
                    // ProcessPrefixCommand keeps ProcessCommand from running.
                    if (EasterEggs.TryTrigger(input))
                        ConsoleHelper.DebugLog("-> 彩蛋命中");
                    else if (!ProcessPrefixCommand(input))
                        ProcessCommand(input);
                }
                catch (Exception e)
                {
                    if (debug) ConsoleHelper.WriteError(e.ToString());
                }
            }
        }

        // ---- 解析启动参数 ----
        private static void ParseArgs(string[] args)
        {
            // Each known flag sets a field. Mode flags are accepted here and acted on in Main. Any
            // other argument is joined with spaces into input, which CoreMain later runs as the
            // startup command. Example: args "-n", "nya", "save" set autoUpdate to false and input
            // to "nya save".
            if (args.Length == 0) return;
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                switch (arg)
                {
                    // ---- GUI 控制 ----
                    case "gui":
                    // Mode flags need their own case so they are not taken into the startup
                    // command by the default branch.
                    case "--gui":
                    case "-console":
                    case "-gui":
                    case "console":
                    case "--console":
                        break;
                    // ---- 跳过更新 ----
                    case "-n":
                    case "n":
                        autoUpdate = false;
                        break;
                    // Writes the hash of 猫娘.exe in the working directory to MD5.txt. Parsing then
                    // continues and the program still starts.
                    case "MD5":
                        using (var sw = new StreamWriter("MD5.txt", false))
                        {
                            sw.Write(CalculateMD5Hash("猫娘.exe"));
                            sw.Flush();
                        }
                        break;
                    case "debug":
                    case "-debug":
                        // Debug mode also turns off the update check.
                        debug = true;
                        autoUpdate = false;
                        break;
                    // ---- 静默模式 ----
                    case "-s":
                    case "silent":
                    case "--silent":
                    case "s":
                        // Only the flag is set here; InitData applies the mute at the end of
                        // startup.
                        silent = true;
                        break;
                    // ---- 帮助 ----
                    case "-h":
                    case "--help":
                    case "help":
                    case "h":
                        // Help and version are acted on in CoreMain after LocManager is ready.
                        // They also force console mode in Main.
                        showHelpAndExit = true;
                        break;
                    // ---- 版本 ----
                    case "-v":
                    case "version":
                    case "--version":
                    case "v":
                        showVersionAndExit = true;
                        break;
                    // ---- 语言 ----
                    case "-lang":
                    case "--lang":
                        // Takes the next argument and skips past it. As the last argument, the
                        // flag is ignored.
                        if (i + 1 < args.Length) { langOverride = args[i + 1]; i++; }
                        break;
                    default:
                        // Unrecognised arguments become the startup command, with spaces between
                        // them.
                        if (string.IsNullOrEmpty(input))
                            input = args[i];
                        else
                            input = input + " " + args[i];
                        break;
                }
            }
        }

        // ========== 启动动画 ==========
        private static void ShowStartupAnimation()
        {
            // r.Next(2, 4) gives 2 or 3, and the loop runs n - 1 times, so the dot animation plays
            // once or twice.
            var r = new Random();
            int n = r.Next(2, 4);
            while (n > 1)
            {
                n--;
                ConsoleHelper.WriteColored(LocManager.Get("ui_startup") + ".", Constants.CatColor); ConsoleHelper.Sleep(r.Next(150, 200)); Ui.Clear();
                ConsoleHelper.WriteColored(LocManager.Get("ui_startup") + "..", Constants.CatColor); ConsoleHelper.Sleep(r.Next(150, 200)); Ui.Clear();
                ConsoleHelper.WriteColored(LocManager.Get("ui_startup") + "...", Constants.CatColor); ConsoleHelper.Sleep(r.Next(150, 200)); Ui.Clear();
                ConsoleHelper.WriteColored(LocManager.Get("ui_startup") + "...", Constants.CatColor); ConsoleHelper.Sleep(r.Next(150, 200)); Ui.Clear();
                ConsoleHelper.WriteColored(LocManager.Get("ui_startup") + "....", Constants.CatColor); ConsoleHelper.Sleep(r.Next(150, 200)); Ui.Clear();
                ConsoleHelper.WriteColored(LocManager.Get("ui_startup") + "......", Constants.CatColor); ConsoleHelper.Sleep(r.Next(150, 200)); Ui.Clear();
            }
        }

        // ========== 数据迁移 ==========
        private static void MigrateOldFiles()
        {
            // Moves save files that still have old flat names in the data directory to the paths
            // SaveHelper.GetPath gives for the current names. A file moves only when the old one
            // exists, has a mapping, and nothing exists at the new path yet, so current saves are
            // not overwritten.
            string dataDir = Constants.DataDir;
            if (!Directory.Exists(dataDir)) return;
            // Maps each old file name to the constant for its current file. Null marks the story
            // files, which InitData moves into markers instead.
            var map = new Dictionary<string, string>
            {
                ["好感度.nyasave"] = Constants.AffectionFile,
                ["item.nyasave"] = Constants.ItemFile,
                ["item_quantity.nyasave"] = Constants.ItemQuantityFile,
                ["achievements.nyasave"] = Constants.AchievementFile,
                ["coins.nyasave"] = Constants.CoinsFile,
                ["days.txt"] = Constants.DaysFile,
                ["register.txt"] = Constants.RegisterFile,
                ["register_last.txt"] = Constants.RegisterLastFile,
                ["streak.txt"] = Constants.StreakFile,
                ["speak.txt"] = Constants.SpeakFile,
                ["call.txt"] = Constants.CallFile,
                ["name.txt"] = Constants.NameFile,
                ["story_25.txt"] = null,
                ["story_50.txt"] = null,
            };
            foreach (var kv in map)
            {
                string oldPath = Path.Combine(dataDir, kv.Key);
                if (File.Exists(oldPath) && kv.Value != null)
                {
                    string newPath = SaveHelper.GetPath(kv.Value);
                    if (!File.Exists(newPath))
                    {
                        // 确保新路径的父目录存在
                        try
                        {
                            string newDir = Path.GetDirectoryName(newPath);
                            // The new path may be in a subfolder that does not exist yet.
                            if (!Directory.Exists(newDir)) Directory.CreateDirectory(newDir);
                            File.Move(oldPath, newPath);
                        }
                        catch { /* 迁移失败不影响游戏运行 */ }
                    }
                }
            }
        }

        // ========== 数据初始化 ==========
        private static void InitData()
        {
            // Runs the whole startup load in dependency order. SetDataDirForLang comes first so
            // that every later path resolves under the current language's directory. Markers load
            // before anything that reads them. The update check runs before the saves are read.
            // Achievements must exist before the launch-count unlocks. Mute state is set last, and
            // it needs haogan to be loaded.
            Constants.SetDataDirForLang(LocManager.CurrentLang);
            // Command tables are built from the current language's words, once per process.
            InitCommandDicts();
            Directory.CreateDirectory(Constants.DataDir);

            // 清理旧版分散文件到新的 save/ 和 config/ 分目录
            MigrateOldFiles();

            // 启动次数统计（成就用）
            MarkerManager.Load();
            // The launch count rises on every start, including debug starts. It feeds the status
            // screen and the launch achievements.
            _launchCount = MarkerManager.GetInt("cnt_launch") + 1;
            MarkerManager.Set("cnt_launch", _launchCount.ToString());

            // 故事文件迁移到 marker
            MarkerManager.MigrateFromFile("story_100.txt", "story_100");
            // Story flags from older text files become markers. These are the null entries that
            // MigrateOldFiles skipped.
            MarkerManager.MigrateFromFile("story_25.txt", "story_25");
            MarkerManager.MigrateFromFile("story_50.txt", "story_50");

            // 自动更新检查
            if (autoUpdate) CheckUpdate();

            // 清理残留备份
            string backupPath = Assembly.GetExecutingAssembly().Location + ".bak";
            // A leftover "<exe>.bak" next to the executable is deleted on each start.
            if (File.Exists(backupPath)) File.Delete(backupPath);
            ConsoleHelper.Sleep(100);

            // 天数系统
            days.initialization();
            // Days, haogan and item each run initialization before their load.
            days.load();

            // 每日任务
            TaskManager.Initialize();

            // 好感度系统
            haogan.initialization();
            haogan.load();

            // 初始化游戏
            games game = new games();
            // This instance exists only for the startup initialisation. Game commands create their
            // own instances later.
            game.initialization();

            // 连接计时器
            猫娘.haogan.timer.Elapsed += new System.Timers.ElapsedEventHandler(haogan.Timer_Elapsed);

            // 物品系统
            item.initialization();
            // InitItems needs LocManager for default names; CoreMain initialised it before
            // InitData.
            InitItems();

            // 成就系统
            achievements = new AchievementManager();
            achievements.Load();

            // 首次拍照
            PhotoAlbum.Snap("first_run");

            // 累计开启成就（此时 achievements 已初始化）
            if (_launchCount >= 500) achievements.Unlock("launch_500");
            // Each threshold passed is unlocked, so a count of 100 unlocks launch_100, launch_50
            // and launch_10 together.
            if (_launchCount >= 100) achievements.Unlock("launch_100");
            if (_launchCount >= 50) achievements.Unlock("launch_50");
            if (_launchCount >= 10) achievements.Unlock("launch_10");

            // 商店系统
            ShopManager.Initialize();
            ShopManager.LoadCoins();

            // 随机事件
            RandomEvents.Initialize();

            // 地图系统
            MapManager.Initialize();

            // 主题系统
            ThemeSystem.Load();

            // 静音状态
            InitSpeakState();
            // The -s flag mutes for this session only: jinyan and haogan change, but the speak
            // file is not written.
            if (silent)
            {
                jinyan = true;
                haogan.speak(false);
            }
        }

        /// <summary>
        /// Brings the item tables into line with Constants.ItemCount. If the item file will not
        /// load, ids, names and descriptions are rebuilt from localisation. If quantities will not
        /// load, every quantity is set to 0. If integrity_id or integrity_quantity then report
        /// false, names are rebuilt or quantities migrated. Affection values are overwritten from
        /// Constants.DefaultItemAffection on every start.
        /// </summary>
        private static void InitItems()
        {
            int n = Constants.ItemCount;

            if (!item.loaditem())
            {
                item.setid(n);
                // Default names come from "item_name_<i>" and descriptions from "item_desc_<i>".
                for (int i = 0; i < n; i++) { item.setname(LocManager.Get($"item_name_{i}"), i); item.setdescription(i, LocManager.Get($"item_desc_{i}")); }
                item.saveitem();
            }
            if (!item.loaditemquantity())
            {
                item.setquantity(n);
                for (int i = 0; i < n; i++) item.setitemquantity(i, 0);
                item.saveitemquantity();
            }
            if (!item.integrity_id(n))
            {
                item.setid(n);
                // This rebuild sets names only, while the first-load path above also sets
                // descriptions.
                for (int i = 0; i < n; i++) item.setname(LocManager.Get($"item_name_{i}"), i);
                item.saveitem();
            }
            if (!item.integrity_quantity(n))
            {
                item.migrate_quantity(n);
                item.saveitemquantity();
            }
            // DefaultItemAffection must have at least ItemCount entries, or the loop below throws.
            item.setitemhaogan(n);
            for (int i = 0; i < n; i++)
                item.setitemhaogan_value(i, Constants.DefaultItemAffection[i]);
        }

        private static void InitSpeakState()
        {
            // Only the exact text "true" on the first line of the speak file starts muted. A
            // missing file or any other text starts unmuted with haogan.speak(30000, 300000), the
            // same call DoUnmute makes.
            if (SaveHelper.FileExists(Constants.SpeakFile))
            {
                string first = SaveHelper.ReadFirstLine(Constants.SpeakFile);
                if (first == "false") { jinyan = false; haogan.speak(30000, 300000); }
                else if (first == "true") { jinyan = true; haogan.speak(false); }
                else { jinyan = false; haogan.speak(30000, 300000); }
            }
            else { jinyan = false; haogan.speak(30000, 300000); }
        }

        // ========== 欢迎界面 ==========
        private static string PadWelcomeText(string text)
        {
            // Estimates display width by counting every character above 127 as two columns. It
            // returns (32 - width) / 2 spaces, or none when the text is wider. ShowWelcome places
            // these spaces after the banner. Example: four CJK characters give width 8, which
            // yields 12 spaces.
            int width = 0;
            foreach (char c in text) width += c > 127 ? 2 : 1;
            int left = (32 - width) / 2;
            return new string(' ', left < 0 ? 0 : left);
        }

        private static void ShowWelcome()
        {
            // Reads the call name and the cat name from their files, using localised defaults when
            // a file is missing. Only a null read falls back to the default. An existing empty
            // file gives an empty name. These two fields appear in most later output.
            if (SaveHelper.FileExists(Constants.CallFile))
                master = SaveHelper.ReadAllText(Constants.CallFile)?.Trim() ?? LocManager.Get("default_master");
            else
                master = LocManager.Get("default_master");
            if (SaveHelper.FileExists(Constants.NameFile))
                name = SaveHelper.ReadAllText(Constants.NameFile)?.Trim() ?? LocManager.Get("default_name");
            else
                name = LocManager.Get("default_name");

            int registerCount = 0;
            // This flag is true when a sign-in is still due, because riqiduibi(last, now) is true
            // once now is on a later calendar day. It starts true, so no record or an unparsable
            // date shows the reminder.
            bool signedToday = true;
            string lastSign = "";

            if (SaveHelper.FileExists(Constants.RegisterFile))
            {
                int.TryParse(SaveHelper.ReadFirstLine(Constants.RegisterFile), out registerCount);
                // A missing last-date line reads as empty, which leaves the flag true.
                lastSign = SaveHelper.ReadFirstLine(Constants.RegisterLastFile) ?? "";
                if (!string.IsNullOrEmpty(lastSign))
                {
                    // A parse failure is swallowed and keeps the flag true.
                    try { signedToday = riqiduibi(DateTime.Parse(lastSign), DateTime.Now); } catch { }
                }
            }

            string banner = LocManager.Get("ui_welcome_banner");
            ConsoleHelper.WriteColoredLine("╔══════════════════════════════════╗", Constants.CatColor);
            ConsoleHelper.WriteColoredLine("║         " + banner + PadWelcomeText(banner) + "║", Constants.CatColor);
            ConsoleHelper.WriteColoredLine("╚══════════════════════════════════╝", Constants.CatColor);
            ConsoleHelper.WriteLine();

            if (signedToday)
                ConsoleHelper.WriteCat(LocManager.Get("ui_sign_remind", master, 猫娘.haogan.time(), registerCount, LocManager.Get("cmd_sign")));
            else
                ConsoleHelper.WriteCat(LocManager.Get("ui_sign_done", master, 猫娘.haogan.time(), registerCount));
            // MemorySystem can return null, in which case no recall line is printed.
            string recall = MemorySystem.GetMemoryLine();
            if (recall != null) ConsoleHelper.WriteCat(recall);

            ConsoleHelper.WriteLine();
            ConsoleHelper.UpdateTitle();
        }

        // ========== 每日运势 ==========
        private static void ShowDailyFortune()
        {
            // Rolls one of ten fortunes when MarkerManager.CheckDaily("daily_fortune") lets it
            // through. Otherwise dailyFortuneType keeps its startup value of -1, and every Is…
            // query below returns false.
            if (!MarkerManager.CheckDaily("daily_fortune")) return;

            // 0–9 match the meanings listed in the field comment. The text for each is in
            // "fortune_<n>".
            dailyFortuneType = new Random().Next(0, 10);
            ConsoleHelper.DrawBox(LocManager.Get("fortune_title"), Constants.HighlightColor);
            ConsoleHelper.WriteColoredLine("  " + LocManager.Get($"fortune_{dailyFortuneType}"), Constants.CatColor);
            ConsoleHelper.DrawSeparator('─', 36, ConsoleColor.DarkGray);
            ConsoleHelper.WriteLine();
        }

        // ---- 运势查询函数 ----
        public static bool IsDoubleAffection() => dailyFortuneType == 0;
        public static bool IsDropBoosted() => dailyFortuneType == 2;
        public static bool IsFishDay() => dailyFortuneType == 6; // 摸鱼日
        public static bool IsLuckyDay() => dailyFortuneType == 8; // 幸运日
        public static bool IsGoodMood() => dailyFortuneType == 1; // 好心情

        /// <summary>
        /// Lets other systems force a fortune, as the merchant's slot 2 does with 0.
        /// </summary>
        public static void SetFortune(int type) => dailyFortuneType = type;

        /// <summary>返回主人称呼，空则用默认称呼。</summary>
        private static string GetCallerName()
        {
            // An empty or missing call file falls back to the default caller here, whereas
            // ShowWelcome only falls back on null.
            string c = SaveHelper.ReadAllText(Constants.CallFile)?.Trim();
            if (string.IsNullOrEmpty(c)) return LocManager.Get("sys_nya_default_caller");
            return c;
        }

        /// <summary>更新计数标记并检查是否触发成就</summary>
        public static void CountAndAchieve(string marker, int goal, string achId)
        {
            // Increments a counter marker, where a missing marker reads as 0. It requests the
            // unlock on every call at or past the goal. Example: with goal 50, the 50th call and
            // every later one call Unlock.
            int c = MarkerManager.GetInt(marker) + 1;
            MarkerManager.Set(marker, c.ToString());
            if (c >= goal) achievements?.Unlock(achId);
        }

        // ---- 自动更新提醒（启动时检查，发现新版本后提示）----
        private static void PromptUpdateIfAny()
        {
            // Uses the version recorded by CheckUpdate once and clears it. In console mode only
            // the exact answer "y" starts PerformSelfUpdate.
            if (string.IsNullOrEmpty(_pendingUpdateVer)) return;
            string ver = _pendingUpdateVer;
            _pendingUpdateVer = null;
            if (Ui.Mode == Ui.UiMode.Gui)
            {
                // GUI 下不询问，只提示后返回，下次可手动检查更新。
                ConsoleHelper.WriteCat(LocManager.Get("sys_update_avail_gui", ver, LocManager.Get("cmd_update")));
                ConsoleHelper.WriteLine();
                return;
            }
            ConsoleHelper.WriteCat(LocManager.Get("sys_update_avail", ver, Assembly.GetExecutingAssembly().GetName().Version.ToString()));
            if (Ui.ReadLine() == "y") PerformSelfUpdate();
        }

        // ========== 自动更新 ==========
        private static void CheckUpdate()
        {
            // Downloads the remote version text and records it when its parsed number is above the
            // running version. A parsed value of 0 counts as failure and is skipped.
            try
            {
                using (var wc = NewWebClient())
                {
                    byte[] data = wc.DownloadData(Constants.ServerUrl(Constants.VersionUrl));
                    string remote = Encoding.Default.GetString(data);
                    int remoteVer = Constants.ParseVersionInt(remote);
                    if (remoteVer == 0) return; // 解析失败，静默跳过
                    if (remoteVer > Constants.AppVersionInt)
                    {
                        // 不弹窗 —— 记录 pending，由主流程在显示欢迎信息后提示
                        _pendingUpdateVer = remote.Trim();
                    }
                }
            }
            catch (Exception e)
            {
                // The error is shown, but startup continues with no pending version.
                ConsoleHelper.WriteSystem(LocManager.Get("sys_update_fail", e.Message));
            }
        }

        private static void PerformSelfUpdate()
        {
            // Downloads the new executable next to the current one as "<exe>.new", then fetches
            // the expected MD5 and compares the two. A mismatch deletes the download and returns,
            // and the game keeps running. On a match it writes update_swap.bat, starts it hidden
            // through cmd.exe, and shuts down with saves, leaving the script to swap the files.
            // Any failure reports the error and removes the .new file.
            ConsoleHelper.WriteCat(LocManager.Get("sys_update_ok"));
            ConsoleHelper.WriteLine();

            string exePath = Assembly.GetExecutingAssembly().Location;
            string newPath = exePath + ".new";
            // The swap script goes in the executable's own directory.
            string batDir = Path.GetDirectoryName(exePath);
            try
            {
                // 1. 下载新版到 .new
                ConsoleHelper.WriteColoredLine(LocManager.Get("sys_update_dl_exe"), ConsoleColor.DarkGray);
                using (var wc = NewWebClient())
                {
                    wc.DownloadFile(Constants.ServerUrl(Constants.NyaExeUrl), newPath);
                }

                // 2. 下载 MD5 校验值
                ConsoleHelper.WriteColoredLine(LocManager.Get("sys_update_dl_md5"), ConsoleColor.DarkGray);
                string expectedMd5;
                using (var wc = NewWebClient())
                {
                    byte[] data = wc.DownloadData(Constants.ServerUrl(Constants.MD5Url));
                    // Trim removes a trailing newline from the server text before the comparison.
                    expectedMd5 = Encoding.Default.GetString(data).Trim();
                }

                // 3. 校验
                ConsoleHelper.WriteColoredLine(LocManager.Get("sys_update_verify"), ConsoleColor.DarkGray);
                string actualMd5 = CalculateMD5Hash(newPath);
                // The comparison ignores case because CalculateMD5Hash returns lower case and the
                // server text may not.
                if (!string.Equals(actualMd5, expectedMd5, StringComparison.OrdinalIgnoreCase))
                {
                    ConsoleHelper.WriteError(LocManager.Get("sys_update_verify_fail"));
                    ConsoleHelper.WriteLine();
                    ConsoleHelper.WriteColoredLine(LocManager.Get("sys_verify_expected", expectedMd5) + "\n" + LocManager.Get("sys_verify_actual", actualMd5), ConsoleColor.DarkGray);
                    ConsoleHelper.WriteLine();
                    try { File.Delete(newPath); } catch { }
                    return;
                }
                ConsoleHelper.WriteSuccess(LocManager.Get("sys_ok"));
                ConsoleHelper.WriteLine();

                // 4. 写替换脚本：等进程退出 → 删旧 → 改名新 → 重启
                string batPath = Path.Combine(batDir, "update_swap.bat");
                // The script is written before the success message, so a write failure is reported
                // through the outer catch.
                File.WriteAllText(batPath, BuildSwapBatch(exePath, newPath), Encoding.Default);

                ConsoleHelper.WriteSuccess(LocManager.Get("sys_update_done"));
                ConsoleHelper.WriteLine();

                // 5. 隐藏窗口启动脚本 + 退出（脚本要 Windows 的 cmd.exe，没有时报出这一步）
                try
                {
                    Process.Start(new ProcessStartInfo("cmd.exe", "/c \"" + batPath + "\"")
                    {
                        UseShellExecute = true,
                        WindowStyle = ProcessWindowStyle.Hidden
                    });
                }
                catch (Exception e)
                {
                    // If the script cannot start, it is deleted and the error is rethrown. The
                    // outer catch then also removes the .new download.
                    try { File.Delete(batPath); } catch { }
                    throw new Exception(LocManager.Get("sys_update_swap_fail", e.Message), e);
                }
                // Exiting releases the running executable so the script can delete and replace it.
                SafeShutdown(0);
            }
            catch (Exception e)
            {
                ConsoleHelper.WriteError(LocManager.Get("sys_update_fail", e.Message));
                ConsoleHelper.WriteLine();
                try { if (File.Exists(newPath)) File.Delete(newPath); } catch { }
            }
        }

        /// <summary>
        /// Builds the script that runs after exit. It waits with ping, deletes the old executable,
        /// moves the new one into place, and starts it with the original arguments. Finally it
        /// deletes itself. "ping -n 3" sends three pings about a second apart, which gives roughly
        /// two seconds for this process to exit.
        /// </summary>
        private static string BuildSwapBatch(string exePath, string newPath)
        {
            // 重启参数：保留原启动参数
            string args = startupArgs != null
                ? string.Join(" ", Array.ConvertAll(startupArgs, QuoteBatchArg))
                : "";
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("@echo off");
            sb.AppendLine("ping 127.0.0.1 -n 3 >nul");
            sb.AppendLine("del /f /q \"" + exePath + "\"");
            sb.AppendLine("move /y \"" + newPath + "\" \"" + exePath + "\"");
            // The empty "" is the window title, so start treats the quoted path as the program to
            // run.
            sb.AppendLine("start \"\" \"" + exePath + "\" " + args);
            // %~f0 expands to the script's own full path, so the script removes itself last.
            sb.AppendLine("del /f /q \"%~f0\"");
            return sb.ToString();
        }

        /// <summary>
        /// Wraps the argument in quotes after stripping any quote characters and doubling %. A
        /// percent sign then reaches the restarted program literally instead of being expanded as a
        /// batch variable. Example: 50%off becomes "50%%off".
        /// </summary>
        private static string QuoteBatchArg(string arg)
        {
            if (arg == null) return "\"\"";
            return "\"" + arg.Replace("\"", "").Replace("%", "%%") + "\"";
        }

        // ---- update 指令（手动检查更新）----
        private static void DoUpdateCheckCommand()
        {
            // Manual check that uses the same download and parse as CheckUpdate. It also reports
            // an unparsable reply and the up-to-date case, and it asks before updating in either
            // UI mode.
            ConsoleHelper.WriteCat(LocManager.Get("sys_checking_update"));
            ConsoleHelper.WriteLine();
            ConsoleHelper.Sleep(1000);
            try
            {
                using (var wc = NewWebClient())
                {
                    byte[] data = wc.DownloadData(Constants.ServerUrl(Constants.VersionUrl));
                    string remote = Encoding.Default.GetString(data);
                    int remoteVer = Constants.ParseVersionInt(remote);
                    if (remoteVer == 0)
                    {
                        ConsoleHelper.WriteError(LocManager.Get("sys_update_fail", remote.Trim()));
                        ConsoleHelper.WriteLine();
                        return;
                    }
                    if (remoteVer > Constants.AppVersionInt)
                    {
                        ConsoleHelper.WriteCat(LocManager.Get("sys_update_avail", remote.Trim(), Assembly.GetExecutingAssembly().GetName().Version.ToString()));
                        if (Ui.ReadLine() == "y") PerformSelfUpdate();
                    }
                    else
                    {
                        ConsoleHelper.WriteCat(LocManager.Get("sys_latest"));
                        ConsoleHelper.WriteLine();
                    }
                }
            }
            catch (Exception e)
            {
                ConsoleHelper.WriteError(LocManager.Get("sys_update_fail", e.Message));
            }
        }

        // ========== 索引(历史版本) ==========
        private static void DoArchive()
        {
            ConsoleHelper.WriteSystem(LocManager.Get("sys_archive_open"));
            ConsoleHelper.WriteLine();
            try
            {
                // Process.Start is given the mirror address to open. Both addresses are then
                // printed on success, or printed for manual use if the start throws.
                Process.Start(Constants.ServerUrl(Constants.ArchiveMirrorUrl));
                ConsoleHelper.WriteSuccess(LocManager.Get("sys_archive_ok"));
                ConsoleHelper.WriteLine();
                ConsoleHelper.WriteColoredLine(LocManager.Get("sys_archive_main", Constants.ServerUrl(Constants.ArchiveUrl)), ConsoleColor.DarkGray);
                ConsoleHelper.WriteColoredLine(LocManager.Get("sys_archive_mirror", Constants.ServerUrl(Constants.ArchiveMirrorUrl)), ConsoleColor.DarkGray);
                ConsoleHelper.WriteLine();
            }
            catch
            {
                ConsoleHelper.WriteError(LocManager.Get("sys_archive_fail"));
                ConsoleHelper.WriteColoredLine("  " + Constants.ServerUrl(Constants.ArchiveUrl), ConsoleColor.Cyan);
                ConsoleHelper.WriteColoredLine("  " + Constants.ServerUrl(Constants.ArchiveMirrorUrl), ConsoleColor.Cyan);
                ConsoleHelper.WriteLine();
            }
        }

        // ========== 强制更新 ==========
        private static void DoForceUpdate()
        {
            // 无论版本高低，直接下载并通过脚本替换
            PerformSelfUpdate();
        }

        // ---- 语言切换（保存数据后换语言重启）----
        public static void SwitchLang(string lang)
        {
            // 切换语言前保存所有数据，否则重启后会从旧语言目录读到旧数据
            haogan.save();
            // Markers and tasks are not saved here, but RestartApp goes through SafeRestart, which
            // saves them as well. Both item files are written here, while SafeShutdown writes
            // quantities only.
            days.save();
            item.saveitem();
            item.saveitemquantity();
            achievements?.Save();
            ShopManager.SaveCoins();
            // SetLang runs before the restart so the new process starts in that language.
            LocManager.SetLang(lang);
            ConsoleHelper.WriteSystem(LocManager.Get("sys_lang_restart"));
            ConsoleHelper.WriteLine();
            ConsoleHelper.Sleep(800);
            RestartApp();
        }

        // ========== 初始化指令路由表 ==========
        private static void InitCommandDicts()
        {
            // 路由表用 LocManager.Get: 启动时语言已固定，无热切换问题；
            // 用 SwitchLang(重启)也会重建路由表
            Func<string, string> lm = LocManager.Get;
            // Keys from lm() are whatever text the current language gives for each cmd_ key, so
            // these command words follow the language. Literal keys work in every language. The
            // index initialisers assign through the indexer, so a duplicate key silently replaces
            // the earlier entry. A translation that makes two cmd_ texts equal, or equal to a
            // literal key, keeps only the later action.
            _exactCommands = new Dictionary<string, Action>
            {
                [lm("cmd_imback")] = () => { ConsoleHelper.WriteCat(lm("ui_hello")); ConsoleHelper.WriteLine(); },
                [lm("cmd_bye")] = () => { ConsoleHelper.WriteCat(lm("ui_bye")); ConsoleHelper.WriteLine(); },
                [lm("cmd_pet")] = () => DoPet(),
                [lm("cmd_hug")] = () => DoHug(),
                [lm("cmd_mute")] = () => DoMute(),
                [lm("cmd_unmute")] = () => DoUnmute(),
                [lm("cmd_reset")] = () => DoReset(),
                [lm("cmd_game")] = () => DoPlayGame(),
                [lm("cmd_jue")] = () => DoJue(),
                [lm("cmd_useitem")] = () => DoUseItem(),
                [lm("cmd_feed")] = () => DoUseItem(isFeed: true),
                [lm("cmd_update")] = () => DoUpdateCheckCommand(),
                [lm("cmd_clear")] = () => Ui.Clear(),
                [lm("cmd_exit")] = () => SafeShutdown(0),
                [lm("cmd_itemlist")] = () => item.getitemlist(),
                [lm("cmd_version")] = () => { ConsoleHelper.WriteCat(LocManager.Get("ui_version_fmt", VersionText)); ConsoleHelper.WriteLine(); },
                [lm("cmd_about")] = () => DoAbout(),
                [lm("cmd_status")] = () => DoStatus(),
                [lm("cmd_joke")] = () => DoJoke(),
                [lm("cmd_chat")] = () => DoChat(),
                [lm("cmd_achievement")] = () => achievements?.DisplayAll(),
                [lm("cmd_shop")] = () => ShopManager.DisplayShop(),
                [lm("cmd_travel")] = () => MapManager.ShowLocations(),
                ["nya go"] = () => MapManager.ShowLocations(),
                [lm("cmd_gohome")] = () => MapManager.GoHome(),
                [lm("cmd_scene")] = () => { ConsoleHelper.WriteCat(LocManager.Get("ui_now_where", MapManager.CurrentLocationName)); ConsoleHelper.WriteLine(); MapManager.TriggerLocationEvent(); TaskManager.OnAction("scene"); },
                ["商人"] = () => WanderingMerchant.DisplayShop(),
                ["merchant"] = () => WanderingMerchant.DisplayShop(),
                ["背包"] = () => InventorySystem.Display(),
                ["bag"] = () => InventorySystem.Display(),
                ["装修"] = () => RoomDecor.DisplayShop(),
                ["decor"] = () => RoomDecor.DisplayShop(),
                ["技能"] = () => SkillTree.Display(),
                ["skills"] = () => SkillTree.Display(),
                ["花园"] = () => GardenSystem.Display(),
                ["garden"] = () => GardenSystem.Display(),
                ["浇水"] = () => GardenSystem.Water(),
                ["water"] = () => GardenSystem.Water(),
                ["烹饪"] = () => CookingSystem.Display(),
                ["cook"] = () => CookingSystem.Display(),
                ["食谱"] = () => CookingSystem.Display(),
                ["recipes"] = () => CookingSystem.Display(),
                ["庭"] = () => GardenSystem.Display(),
                ["水やり"] = () => GardenSystem.Water(),
                ["料理"] = () => CookingSystem.Display(),
                ["レシピ"] = () => CookingSystem.Display(),
                ["统计"] = () => DoStats(),
                ["stats"] = () => DoStats(),
                ["图鉴"] = () => CollectionSystem.Display(),
                ["collection"] = () => CollectionSystem.Display(),
                ["主线"] = () => StoryLine.Display(),
                ["storyline"] = () => StoryLine.Display(),
                ["需求"] = () => DoNeeds(),
                ["needs"] = () => DoNeeds(),
                ["休息"] = () => DoRest(),
                ["rest"] = () => DoRest(),
                ["奖励"] = () => ShopManager.DisplayRewards(),
                ["rewards"] = () => ShopManager.DisplayRewards(),
                ["衣柜"] = () => WardrobeSystem.DisplayWardrobe(),
                ["wardrobe"] = () => WardrobeSystem.DisplayWardrobe(),
                ["服装店"] = () => WardrobeSystem.DisplayBoutique(),
                ["boutique"] = () => WardrobeSystem.DisplayBoutique(),
                ["脱装"] = () => WardrobeSystem.TakeOff(),
                ["undress"] = () => WardrobeSystem.TakeOff(),
                ["配饰"] = () => AccessorySystem.Display(),
                ["accessory"] = () => AccessorySystem.Display(),
                ["配饰店"] = () => AccessorySystem.DisplayShop(),
                ["accshop"] = () => AccessorySystem.DisplayShop(),
                ["摘配饰"] = () => AccessorySystem.TakeOff(),
                ["takeoffacc"] = () => AccessorySystem.TakeOff(),
                ["小店"] = () => NekoShopSystem.Display(),
                ["nekoshop"] = () => NekoShopSystem.Display(),
                ["开店"] = () => NekoShopSystem.Display(),
                ["shopopen"] = () => NekoShopSystem.Display(),
                ["营业"] = () => NekoShopSystem.Operate(),
                ["operate"] = () => NekoShopSystem.Operate(),
                ["升级店铺"] = () => NekoShopSystem.Upgrade(),
                ["upgradeshop"] = () => NekoShopSystem.Upgrade(),
                ["运动会"] = () => SportsDaySystem.Display(),
                ["sports"] = () => SportsDaySystem.Display(),
                ["训练"] = () => SportsDaySystem.Train(),
                ["train"] = () => SportsDaySystem.Train(),
                ["消费"] = () => MapManager.Spend(),
                ["spend"] = () => MapManager.Spend(),
                ["职场"] = () => CareerSystem.Display(),
                ["career"] = () => CareerSystem.Display(),
                ["冒险"] = () => AdventureSystem.Start(),
                ["adventure"] = () => AdventureSystem.Start(),
                ["探索"] = () => AdventureSystem.Next(),
                ["explore"] = () => AdventureSystem.Next(),
                ["誓约"] = () => VowSystem.Interact(),
                ["vow"] = () => VowSystem.Interact(),
                ["求婚"] = () => VowSystem.Propose(),
                ["propose"] = () => VowSystem.Propose(),
                ["回忆录"] = () => ReplaySystem.Display(),
                ["replay"] = () => ReplaySystem.Display(),
                ["主题"] = () => ThemeSystem.Display(),
                ["theme"] = () => ThemeSystem.Display(),
                ["市场"] = () => MarketSystem.Display(),
                ["market"] = () => MarketSystem.Display(),
                ["约会"] = () => DateSystem.Start(),
                ["date"] = () => DateSystem.Start(),
                ["钓鱼"] = () => { days.change_action(1); days.save(); TaskManager.OnAction("game"); var fg = new games(); fg.initialization(); fg.FishOnly(); },
                ["fishing"] = () => { days.change_action(1); days.save(); TaskManager.OnAction("game"); var fg = new games(); fg.initialization(); fg.FishOnly(); },
                ["相册"] = () => PhotoAlbum.Display(),
                ["album"] = () => PhotoAlbum.Display(),
                ["アルバム"] = () => PhotoAlbum.Display(),
                ["访客"] = () => NpcVisitor.Display(),
                ["visitor"] = () => NpcVisitor.Display(),
                ["訪問者"] = () => NpcVisitor.Display(),
                [lm("cmd_diary")] = () => CatDiary.Display(),
                [lm("cmd_task")] = () => TaskManager.Display(),
                [lm("cmd_whine")] = () => DoWhine(),
                [lm("cmd_gacha")] = () => DoGacha(),
                [lm("cmd_feast")] = () => DoFeast(),
                [lm("cmd_wish")] = () => DoWish(),
                [lm("cmd_tease")] = () => DoTease(),
                [lm("cmd_theater")] = () => DoTheater(),
                [lm("cmd_treasure")] = () => DoTreasure(),
                [lm("cmd_sign")] = () => DoRegister(),
                ["性格"] = () => PersonalitySystem.Display(),
                ["personality"] = () => PersonalitySystem.Display(),
                ["形象"] = () => AvatarSystem.Display(),
                ["avatar"] = () => AvatarSystem.Display(),
                ["语气"] = () => PersonalitySystem.DisplayTone(),
                ["tone"] = () => PersonalitySystem.DisplayTone(),
                ["口头禅"] = () => PersonalitySystem.DisplayCatchphrase(),
                ["catchphrase"] = () => PersonalitySystem.DisplayCatchphrase(),
                ["gui"] = () => DoGuiSwitch(),
                ["窗口"] = () => DoGuiSwitch(),
                ["远征"] = () => ExpeditionSystem.Display(),
                ["expedition"] = () => ExpeditionSystem.Display(),
            };
            // Lower-case exact nya commands. Commands that take arguments are matched by prefix in
            // ProcessPrefixCommand instead.
            _nyaCommands = new Dictionary<string, Action>
            {
                ["nya nya"] = () => DoNyaNya(),
                ["nya restart"] = () => DoNyaRestart(),
                ["nya save"] = () => { haogan.save(); ConsoleHelper.WriteSuccess(lm("ui_save_ok")); ConsoleHelper.WriteLine(); },
                ["nya help"] = () => DoNyaHelp(),
                ["nya gui"] = () => DoGuiSwitch(),
                ["nya archive"] = () => DoArchive(),
                ["nya history"] = () => DoArchive(),
                ["nya lang zh"] = () => SwitchLang("zh"),
                ["nya lang en"] = () => SwitchLang("en"),
                ["nya lang ja"] = () => SwitchLang("ja"),
                ["nya lang cn"] = () => SwitchLang("zh"),
                ["nya lang jp"] = () => SwitchLang("ja"),
                ["nya force-update"] = () => DoForceUpdate(),
                ["nya forceupdate"] = () => DoForceUpdate(),
                ["nya go"] = () => MapManager.ShowLocations(),
                ["nya shop"] = () => ShopManager.DisplayShop(),
                ["nya save list"] = () => DoNyaSaveList(),
                ["nya reg"] = () => DoNyaReg(),
                ["nya export"] = () => DoNyaExport(null),
                ["nya birthday"] = () => DoNyaBirthdayShow(),
            };
        }

        // ========== 指令处理 ==========
        private static void ProcessCommand(string cmd)
        {
            // ========== 带参数指令（先于精确匹配）==========
            if (cmd.StartsWith(LocManager.Get("cmd_useitem") + " ")) { DoUseItemById(cmd.Substring(LocManager.Get("cmd_useitem").Length + 1).Trim()); return; }
            // Argument commands are tested in this order before the exact table, and the first
            // matching prefix wins. The trailing space in each prefix leaves the bare command
            // words to the exact table. Feed and use both go through DoUseItemById; feed also
            // records the "feed" task.
            if (cmd.StartsWith(LocManager.Get("cmd_feed") + " ")) { DoUseItemById(cmd.Substring(LocManager.Get("cmd_feed").Length + 1).Trim(), isFeed: true); return; }
            // DoBuy parses the whole line again, starting after the buy word.
            if (cmd.StartsWith(LocManager.Get("cmd_buy") + " ")) { DoBuy(cmd); return; }
            // 出售道具：出售 <物品ID> [数量]
            if (cmd.StartsWith("出售 ") || cmd.StartsWith("sell "))
            {
                // Sell takes an id and an optional count capped at 99. A count that does not parse
                // means 1, and an id that does not parse does nothing at all. Example: "sell 3
                // 150" sells 99 of item 3.
                var sellArgs = cmd.Substring(cmd.IndexOf(' ') + 1).Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (sellArgs.Length >= 1 && int.TryParse(sellArgs[0], out int sellId))
                {
                    int sellCount = sellArgs.Length >= 2 && int.TryParse(sellArgs[1], out int parsedCount) ? Math.Min(parsedCount, 99) : 1;
                    ShopManager.SellItem(sellId, sellCount);
                }
                return;
            }
            // Go and goto both lead to Travel. The go prefix is checked first to choose which
            // length to cut.
            if (cmd.StartsWith(LocManager.Get("cmd_go") + " ") || cmd.StartsWith(LocManager.Get("cmd_goto") + " ")) { string goPrefix = LocManager.Get("cmd_go") + " "; MapManager.Travel(cmd.StartsWith(goPrefix) ? cmd.Substring(goPrefix.Length).Trim() : cmd.Substring(LocManager.Get("cmd_goto").Length + 1).Trim()); return; }

            // ---- 花园 ----
            if (cmd.StartsWith("plant ") || cmd.StartsWith("种植 "))
            {
                // plant passes its number straight to PlantAuto, the same zero-based index DoBuy
                // uses for seeds 20–27. A non-number shows the garden.
                if (int.TryParse(cmd.Substring(cmd.IndexOf(' ') + 1).Trim(), out int ci)) GardenSystem.PlantAuto(ci);
                else GardenSystem.Display();
                return;
            }
            if (cmd.StartsWith("harvest ") || cmd.StartsWith("收获 "))
            {
                // harvest takes a one-based slot and passes slot - 1.
                if (int.TryParse(cmd.Substring(cmd.IndexOf(' ') + 1).Trim(), out int hi)) GardenSystem.Harvest(hi - 1);
                else GardenSystem.Display();
                return;
            }
            // && binds tighter than ||, so this matches "chat …" or any line starting with 与 that
            // does not end with 玩耍. Lines ending with 玩耍 go to the play branch below.
            if (cmd.StartsWith("chat ") || cmd.StartsWith("与") && !cmd.EndsWith("玩耍"))
            {
                string npcName = cmd.Substring(cmd.IndexOf(' ') + 1).Trim();
                // A trailing 聊天 is cut from the name.
                if (npcName.EndsWith("聊天")) npcName = npcName.Substring(0, npcName.Length - 2).Trim();
                NpcVisitor.Chat(npcName);
                return;
            }
            // Same precedence: "play …", "玩耍 …", or a line that starts with 与 and ends with 玩耍.
            // Example: "与Kiki玩耍" has no space, so IndexOf gives -1 and the whole line is taken.
            // The markers are then trimmed off, leaving "Kiki".
            if (cmd.StartsWith("play ") || cmd.StartsWith("玩耍 ") || cmd.StartsWith("与") && cmd.EndsWith("玩耍"))
            {
                string npcName = cmd.Substring(cmd.IndexOf(' ') + 1).Trim();
                if (npcName.StartsWith("与") && npcName.EndsWith("玩耍")) npcName = npcName.Substring(1, npcName.Length - 3).Trim();
                NpcVisitor.Play(npcName);
                return;
            }
            if (cmd.StartsWith("送") || cmd.StartsWith("gift "))
            {
                // "送 <名字> <道具ID>"
                var parts = cmd.Substring(cmd.IndexOf(' ') + 1).Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // The last token must be the item id, and everything between the command and it is
                // the name. Example: "gift Snow Bell 4" gives the name "Snow Bell" and id 4.
                if (parts.Length >= 2 && int.TryParse(parts[parts.Length - 1], out int giftId))
                {
                    string gname = string.Join(" ", parts, 0, parts.Length - 1);
                    NpcVisitor.GiveGift(gname, giftId);
                }
                return;
            }
            if (cmd.StartsWith("兑换 ") || cmd.StartsWith("reward "))
            {
                if (int.TryParse(cmd.Substring(cmd.IndexOf(' ') + 1).Trim(), out int ri))
                    ShopManager.RedeemReward(ri);
                return;
            }
            if (cmd.StartsWith("施肥 ") || cmd.StartsWith("fertilize "))
            {
                // fertilize also takes a one-based slot.
                if (int.TryParse(cmd.Substring(cmd.IndexOf(' ') + 1).Trim(), out int fi)) GardenSystem.Fertilize(fi - 1);
                return;
            }
            if (cmd.StartsWith("换装 ") || cmd.StartsWith("dress "))
            { WardrobeSystem.Wear(cmd.Substring(cmd.IndexOf(' ') + 1).Trim()); return; }
            if (cmd.StartsWith("戴 ") || cmd.StartsWith("wearacc "))
            { AccessorySystem.Wear(cmd.Substring(cmd.IndexOf(' ') + 1).Trim()); return; }
            if (cmd.StartsWith("买配饰 ") || cmd.StartsWith("buyacc "))
            { AccessorySystem.Buy(cmd.Substring(cmd.IndexOf(' ') + 1).Trim()); return; }
            if (cmd.StartsWith("买衣 ") || cmd.StartsWith("buydress "))
            { WardrobeSystem.Buy(cmd.Substring(cmd.IndexOf(' ') + 1).Trim()); return; }
            if (cmd.StartsWith("工作 ") || cmd.StartsWith("work "))
            { CareerSystem.Work(cmd.Substring(cmd.IndexOf(' ') + 1).Trim()); return; }
            if (cmd.StartsWith("主题 ") || cmd.StartsWith("theme "))
            { ThemeSystem.Switch(cmd.Substring(cmd.IndexOf(' ') + 1).Trim()); return; }
            if (cmd.StartsWith("回放 ") || cmd.StartsWith("replay "))
            {
                // replay passes its number unchanged.
                if (int.TryParse(cmd.Substring(cmd.IndexOf(' ') + 1).Trim(), out int ri)) ReplaySystem.Replay(ri);
                return;
            }
            if (cmd.StartsWith("买货 ") || cmd.StartsWith("buygood "))
            { MarketSystem.BuyGood(cmd.Substring(cmd.IndexOf(' ') + 1).Trim()); return; }
            if (cmd.StartsWith("卖货 ") || cmd.StartsWith("sellgood "))
            { MarketSystem.SellGood(cmd.Substring(cmd.IndexOf(' ') + 1).Trim()); return; }
            if (cmd.StartsWith("开店 ") || cmd.StartsWith("shopopen "))
            { NekoShopSystem.Open(cmd.Substring(cmd.IndexOf(' ') + 1).Trim()); return; }
            // stock and price fall back to showing the shop when the argument is not a number.
            if (cmd.StartsWith("进货 ") || cmd.StartsWith("stock "))
            { if (int.TryParse(cmd.Substring(cmd.IndexOf(' ') + 1).Trim(), out int si)) NekoShopSystem.Restock(si); else NekoShopSystem.Display(); return; }
            if (cmd.StartsWith("定价 ") || cmd.StartsWith("price "))
            { if (int.TryParse(cmd.Substring(cmd.IndexOf(' ') + 1).Trim(), out int pi)) NekoShopSystem.SetPrice(pi); else NekoShopSystem.Display(); return; }
            if (cmd.StartsWith("参赛 ") || cmd.StartsWith("compete "))
            { SportsDaySystem.Compete(cmd.Substring(cmd.IndexOf(' ') + 1).Trim()); return; }
            if (cmd.StartsWith("性格 ") || cmd.StartsWith("personality "))
            {
                string arg = cmd.Substring(cmd.IndexOf(' ') + 1).Trim();
                // A lock argument toggles the lock instead of setting a personality with that
                // name.
                if (arg == "锁定" || arg == "lock") { PersonalitySystem.ToggleLock(); return; }
                PersonalitySystem.Set(arg); return;
            }
            if (cmd.StartsWith("形象 ") || cmd.StartsWith("avatar "))
            {
                string arg = cmd.Substring(cmd.IndexOf(' ') + 1).Trim();
                if (arg == "重置" || arg == "reset") { AvatarSystem.Reset(); return; }
                // The expr and color sub-commands take the text after their own first space. Any
                // other argument just shows the avatar.
                if (arg.StartsWith("表情 ") || arg.StartsWith("expr ")) { AvatarSystem.SetExpr(arg.Substring(arg.IndexOf(' ') + 1).Trim()); return; }
                if (arg.StartsWith("颜色 ") || arg.StartsWith("color ")) { AvatarSystem.SetColor(arg.Substring(arg.IndexOf(' ') + 1).Trim()); return; }
                AvatarSystem.Display(); return;
            }
            if (cmd.StartsWith("口头禅 ") || cmd.StartsWith("catchphrase "))
            {
                string arg = cmd.Substring(cmd.IndexOf(' ') + 1).Trim();
                // A clear argument removes the catchphrase instead of setting it to that word.
                if (arg == "清除" || arg == "clear") { PersonalitySystem.ClearCatchphrase(); return; }
                PersonalitySystem.SetCatchphrase(arg); return;
            }
            if (cmd.StartsWith("语气 ") || cmd.StartsWith("tone "))
            { PersonalitySystem.SetTone(cmd.Substring(cmd.IndexOf(' ') + 1).Trim()); return; }
            if (cmd.StartsWith("出发 ") || cmd.StartsWith("depart "))
            { ExpeditionSystem.Depart(cmd.Substring(cmd.IndexOf(' ') + 1).Trim()); return; }
            // This prefix is skipped when the whole line is itself an exact command.
            if ((cmd.StartsWith("cook ") || cmd.StartsWith("烹饪 ")) && !_exactCommands.ContainsKey(cmd))
            { CookingSystem.Cook(cmd.Substring(cmd.IndexOf(' ') + 1).Trim()); return; }

            // ========== 精确匹配（字典查找）==========
            if (_exactCommands.TryGetValue(cmd, out var action))
            {
                ConsoleHelper.DebugLog("-> 执行: " + cmd);
                action();
                return;
            }

            // Reached only when the line matched neither a prefix nor an exact key.
            ConsoleHelper.WriteSystem(LocManager.Get("ui_unknown_cmd"));
            ConsoleHelper.WriteLine();
        }

        // ========== nya/喵喵 前缀指令 ==========

        /// <summary>匹配并执行 "nya ..." / "喵喵" 前缀指令</summary>
        private static bool ProcessPrefixCommand(string cmd)
        {
            // 喵喵 前缀处理
            if (cmd.StartsWith("喵喵"))
            {
                // Any line starting with 喵喵 is answered with "喵!" once for each character of the
                // whole line, and no other dispatch runs. Example: a four-character line gives
                // four repeats.
                var s = "";
                for (int i = 0; i < cmd.Length; i++) s += "喵!";
                ConsoleHelper.WriteCat(s);
                ConsoleHelper.WriteLine();
                return true;
            }
            // nya is matched without regard to case. Once it matches, this method returns true
            // even for unknown nya commands, so such lines never reach ProcessCommand.
            if (!cmd.StartsWith("nya", StringComparison.OrdinalIgnoreCase))
                return false;

            // The lower-cased copy is used for matching. Handlers that read text after the prefix
            // are given the original cmd.
            var lower = cmd.ToLowerInvariant();
            // 精确匹配: nya nya, nya restart, nya save, nya help, nya gui, nya reg, nya force-update
            if (_nyaCommands.TryGetValue(lower, out var action))
            {
                action();
                return true;
            }

            // 带子参数的 nya 指令
            if (lower.StartsWith("nya echo ")) DoNyaEcho(cmd);
            else if (lower.StartsWith("nya call ")) DoNyaCall(cmd);
            else if (lower.StartsWith("nya name ")) DoNyaName(cmd);
            else if (lower.StartsWith("nya value")) DoNyaValue(cmd);
            else if (lower.StartsWith("nya export ")) DoNyaExport(cmd.Substring(11).Trim());
            else if (lower.StartsWith("nya save "))
            {
                // 9 is the length of "nya save ". This branch slices the lower-cased copy, while
                // export, birthday and lang load slice the original cmd so their arguments keep
                // their case. Only list, 1–3, delete 1–3 and load 1–3 are handled; any other
                // argument does nothing and prints nothing.
                string arg = lower.Substring(9).Trim();
                if (arg == "list") DoNyaSaveList();
                else if (arg == "delete 1" || arg == "delete 2" || arg == "delete 3") DoNyaSaveDelete(int.Parse(arg.Substring(7)));
                else if (arg == "1" || arg == "2" || arg == "3") DoNyaSaveSlot(int.Parse(arg));
                else if (arg == "load 1" || arg == "load 2" || arg == "load 3") DoNyaLoadSlot(int.Parse(arg.Substring(5)));
            }
            else if (lower.StartsWith("nya birthday "))
            {
                // If only spaces follow "nya birthday ", the stored date is shown instead of set.
                if (cmd.Substring(13).Trim().Length > 0) DoNyaBirthday(cmd);
                else DoNyaBirthdayShow();
            }
            else if (lower.StartsWith("nya lang load "))
                DoNyaLangLoad(cmd.Substring(14).Trim());
            else if (lower == "nya lang path")
                DoNyaLangPath();
            else if (lower == "nya lang reset")
                DoNyaLangReset();
            else
            {
                ConsoleHelper.WriteSystem(LocManager.Get("ui_unknown_cmd"));
                ConsoleHelper.WriteLine();
            }
            return true;
        }

        // ========== 核心指令实现 ==========

        private static void DoPet()
        {
            // Affection gain is built as a sum. It starts at 1, or 2 on a double-affection day,
            // and adds the growth stage bonus, the charm Lv3 and Lv5 perks, and the wardrobe,
            // accessory and personality bonuses; then the mood modifier is added. Example: a
            // double day with charm Lv3, mood -1 and the rest 0 gives bonus 3 and a total of 2
            // gained.
            ConsoleHelper.DebugLog("互动: pet(摸头)");
            var r = LocManager.Get("pet_resp").Split('|');
            // pet_resp is one '|'-separated localised string, and a random piece of it is shown.
            ConsoleHelper.WriteCat(r[rand.Next(0, r.Length)]);
            ConsoleHelper.WriteLine();
            int bonus = IsDoubleAffection() ? 2 : 1;
            bonus += GrowthStage.GetAffectionBonus("pet"); // 成长阶段加成
            if (SkillTree.HasPerk("charm", 3)) bonus++;
            if (SkillTree.HasPerk("charm", 5)) bonus++;
            bonus += WardrobeSystem.GetInteractionBonus("pet");
            bonus += AccessorySystem.GetInteractionBonus("pet");
            bonus += PersonalitySystem.GetInteractionBonus("pet");
            int totalAffection = bonus + MoodSystem.GetAffectionModifier();
            // change takes a size and a direction flag, so a negative total is applied as a loss
            // of its absolute value.
            haogan.change(totalAffection >= 0 ? totalAffection : -totalAffection, totalAffection >= 0);
            haogan.save();
            // Every interaction spends one action and saves days at once.
            days.change_action(1); days.save();
            TaskManager.OnAction("pet");
            MoodSystem.OnInteraction("pet");
            PersonalitySystem.RecordInteraction("pet"); MemorySystem.RecordInteraction("pet");
            // Only the first pet ever adds the first_pet photo; later calls do nothing.
            PhotoAlbum.Snap("first_pet");
            CountAndAchieve("cnt_pet", 50, "pet_50");
            RollItemDrops();
            // The message depends on bonus before the mood modifier, so it shows whenever any
            // bonus source added to the base.
            if (bonus > 1) ConsoleHelper.WriteSuccess(LocManager.Get("fortune_bonus"));
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// Uses the same affection formula as DoPet with "hug" ids, but prints no bonus message.
        /// </summary>
        private static void DoHug()
        {
            ConsoleHelper.DebugLog("互动: hug(抱抱)");
            var r = LocManager.Get("hug_resp").Split('|');
            ConsoleHelper.WriteCat(r[rand.Next(0, r.Length)]);
            ConsoleHelper.WriteLine();
            int bonus = IsDoubleAffection() ? 2 : 1;
            bonus += GrowthStage.GetAffectionBonus("hug"); // 成长阶段加成
            if (SkillTree.HasPerk("charm", 3)) bonus++;
            if (SkillTree.HasPerk("charm", 5)) bonus++;
            bonus += WardrobeSystem.GetInteractionBonus("hug");
            bonus += AccessorySystem.GetInteractionBonus("hug");
            bonus += PersonalitySystem.GetInteractionBonus("hug");
            int totalAffection = bonus + MoodSystem.GetAffectionModifier();
            haogan.change(totalAffection >= 0 ? totalAffection : -totalAffection, totalAffection >= 0);
            haogan.save();
            days.change_action(1); days.save();
            TaskManager.OnAction("hug");
            MoodSystem.OnInteraction("hug");
            PersonalitySystem.RecordInteraction("hug"); MemorySystem.RecordInteraction("hug");
            PhotoAlbum.Snap("first_hug");
            CountAndAchieve("cnt_hug", 50, "hug_50");
            RollItemDrops();
            ConsoleHelper.WriteLine();
        }

        private static void DoMute()
        {
            // Muting costs 10 affection and an action. It writes "true" to the speak file so the
            // mute survives a restart, and then sets jinyan. If already muted, nothing changes.
            if (!jinyan)
            {
                haogan.speak(false);
                ConsoleHelper.WriteCat(LocManager.Get("mute_on", name));
                ConsoleHelper.WriteLine();
                haogan.change(10, false);
                haogan.save();
                days.change_action(1); days.save();
                SaveHelper.WriteAllText(Constants.SpeakFile, "true");
                jinyan = true;
                return;
            }
            ConsoleHelper.WriteSystem(LocManager.Get("mute_already", name));
            ConsoleHelper.WriteLine();
        }

        private static void DoUnmute()
        {
            // Unmuting gives 1 affection and starts speaking with the same arguments
            // InitSpeakState uses. It writes "false" to the speak file and requests mute_cycle on
            // every unmute.
            if (jinyan)
            {
                ConsoleHelper.WriteSuccess(LocManager.Get("unmute_ok", name));
                ConsoleHelper.WriteCat(LocManager.Get("unmute_cat"));
                ConsoleHelper.WriteLine();
                haogan.change(1, true);
                haogan.save();
                days.change_action(1); days.save();
                haogan.speak(true);
                haogan.speak(30000, 300000);
                SaveHelper.WriteAllText(Constants.SpeakFile, "false");
                jinyan = false;
                achievements?.Unlock("mute_cycle");
                return;
            }
            ConsoleHelper.WriteSystem(LocManager.Get("unmute_not", name));
            ConsoleHelper.WriteLine();
        }

        private static void DoReset()
        {
            // Only the exact reply "y" wipes the data directory. The restart passes save=false so
            // the in-memory state is not written back over the wiped directory.
            ConsoleHelper.WriteError(LocManager.Get("reset_confirm"));
            ConsoleHelper.WriteLine();
            if (Ui.ReadLine() == "y")
            {
                ConsoleHelper.WriteSystem(LocManager.Get("reset_ing"));
                ConsoleHelper.Sleep(1000);
                SaveHelper.DeleteDataDir();
                ConsoleHelper.WriteLine();
                ConsoleHelper.WriteSystem(LocManager.Get("reset_done"));
                ConsoleHelper.Sleep(3000);
                SafeRestart(null, false);
            }
            else
                ConsoleHelper.WriteSystem(LocManager.Get("reset_cancel"));
        }

        private static void DoPlayGame()
        {
            // The action is spent before the game runs, whatever the result.
            ConsoleHelper.DebugLog("互动: game(小游戏)");
            days.change_action(1); days.save();
            games game = new games();
            game.initialization();
            game.start();
            TaskManager.OnAction("game");
            PhotoAlbum.Snap("first_game");
        }

        private static void DoUseItem(bool isFeed = false)
        {
            // Lists the items, then reads an index. A non-number, where int.Parse throws, or any
            // exception from useitem shows the failure line. Tasks are credited only when useitem
            // returns normally.
            ConsoleHelper.DebugLog(isFeed ? "使用物品(喂食)" : "使用物品");
            ConsoleHelper.WriteCat(LocManager.Get("ui_use_prompt", master));
            item.getitemlist();
            try
            {
                int idx = int.Parse(Ui.ReadLine());
                item.useitem(idx, 1);
                TaskManager.OnAction("use");
                if (isFeed) TaskManager.OnAction("feed");
            }
            catch
            {
                ConsoleHelper.WriteCat(LocManager.Get("ui_use_fail", master));
            }
        }

        private static void DoUseItemById(string idStr, bool isFeed = false)
        {
            // Same as DoUseItem, but with the id taken from the command text and no list shown.
            if (int.TryParse(idStr, out int idx))
            {
                item.useitem(idx, 1);
                TaskManager.OnAction("use");
                if (isFeed) TaskManager.OnAction("feed");
            }
            else
            {
                ConsoleHelper.WriteCat(LocManager.Get("ui_use_fail", master));
            }
        }

        private static void DoRegister()
        {
            // A first-ever sign-in creates the count, last-date and streak files at 1 and gives 10
            // coins and an item. Later sign-ins succeed only on a calendar day after the stored
            // date. Rewards are 10 coins, 15 from a 3-day streak, or 25 plus an extra item and
            // streak_7 from 7 days. Luck Lv2 adds 5 coins, and one random item is always given.
            if (SaveHelper.FileExists(Constants.RegisterFile))
            {
                DateTime lastDate;
                if (!DateTime.TryParse(SaveHelper.ReadFirstLine(Constants.RegisterLastFile), out lastDate))
                {
                    ConsoleHelper.WriteSystem(LocManager.Get("sys_sign_error"));
                    ConsoleHelper.WriteLine();
                    // An unparsable stored date becomes MinValue, so riqiduibi lets the sign-in
                    // through.
                    lastDate = DateTime.MinValue;
                }

                if (riqiduibi(lastDate, DateTime.Now))
                {
                    int count;
                    // A missing count line counts as 0 before the increment.
                    int.TryParse(SaveHelper.ReadFirstLine(Constants.RegisterFile) ?? "0", out count);
                    count++;
                    SaveHelper.WriteAllText(Constants.RegisterFile, count.ToString());
                    // The date is stored with DateTime.ToString() in the current culture, which
                    // DateTime.TryParse reads back at the next sign-in.
                    SaveHelper.WriteAllText(Constants.RegisterLastFile, DateTime.Now.ToString());

                    // lastDate is the previous sign-in read before the file was overwritten.
                    // CalcStreak also saves the new streak.
                    int streak = CalcStreak(lastDate);
                    int bonusCoins = 10;
                    string bonusText = "";
                    if (streak >= 7)
                    {
                        bonusCoins = 25;
                        bonusText = LocManager.Get("sign_streak7", streak);
                        // This item comes on top of the one given below, so a 7-day streak gives
                        // two.
                        item.randomgetitem(1);
                        achievements?.Unlock("streak_7");
                    }
                    else if (streak >= 3)
                    {
                        bonusCoins = 15;
                        bonusText = LocManager.Get("sign_streak3", streak);
                    }

                    ConsoleHelper.WriteSuccess(LocManager.Get("sign_ok", GetCallerName(), count) + bonusText);
                    ConsoleHelper.WriteLine();
                    item.randomgetitem(1);
                    if (SkillTree.HasPerk("luck", 2)) bonusCoins += 5;
                    ShopManager.AddCoins(bonusCoins);
                    ConsoleHelper.WriteLine();
                    achievements?.CheckRegisterAchievements(count);
                    TaskManager.OnAction("sign");
                    PhotoAlbum.Snap("first_sign");
                }
                else
                {
                    ConsoleHelper.WriteCat(LocManager.Get("sign_fail", GetCallerName()));
                    ConsoleHelper.WriteLine();
                }
            }
            else
            {
                SaveHelper.WriteAllText(Constants.RegisterFile, "1");
                SaveHelper.WriteAllText(Constants.RegisterLastFile, DateTime.Now.ToString());
                SaveHelper.WriteAllText(Constants.StreakFile, "1");
                // The first-time path builds the caller name inline, with the same fallback as
                // GetCallerName.
                string c = SaveHelper.FileExists(Constants.CallFile) ? SaveHelper.ReadAllText(Constants.CallFile)?.Trim() : "";
                string callName = !string.IsNullOrEmpty(c) ? c : LocManager.Get("sys_nya_default_caller");
                ConsoleHelper.WriteSuccess(LocManager.Get("sign_ok_new", callName, 1));
                ShopManager.AddCoins(10);
                item.randomgetitem(1);
                ConsoleHelper.WriteLine();
                TaskManager.OnAction("sign");
            }
        }

        /// <summary>
        /// Handles "nya echo &lt;text&gt; [-r n]". It repeats the text n times, at most 10, with
        /// 0.8 s pauses. The text runs from index 9 to one character before "-r", which drops the
        /// separating space. Example: "nya echo hi -r 2" has rIdx 12, so the text is Substring(9,
        /// 2) = "hi", printed twice.
        /// </summary>
        private static void DoNyaEcho(string cmd)
        {
            try
            {
                int rIdx = cmd.IndexOf("-r");
                if (rIdx > 0)
                {
                    int count = int.Parse(cmd.Substring(rIdx + 2).Trim());
                    // A count above 10 is refused with the limit message.
                    if (count <= 10)
                    {
                        string text = cmd.Substring(9, rIdx - 10);
                        for (int i = 0; i < count; i++)
                        {
                            ConsoleHelper.WriteCat(text + LocManager.Get("sys_nya_echo_suffix"));
                            ConsoleHelper.WriteLine();
                            ConsoleHelper.Sleep(800);
                        }
                    }
                    else
                    {
                        ConsoleHelper.WriteCat(LocManager.Get("sys_nya_echo_limit"));
                        ConsoleHelper.WriteLine();
                    }
                }
                else
                {
                    ConsoleHelper.WriteCat(cmd.Substring(9) + LocManager.Get("sys_nya_echo_suffix"));
                    ConsoleHelper.WriteLine();
                }
            }
            catch
            {
                // Any parse failure falls back to echoing everything after "nya echo " once,
                // including the "-r" part.
                ConsoleHelper.WriteCat(cmd.Substring(9) + LocManager.Get("sys_nya_echo_suffix"));
                ConsoleHelper.WriteLine();
            }
        }

        private static void DoNyaCall(string cmd)
        {
            // Everything after "nya call " is stored untrimmed and becomes master at once.
            SaveHelper.WriteAllText(Constants.CallFile, cmd.Substring(9));
            master = cmd.Substring(9);
            ConsoleHelper.WriteSuccess(LocManager.Get("ui_call_ok"));
            ConsoleHelper.WriteLine();
        }

        private static void DoNyaNya()
        {
            if (SaveHelper.FileExists(Constants.CallFile))
            {
                string caller = SaveHelper.ReadAllText(Constants.CallFile)?.Trim();
                // caller can be empty text when the file is empty.
                ConsoleHelper.WriteCat(LocManager.Get("ui_nya_nya_call", caller));
            }
            else
                ConsoleHelper.WriteCat(LocManager.Get("ui_nya_nya"));
            ConsoleHelper.WriteLine();
        }

        private static void DoNyaName(string cmd)
        {
            // Everything after "nya name " is stored untrimmed and becomes the cat's name at once.
            SaveHelper.WriteAllText(Constants.NameFile, cmd.Substring(9));
            name = cmd.Substring(9);
            ConsoleHelper.WriteSuccess(LocManager.Get("ui_setting_name"));
            ConsoleHelper.WriteLine();
        }

        private static void DoNyaRestart()
        {
            // 重启进程：保留模式和会话开关
            SafeRestart();
        }

        private static void DoNyaHelp()
        {
            // 先读本地帮助文件，读不到再尝试镜像。
            // 先按语言加载对应帮助文件
            string suffix = LocManager.CurrentLang == "en" ? "_en" : LocManager.CurrentLang == "ja" ? "_ja" : "";
            // For en and ja it tries help_en.txt or help_ja.txt, otherwise help.txt, all relative
            // to the working directory. If the file cannot be read, the help for the current
            // language is downloaded.
            string f = "help" + suffix + ".txt";
            if (!File.Exists(f)) f = "help.txt"; // fallback到中文

            if (File.Exists(f))
            {
                // A read failure falls through to the download.
                try { ConsoleHelper.WriteSystem(File.ReadAllText(f, Encoding.UTF8)); ConsoleHelper.WriteLine(); return; } catch { }
            }
            try
            {
                using (var wc = NewWebClient())
                {
                    string url = LocManager.CurrentLang == "en"
                        ? Constants.HelpUrlEn
                        : LocManager.CurrentLang == "ja"
                        ? Constants.HelpUrlJa
                        : Constants.HelpUrl;
                    byte[] data = wc.DownloadData(Constants.ServerUrl(url));
                    ConsoleHelper.WriteSystem(Encoding.UTF8.GetString(data));
                    ConsoleHelper.WriteLine();
                }
            }
            catch
            {
                ConsoleHelper.WriteError(LocManager.Get("nya_help_fail"));
            }
        }

        // ---- nya save 存档槽管理 ----
        private static void DoNyaSaveList()
        {
            ConsoleHelper.DrawBox(LocManager.Get("save_slot_list"), ConsoleColor.Cyan);
            ConsoleHelper.WriteLine();
            for (int i = 1; i <= 3; i++)
            {
                // Null means an empty slot. Otherwise the info must have six '|'-separated fields,
                // or the format arguments below throw.
                string info = SaveHelper.GetSlotInfo(i);
                if (info != null)
                {
                    var p = info.Split('|');
                    ConsoleHelper.WriteColoredLine(string.Format("  " + LocManager.Get("save_slot_info"), p[0], p[1], p[2], p[3], p[4], p[5]), ConsoleColor.White);
                }
                else
                    ConsoleHelper.WriteColoredLine($"  [{i}] " + LocManager.Get("save_slot_empty"), ConsoleColor.DarkGray);
            }
            ConsoleHelper.WriteLine();
        }

        private static void DoNyaSaveSlot(int slot)
        {
            if (SaveHelper.BackupToSlot(slot))
            {
                ConsoleHelper.WriteSuccess(LocManager.Get("save_slot_ok", slot));
                // 检查是否用满3个槽成就
                MarkerManager.Set("save_used_" + slot, "1");
                // save_master unlocks once all three slots have each been written at least once,
                // tracked by per-slot markers.
                if (MarkerManager.Has("save_used_1") && MarkerManager.Has("save_used_2") && MarkerManager.Has("save_used_3"))
                    achievements?.Unlock("save_master");
            }
            else ConsoleHelper.WriteError(LocManager.Get("save_slot_fail"));
            ConsoleHelper.WriteLine();
        }

        private static void DoNyaLoadSlot(int slot)
        {
            ConsoleHelper.WriteSystem(LocManager.Get("save_slot_load_confirm"));
            // The answer is trimmed and compared without regard to case, unlike DoReset. After a
            // restore the restart skips saving, so the restored files are kept.
            if (Ui.ReadLine()?.Trim().ToLower() == "y")
            {
                if (SaveHelper.RestoreFromSlot(slot))
                {
                    ConsoleHelper.WriteSuccess(LocManager.Get("save_slot_load_ok", slot));
                    ConsoleHelper.Sleep(1000);
                    SafeRestart(null, false);
                }
            }
        }

        private static void DoNyaSaveDelete(int slot)
        {
            // Prints only a blank line when DeleteSlot returns false.
            if (SaveHelper.DeleteSlot(slot)) ConsoleHelper.WriteSuccess(LocManager.Get("save_slot_deleted", slot));
            ConsoleHelper.WriteLine();
        }

        private static void DoNyaReg()
        {
            // Shows the count and last sign-in as raw file text. Four message variants cover
            // whether a record and a call name exist.
            if (SaveHelper.FileExists(Constants.RegisterFile))
            {
                string count = SaveHelper.ReadFirstLine(Constants.RegisterFile);
                string lastDate = SaveHelper.ReadFirstLine(Constants.RegisterLastFile);
                string caller = SaveHelper.FileExists(Constants.CallFile) ? SaveHelper.ReadAllText(Constants.CallFile)?.Trim() : "";
                if (!string.IsNullOrEmpty(caller))
                    ConsoleHelper.WriteCat(LocManager.Get("nya_reg_info", caller, count, lastDate));
                else
                    ConsoleHelper.WriteCat(LocManager.Get("nya_reg_no_call", count, lastDate));
            }
            else
            {
                string caller = SaveHelper.FileExists(Constants.CallFile) ? SaveHelper.ReadAllText(Constants.CallFile)?.Trim() : "";
                if (!string.IsNullOrEmpty(caller))
                    ConsoleHelper.WriteCat(LocManager.Get("nya_reg_none", caller));
                else
                    ConsoleHelper.WriteCat(LocManager.Get("nya_reg_no_call_none"));
            }
            ConsoleHelper.WriteLine();
        }

        // ---- nya export 导出语言文件(语言作者工具)----
        private static void DoNyaExport(string lang)
        {
            // No argument exports the current language, "all" exports every language into
            // lang.json, and any other value exports that language. Files go in the 猫娘的小本本 folder
            // under the working directory.
            string json, relPath, msg;
            if (string.IsNullOrEmpty(lang))
            {
                json = LocManager.ExportCurrentLang();
                relPath = Path.Combine("猫娘的小本本", "lang_" + LocManager.CurrentLang + ".json");
                msg = LocManager.Get("sys_export_ok", LocManager.CurrentLang, relPath);
            }
            else if (lang.ToLowerInvariant() == "all")
            {
                json = LocManager.ExportAllLangs();
                relPath = Path.Combine("猫娘的小本本", "lang.json");
                msg = LocManager.Get("sys_export_ok", "all", relPath);
            }
            else
            {
                json = LocManager.ExportLang(lang);
                // A null export means the language is unknown, and nothing is written.
                if (json == null) { ConsoleHelper.WriteError(LocManager.Get("sys_export_bad_lang", lang)); ConsoleHelper.WriteLine(); return; }
                relPath = Path.Combine("猫娘的小本本", "lang_" + lang.ToLowerInvariant() + ".json");
                msg = LocManager.Get("sys_export_ok", lang.ToLowerInvariant(), relPath);
            }
            try
            {
                Directory.CreateDirectory("猫娘的小本本");
                File.WriteAllText(relPath, json, Encoding.UTF8);
                ConsoleHelper.WriteSuccess(msg);
            }
            catch (Exception e)
            {
                ConsoleHelper.WriteError(LocManager.Get("sys_export_fail", e.Message));
            }
            ConsoleHelper.WriteLine();
        }

        private static void RestartApp()
        {
            SafeRestart();
        }

        /// <summary>外部语言包加载 + 重启</summary>
        private static void DoNyaLangLoad(string filePath)
        {
            // Quotes around the path are stripped. A null result from SetExternalPath means
            // success and restarts the process, so the pack is read at startup; any other result
            // is shown as the error.
            filePath = filePath.Trim('"').Trim();
            string err = LocManager.SetExternalPath(filePath);
            if (err == null)
            {
                ConsoleHelper.WriteSuccess("Lang loaded: " + filePath);
                ConsoleHelper.WriteSystem(LocManager.Get("sys_lang_restart"));
                ConsoleHelper.WriteLine();
                ConsoleHelper.Sleep(800);
                RestartApp();
            }
            else
            {
                ConsoleHelper.WriteError("Lang fail: " + err);
                ConsoleHelper.WriteLine();
            }
        }

        /// <summary>查看当前语言来源</summary>
        private static void DoNyaLangPath()
        {
            // A null external path means the built-in pack is in use.
            string ext = LocManager.GetExternalPath();
            ConsoleHelper.WriteSystem(ext != null ? "Lang: " + ext : "Lang: (built-in)");
            ConsoleHelper.WriteLine();
        }

        /// <summary>恢复内置语言包 + 重启</summary>
        private static void DoNyaLangReset()
        {
            LocManager.ResetExternalPath();
            ConsoleHelper.WriteSuccess("Lang: (built-in)");
            ConsoleHelper.WriteSystem(LocManager.Get("sys_lang_restart"));
            ConsoleHelper.WriteLine();
            ConsoleHelper.Sleep(800);
            RestartApp();
        }

        private static void DoNyaBirthday(string cmd)
        {
            // Accepts only two digits, a dash and two digits, the same MM-dd shape
            // CheckMasterBirthday compares against. Only the shape is checked, not whether such a
            // month and day exist.
            string dateStr = cmd.Substring("nya birthday ".Length).Trim();
            if (Regex.IsMatch(dateStr, @"^\d{2}-\d{2}$"))
            {
                MarkerManager.Set("master_birthday", dateStr);
                ConsoleHelper.WriteSuccess(LocManager.Get("mbday_set", dateStr));
                ConsoleHelper.WriteLine();
            }
            else
            {
                ConsoleHelper.WriteCat(LocManager.Get("mbday_format"));
                ConsoleHelper.WriteLine();
            }
        }

        private static void DoNyaBirthdayShow()
        {
            string d = MarkerManager.Get("master_birthday");
            if (!string.IsNullOrEmpty(d))
                ConsoleHelper.WriteSystem(LocManager.Get("mbday_show", d));
            else
                ConsoleHelper.WriteSystem(LocManager.Get("mbday_none"));
            ConsoleHelper.WriteLine();
        }

        private static void CheckMasterBirthday()
        {
            // Runs when the stored MM-dd equals today's and
            // MarkerManager.CheckDaily("mbday_event") lets it through. It gives three items and 5
            // affection.
            string bday = MarkerManager.Get("master_birthday");
            if (string.IsNullOrEmpty(bday)) return;
            // Today in the same MM-dd form as the stored value, so a plain string comparison is
            // enough.
            string today = DateTime.Now.ToString("MM-dd");
            if (bday != today) return;
            if (!MarkerManager.CheckDaily("mbday_event")) return;
            ConsoleHelper.WriteLine();
            ConsoleHelper.DrawSeparator('*', 36, ConsoleColor.Magenta);
            ConsoleHelper.WriteColoredLine(LocManager.Get("mbday_title", master), ConsoleColor.Magenta);
            ConsoleHelper.WriteLine();
            var lines = LocManager.GetList("mbday_lines");
            foreach (var l in lines)
                ConsoleHelper.WriteCat(l.Replace("{0}", name).Replace("{1}", master));
            ConsoleHelper.WriteLine();
            item.randomgetitem(3);
            haogan.change(5, true);
            haogan.save();
            ConsoleHelper.WriteSuccess(LocManager.Get("mbday_gift"));
            ConsoleHelper.WriteLine();
            ConsoleHelper.DrawSeparator('*', 36, ConsoleColor.Magenta);
            ConsoleHelper.WriteLine();
        }

        private static void DoNyaValue(string cmd)
        {
            // Takes the text after the nine-character "nya value" prefix. Anything that is not an
            // integer shows the bad-number line and changes nothing.
            if (int.TryParse(cmd.Substring(9).Trim(), out int val))
            {
                val = Math.Max(0, Math.Min(val, Constants.MaxAffection)); // 范围钳制 0~999
                haogan.value(val);
                haogan.save();
                ConsoleHelper.UpdateTitle();
            }
            else
            {
                ConsoleHelper.WriteCat(LocManager.Get("nya_bad_number"));
                ConsoleHelper.WriteLine();
            }
        }

        private static void DoAbout()
        {
            // Downloads the about text for the current language each time; no local copy is tried.
            try
            {
                using (var wc = NewWebClient())
                {
                    string url = LocManager.CurrentLang == "en"
                        ? Constants.AboutUrlEn
                        : LocManager.CurrentLang == "ja"
                        ? Constants.AboutUrlJa
                        : Constants.AboutUrl;
                    byte[] data = wc.DownloadData(Constants.ServerUrl(url));
                    ConsoleHelper.WriteSystem(Encoding.UTF8.GetString(data));
                }
            }
            catch
            {
                ConsoleHelper.WriteError(LocManager.Get("sys_network_error"));
                ConsoleHelper.WriteLine();
            }
        }

        // ---- 需求系统: 饥饿度+精力值 ----
        private static void DoNeeds()
        {
            // Hunger and energy markers read 100 when unset. Values under 30 are shown in red.
            int hunger = MarkerManager.GetInt("need_hunger", 100);
            int energy = MarkerManager.GetInt("need_energy", 100);
            ConsoleHelper.DrawBox(LocManager.Get("needs_title", name), ConsoleColor.Yellow);
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine(
                string.Format("  {0,-8} {1}", LocManager.Get("needs_hunger"), GetNeedBar(hunger)),
                (hunger < 30 ? ConsoleColor.Red : ConsoleColor.White));
            ConsoleHelper.WriteColoredLine(
                string.Format("  {0,-8} {1}", LocManager.Get("needs_energy"), GetNeedBar(energy)),
                (energy < 30 ? ConsoleColor.Red : ConsoleColor.White));
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteSystem(LocManager.Get("needs_hint"));
            ConsoleHelper.WriteLine();
        }

        internal static string GetNeedBar(int value)
        {
            // One filled cell per full 10 points, clamped to 0–10. Example: 57 gives 5 filled and
            // 5 empty cells, then "57%". The printed number itself is not clamped.
            int filled = Math.Max(0, Math.Min(10, value / 10));
            return new string('█', filled) + new string('░', 10 - filled) + " " + value + "%";
        }

        private static void DoRest()
        {
            // At 100 energy, resting is refused without spending an action. Otherwise energy rises
            // by 50 plus the personality bonus, capped at 100. Example: 70 becomes 100, not 120.
            int energy = MarkerManager.GetInt("need_energy", 100);
            if (energy >= 100)
            {
                ConsoleHelper.WriteCat(LocManager.Get("rest_full", name));
                ConsoleHelper.WriteLine();
                return;
            }
            days.change_action(1); days.save();
            energy = Math.Min(100, energy + 50 + PersonalitySystem.GetRestEnergyBonus());
            MarkerManager.Set("need_energy", energy.ToString());
            PersonalitySystem.RecordInteraction("rest");
            ConsoleHelper.WriteSuccess(LocManager.Get("rest_ok", name));
            ConsoleHelper.WriteLine();
        }

        /// <summary>消耗精力</summary>
        public static void ConsumeEnergy(int amount = 10)
        {
            // Stops at 0: 5 minus 10 leaves 0.
            int energy = MarkerManager.GetInt("need_energy", 100);
            energy = Math.Max(0, energy - amount);
            MarkerManager.Set("need_energy", energy.ToString());
        }

        // ---- 数据统计 ----
        private static void DoStats()
        {
            ConsoleHelper.DrawBox(LocManager.Get("stats_title"), ConsoleColor.Cyan);
            ConsoleHelper.WriteLine();

            // The pet and hug counts are the markers CountAndAchieve increments in DoPet and
            // DoHug. Missing values show as 0.
            int pet = MarkerManager.GetInt("cnt_pet");
            int hug = MarkerManager.GetInt("cnt_hug");
            int game = haogan?.GameWins ?? 0;
            int travel = MarkerManager.GetInt("cnt_travel");
            int coins = ShopManager.GetCoins();
            int ach = achievements?.UnlockedCount ?? 0;
            int achTotal = achievements?.TotalCount ?? 0;
            int day = days?.day ?? 0;
            int aff = haogan?.get() ?? 0;

            ConsoleHelper.WriteColoredLine(string.Format("  {0,-12} {1,8}", LocManager.Get("stats_pet"), pet), ConsoleColor.White);
            ConsoleHelper.WriteColoredLine(string.Format("  {0,-12} {1,8}", LocManager.Get("stats_hug"), hug), ConsoleColor.White);
            ConsoleHelper.WriteColoredLine(string.Format("  {0,-12} {1,8}", LocManager.Get("stats_game"), game), ConsoleColor.White);
            ConsoleHelper.WriteColoredLine(string.Format("  {0,-12} {1,8}", LocManager.Get("stats_travel"), travel), ConsoleColor.White);
            ConsoleHelper.DrawSeparator('-', 36, ConsoleColor.DarkGray);
            ConsoleHelper.WriteColoredLine(string.Format("  {0,-12} {1,8}", LocManager.Get("stats_day"), day), ConsoleColor.White);
            ConsoleHelper.WriteColoredLine(string.Format("  {0,-12} {1,8}", LocManager.Get("stats_affection"), aff), ConsoleColor.White);
            ConsoleHelper.WriteColoredLine(string.Format("  {0,-12} {1,8}", LocManager.Get("stats_coins"), coins), ConsoleColor.White);
            ConsoleHelper.WriteColoredLine(string.Format("  {0,-12} {1,8}", LocManager.Get("stats_ach"), ach + "/" + achTotal), ConsoleColor.White);
            // Mood and stage names are looked up by their enum value names in lower case.
            ConsoleHelper.WriteColoredLine(string.Format("  {0,-12} {1,8}", LocManager.Get("stats_mood"), LocManager.Get($"mood_name_{MoodSystem.CurrentMood.ToString().ToLower()}")), ConsoleColor.White);
            ConsoleHelper.WriteColoredLine(string.Format("  {0,-12} {1,8}", LocManager.Get("stats_stage"), LocManager.Get($"stage_name_{GrowthStage.CurrentStage.ToString().ToLower()}")), ConsoleColor.White);
            ConsoleHelper.WriteLine();
        }

        private static void DoStatus()
        {
            // Prints the full status sheet: title, affection bar, mood, stage, days, season,
            // actions, mute state, launches, room art, avatar art, items and achievements.
            ConsoleHelper.DrawBox(LocManager.Get("status_title", name), ConsoleColor.Cyan);
            ConsoleHelper.WriteLine();

            // The player title line appears only when the player_title marker has text.
            string title = MarkerManager.Get("player_title");
            if (!string.IsNullOrEmpty(title))
            {
                ConsoleHelper.WriteColored(LocManager.Get("status_title_label"), ConsoleColor.White);
                ConsoleHelper.WriteColoredLine($"[{title}]", ConsoleColor.Magenta);
            }
            int aff = haogan.get();
            ConsoleHelper.WriteColored(LocManager.Get("status_affection"), ConsoleColor.White);
            ConsoleHelper.WriteColoredLine(
                $"{aff}/{Constants.MaxAffection}  [{GetAffectionBar(aff)}]",
                ConsoleHelper.GetAffectionColor(aff));
            ConsoleHelper.WriteColored(LocManager.Get("status_mood"), ConsoleColor.White);
            ConsoleHelper.WriteColoredLine(MoodSystem.Emoji + " " + MoodSystem.MoodName
                + (string.IsNullOrEmpty(MoodSystem.Reason) ? "" : " (" + MoodSystem.Reason + ")"),
                Constants.CatColor);
            ConsoleHelper.WriteColored(LocManager.Get("status_stage"), ConsoleColor.White);
            ConsoleHelper.WriteColoredLine(
                GrowthStage.StageEmoji + " " + GrowthStage.StageName,
                Constants.HighlightColor);
            ConsoleHelper.WriteColored(LocManager.Get("status_days"), ConsoleColor.White);
            ConsoleHelper.WriteColoredLine(LocManager.Get("days_fmt", days.day), ConsoleColor.Cyan);
            // 季节展示
            SeasonSystem.Display();
            ConsoleHelper.WriteColored(LocManager.Get("status_action"), ConsoleColor.White);
            // Remaining actions show green above 3 and yellow at 3 or fewer.
            ConsoleHelper.WriteColoredLine(
                days.get_available_action() + "/" + Days.MAX_ACTION,
                days.get_available_action() > 3 ? ConsoleColor.Green : ConsoleColor.Yellow);
            ConsoleHelper.WriteColored(LocManager.Get("status_mute"), ConsoleColor.White);
            ConsoleHelper.WriteColoredLine(jinyan ? LocManager.Get("status_muted") : LocManager.Get("status_free"), jinyan ? ConsoleColor.Red : ConsoleColor.Green);
            ConsoleHelper.WriteColored(LocManager.Get("status_launch"), ConsoleColor.White);
            ConsoleHelper.WriteColoredLine(LocManager.Get("launch_fmt", _launchCount), ConsoleColor.Cyan);

            // 显示猫窝装饰
            foreach (var l in RoomDecor.GetRoomArt())
                ConsoleHelper.WriteColoredLine("  " + l, ConsoleColor.DarkGray);

            ConsoleHelper.WriteLine();
            // 猫猫 ASCII 艺术头像
            var artLines = AvatarSystem.GetArt();
            var artColor = AvatarSystem.GetColor();
            // The art comes from AvatarSystem first. When that returns null, the growth-stage list
            // is used, and when that key has no list, the affection tier list.
            if (artLines == null)
            {
                // 按成长阶段选艺术贴图，降级到好感度 tier
                string artKey = GrowthStage.GetCatArtKey();
                artLines = LocManager.GetList(artKey);
                // An empty list, or one whose first entry equals the key, counts as missing art.
                if (artLines.Length == 0 || artLines[0] == artKey) // fallback
                    artLines = LocManager.GetList("cat_art_" + GetCatArtTier(aff));
            }
            foreach (var l in artLines)
                ConsoleHelper.WriteColoredLine(l, artColor);

            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine(LocManager.Get("status_items"), ConsoleColor.DarkGray);
            // The item table is printed only when all four arrays exist, and only up to the
            // shortest of them.
            if (猫娘.item.item_id == null || 猫娘.item.name == null || 猫娘.item.quantity == null || 猫娘.item.item_haogan_v == null) return;
            for (int i = 0; i < 猫娘.item.item_id.Length && i < 猫娘.item.name.Length && i < 猫娘.item.quantity.Length && i < 猫娘.item.item_haogan_v.Length; i++)
            {
                ConsoleHelper.WriteColored("    " + LocManager.Get($"item_name_{i}") + ": ", ConsoleColor.Yellow);
                ConsoleHelper.WriteColoredLine(LocManager.Get("item_fmt", 猫娘.item.quantity[i], 猫娘.item.item_haogan_v[i]), Constants.SystemColor);
            }

            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColored(LocManager.Get("status_achieve"), ConsoleColor.White);
            ConsoleHelper.WriteColoredLine(achievements.UnlockedCount + "/" + achievements.TotalCount, Constants.HighlightColor);
            ConsoleHelper.DrawSeparator('─', 36, ConsoleColor.DarkGray);
            ConsoleHelper.WriteLine();
        }

        private static string GetAffectionBar(int value)
        {
            // Twenty hearts scaled to MaxAffection, truncated and capped at 20. Example: at half
            // of MaxAffection, 10 hearts are filled. A negative value fills none.
            int bars = (int)((double)value / Constants.MaxAffection * 20);
            if (bars > 20) bars = 20;
            string bar = "";
            for (int i = 0; i < 20; i++)
                bar += i < bars ? "♥" : "♡";
            return bar;
        }

        private static void DoWhine()
        {
            ConsoleHelper.DebugLog("互动: whine(撒娇)");
            // Lines come from three affection bands: love at 100 and above, happy at 50–99 and shy
            // below 50. The gain is 1 plus the personality bonus.
            int aff = haogan.get();
            string[] resp;
            if (aff >= 100)
                resp = LocManager.GetList("whine_love");
            else if (aff >= 50)
                resp = LocManager.GetList("whine_happy");
            else
                resp = LocManager.GetList("whine_shy");
            ConsoleHelper.WriteCat(PersonalitySystem.Decorate(resp[rand.Next(0, resp.Length)]));
            ConsoleHelper.WriteLine();
            haogan.change(1 + PersonalitySystem.GetInteractionBonus("whine"), true);
            haogan.save();
            days.change_action(1); days.save();
            TaskManager.OnAction("whine");
            MoodSystem.OnInteraction("whine");
            PersonalitySystem.RecordInteraction("whine"); MemorySystem.RecordInteraction("whine");
            CountAndAchieve("cnt_whine", 5, "whine_5");
            RollItemDrops();
            ConsoleHelper.WriteLine();
        }

        // ---- 扭蛋机 (消费 10 金币) ----
        private static void DoGacha()
        {
            // Spends 10 coins first, then rolls 0–99 once. Under 5 gives item 17, and 5–64 gives a
            // random item from 0 to 7 through two bands with the same outcome. 65–89 gives 5–20
            // coins and 90–99 gives 2–5 affection. Example: a roll of 72 gives coins.
            ConsoleHelper.DebugLog("消费: gacha(扭蛋)");
            if (!ShopManager.SpendCoins(10))
            {
                ConsoleHelper.WriteCat(LocManager.Get("gacha_nocoin", 10));
                ConsoleHelper.WriteLine();
                return;
            }
            ConsoleHelper.WriteSystem(LocManager.Get("gacha_roll"));
            ConsoleHelper.Sleep(600);
            int roll = rand.Next(100);
            string msg;
            if (roll < 5) // 稀有道具 5%
            {
                // Each item gain saves quantities right away.
                item.getitem(17, 1); item.saveitemquantity(); // 稀有扭蛋道具
                msg = LocManager.Get("gacha_rare", LocManager.Get("item_name_17"));
            }
            else if (roll < 30) // 普通道具 25%
            {
                int itemId = rand.Next(0, 8);
                item.getitem(itemId, 1); item.saveitemquantity();
                msg = LocManager.Get("gacha_normal", LocManager.Get($"item_name_{itemId}"));
            }
            else if (roll < 65) // 普通道具 35%
            {
                int itemId = rand.Next(0, 8);
                item.getitem(itemId, 1); item.saveitemquantity();
                msg = LocManager.Get("gacha_normal", LocManager.Get($"item_name_{itemId}"));
            }
            else if (roll < 90) // 金币 25%
            {
                // The upper bound is exclusive, so this gives 5 to 20 coins.
                int coin = rand.Next(5, 21);
                ShopManager.AddCoins(coin);
                msg = LocManager.Get("gacha_coin", coin);
            }
            else // 好感度 10%
            {
                int aff = rand.Next(2, 6);
                haogan.change(aff, true);
                haogan.save();
                msg = LocManager.Get("gacha_aff", aff);
            }
            ConsoleHelper.WriteSuccess(msg);
            ConsoleHelper.WriteLine();
            // The action is spent after the result in every branch.
            days.change_action(1); days.save();
            CountAndAchieve("cnt_gacha", 5, "gacha_5");
        }

        // ---- 猫猫大餐 (消费 30 金币) ----
        private static void DoFeast()
        {
            // Costs 30 coins and two actions for 15 affection. feast_lines needs at least three
            // entries: the first takes the cat's name and the other two the master's.
            ConsoleHelper.DebugLog("消费: feast(大餐)");
            if (!ShopManager.SpendCoins(30))
            {
                ConsoleHelper.WriteCat(LocManager.Get("feast_nocoin", 30));
                ConsoleHelper.WriteLine();
                return;
            }
            var lines = LocManager.GetList("feast_lines");
            ConsoleHelper.WriteCat(lines[0].Replace("{0}", name));
            ConsoleHelper.WriteLine();
            ConsoleHelper.Sleep(500);
            ConsoleHelper.WriteCat(lines[1].Replace("{0}", master));
            ConsoleHelper.WriteLine();
            ConsoleHelper.Sleep(500);
            ConsoleHelper.WriteCat(lines[2].Replace("{0}", master));
            ConsoleHelper.WriteLine();
            haogan.change(15, true);
            haogan.save();
            days.change_action(2); days.save();
            ConsoleHelper.WriteSuccess(LocManager.Get("feast_done", name, 15));
            ConsoleHelper.WriteLine();
            CountAndAchieve("cnt_feast", 3, "feast_3");
        }

        // ---- 许愿池 (消费 5 金币) ----
        private static void DoWish()
        {
            // Costs 5 coins, then rolls once. 0–14 gives 20 coins, 15–39 gives 3 affection, 40–69
            // gives a random item and 70–99 gives nothing.
            ConsoleHelper.DebugLog("消费: wish(许愿)");
            if (!ShopManager.SpendCoins(5))
            {
                ConsoleHelper.WriteCat(LocManager.Get("wish_nocoin", 5));
                ConsoleHelper.WriteLine();
                return;
            }
            var lines = LocManager.GetList("wish_lines");
            ConsoleHelper.WriteCat(lines[0].Replace("{0}", master));
            ConsoleHelper.WriteLine();
            ConsoleHelper.Sleep(800);
            int roll = rand.Next(100);
            string msg;
            if (roll < 15) // 大惊喜 15%
            {
                ShopManager.AddCoins(20);
                msg = LocManager.Get("wish_big");
            }
            else if (roll < 40) // 好感度 25%
            {
                haogan.change(3, true);
                haogan.save();
                msg = LocManager.Get("wish_aff");
            }
            else if (roll < 70) // 随机道具 30%
            {
                item.randomgetitem(1);
                msg = LocManager.Get("wish_item");
            }
            else
            {
                msg = LocManager.Get("wish_nothing");
            }
            ConsoleHelper.WriteSuccess(msg);
            ConsoleHelper.WriteLine();
            days.change_action(1); days.save();
        }

        // ---- 小猫逗猫棒 (消费 5 金币) ----
        private static void DoTease()
        {
            // Costs 5 coins for 2 affection plus the personality bonus. Every line of tease_lines
            // plays with 0.4 s pauses.
            ConsoleHelper.DebugLog("消费: tease(逗猫)");
            if (!ShopManager.SpendCoins(5))
            {
                ConsoleHelper.WriteCat(LocManager.Get("coin_need", 5));
                ConsoleHelper.WriteLine();
                return;
            }
            var lines = LocManager.GetList("tease_lines");
            foreach (var l in lines)
            {
                ConsoleHelper.WriteCat(l.Replace("{0}", master));
                ConsoleHelper.WriteLine();
                ConsoleHelper.Sleep(400);
            }
            haogan.change(2 + PersonalitySystem.GetInteractionBonus("tease"), true);
            haogan.save();
            days.change_action(1); days.save();
            RollItemDrops();
            TaskManager.OnAction("tease");
            MoodSystem.OnInteraction("tease");
            PersonalitySystem.RecordInteraction("tease");
        }

        // ---- 猫猫小剧场 (消费 20 金币) ----
        private static void DoTheater()
        {
            // Costs 20 coins and two actions. Scenes are numbered as acts from 1, and the whole
            // play gives 5 affection.
            ConsoleHelper.DebugLog("消费: theater(小剧场)");
            if (!ShopManager.SpendCoins(20))
            {
                ConsoleHelper.WriteCat(LocManager.Get("coin_need", 20));
                ConsoleHelper.WriteLine();
                return;
            }
            ConsoleHelper.DrawBox(LocManager.Get("theater_title"), ConsoleColor.Magenta);
            ConsoleHelper.WriteLine();
            var scenes = LocManager.GetList("theater_scenes");
            for (int i = 0; i < scenes.Length; i++)
            {
                ConsoleHelper.WriteSystem(LocManager.Get("theater_act", i + 1));
                ConsoleHelper.WriteLine();
                ConsoleHelper.WriteCat(scenes[i].Replace("{0}", name).Replace("{1}", master));
                ConsoleHelper.WriteLine();
                ConsoleHelper.Sleep(1000);
            }
            ConsoleHelper.DrawSeparator('~', 30, ConsoleColor.Magenta);
            ConsoleHelper.WriteSuccess(LocManager.Get("theater_end", name));
            ConsoleHelper.WriteLine();
            haogan.change(5, true);
            haogan.save();
            days.change_action(2); days.save();
        }

        // ---- 猫猫寻宝 (消费 15 金币) ----
        private static void DoTreasure()
        {
            // Costs 15 coins for three searches. Each succeeds on a roll of 1–4 out of 0–4 and
            // pays 5–15 coins, so the average payout is about 3 × 0.8 × 10 = 24. treasure_spots
            // needs at least three entries.
            ConsoleHelper.DebugLog("消费: treasure(寻宝)");
            if (!ShopManager.SpendCoins(15))
            {
                ConsoleHelper.WriteCat(LocManager.Get("coin_need", 15));
                ConsoleHelper.WriteLine();
                return;
            }
            ConsoleHelper.WriteCat(LocManager.Get("treasure_start", master));
            ConsoleHelper.WriteLine();
            ConsoleHelper.Sleep(500);
            var spots = LocManager.GetList("treasure_spots");
            int found = 0;
            for (int i = 0; i < 3; i++)
            {
                ConsoleHelper.WriteSystem(LocManager.Get("treasure_search", i + 1));
                ConsoleHelper.Sleep(600);
                int roll = rand.Next(5);
                if (roll > 0)
                {
                    int coin = rand.Next(5, 16);
                    ShopManager.AddCoins(coin);
                    ConsoleHelper.WriteSuccess(LocManager.Get("treasure_found", spots[i], coin));
                    found++;
                }
                else
                {
                    ConsoleHelper.WriteSystem(LocManager.Get("treasure_empty", spots[i]));
                }
            }
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine(LocManager.Get("treasure_total", found),
                found > 0 ? ConsoleColor.Green : ConsoleColor.DarkGray);
            ConsoleHelper.WriteLine();
            days.change_action(1); days.save();
        }

        // ---- 好感度 → 猫猫 ASCII 贴图档次映射 ----
        private static string GetCatArtTier(int aff)
        {
            // Tiers: up to 20 cold, 40 shy, 60 normal, 90 happy and 150 love; above that, deep.
            // Example: 91 gives love.
            if (aff <= 20) return "cold";
            if (aff <= 40) return "shy";
            if (aff <= 60) return "normal";
            if (aff <= 90) return "happy";
            if (aff <= 150) return "love";
            return "deep";
        }

        // ---- 猫猫笑话 ----
        private static void DoJoke()
        {
            ConsoleHelper.DebugLog("互动: joke(笑话)");
            // Jokes are one '|'-separated localised string; {0} becomes the master's name and {1}
            // the cat's name.
            var jokes = LocManager.Get("joke_lines").Split('|');
            ConsoleHelper.WriteCat(PersonalitySystem.Decorate(jokes[rand.Next(0, jokes.Length)].Replace("{0}", master).Replace("{1}", name)));
            ConsoleHelper.WriteLine();
            haogan.change(1 + PersonalitySystem.GetInteractionBonus("joke"), true);
            haogan.save();
            days.change_action(1); days.save();
            TaskManager.OnAction("joke");
            MoodSystem.OnInteraction("joke");
            PersonalitySystem.RecordInteraction("joke"); MemorySystem.RecordInteraction("joke");
            CountAndAchieve("cnt_joke", 10, "joke_10");
            PhotoAlbum.Snap("first_joke"); RollItemDrops();
        }
        /// <summary>
        /// Same flow as DoJoke, but the lines come from a localised list instead of a single split
        /// string.
        /// </summary>
        private static void DoJue()
        {
            ConsoleHelper.DebugLog("互动: jue(噘嘴)");
            var lines = LocManager.GetList("jue_lines");
            ConsoleHelper.WriteCat(PersonalitySystem.Decorate(lines[rand.Next(0, lines.Length)].Replace("{0}", master).Replace("{1}", name)));
            ConsoleHelper.WriteLine();
            haogan.change(1 + PersonalitySystem.GetInteractionBonus("jue"), true);
            haogan.save();
            days.change_action(1); days.save();
            TaskManager.OnAction("jue");
            MoodSystem.OnInteraction("jue");
            PersonalitySystem.RecordInteraction("jue"); MemorySystem.RecordInteraction("jue");
            RollItemDrops();
        }

        private static void DoChat()
        {
            // The gain adds the wardrobe, accessory and personality bonuses. There is no
            // double-affection or mood effect here, unlike DoPet.
            ConsoleHelper.DebugLog("互动: chat(聊天)");
            var resp = LocManager.Get("chat_lines").Split('|');
            ConsoleHelper.WriteCat(PersonalitySystem.Decorate(resp[rand.Next(0, resp.Length)].Replace("{0}", master)));
            ConsoleHelper.WriteLine();
            haogan.change(1 + WardrobeSystem.GetInteractionBonus("chat") + AccessorySystem.GetInteractionBonus("chat") + PersonalitySystem.GetInteractionBonus("chat"), true);
            haogan.save();
            days.change_action(1); days.save();
            TaskManager.OnAction("chat");
            MoodSystem.OnInteraction("chat");
            PersonalitySystem.RecordInteraction("chat"); MemorySystem.RecordInteraction("chat");
            CountAndAchieve("cnt_chat", 20, "chat_20");
            PhotoAlbum.Snap("first_chat");
            RollItemDrops();
        }

        // ---- 签到辅助: 计算连续签到天数 ----
        private static int CalcStreak(DateTime lastDate)
        {
            // Continues the stored streak only when the previous sign-in was exactly yesterday by
            // calendar date; any other gap restarts at 1. Example: a streak of 6 with a sign-in
            // yesterday becomes 7, which gives the 7-day rewards in DoRegister. An unreadable
            // streak file counts as 0.
            int streak = 0;
            int.TryParse(SaveHelper.ReadFirstLine(Constants.StreakFile), out streak);

            // yesterday keeps the current time of day; only its date fields are compared.
            DateTime yesterday = DateTime.Now.AddDays(-1);
            if (lastDate.Year == yesterday.Year && lastDate.Month == yesterday.Month && lastDate.Day == yesterday.Day)
            {
                streak++;
            }
            else
            {
                streak = 1;
            }
            // The new value is written back before returning.
            SaveHelper.WriteAllText(Constants.StreakFile, streak.ToString());
            return streak;
        }

        // ---- 处理交互事件 ----
        private static void HandleInteractiveEvent()
        {
            // Shows the pending event from haogan, lists its options and resolves the answer. Only
            // the answer "1" accepts. Any other answer, or accepting an item event after the item
            // has run out, gives the neutral result and +1 affection. Either way one action is
            // spent and PendingEvent is cleared at the end.
            string evt = haogan.PendingEvent;
            if (string.IsNullOrEmpty(evt)) return;

            // 新格式: "eventId|message", 旧格式(兼容): 纯 message
            int barIdx = evt.IndexOf('|');
            // The text is "eventId|message". With no '|', or one at index 0, the whole text is the
            // message and the empty id takes the default case.
            string eventId = barIdx > 0 ? evt.Substring(0, barIdx) : "";
            string msg = barIdx > 0 ? evt.Substring(barIdx + 1) : evt;

            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteSystem(LocManager.Get("pro_event_hint"));
            ConsoleHelper.WriteLine();
            ConsoleHelper.Sleep(300);
            ConsoleHelper.WriteCat(msg);
            ConsoleHelper.WriteLine();
            ConsoleHelper.Sleep(300);

            string[] options;
            string posResult, negResult;
            // consumeQty and bonusQty stay 1 in every case. consumeIdx and bonusIdx at -1 mean no
            // item is taken or given.
            int posAff = 0, coinBonus = 0, consumeIdx = -1, consumeQty = 1, bonusIdx = -1, bonusQty = 1;

            // These flags choose the option set that offers item 0 or item 5. The stock count is
            // then placed into the first option through string.Format.
            bool hasFish = 猫娘.item.quantity != null && 猫娘.item.quantity.Length > 0 && 猫娘.item.quantity[0] > 0;
            bool hasWand = 猫娘.item.quantity != null && 猫娘.item.quantity.Length > 5 && 猫娘.item.quantity[5] > 0;

            switch (eventId)
            {
                case "hungry":
                    if (hasFish)
                    {
                        options = LocManager.GetList("event_hungry_fish_opts");
                        options[0] = string.Format(options[0], 猫娘.item.quantity[0]);
                        posResult = LocManager.Get("event_hungry_fish_pos", name);
                        negResult = LocManager.Get("event_hungry_fish_neu", name);
                        posAff = 3; consumeIdx = 0;
                    }
                    else
                    {
                        options = LocManager.GetList("event_hungry_none_opts");
                        posResult = LocManager.Get("event_hungry_none_pos", name);
                        negResult = LocManager.Get("event_hungry_none_neu", name);
                        posAff = 2;
                    }
                    break;
                case "play":
                    if (hasWand)
                    {
                        options = LocManager.GetList("event_play_wand_opts");
                        options[0] = string.Format(options[0], 猫娘.item.quantity[5]);
                        posResult = LocManager.Get("event_play_wand_pos", name);
                        posAff = 3; consumeIdx = 5;
                    }
                    else
                    {
                        options = LocManager.GetList("event_play_none_opts");
                        posResult = LocManager.Get("event_play_none_pos", name);
                        posAff = 2;
                    }
                    // play sets its neutral text after either branch, using the shared default
                    // text.
                    negResult = LocManager.Get("event_default_neu", name);
                    coinBonus = 3;
                    break;
                case "lap":
                    options = LocManager.GetList("event_lap_opts");
                    posResult = LocManager.Get("event_lap_pos", name);
                    negResult = LocManager.Get("event_lap_neu", name);
                    posAff = 2;
                    break;
                case "jealous":
                    posAff = 5;
                    // Charm Lv4 raises the jealous reward from 5 to 7.
                    if (SkillTree.HasPerk("charm", 4)) posAff += 2; // 魅力技能加成
                    options = LocManager.GetList("event_jealous_opts");
                    posResult = LocManager.Get("event_jealous_pos", name);
                    negResult = LocManager.Get("event_jealous_neu", name);
                    // The jealous event changes mood and its counter as soon as it is shown,
                    // before any answer.
                    MoodSystem.OnInteraction("jealous", false);
                    CountAndAchieve("cnt_jealous", 5, "jealous_5");
                    break;
                case "future":
                    options = LocManager.GetList("event_future_opts");
                    posResult = LocManager.Get("event_future_pos", name);
                    negResult = LocManager.Get("event_future_neu", name);
                    // future gives the largest reward of these events: 10 affection and 20 coins.
                    posAff = 10; coinBonus = 20;
                    break;
                case "approach":
                    options = LocManager.GetList("event_approach_opts");
                    posResult = LocManager.Get("event_approach_pos", name);
                    negResult = LocManager.Get("event_approach_neu", name);
                    posAff = 2;
                    break;
                case "park_cat":
                    options = LocManager.GetList("event_park_cat_opts");
                    posResult = LocManager.Get("event_park_cat_pos", name);
                    negResult = LocManager.Get("event_park_cat_neu", name);
                    posAff = 2;
                    break;
                case "gift":
                    options = LocManager.GetList("event_gift_opts");
                    posResult = LocManager.Get("event_gift_pos", name);
                    negResult = LocManager.Get("event_gift_neu", name);
                    posAff = 4;
                    break;
                case "draw":
                    options = LocManager.GetList("event_draw_opts");
                    posResult = LocManager.Get("event_draw_pos", name);
                    negResult = LocManager.Get("event_draw_neu", name);
                    posAff = 5;
                    break;
                case "sing":
                    options = LocManager.GetList("event_sing_evt_opts");
                    posResult = LocManager.Get("event_sing_evt_pos", name);
                    negResult = LocManager.Get("event_sing_evt_neu", name);
                    posAff = 5; coinBonus = 10;
                    break;
                case "dance":
                    options = LocManager.GetList("event_dance_opts");
                    posResult = LocManager.Get("event_dance_pos", name);
                    negResult = LocManager.Get("event_dance_neu", name);
                    posAff = 3; coinBonus = 5;
                    break;
                case "clean":
                    options = LocManager.GetList("event_clean_opts");
                    posResult = LocManager.Get("event_clean_pos", name);
                    negResult = LocManager.Get("event_clean_neu", name);
                    posAff = 2;
                    break;
                case "magic":
                    options = LocManager.GetList("event_magic_opts");
                    posResult = LocManager.Get("event_magic_pos", name);
                    negResult = LocManager.Get("event_magic_neu", name);
                    posAff = 4;
                    break;
                case "story":
                    options = LocManager.GetList("event_story_evt_opts");
                    posResult = LocManager.Get("event_story_evt_pos", name);
                    negResult = LocManager.Get("event_story_evt_neu", name);
                    posAff = 5;
                    break;
                case "park_butterfly":
                    options = LocManager.GetList("event_park_butterfly_opts");
                    posResult = LocManager.Get("event_park_butterfly_pos", name);
                    negResult = LocManager.Get("event_park_butterfly_neu", name);
                    posAff = 3;
                    break;
                case "amusement_food":
                    options = LocManager.GetList("event_amuse_food_opts");
                    posResult = LocManager.Get("event_amuse_food_pos", name);
                    negResult = LocManager.Get("event_amuse_food_neu", name);
                    posAff = 3; coinBonus = 3;
                    break;
                case "mountain_stone":
                    options = LocManager.GetList("event_mtn_stone_opts");
                    posResult = LocManager.Get("event_mtn_stone_pos", name);
                    negResult = LocManager.Get("event_mtn_stone_neu", name);
                    posAff = 4;
                    break;
                case "forest_firefly":
                    options = LocManager.GetList("event_forest_firefly_opts");
                    posResult = LocManager.Get("event_forest_firefly_pos", name);
                    negResult = LocManager.Get("event_forest_firefly_neu", name);
                    posAff = 3;
                    break;
                case "street_food":
                    options = LocManager.GetList("event_street_food_opts");
                    posResult = LocManager.Get("event_street_food_pos", name);
                    negResult = LocManager.Get("event_street_food_neu", name);
                    posAff = 4; coinBonus = 0;
                    break;
                case "street_shop":
                    options = LocManager.GetList("event_street_shop_opts");
                    posResult = LocManager.Get("event_street_shop_pos", name);
                    negResult = LocManager.Get("event_street_shop_neu", name);
                    // street_shop is the only event that gives an item on acceptance, item index
                    // 2.
                    posAff = 3; bonusIdx = 2;
                    break;
                case "beach_shell":
                    options = LocManager.GetList("event_beach_shell_opts");
                    posResult = LocManager.Get("event_beach_shell_pos", name);
                    negResult = LocManager.Get("event_beach_shell_neu", name);
                    posAff = 3;
                    break;
                case "home_window":
                    options = LocManager.GetList("event_home_window_opts");
                    posResult = LocManager.Get("event_home_window_pos", name);
                    negResult = LocManager.Get("event_home_window_neu", name);
                    posAff = 2;
                    break;
                case "castle_ball":
                    options = LocManager.GetList("event_castle_ball_opts");
                    posResult = LocManager.Get("event_castle_ball_pos", name);
                    negResult = LocManager.Get("event_castle_ball_neu", name);
                    posAff = 5;
                    break;
                case "cafe_other":
                    options = LocManager.GetList("event_cafe_other_opts");
                    posResult = LocManager.Get("event_cafe_other_pos", name);
                    negResult = LocManager.Get("event_cafe_other_neu", name);
                    posAff = 3;
                    break;
                case "cafe_menu":
                    options = LocManager.GetList("event_cafe_menu_opts");
                    posResult = LocManager.Get("event_cafe_menu_pos", name);
                    negResult = LocManager.Get("event_cafe_menu_neu", name);
                    posAff = 3; coinBonus = 5;
                    break;
                case "beach_swim":
                    options = LocManager.GetList("event_beach_swim_opts");
                    posResult = LocManager.Get("event_beach_swim_pos", name);
                    negResult = LocManager.Get("event_beach_swim_neu", name);
                    posAff = 3; coinBonus = 5;
                    break;
                case "amusement_photo":
                    options = LocManager.GetList("event_amuse_photo_opts");
                    posResult = LocManager.Get("event_amuse_photo_pos", name);
                    negResult = LocManager.Get("event_amuse_photo_neu", name);
                    posAff = 4;
                    break;
                case "hotspring_steam":
                    options = LocManager.GetList("event_hotspring_steam_opts");
                    posResult = LocManager.Get("event_hotspring_steam_pos", name);
                    negResult = LocManager.Get("event_hotspring_steam_neu", name);
                    posAff = 3; coinBonus = 5;
                    break;
                case "snow_snowman":
                    options = LocManager.GetList("event_snow_snowman_opts");
                    posResult = LocManager.Get("event_snow_snowman_pos", name);
                    negResult = LocManager.Get("event_snow_snowman_neu", name);
                    posAff = 3;
                    break;
                case "mountain_echo":
                    options = LocManager.GetList("event_mtn_echo_opts");
                    posResult = LocManager.Get("event_mtn_echo_pos", name);
                    negResult = LocManager.Get("event_mtn_echo_neu", name);
                    posAff = 6; coinBonus = 10;
                    break;
                case "hotspring_egg":
                    options = LocManager.GetList("event_hotspring_egg_opts");
                    posResult = LocManager.Get("event_hotspring_egg_pos", name);
                    negResult = LocManager.Get("event_hotspring_egg_neu", name);
                    posAff = 3; coinBonus = 8;
                    break;
                case "night_lantern":
                    options = LocManager.GetList("event_night_lantern_opts");
                    posResult = LocManager.Get("event_night_lantern_pos", name);
                    negResult = LocManager.Get("event_night_lantern_neu", name);
                    posAff = 4;
                    break;
                // Unknown ids, including the empty id from text without a separator, use the
                // default texts and add no affection on acceptance.
                default:
                    options = LocManager.GetList("event_default_opts");
                    posResult = LocManager.Get("event_default_pos", name);
                    negResult = LocManager.Get("event_default_neu", name);
                    break;
            }

            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColored(LocManager.Get("pro_choose"), ConsoleColor.Cyan);
            ConsoleHelper.WriteLine();
            for (int i = 0; i < options.Length; i++)
                ConsoleHelper.WriteColoredLine($"  [{i + 1}] {options[i]}", ConsoleColor.White);
            ConsoleHelper.WriteColored("> ", ConsoleColor.White);

            // Only "1" counts as acceptance, even when more options are listed.
            bool accepted = (Ui.ReadLine() == "1");
            ConsoleHelper.WriteLine();
            ConsoleHelper.Sleep(300);

            if (accepted)
            {
                // 扣除道具
                if (consumeIdx >= 0 && 猫娘.item.quantity != null && consumeIdx < 猫娘.item.quantity.Length && 猫娘.item.quantity[consumeIdx] > 0)
                {
                    // The quantity array is decremented directly, then saved.
                    猫娘.item.quantity[consumeIdx] -= consumeQty;
                    item.saveitemquantity();
                }
                else if (consumeIdx >= 0)
                {
                    accepted = false; // 没道具却选了
                }
                if (accepted)
                {
                    ConsoleHelper.WriteSystem($"  {posResult}");
                    ConsoleHelper.WriteLine();
                    if (posAff > 0) { haogan.change(posAff, true); haogan.save(); }
                    // 额外金币奖励
                    if (coinBonus > 0) ShopManager.AddCoins(coinBonus);
                    // 奖励道具
                    if (bonusIdx >= 0)
                    {
                        item.getitem(bonusIdx, bonusQty);
                        item.saveitemquantity();
                        ConsoleHelper.WriteSuccess($"  {LocManager.Get("randevent_get_item", LocManager.Get("item_name_" + bonusIdx), bonusQty)}");
                    }
                }
            }
            if (!accepted)
            {
                ConsoleHelper.WriteSystem($"  {negResult}");
                ConsoleHelper.WriteLine();
                haogan.change(1, true); haogan.save();
            }

            // PendingEvent is cleared only after the outcome, so the loop in CoreMain would show
            // the event again if anything above threw.
            days.change_action(1); days.save();
            猫娘.haogan.PendingEvent = null;
            ConsoleHelper.WriteLine();
        }

        private static void DoBuy(string cmd)
        {
            // The first word decides. A word that is not a number is a bag upgrade (bag: +5 for 50
            // coins, case: +10 for 80) or else a decor id. 1–5 while the merchant is here buys a
            // special, and 20–27 buys and plants a seed. Any other number goes to ShopManager.Buy
            // with an optional count.
            var parts = cmd.Substring(LocManager.Get("cmd_buy").Length).Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length >= 1 && !int.TryParse(parts[0], out _))
            {
                // The keyword is lower-cased, so decor ids only match in lower case.
                string keyword = parts[0].ToLower();
                if (keyword == "bag" || keyword == "背包" || keyword == "猫娘背包")
                { InventorySystem.Upgrade(5, 50); return; }
                if (keyword == "case" || keyword == "旅行箱")
                { InventorySystem.Upgrade(10, 80); return; }
                RoomDecor.Buy(keyword);
                return;
            }
            if (parts.Length >= 1 && int.TryParse(parts[0], out int id))
            {
                // 旅行商人特供商品 (id 1-5)
                if (WanderingMerchant.IsHere && id >= 1 && id <= 5)
                {
                    if (WanderingMerchant.TryGetSpecial(id, out string specialName, out int specialCost))
                    {
                        // Coins are taken before the effect. ConsumeStay runs after each purchase,
                        // so the fourth purchase of a visit ends it.
                        int c = ShopManager.GetCoins(); if (c >= specialCost) { ShopManager.SetCoins(c - specialCost); WanderingMerchant.ApplyEffect(id); WanderingMerchant.ConsumeStay(); ConsoleHelper.WriteSuccess(LocManager.Get("shop_buy_ok", specialName, specialCost)); ConsoleHelper.WriteLine(); }
                        else { ConsoleHelper.WriteCat(LocManager.Get("shop_no_coin")); ConsoleHelper.WriteLine(); }
                    }
                    // While the merchant is here, ids 1–5 return here and never reach the normal
                    // shop.
                    return;
                }
                // Seed prices for ids 20–27. pi serves as both the price index and the zero-based
                // plant index, and coins are taken only when PlantAuto returns true. Example: id
                // 24 gives pi 4 and costs 15.
                if (id >= 20 && id <= 27)
                {
                    int[] priceMap = { 8, 8, 10, 12, 15, 8, 12, 15 };
                    int pi = id - 20;
                    int cost = priceMap[pi];
                    if (ShopManager.GetCoins() >= cost)
                    {
                        if (GardenSystem.PlantAuto(pi)) ShopManager.SetCoins(ShopManager.GetCoins() - cost);
                    }
                    else { ConsoleHelper.WriteCat(LocManager.Get("shop_no_coin")); ConsoleHelper.WriteLine(); }
                    return;
                }
                int count = 1;
                // A count that does not parse stays 1. No cap is applied here, unlike sell.
                if (parts.Length >= 2 && int.TryParse(parts[1], out int parsedN)) count = parsedN;
                ShopManager.Buy(id, count);
            }
            else { ConsoleHelper.WriteCat(LocManager.Get("sys_bad_item_id")); ConsoleHelper.WriteLine(); }
        }
    }
}
