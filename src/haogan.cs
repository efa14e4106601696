using System;
using System.Timers;

namespace 猫娘
{
    /// <summary>
    /// 好感度: the affection value (0..MaxAffection) and the game wins, persisted encrypted to
    /// AffectionFile, plus the cat's idle chatter on a timer.
    /// </summary>
    public class haogan
    {
        /// <summary>
        /// Static, so these are shared by all instances and filled by initialization.
        /// </summary>
        private static string name = Constants.DefaultName;
        private static string master = Constants.DefaultMaster;

        /// <summary>
        /// Program hooks Timer_Elapsed to this once at startup, so the timer is created here and
        /// never replaced. It runs one shot at a time; each chatter schedules the next.
        /// </summary>
        public static Timer timer = new Timer { AutoReset = false };
        /// <summary>
        /// "eventId|message", handled by Program.HandleInteractiveEvent at the top of the main
        /// loop, which clears it.
        /// </summary>
        public static string PendingEvent;

        private static bool _allowed = true;
        private static int _minMs, _maxMs;
        private static readonly Random _rand = new Random();
        private static readonly object _randLock = new object();

        /// <summary>
        /// The ids Program.HandleInteractiveEvent handles for events that start at home.
        /// </summary>
        private static readonly string[] ProactiveEvents =
            { "hungry", "play", "lap", "jealous", "future", "approach", "gift", "draw", "sing", "dance", "clean", "magic", "story" };

        /// <summary>
        /// The same thresholds as StoryBranch, ascending.
        /// </summary>
        private static readonly int[] BranchThresholds = { 30, 50, 100, 200, 300, 500 };

        /// <summary>
        /// Days with a story; each counts once toward cnt_anniversary (anniversary_4).
        /// </summary>
        private static readonly int[] StoryDays = { 25, 50, 100, 365 };

        /// <summary>
        /// A new cat starts at 0: a stranger with only home and the park open.
        /// </summary>
        private int _value = 0;
        public int GameWins;

        public CatMood Mood
        {
            get
            {
                if (_value >= Constants.LoveThreshold) return CatMood.Love;
                if (_value >= Constants.SukiThreshold) return CatMood.Suki;
                if (_value >= Constants.NormalThreshold) return CatMood.Normal;
                return CatMood.Strange;
            }
        }

        public void initialization()
        {
            master = LocManager.Get("default_master");
            name = LocManager.Get("default_name");
            if (SaveHelper.FileExists(Constants.CallFile))
            {
                master = SaveHelper.ReadAllText(Constants.CallFile)?.Trim()
                    ?? LocManager.Get("default_master");
            }
            if (SaveHelper.FileExists(Constants.NameFile))
            {
                name = SaveHelper.ReadAllText(Constants.NameFile)?.Trim()
                    ?? LocManager.Get("default_name");
            }
        }

        public int get()
        {
            return _value;
        }

        /// <summary>
        /// amount is the size and increase the direction; the result stays within
        /// 0..MaxAffection. Every change runs the affection hooks with the new value and the
        /// change actually made.
        /// </summary>
        public void change(int amount, bool increase)
        {
            int old = _value;
            _value = Math.Max(0, Math.Min(Constants.MaxAffection, _value + (increase ? amount : -amount)));
            Program.achievements?.CheckAffectionAchievements(_value);
            Program.achievements?.CheckSpeedMilestones(_value, Program.days?.day ?? 1);
            TaskManager.OnAffection(_value);
            MoodSystem.OnAffectionChanged(_value - old);
            ConsoleHelper.UpdateTitle();
        }

        public void value(int v)
        {
            _value = Math.Max(0, Math.Min(Constants.MaxAffection, v));
        }

        /// <summary>
        /// Called at day end with the new day: the day stories, then the story branches of the
        /// affection reached (they ask for a choice).
        /// </summary>
        public void CheckDayStory(int day)
        {
            foreach (int d in StoryDays)
            {
                if (day < d || MarkerManager.Has("story_" + d)) continue;
                MarkerManager.Set("story_" + d);

                ConsoleHelper.WriteLine();
                ConsoleHelper.DrawSeparator('~', 36, Constants.HighlightColor);
                ConsoleHelper.WriteColoredLine(LocManager.Get("day_story_title", d), Constants.HighlightColor);
                ConsoleHelper.WriteLine();
                foreach (string line in LocManager.Get("day_story_" + d, Program.name ?? name, Program.master ?? master).Split('|'))
                {
                    ConsoleHelper.WriteCat(line);
                    ConsoleHelper.Sleep(400);
                }
                ConsoleHelper.DrawSeparator('~', 36, Constants.HighlightColor);
                ConsoleHelper.WriteLine();

                int count = MarkerManager.GetInt("cnt_anniversary", 0) + 1;
                MarkerManager.Set("cnt_anniversary", count.ToString());
                if (d == 100) Program.achievements?.Unlock("story_100");
                if (count >= 4) Program.achievements?.Unlock("anniversary_4");
            }
            if (day >= 100) Program.achievements?.Unlock("day_100");
            if (day >= 365) Program.achievements?.Unlock("day_365");

            foreach (int t in BranchThresholds)
            {
                if (_value >= t) StoryBranch.TryTrigger(t);
            }
        }

        public void save()
        {
            // load reads these lines back by prefix. The Substring offsets 9 and 11 are the prefix
            // lengths.
            SaveHelper.SaveEncrypted(Constants.AffectionFile, $"haogan = {_value}\r\ngamewins = {GameWins}");
        }

        public void load()
        {
            // A missing or unreadable save starts a new cat.
            string content = SaveHelper.LoadEncrypted(Constants.AffectionFile);
            if (content == null)
            {
                _value = 0;
                GameWins = 0;
                return;
            }
            foreach (string line in content.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (line.StartsWith("haogan = ") && int.TryParse(line.Substring(9), out int v))
                    value(v);
                if (line.StartsWith("gamewins = "))
                    int.TryParse(line.Substring(11), out GameWins);
            }
        }

        /// <summary>
        /// The time-of-day word for the welcome line.
        /// </summary>
        public static string time()
        {
            int h = DateTime.Now.Hour;
            if (h >= 5 && h < 11) return LocManager.Get("time_morning");
            if (h >= 11 && h < 13) return LocManager.Get("time_noon");
            if (h >= 13 && h < 18) return LocManager.Get("time_afternoon");
            if (h >= 18 && h < 23) return LocManager.Get("time_evening");
            return LocManager.Get("time_night");
        }

        /// <summary>
        /// false mutes the cat: the chatter stops. true allows it again; speak(min, max) then
        /// starts it.
        /// </summary>
        public static void speak(bool allowed)
        {
            _allowed = allowed;
            if (!allowed) timer.Stop();
        }

        /// <summary>
        /// Starts the chatter timer with a random interval in minMs..maxMs; every later chatter
        /// draws a new one from the same range.
        /// </summary>
        public static void speak(int minMs, int maxMs)
        {
            _minMs = minMs;
            _maxMs = maxMs;
            if (!_allowed) return;
            Schedule();
        }

        private static void Schedule()
        {
            int ms;
            lock (_randLock) { ms = _rand.Next(_minMs, Math.Max(_minMs, _maxMs) + 1); }
            timer.Stop();
            timer.Interval = Math.Max(1, ms);
            timer.Start();
        }

        /// <summary>
        /// The cat speaks up by herself: mostly a line for her affection tier, now and then an
        /// interactive event queued for the main loop (never over one already pending).
        /// </summary>
        public static void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (!_allowed) return;
            try
            {
                int roll, pick;
                lock (_randLock) { roll = _rand.Next(100); pick = _rand.Next(ProactiveEvents.Length); }
                if (roll < 25 && string.IsNullOrEmpty(PendingEvent))
                {
                    string id = ProactiveEvents[pick];
                    // sing and story read their texts under event_sing_evt_* and event_story_evt_*.
                    string key = (id == "sing" || id == "story") ? id + "_evt" : id;
                    PendingEvent = id + "|" + LocManager.Get("event_" + key + "_msg", Program.name ?? name, Program.master ?? master);
                    return;
                }
                string line = PassiveLine(Program.haogan?.get() ?? 0);
                if (line == null) return;
                ConsoleHelper.WriteLine();
                ConsoleHelper.WriteCat(line);
            }
            finally
            {
                if (_allowed) Schedule();
            }
        }

        private static string PassiveTier(int v)
        {
            if (v >= Constants.DeepBondThreshold) return "deep";
            if (v >= Constants.SoulBondThreshold) return "soul";
            if (v >= Constants.EternalBondThreshold) return "eternal";
            if (v >= Constants.OverflowBondThreshold) return "overflow";
            if (v >= Constants.LoveThreshold) return "love";
            if (v >= Constants.SukiThreshold) return "suki";
            if (v >= Constants.NormalThreshold) return "normal";
            return "strange";
        }

        /// <summary>
        /// A random one of passive_&lt;tier&gt;_0, _1, ... (as many as the text table holds), with
        /// {0} the cat's name and {1} the master; null when the tier has none.
        /// </summary>
        private static string PassiveLine(int v)
        {
            string prefix = "passive_" + PassiveTier(v) + "_";
            int n = 0;
            while (LocManager.Get(prefix + n) != prefix + n) n++;
            if (n == 0) return null;
            int i;
            lock (_randLock) { i = _rand.Next(n); }
            return LocManager.Get(prefix + i, Program.name ?? name, Program.master ?? master);
        }
    }
}
