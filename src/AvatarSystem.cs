/*
 * Chooses and prints the cat's ASCII portrait and its console colour from two stored markers: an
 * expression id and a colour id, each checked against a fixed list here. The setters validate the
 * id, store it through MarkerManager, print a localized confirmation and unlock achievements.
 * Reset removes both markers. Art lookup tries the expression portrait first, then the
 * growth-stage key, then an affection tier derived from Program.haogan. The colour falls back to
 * Constants.CatColor. Display draws the resolved portrait in that colour, followed by both option
 * lists with the current choices marked.
 */
using System;

namespace 猫娘
{
    /// <summary>
    /// 猫娘立绘系统
    ///
    /// 两个独立维度通过标记（graph tags）存储：
    ///   avatar_expr  — 表情：happy / calm / tsundere / angry / lazy / curious
    ///   avatar_color — 花色：yellow / cyan / magenta / green / red / white / darkyellow / darkcyan
    ///
    /// 立绘 key：
    ///   avatar_art_{expr} — 预设表情立绘（ASCII）
    ///   cat_art_{tier}    — 按好感度分级的回退立绘（ASCII）
    /// </summary>
    public static class AvatarSystem
    {
        /// <summary>
        /// Valid expression ids. SetExpr rejects anything else, and Display lists them in this
        /// order.
        /// </summary>
        private static readonly string[] _expressions =
            { "happy", "calm", "tsundere", "angry", "lazy", "curious" };

        /// <summary>
        /// Valid colour ids, each paired with the console colour it selects. Ids are compared with
        /// ==, which is case-sensitive, so "Yellow" is rejected.
        /// </summary>
        private static readonly (string id, ConsoleColor color)[] _colors =
        {
            ("yellow",     ConsoleColor.Yellow),
            ("cyan",       ConsoleColor.Cyan),
            ("magenta",    ConsoleColor.Magenta),
            ("green",      ConsoleColor.Green),
            ("red",        ConsoleColor.Red),
            ("white",      ConsoleColor.White),
            ("darkyellow", ConsoleColor.DarkYellow),
            ("darkcyan",   ConsoleColor.DarkCyan),
        };

        // ── 读取当前值 ─────────────────────────────────────────

        public static string CurrentExpr
            => MarkerManager.Get("avatar_expr") ?? "";

        /// <summary>
        /// Like CurrentExpr, this yields an empty string rather than null when the marker is
        /// absent, so callers can compare it directly.
        /// </summary>
        public static string CurrentColor
            => MarkerManager.Get("avatar_color") ?? "";

        // ── 校验 ──────────────────────────────────────────────

        private static bool ExistsExpr(string id)
        {
            foreach (var e in _expressions) if (e == id) return true;
            return false;
        }

        private static bool ExistsColor(string id)
        {
            foreach (var (cId, _) in _colors) if (cId == id) return true;
            return false;
        }

        // ── 获取当前立绘 ────────────────────────────────────────

        /// <summary>
        /// 返回当前应显示的 ASCII 立绘。
        /// 若未设置表情则返回 null，调用方应回退到 cat_art_{tier}。
        /// </summary>
        public static string[] GetArt()
        {
            string expr = CurrentExpr;
            // A stored id that is not in _expressions is ignored and gives the same null result as
            // an unset expression.
            if (!string.IsNullOrEmpty(expr) && ExistsExpr(expr))
            {
                var lines = LocManager.GetList("avatar_art_" + expr);
                // An empty list, or one whose first line starts with the key prefix, counts as
                // missing art and falls through to null.
                if (lines.Length != 0 && !lines[0].StartsWith("avatar_art_"))
                    return lines;
            }
            return null;
        }

        /// <summary>
        /// 返回当前应显示的 ASCII 立绘（已解析 fallback）。
        /// 优先级：预设表情立绘 → 生长阶段立绘 → 好感度 tier 立绘。
        /// </summary>
        public static string[] GetResolvedArt()
        {
            string[] lines = GetArt();
            if (lines != null) return lines;

            // The second choice is the growth-stage art. A first line equal to the key itself
            // counts as unresolved, just like an empty list.
            string catKey = GrowthStage.GetCatArtKey();
            lines = LocManager.GetList(catKey);
            if (lines.Length == 0 || lines[0] == catKey)
                lines = LocManager.GetList("cat_art_" + GetTier(Program.haogan?.get() ?? 0));
            return lines;
        }

        /// <summary>
        /// 返回当前应使用的 ConsoleColor。
        /// 若未设置则返回 Constants.CatColor。
        /// </summary>
        public static ConsoleColor GetColor()
        {
            string id = CurrentColor;
            if (!string.IsNullOrEmpty(id))
            {
                // A stored id that is not in the table matches nothing here and also ends at the
                // default colour.
                foreach (var (cId, color) in _colors)
                    if (cId == id) return color;
            }
            return Constants.CatColor;
        }

        // ── 命令实现 ────────────────────────────────────────────

        public static void SetExpr(string id)
        {
            // An unknown id prints a notice and leaves the stored marker unchanged.
            if (!ExistsExpr(id))
            {
                ConsoleHelper.WriteCat(LocManager.Get("avatar_unknown"));
                ConsoleHelper.WriteLine();
                return;
            }
            MarkerManager.Set("avatar_expr", id);
            ConsoleHelper.WriteCat(LocManager.Get("avatar_expr_set",
                LocManager.Get("avatar_expr_" + id)));
            ConsoleHelper.WriteLine();
            // avatar_full needs both dimensions, so it is checked only after the expression is
            // stored. SetColor does the mirror check.
            Program.achievements?.Unlock("avatar_expr");
            if (!string.IsNullOrEmpty(CurrentColor))
                Program.achievements?.Unlock("avatar_full");
        }

        public static void SetColor(string id)
        {
            if (!ExistsColor(id))
            {
                ConsoleHelper.WriteCat(LocManager.Get("avatar_unknown"));
                ConsoleHelper.WriteLine();
                return;
            }
            MarkerManager.Set("avatar_color", id);
            ConsoleHelper.WriteCat(LocManager.Get("avatar_color_set",
                LocManager.Get("avatar_color_" + id)));
            ConsoleHelper.WriteLine();
            Program.achievements?.Unlock("avatar_color");
            if (!string.IsNullOrEmpty(CurrentExpr))
                Program.achievements?.Unlock("avatar_full");
        }

        /// <summary>
        /// Clears both markers, so GetArt then returns null and GetColor returns
        /// Constants.CatColor. Achievements are not touched here.
        /// </summary>
        public static void Reset()
        {
            MarkerManager.Remove("avatar_expr");
            MarkerManager.Remove("avatar_color");
            ConsoleHelper.WriteCat(LocManager.Get("avatar_reset"));
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// 立绘总览：当前立绘 + 表情/花色选项列表。
        /// </summary>
        public static void Display()
        {
            ConsoleHelper.DrawBox(LocManager.Get("avatar_title"), ConsoleColor.Cyan);
            ConsoleHelper.WriteLine();

            // 当前立绘（通过 GetArt 读取，回退到 cat_art_{tier}）
            string[] lines = GetArt();
            // Uses the same fallback order as GetResolvedArt: growth-stage art first, then the
            // affection tier.
            if (lines == null)
            {
                string catKey = GrowthStage.GetCatArtKey();
                lines = LocManager.GetList(catKey);
                if (lines.Length == 0 || lines[0] == catKey)
                    lines = LocManager.GetList("cat_art_" + GetTier(Program.haogan?.get() ?? 0));
            }
            // Every portrait line is drawn in one colour, either the chosen one or the default.
            ConsoleColor color = GetColor();
            foreach (string line in lines)
                ConsoleHelper.WriteColoredLine(line, color);
            ConsoleHelper.WriteLine();

            // 表情选项
            ConsoleHelper.WriteColoredLine("  " + LocManager.Get("avatar_expr_label"), ConsoleColor.White);
            string currentExpr = CurrentExpr;
            foreach (var id in _expressions)
            {
                // An empty current expression matches no id, so no option is highlighted while it
                // is unset.
                bool isCurrent = id == currentExpr;
                ConsoleHelper.WriteColored(
                    "    [" + id + "] " + LocManager.Get("avatar_expr_" + id),
                    isCurrent ? ConsoleColor.Yellow : ConsoleColor.White);
                if (isCurrent) ConsoleHelper.WriteColored("  [*]", ConsoleColor.Green);
                ConsoleHelper.WriteLine();
            }

            // 花色选项
            ConsoleHelper.WriteColoredLine("  " + LocManager.Get("avatar_color_label"), ConsoleColor.White);
            string currentColor = CurrentColor;
            foreach (var (id, optColor) in _colors)
            {
                bool isCurrent = id == currentColor;
                // Colour options that are not current are printed in their own colour as a
                // preview, while the current one is shown in yellow.
                ConsoleHelper.WriteColored(
                    "    [" + id + "] " + LocManager.Get("avatar_color_" + id),
                    isCurrent ? ConsoleColor.Yellow : optColor);
                if (isCurrent) ConsoleHelper.WriteColored("  [*]", ConsoleColor.Green);
                ConsoleHelper.WriteLine();
            }

            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine(LocManager.Get("avatar_hint"), Constants.SystemColor);
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// Maps affection to a tier using inclusive upper bounds. For example, 20 gives cold, 45
        /// gives normal, 90 gives happy, and 151 or more gives deep. Negative values fall into
        /// cold.
        /// </summary>
        private static string GetTier(int aff)
        {
            if (aff <= 20)  return "cold";
            if (aff <= 40)  return "shy";
            if (aff <= 60)  return "normal";
            if (aff <= 90)  return "happy";
            if (aff <= 150) return "love";
            return "deep";
        }
    }
}
