/*
 * Plain data record for one achievement: its display text, category, hidden flag, and unlock state
 * with time.
 */
using System;

namespace 猫娘
{
    /// <summary>一个成就（AchievementManager 建表）</summary>
    public class Achievement
    {
        public string Id;
        public string Emoji;
        public string Name;
        public string Description;
        public string Category;
        public bool Hidden;
        public bool Unlocked;
        public DateTime? UnlockedAt;
    }
}
