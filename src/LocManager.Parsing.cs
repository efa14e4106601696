/*
 * Reads a JSON-shaped language file of top-level named objects with a small hand-written scanner
 * rather than a JSON library. Only sections named zh, en or ja become flat key→text tables; every
 * other object is skipped by brace matching. ParseJson merges those tables into _allLangs, while
 * ParseJsonTo writes them into a dictionary the caller passes in, replacing each language's table.
 * The helpers share one scanning style: SkipTo, FindQuote and FindMatchingBrace return positions,
 * with the string length or -1 meaning not found. The chosen language code is kept in lang.dat
 * under the config folder, and the operating system's UI language can supply ja or en.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace 猫娘
{
    public static partial class LocManager
    {
        private static Dictionary<string, string> _currentLang = new Dictionary<string, string>();
        /// <summary>
        /// Maps a language code to its key→text table. ParseJson merges into an existing table, so
        /// a later call overrides keys it repeats and keeps keys it leaves out.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> _allLangs
            = new Dictionary<string, Dictionary<string, string>>();
        private static string _lang = "zh";

        /// <summary>
        /// Unlike ParseJson, this replaces a language's whole table in target, so keys absent from
        /// this json are gone for that language. Non-language objects are skipped by their matching
        /// brace, so the quotes inside them are never read as section names.
        /// </summary>
        private static void ParseJsonTo(string json, Dictionary<string, Dictionary<string, string>> target)
        {
            int pos = 0;
            while (pos < json.Length)
            {
                pos = SkipTo(json, pos, '"');
                if (pos >= json.Length) break;
                // Section names are read up to the next quote with no escape handling, so they
                // cannot contain quotes.
                int qEnd = json.IndexOf('"', pos + 1);
                if (qEnd < 0) break;
                string section = json.Substring(pos + 1, qEnd - pos - 1);
                pos = qEnd + 1;

                if (section == "zh" || section == "en" || section == "ja")
                {
                    pos = SkipTo(json, pos, '{');
                    if (pos >= json.Length) break;
                    // Any malformed tail (no quote, no brace, or unbalanced braces) stops the scan
                    // and keeps the sections parsed so far.
                    int bEnd = FindMatchingBrace(json, pos);
                    if (bEnd < 0) break;
                    target[section] = ParseKeyValue(json.Substring(pos + 1, bEnd - pos - 1));
                    pos = bEnd + 1;
                }
                else
                {
                    // Not a language object, skip it
                    pos = SkipTo(json, pos, '{');
                    if (pos >= json.Length) break;
                    int bEnd = FindMatchingBrace(json, pos);
                    if (bEnd < 0) break;
                    pos = bEnd + 1;
                }
            }
        }

        // ── JSON parser ──

        private static void ParseJson(string json)
        {
            int pos = 0;
            while (pos < json.Length)
            {
                pos = SkipTo(json, pos, '"');
                if (pos >= json.Length) break;
                int qEnd = json.IndexOf('"', pos + 1);
                if (qEnd < 0) break;
                string section = json.Substring(pos + 1, qEnd - pos - 1);
                pos = qEnd + 1;

                // Example: for {"zh":{"a":"b"}} the name runs from 1 to 4 and the brace at 6
                // matches the one at 14. "a":"b" is then parsed, pos moves to 15, and the next
                // SkipTo reaches the end.
                pos = SkipTo(json, pos, '{');
                if (pos >= json.Length) break;
                int bEnd = FindMatchingBrace(json, pos);
                if (bEnd < 0) break;

                string sectionContent = json.Substring(pos + 1, bEnd - pos - 1);

                if (section == "zh" || section == "en" || section == "ja")
                {
                    var dict = ParseKeyValue(sectionContent);
                    // Merging here lets several sources add to or override keys of the same
                    // language.
                    if (_allLangs.ContainsKey(section))
                    {
                        foreach (var kv in dict)
                            _allLangs[section][kv.Key] = kv.Value;
                    }
                    else
                    {
                        _allLangs[section] = dict;
                    }
                }

                pos = bEnd + 1;
            }
        }

        /// <summary>
        /// Pairs each key with the next quoted string after it, so values must be quoted strings;
        /// colons and commas between them are not checked. Keys are used raw, without unescaping,
        /// and a repeated key keeps its last value.
        /// </summary>
        private static Dictionary<string, string> ParseKeyValue(string obj)
        {
            var dict = new Dictionary<string, string>();
            int pos = 0;
            while (pos < obj.Length)
            {
                pos = SkipTo(obj, pos, '"');
                if (pos >= obj.Length) break;
                int kEnd = FindQuote(obj, pos + 1);
                if (kEnd < 0) break;
                string key = obj.Substring(pos + 1, kEnd - pos - 1);
                pos = kEnd + 1;

                pos = SkipTo(obj, pos, '"');
                if (pos >= obj.Length) break;
                int vEnd = FindQuote(obj, pos + 1);
                if (vEnd < 0) break;
                string value = obj.Substring(pos + 1, vEnd - pos - 1);
                value = value.Replace("\\\\", "\u0001").Replace("\\\"", "\"").Replace("\\n", "\n").Replace("\\r", "\r").Replace("\\t", "\t").Replace("\u0001", "\\");
                dict[key] = value;
                pos = vEnd + 1;
            }
            return dict;
        }

        /// <summary>The closing quote of a string from pos on, or -1; a backslash skips the next character.</summary>
        private static int FindQuote(string s, int pos)
        {
            while (pos < s.Length && s[pos] != '"') pos += s[pos] == '\\' ? 2 : 1;
            // A trailing backslash can push pos past the end; this test still yields -1 in that
            // case.
            return pos < s.Length ? pos : -1;
        }

        /// <summary>
        /// Returns s.Length when ch is absent, which is why callers test pos &gt;= Length rather
        /// than a negative result.
        /// </summary>
        private static int SkipTo(string s, int pos, char ch)
        {
            while (pos < s.Length && s[pos] != ch) pos++;
            return pos;
        }

        /// <summary>
        /// Counts nesting from the brace at openPos and returns its partner's index, or -1 when the
        /// braces are unbalanced. Quoted text is stepped over with backslash escapes honoured, so
        /// in {"k":"}"} the quoted } is ignored and the result is 8.
        /// </summary>
        private static int FindMatchingBrace(string s, int openPos)
        {
            int depth = 0;
            for (int p = openPos; p < s.Length; p++)
            {
                if (s[p] == '{') depth++;
                else if (s[p] == '}') { depth--; if (depth == 0) return p; }
                else if (s[p] == '"') { p++; while (p < s.Length && s[p] != '"') { if (s[p] == '\\') p++; p++; } }
            }
            return -1;
        }

        // ── Lang file persistence ──

        private static string LoadSavedLang()
        {
            // The config folder is created even when only reading. A missing file gives null, and
            // the contents are trimmed so surrounding whitespace or a trailing line break is not
            // part of the code.
            string f = Path.Combine(Constants.BaseDataDir, Constants.ConfigDir, "lang.dat");
            string dir = Path.GetDirectoryName(f);
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
            if (!File.Exists(f)) return null;
            return File.ReadAllText(f, Encoding.UTF8)?.Trim();
        }

        private static void SaveLang(string lang)
        {
            string f = Path.Combine(Constants.BaseDataDir, Constants.ConfigDir, "lang.dat");
            string dir = Path.GetDirectoryName(f);
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
            // Overwrites the file with the language code alone.
            File.WriteAllText(f, lang, Encoding.UTF8);
        }

        private static string DetectSystemLang()
        {
            try
            {
                // InstalledUICulture is the operating system's install language, not the current
                // thread's culture. Only Japanese and English map to a code; any other language,
                // including Chinese, and any exception give null.
                string sysLang = CultureInfo.InstalledUICulture.TwoLetterISOLanguageName;
                if (sysLang == "ja") return "ja";
                if (sysLang == "en") return "en";
            }
            catch { }
            return null;
        }
    }
}
