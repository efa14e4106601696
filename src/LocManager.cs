/*
 * Loads translations, picks a startup language, looks strings up through a chain of fallbacks, and
 * exports one language's merged dictionary as JSON text. The methods share _currentLang, _allLangs
 * and _lang. Init fills them through SetLang, so Get works from the dictionaries Init prepared.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;


namespace 猫娘
{
    public static partial class LocManager
    {
        const string LangPathFile = "config/lang_path.dat";

        /// <summary>
        /// Returns the trimmed contents of the path file under BaseDataDir. Returns null when the
        /// file is absent or cannot be read.
        /// </summary>
        public static string GetExternalPath()
        {
            var txtPath = Path.Combine(Constants.BaseDataDir, LangPathFile);
            if (!File.Exists(txtPath)) return null;
            try { return File.ReadAllText(txtPath, Encoding.UTF8).Trim(); }
            catch { return null; }
        }

        /// <summary>
        /// If loading translations fails, the message goes to lang_debug.log and startup carries
        /// on. The language comes from startupLang, then the saved choice, then the system
        /// language, then "zh". EnsureCriticalKeys runs after SetLang because it reads _lang and
        /// writes into _currentLang. IsReady is set last.
        /// </summary>
        public static void Init(string startupLang = null)
        {
            try { LoadAllTranslations(); }
            catch (Exception ex) { try { File.WriteAllText("lang_debug.log", "LoadAllTranslations FAILED: " + ex.Message); } catch { } }

            string initLang = Normalize(startupLang);
            if (string.IsNullOrEmpty(initLang))
                initLang = LoadSavedLang();
            if (string.IsNullOrEmpty(initLang))
                initLang = DetectSystemLang();
            if (string.IsNullOrEmpty(initLang)) initLang = "zh";
            SetLang(initLang);
            EnsureCriticalKeys();
            IsReady = true;
        }

        static void EnsureCriticalKeys()
        {
            // 崩溃关键字段：键不存在时注入
            var criticalKeys = new[] { "ui_startup", "console_title", "passive_deep_0", "passive_deep_1" };
            // Each row matches the criticalKeys entry at the same index. Column 0 is Chinese, 1 is
            // English and 2 is Japanese.
            var fallbacks = new string[,]
            {
                { "正在启动猫娘", "Starting Neko", "猫娘を起動中" },
                { "{0}~猫娘好感度: {1} | 与{0}的第{2}天 | 剩余行动值: {3}", "{0}~ Affection: {1} | Day {2} with {0} | Actions left: {3}", "{0}にゃ～好感度: {1} | {0}との第{2}日 | 残り行動値: {3}" },
                { "{0}轻轻唱起了歌——没有歌词，只有'喵喵喵'的旋律。但不知道为什么，听得很安心喵。", "{0} softly starts singing — no lyrics, just a 'nya nya nya' melody. But somehow, it's very soothing.", "{0}はそっと歌い始めた——歌詞はなくて、「にゃにゃにゃ」のメロディーだけ。でもなぜか、とても心が安らぐにゃ。" },
                { "{0}：“主人主人！猫猫今天在窗台上坐了一下午，想通了一件事——幸福不是大房子，不是很多小鱼干，幸福就是现在这个时刻，猫猫和主人在一起喵。”", "{0}: “Master Master! Neko sat on the windowsill all afternoon and figured something out — happiness isn't a big house, isn't lots of dried fish, happiness is this very moment, with Neko and Master together.”", "{0}：“ご主人様ご主人様！猫猫は今日窓枠に座って午後ずっと考えて、一つのことがわかったにゃ——幸せは大きな家じゃない、たくさんの煮干しじゃない、幸せは今この瞬間、猫猫とご主人様が一緒にいることにゃ。”" }
            };
            for (int i = 0; i < criticalKeys.Length; i++)
            {
                if (!_currentLang.ContainsKey(criticalKeys[i]))
                {
                    // Any language other than "ja" or "en" falls to column 0. For example, _lang
                    // "fr" gives col 0, the Chinese text.
                    int col = _lang == "ja" ? 2 : (_lang == "en" ? 1 : 0);
                    _currentLang[criticalKeys[i]] = fallbacks[i, col];
                }
            }
            // Guarantees a "zh" dictionary holding ui_startup, so Get's later fallback stages can
            // still find the startup text.
            if (!_allLangs.ContainsKey("zh")) _allLangs["zh"] = new Dictionary<string, string>();
            if (!_allLangs["zh"].ContainsKey("ui_startup"))
                _allLangs["zh"]["ui_startup"] = "正在启动猫娘";
        }

        /// <summary>
        /// Lookup order: the current dictionary, then _allLangs for _lang, then the first
        /// dictionary the enumeration reaches that holds the key. If none holds it, the key itself
        /// comes back.
        /// </summary>
        public static string Get(string key)
        {
            if (_currentLang.TryGetValue(key, out string val))
                return val;
            if (_allLangs.TryGetValue(_lang, out var lang) && lang.TryGetValue(key, out val))
                return val;
            foreach (var kv in _allLangs)
            {
                if (kv.Value != null && kv.Value.TryGetValue(key, out val))
                    return val;
            }
            return key;
        }

        public static string Get(string key, params object[] args)
        {
            string template = Get(key);
            // If the template's placeholders don't match args, the unformatted template is
            // returned instead of throwing.
            try { return string.Format(template, args); }
            catch { return template; }
        }

        public static string[] GetList(string key)
        {
            // "a|b" gives ["a","b"]. A missing key gives a one-element array holding the key.
            return Get(key).Split('|');
        }

        // 导出当前语言，返回 JSON 字符串
        public static string ExportCurrentLang()
        {
            return ExportLang(_lang);
        }

        // 导出指定语言的合并字典
        public static string ExportLang(string lang)
        {
            // The aliases "cn" and "jp" map to "zh" and "ja" before the merged dictionary is
            // fetched.
            lang = lang.ToLowerInvariant();
            if (lang == "cn") lang = "zh";
            if (lang == "jp") lang = "ja";

            var dict = GetMergedDict(lang);
            // A language with no entries gives null rather than an empty JSON object.
            if (dict.Count == 0) return null;

            var sb = new StringBuilder();
            sb.AppendLine("{");
            sb.AppendLine("  \"" + lang + "\": {");
            var keys = new List<string>(dict.Keys);
            // Sorting makes repeated exports of the same dictionary come out in the same order.
            keys.Sort();
            for (int i = 0; i < keys.Count; i++)
            {
                string key = keys[i];
                string val = dict[key];
                // No comma goes after the last entry, so the object closes as valid JSON.
                string comma = (i < keys.Count - 1) ? "," : "";
                sb.Append("    \"");
                sb.Append(key);
                sb.Append("\": \"");
                // Backslashes are doubled first, so the backslashes added for quotes, "\n", "\r"
                // and "\t" are not doubled again. Keys are written as they were read.
                sb.Append(val.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t"));
                sb.Append("\"");
                sb.AppendLine(comma);
            }
            sb.AppendLine("  }");
            sb.AppendLine("}");
            return sb.ToString();
        }

    }
}
