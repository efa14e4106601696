namespace 猫娘
{
    /// <summary>
    /// 猫娘心情状态
    /// </summary>
    public enum CatMood
    {
        /// <summary>
        /// Order is ascending, from the lowest mood to Love.
        /// </summary>
        Strange,   // 奇怪
        Normal,    // 普通
        Happy,     // 开心
        Suki,      // 喜欢
        Love       // 喜爱
    }
}
