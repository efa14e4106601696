using System;

namespace 猫娘
{
    // SKELETON: to be written (issue 4)
    public class item
    {
        public static int[] quantity = new int[Constants.ItemCount];
        public static int[] item_id = new int[Constants.ItemCount];
        public static string[] name = new string[Constants.ItemCount];
        public static int[] item_haogan_v = new int[Constants.ItemCount];
        public void initialization() { }
        public bool loaditem() => false;
        public bool loaditemquantity() => false;
        public void setid(int n) { }
        public void setname(string n, int index) { }
        public void setdescription(int index, string text) { }
        public void saveitem() { }
        public void setquantity(int n) { }
        public void setitemquantity(int index, int count) { }
        public bool integrity_id(int n) => true;
        public bool integrity_quantity(int n) => true;
        public void migrate_quantity(int n) { }
        public void setitemhaogan(int n) { }
        public void setitemhaogan_value(int index, int value) { }
        public void getitem(int id, int count) { }
        public void randomgetitem(int count) { }
        public static void probability_getitem(int j) { }
        public void getitemlist() { }
        public void useitem(int index, int count) { }
        public void saveitemquantity() { }
    }
}
