using System.IO;
using Xunit;

namespace 猫娘.Tests
{
    /// <summary>Issue 10: reset, slot load, the one-time affection quest, furniture actions.</summary>
    public class FixesTests
    {
        static string Days(GameRun g) => File.ReadAllText(g.DataPath(Constants.DaysFile));

        [Fact]
        public void ResetRestartsAFreshConsoleGame()
        {
            using (var g = new GameRun())
            {
                g.Console(GameRun.Text("cmd_pet"));
                Assert.Contains("action = 1", Days(g));
                // The restart must come back in the console and must not save the old state over the reset.
                string o = g.Console(GameRun.Text("cmd_reset"), "y");
                Assert.Contains(GameRun.Text("ach_name_first_run"), o);
                Assert.Contains("action = 0", Days(g));
            }
        }

        [Fact]
        public void LoadedSlotKeepsItsValues()
        {
            using (var g = new GameRun())
            {
                string pet = GameRun.Text("cmd_pet");
                g.Console(pet, "nya save 1", pet, "nya save load 1", "y");
                Assert.Contains("action = 1", Days(g));
            }
        }

        [Fact]
        public void AffectionQuestPaysOnceEvenWhenTheQuestListIsLost()
        {
            using (var g = new GameRun())
            {
                string quest = GameRun.Text("task_name_o_aff_50");
                Assert.Contains(quest, g.Console("nya value 60", GameRun.Text("cmd_pet")));
                Assert.Contains("once_o_aff_50=1", File.ReadAllText(g.DataPath("markers.dat")));
                // A quest missing from the save is rebuilt from its marker, already claimed.
                File.Delete(g.DataPath("save/tasks.nyasave"));
                Assert.DoesNotContain(quest, g.Console(GameRun.Text("cmd_pet")));
            }
        }

        [Fact]
        public void WallGivesASixthAction()
        {
            using (var g = new GameRun())
            {
                string pet = GameRun.Text("cmd_pet");
                // The first day is the cat's birthday: its 50 coins pay for the wall (25).
                string o = g.Console(GameRun.Text("cmd_buy") + " wall", GameRun.Text("cmd_status"), pet, pet, pet, pet, pet);
                Assert.Contains("6/6", o);
                Assert.Contains("day = 1", Days(g));
                Assert.Contains("action = 5", Days(g));
            }
        }
    }
}
