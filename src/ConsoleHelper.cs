/*
 * Provides the game's shared console output helpers: speaker lines, status messages, debug
 * logging, pauses and simple box drawing. The Write helpers all end in WriteColored or
 * WriteColoredLine. In GUI mode these write plain text; otherwise they set the foreground colour
 * and restore it afterwards. Program.debug turns Sleep and ReadKey into no-ops and switches
 * DebugLog on. DebugLog echoes each line to the console and, once InitDebugLog has opened a file,
 * also writes it there under a lock. TeeTextWriter sends every write it overrides to two writers.
 */
using System;
using System.IO;
using System.Text;

namespace 猫娘
{
    public static class ConsoleHelper
    {
        /// <summary>
        /// How long ReadKey waits in GUI mode, where no key press is read.
        /// </summary>
        public const int GuiPauseMs = 900;

        /// <summary>
        /// Stays null until InitDebugLog succeeds, and DebugLog checks for null before every write.
        /// </summary>
        private static StreamWriter _debugLogFile = null;

        /// <summary>
        /// Raised only by WriteCat, after the console line, with the bare message (no name prefix)
        /// and the cat colour.
        /// </summary>
        public static event Action<string, ConsoleColor> OnCatSaid;

        public static void WriteCat(string message)
        {
            // The name prefix is written without a newline, so the message lands on the same line.
            // A null Program.name falls back to Constants.DefaultName.
            WriteColored("[" + (Program.name ?? Constants.DefaultName) + "] ", Constants.CatColor);
            WriteColoredLine(message, Constants.CatColor);
            OnCatSaid?.Invoke(message, Constants.CatColor);
        }

        public static void WriteMaster(string message)
        {
            WriteColored("[" + Program.master + "] ", Constants.MasterColor);
            WriteColoredLine(message, Constants.MasterColor);
        }

        public static void WriteSystem(string message)
        {
            WriteColoredLine(message, Constants.SystemColor);
        }

        public static void WriteSuccess(string message)
        {
            WriteColoredLine(message, Constants.SuccessColor);
        }

        public static void WriteError(string message)
        {
            WriteColoredLine(message, Constants.ErrorColor);
        }

        public static void WriteHighlight(string message)
        {
            WriteColoredLine(message, Constants.HighlightColor);
        }

        /// <summary>
        /// In GUI mode the colour is ignored. Otherwise the finally block puts the previous colour
        /// back even if Write throws, so one coloured call never tints later output.
        /// </summary>
        public static void WriteColored(string text, ConsoleColor color)
        {
            if (Ui.Mode == Ui.UiMode.Gui)
            {
                Console.Write(text);
                return;
            }
            ConsoleColor prev = Console.ForegroundColor;
            try
            {
                Console.ForegroundColor = color;
                Console.Write(text);
            }
            finally
            {
                Console.ForegroundColor = prev;
            }
        }

        public static void WriteColoredLine(string text, ConsoleColor color)
        {
            if (Ui.Mode == Ui.UiMode.Gui)
            {
                Console.WriteLine(text);
                return;
            }
            ConsoleColor prev = Console.ForegroundColor;
            try
            {
                Console.ForegroundColor = color;
                Console.WriteLine(text);
            }
            finally
            {
                Console.ForegroundColor = prev;
            }
        }

        public static void WriteLine()
        {
            Console.WriteLine();
        }

        /// <summary>
        /// Does nothing at all in debug mode, so scripted runs don't wait.
        /// </summary>
        public static void Sleep(int ms)
        {
            if (!Program.debug)
            {
                System.Threading.Thread.Sleep(ms);
            }
        }

        /// <summary>
        /// Both debug and GUI mode return a default ConsoleKeyInfo, so callers can use this only as
        /// a pause and not to read which key was pressed. Debug returns at once, and GUI waits
        /// GuiPauseMs.
        /// </summary>
        public static ConsoleKeyInfo ReadKey()
        {
            if (Program.debug) return default(ConsoleKeyInfo);
            if (Ui.Mode == Ui.UiMode.Gui)
            {
                System.Threading.Thread.Sleep(GuiPauseMs);
                return default(ConsoleKeyInfo);
            }
            return Console.ReadKey();
        }

        /// <summary>
        /// Serialises writes to the log file when DebugLog is called from more than one thread.
        /// </summary>
        private static readonly object _debugLogLock = new object();

        public static void InitDebugLog(string path)
        {
            try
            {
                // The file is overwritten rather than appended to. AutoFlush sends each line to
                // disk as it is written. If opening fails, the writer stays null and DebugLog only
                // prints to the console.
                _debugLogFile = new StreamWriter(path, false, Encoding.UTF8) { AutoFlush = true };
            }
            catch { }
        }

        public static void DebugLog(string message)
        {
            if (!Program.debug) return;
            // Produces lines such as "[DBG 14:03:07.250] message", with millisecond time and no
            // date.
            string line = "[DBG " + DateTime.Now.ToString("HH:mm:ss.fff") + "] " + message;
            WriteColoredLine(line, ConsoleColor.DarkYellow);
            lock (_debugLogLock)
            {
                try
                {
                    if (_debugLogFile != null)
                    { _debugLogFile.WriteLine(line); }
                }
                catch { }
            }
        }

        /// <summary>
        /// Ignores Ui.Mode and colour, and calls Thread.Sleep directly, so it waits even in debug
        /// mode. A 20-character message at the default 30 ms takes about 600 ms.
        /// </summary>
        public static void Typewriter(string message, int delayMs = 30)
        {
            foreach (char c in message)
            {
                Console.Write(c);
                System.Threading.Thread.Sleep(delayMs);
            }
            Console.WriteLine();
        }

        public static void TypewriterColored(string message, ConsoleColor color, int delayMs = 30)
        {
            // In GUI mode the whole message appears at once, with no per-character delay and no
            // colour.
            if (Ui.Mode == Ui.UiMode.Gui)
            {
                Console.WriteLine(message);
                return;
            }
            ConsoleColor prev = Console.ForegroundColor;
            Console.ForegroundColor = color;
            foreach (char c in message)
            {
                Console.Write(c);
                System.Threading.Thread.Sleep(delayMs);
            }
            Console.WriteLine();
            Console.ForegroundColor = prev;
        }

        public static void UpdateTitle()
        {
            // Returns early until both the affection and day objects exist, since the title needs
            // values from each.
            if (Program.haogan == null || Program.days == null) return;
            string catName = Program.name ?? LocManager.Get("default_name");
            Ui.SetTitle(LocManager.Get("console_title", catName,
                Program.haogan.get(), MoodSystem.MoodName, GrowthStage.StageName,
                Program.days.day, Program.days.get_available_action(), ShopManager.GetCoins()));
        }

        /// <summary>
        /// With NormalThreshold 40, SukiThreshold 60, OverflowBondThreshold 150 and
        /// SoulBondThreshold 300, the bands are: ≤20 DarkRed, 21–40 Red, 41–60 Yellow, 61–80 Green,
        /// 81–99 Cyan, 100–149 Magenta, 150–299 DarkMagenta, and 300 or more DarkCyan.
        /// </summary>
        public static ConsoleColor GetAffectionColor(int value)
        {
            if (value <= Constants.NormalThreshold / 2) return ConsoleColor.DarkRed;
            if (value <= Constants.NormalThreshold) return ConsoleColor.Red;
            if (value <= Constants.SukiThreshold) return ConsoleColor.Yellow;
            if (value <= 80) return ConsoleColor.Green;
            if (value < 100) return ConsoleColor.Cyan;
            if (value < Constants.OverflowBondThreshold) return ConsoleColor.Magenta;
            if (value < Constants.SoulBondThreshold) return ConsoleColor.DarkMagenta;
            return ConsoleColor.DarkCyan;
        }

        public static void DrawSeparator(char c = '─', int length = 40, ConsoleColor color = ConsoleColor.DarkGray)
        {
            WriteColoredLine(new string(c, length), color);
        }

        /// <summary>
        /// Approximates terminal columns by counting any character above 127 as two wide, so "猫娘"
        /// is 4 and "Hi" is 2.
        /// </summary>
        private static int DisplayWidth(string s)
        {
            int w = 0;
            foreach (char c in s) w += c > 127 ? 2 : 1;
            return w;
        }

        public static void DrawBox(string title, ConsoleColor color = ConsoleColor.Cyan)
        {
            int titleWidth = DisplayWidth(title);
            // The box is at least 30 columns wide. Any odd leftover padding goes on the right. For
            // "Hi!" (width 3): boxWidth 30, padding 25, left 12, right 13.
            int boxWidth = Math.Max(titleWidth + 8, 30);
            int padding = boxWidth - 2 - titleWidth;
            int leftPad = padding / 2;
            int rightPad = padding - leftPad;

            string top = "╔" + new string('═', boxWidth - 2) + "╗";
            string middle = "║" + new string(' ', leftPad) + title + new string(' ', rightPad) + "║";
            string bottom = "╚" + new string('═', boxWidth - 2) + "╝";

            WriteColoredLine(top, color);
            WriteColoredLine(middle, color);
            WriteColoredLine(bottom, color);
        }
    }

    /// <summary>
    /// Duplicates text to two writers, console first and then file. The Encoding property reports
    /// UTF-8 whatever the inner writers use.
    /// </summary>
    public class TeeTextWriter : TextWriter
    {
        private readonly TextWriter _console;
        private readonly TextWriter _file;

        public TeeTextWriter(TextWriter console, TextWriter file)
        {
            _console = console;
            _file = file;
        }

        public override Encoding Encoding => Encoding.UTF8;

        public override void Write(char value) { _console.Write(value); _file.Write(value); }
        public override void Write(string value) { _console.Write(value); _file.Write(value); }
        public override void WriteLine(string value) { _console.WriteLine(value); _file.WriteLine(value); }
        public override void WriteLine() { _console.WriteLine(); _file.WriteLine(); }
        public override void Flush() { _console.Flush(); _file.Flush(); }
    }
}
