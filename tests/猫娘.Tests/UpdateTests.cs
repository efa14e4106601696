using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace 猫娘.Tests
{
    public class UpdateTests
    {
        /// <summary>
        /// Formats the message with a marker character as its argument and keeps the text before
        /// it. This yields the fixed lead of a message whose tail varies, such as an error detail.
        /// </summary>
        static string Before(string key) => GameRun.Text(key, "\u0001").Split('\u0001')[0];

        /// <summary>A copy of stubs/update-server in dir, started on a free port with the built exe.</summary>
        static Process StartStandIn(string dir, out int port)
        {
            // Walks up from the bin folder until a folder holds stubs/update-server/start.sh.
            string root = GameRun.Bin;
            while (!File.Exists(Path.Combine(root, "stubs", "update-server", "start.sh")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            Directory.CreateDirectory(dir);
            foreach (string f in Directory.GetFiles(Path.Combine(root, "stubs", "update-server")))
                File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
            // Binding to port 0 lets the system pick a free port. Stopping the listener frees it
            // for the server to take.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            var p = Process.Start(new ProcessStartInfo("bash", $"start.sh {port} \"{Path.Combine(GameRun.Bin, "猫娘.exe")}\"")
            { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            // Reading both streams asynchronously keeps the redirected pipes drained, so the
            // server does not stall on a full pipe.
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            // Tries to connect up to 240 times, 250 ms apart (about 60 s), before giving up and
            // killing the server.
            for (int i = 0; i < 240; i++)
            {
                try { new TcpClient("127.0.0.1", port).Close(); return p; }
                catch { Thread.Sleep(250); }
            }
            p.Kill();
            throw new TimeoutException("stand-in did not start");
        }

        [Fact]
        public void JobsUseTheStandInNamedByTheSettingAndFailWhenItStops()
        {
            using (var g = new GameRun())
            {
                string srv = Path.Combine(g.Dir, "srv");
                Process server = StartStandIn(srv, out int port);
                try
                {
                    string cfg = Path.Combine(g.Dir, Constants.BaseDataDir, Constants.ConfigDir);
                    Directory.CreateDirectory(cfg);
                    File.WriteAllText(Path.Combine(cfg, Constants.UpdateServerFile), "http://127.0.0.1:" + port);
                    // Removes local help files so the help text can only come from the server.
                    foreach (string f in Directory.GetFiles(g.Dir, "help*.txt")) File.Delete(f);
                    // The expected prompt is built from the server's version.txt and the version
                    // of the game assembly that holds Constants.
                    string ask = GameRun.Text("sys_update_avail", File.ReadAllText(Path.Combine(srv, "version.txt")).Trim(),
                        typeof(Constants).Assembly.GetName().Version.ToString());

                    // Not debug, so the startup check runs too: both ask, and n goes on.
                    string o = g.Run("console", "n", GameRun.Text("cmd_update"), "n", GameRun.Text("cmd_about"), "nya help", "nya force-update");
                    // Splitting on the prompt gives one more piece than the number of prompts. So
                    // this means exactly two: the startup check and cmd_update.
                    Assert.Equal(2, o.Split(new[] { ask }, StringSplitOptions.None).Length - 1);
                    Assert.Contains(File.ReadAllText(Path.Combine(srv, "about.txt")).Trim(), o);
                    Assert.Contains(File.ReadAllText(Path.Combine(srv, "help.txt")).Trim(), o);
                    // The MD5 matched; the swap script is the step this machine can't run.
                    Assert.DoesNotContain(GameRun.Text("sys_update_verify_fail"), o);
                    Assert.Contains(Before("sys_update_swap_fail"), o);

                    // With a checksum the download does not match, force-update stops at
                    // verification and leaves no .new exe beside the real one.
                    File.WriteAllText(Path.Combine(srv, "MD5.txt"), new string('0', 32));
                    Assert.Contains(GameRun.Text("sys_update_verify_fail"), g.Console("nya force-update"));
                    Assert.False(File.Exists(Path.Combine(GameRun.Bin, "猫娘.exe.new")));
                }
                finally { server.Kill(); server.WaitForExit(); }

                // With the server stopped, update, about and help each print their own failure
                // message.
                string gone = g.Console(GameRun.Text("cmd_update"), GameRun.Text("cmd_about"), "nya help");
                Assert.Contains(Before("sys_update_fail"), gone);
                Assert.Contains(GameRun.Text("sys_network_error"), gone);
                Assert.Contains(GameRun.Text("nya_help_fail"), gone);
            }
        }
    }
}
