/*
 * Data record for a map location: display text, required affection, event ids and drop table.
 */
namespace 猫娘
{
    /// <summary>地图上的一个地点（MapManager 建表）</summary>
    public class Location
    {
        public string Id;
        public string Name;
        public string Emoji;
        public string Description;
        public int RequiredAffection;
        public string[] Events;
        public int[] DropTable;
    }
}
