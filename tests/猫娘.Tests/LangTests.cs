/*
 * Runs the built game through GameRun, whose Console and Run helpers return its output as text,
 * and checks four things: language switching, export and loading of language files, what a restart
 * keeps, and that a restart under a terminal keeps reading it. Most checks search only the output
 * after the last occurrence of a command's text. This way the expected line must come from what
 * that command caused, not from an earlier start. The saved language is read back from
 * config/lang.dat in the 猫娘的小本本 data folder.
 */
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

namespace 猫娘.Tests
{
    public class LangTests
    {
        [Fact]
        public void SwitchingLanguageRestartsInItAndComesBack()
        {
            using (var g = new GameRun())
            {
                string o = g.Console("nya lang en");
                // The banner has to appear after the command, so it proves that switching
                // restarted the game in English rather than repeating the first start.
                Assert.Contains("Welcome home", o.Substring(o.LastIndexOf("nya lang en")));
                // The switch is persisted, so a plain later start would also be in English.
                Assert.Equal("en", File.ReadAllText(Path.Combine(g.Dir, "猫娘的小本本", "config", "lang.dat")).Trim());
                o = g.Console("nya lang zh");
                Assert.Contains(GameRun.Text("ui_welcome_banner"), o.Substring(o.LastIndexOf("nya lang zh")));
                // A -lang argument on the command line starts directly in Japanese, and a Japanese
                // string must show up.
                Assert.Contains("にゃ", g.Run("console debug -lang ja"));
            }
        }

        [Fact]
        public void ExportsAndAnExternalFileOverridesOneKeyUntilReset()
        {
            using (var g = new GameRun())
            {
                // Three exports: the bare one, "all", and the unknown code "xx". Only "xx" should
                // produce the bad-language message, with the code filled in.
                string o = g.Console("nya export", "nya export all", "nya export xx");
                Assert.Contains(GameRun.Text("sys_export_bad_lang", "xx"), o);
                string all = File.ReadAllText(Path.Combine(g.Dir, "猫娘的小本本", "lang.json"));
                // The "all" export writes lang.json holding every language plus the command keys.
                foreach (string l in new[] { "\"zh\"", "\"en\"", "\"ja\"", "\"cmd_pet\"" }) Assert.Contains(l, all);
                Assert.Contains("\"cmd_pet\"", File.ReadAllText(Path.Combine(g.Dir, "猫娘的小本本", "lang_zh.json")));

                string ext = Path.Combine(g.Dir, "mine.json");
                // The value escapes quotes and a tab. The check on the loaded text shows the
                // loader unescapes them, and the later export check shows the exporter escapes
                // them again.
                File.WriteAllText(ext, "{\"zh\": {\"ui_welcome_banner\": \"自定义\\\"横幅\\\"\\t喵\"}}", Encoding.UTF8);
                // A missing file must report "Lang fail: " and leave the game able to load the
                // real file right after.
                o = g.Console("nya lang load nope.json", "nya lang load " + ext);
                Assert.Contains("Lang fail: ", o);
                Assert.Contains("自定义\"横幅\"\t喵", o.Substring(o.LastIndexOf("Lang loaded")));
                g.Console("nya export");
                Assert.Contains("\"ui_welcome_banner\": \"自定义\\\"横幅\\\"\\t喵\"",
                    File.ReadAllText(Path.Combine(g.Dir, "猫娘的小本本", "lang_zh.json")));
                // The path command names the loaded external file.
                Assert.Contains("Lang: " + ext, g.Console("nya lang path"));
                o = g.Console("nya lang reset");
                // After the reset only the built-in texts are used, so the custom banner is gone
                // from what follows.
                Assert.DoesNotContain("自定义", o.Substring(o.LastIndexOf("Lang: (built-in)")));
            }
        }

        [Fact]
        public void ARestartKeepsModeAndFlagsNotTheStartupCommandNorLangAndAnUnknownLangKeepsTheSavedOne()
        {
            using (var g = new GameRun())
            {
                // The startup command sets 500, then a typed command sets 10 and restarts. A saved
                // 10 shows the restart did not replay the startup command.
                g.Run("console debug nya value 500", "nya value 10", "nya restart");
                Assert.Contains("haogan = 10\r", g.ReadSave(Constants.AffectionFile));
                // Replayed, `nya lang en` would restart for ever and -lang zh would undo it.
                string o = g.Run("console debug -lang zh nya lang en");
                Assert.Contains("Welcome home", o.Substring(o.LastIndexOf("nya lang en")));
                // An unknown language code is ignored, so the saved en stays in use and in
                // lang.dat.
                o = g.Run("console debug -lang fr");
                Assert.Contains("Welcome home", o);
                Assert.Equal("en", File.ReadAllText(Path.Combine(g.Dir, "猫娘的小本本", "config", "lang.dat")).Trim());
            }
        }

        [Fact]
        public void ARestartInATerminalKeepsTheTerminal()
        {
            using (var g = new GameRun())
            {
                var seen = new StringBuilder();
                // script -qec runs mono under a pseudo-terminal and discards the typescript to
                // /dev/null, so the game sees a real terminal rather than a pipe.
                var psi = new ProcessStartInfo("script", $"-qec \"mono '{Path.Combine(GameRun.Bin, "猫娘.exe")}' console debug\" /dev/null")
                { WorkingDirectory = g.Dir, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8 };
                using (var p = Process.Start(psi))
                {
                    // Output events arrive on another thread while the test thread reads the
                    // buffer, so both sides lock it.
                    p.OutputDataReceived += (s, e) => { lock (seen) seen.Append(e.Data).Append('\n'); };
                    p.BeginOutputReadLine();
                    try
                    {
                        System.Func<string, bool> has = t => { lock (seen) return seen.ToString().Contains(t); };
                        WindowTests.WaitFor(() => has(GameRun.Text("ui_welcome_banner")), "no first start");
                        p.StandardInput.Write("nya lang en\n"); p.StandardInput.Flush();
                        WindowTests.WaitFor(() => has("Welcome home"), "no restart");
                        p.StandardInput.Write("status\n"); p.StandardInput.Flush();
                        // The restarted game must still answer a typed command from the same
                        // terminal.
                        WindowTests.WaitFor(() => has("Achievements:"), "the restarted game lost the terminal");
                        // Closing input should end the game. If it hangs, the finally block kills
                        // it.
                        p.StandardInput.Close();
                        Assert.True(p.WaitForExit(30000), "the game did not end with its input");
                    }
                    finally { if (!p.HasExited) p.Kill(); }
                }
            }
        }
    }
}
