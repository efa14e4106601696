/*
 * Tracks one of six visible moods together with a countdown of actions and a reason. These are
 * stored as the mood_current, mood_timer and mood_reason markers and read lazily once
 * MarkerManager has loaded. Three entry points pick a new mood: OnInteraction when the countdown
 * runs out, OnDayEnd from clock hour, weather, affection and random rolls, and OnAffectionChanged
 * on large swings. All three go through SetMood, which resets the countdown to 3–6, saves and
 * prints the reason. The last three methods turn the current mood into an affection step, a
 * drop-boost flag and a dialogue key prefix.
 */
using System;

namespace 猫娘
{
    /// <summary>
    /// RPG mood system: affects item drop rates, affection interactions
    /// and dialogue selection.
    /// </summary>
    public static class MoodSystem
    {
        private static readonly Random _rand = new Random();
        private static readonly object _lock = new object();

        // ── Visible mood (what the player sees) ──

        public enum CatVisibleMood
        {
            Happy,      // 开心 — 雀跃，容易投喂
            Calm,       // 平静 — 稳定，正常互动
            Lazy,       // 慵懒 — 懒洋洋，不太活跃
            Curious,    // 好奇 — 探索性强，爱发问
            Tsundere,   // 傲娇 — 嘴硬心软，有小脾气
            Angry       // 生气 — 不想理人
        }

        /// <summary>
        /// Happy (the first enum value) until Load reads a stored mood.
        /// </summary>
        private static CatVisibleMood _currentMood;
        private static int _moodTimer;      // actions remaining before mood changes
        private static string _moodReason;  // why the mood changed
        private static bool _loaded;

        // ── Mood properties ──

        // Lazy loaded on first access
        public static CatVisibleMood CurrentMood
        {
            // If markers are not loaded yet, Load returns without marking itself done, so this
            // returns the default and the stored value is read on a later access.
            get
            {
                Load();
                return _currentMood;
            }
        }

        public static string Emoji
        {
            get
            {
                switch (CurrentMood)
                {
                    case CatVisibleMood.Happy: return "(*^w^*)";
                    case CatVisibleMood.Calm: return "(=^-^=)";
                    case CatVisibleMood.Lazy: return "(-.-)zZ";
                    case CatVisibleMood.Curious: return "(o.o?)";
                    case CatVisibleMood.Tsundere: return "(=`~´)";
                    case CatVisibleMood.Angry: return "(>`~<)";
                    // Covers values outside the six named moods, for example a stored number
                    // parsed into an undefined enum value.
                    default: return "(=^-^=)";
                }
            }
        }

        public static string MoodName
        {
            get
            {
                // The key comes from the enum name in lower case, so Tsundere reads
                // mood_name_tsundere.
                return LocManager.Get("mood_name_" + CurrentMood.ToString().ToLower());
            }
        }

        public static string Reason
        {
            get
            {
                Load();
                // The field is null before a successful Load, hence the empty-string fallback.
                return _moodReason ?? "";
            }
        }

        // ── Initialization ──

        private static void Load()
        {
            if (_loaded) return;
            // Returns without setting _loaded, so a call made before MarkerManager.Load is retried
            // later instead of fixing the defaults for good.
            if (!MarkerManager.IsLoaded) return;
            lock (_lock)
            {
                if (_loaded) return;
                _loaded = true;
                string moodVal = MarkerManager.Get("mood_current");
                // A missing or unparseable stored mood falls back to Happy; a missing or
                // non-numeric timer starts at 5.
                if (!string.IsNullOrEmpty(moodVal) && Enum.TryParse(moodVal, out CatVisibleMood mood))
                    _currentMood = mood;
                else
                    _currentMood = CatVisibleMood.Happy;
                _moodTimer = MarkerManager.GetInt("mood_timer", 5);
                _moodReason = MarkerManager.Get("mood_reason") ?? "";
            }
        }

        /// <summary>
        /// Each Set rewrites the marker file, so one save writes it three times. An empty reason is
        /// not stored, which leaves any earlier stored reason in place.
        /// </summary>
        private static void Save()
        {
            MarkerManager.Set("mood_current", _currentMood.ToString());
            MarkerManager.Set("mood_timer", _moodTimer.ToString());
            if (!string.IsNullOrEmpty(_moodReason))
                MarkerManager.Set("mood_reason", _moodReason);
        }

        // ── Mood transitions ──

        /// <summary>
        /// Called on player interactions. Shifts mood based on action type.
        /// </summary>
        public static void OnInteraction(string actionId, bool positive = true)
        {
            Load();

            // Counts actions down. With a timer of 3, the next two calls only save the lower
            // count, and the third reaches 0 and picks a new mood.
            _moodTimer--;
            if (_moodTimer > 0) { Save(); return; } // mood persists for a few actions

            CatVisibleMood newMood = _currentMood;
            string reason = "";

            if (positive)
            {
                // Positive interactions: higher chance to maintain/improve mood
                int roll = _rand.Next(100);
                // Rolls 0–49 give Happy (50%), 50–79 Calm (30%) and 80–99 Curious (20%). A
                // negative action gives Angry 60% of the time and Tsundere 40%.
                if (roll < 50) { newMood = CatVisibleMood.Happy; reason = LocManager.Get("mood_reason_pet"); }
                else if (roll < 80) { newMood = CatVisibleMood.Calm; reason = LocManager.Get("mood_reason_calm"); }
                else { newMood = CatVisibleMood.Curious; reason = LocManager.Get("mood_reason_play"); }
            }
            else
            {
                // Negative: may anger or sulk
                if (_rand.Next(100) < 60)
                { newMood = CatVisibleMood.Angry; reason = LocManager.Get("mood_reason_prank"); }
                else
                { newMood = CatVisibleMood.Tsundere; reason = LocManager.Get("mood_reason_tsun"); }
            }

            // Specific action overrides
            switch (actionId)
            {
                // These ids replace the random result whatever positive says; prank ends Angry
                // even when positive is true, unless the personality roll below wins.
                case "pet":
                    newMood = CatVisibleMood.Happy;
                    reason = LocManager.Get("mood_reason_pet"); break;
                case "hug":
                    newMood = CatVisibleMood.Calm;
                    reason = LocManager.Get("mood_reason_hug"); break;
                case "joke":
                    newMood = CatVisibleMood.Happy;
                    reason = LocManager.Get("mood_reason_joke"); break;
                case "chat":
                    newMood = CatVisibleMood.Calm;
                    reason = LocManager.Get("mood_reason_chat"); break;
                case "tease":
                    newMood = CatVisibleMood.Curious;
                    reason = LocManager.Get("mood_reason_tease"); break;
                case "prank":
                    newMood = CatVisibleMood.Angry;
                    reason = LocManager.Get("mood_reason_prank"); break;
                case "whine":
                    newMood = CatVisibleMood.Tsundere;
                    reason = LocManager.Get("mood_reason_whine"); break;
            }

            // ── Personality influence ──
            if (_rand.Next(100) < 20)
            {
                // A 20% roll lets the personality bias override everything chosen above, action
                // overrides included.
                newMood = PersonalitySystem.GetMoodBias();
                reason = LocManager.Get("mood_reason_person");
            }

            // The timer is 0 or below here, so SetMood always applies the mood and restarts the
            // countdown.
            SetMood(newMood, reason);
        }

        /// <summary>
        /// Called at start of a new day. Mood may shift based on overall indicators.
        /// </summary>
        public static void OnDayEnd()
        {
            Load();

            // Uses the real clock hour, not the game day: 6–9 gives Curious, 21–3 Lazy, and 4–5
            // and 10–20 Calm.
            int hour = DateTime.Now.Hour;
            CatVisibleMood dailyMood;
            string reason;

            if (hour >= 6 && hour < 10)
            {
                dailyMood = CatVisibleMood.Curious;
                reason = LocManager.Get("mood_reason_morning");
            }
            else if (hour >= 21 || hour < 4)
            {
                dailyMood = CatVisibleMood.Lazy;
                reason = LocManager.Get("mood_reason_night");
            }
            else
            {
                dailyMood = CatVisibleMood.Calm;
                reason = LocManager.Get("mood_reason_day");
            }

            // Weather override
            string weather = SeasonSystem.DailyWeather;
            // Later steps overwrite earlier ones: weather beats time of day, the affection rolls
            // beat weather, and the random and personality rolls beat all of them.
            if (weather == "rainy") { dailyMood = CatVisibleMood.Lazy; reason = LocManager.Get("mood_reason_rain"); }
            else if (weather == "snowy") { dailyMood = CatVisibleMood.Curious; reason = LocManager.Get("mood_reason_snow"); }
            else if (weather == "stormy") { dailyMood = CatVisibleMood.Angry; reason = LocManager.Get("mood_reason_storm"); }

            // A null affection object counts as 0, which allows the stranger roll. The two
            // affection checks cover disjoint ranges, so at most one applies.
            int affection = Program.haogan?.get() ?? 0;
            if (affection >= 100 && _rand.Next(100) < 40)
            { dailyMood = CatVisibleMood.Happy; reason = LocManager.Get("mood_reason_love"); }
            if (affection < 30 && _rand.Next(100) < 25)
            { dailyMood = CatVisibleMood.Tsundere; reason = LocManager.Get("mood_reason_stranger"); }

            // Random variation
            if (_rand.Next(100) < 10)
            {
                // Angry is left out of the random pick.
                var allMoods = new[] { CatVisibleMood.Happy, CatVisibleMood.Calm, CatVisibleMood.Lazy, CatVisibleMood.Curious, CatVisibleMood.Tsundere };
                dailyMood = allMoods[_rand.Next(allMoods.Length)];
                reason = LocManager.Get("mood_reason_random");
            }

            // ── Personality influence ──
            if (_rand.Next(100) < 20)
            {
                dailyMood = PersonalitySystem.GetMoodBias();
                reason = LocManager.Get("mood_reason_person");
            }

            SetMood(dailyMood, reason);
        }

        /// <summary>
        /// Called when affection changes significantly (for mood feedback loop).
        /// </summary>
        public static void OnAffectionChanged(int delta)
        {
            // Changes from -4 to 9 leave the mood alone.
            if (delta >= 10)
            {
                SetMood(CatVisibleMood.Happy, LocManager.Get("mood_reason_aff_up"));
            }
            else if (delta <= -5)
            {
                SetMood(CatVisibleMood.Angry, LocManager.Get("mood_reason_aff_down"));
            }
        }

        private static void SetMood(CatVisibleMood mood, string reason)
        {
            Load();
            // Repeating the current mood while the timer still runs does nothing: no reset, no
            // save, no message. A different mood applies at once and cuts the countdown short.
            if (_currentMood == mood && _moodTimer > 0) return;
            _currentMood = mood;
            // Next(4) is 0–3, so the new timer is 3 to 6.
            _moodTimer = 3 + _rand.Next(4); // 3-6 actions until next potential change
            _moodReason = reason;
            Save();
            if (!string.IsNullOrEmpty(reason))
            {
                // Printed after the state changes, so Emoji and MoodName show the new mood.
                ConsoleHelper.WriteColoredLine(
                    "  [" + Emoji + " " + MoodName + "] " + reason,
                    System.ConsoleColor.DarkGray);
            }
        }

        // ── Game integration ──

        /// <summary>
        /// Affection step modifier for interactions based on current mood.
        /// </summary>
        public static int GetAffectionModifier()
        {
            // Returns a step from -2 to +1, read through CurrentMood so it triggers the lazy load.
            switch (CurrentMood)
            {
                case CatVisibleMood.Happy: return 1;     // +1 step bonus
                case CatVisibleMood.Calm: return 0;       // normal
                case CatVisibleMood.Lazy: return 0;       // normal (just slow)
                case CatVisibleMood.Curious: return 0;    // normal
                case CatVisibleMood.Tsundere: return -1;  // -1 step penalty
                case CatVisibleMood.Angry: return -2;     // -2 step penalty
                default: return 0;
            }
        }

        /// <summary>
        /// Drop rate bonus for materials gathering.
        /// </summary>
        public static bool IsDropBoosted()
        {
            return CurrentMood == CatVisibleMood.Happy ||
                   CurrentMood == CatVisibleMood.Curious;
        }

        /// <summary>
        /// Dialogue pool prefix for picking talk texts based on mood.
        /// </summary>
        public static string GetDialoguePoolPrefix()
        {
            switch (CurrentMood)
            {
                case CatVisibleMood.Happy: return "talk_mood_happy";
                case CatVisibleMood.Calm: return "talk_mood_calm";
                case CatVisibleMood.Lazy: return "talk_mood_lazy";
                case CatVisibleMood.Curious: return "talk_mood_curious";
                case CatVisibleMood.Tsundere: return "talk_mood_tsundere";
                case CatVisibleMood.Angry: return "talk_mood_angry";
                default: return "talk_mood_calm";
            }
        }
    }
}
