/*
 * Checks that the encrypted save helper round-trips text and reads damage as null. It also checks
 * that a scripted console session greets the player, lists travel and achievements, and records
 * one spent action. The constructor touches GameRun.Bin so that GameRun's static setup runs before
 * any in-process call.
 */
using System.IO;
using Xunit;

namespace 猫娘.Tests
{
    public class BasicsTests
    {
        public BasicsTests() { _ = GameRun.Bin; }

        [Fact]
        public void SaveRoundTripsAndADamagedOneReadsAsNull()
        {
            SaveHelper.SaveEncrypted("save/t.nyasave", "好感 = 42");
            Assert.Equal("好感 = 42", SaveHelper.LoadEncrypted("save/t.nyasave"));
            // The bytes on disk must differ from the saved text, so the save is not stored
            // readable.
            Assert.NotEqual("好感 = 42", File.ReadAllText(SaveHelper.GetPath("save/t.nyasave")));
            byte[] b = File.ReadAllBytes(SaveHelper.GetPath("save/t.nyasave"));
            // Flipping one bit mid-file must make LoadEncrypted return null, not garbage.
            b[b.Length / 2] ^= 1;
            File.WriteAllBytes(SaveHelper.GetPath("save/t.nyasave"), b);
            Assert.Null(SaveHelper.LoadEncrypted("save/t.nyasave"));
            // CryptoHelp.DecryptFile, unlike LoadEncrypted, throws CryptoHelpException for a
            // password other than the one the file was written with.
            Assert.Throws<CryptoHelpException>(() =>
            {
                SaveHelper.SaveEncrypted("save/t.nyasave", "x");
                CryptoHelp.DecryptFile(SaveHelper.GetPath("save/t.nyasave"), Path.GetTempFileName(), "wrong");
            });
        }

        [Fact]
        public void WelcomeThenTravelListAchievementsListAndPout()
        {
            using (var g = new GameRun())
            {
                string o = g.Console(GameRun.Text("cmd_travel"), GameRun.Text("cmd_achievement"), GameRun.Text("cmd_jue"));
                Assert.Contains(GameRun.Text("ui_welcome_banner"), o);
                Assert.Contains(GameRun.Text("loc_park_name"), o);
                Assert.Contains(GameRun.Text("ach_name_first_run"), o);
                Assert.Contains(GameRun.Text("ach_cat_travel"), o);
                Assert.Contains("action = 1", File.ReadAllText(g.DataPath(Constants.DaysFile)));
            }
        }
    }
}
