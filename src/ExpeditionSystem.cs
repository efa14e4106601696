namespace 猫娘
{
    // SKELETON: to be written (issue 7)
    public static class ExpeditionSystem
    {
        public static void Display() { }
        public static void Depart(string id) { }
        public static void OnDayEnd(int day) { }
    }
}
