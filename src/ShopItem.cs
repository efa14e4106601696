/*
 * One shop listing: its display text, price, and how many of which item a purchase gives.
 */
namespace 猫娘
{
    public class ShopItem
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int Price { get; set; }
        public int ItemId { get; set; }
        public int Quantity { get; set; }
    }
}
