using System;
using System.Timers;

namespace 猫娘
{
    // SKELETON: to be written (issue 3)
    public class haogan
    {
        public static Timer timer = new Timer();
        public static string PendingEvent;
        private int _value;
        public int GameWins;
        public CatMood Mood => CatMood.Normal;
        public int get() => _value;
        public void change(int amount, bool increase) { _value = Math.Max(0, Math.Min(Constants.MaxAffection, _value + (increase ? amount : -amount))); }
        public void value(int v) { _value = v; }
        public void CheckDayStory(int day) { }
        public void save() { }
        public void load() { }
        public void initialization() { }
        public static string time() => "";
        public static void speak(bool allowed) { }
        public static void speak(int minMs, int maxMs) { }
        public static void Timer_Elapsed(object sender, ElapsedEventArgs e) { }
    }
}
