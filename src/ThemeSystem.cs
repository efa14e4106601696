/*
 * Maps six themes to six console colors each and copies the chosen set into the shared Constants
 * color fields that other output reads. The current theme id comes from the "theme_current" marker
 * and falls back to "default". Load reapplies it, and Switch checks the id, applies it, previews
 * the new colors and awards achievements. Apply also records every applied theme under
 * "theme_tried_" + id, which AllTried reads, so the theme applied by Load counts as tried as well.
 */
using System;

namespace 猫娘
{
    public static class ThemeSystem
    {
        // id, 名称key, 猫色/主人色/系统色/错误色/成功色/亮色
        static readonly (string id, string nameKey, ConsoleColor cat, ConsoleColor master, ConsoleColor system, ConsoleColor error, ConsoleColor success, ConsoleColor highlight)[] _themes = new[]
        {
            ("default", "theme_name_default", ConsoleColor.Yellow, ConsoleColor.Cyan, ConsoleColor.Gray, ConsoleColor.Red, ConsoleColor.Green, ConsoleColor.Magenta),
            ("warm", "theme_name_warm", ConsoleColor.DarkYellow, ConsoleColor.DarkRed, ConsoleColor.DarkGray, ConsoleColor.Red, ConsoleColor.Green, ConsoleColor.Yellow),
            ("ocean", "theme_name_ocean", ConsoleColor.Cyan, ConsoleColor.Blue, ConsoleColor.DarkGray, ConsoleColor.Red, ConsoleColor.DarkGreen, ConsoleColor.DarkCyan),
            ("sakura", "theme_name_sakura", ConsoleColor.Magenta, ConsoleColor.DarkMagenta, ConsoleColor.Gray, ConsoleColor.Red, ConsoleColor.Green, ConsoleColor.DarkMagenta),
            ("night", "theme_name_night", ConsoleColor.DarkCyan, ConsoleColor.White, ConsoleColor.DarkGray, ConsoleColor.DarkRed, ConsoleColor.DarkGreen, ConsoleColor.DarkGray),
            ("retro", "theme_name_retro", ConsoleColor.Green, ConsoleColor.Yellow, ConsoleColor.Gray, ConsoleColor.Red, ConsoleColor.Green, ConsoleColor.DarkYellow)
        };

        /// <summary>
        /// The stored id is returned unchecked; Apply is the step that maps an unknown id to
        /// "default".
        /// </summary>
        public static string Current { get { return MarkerManager.Get("theme_current") ?? "default"; } }

        static bool Exists(string id)
        {
            foreach (var t in _themes) if (t.id == id) return true;
            return false;
        }

        static (string id, string nameKey, ConsoleColor cat, ConsoleColor master, ConsoleColor system, ConsoleColor error, ConsoleColor success, ConsoleColor highlight) Find(string id)
        {
            foreach (var t in _themes) if (t.id == id) return t;
            // Falls back to the first entry, "default", for an unknown id.
            return _themes[0];
        }

        public static void Apply(string id)
        {
            // Normalizing first means theme_current is only ever written with a listed id.
            // Example: a stored "neon" is replaced by "default".
            if (!Exists(id)) id = "default";
            var t = Find(id);
            Constants.CatColor = t.cat;
            Constants.MasterColor = t.master;
            Constants.SystemColor = t.system;
            Constants.ErrorColor = t.error;
            Constants.SuccessColor = t.success;
            Constants.HighlightColor = t.highlight;
            // Storing the id here makes the choice persist, so Load restores it on the next start.
            MarkerManager.Set("theme_current", t.id);
            MarkerManager.Set("theme_tried_" + t.id, "1");
        }

        public static void Load()
        {
            Apply(Current);
        }

        public static void Switch(string id)
        {
            // An unknown id leaves the colors and markers untouched.
            if (!Exists(id))
            {
                ConsoleHelper.WriteCat(LocManager.Get("theme_unknown"));
                ConsoleHelper.WriteLine();
                return;
            }
            Apply(id);
            // The display name key is built as "theme_name_" + id, the same pattern each entry's
            // nameKey follows.
            ConsoleHelper.WriteSuccess(LocManager.Get("theme_switch", LocManager.Get("theme_name_" + id))); ConsoleHelper.WriteLine();
            // Runs after Apply, so the preview shows the new theme's colors.
            DisplayPreview();
            Program.achievements?.Unlock("theme_first");
            if (AllTried()) Program.achievements?.Unlock("theme_all");
        }

        static bool AllTried()
        {
            // True only once every listed theme has been applied at least once, through Switch or
            // Load.
            foreach (var t in _themes)
                if (!MarkerManager.Has("theme_tried_" + t.id)) return false;
            return true;
        }

        static void DisplayPreview()
        {
            ConsoleHelper.WriteColored("  " + LocManager.Get("theme_preview_cat") + " ", Constants.CatColor);
            ConsoleHelper.WriteColored(LocManager.Get("theme_preview_master") + " ", Constants.MasterColor);
            ConsoleHelper.WriteColored(LocManager.Get("theme_preview_sys") + " ", Constants.SystemColor);
            ConsoleHelper.WriteColored(LocManager.Get("theme_preview_err") + " ", Constants.ErrorColor);
            ConsoleHelper.WriteColored(LocManager.Get("theme_preview_ok") + " ", Constants.SuccessColor);
            ConsoleHelper.WriteColoredLine(LocManager.Get("theme_preview_hl"), Constants.HighlightColor);
            ConsoleHelper.WriteLine();
        }

        public static void Display()
        {
            ConsoleHelper.DrawBox(LocManager.Get("theme_title"), ConsoleColor.Cyan);
            ConsoleHelper.WriteLine();
            string current = Current;
            foreach (var t in _themes)
            {
                bool cur = t.id == current;
                string tag = cur ? " [*]" : "";
                // The list uses fixed colors rather than the theme's own, with the active theme
                // tagged and shown in yellow.
                ConsoleHelper.WriteColored("  [" + t.id + "] " + LocManager.Get(t.nameKey) + tag, cur ? ConsoleColor.Yellow : ConsoleColor.White);
                ConsoleHelper.WriteLine();
            }
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine(LocManager.Get("theme_hint"), Constants.SystemColor);
            ConsoleHelper.WriteLine();
        }
    }
}
