/*
 * Declares every configuration entry of the mod and binds them into the BepInEx config file under
 * numbered sections. Bind must run once before any entry is read, since the fields stay null until
 * then. Most entries go through Rule, which flags them admin-only and ends their description with
 * a note that the server syncs them. The display entries are bound directly, so each player keeps
 * their own values. Per-biome and per-creature entries sit in dictionaries keyed by biome or
 * creature name, and a counter rises with every changed setting.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;

namespace RaldaDor
{
    static class Settings
    {
        public static ConfigEntry<bool> TameMore, CommandAll, Breeding, NoYoungWhileFollowing;
        public static ConfigEntry<float> TamingTime, FedTime, GrowTime;
        public static ConfigEntry<bool> TameNearPlayer;
        public static ConfigEntry<float> TameNearRange;
        public static ConfigEntry<bool> FightOwnKind;
        public static ConfigEntry<bool> Levels;
        public static ConfigEntry<int> MaxTameStars;
        public static ConfigEntry<float> Experience, FollowerShare;
        public static ConfigEntry<bool> HealOnLevelUp;
        public static ConfigEntry<int> OffspringStars;
        public static ConfigEntry<float> HealthPerStar, DamagePerStar, SizePerStar, MaxSize, LootPerStar;
        public static ConfigEntry<bool> WildStars;
        public static ConfigEntry<float> WildStarChance;

        // The sections' header names.
        const string TamingSection = "1 - Taming";
        const string LevelSection = "2 - Tame levels";
        const string StarsSection = "3 - Stars above two";
        const string WildSection = "4 - Wild stars";
        const string KnockoutSection = "5 - Knocked out";
        /// <summary>
        /// The sections with public names are those other code can match by name; Plugin hands the
        /// section of each changed setting to Spawns.Refresh.
        /// </summary>
        public const string CreatureSectionName = "6 - Tameable creatures";
        const string CreatureSection = CreatureSectionName;
        const string DisplaySection = "7 - Display";
        const string FollowSection = "8 - Following";
        public const string GameFoodSectionName = "9 - Game tames food";
        const string GameFoodSection = GameFoodSectionName;
        public const string MonstersSectionName = "10 - More monsters";
        const string MonstersSection = MonstersSectionName;

        /// <summary>
        /// Filled by Bind with one entry for each biome in its table; a biome missing from that
        /// table has no key, and reading it through the indexer would throw.
        /// </summary>
        public static readonly Dictionary<Heightmap.Biome, ConfigEntry<int>> BiomeStars = new Dictionary<Heightmap.Biome, ConfigEntry<int>>();
        /// <summary>
        /// Food is keyed by the names in Creatures.All and GameFood by those in
        /// Creatures.GameTames; each value is a comma-separated list of item prefab names.
        /// </summary>
        public static readonly Dictionary<string, ConfigEntry<string>> Food = new Dictionary<string, ConfigEntry<string>>();
        public static readonly Dictionary<string, ConfigEntry<string>> GameFood = new Dictionary<string, ConfigEntry<string>>();

        // How many creatures the open world spawns, its factor times the game's own. Its own factor
        // per biome beats it, 0 takes it; raids, camps and dungeons keep their number.
        public static ConfigEntry<float> Monsters;
        /// <summary>
        /// Read by Mornings before each non-event spawn list update; off, Mornings notes nothing
        /// and the game's stored spawn times are left alone.
        /// </summary>
        public static ConfigEntry<bool> KeepWaiting;

        public static ConfigEntry<float> CatchUpDistance;
        public static ConfigEntry<float> ExtraFollowDistance;
        public static ConfigEntry<bool> CatchUp, ComeBack;
        public static readonly Dictionary<Heightmap.Biome, ConfigEntry<float>> BiomeMonsters = new Dictionary<Heightmap.Biome, ConfigEntry<float>>();
        public static ConfigEntry<string> OtherCreatures;

        public static ConfigEntry<bool> Knockout;
        public static ConfigEntry<float> RecoveryTime, RecoveryHealth;
        /// <summary>
        /// These display entries are per player: Bind gives them no admin flag and no sync note.
        /// </summary>
        public static ConfigEntry<bool> StarNumber, HealthHud;
        public static ConfigEntry<int> HealthHudSize;
        public static ConfigEntry<bool> LevelInHover;

        // Counts the changes to any setting, so code that follows a setting mid-run can notice a
        // change with one comparison.
        public static int Version { get; private set; }

        public static void Bind(ConfigFile file)
        {
            // Subscribed before any entry is bound. Each call of Bind adds one more handler, so
            // the counter depends on Bind running exactly once.
            file.SettingChanged += (_, _) => Version++;

            TameMore = Rule(file, TamingSection, "Tame more creatures", true,
                "Make the creatures in \"" + CreatureSection + "\" tameable. Off, only "
                    + "the creatures the game tames itself can be tamed.");
            // The range is enforced by BepInEx. At 0.5, a creature the game tames in 30 minutes
            // takes 15.
            TamingTime = Rule(file, TamingSection, "Taming time", 1f,
                "How long taming takes, times the time each creature needs. 0.5 is half "
                    + "as long. Counts for the game's own tames too.", new AcceptableValueRange<float>(0.05f, 10f));
            // The range covers 0.1 times the game's 10 minutes, which is 1 minute, up to 20 times,
            // which is 200 minutes.
            FedTime = Rule(file, TamingSection, "Fed time", 1f,
                "How long a tame stays fed after eating, times the game's own 10 minutes. "
                    + "A creature still being tamed stays fed at least 10 minutes, or "
                    + "taming would get slower.",
                new AcceptableValueRange<float>(0.1f, 20f));
            CommandAll = Rule(file, TamingSection, "Command every tame", true,
                "Every tame follows you or stays when you use it, not only wolves.");
            Breeding = Rule(file, TamingSection, "Breeding", true,
                "Creatures tamed through this mod that breed have young, born tame, when "
                    + "two fed ones stand together.");
            // At 0.5, the piglet named in the description grows up in 25 minutes instead of 50.
            GrowTime = Rule(file, TamingSection, "Growing up time", 1f,
                "How long young take to grow up, times the game's own time for each (a piglet "
                    + "50 minutes). 0.5 is half as long. Young already born count from their birth.",
                new AcceptableValueRange<float>(0.05f, 5f));
            NoYoungWhileFollowing = Rule(file, TamingSection, "No young while following", true,
                "A tame that follows a player does not breed. One already expecting "
                    + "still has its young.");
            TameNearPlayer = Rule(file, TamingSection, "Tame only near a player", true,
                "Taming only goes on while a player is near the creature. Off, as in the game: "
                    + "a fed wild creature tames on its own wherever it is, for example after "
                    + "eating loot left on the ground.");
            // By the description, a creature that sees a player is alerted and does not tame, so
            // the counted distance reaches just beyond its sight.
            TameNearRange = Rule(file, TamingSection, "Player distance for taming", 30f,
                "How near a player must be for taming to go on, in metres. Just beyond a creature's "
                    + "sight counts as near too, since a creature that sees a player is alerted and "
                    + "does not tame.",
                new AcceptableValueRange<float>(5f, 100f));
            FightOwnKind = Rule(file, TamingSection, "Tames fight their own kind", true,
                "A tame fights wild creatures of its own kind, except one that is fed and being "
                    + "tamed. Off, a tame wolf and a wild wolf leave each other alone, as in the game.");

            Levels = Rule(file, LevelSection, "Enabled", true,
                "Tames gain experience from what they kill and earn stars with it, "
                    + "up to the stars below.");
            // The lowest allowed value is 2, the game's own limit, so this setting can never take
            // away stars the game already gives.
            MaxTameStars = Rule(file, LevelSection, "Most stars", 30,
                "The most stars a tame can earn.", new AcceptableValueRange<int>(2, 100));
            // By the description, killing a creature with 200 health at a factor of 1 gives 200
            // experience.
            Experience = Rule(file, LevelSection, "Experience", 1f,
                "Experience per kill, times the health of what was killed.",
                new AcceptableValueRange<float>(0.1f, 20f));
            // At 0.5, a kill worth 200 experience gives each following tame within 30 m another
            // 100; at 0, followers get nothing.
            FollowerShare = Rule(file, LevelSection, "Share with followers", 0.5f,
                "When you kill something, every tame following you within "
                    + "30 m gets this part of the experience. 0 is off.",
                new AcceptableValueRange<float>(0, 1f));
            HealOnLevelUp = Rule(file, LevelSection, "Heal on new star", true,
                "A tame that earns a star is healed in full.");
            // At the default of 2, a ten-star parent has two-star young that earn the remaining
            // stars themselves.
            OffspringStars = Rule(file, LevelSection, "Stars passed to young", 2,
                "Young are born with their parent's stars, but at most this many. "
                    + "2 is the game's own; the rest a tame earns itself.", new AcceptableValueRange<int>(0, 100));

            // As the description reads, a 100-health creature with five stars gets 100 base, 200
            // for the first two stars and 3 × 50 above them: 450 health.
            HealthPerStar = Rule(file, StarsSection, "Health per star", 0.5f,
                "Above two stars, each star adds this much of the creature's base health. "
                    + "Up to two stars the game's own counts: each star adds its full base health.",
                new AcceptableValueRange<float>(0, 5f));
            // As the description reads, a creature with 10 base damage and five stars deals 10,
            // plus 2 × 5 for the first two stars, plus 3 × 1.5: 24.5.
            DamagePerStar = Rule(file, StarsSection, "Damage per star", 0.15f,
                "Above two stars, each star adds this much of the creature's base damage. "
                    + "Up to two stars the game's own counts: each star adds half.",
                new AcceptableValueRange<float>(0, 2f));
            // If the size is added star by star, 0.02 per star reaches the default largest size of
            // 1.4 after twenty stars above two.
            SizePerStar = Rule(file, StarsSection, "Size per star", 0.02f,
                "Above two stars, each star makes the creature this much bigger.",
                new AcceptableValueRange<float>(0, 0.2f));
            MaxSize = Rule(file, StarsSection, "Largest size", 1.4f,
                "The most stars can grow a creature, times its two-star size.",
                new AcceptableValueRange<float>(1, 3f));
            LootPerStar = Rule(file, StarsSection, "Loot per star", 1f,
                "Above two stars, each star adds this many times the base loot. The game's "
                    + "own doubles it with every star, which would drop hundreds of items "
                    + "from a ten-star creature.",
                new AcceptableValueRange<float>(0, 4f));

            WildStars = Rule(file, WildSection, "Enabled", true,
                "A wild creature that spawns with two stars can roll for more, up to its "
                    + "biome's most below.");
            // The range runs from 0, where a two-star spawn never gains a star, to 100, where
            // every star the biome allows is rolled.
            WildStarChance = Rule(file, WildSection, "Chance per star", 15f,
                "Chance in percent for each star above two.", new AcceptableValueRange<float>(0, 100));
            // Each row gives a biome, the key shown for it and its default number of wild stars.
            // The same table later names the per-biome monster factors, so both sections list the
            // same nine biomes. Meadows defaults to the game's 2, so it gets no extra stars.
            var biomes = new[] {
                (Heightmap.Biome.Meadows, "Meadows", 2),
                (Heightmap.Biome.BlackForest, "Black Forest", 3),
                (Heightmap.Biome.Swamp, "Swamp", 4),
                (Heightmap.Biome.Mountain, "Mountain", 5),
                (Heightmap.Biome.Plains, "Plains", 6),
                (Heightmap.Biome.Ocean, "Ocean", 6),
                (Heightmap.Biome.Mistlands, "Mistlands", 7),
                (Heightmap.Biome.AshLands, "Ashlands", 8),
                (Heightmap.Biome.DeepNorth, "Deep North", 8),
            };
            // A floor of 2 keeps each biome at least at the game's own limit.
            foreach (var entry in biomes)
                BiomeStars[entry.Item1] = Rule(file, WildSection, entry.Item2, entry.Item3,
                    "Most stars of a wild creature here. 2 is the game's own.",
                    new AcceptableValueRange<int>(2, 50));

            Knockout = Rule(file, KnockoutSection, "Enabled", true,
                "A tame that would die is knocked out instead, stays where it is unharmed and gets "
                    + "up again. Only a player's blow - the butcher knife - kills it.");
            RecoveryTime = Rule(file, KnockoutSection, "Recovery time", 60f,
                "Seconds until a knocked-out tame gets up. The time runs on while nobody is "
                    + "near.", new AcceptableValueRange<float>(5f, 3600f));
            RecoveryHealth = Rule(file, KnockoutSection, "Health when up", 1f,
                "Part of its health a tame has when it gets up.",
                new AcceptableValueRange<float>(0.05f, 1f));

            // One setting per creature, its food being item prefab names.
            foreach (var spec in Creatures.All)
                Food[spec.Key] = Rule(file, CreatureSection, spec.Key, spec.Food,
                    "What it eats, as item prefab names, separated by commas. "
                        + "Empty: not tameable.");
            // Entries are separated by semicolons, a prefab comes before its colon, and its foods
            // come after it, separated by commas.
            OtherCreatures = Rule(file, CreatureSection, "Other creatures", "",
                "More creatures, also from other mods: \""
                    + "Prefab: Food, Food; Prefab: Food\". A creature needs the game's monster "
                    + "or animal AI to be tamed. Bosses are never tamed.");

            CatchUp = Rule(file, FollowSection, "Catch up", true,
                "A tame that follows you and falls far behind is brought to you. Not into "
                    + "dungeons and not while someone rides it.");
            // Values are limited to 20 to 120 metres, so a tame can fall a little behind before it
            // is brought to you.
            CatchUpDistance = Rule(file, FollowSection, "Catch-up distance", 50f,
                "From how many metres behind a following tame is brought to you.",
                new AcceptableValueRange<float>(20, 120f));
            // With the default of 0, a following tame stops where one metre is left between its
            // edge and you, and never closer than three metres.
            ExtraFollowDistance = Rule(file, FollowSection, "Extra follow distance", 0f,
                "Following tames stop where a metre is left between them and you, so big ones no longer "
                    + "push you; never closer than the game's three metres. "
                    + "This many metres more on top.",
                new AcceptableValueRange<float>(0, 10f));
            ComeBack = Rule(file, FollowSection, "Come back after death", true,
                "When you die, the tames that follow you come back with you: they wait around "
                    + "the place you respawn, and a knocked-out one gets up there.");

            // An empty value here keeps the game's own food, while an empty value in the creature
            // section makes that creature untameable.
            foreach (var spec in Creatures.GameTames)
                GameFood[spec.Key] = Rule(file, GameFoodSection, spec.Key, spec.Food,
                    "What it eats, as item prefab names, separated by commas. "
                        + "Empty: the game's own food. Taming time and young stay the game's.");

            // Values run from a quarter to five times the game's numbers. A per-biome factor above
            // 0 replaces this one for its biome.
            Monsters = Rule(file, MonstersSection, "Everywhere", 1f,
                "How many creatures the open world spawns, times the game's own: how many of a "
                    + "kind may be around at once, and how often new ones come. 1 is the game's, "
                    + "2 twice as many. Monsters and animals alike; raids, camps and dungeons stay "
                    + "the game's.",
                new AcceptableValueRange<float>(0.25f, 5f));
            // Mornings uses this entry: the stored wait of a spawn entry held back by the time of
            // day is noted before each spawn list update and written back after it.
            KeepWaiting = Rule(file, MonstersSection, "Full mornings", true,
                "A creature of the day waits through the night for its turn instead of starting to "
                    + "wait again at dawn, so mornings are not empty; likewise a creature of the night "
                    + "waits through the day. At most as many come at once as the game allows of that kind.");

            foreach (var entry in biomes)
            {
                // The default of 0 defers to "Everywhere". For example, Swamp at 2 with Everywhere
                // at 1.5 gives the Swamp 2 and every other biome 1.5.
                BiomeMonsters[entry.Item1] = Rule(file, MonstersSection, entry.Item2, 0f,
                    "Its own factor for this biome, instead of \"Everywhere\". 0 takes \"Everywhere\".",
                    new AcceptableValueRange<float>(0, 5f));
            }

            HealthHud = file.Bind(DisplaySection, "Creature health display", true,
                "Show creature names, current / maximum health and stars in the look of the game's own bar. A thin gold line shows taming or experience; tamed status and level-ups appear below. Replaces the native creature display; players, mounts and bosses keep theirs.");
            // The entry is bound directly, so each player keeps their own size, limited by BepInEx
            // to 25 to 150 percent.
            HealthHudSize = file.Bind(DisplaySection, "Creature display size", 70,
                new ConfigDescription("Size of the complete creature display in percent, including names, health, stars and progress. 70 is the smaller default; 100 is the original size. Applies immediately and only to your display.", new AcceptableValueRange<int>(25, 150)));
            StarNumber = file.Bind(DisplaySection, "Star count above two", true,
                "Above two stars, the bar over a creature shows one star and the number of stars next to it. With CaltabexValheim's \"All stars\" on, CaltabexValheim shows them instead. Only while the creature display is off; the display shows the stars itself.");
            LevelInHover = file.Bind(DisplaySection, "Experience on tames", true,
                "Show a tame's stars and its experience towards the next one when you look "
                    + "at it.");
        }

        /// <summary>
        /// The type of the default value sets the entry's type. Without a range, BepInEx accepts
        /// any value of that type.
        /// </summary>
        static ConfigEntry<T> Rule<T>(ConfigFile file, string section, string key, T value,
                                      string description,
                                      AcceptableValueBase range = null)
        {
            // Jotunn treats entries flagged IsAdminOnly as set by the server: it sends them to
            // clients and lets only admins change them.
            var attrs = new ConfigurationManagerAttributes { IsAdminOnly = true };
            return file.Bind(section, key, value,
                new ConfigDescription(description + " Synced from the server.", range, attrs));
        }
    }
}
