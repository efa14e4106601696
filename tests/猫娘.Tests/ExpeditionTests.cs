/*
 * Covers expeditions two ways. One test runs a console session to see listing, refusals,
 * departure, return at day end and the markers left behind. The other drives ExpeditionSystem
 * in-process on the shared static Program state, checking the action check and a multi-day trip's
 * return.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace 猫娘.Tests
{
    public class ExpeditionTests
    {
        // In-process tests use GameRun's static setup too: its own working folder and the text table.
        public ExpeditionTests() { _ = GameRun.Bin; }

        [Fact]
        public void TripToTheHillReturnsAtDayEndAndRefusals()
        {
            using (var g = new GameRun())
            {
                // Trace: listing shows snow; "depart xyz" is unknown; "depart hill" leaves;
                // "depart sea" is refused while hill is away; ten pets run out the day so hill
                // returns; the last listing shows one trip.
                string hill = GameRun.Text("expedition_name_hill");
                // depart costs one action; the pets use up the day (a story choice may eat a line).
                var input = new[] { "expedition", "depart xyz", "depart hill", "depart sea" }
                    .Concat(Enumerable.Repeat(GameRun.Text("cmd_pet"), 10)).Concat(new[] { "expedition" }).ToArray();
                string o = g.Console(input);
                Assert.Contains("[snow]", o);
                Assert.Contains(GameRun.Text("expedition_unknown"), o);
                Assert.Contains(GameRun.Text("expedition_depart", hill, 1), o);
                Assert.Contains(GameRun.Text("expedition_already", hill, 2), o);
                Assert.Contains(GameRun.Text("expedition_return", hill), o);
                Assert.Contains(GameRun.Text("ach_name_exp_first"), o);
                Assert.Contains(GameRun.Text("expedition_count", 1), o);
                // Only the trip that came back is marked done; the refused sea trip leaves no
                // marker.
                string markers = File.ReadAllText(g.DataPath(Constants.MarkerFile));
                Assert.Contains("exp_done_hill=1", markers);
                Assert.DoesNotContain("exp_done_sea", markers);
            }
        }

        [Fact]
        public void NoActionLeftRefusesAndALongTripWaitsForItsDay()
        {
            // This test shares Program's static state with others, so it resets items and clears
            // any away marker first.
            Program.item.initialization();
            var days = Program.days;
            MarkerManager.Remove("exp_away");
            days.day = 10;
            // days.action counts spent actions, so MaxAction means none left and the departure is
            // refused.
            days.action = Constants.MaxAction;
            ExpeditionSystem.Depart("snow");
            Assert.False(MarkerManager.Has("exp_away"));

            days.action = 0;
            int count = MarkerManager.GetInt("exp_count", 0);
            ExpeditionSystem.Depart("snow");
            Assert.Equal("snow", MarkerManager.Get("exp_away"));
            // Leaving on day 10, the snow trip is still away at the end of day 12 and adds no
            // count.
            ExpeditionSystem.OnDayEnd(12);
            Assert.Equal(count, MarkerManager.GetInt("exp_count", 0));
            int sum = item.quantity.Sum();
            // At day 13 it returns: the away marker goes, the count rises by one and item counts
            // grow by exactly 3 in total.
            ExpeditionSystem.OnDayEnd(13);
            Assert.False(MarkerManager.Has("exp_away"));
            Assert.Equal(count + 1, MarkerManager.GetInt("exp_count", 0));
            Assert.Equal(sum + 3, item.quantity.Sum());
            Assert.True(MarkerManager.Has("exp_done_snow"));
        }
    }
}
