/*
 * Starts the game with no console argument so that it opens a window on the X display. The test
 * types a pet command into the window with xdotool, then sends the close request a window manager
 * sends. It checks that the command ran, that closing saved and ended the process with code 0, and
 * that nothing reached stdout. Close calls libX11 directly, and WaitFor is the polling helper that
 * LangTests also uses.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

namespace 猫娘.Tests
{
    /// <summary>The default start, a window, under the X display of the run (test.sh gives one with xvfb-run).</summary>
    public class WindowTests
    {
        [DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11.so.6")] static extern IntPtr XInternAtom(IntPtr d, string name, bool onlyIfExists);
        [DllImport("libX11.so.6")] static extern int XSendEvent(IntPtr d, IntPtr w, bool propagate, IntPtr mask, long[] ev);
        [DllImport("libX11.so.6")] static extern int XCloseDisplay(IntPtr d);

        /// <summary>What a window manager's close button sends: WM_DELETE_WINDOW.</summary>
        static void Close(long window)
        {
            IntPtr d = XOpenDisplay(IntPtr.Zero);
            // XClientMessageEvent as 64-bit slots: type, serial, send_event, display, window, message_type, format, data
            var ev = new long[24];
            // 33 is the ClientMessage event type. Format 32 makes the data 32-bit items, each read
            // from its own long slot here, and the first item is the protocol atom.
            ev[0] = 33; ev[3] = (long)d; ev[4] = window; ev[6] = 32;
            ev[5] = (long)XInternAtom(d, "WM_PROTOCOLS", false);
            ev[7] = (long)XInternAtom(d, "WM_DELETE_WINDOW", false);
            // With mask zero and no propagation, the event goes to the client that created the
            // window.
            XSendEvent(d, (IntPtr)window, false, IntPtr.Zero, ev);
            XCloseDisplay(d);
        }

        static string Xdotool(string args)
        {
            var p = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false, RedirectStandardOutput = true });
            string o = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return o.Trim();
        }

        internal static void WaitFor(Func<bool> ok, string what)
        {
            // Polls up to 240 times, 250 ms apart (about 60 s), then asserts once more so that a
            // failure carries the given message.
            for (int i = 0; i < 240 && !ok(); i++) Thread.Sleep(250);
            Assert.True(ok(), what);
        }

        [Fact]
        public void TypedCommandReachesTheGameAndClosingSaves()
        {
            Assert.False(string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")), "needs an X display (xvfb-run)");
            _ = GameRun.Bin; // the test process's LocManager is ready
            // Gets the English word for the pet command to type, then sets the language back to zh
            // for the rest of this process.
            LocManager.SetLang("en");
            string pet = LocManager.Get("cmd_pet");
            LocManager.SetLang("zh");
            using (var g = new GameRun { Lang = "en" })
            {
                var p = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(GameRun.Bin, "猫娘.exe")}\" -lang en")
                { WorkingDirectory = g.Dir, UseShellExecute = false, RedirectStandardOutput = true });
                var stdout = p.StandardOutput.ReadToEndAsync();
                try
                {
                    string markers = g.DataPath(Constants.MarkerFile);
                    // The marker file appearing shows that the game thread has started.
                    WaitFor(() => File.Exists(markers), "the game thread did not start");
                    string win = "";
                    // Any visible top-level window with a name counts. xdotool prints one id per
                    // line, and the first id is closed later.
                    WaitFor(() => (win = Xdotool("search --maxdepth 1 --onlyvisible --name .")).Length > 0, "no window");

                    Xdotool("type --delay 20 \"" + pet + "\"");
                    Xdotool("key Return");
                    WaitFor(() => File.ReadAllText(markers).Contains("cnt_pet=1"), "the typed command was not run");

                    string days = g.DataPath(Constants.DaysFile);
                    DateTime before = File.GetLastWriteTimeUtc(days);
                    // The pause lets the save made on closing get a write time later than the one
                    // just read.
                    Thread.Sleep(100);
                    Close(long.Parse(win.Split('\n')[0]));
                    Assert.True(p.WaitForExit(30000), "closing did not end the game");
                    Assert.Equal(0, p.ExitCode);
                    Assert.True(File.GetLastWriteTimeUtc(days) > before, "closing did not save");
                    Assert.Equal("", stdout.Result.Trim()); // the game's output went to the window
                }
                finally { if (!p.HasExited) p.Kill(); }
            }
        }
    }
}
