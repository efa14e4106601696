/*
 * Checks the affection value (haogan) through console sessions and in-process. The tests cover
 * saves across restarts, a saved mood counting from the first command, day-end stories and
 * anniversaries, clamping, save and load, and the chatter timer. Console tests read the encrypted
 * affection save through Saved, and the marker and days files directly.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace 猫娘.Tests
{
    public class HaoganTests
    {
        static int Saved(GameRun g)
        {
            // A missing save reads as an empty string, so the match fails and the assertion names
            // the cause.
            var m = Regex.Match(g.ReadSave(Constants.AffectionFile) ?? "", @"haogan = (\d+)");
            Assert.True(m.Success, "no affection save");
            return int.Parse(m.Groups[1].Value);
        }

        [Fact]
        public void PetHugAndSetValueSurviveARestartAndRunTheHooks()
        {
            using (var g = new GameRun())
            {
                // Pet and hug come first, but the last command sets 120, so the saved 120 shows
                // the set value persists at exit.
                g.Console(GameRun.Text("cmd_pet"), GameRun.Text("cmd_hug"), "nya value 120");
                Assert.Equal(120, Saved(g));
                // The second start loads 120; a pet can't lower it (kitten bonus covers the worst mood).
                g.Console(GameRun.Text("cmd_pet"));
                Assert.True(Saved(g) >= 120);
                // The achievement save lists each unlocked id as "id|True", and both affection
                // hooks have fired.
                string ach = g.ReadSave(Constants.AchievementFile);
                Assert.Contains("affection_100|True", ach);
                Assert.Contains("speed_100|True", ach);
            }
        }

        [Fact]
        public void ASavedMoodCountsFromTheFirstCommandAfterARestart()
        {
            using (var g = new GameRun())
            {
                g.Console("nya value 40");
                // An angry mood with five turns left is appended so that the next start loads it.
                File.AppendAllText(g.DataPath(Constants.MarkerFile), "\r\nmood_current=Angry\r\nmood_timer=5");
                string o = g.Console(GameRun.Text("cmd_status"), GameRun.Text("cmd_pet"));
                Assert.Contains("(>`~<) " + GameRun.Text("mood_name_angry"), o);
                Assert.True(Saved(g) <= 41, "a pet in an angry mood gave " + (Saved(g) - 40)); // kitten +1, double day +1, angry -2
            }
        }

        [Fact]
        public void DayEndTellsTheDayStoriesCountsAnniversariesAndOffersTheBranch()
        {
            using (var g = new GameRun())
            {
                g.Console("nya value 35");
                // Four of the day's actions are spent, so the one pet ends day 364; each "1"
                // answers a story or branch choice.
                File.WriteAllText(g.DataPath(Constants.DaysFile), "day = 364\r\naction = 4");
                var input = new string[20];
                input[0] = GameRun.Text("cmd_pet");
                for (int i = 1; i < input.Length; i++) input[i] = "1";
                string o = g.Console(input);

                // That day end tells the day-25 and day-365 stories and offers the day-30 branch.
                Assert.Contains(GameRun.Text("day_story_title", 25), o);
                Assert.Contains(GameRun.Text("day_story_title", 365), o);
                Assert.Contains(GameRun.Text("story_br_title", 30), o);
                string markers = File.ReadAllText(g.DataPath(Constants.MarkerFile));
                Assert.Contains("cnt_anniversary=4", markers);
                Assert.Contains("story_branch_30=", markers);
                string ach = g.ReadSave(Constants.AchievementFile);
                foreach (string id in new[] { "story_100", "day_100", "day_365", "anniversary_4" })
                    Assert.Contains(id + "|True", ach);

                // Told once: the next day end repeats nothing.
                File.WriteAllText(g.DataPath(Constants.DaysFile), "day = 365\r\naction = 4");
                // With day 365 set again, the stories already told must not repeat, and the
                // anniversary count stays at 4.
                o = g.Console(input);
                Assert.DoesNotContain(GameRun.Text("day_story_title", 25), o);
                Assert.Contains("cnt_anniversary=4", File.ReadAllText(g.DataPath(Constants.MarkerFile)));
            }
        }

        [Fact]
        public void ChangeClampsAndSaveLoadKeepsValueAndWins()
        {
            using (new GameRun())
            {
                // With no save, load gives a new cat: 0 affection and the Strange mood.
                SaveHelper.DeleteFile(Constants.AffectionFile);
                var h = new haogan();
                h.load();
                Assert.Equal(0, h.get());
                Assert.Equal(CatMood.Strange, h.Mood);

                // 990 plus 20 is clamped to MaxAffection; change with false lowers it by 5000 and
                // floors at 0.
                h.value(990);
                h.change(20, true);
                Assert.Equal(Constants.MaxAffection, h.get());
                h.change(5000, false);
                Assert.Equal(0, h.get());

                // The threshold value and three wins are saved, and a second instance loads both
                // and reads the Suki mood.
                h.value(Constants.SukiThreshold);
                h.GameWins = 3;
                h.save();
                var h2 = new haogan();
                h2.load();
                Assert.Equal(Constants.SukiThreshold, h2.get());
                Assert.Equal(3, h2.GameWins);
                Assert.Equal(CatMood.Suki, h2.Mood);

                // A damaged save reads as a new cat.
                File.WriteAllText(SaveHelper.GetPath(Constants.AffectionFile), "garbage");
                // A damaged file loads as 0 affection.
                h2.load();
                Assert.Equal(0, h2.get());
            }
        }

        [Fact]
        public void MuteStopsTheChatterAndKeepsItStopped()
        {
            // Unmuted, speak with two intervals starts the timer at 30000; after speak(false) the
            // same call leaves it stopped.
            haogan.speak(true);
            haogan.speak(30000, 30000);
            Assert.True(haogan.timer.Enabled);
            Assert.Equal(30000, haogan.timer.Interval);
            haogan.speak(false);
            Assert.False(haogan.timer.Enabled);
            haogan.speak(30000, 30000);
            Assert.False(haogan.timer.Enabled);
            // The timer is static, so unmuting again leaves the shared state as other tests expect
            // it.
            haogan.speak(true);
        }
    }
}
