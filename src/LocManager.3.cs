using System;
using System.Collections.Generic;

namespace 猫娘
{
    // SKELETON: to be written (issue 6)
    public static partial class LocManager
    {
        public static bool IsReady { get; private set; }
        public static string CurrentLang => _lang;
        private static void LoadAllTranslations() { }
        public static void SetLang(string lang) { _lang = lang; }
        private static Dictionary<string, string> GetMergedDict(string lang) => new Dictionary<string, string>();
        public static string SetExternalPath(string path) => null;
        public static void ResetExternalPath() { }
        public static string ExportAllLangs() => "";
    }
}
