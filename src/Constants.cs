/*
 * Holds the game's fixed settings: data folder layout, save and config file paths, affection
 * thresholds, update addresses, default item tables and console colours. SetDataDirForLang points
 * the active data folder at a per-language subfolder of the base folder. The first time that
 * subfolder is created, it moves the existing root contents into it, leaving language folders,
 * save slots and language selection files where they are. ServerUrl rewrites an update address
 * when a base address has been configured. ToVersionInt and ParseVersionInt turn versions into
 * integers that can be compared with each other.
 */
using System;

namespace 猫娘
{
    public static class Constants
    {
        public const string BaseDataDir = "猫娘的小本本";
        /// <summary>
        /// A null or empty language means "zh", so "en" maps to 猫娘的小本本/en. Calling it again with
        /// the active language returns at once.
        /// </summary>
        public static void SetDataDirForLang(string lang)
        {
            if (string.IsNullOrEmpty(lang)) lang = "zh";
            string newDir = System.IO.Path.Combine(BaseDataDir, lang);

            if (newDir == _dataDir) return; // no change

            // Migration runs only when the base folder already holds data and the target language
            // folder does not exist yet. Later switches just change folder.
            if (System.IO.Directory.Exists(BaseDataDir) && !System.IO.Directory.Exists(newDir))
            {
                // First creation of the new language directory.
                // Migrate any existing flat files into the new lang subdirectory.
                System.IO.Directory.CreateDirectory(newDir);

                // Language folders at the root are left where they are.
                var skipNames = new System.Collections.Generic.HashSet<string> { "zh", "en", "ja" };

                // Move subdirectories that don't belong to other languages
                foreach (string dir in System.IO.Directory.GetDirectories(BaseDataDir))
                {
                    string dirName = System.IO.Path.GetFileName(dir);
                    // Folders of other languages and slot_ folders are skipped so they stay shared
                    // at the root.
                    if (skipNames.Contains(dirName) || dirName.StartsWith("slot_")) continue;
                    string dest = System.IO.Path.Combine(newDir, dirName);
                    // The config folder is split: lang.dat, the language pack path and the server
                    // setting stay at the root and everything else moves. The root folder is
                    // removed only once it is empty, so it survives while they remain.
                    if (dirName == Constants.ConfigDir)
                    {
                        System.IO.Directory.CreateDirectory(dest);
                        foreach (string configFile in System.IO.Directory.GetFiles(dir))
                        {
                            string configName = System.IO.Path.GetFileName(configFile);
                            if (configName == "lang.dat" || configName == "lang_path.dat" || configName == UpdateServerFile) continue;
                            // A file that cannot be moved stays in the root config folder, and the
                            // emptiness check below then keeps that folder.
                            try { System.IO.File.Move(configFile, System.IO.Path.Combine(dest, configName)); }
                            catch { }
                        }
                        try { if (System.IO.Directory.GetFiles(dir).Length == 0) System.IO.Directory.Delete(dir); }
                        catch { }
                    }
                    else
                    {
                        // Directory.Move can fail, for example when the destination already exists
                        // or a file is in use. The fallback then moves the contents piece by
                        // piece.
                        try { System.IO.Directory.Move(dir, dest); }
                        catch { MoveDirectoryFallback(dir, dest); }
                    }
                }

                // Move root-level files that haven't been migrated
                foreach (string file in System.IO.Directory.GetFiles(BaseDataDir))
                {
                    string fileName = System.IO.Path.GetFileName(file);
                    // Language selection files and save slots stay at the root, shared by every
                    // language folder.
                    if (fileName == "lang.dat" || fileName == "lang.json" || fileName.StartsWith("slot_")) continue;
                    string dest = System.IO.Path.Combine(newDir, fileName);
                    // If the move fails, the file is copied only when no file of that name is at
                    // the destination yet. In that case the root copy stays in place too.
                    try { System.IO.File.Move(file, dest); }
                    catch { try { if (!System.IO.File.Exists(dest)) System.IO.File.Copy(file, dest); } catch { } }
                }
            }

            // The new folder becomes active whether or not every item migrated. CreateDirectory
            // does nothing if the folder already exists.
            _dataDir = newDir;
            System.IO.Directory.CreateDirectory(_dataDir);
        }

        /// <summary>
        /// Moves each file, or copies it when the move fails and the target is absent, then
        /// recurses into subfolders. Afterwards it tries to delete the source tree. Every failure
        /// is swallowed so the migration keeps going.
        /// </summary>
        private static void MoveDirectoryFallback(string sourceDir, string destDir)
        {
            System.IO.Directory.CreateDirectory(destDir);
            foreach (string file in System.IO.Directory.GetFiles(sourceDir))
            {
                string dest = System.IO.Path.Combine(destDir, System.IO.Path.GetFileName(file));
                try { System.IO.File.Move(file, dest); }
                catch { try { if (!System.IO.File.Exists(dest)) System.IO.File.Copy(file, dest); } catch { } }
            }
            foreach (string dir in System.IO.Directory.GetDirectories(sourceDir))
            {
                MoveDirectoryFallback(dir, System.IO.Path.Combine(destDir, System.IO.Path.GetFileName(dir)));
            }
            try { System.IO.Directory.Delete(sourceDir, true); } catch { }
        }
        /// <summary>
        /// Uses the informational version when the attribute is present; otherwise it uses the
        /// assembly version's string form.
        /// </summary>
        public static readonly string AppVersion = System.Reflection.CustomAttributeExtensions
            .GetCustomAttribute<System.Reflection.AssemblyInformationalVersionAttribute>(
                typeof(Constants).Assembly)?.InformationalVersion
            ?? typeof(Constants).Assembly.GetName().Version.ToString();
        /// <summary>
        /// Always derived from the assembly version, never from the informational string, so it
        /// stays numeric for comparisons.
        /// </summary>
        public static readonly int AppVersionInt = ToVersionInt(typeof(Constants).Assembly.GetName().Version);
        /// <summary>
        /// Starts at the base folder until SetDataDirForLang picks a language folder.
        /// </summary>
        private static string _dataDir = BaseDataDir;
        public static string DataDir => _dataDir;
        public const string SaveDir = "save";
        public const string ConfigDir = "config";

        public const string EncryptPassword = "nya~";

        /// <summary>
        /// Relative paths joined with "/" at compile time, so they can stay const. Save files go
        /// under SaveDir and settings under ConfigDir.
        /// </summary>
        public const string AffectionFile = SaveDir + "/" + "affection.nyasave";
        public const string ItemFile = SaveDir + "/" + "items.nyasave";
        public const string ItemQuantityFile = SaveDir + "/" + "quantities.nyasave";
        public const string PrankCountFile = SaveDir + "/" + "prank.nyasave";
        public const string TaskFile = SaveDir + "/" + "tasks.nyasave";
        public const string AchievementFile = SaveDir + "/" + "achievements.nyasave";
        public const string CoinsFile = SaveDir + "/" + "coins.nyasave";
        public const string MemoryFile = SaveDir + "/" + "memories.nyasave";
        public const string GardenFile = SaveDir + "/" + "garden.nyasave";
        public const string NpcFile = SaveDir + "/" + "npcs.nyasave";

        public const string DaysFile = SaveDir + "/" + "days.dat";
        public const string RegisterFile = SaveDir + "/" + "register.dat";
        public const string RegisterLastFile = SaveDir + "/" + "register_last.dat";
        public const string StreakFile = SaveDir + "/" + "streak.dat";
        public const string SpeakFile = ConfigDir + "/" + "speak.dat";
        public const string CallFile = ConfigDir + "/" + "call.dat";
        public const string NameFile = ConfigDir + "/" + "name.dat";
        /// <summary>
        /// These three have no subfolder prefix.
        /// </summary>
        public const string MarkerFile = "markers.dat";
        public const string DiaryFile = "diary.txt";
        public const string Story100File = "story_100.txt";

        public const int ItemCount = 31;
        public const int MaxAffection = 999;

        public const int DeepBondThreshold = 500;
        public const int SoulBondThreshold  = 300;
        public const int EternalBondThreshold  = 200;
        public const int OverflowBondThreshold  = 150;
        public const int LoveThreshold = 90;
        public const int SukiThreshold = 60;
        public const int NormalThreshold = 40;

        /// <summary>
        /// The base number of actions per day. Days.MAX_ACTION adds the furniture bonus on top.
        /// </summary>
        public const int MaxAction = 5;

        public const string VersionUrl = "https://mirror.updates.example/nya/version.txt";
        public const string NyaExeUrl = "https://mirror.updates.example/nya/nya.exe";
        public const string MD5Url = "https://mirror.updates.example/nya/MD5.txt";
        public const string HelpUrl = "https://mirror.updates.example/nya/help.txt";
        public const string HelpUrlEn = "https://mirror.updates.example/nya/help_en.txt";
        public const string HelpUrlJa = "https://mirror.updates.example/nya/help_ja.txt";
        public const string AboutUrl = "https://mirror.updates.example/nya/about.txt";
        public const string AboutUrlEn = "https://mirror.updates.example/nya/about_en.txt";
        public const string AboutUrlJa = "https://mirror.updates.example/nya/about_ja.txt";
        public const string ArchiveUrl = "https://updates.example/archive/";
        public const string ArchiveMirrorUrl = "https://mirror.updates.example/archive/";

        /// <summary>
        /// The server setting: a base address (e.g. http://127.0.0.1:8765) in
        /// 猫娘的小本本/config/update_server.dat, shared by all languages like lang.dat. When set, each
        /// address above becomes the base plus its last part (…/version.txt → base/version.txt,
        /// …/archive/ → base/archive/); otherwise it stays as it is.
        /// </summary>
        public const string UpdateServerFile = "update_server.dat";
        public static string ServerUrl(string url)
        {
            // Read from the base folder on every call, not from the language folder, so all
            // languages share one server setting. The file is reread each time, so edits take
            // effect without a restart.
            string path = System.IO.Path.Combine(BaseDataDir, ConfigDir, UpdateServerFile);
            string baseUrl = null;
            try { if (System.IO.File.Exists(path)) baseUrl = System.IO.File.ReadAllText(path).Trim(); }
            catch { }
            if (string.IsNullOrEmpty(baseUrl)) return url;
            // The last segment is found on the slash-trimmed address but cut from the original, so
            // a trailing slash survives: ".../archive/" gives "/archive/" and ".../nya/help.txt"
            // gives "/help.txt". Slashes at the end of the base are trimmed so the join has
            // exactly one.
            return baseUrl.TrimEnd('/') + url.Substring(url.TrimEnd('/').LastIndexOf('/'));
        }

        public const string DefaultName = "猫娘";
        public const string DefaultMaster = "主人";

        public const string BackupExtension = ".bak";

        public static int ToVersionInt(System.Version v)
        {
            if (v == null) return 0;
            // Build and Revision are -1 when missing, hence the clamp to 0. For example, 1.2.3
            // becomes 1·1000000 + 2·10000 + 3·100 + 0 = 1020300. The fields stay distinct only
            // while Minor, Build and Revision are each below 100.
            return v.Major * 1000000 + Math.Max(0, v.Minor) * 10000 + Math.Max(0, v.Build) * 100 + Math.Max(0, v.Revision);
        }

        public static int ParseVersionInt(string text)
        {
            string s = (text ?? "").TrimStart('\uFEFF').Trim();
            if (System.Version.TryParse(s, out System.Version v))
                return ToVersionInt(v);
            return 0;
        }

        /// <summary>
        /// The name, description and affection tables line up by index. For example, index 8 is 苦瓜干
        /// with affection -3, and index 9 is 柠檬片 with -6, matching the amounts in their
        /// descriptions.
        /// </summary>
        public static readonly string[] DefaultItemNames = new string[]
        {
            "小鱼干", "猫罐头", "毛线球", "电动老鼠玩具", "铃铛项圈",
            "逗猫棒", "猫薄荷", "猫咪小床",
            "苦瓜干", "柠檬片", "高级三文鱼", "猫咪电视",
            "芥末小鱼干", "黄瓜片", "吹风机", "吸尘器",
            "神秘礼盒", "猫用兴奋剂", "猫娘快乐水", "猫用提神剂", "猫用梳子",
            "小鱼干礼盒", "猫娘绘本", "暖暖围巾", "星辰石", "肥料"
        };

        public static readonly string[] DefaultItemDescriptions = new string[]
        {
            "香喷喷的小鱼干，猫娘的最爱~喵",
            "高级金枪鱼罐头，营养美味~喵",
            "一团彩色的毛线球，猫娘能滚一整天~喵",
            "一只会跑的电动老鼠，猫娘能玩一整天~喵",
            "一条精致的铃铛项圈，戴上后走路叮叮当当~喵",
            "一根带铃铛的逗猫棒，快来和猫娘一起玩~喵",
            "让猫娘兴奋的神秘植物...要适量哦~喵",
            "一张毛茸茸的小床，猫娘专属的温暖小窝~喵",
            "又苦又涩的苦瓜干...猫娘最讨厌的食物喵！（好感-3）",
            "酸溜溜的柠檬片...猫咪超级讨厌柑橘味喵！（好感-6）",
            "新鲜空运的高级三文鱼！猫娘的顶级享受喵~",
            "一台专门播放小鸟和鱼的猫用电视！猫娘能看一整天喵~",
            "看似普通却被偷偷涂满芥末的小鱼干...猫娘一口下去直接喷火喵！（好感-4）",
            "一根新鲜翠绿的黄瓜...猫娘看到它的瞬间直接弹射起飞喵！（好感-5）",
            "发出可怕嗡嗡声的吹风机...猫娘的毛瞬间炸成一团棉花糖喵！（好感-5）",
            "猫娘的天敌——吸尘器！光是看到它就吓得躲到沙发底下去了喵！（好感-7）",
            "一个精致的猫爪印礼盒，打开看看里面有什么惊喜喵~（随机开出喵币/物品/好感/运势）",
            "一瓶神秘的猫用兴奋剂...猫娘喝完后精力充沛喵！（恢复2点行动值）",
            "猫娘最爱的快乐水，喝完开心得喵喵叫喵！（恢复2点行动值，好感+3）",
            "强力猫用提神剂...味道苦苦的猫娘不太喜欢喵...（恢复3点行动值，好感-5）",
            "一把圆头梳子，梳毛时猫娘会舒服得咕噜咕噜叫喵~",
            "精致包装的小鱼干礼盒，送礼佳品，打开还有惊喜喵~",
            "一本关于猫娘冒险的绘本，猫娘很喜欢里面的故事喵~",
            "一条柔软的红色围巾，冬天戴着暖暖的，猫娘亲手织的喵~",
            "一块在月光下会发光的石头，据说能实现愿望喵~",
            "神奇的肥料，撒在花园里能让植物快一天成熟喵~"
        };

        public static readonly int[] DefaultItemAffection = new int[]
        {
            2, 5, 6, 8, 10,
            12, 15, 18,
            -3, -6, 22, 28,
            -4, -5, -5, -7,
            0, 0, 3, -5, 3,
            5, 2, 4, 10, 0,
            6, 8, 3, 5, 12
        };

        /// <summary>
        /// Static fields rather than constants, so they can be reassigned at run time.
        /// ConsoleHelper reads them on every write.
        /// </summary>
        public static ConsoleColor CatColor = ConsoleColor.Yellow;
        public static ConsoleColor MasterColor = ConsoleColor.Cyan;
        public static ConsoleColor SystemColor = ConsoleColor.Gray;
        public static ConsoleColor ErrorColor = ConsoleColor.Red;
        public static ConsoleColor SuccessColor = ConsoleColor.Green;
        public static ConsoleColor HighlightColor = ConsoleColor.Magenta;
    }

    public class CryptoHelpException : ApplicationException
    {
        public CryptoHelpException(string msg) : base(msg) { }
    }
}
