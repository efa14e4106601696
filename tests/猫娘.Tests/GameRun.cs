using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace 猫娘.Tests
{
    /// <summary>
    /// A fresh working folder per test, in which the built 猫娘.exe runs as a user runs it:
    /// `mono 猫娘.exe console debug` fed scripted input lines.
    /// </summary>
    public sealed class GameRun : IDisposable
    {
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        public readonly string Dir;
        public string Lang = "zh";

        static GameRun()
        {
            // LocManager keeps its language choice under the working folder: give the test process its own.
            string home = Path.Combine(Path.GetTempPath(), "nya-tests-" + Process.GetCurrentProcess().Id);
            Directory.CreateDirectory(home);
            Environment.CurrentDirectory = home;
            LocManager.Init("zh");
        }

        public GameRun()
        {
            Dir = Path.Combine(Path.GetTempPath(), "nya-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            foreach (string f in Directory.GetFiles(Bin, "help*.txt"))
                File.Copy(f, Path.Combine(Dir, Path.GetFileName(f)));
        }

        /// <summary>Console mode in debug with these input lines; returns everything printed.</summary>
        public string Console(params string[] input) => Run("console debug", input);

        public string Run(string args, params string[] input)
        {
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, "猫娘.exe") + "\" " + args)
            {
                WorkingDirectory = Dir,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
                StandardErrorEncoding = Encoding.UTF8,
            };
            using (var p = Process.Start(psi))
            {
                var err = p.StandardError.ReadToEndAsync();
                var output = p.StandardOutput.ReadToEndAsync();
                var stdin = new StreamWriter(p.StandardInput.BaseStream, new UTF8Encoding(false));
                foreach (string line in input) stdin.Write(line + "\n");
                stdin.Close();
                // Wait for the output to end (a restarted game holds the pipe too), then for this process.
                if (!output.Wait(90000)) { try { p.Kill(); } catch { } throw new TimeoutException("game did not finish: " + args); }
                p.WaitForExit(10000);
                return output.Result + err.Result;
            }
        }

        public string DataPath(string rel) => Path.Combine(Dir, "猫娘的小本本", Lang, rel);

        /// <summary>Plain text of an encrypted save file (null when missing).</summary>
        public string ReadSave(string rel)
        {
            string path = DataPath(rel);
            if (!File.Exists(path)) return null;
            string tmp = Path.GetTempFileName();
            try
            {
                CryptoHelp.DecryptFile(path, tmp, Constants.EncryptPassword);
                return File.ReadAllText(tmp, Encoding.UTF8);
            }
            finally { File.Delete(tmp); }
        }

        /// <summary>A zh text from the game's own table.</summary>
        public static string Text(string key, params object[] args) => LocManager.Get(key, args);

        public void Dispose()
        {
            try { Directory.Delete(Dir, true); } catch { }
        }
    }
}
