/*
 * Tracks which of thirteen places the player is in, and handles moving between them, place events,
 * item drops and paid activities at each place. Initialize must run first: it builds the location
 * array, a lookup dictionary and per-place interactive events from LocManager strings, and most
 * public methods do nothing useful until then. Travel resolves the typed input through FuzzyMatch
 * and checks the RequiredAffection gate, the current place and stormy weather. It then plays the
 * animation, spends an action, fires events, may drop an item, and records visit counters and
 * achievements in MarkerManager through TrackTravel. Spend looks up the current place in
 * _sceneSpends and applies its costs and rewards. _currentLocation and the shared _rand, with
 * draws mostly taken under _randLock, are the state that ties these methods together.
 */
using System;
using System.Collections.Generic;

namespace 猫娘
{
    public static class MapManager
    {
        /// <summary>
        /// Null until Initialize; most public methods check it before doing anything. Its order
        /// sets the listing order in ShowLocations and the numbering of the ambiguous-match prompt
        /// in FuzzyMatch.
        /// </summary>
        private static Location[] _locations;
        /// <summary>
        /// Keyed by both Id and localized Name with case-insensitive comparison, so GetLocation
        /// accepts either form; if a Name ever equals another entry's key, the later assignment
        /// wins.
        /// </summary>
        private static Dictionary<string, Location> _locDict;
        /// <summary>
        /// Maps a location Id to entries built as "&lt;eventId&gt;|&lt;message&gt;", with each
        /// message formatted with Program.name when Initialize runs.
        /// </summary>
        private static Dictionary<string, string[]> _interactiveEvents;

        /// <summary>
        /// Holds a location Id, never a display name; Initialize does not touch it, so rebuilding
        /// the tables keeps the current place.
        /// </summary>
        private static string _currentLocation = "home";
        /// <summary>
        /// One generator shared by all random draws in this class; each draw is taken inside
        /// _randLock.
        /// </summary>
        private static Random _rand = new Random();
        private static readonly object _randLock = new object();

        // Per-location drop tables
        private static readonly int[] GenericDropTable = { 0,0,0,1,1, 3,4 };
        /// <summary>
        /// Entries are item ids picked by a uniform index, so a repeated id acts as a weight. For
        /// example, LibraryDropTable has seven entries and lists 22 twice, so 22 comes up with
        /// probability 2/7. GenericDropTable is only the fallback for a Location whose DropTable is
        /// null.
        /// </summary>
        private static readonly int[] LibraryDropTable = {22,22,24,29,29, 0,4 };
        private static readonly int[] ParkDropTable    = {0,0,3,3,4,7,8,22};
        private static readonly int[] StreetDropTable  = {0,1,1,2,4,5,6,21};
        private static readonly int[] CafeDropTable    = {0,1,5,5,6,6,8,21};
        private static readonly int[] BeachDropTable   = {0,2,2,5,7,12,13,20};
        private static readonly int[] AmuseDropTable   = {0,3,3,6,7,7,15,24};
        private static readonly int[] MtnDropTable     = {0,2,9,10,11,14,16,23,24};
        private static readonly int[] HotspringDropTable = {0,5,6,9,10,10,11,18,20,24};
        private static readonly int[] ForestDropTable = {0,0,3,4,7,9,26,28};
        private static readonly int[] SnowDropTable   = {0,2,6,10,13,23,27,29};
        private static readonly int[] CastleDropTable = {0,3,6,11,17,24,29,30};
        private static readonly int[] NightDropTable  = {0,1,5,8,12,15,21,26};

        // ── Consume-in-scene: scene → cost
        // Format: scene, coins, affection, energy, hunger, snapshot?, random item?, (blessing?, label key)
        private static readonly (string Scene, int Coins, int Aff, int Energy, int Hunger, bool Snapshot, bool Item, (bool Bless, string Key) Extra)[] _sceneSpends = {
            ("home",        20, 3, 0,  30, false, false, (false, "spend_home")),
            ("park",         5, 1, 0,   0, false, false, (false, "spend_park")),
            ("street",      15, 3, 0,  20, false, false, (false, "spend_street")),
            ("cafe",        20, 4, 0,   0, false, false, (false, "spend_cafe")),
            ("beach",       10, 2, 0,   0, false, false, (false, "spend_beach")),
            ("amusement",   30, 5, 0,   0, true,  false, (false, "spend_amusement")),
            ("mountain",    25, 0, 0,   0, false, false, (true,  "spend_mountain")),
            ("hotspring",   15, 0,30,   0, false, false, (false, "spend_hotspring")),
            ("library",     10, 1, 0,   0, false, false, (false, "spend_library")),
            ("forest",      20, 3, 0,   0, false, true,  (false, "spend_forest")),
            ("snowmountain",15, 0,30,  15, false, false, (false, "spend_snowmountain")),
            ("castle",      50, 8, 0,   0, true,  false, (false, "spend_castle")),
            ("nightmarket", 10, 0, 0,   0, false, true,  (false, "spend_nightmarket")),
        };

        /// <summary>
        /// Returns the Id (such as "home"); use CurrentLocationName for display text.
        /// </summary>
        public static string CurrentLocation => _currentLocation;
        public static string CurrentLocationName
        {
            // Falls back to the localized home name when the lookup fails, which includes any call
            // made before Initialize.
            get { var loc = GetLocation(_currentLocation); return loc == null ? LocManager.Get("loc_home_name") : loc.Name; }
        }

        /// <summary>
        /// Builds all three lookup structures from LocManager at call time, so names, descriptions
        /// and event texts stay in the language active then until Initialize is called again.
        /// Calling it again replaces the collections outright.
        /// </summary>
        public static void Initialize()
        {
            string[] homeEv = LocManager.GetList("loc_home_events");
            string[] parkEv = LocManager.GetList("loc_park_events");
            string[] streetEv = LocManager.GetList("loc_street_events");
            string[] cafeEv = LocManager.GetList("loc_cafe_events");
            string[] beachEv = LocManager.GetList("loc_beach_events");
            string[] amuseEv = LocManager.GetList("loc_amuse_events");
            string[] mtnEv = LocManager.GetList("loc_mtn_events");
            string[] springEv = LocManager.GetList("loc_hotspring_events");
            // Entries are not sorted by RequiredAffection (library at 60 follows hotspring at 80),
            // and ShowLocations prints them in this order.
            _locations = new Location[]
            {
                new Location { Id = "home", Name = LocManager.Get("loc_home_name"), Description = LocManager.Get("loc_home_desc"), RequiredAffection = 0, Emoji = "[家]",
                    Events = homeEv, DropTable = null },
                new Location { Id = "park", Name = LocManager.Get("loc_park_name"), Description = LocManager.Get("loc_park_desc"), RequiredAffection = 0, Emoji = "[园]",
                    Events = parkEv, DropTable = ParkDropTable },
                new Location { Id = "street", Name = LocManager.Get("loc_street_name"), Description = LocManager.Get("loc_street_desc"), RequiredAffection = 10, Emoji = "[街]",
                    Events = streetEv, DropTable = StreetDropTable },
                new Location { Id = "cafe", Name = LocManager.Get("loc_cafe_name"), Description = LocManager.Get("loc_cafe_desc"), RequiredAffection = 20, Emoji = "[啡]",
                    Events = cafeEv, DropTable = CafeDropTable },
                new Location { Id = "beach", Name = LocManager.Get("loc_beach_name"), Description = LocManager.Get("loc_beach_desc"), RequiredAffection = 30, Emoji = "[海]",
                    Events = beachEv, DropTable = BeachDropTable },
                new Location { Id = "amusement", Name = LocManager.Get("loc_amuse_name"), Description = LocManager.Get("loc_amuse_desc"), RequiredAffection = 50, Emoji = "[乐]",
                    Events = amuseEv, DropTable = AmuseDropTable },
                new Location { Id = "mountain", Name = LocManager.Get("loc_mtn_name"), Description = LocManager.Get("loc_mtn_desc"), RequiredAffection = 70, Emoji = "[山]",
                    Events = mtnEv, DropTable = MtnDropTable },
                new Location { Id = "hotspring", Name = LocManager.Get("loc_hotspring_name"), Description = LocManager.Get("loc_hotspring_desc"), RequiredAffection = 80, Emoji = "[泉]",
                    Events = springEv, DropTable = HotspringDropTable },
                new Location { Id = "library", Name = LocManager.Get("loc_library_name"), Description = LocManager.Get("loc_library_desc"), RequiredAffection = 60, Emoji = "[馆]",
                    Events = LocManager.GetList("loc_library_events"), DropTable = LibraryDropTable },
                new Location { Id = "forest", Name = LocManager.Get("loc_forest_name"), Description = LocManager.Get("loc_forest_desc"), RequiredAffection = 40, Emoji = "[林]",
                    Events = LocManager.GetList("loc_forest_events"), DropTable = ForestDropTable },
                new Location { Id = "snowmountain", Name = LocManager.Get("loc_snow_name"), Description = LocManager.Get("loc_snow_desc"), RequiredAffection = 90, Emoji = "[雪]",
                    Events = LocManager.GetList("loc_snow_events"), DropTable = SnowDropTable },
                new Location { Id = "castle", Name = LocManager.Get("loc_castle_name"), Description = LocManager.Get("loc_castle_desc"), RequiredAffection = 150, Emoji = "[堡]",
                    Events = LocManager.GetList("loc_castle_events"), DropTable = CastleDropTable },
                new Location { Id = "nightmarket", Name = LocManager.Get("loc_night_name"), Description = LocManager.Get("loc_night_desc"), RequiredAffection = 100, Emoji = "[夜]",
                    Events = LocManager.GetList("loc_night_events"), DropTable = NightDropTable },
            };
            _locDict = new Dictionary<string, Location>(StringComparer.OrdinalIgnoreCase);
            // Indexer assignment rather than Add, so a Name that collides with an existing key
            // overwrites it instead of throwing.
            foreach (var l in _locations) { _locDict[l.Id] = l; _locDict[l.Name] = l; }

            // Home, forest, snowmountain, castle and nightmarket get one option each; the other
            // listed places get two. TriggerLocationEvent queues whichever string
            // PickLocationInteractiveEvent returns.
            _interactiveEvents = new Dictionary<string, string[]>
            {
                ["park"]       = new[]{ "park_butterfly|"    + LocManager.Get("event_park_butterfly_msg", Program.name),
                                     "park_cat|"          + LocManager.Get("event_park_cat_msg",      Program.name) },
                ["street"]     = new[]{ "street_food|"       + LocManager.Get("event_street_food_msg",   Program.name),
                                     "street_shop|"       + LocManager.Get("event_street_shop_msg",   Program.name) },
                ["cafe"]       = new[]{ "cafe_other|"        + LocManager.Get("event_cafe_other_msg",    Program.name),
                                     "cafe_menu|"         + LocManager.Get("event_cafe_menu_msg",     Program.name) },
                ["beach"]      = new[]{ "beach_shell|"       + LocManager.Get("event_beach_shell_msg",   Program.name),
                                     "beach_swim|"        + LocManager.Get("event_beach_swim_msg",    Program.name) },
                ["amusement"]  = new[]{ "amusement_food|"    + LocManager.Get("event_amuse_food_msg",    Program.name),
                                     "amusement_photo|"   + LocManager.Get("event_amuse_photo_msg",   Program.name) },
                ["mountain"]   = new[]{ "mountain_echo|"     + LocManager.Get("event_mtn_echo_msg",     Program.name),
                                     "mountain_stone|"    + LocManager.Get("event_mtn_stone_msg",    Program.name) },
                ["hotspring"]  = new[]{ "hotspring_steam|"   + LocManager.Get("event_hotspring_steam_msg", Program.name),
                                     "hotspring_egg|"     + LocManager.Get("event_hotspring_egg_msg", Program.name) },
                ["home"]       = new[]{ "home_window|"       + LocManager.Get("event_home_window_msg",  Program.name) },
                ["forest"]     = new[]{ "forest_firefly|"    + LocManager.Get("event_forest_firefly_msg", Program.name) },
                ["snowmountain"]= new[]{ "snow_snowman|"     + LocManager.Get("event_snow_snowman_msg",  Program.name) },
                ["castle"]     = new[]{ "castle_ball|"       + LocManager.Get("event_castle_ball_msg",   Program.name) },
                ["nightmarket"]= new[]{ "night_lantern|"     + LocManager.Get("event_night_lantern_msg", Program.name) },
            };
        }

        /// <summary>
        /// Returns null before Initialize or when nothing matches; a null id makes
        /// Dictionary.TryGetValue throw ArgumentNullException.
        /// </summary>
        public static Location GetLocation(string id)
        {
            if (_locDict == null) return null;
            _locDict.TryGetValue(id, out var loc);
            return loc;
        }

        /// <summary>
        /// Tries an exact key first (Id or Name, any case), then substring matches: Name against
        /// the raw input and Id against the lower-cased input. For example, "mount" matches both
        /// the "mountain" and "snowmountain" Ids, so the player is asked to pick by number. Returns
        /// null when nothing matches or the pick is cancelled.
        /// </summary>
        private static Location FuzzyMatch(string input)
        {
            // _locDict is built in the same Initialize call, so checking _locations also covers
            // the dictionary lookup below.
            if (_locations == null) return null;
            string lower = input.ToLowerInvariant();
            if (_locDict.TryGetValue(input, out var exact)) return exact;
            var matches = new List<Location>();
            // string.Contains(string) compares ordinally, so the Name test is case-sensitive while
            // the Id test relies on the lower-casing above.
            foreach (var loc in _locations) { if (loc.Name.Contains(input) || loc.Id.Contains(lower)) matches.Add(loc); }
            if (matches.Count == 0) return null;
            if (matches.Count == 1) return matches[0];
            ConsoleHelper.WriteSystem(LocManager.Get("map_ambiguous")); ConsoleHelper.WriteLine();
            for (int i = 0; i < matches.Count; i++) { ConsoleHelper.WriteColoredLine($"  [{i + 1}] {matches[i].Emoji} {matches[i].Name}", ConsoleColor.Yellow); }
            ConsoleHelper.WriteColored(LocManager.Get("map_ambiguous_pick"), ConsoleColor.Yellow);
            // A null line from Ui.ReadLine stays null through ?., fails int.TryParse and falls
            // through to the cancel message.
            string pick = Ui.ReadLine()?.Trim();
            // The prompt numbers from 1, so a valid pick of 2 returns matches[1].
            if (int.TryParse(pick, out int idx) && idx >= 1 && idx <= matches.Count) return matches[idx - 1];
            ConsoleHelper.WriteSystem(LocManager.Get("map_ambiguous_cancel")); ConsoleHelper.WriteLine();
            return null;
        }

        /// <summary>
        /// Compares the current Program.haogan.get() value with each RequiredAffection on every
        /// call. A locked entry shows only its threshold and hides its name. The star marks
        /// _currentLocation whether or not it is unlocked.
        /// </summary>
        public static void ShowLocations()
        {
            if (_locations == null) { ConsoleHelper.WriteError(LocManager.Get("map_no_init")); return; }
            ConsoleHelper.DrawBox(LocManager.Get("map_title"), ConsoleColor.Cyan);
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColored(LocManager.Get("map_current", CurrentLocationName), ConsoleColor.Yellow); ConsoleHelper.WriteLine();
            ConsoleHelper.WriteLine();
            int affection = Program.haogan.get();
            foreach (var loc in _locations)
            {
                bool unlocked = affection >= loc.RequiredAffection;
                string marker = loc.Id == _currentLocation ? " ★" : "  ";
                // Visit counts come from the visit_count_<Id> markers written by TrackTravel; the
                // bracket is omitted while the count is 0.
                if (unlocked) { ConsoleHelper.WriteColored(marker + loc.Emoji + " " + loc.Name, ConsoleColor.White); int visits = MarkerManager.GetInt("visit_count_" + loc.Id, 0); ConsoleHelper.WriteColoredLine((visits > 0 ? "  [" + LocManager.Get("map_visits", visits) + "]" : "") + " — " + loc.Description, Constants.SystemColor); }
                else { ConsoleHelper.WriteColoredLine(marker + LocManager.Get("map_locked", loc.RequiredAffection), ConsoleColor.DarkGray); }
            }
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteSystem(LocManager.Get("map_hint")); ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// Draws one id uniformly from the location's table, or from GenericDropTable when
        /// DropTable is null. The Sport 2 perk and a winter snow-mountain visit can each add one
        /// more draw from the same table. The message names only the first id. Nothing is granted
        /// or printed when Program.item is null.
        /// </summary>
        private static void DropLocationItem(Location loc)
        {
            int[] table = loc.DropTable ?? GenericDropTable;
            int id;
            lock (_randLock) { id = table[_rand.Next(table.Length)]; }
            if (Program.item != null)
            {
                Program.item.getitem(id, 1);
                // Sport 2: bonus second drop
                if (SkillTree.HasPerk("sport", 2)) { lock (_randLock) { Program.item.getitem(table[_rand.Next(table.Length)], 1); } }
                // Winter: snow mountain bonus drop
                if (loc.Id == "snowmountain" && SeasonSystem.CurrentSeason == SeasonSystem.Season.Winter)
                { lock (_randLock) { Program.item.getitem(table[_rand.Next(table.Length)], 1); } }
                // Quantities are saved once, after every bonus drop has been added.
                Program.item.saveitemquantity();
                string itemName = LocManager.Get("item_name_" + id);
                ConsoleHelper.WriteSystem(LocManager.Get("map_found_item", itemName)); ConsoleHelper.WriteLine();
            }
        }

        /// <summary>
        /// Returns true only when the player actually moves. The checks run in order: not
        /// initialized, empty input, no match, the haogan value below RequiredAffection, already
        /// there (which still fires a location event), and stormy weather, which blocks every
        /// destination except home. Each failure prints a message and leaves _currentLocation
        /// unchanged.
        /// </summary>
        public static bool Travel(string locationName)
        {
            ConsoleHelper.DebugLog("出行: " + locationName);
            if (_locations == null) { ConsoleHelper.WriteError(LocManager.Get("map_no_init")); return false; }
            if (string.IsNullOrEmpty(locationName)) { ConsoleHelper.WriteCat(LocManager.Get("map_unknown")); ConsoleHelper.WriteLine(); return false; }
            var target = FuzzyMatch(locationName);
            if (target == null) { ConsoleHelper.WriteCat(LocManager.Get("map_unknown")); ConsoleHelper.WriteLine(); return false; }
            if (Program.haogan.get() < target.RequiredAffection) { ConsoleHelper.WriteCat(LocManager.Get("map_need_affection", target.RequiredAffection)); ConsoleHelper.WriteLine(); return false; }
            if (target.Id == _currentLocation) { ConsoleHelper.WriteCat(LocManager.Get("map_already_there")); ConsoleHelper.WriteLine(); TriggerLocationEvent(); return false; }
            // The refusal text is only the first '|'-separated segment of the weather_talk_stormy
            // string.
            if (target.Id != "home" && SeasonSystem.DailyWeather == "stormy")
            { ConsoleHelper.WriteCat(LocManager.Get("weather_talk_stormy").Split('|')[0]); ConsoleHelper.WriteLine(); return false; }

            // Travel animation
            PlayTravelAnimation(target);
            // Set before the events below so that TriggerLocationEvent reads the new place rather
            // than the one just left.
            _currentLocation = target.Id;
            // Sport 5: hiking energy bonus
            if (SkillTree.HasPerk("sport", 5) && target.Id != "home") Program.days.RestoreAction(1);
            Program.days.change_action(1); Program.days.save();
            ConsoleHelper.WriteLine();
            // Sense 2: random event chance
            if (SkillTree.HasPerk("sense", 2) && _rand.Next(100) < 10) TriggerLocationEvent();
            TriggerLocationEvent();

            // ── Item drop at destination (30% chance, not home) ──
            if (target.Id != "home")
            {
                int drop;
                // A roll of 0–99 below 30 gives a 30% drop chance; home is excluded by the
                // surrounding check.
                lock (_randLock) { drop = _rand.Next(100); }
                if (drop < 30) { ConsoleHelper.Sleep(400); DropLocationItem(target); }
            }
            // Visit markers and achievements are updated only after the events and drop, and only
            // on a successful move.
            TrackTravel(target.Id);
            MemorySystem.RecordTravel(target.Id);
            return true;
        }

        /// <summary>
        /// Adds about 1.5 seconds of pauses (500, 600 and 400 ms). Beach, mountain, hotspring and
        /// amusement print an extra transport line, and hotspring and amusement share the train
        /// text. Home shows "..." instead of the walking text.
        /// </summary>
        private static void PlayTravelAnimation(Location target)
        {
            ConsoleHelper.WriteSystem(LocManager.Get("map_depart")); ConsoleHelper.WriteLine(); ConsoleHelper.Sleep(500);
            ConsoleHelper.WriteSystem("..." + (target.Id != "home" ? LocManager.Get("loc_travel_walk") : "..."));
            if (target.Id == "beach") ConsoleHelper.WriteSystem(LocManager.Get("loc_travel_car"));
            if (target.Id == "mountain") ConsoleHelper.WriteSystem(LocManager.Get("loc_travel_hike"));
            if (target.Id == "hotspring") ConsoleHelper.WriteSystem(LocManager.Get("loc_travel_train"));
            if (target.Id == "amusement") ConsoleHelper.WriteSystem(LocManager.Get("loc_travel_train"));
            ConsoleHelper.Sleep(600); ConsoleHelper.WriteLine();
            ConsoleHelper.WriteSuccess(LocManager.Get("map_arrive", target.Name)); ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine("  " + target.Description, Constants.SystemColor); ConsoleHelper.WriteLine();
            ConsoleHelper.Sleep(400);
            ConsoleHelper.WriteCat(LocManager.Get("map_joy", target.Name, target.Id != "home" ? LocManager.Get("map_joy_out") : LocManager.Get("map_joy_home")));
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// Called from Travel and from GoHome with "home", so the cnt_travel total counts trips
        /// home too. Once a threshold is passed, Unlock is called again on every later trip.
        /// </summary>
        private static void TrackTravel(string locationId)
        {
            PhotoAlbum.Snap("first_travel");
            // Written before the checks below read it, so the current trip counts: a third park
            // visit stores 3 and can complete the all-places-three-times check.
            int visits = MarkerManager.GetInt("visit_count_" + locationId, 0) + 1;
            MarkerManager.Set("visit_count_" + locationId, visits.ToString());
            CheckTravelAllAchievement(locationId);
            CheckAllVisited3Times();
            CheckNewPlaceAchievements(locationId);

            int total = MarkerManager.GetInt("cnt_travel", 0) + 1;
            MarkerManager.Set("cnt_travel", total.ToString());
            if (total >= 20) Program.achievements?.Unlock("travel_20");
            if (total >= 50) Program.achievements?.Unlock("travel_50");
            if (total >= 50) Program.achievements?.Unlock("sport_travel_50");
            if (locationId == "library") Program.achievements?.Unlock("visit_library");

            TaskManager.OnAction("travel");
        }

        /// <summary>
        /// Marks the current place as visited before scanning, so the arriving trip counts. All
        /// thirteen visited_ flags must exist, and home's flag is only set by a Travel to home or
        /// by GoHome.
        /// </summary>
        private static void CheckTravelAllAchievement(string locationId)
        {
            string visitedKey = "visited_" + locationId;
            MarkerManager.Set(visitedKey, "1");
            if (_locations == null) return;
            bool allVisited = true;
            foreach (var loc in _locations) { if (!MarkerManager.Has("visited_" + loc.Id)) { allVisited = false; break; } }
            if (allVisited) { Program.achievements?.Unlock("travel_all"); PhotoAlbum.Snap("all_places"); }
        }

        private static void CheckAllVisited3Times()
        {
            if (_locations == null) return;
            // Returns on the first location below 3 visits, so the achievement needs every entry
            // in _locations, home included, at 3 or more.
            foreach (var loc in _locations)
            { if (MarkerManager.GetInt("visit_count_" + loc.Id, 0) < 3) return; }
            Program.achievements?.Unlock("travel_allx3");
        }

        /// <summary>
        /// Runs only when the arrival is one of the four listed places. It reuses the visited_
        /// flags and visit counts that TrackTravel has already updated for this trip.
        /// </summary>
        private static void CheckNewPlaceAchievements(string locationId)
        {
            string[] newPlaces = { "forest", "snowmountain", "castle", "nightmarket" };
            if (Array.IndexOf(newPlaces, locationId) < 0) return;
            Program.achievements?.Unlock("new_place_first");
            bool allVisited = true;
            foreach (string np in newPlaces) { if (!MarkerManager.Has("visited_" + np)) allVisited = false; }
            if (allVisited) Program.achievements?.Unlock("new_places_all");
            bool allX3 = true;
            foreach (string np in newPlaces) { if (MarkerManager.GetInt("visit_count_" + np, 0) < 3) allX3 = false; }
            if (allX3) Program.achievements?.Unlock("new_places_allx3");
        }

        /// <summary>
        /// Returns silently if the place has no flavor events, even when interactive events exist
        /// for it. On a roll below 40, with no event already pending, it queues an interactive
        /// event and prints nothing. Otherwise it prints a random flavor line and gives a 15%
        /// chance of +1 through Program.haogan.change. For example, a roll of 25 with nothing
        /// pending queues an event, while a roll of 55 prints a line.
        /// </summary>
        public static void TriggerLocationEvent()
        {
            var loc = GetLocation(_currentLocation);
            if (loc == null || loc.Events == null || loc.Events.Length == 0) return;

            int roll;
            lock (_randLock) { roll = _rand.Next(100); }
            // The pending slot is read and written through haogan rather than the Program.haogan
            // instance used for the bonus below.
            if (roll < 40 && string.IsNullOrEmpty(haogan.PendingEvent))
            {
                string ev = PickLocationInteractiveEvent(_currentLocation);
                // If no interactive option exists for the place, control falls through to the
                // flavor message instead of returning.
                if (!string.IsNullOrEmpty(ev)) { haogan.PendingEvent = ev; return; }
            }

            ConsoleHelper.Sleep(400);
            string msg;
            lock (_randLock) { msg = loc.Events[_rand.Next(loc.Events.Length)]; }
            ConsoleHelper.WriteSystem("  [" + loc.Name + "] " + msg); ConsoleHelper.WriteLine();

            int bonus;
            lock (_randLock) { bonus = _rand.Next(100); }
            if (bonus < 15) { ConsoleHelper.Sleep(300); Program.haogan.change(1, true); Program.haogan.save(); }
        }

        /// <summary>
        /// Picks uniformly among the place's options; returns null for an unknown Id or before
        /// Initialize.
        /// </summary>
        private static string PickLocationInteractiveEvent(string locationId)
        {
            if (_interactiveEvents != null && _interactiveEvents.TryGetValue(locationId, out var opts) && opts.Length > 0)
            {
                int i;
                lock (_randLock) { i = _rand.Next(opts.Length); }
                return opts[i];
            }
            return null;
        }

        /// <summary>
        /// Unlike Travel, GoHome checks neither weather nor affection and plays no animation or
        /// drop. It still spends one action, fires an event and calls TrackTravel, but it does not
        /// call MemorySystem.RecordTravel.
        /// </summary>
        public static void GoHome()
        {
            if (_currentLocation == "home") { ConsoleHelper.WriteCat(LocManager.Get("map_already_there")); ConsoleHelper.WriteLine(); TriggerLocationEvent(); return; }
            _currentLocation = "home";
            ConsoleHelper.WriteSystem(LocManager.Get("map_go_home")); ConsoleHelper.WriteLine(); ConsoleHelper.Sleep(300);
            ConsoleHelper.WriteCat(LocManager.Get("map_home_msg")); ConsoleHelper.WriteLine();
            Program.days.change_action(1); Program.days.save();
            TriggerLocationEvent();
            TrackTravel("home");
        }

        /// <summary>
        /// Finds the first _sceneSpends entry whose Scene equals the current Id; the table has one
        /// entry per location Id.
        /// </summary>
        public static void Spend()
        {
            ConsoleHelper.DebugLog("场景消费");
            foreach (var s in _sceneSpends)
            { if (s.Scene == _currentLocation) { DoSpend(s); return; } }
            ConsoleHelper.WriteCat(LocManager.Get("spend_none")); ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// Checks coins and then available actions, and returns before changing anything if either
        /// check fails. Otherwise it deducts the coins and one action, then applies the rewards.
        /// Energy and hunger markers default to 100 and are capped at 100: a hotspring spend on
        /// stored energy 85 gives min(100, 115) = 100, and a home spend on hunger 50 gives 80.
        /// </summary>
        private static void DoSpend((string Scene, int Coins, int Aff, int Energy, int Hunger, bool Snapshot, bool Item, (bool Bless, string Key) Extra) s)
        {
            if (ShopManager.GetCoins() < s.Coins)
            { ConsoleHelper.WriteCat(LocManager.Get("shop_no_coin")); ConsoleHelper.WriteLine(); return; }
            if ((Program.days?.get_available_action() ?? 0) <= 0)
            { ConsoleHelper.WriteCat(LocManager.Get("career_no_action")); ConsoleHelper.WriteLine(); return; }

            // GetCoins is read again here rather than reusing the earlier value; the deduction
            // uses the value current at this point.
            ShopManager.SetCoins(ShopManager.GetCoins() - s.Coins);
            Program.days.change_action(1); Program.days.save();
            ConsoleHelper.WriteSuccess(LocManager.Get("spend_do", LocManager.Get(s.Extra.Key), s.Coins)); ConsoleHelper.WriteLine();

            if (s.Aff > 0) { Program.haogan.change(s.Aff, true); Program.haogan.save(); }
            if (s.Energy > 0) { int e = MarkerManager.GetInt("need_energy", 100); MarkerManager.Set("need_energy", Math.Min(100, e + s.Energy).ToString()); }
            if (s.Hunger > 0) { int h = MarkerManager.GetInt("need_hunger", 100); MarkerManager.Set("need_hunger", Math.Min(100, h + s.Hunger).ToString()); }
            // The Snapshot flag only controls a photo snapshot keyed "spend_<scene>". Only amusement
            // and castle set it.
            if (s.Snapshot) PhotoAlbum.Snap("spend_" + s.Scene);
            if (s.Item) Program.item?.randomgetitem(1);
            if (s.Extra.Bless) DoBlessing();

            // The per-scene counters written here are what CheckAllSpent scans; spend_first is
            // unlocked on every call and spend_10 from the tenth spend on.
            int cnt = MarkerManager.GetInt("cnt_scene_spend", 0) + 1; MarkerManager.Set("cnt_scene_spend", cnt.ToString());
            MarkerManager.Set("spend_" + s.Scene + "_count", (MarkerManager.GetInt("spend_" + s.Scene + "_count", 0) + 1).ToString());
            Program.achievements?.Unlock("spend_first");
            if (cnt >= 10) Program.achievements?.Unlock("spend_10");
            CheckAllSpent();
        }

        /// <summary>
        /// Only the mountain entry sets Bless. A roll of 0–29 gives +5 through Program.haogan
        /// (30%), 30–59 gives 10 coins (30%), and 60–99 gives one random item (40%).
        /// </summary>
        private static void DoBlessing()
        {
            int roll; lock (_randLock) { roll = _rand.Next(100); }
            if (roll < 30) { Program.haogan.change(5, true); Program.haogan.save(); ConsoleHelper.WriteColoredLine("  " + LocManager.Get("spend_bless_aff"), ConsoleColor.Cyan); }
            else if (roll < 60) { ShopManager.AddCoins(10); ConsoleHelper.WriteColoredLine("  " + LocManager.Get("spend_bless_coin"), ConsoleColor.Cyan); }
            else { Program.item?.randomgetitem(1); ConsoleHelper.WriteColoredLine("  " + LocManager.Get("spend_bless_item"), ConsoleColor.Cyan); }
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// Needs a spend_&lt;scene&gt;_count of at least 1 for every entry in _sceneSpends before
        /// spend_all is unlocked.
        /// </summary>
        private static void CheckAllSpent()
        {
            foreach (var s in _sceneSpends)
            { if (MarkerManager.GetInt("spend_" + s.Scene + "_count", 0) < 1) return; }
            Program.achievements?.Unlock("spend_all");
        }

        /// <summary>
        /// Moves the player home without spending an action, printing anything, firing events or
        /// updating visit markers.
        /// </summary>
        public static void ResetToHome()
        {
            _currentLocation = "home";
        }
    }
}
