/*
 * Language selection and text-table loading for the static LocManager. The embedded lang.json is
 * parsed into _allLangs first, and a recorded external language pack is then applied on top.
 * SetLang normalizes a code, makes sure a table exists for it, points _currentLang at that table
 * and saves the choice. The external-path methods validate a pack file and record or delete its
 * path under BaseDataDir.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace 猫娘
{
    public static partial class LocManager
    {
        /// <summary>Init 完成后为 true。</summary>
        public static bool IsReady { get; private set; }

        /// <summary>当前语言（zh/en/ja），也是存档子目录名。</summary>
        public static string CurrentLang => _lang;

        /// <summary>内置文本表（嵌入的 lang.json），再按键合并外部语言包。</summary>
        private static void LoadAllTranslations()
        {
            // The resource must be embedded under exactly the name lang.json; otherwise
            // GetManifestResourceStream returns null.
            using (var s = typeof(LocManager).Assembly.GetManifestResourceStream("lang.json"))
            using (var sr = new StreamReader(s, Encoding.UTF8))
                ParseJsonTo(sr.ReadToEnd(), _allLangs);
            string ext = GetExternalPath();
            // The external pack is read second, so it is applied after the built-in texts. A
            // recorded path whose file no longer exists is ignored.
            if (!string.IsNullOrEmpty(ext) && File.Exists(ext))
                ParseJson(File.ReadAllText(ext, Encoding.UTF8));
        }

        private static string Normalize(string lang)
        {
            // Accepts the aliases cn and jp. For example, " JP " becomes "ja", and "fr" becomes
            // null.
            lang = (lang ?? "").Trim().ToLowerInvariant();
            if (lang == "cn") return "zh";
            if (lang == "jp") return "ja";
            return lang == "zh" || lang == "en" || lang == "ja" ? lang : null;
        }

        /// <summary>切换语言并保存选择；不认识的语言保持当前语言。</summary>
        public static void SetLang(string lang)
        {
            // An unrecognized code falls back to the current language, which is then saved again.
            lang = Normalize(lang) ?? _lang;
            // An empty table is created when the language has none, so _currentLang is never null
            // after this call.
            if (!_allLangs.TryGetValue(lang, out var dict) || dict == null)
                _allLangs[lang] = dict = new Dictionary<string, string>();
            _lang = lang;
            _currentLang = dict;
            SaveLang(lang);
        }

        /// <summary>该语言在游戏中看到的全部条目（无则为空）。</summary>
        private static Dictionary<string, string> GetMergedDict(string lang)
        {
            if (_allLangs.TryGetValue(lang, out var dict) && dict != null)
                return new Dictionary<string, string>(dict);
            return new Dictionary<string, string>();
        }

        /// <summary>所有语言导出为一个 JSON 文本。</summary>
        public static string ExportAllLangs()
        {
            var parts = new List<string>();
            foreach (string lang in new[] { "zh", "en", "ja" })
            {
                string one = ExportLang(lang);
                if (one == null) continue;
                // 去掉单语言导出外层的 { 和 }
                var lines = new List<string>(one.TrimEnd().Split('\n'));
                parts.Add(string.Join("\n", lines.GetRange(1, lines.Count - 2)).TrimEnd());
            }
            return "{\n" + string.Join(",\n", parts) + "\n}\n";
        }

        /// <summary>设置外部语言包；成功返回 null，失败返回原因。</summary>
        public static string SetExternalPath(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return "file not found: " + path;
            // Parses into a scratch dictionary, so a bad file never touches the loaded tables; a
            // parse error becomes the returned message.
            var test = new Dictionary<string, Dictionary<string, string>>();
            try { ParseJsonTo(File.ReadAllText(path, Encoding.UTF8), test); }
            catch (Exception e) { return e.Message; }
            // A file that parses but yields no language section is rejected.
            if (test.Count == 0) return "no zh/en/ja section in " + path;
            string f = Path.Combine(Constants.BaseDataDir, LangPathFile);
            Directory.CreateDirectory(Path.GetDirectoryName(f));
            // Stores the absolute path, so a relative argument still resolves later. Nothing is
            // reloaded here; LoadAllTranslations reads the pack when it next runs.
            File.WriteAllText(f, Path.GetFullPath(path), Encoding.UTF8);
            return null;
        }

        public static void ResetExternalPath()
        {
            // A missing record file is simply left alone.
            string f = Path.Combine(Constants.BaseDataDir, LangPathFile);
            if (File.Exists(f)) File.Delete(f);
        }
    }
}
