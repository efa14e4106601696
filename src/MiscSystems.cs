/*
 * A set of small static game systems driven from the command loop: a photo album kept in a text
 * file, the cat's birthday event, season and daily weather, a travelling merchant on a countdown,
 * bag capacity, room furniture, a five-skill tree and an occasional diary. Most of them keep their
 * state as string markers through MarkerManager instead of fields, so a value set by one system
 * (weather, skill level, decor ownership) is simply looked up by its key in another. Several
 * events feed each other: the birthday snaps a photo, the merchant's arrival records a memory, and
 * the diary's odds depend on a skill. Display text is fetched by key from LocManager.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;

namespace 猫娘
{
    /// <summary>
    /// The album is a list of first-time moments. Each id is added at most once ever, with the time
    /// it was first snapped, and the list is shown in the order the moments happened.
    /// </summary>
    public static class PhotoAlbum
    {
        /// <summary>
        /// The album file under the save path. It holds one "id|yyyy-MM-dd HH:mm:ss" line per
        /// photo. Load and Save are the only code that reads or writes it.
        /// </summary>
        private const string AlbumFile = "album.txt";
        /// <summary>
        /// One album row. Id serves as the "photo_" marker suffix, as the caption key suffix and as
        /// the fallback caption. Time is when that id was first snapped.
        /// </summary>
        private struct PhotoEntry { public string Id; public DateTime Time; }
        /// <summary>
        /// Guards _photos in Snap and Display. Caption lookups and console output happen after the
        /// lock is released.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// Null until the first Load. Snap loads it lazily once per session, while Display reloads
        /// it from disk on every call and replaces the list.
        /// </summary>
        private static List<PhotoEntry> _photos;

        /// <summary>
        /// Records a photo only the first time an id is seen. The "photo_"+id marker is the dedupe
        /// check, so callers such as DoPet can call Snap("first_pet") on every pet, and only the
        /// first call ever adds a row. The caption is printed only for that first call.
        /// </summary>
        public static void Snap(string photoId)
        {
            lock (_lock)
            {
                // The check and the marker set happen inside the lock, so two threads snapping the
                // same id cannot both pass.
                if (MarkerManager.Has("photo_" + photoId)) return;
                MarkerManager.Set("photo_" + photoId, "1");
                // After the first load, new photos are appended to the in-memory list and the
                // whole file is rewritten from it.
                if (_photos == null) { Load(); }
                // DateTime.Now is local time. Save writes it to the second, so sub-second
                // precision is lost after a reload.
                _photos.Add(new PhotoEntry { Id = photoId, Time = DateTime.Now });
                Save();
            }
            string desc = LocManager.Get("photo_desc_" + photoId);
            // LocManager.Get returns the key itself when no text exists; comparing against the
            // key keeps a raw key from being printed as a caption.
            if (!string.IsNullOrEmpty(desc) && desc != "photo_desc_" + photoId)
            {
                ConsoleHelper.WriteColoredLine("  [拍] " + desc, ConsoleColor.DarkGray);
                ConsoleHelper.WriteLine();
            }
        }

        /// <summary>
        /// Shows every stored photo as a numbered row with its date and caption. The rows come from
        /// a fresh read of the album file, and after them comes a total count.
        /// </summary>
        public static void Display()
        {
            // Reloading here picks up what Save last wrote, even if Snap has not run this session.
            lock (_lock) { Load(); }
            ConsoleHelper.DrawBox(LocManager.Get("album_title"), ConsoleColor.Magenta);
            ConsoleHelper.WriteLine();
            // A missing or unreadable file leaves Load with an empty list, so this branch also
            // covers a first run.
            if (_photos.Count == 0)
            {
                ConsoleHelper.WriteSystem(LocManager.Get("album_empty"));
                ConsoleHelper.WriteLine();
                return;
            }
            int i = 0;
            foreach (var p in _photos)
            {
                i++;
                string desc = LocManager.Get("photo_desc_" + p.Id);
                // An id without caption text falls back to the raw id here, whereas Snap prints
                // nothing in that case.
                if (string.IsNullOrEmpty(desc) || desc == "photo_desc_" + p.Id)
                    desc = p.Id;
                // D2 pads the row number to two digits: 01, 02, … 10. Numbers over 99 simply get
                // longer.
                ConsoleHelper.WriteColored($"  [{i:D2}] ", ConsoleColor.Cyan);
                ConsoleHelper.WriteColored(p.Time.ToString("yyyy-MM-dd"), ConsoleColor.DarkGray);
                ConsoleHelper.WriteColoredLine("  " + desc, ConsoleColor.White);
            }
            ConsoleHelper.WriteLine();
            // i ends equal to the number of rows printed, so it doubles as the total.
            ConsoleHelper.WriteColored(LocManager.Get("album_count", i), Constants.SystemColor);
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// Rebuilds _photos from the album file. If the file is missing, the list is left empty. A
        /// line without '|' is skipped, and so is a line whose part after the first '|' does not
        /// parse as a date. Both kinds are dropped without any message.
        /// </summary>
        private static void Load()
        {
            // The list is replaced rather than cleared, so a reference taken before this call
            // still sees the old entries.
            _photos = new List<PhotoEntry>();
            string path = SaveHelper.GetPath(AlbumFile);
            if (!File.Exists(path)) return;
            foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
            {
                // Only the first '|' splits the line. The id is the text before it and the time is
                // all the text after it, each trimmed.
                int pipe = line.IndexOf('|');
                if (pipe < 0) continue;
                string id = line.Substring(0, pipe).Trim();
                DateTime time;
                // TryParse uses the current culture. It accepts the "yyyy-MM-dd HH:mm:ss" form
                // that Save writes.
                if (DateTime.TryParse(line.Substring(pipe + 1).Trim(), out time))
                    _photos.Add(new PhotoEntry { Id = id, Time = time });
            }
        }

        /// <summary>
        /// Writes every entry in the same "id|yyyy-MM-dd HH:mm:ss" shape that Load parses. The file
        /// is fully overwritten each time.
        /// </summary>
        private static void Save()
        {
            string path = SaveHelper.GetPath(AlbumFile);
            // Makes sure Constants.DataDir exists before the write.
            Directory.CreateDirectory(Constants.DataDir);
            var sb = new StringBuilder();
            foreach (var p in _photos)
                sb.AppendLine(p.Id + "|" + p.Time.ToString("yyyy-MM-dd HH:mm:ss"));
            // The file is written as UTF-8, matching the encoding Load reads with.
            File.WriteAllText(path, sb.ToString(), Encoding.UTF8);
        }
    }

    /// <summary>
    /// Takes the cat's birthday from the first time it is asked for, then runs a celebration on
    /// that month and day.
    /// </summary>
    public static class BirthdaySystem
    {
        /// <summary>
        /// Valid only once _initialized is true. The Birthday getter sets both fields together on
        /// its first read.
        /// </summary>
        private static DateTime _birthday;
        private static bool _initialized;

        /// <summary>
        /// The first read takes the "cat_birthday" marker. If the marker is empty or does not
        /// parse, today becomes the birthday and is stored as yyyy-MM-dd. A new save therefore gets
        /// its birthday on the day this is first read. Later reads return the cached value without
        /// looking at the marker again.
        /// </summary>
        public static DateTime Birthday
        {
            get
            {
                if (!_initialized)
                {
                    // The flag is set before the marker is read, so the lookup below runs at most
                    // once per process.
                    _initialized = true;
                    string stored = MarkerManager.Get("cat_birthday");
                    DateTime bd;
                    if (!string.IsNullOrEmpty(stored) && DateTime.TryParse(stored, out bd))
                    {
                        _birthday = bd;
                    }
                    else
                    {
                        _birthday = DateTime.Now;
                        // Only the date part is stored. The time of day is dropped when the value
                        // is read back in a later session.
                        MarkerManager.Set("cat_birthday", _birthday.ToString("yyyy-MM-dd"));
                    }
                }
                return _birthday;
            }
        }

        /// <summary>
        /// Matches on month and day only, so the stored year never matters. A Feb 29 birthday
        /// matches only in leap years.
        /// </summary>
        public static bool IsToday()
        {
            DateTime bd = Birthday;
            DateTime now = DateTime.Now;
            return bd.Month == now.Month && bd.Day == now.Day;
        }

        /// <summary>
        /// True when this year's birthday, taken at midnight, lies between now and three days
        /// ahead. Example: the birthday is on day 10 of its month and it is now day 8 of that month
        /// at noon. The difference is 1.5 days, so the result is true. On the birthday itself any
        /// time after midnight gives a negative difference, which makes this false.
        /// </summary>
        public static bool IsPreBirthdayPeriod()
        {
            DateTime bd = Birthday;
            DateTime now = DateTime.Now;
            // Clamps the day to the month's length this year, so a Feb 29 birthday becomes Feb 28
            // in other years. Without the clamp, the DateTime constructor would throw.
            int day = Math.Min(bd.Day, DateTime.DaysInMonth(now.Year, bd.Month));
            double days = (new DateTime(now.Year, bd.Month, day) - now).TotalDays;
            return days >= 0 && days <= 3;
        }

        public static void Trigger()
        {
            // The celebration needs both the matching day and
            // MarkerManager.CheckDaily("birthday_event") to pass; if either fails it returns
            // before any output.
            if (!IsToday()) return;
            if (!MarkerManager.CheckDaily("birthday_event")) return;

            ConsoleHelper.WriteLine();
            ConsoleHelper.DrawSeparator('*', 36, ConsoleColor.Magenta);
            ConsoleHelper.WriteColoredLine(LocManager.Get("birthday_title", Program.name), ConsoleColor.Magenta);
            ConsoleHelper.WriteLine();
            foreach (string line in LocManager.GetList("birthday_lines"))
            {
                // The lines are formatted by hand: {0} becomes the cat's name and {1} the master's
                // name.
                ConsoleHelper.WriteCat(line.Replace("{0}", Program.name).Replace("{1}", Program.master));
            }
            ConsoleHelper.WriteLine();
            // The rewards are +10 affection (saved immediately), three random items and 50 coins.
            Program.haogan.change(10, true);
            Program.haogan.save();
            Program.item.randomgetitem(3);
            ShopManager.AddCoins(50);
            ConsoleHelper.WriteSuccess(LocManager.Get("birthday_gift"));
            ConsoleHelper.WriteLine();
            ConsoleHelper.DrawSeparator('*', 36, ConsoleColor.Magenta);
            ConsoleHelper.WriteLine();

            // The "birthday" photo is kept only the first time ever, so later birthdays add no new
            // album row.
            PhotoAlbum.Snap("birthday");
            MemorySystem.RecordSpecial("birthday");
        }
    }

    /// <summary>
    /// Maps the calendar month to a season and rolls one weather value per day. Helpers turn that
    /// weather into a mood, a drop item id and display names.
    /// </summary>
    public static class SeasonSystem
    {
        public enum Season { Spring, Summer, Autumn, Winter }

        /// <summary>
        /// A single Random is shared by every weather roll in this class.
        /// </summary>
        private static readonly Random _rand = new Random();

        /// <summary>
        /// Months 3–5 are spring, 6–8 summer and 9–11 autumn. Months 12, 1 and 2 fall through to
        /// winter.
        /// </summary>
        public static Season CurrentSeason
        {
            get
            {
                int m = DateTime.Now.Month;
                if (m >= 3 && m <= 5) return Season.Spring;
                if (m >= 6 && m <= 8) return Season.Summer;
                if (m >= 9 && m <= 11) return Season.Autumn;
                return Season.Winter;
            }
        }

        /// <summary>
        /// If no "weather_today" marker exists, this draws from the current season's pool and
        /// stores the result. Later reads return the stored value until RefreshWeather removes it.
        /// Duplicate entries weight the draw: in summer "sunny" fills 3 of 6 slots, so it comes up
        /// 50% of the time. "snowy" appears only in winter and "stormy" only in summer.
        /// </summary>
        public static string DailyWeather
        {
            get
            {
                if (!MarkerManager.Has("weather_today"))
                {
                    Season s = CurrentSeason;
                    string[] pool;
                    if (s == Season.Spring)
                        pool = new[] { "sunny", "sunny", "cloudy", "rainy", "windy" };
                    else if (s == Season.Summer)
                        pool = new[] { "sunny", "sunny", "sunny", "cloudy", "rainy", "stormy" };
                    else if (s == Season.Autumn)
                        pool = new[] { "sunny", "cloudy", "cloudy", "rainy", "windy", "windy" };
                    else
                        pool = new[] { "sunny", "cloudy", "cloudy", "snowy", "snowy", "windy" };
                    string w = pool[_rand.Next(pool.Length)];
                    // The value is stored before it is returned, so every later caller that day
                    // sees the same weather.
                    MarkerManager.Set("weather_today", w);
                    return w;
                }
                // "sunny" is used if the marker exists but reads back as null.
                return MarkerManager.Get("weather_today") ?? "sunny";
            }
        }

        /// <summary>
        /// The key is built from the enum name in lower case, for example "season_autumn".
        /// Localisation keys must therefore match the enum member names.
        /// </summary>
        public static string GetSeasonName()
        {
            return LocManager.Get("season_" + CurrentSeason.ToString().ToLower());
        }

        /// <summary>
        /// Reading DailyWeather can roll and store today's weather as a side effect.
        /// </summary>
        public static string GetWeatherName()
        {
            return LocManager.Get("weather_" + DailyWeather);
        }

        public static int GetSeasonBonus()
        {
            return 1;
        }

        public static void Display()
        {
            // Both name lookups go through DailyWeather, so showing the season can fix today's
            // weather.
            ConsoleHelper.WriteSystem(LocManager.Get("season_display", GetSeasonName(), GetWeatherName()));
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// Marks the current weather as seen, checks the all-weather achievement, and then clears
        /// today's weather. The removal comes last so that the current value is still readable for
        /// the seen marker. After it, the next DailyWeather read rolls a fresh value for the
        /// current season.
        /// </summary>
        public static void RefreshWeather()
        {
            string old = DailyWeather;
            MarkerManager.Set("weather_seen_" + old, "1");
            CheckAllWeather();
            MarkerManager.Remove("weather_today");
        }

        /// <summary>
        /// Unlocks "weather_all" only when all six weather ids have a "weather_seen_" marker. It
        /// returns at the first id that is missing. Because snowy and stormy come from different
        /// seasons' pools, this needs refreshes in both winter and summer.
        /// </summary>
        private static void CheckAllWeather()
        {
            string[] all = { "sunny", "cloudy", "rainy", "windy", "snowy", "stormy" };
            foreach (string w in all)
                if (!MarkerManager.Has("weather_seen_" + w)) return;
            // The null-conditional call makes this a no-op before Program has created its
            // AchievementManager.
            Program.achievements?.Unlock("weather_all");
        }

        /// <summary>
        /// Mood names for each weather; an unknown or missing value gets "calm", the same as
        /// cloudy.
        /// </summary>
        public static string GetWeatherMood()
        {
            string w = DailyWeather;
            if (w == "sunny") return "happy";
            if (w == "cloudy") return "calm";
            if (w == "rainy") return "lazy";
            if (w == "windy" || w == "snowy") return "curious";
            if (w == "stormy") return "angry";
            return "calm";
        }

        /// <summary>
        /// Returns an item id for the weather, or -1 for sunny, cloudy and any unknown value.
        /// RollItemDrops in Program gives this item with a 30% chance when the id is not negative.
        /// </summary>
        public static int GetWeatherDropItemId()
        {
            string w = DailyWeather;
            if (w == "rainy") return 0;
            if (w == "windy") return 2;
            if (w == "snowy") return 23;
            if (w == "stormy") return 24;
            return -1;
        }
    }

    /// <summary>
    /// Keeps the merchant's visit in the "merchant_countdown" marker. CheckAppear starts it at 4,
    /// each purchase through ConsumeStay lowers it by one, and the marker is removed when it would
    /// reach zero.
    /// </summary>
    public static class WanderingMerchant
    {
        private static readonly Random _rand = new Random();

        /// <summary>
        /// The merchant is present only while the countdown marker exists and holds a value above
        /// zero.
        /// </summary>
        public static bool IsHere
        {
            get
            {
                if (!MarkerManager.Has("merchant_countdown")) return false;
                return MarkerManager.GetInt("merchant_countdown", 0) > 0;
            }
        }

        /// <summary>
        /// Reads 0 when the marker is absent.
        /// </summary>
        public static int StaysLeft
        {
            get { return MarkerManager.GetInt("merchant_countdown", 0); }
        }

        /// <summary>
        /// Called with the current day number. Nothing happens while the merchant is present or
        /// when fewer than 5 days have passed since "merchant_last_day". From a 5-day gap a 30%
        /// roll brings him, and from a 10-day gap he always comes. Example: last day 3 and day 9
        /// give a gap of 6, so there is a 30% chance. Day 13 gives a gap of 10, so he arrives for
        /// certain.
        /// </summary>
        public static void CheckAppear(int day)
        {
            if (IsHere) return;
            // A save that has never had the merchant reads 0 here, so the first visit is possible
            // from day 5.
            int lastDay = MarkerManager.GetInt("merchant_last_day", 0);
            if (day - lastDay < 5) return;
            // The roll is taken even on days when the 10-day rule alone would already decide.
            if (_rand.Next(100) < 30 || (day - lastDay) >= 10)
            {
                MarkerManager.Set("merchant_countdown", "4");
                // The arrival day is stored so that the next visit is measured from it.
                MarkerManager.Set("merchant_last_day", day.ToString());
                MemorySystem.RecordSpecial("merchant");
            }
        }

        /// <summary>
        /// DoBuy calls this after each merchant purchase, so four purchases end a visit that
        /// started at 4.
        /// </summary>
        public static void ConsumeStay()
        {
            if (!IsHere) return;
            // If this leaves 0, the marker is removed rather than set to "0", which also makes
            // IsHere false.
            int left = StaysLeft - 1;
            if (left > 0)
                MarkerManager.Set("merchant_countdown", left.ToString());
            else
                MarkerManager.Remove("merchant_countdown");
        }

        /// <summary>
        /// Lists the five specials with one-based slot numbers, which the buy command takes as its
        /// first number. When the merchant is away, it prints the away text and returns.
        /// </summary>
        public static void DisplayShop()
        {
            if (!IsHere)
            {
                ConsoleHelper.WriteSystem(LocManager.Get("merchant_away"));
                ConsoleHelper.WriteLine();
                return;
            }
            ConsoleHelper.DrawBox(LocManager.Get("merchant_title"), ConsoleColor.Magenta);
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteCat(LocManager.Get("merchant_greeting", Program.name));
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColored(LocManager.Get("merchant_stays", StaysLeft), Constants.SystemColor);
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteLine();
            // Order and prices here must match the ids and prices in TryGetSpecial and the cases in
            // ApplyEffect, since all use the same one-based slot.
            string[][] items = new[] {
                new[] { "merchant_item_cake", "40" },
                new[] { "merchant_item_fortune", "30" },
                new[] { "merchant_item_necklace", "80" },
                new[] { "merchant_item_hat", "50" },
                new[] { "merchant_item_cushion", "60" },
            };
            for (int i = 0; i < items.Length; i++)
            {
                string itemName = LocManager.Get(items[i][0]);
                // The price text is parsed back to an int for the format call. This table must
                // stay in step with the prices array in TryGetSpecial.
                int price = int.Parse(items[i][1]);
                ConsoleHelper.WriteColoredLine(LocManager.Get("merchant_item_fmt", i + 1, itemName, price), ConsoleColor.Yellow);
            }
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColored(LocManager.Get("merchant_hint", LocManager.Get("cmd_buy")), Constants.SystemColor);
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// Turns a one-based slot into its localised name and price. Slots outside 1–5 return false
        /// with a null name and a price of 0.
        /// </summary>
        public static bool TryGetSpecial(int slot, out string itemName, out int price)
        {
            itemName = null;
            price = 0;
            string[] ids = { "merchant_item_cake", "merchant_item_fortune", "merchant_item_necklace", "merchant_item_hat", "merchant_item_cushion" };
            int[] prices = { 40, 30, 80, 50, 60 };
            // The range check guards the slot - 1 indexing below.
            if (slot < 1 || slot > ids.Length) return false;
            itemName = LocManager.Get(ids[slot - 1]);
            price = prices[slot - 1];
            return true;
        }

        /// <summary>
        /// Applies the purchase effect for a one-based slot. Any other slot matches no case and
        /// prints only the blank line.
        /// </summary>
        public static void ApplyEffect(int slot)
        {
            switch (slot) {
                case 1:
                    // Slot 1 gives +15 affection.
                    Program.haogan.change(15, true);
                    Program.haogan.save();
                    ConsoleHelper.WriteSuccess(LocManager.Get("merchant_cake_effect"));
                    break;
                case 2:
                    // Sets the daily fortune type to 0, which makes Program.IsDoubleAffection true
                    // for the rest of the session.
                    Program.SetFortune(0);
                    ConsoleHelper.WriteSuccess(LocManager.Get("merchant_fortune_effect"));
                    break;
                case 3:
                    // Slot 3 gives +20 affection and one random item.
                    Program.haogan.change(20, true);
                    Program.haogan.save();
                    Program.item.randomgetitem(1);
                    ConsoleHelper.WriteSuccess(LocManager.Get("merchant_necklace_effect"));
                    break;
                case 4:
                    // Slot 4 calls days.RestoreAction(2).
                    Program.days.RestoreAction(2);
                    ConsoleHelper.WriteSuccess(LocManager.Get("merchant_hat_effect"));
                    break;
                case 5:
                    // Slot 5 gives +10 affection and three random items.
                    Program.haogan.change(10, true);
                    Program.haogan.save();
                    Program.item.randomgetitem(3);
                    ConsoleHelper.WriteSuccess(LocManager.Get("merchant_cushion_effect"));
                    break;
            }
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// Returns two localised names chosen by the current season.
        /// </summary>
        public static string[] GetSeasonalItems()
        {
            SeasonSystem.Season s = SeasonSystem.CurrentSeason;
            if (s == SeasonSystem.Season.Spring) return new[] { LocManager.Get("merchant_spring_0"), LocManager.Get("merchant_spring_1") };
            if (s == SeasonSystem.Season.Summer) return new[] { LocManager.Get("merchant_summer_0"), LocManager.Get("merchant_summer_1") };
            if (s == SeasonSystem.Season.Autumn) return new[] { LocManager.Get("merchant_autumn_0"), LocManager.Get("merchant_autumn_1") };
            return new[] { LocManager.Get("merchant_winter_0"), LocManager.Get("merchant_winter_1") };
        }
    }

    /// <summary>
    /// Works out bag capacity as a base of 8 plus the "bag_upgrade" marker, and counts used slots
    /// from the item quantity array.
    /// </summary>
    public static class InventorySystem
    {
        /// <summary>
        /// -1 means the capacity has not been computed yet. Upgrade resets it so that the next read
        /// of Capacity includes the new marker value.
        /// </summary>
        private static int _capacity = -1;

        public static int Capacity
        {
            get
            {
                // Example: with bag_upgrade at 5, the capacity is 8 + 5 = 13.
                if (_capacity < 0) _capacity = 8 + MarkerManager.GetInt("bag_upgrade", 0);
                return _capacity;
            }
        }

        /// <summary>
        /// Counts item indices whose quantity is positive, not the total number of items. Three of
        /// one item use one slot.
        /// </summary>
        public static int UsedSlots
        {
            get
            {
                // Before the item quantities are loaded, the bag counts as empty.
                if (item.quantity == null) return 0;
                int used = 0;
                for (int i = 0; i < item.quantity.Length; i++)
                    if (item.quantity[i] > 0) used++;
                return used;
            }
        }

        /// <summary>
        /// Refuses when the upgrade total is already 15 or more, and refuses when coins are short.
        /// Otherwise it deducts the cost, adds slots to the marker and clears the cached capacity.
        /// The limit is checked against the total before this purchase. Example: the bag upgrade
        /// from DoBuy (5 slots, 50 coins) starting from 0 stores 5, and Capacity then reads 13.
        /// </summary>
        public static void Upgrade(int slots, int cost)
        {
            int cur = MarkerManager.GetInt("bag_upgrade", 0);
            if (cur >= 15)
            {
                ConsoleHelper.WriteCat(LocManager.Get("bag_max"));
                ConsoleHelper.WriteLine();
                return;
            }
            if (ShopManager.GetCoins() < cost)
            {
                ConsoleHelper.WriteCat(LocManager.Get("bag_no_coin"));
                ConsoleHelper.WriteLine();
                return;
            }
            // Coins are read again here rather than reused from the check above.
            ShopManager.SetCoins(ShopManager.GetCoins() - cost);
            cur += slots;
            MarkerManager.Set("bag_upgrade", cur.ToString());
            // Without this reset, Capacity would keep returning the value cached before the
            // upgrade.
            _capacity = -1;
            ConsoleHelper.WriteSuccess(LocManager.Get("bag_upgraded", Capacity));
            ConsoleHelper.WriteLine();
            // An upgrade counts as a "buy" action for daily tasks.
            TaskManager.OnAction("buy");
        }

        /// <summary>
        /// Prints used/total, then one row per item index with a positive quantity, and then an
        /// upgrade hint. The index is shown as the item's id.
        /// </summary>
        public static void Display()
        {
            ConsoleHelper.DrawBox(LocManager.Get("bag_title"), ConsoleColor.Cyan);
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColored(LocManager.Get("bag_info", UsedSlots, Capacity), ConsoleColor.Yellow);
            ConsoleHelper.WriteLine();
            // Output stops after the header if any of the three arrays is still null.
            if (item.item_id == null || item.name == null || item.quantity == null)
                return;
            bool any = false;
            // The loop stops at the shorter of the id and quantity arrays.
            for (int i = 0; i < item.item_id.Length && i < item.quantity.Length; i++)
            {
                if (item.quantity[i] > 0)
                {
                    any = true;
                    // Names come from "item_name_<index>" rather than from the item's stored name
                    // array.
                    string itemName = LocManager.Get("item_name_" + i);
                    ConsoleHelper.WriteColored(string.Format("  [{0:D2}] {1} ×{2}", i, itemName, item.quantity[i]), ConsoleColor.White);
                    // The affection suffix is shown only when a value exists for that index. The
                    // format prints an explicit sign for positive and negative values.
                    if (item.item_haogan_v != null && i < item.item_haogan_v.Length)
                        ConsoleHelper.WriteColoredLine(string.Format("  ({0:+#;-#}好感)", item.item_haogan_v[i]), Constants.SystemColor);
                    else
                        ConsoleHelper.WriteLine();
                }
            }
            if (!any)
                ConsoleHelper.WriteSystem(LocManager.Get("bag_empty"));
            ConsoleHelper.WriteLine();
            // One hint is shown when the bag has never been upgraded and another for totals from 1
            // to 5. Above 5, no hint appears.
            int up = MarkerManager.GetInt("bag_upgrade", 0);
            if (up == 0)
                ConsoleHelper.WriteColoredLine(LocManager.Get("bag_upgrade_1"), ConsoleColor.DarkGray);
            else if (up <= 5)
                ConsoleHelper.WriteColoredLine(LocManager.Get("bag_upgrade_2"), ConsoleColor.DarkGray);
            ConsoleHelper.WriteLine();
        }
    }

    /// <summary>
    /// Sells six one-time furniture pieces, each owned through a "decor_&lt;id&gt;" marker. It sums
    /// their bonuses for daily actions, affection and coins, and GetRoomArt draws the room from the
    /// same markers.
    /// </summary>
    public static class RoomDecor
    {
        /// <summary>
        /// Each row gives the id, name key, price in coins, and then the bonuses to daily actions,
        /// affection and coins. The ids are what the buy command accepts; DoBuy lower-cases the
        /// word before the exact match here.
        /// </summary>
        private static readonly (string Id, string NameKey, int Price, int ActionBonus, int AffBonus, int CoinBonus)[] _furniture = {
            ("scratch", "decor_scratch", 15, 0, 1, 0),
            ("cushion", "decor_cushion", 30, 0, 2, 0),
            ("light", "decor_light", 20, 0, 0, 5),
            ("wall", "decor_wall", 25, 1, 0, 0),
            ("tower", "decor_tower", 40, 1, 1, 0),
            ("window", "decor_window", 50, 1, 0, 10),
        };

        /// <summary>
        /// Ownership is only whether the marker exists. Its value is never read.
        /// </summary>
        private static bool Has(string id) => MarkerManager.Has("decor_" + id);

        /// <summary>
        /// Finds the piece by id. An owned piece, a shortage of coins or an unknown id each print a
        /// message and change nothing. On success the coins are deducted, the ownership marker is
        /// set and a "buy" task action is recorded.
        /// </summary>
        public static void Buy(string decorId)
        {
            foreach (var f in _furniture)
            {
                if (f.Id == decorId)
                {
                    // The ownership check comes before the coin check, so an owned piece is never
                    // charged again.
                    if (Has(f.Id)) { ConsoleHelper.WriteCat(LocManager.Get("decor_owned")); ConsoleHelper.WriteLine(); return; }
                    if (ShopManager.GetCoins() < f.Price) { ConsoleHelper.WriteCat(LocManager.Get("shop_no_coin")); ConsoleHelper.WriteLine(); return; }
                    ShopManager.SetCoins(ShopManager.GetCoins() - f.Price);
                    MarkerManager.Set("decor_" + f.Id, "1");
                    ConsoleHelper.WriteSuccess(LocManager.Get("decor_bought", LocManager.Get(f.NameKey)));
                    ConsoleHelper.WriteLine();
                    ConsoleHelper.WriteCat(LocManager.Get("decor_joy", Program.name));
                    TaskManager.OnAction("buy");
                    ConsoleHelper.WriteLine();
                    return;
                }
            }
            ConsoleHelper.WriteCat(LocManager.Get("decor_unknown")); ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// With every piece owned: 0+0+0+1+1+1 = 3 extra actions.
        /// </summary>
        public static int DailyActionBonus
        {
            get
            {
                int b = 0;
                foreach (var f in _furniture) if (Has(f.Id)) b += f.ActionBonus;
                return b;
            }
        }

        /// <summary>
        /// With every piece owned the total is 1+2+0+0+1+0 = 4. It rises by 2 more when
        /// "decor_reward_decor_1" exists.
        /// </summary>
        public static int DailyAffBonus
        {
            get
            {
                int b = 0;
                foreach (var f in _furniture) if (Has(f.Id)) b += f.AffBonus;
                if (MarkerManager.Has("decor_reward_decor_1")) b += 2;
                return b;
            }
        }

        /// <summary>
        /// With every piece owned the total is 5+10 = 15 coins. It rises by 10 more when
        /// "decor_reward_decor_2" exists.
        /// </summary>
        public static int DailyCoinBonus
        {
            get
            {
                int b = 0;
                foreach (var f in _furniture) if (Has(f.Id)) b += f.CoinBonus;
                if (MarkerManager.Has("decor_reward_decor_2")) b += 10;
                return b;
            }
        }

        /// <summary>
        /// Owned pieces are shown in green with the done tag and no effect line. Unowned pieces
        /// list only their non-zero bonuses.
        /// </summary>
        public static void DisplayShop()
        {
            ConsoleHelper.DrawBox(LocManager.Get("decor_title"), ConsoleColor.Yellow);
            ConsoleHelper.WriteLine();
            foreach (var f in _furniture)
            {
                bool owned = Has(f.Id);
                // The id is shown in brackets because it is the word the buy command expects.
                ConsoleHelper.WriteColoredLine($"  [{f.Id}] {LocManager.Get(f.NameKey)} — {f.Price}c {(owned ? LocManager.Get("decor_done") : "")}", owned ? ConsoleColor.Green : ConsoleColor.White);
                if (!owned)
                {
                    string effects = "";
                    if (f.ActionBonus > 0) effects += LocManager.Get("decor_eff_action", f.ActionBonus) + " ";
                    if (f.AffBonus > 0) effects += LocManager.Get("decor_eff_aff", f.AffBonus) + " ";
                    if (f.CoinBonus > 0) effects += LocManager.Get("decor_eff_coin", f.CoinBonus);
                    ConsoleHelper.WriteColoredLine("      " + effects, ConsoleColor.DarkGray);
                }
            }
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColored(LocManager.Get("decor_hint"), Constants.SystemColor);
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// Builds three fixed rows and swaps in a bracketed tag for each owned piece. The tower tag
        /// is appended outside the right border, so that line is longer when the tower is owned.
        /// </summary>
        public static string[] GetRoomArt()
        {
            bool tower = Has("tower"), cushion = Has("cushion"), light = Has("light"),
                 wall = Has("wall"), window = Has("window"), scratch = Has("scratch");
            string wallArt = wall ? "[画]" : "   ", windowArt = window ? "[窗]" : "[ ]";
            string towerArt = tower ? " [猫爬架]" : "";
            string lightArt = light ? "  [☆]" : "  [ ]";
            string cushionArt = cushion ? "[垫]" : "[ ]";
            string scratchArt = scratch ? "[抓板]" : "[   ]";
            return new[] {
                "  ┌────" + windowArt + "──" + wallArt + "──┐" + towerArt,
                "  │  " + cushionArt + "  " + lightArt + "  " + scratchArt + "  │",
                "  └──────────────┘",
            };
        }
    }

    /// <summary>
    /// Tracks five skills, each with a level from 1 to 5. Each skill gains one experience point per
    /// matching action, and the values are stored as "sk_lv_"/"sk_xp_" markers. Other systems ask
    /// about levels through HasPerk.
    /// </summary>
    public static class SkillTree
    {
        /// <summary>
        /// A value type, so a copy taken from _skills must be written back after it changes, as
        /// AddExp does.
        /// </summary>
        public struct Skill
        {
            public string Id;
            public int Level;
            public int Exp;
            /// <summary>
            /// Points needed for the next level: 15 at Lv1, 30 at Lv2, 45 at Lv3 and 60 at Lv4.
            /// Going from 1 to 5 takes 150 actions.
            /// </summary>
            public int NextExp { get { return Level * 15; } }
        }

        /// <summary>
        /// Filled once by Load. Every public method below calls Load first, directly or through
        /// GetLevelById.
        /// </summary>
        private static Skill[] _skills;
        private static bool _loaded;

        /// <summary>
        /// This table is not read; the skill index comes from SkillForAction.
        /// </summary>
        private static readonly (string, int)[] _actionXp = {
            ("charm", 1), ("sport", 1), ("cook", 1), ("sense", 1), ("luck", 1)
        };

        /// <summary>
        /// Maps an action name to a skill index: 0 charm, 1 sport, 2 cook, 3 sense. Any name not
        /// listed feeds luck, index 4.
        /// </summary>
        private static int SkillForAction(string actionId)
        {
            switch (actionId)
            {
                case "pet": case "whine": return 0;
                case "tease": case "travel": return 1;
                case "use": case "feed": return 2;
                case "scene": case "chat": return 3;
                default: return 4;
            }
        }

        /// <summary>
        /// Reads levels and experience from markers only on the first call per process. Missing
        /// markers give Lv1 with 0 experience.
        /// </summary>
        public static void Load()
        {
            if (_loaded) return;
            // The flag is set before the array is built, so the markers are read only once.
            _loaded = true;
            _skills = new Skill[5];
            string[] ids = { "charm", "sport", "cook", "sense", "luck" };
            for (int i = 0; i < 5; i++)
            {
                _skills[i] = new Skill {
                    Id = ids[i],
                    Level = MarkerManager.GetInt("sk_lv_" + ids[i], 1),
                    Exp = MarkerManager.GetInt("sk_xp_" + ids[i], 0)
                };
            }
        }

        /// <summary>
        /// Adds one point to the skill for this action. While the points reach the threshold it
        /// levels up and carries the remainder. Example: Lv2 with 29 experience gains one point, 30
        /// ≥ 30, so the skill becomes Lv3 with 0 experience. The skill_max1 and skill_max5
        /// achievements are checked after every gain by counting skills at Lv5.
        /// </summary>
        public static void AddExp(string actionId)
        {
            Load();
            int idx = SkillForAction(actionId);
            Skill s = _skills[idx];
            // A skill at Lv5 gains nothing, and nothing is saved or checked.
            if (s.Level >= 5) return;
            s.Exp++;
            // The loop runs more than once only when the stored experience was already past the
            // threshold. Each pass prints a level-up line.
            while (s.Exp >= s.NextExp && s.Level < 5)
            {
                s.Exp -= s.NextExp;
                s.Level++;
                ConsoleHelper.WriteSuccess(LocManager.Get("skill_up", LocManager.Get("skill_name_" + s.Id), s.Level));
                ConsoleHelper.WriteLine();
            }
            // Writes the changed copy back into the array; without this the next call would start
            // from the old value.
            _skills[idx] = s;
            MarkerManager.Set("sk_lv_" + s.Id, s.Level.ToString());
            // Both markers are saved after every point, not only on level-up.
            MarkerManager.Set("sk_xp_" + s.Id, s.Exp.ToString());
            int maxCount = 0;
            foreach (Skill sk in _skills) if (sk.Level >= 5) maxCount++;
            if (maxCount >= 1) Program.achievements?.Unlock("skill_max1");
            if (maxCount >= 5) Program.achievements?.Unlock("skill_max5");
        }

        public static int GetAffectionBonus(string actionId)
        {
            Load();
            int idx = SkillForAction(actionId);
            // Gives +1 affection once the action's skill reaches Lv4, and 0 below that.
            return _skills[idx].Level >= 4 ? 1 : 0;
        }

        public static void Display()
        {
            Load();
            ConsoleHelper.DrawBox(LocManager.Get("skill_title"), ConsoleColor.Cyan);
            ConsoleHelper.WriteLine();
            for (int i = 0; i < 5; i++)
            {
                Skill s = _skills[i];
                string name = LocManager.Get("skill_name_" + s.Id);
                string desc = LocManager.Get("skill_desc_" + s.Id);
                // Five cells, one filled per level. Min keeps the counts valid if a stored level
                // is above 5.
                string bar = new string('█', Math.Min(s.Level, 5)) + new string('░', 5 - Math.Min(s.Level, 5));
                // A maxed skill shows the max label instead of its experience.
                string expStr = s.Level < 5 ? s.Exp + "/" + s.NextExp : LocManager.Get("skill_max");
                ConsoleHelper.WriteColored("  " + name + "  ", ConsoleColor.White);
                ConsoleHelper.WriteColored(string.Format("[{0}] Lv{1}  ", bar, s.Level), s.Level >= 5 ? ConsoleColor.Green : ConsoleColor.Yellow);
                ConsoleHelper.WriteColoredLine(expStr, ConsoleColor.DarkGray);
                ConsoleHelper.WriteColoredLine("    " + desc, ConsoleColor.DarkGray);
            }
            ConsoleHelper.WriteColoredLine("  " + LocManager.Get("skill_perks"), ConsoleColor.DarkGray);
            // The perk list shows each skill at Lv2 or above with the perk texts for every level
            // from 2 up to its current level.
            for (int i = 0; i < 5; i++)
            {
                Skill s = _skills[i];
                if (s.Level >= 2)
                {
                    string perks = "";
                    for (int lvl = 2; lvl <= s.Level; lvl++)
                        perks += LocManager.Get("perk_" + s.Id + "_" + lvl) + " ";
                    ConsoleHelper.WriteColoredLine("    Lv" + s.Level + ": " + perks.Trim(), ConsoleColor.DarkGray);
                }
            }
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// An unknown id reads as Lv1, so HasPerk with any level above 1 is false for it.
        /// </summary>
        public static int GetLevelById(string skillId)
        {
            Load();
            for (int i = 0; i < 5; i++)
                if (_skills[i].Id == skillId) return _skills[i].Level;
            return 1;
        }

        public static bool HasPerk(string skillId, int requiredLevel)
        {
            return GetLevelById(skillId) >= requiredLevel;
        }
    }

    /// <summary>
    /// Sometimes appends a short entry to the diary file and shows the latest five.
    /// </summary>
    public static class CatDiary
    {
        private const string DiaryFile = Constants.DiaryFile;
        private static Random _rand = new Random();
        /// <summary>
        /// Serialises appends to the diary file within this process.
        /// </summary>
        private static readonly object _writeLock = new object();

        public static void TryWriteDiary()
        {
            // The chance is 10 in 100, or 20 in 100 once the sense skill reaches Lv4.
            int chance = SkillTree.HasPerk("sense", 4) ? 20 : 10;
            if (_rand.Next(0, 100) >= chance) return;

            // A null haogan counts as affection 50, which lands in diary_tier2.
            string entry = GenerateEntry(Program.haogan?.get() ?? 50);
            string timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
            // Each entry ends in a blank line. ReadAll splits on "\n\n", so entry text must not
            // contain an empty line.
            string line = "[" + timestamp + "]\n" + entry + "\n\n";

            lock (_writeLock)
            {
                string path = SaveHelper.GetPath(DiaryFile);
                Directory.CreateDirectory(Constants.DataDir);
                // AppendAllText creates the file on the first entry.
                File.AppendAllText(path, line, Encoding.UTF8);
            }

            ConsoleHelper.WriteColoredLine(LocManager.Get("diary_writing"), ConsoleColor.DarkGray);
        }

        /// <summary>
        /// Returns the entries in file order; a missing file gives an empty array.
        /// </summary>
        public static string[] ReadAll()
        {
            string path = SaveHelper.GetPath(DiaryFile);
            if (!File.Exists(path)) return new string[0];
            return File.ReadAllText(path, Encoding.UTF8).Split(new[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries);
        }

        public static void Display()
        {
            string[] entries = ReadAll();
            if (entries.Length == 0)
            {
                ConsoleHelper.WriteSystem(LocManager.Get("diary_empty"));
                ConsoleHelper.WriteLine();
                return;
            }

            ConsoleHelper.DrawBox("[ " + LocManager.Get("diary_of", Program.name) + " ]", ConsoleColor.Magenta);
            ConsoleHelper.WriteLine();

            // Only the last five entries are shown, while the count line still gives the full
            // total.
            int start = Math.Max(0, entries.Length - 5);
            for (int i = start; i < entries.Length; i++)
            {
                ConsoleHelper.WriteColoredLine(entries[i].Trim(), ConsoleColor.Gray);
                ConsoleHelper.DrawSeparator('-', 36, ConsoleColor.DarkGray);
            }
            ConsoleHelper.WriteColored(LocManager.Get("diary_count", entries.Length), Constants.SystemColor);
            ConsoleHelper.WriteLine();
            // Each view of a non-empty diary adds one to cnt_diary toward diary_20.
            Program.CountAndAchieve("cnt_diary", 20, "diary_20");
        }

        private static string GenerateEntry(int affection)
        {
            string key;
            // The tiers are ≤20, ≤40, ≤60, ≤80, <100, <200, <500 and 500 or more. Example: 150
            // gives diary_tier5.
            if (affection <= 20) key = "diary_tier0";
            else if (affection <= 40) key = "diary_tier1";
            else if (affection <= 60) key = "diary_tier2";
            else if (affection <= 80) key = "diary_tier3";
            else if (affection < 100) key = "diary_tier4";
            else if (affection < 200) key = "diary_tier5";
            else if (affection < 500) key = "diary_tier6";
            else key = "diary_tier7";

            string[] pool = LocManager.GetList(key);
            // Only {0} is replaced, with the master's name. The chosen tier's list must not be
            // empty.
            return pool[_rand.Next(pool.Length)].Replace("{0}", Program.master);
        }
    }
}
