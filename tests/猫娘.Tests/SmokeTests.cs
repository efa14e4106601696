using System.IO;
using Xunit;

namespace 猫娘.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void ConsoleShowsWelcomeAndAnswersACommand()
        {
            using (var g = new GameRun())
            {
                string o = g.Console(GameRun.Text("cmd_pet"));
                Assert.Contains(GameRun.Text("ui_welcome_banner"), o);
                Assert.True(File.Exists(g.DataPath(Constants.DaysFile)));
                Assert.Contains("action = 1", File.ReadAllText(g.DataPath(Constants.DaysFile)));
            }
        }
    }
}
