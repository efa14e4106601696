/*
 * Each test plays one console session, or a few, in a fresh GameRun folder and checks a behaviour
 * by printed text and by the files left behind. Several tests first run an empty session so the
 * data folder exists, then edit the days or marker files directly to set up a state, such as a
 * late day, low energy or a visitor. The helpers read the days file as plain text, append plain
 * marker lines, and decrypt the coin save.
 */
using System.IO;
using Xunit;

namespace 猫娘.Tests
{
    /// <summary>Slips found by use (issues 10, 16): reset, slots, quests, furniture, birthday, seeds, rest, sports, visitors.</summary>
    public class FixesTests
    {
        static string Days(GameRun g) => File.ReadAllText(g.DataPath(Constants.DaysFile));
        /// <summary>
        /// The leading CRLF keeps appended lines off the end of the file's last line.
        /// </summary>
        static void AddMarkers(GameRun g, string lines) => File.AppendAllText(g.DataPath(Constants.MarkerFile), "\r\n" + lines);
        /// <summary>
        /// ReadSave returns null for a missing coin file, and int.Parse then throws, so the coin
        /// save must exist first.
        /// </summary>
        static int Coins(GameRun g) => int.Parse(g.ReadSave(Constants.CoinsFile));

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
                // Trace: pet (action 1), save slot 1, pet (action 2), load slot 1 and confirm with
                // "y"; the days file must read action 1 again.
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
                // At 60 affection, the pet makes the 50-affection quest pay out, and its name is
                // printed.
                Assert.Contains(quest, g.Console("nya value 60", GameRun.Text("cmd_pet")));
                Assert.Contains("once_o_aff_50=1", File.ReadAllText(g.DataPath("markers.dat")));
                // A quest missing from the save is rebuilt from its marker, already claimed.
                File.Delete(g.DataPath("save/tasks.nyasave"));
                // With tasks.nyasave gone, a further pet must not pay or name the quest again.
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
                // Had the day held five actions, five pets would have ended it; day 1 with action
                // 5 and the 6/6 status show the wall's extra action.
                Assert.Contains("6/6", o);
                Assert.Contains("day = 1", Days(g));
                Assert.Contains("action = 5", Days(g));
            }
        }

        [Fact]
        public void SlotsAndTheLanguagePackStayAtTheRootThroughResetAndLanguageSwitch()
        {
            using (var g = new GameRun())
            {
                // The pack lives outside the data folder, so only the recorded path can point back
                // to it.
                string ext = Path.Combine(g.Dir, "mine.json");
                File.WriteAllText(ext, "{\"zh\": {\"ui_welcome_banner\": \"自定义横幅喵\"}}");
                g.Console("nya save 1", "nya lang load " + ext);
                g.Console(GameRun.Text("cmd_reset"), "y");   // the zh folder is made anew
                g.Console("nya lang en");                     // and the en folder
                // After the reset and the switch to en, slot 1 is still listed and the pack path
                // is unchanged.
                string o = g.Console("nya save list", "nya lang path");
                Assert.Contains("[1] day 1", o);
                Assert.Contains("Lang: " + ext, o);
            }
        }

        [Fact]
        public void BareNyaBirthdayShowsTheSavedDate()
        {
            using (var g = new GameRun())
            {
                // A bare command before any date is set prints the none text; after setting 05-20,
                // it prints that date.
                string o = g.Console("nya birthday", "nya birthday 05-20", "nya birthday");
                Assert.Contains(GameRun.Text("mbday_none"), o);
                Assert.Contains(GameRun.Text("mbday_show", "05-20"), o);
            }
        }

        [Fact]
        public void ASeedIsPaidForOnlyWhenItIsPlanted()
        {
            using (var g = new GameRun())
            {
                string seed = GameRun.Text("cmd_buy") + " 20";
                // An empty session creates the coin save, so the starting coins can be read.
                g.Console();
                int coins = Coins(g);
                // The garden is locked on the first day, and the refusal must not charge.
                Assert.Contains(GameRun.Text("garden_locked"), g.Console(seed));
                Assert.Equal(coins, Coins(g));
                // Setting day 60 opens the garden for the next session.
                File.WriteAllText(g.DataPath(Constants.DaysFile), "day = 60\r\naction = 0");
                // Five buys: four are planted and the fifth is refused as full, so only four seeds
                // are charged, 4 × 8 = 32 coins.
                string o = g.Console(seed, seed, seed, seed, seed);
                Assert.Contains(GameRun.Text("garden_planted", GameRun.Text("plant_catmint"), 4), o);
                Assert.Contains(GameRun.Text("garden_full"), o);
                Assert.Equal(coins - 4 * 8, Coins(g));
            }
        }

        [Fact]
        public void RestEndsWithTheEnergyItRestored()
        {
            using (var g = new GameRun())
            {
                g.Console();
                // Energy starts at 90, and after the rest the marker must hold 100, the value the
                // rest set.
                AddMarkers(g, "need_energy=90");
                g.Console("休息");
                Assert.Contains("need_energy=100", File.ReadAllText(g.DataPath(Constants.MarkerFile)));
            }
        }

        [Fact]
        public void TheTopSportsScoreWinsGold()
        {
            using (var g = new GameRun())
            {
                g.Console();
                // These lines put the sports event into the state where "参赛 race" enters, with
                // luck skill at level 3.
                AddMarkers(g, "sports_state=3\r\nsk_lv_luck=3");
                string o = g.Console("参赛 race", "");   // an instant start scores 3
                Assert.Contains(GameRun.Text("sport_result", GameRun.Text("sport_medal_gold"), 20), o);
            }
        }

        [Fact]
        public void AVisitorsStaysRunOutInANewSessionAndAWrongGiftIdIsRefused()
        {
            using (var g = new GameRun())
            {
                g.Console();
                string plain = Path.GetTempFileName();
                // This one-line visitor record is encrypted with the game password as the NPC
                // save.
                File.WriteAllText(plain, "1|0|1|1\n");
                CryptoHelp.EncryptFile(plain, g.DataPath(Constants.NpcFile), Constants.EncryptPassword);
                File.Delete(plain);
                // Mike is visiting, with two stays left.
                AddMarkers(g, "npc_visiting=mike\r\nnpc_stays=2");
                string pet = GameRun.Text("cmd_pet"), mike = GameRun.Text("npc_name_mike");
                // The gift with id -1 is refused; within this session Mike leaves and his visiting
                // marker is cleared.
                string o = g.Console(pet, "送 " + mike + " -1", pet);
                Assert.Contains(GameRun.Text("npc_gift_no_item"), o);
                Assert.Contains(GameRun.Text("visitor_left", mike), o);
                Assert.DoesNotContain("npc_visiting", File.ReadAllText(g.DataPath(Constants.MarkerFile)));
            }
        }
    }
}
