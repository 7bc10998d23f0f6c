/*
 * Holds the creature tables as static data: the game's six own tames with a taming time of 0, the
 * creatures this mod makes tameable with a taming time set by biome, and Portuguese (Brazil) names
 * keyed by key prefab. Each table entry is a Spec that carries a key prefab, any variant prefabs,
 * a food list, a taming time, a breeding flag, an offspring prefab and English and German names.
 * The Portuguese names sit in their own dictionary, so a lookup goes through a Spec's Key.
 */
using System.Collections.Generic;

namespace RaldaDor;

/// <summary>The creatures this mod makes tameable, and the game's own tames.</summary>
internal static class Creatures
{
    /// <summary>
    /// Every field is readonly except Offspring. An object initializer can therefore replace
    /// Offspring after construction, as the Morgen entry does.
    /// </summary>
    public sealed class Spec
    {
        /// <summary>
        /// The key prefab name. It is stored again as Prefabs[0], it is the default Offspring, and
        /// it is the key under which the Brazilian dictionary keeps the Portuguese name.
        /// </summary>
        public readonly string Key;

        /// <summary>The key prefab followed by every variant that is tamed the same way.</summary>
        public readonly string[] Prefabs;

        /// <summary>What the creature accepts, as prefab names.</summary>
        public readonly string Food;

        /// <summary>Time it takes to tame. 0 for the game's own tames.</summary>
        public readonly float TamingTime;

        /// <summary>Whether the creature breeds.</summary>
        public readonly bool Breeds;

        /// <summary>The prefab an offspring is born as.</summary>
        public string Offspring;

        /// <summary>
        /// The display names are fixed per entry in two languages here. The Portuguese name is kept
        /// outside Spec, in Brazilian.
        /// </summary>
        public readonly string English;
        public readonly string German;

        /// <summary>
        /// Food is kept as a single comma-separated string and is not split here. Variants may be
        /// left out, and then Prefabs holds only the key. For example, "Troll" with
        /// "Troll_sleeping" gives Prefabs ["Troll", "Troll_sleeping"].
        /// </summary>
        public Spec(string key, string english, string german, string food,
            float tamingTime, bool breeds, params string[] variants)
        {
            Key = key;
            English = english;
            German = german;
            Food = food;
            TamingTime = tamingTime;
            Breeds = breeds;

            // The array is one longer than the variants, so the key always comes first. Skeleton,
            // with eight variants, gets nine entries.
            Prefabs = new string[variants.Length + 1];
            Prefabs[0] = key;
            // Copying from index 1 keeps the variants in the order they were passed, after the
            // key.
            variants.CopyTo(Prefabs, 1);

            // The constructor finishes before any object initializer runs, so Morgen's { Offspring
            // = "Morgen_NonSleeping" } replaces this default.
            Offspring = key;   // unless set otherwise, the offspring is the same creature
        }
    }

    // Taming time by biome.

    private const float Meadows = 600f;
    /// <summary>
    /// The times rise in steps of 600, from 600 for Meadows to 3000 for Ashlands and Deep North,
    /// and some biomes share a step.
    /// </summary>
    private const float BlackForest = 1200f;
    /// <summary>
    /// Swamp and Mountain share a value, so a creature placed in either biome tames in the same
    /// time.
    /// </summary>
    private const float Swamp = 1800f;
    private const float Mountain = 1800f;
    /// <summary>
    /// Plains and Mistlands share 2400.
    /// </summary>
    private const float Plains = 2400f;
    private const float Mistlands = 2400f;
    /// <summary>
    /// Ashlands and DeepNorth share 3000. The Deep North creatures in All, Greydwarf_Frozen and
    /// GoblinDeepNorth, use Ashlands, which gives them the same time that DeepNorth would.
    /// </summary>
    private const float Ashlands = 3000f;
    private const float DeepNorth = 3000f;

    /// <summary>The game's own tames.</summary>
    public static readonly Spec[] GameTames =
    [
        new("Wolf",   "Wolf",    "Wolf",      "NeckTail, RawMeat, LoxMeat, Sausages, FishRaw, DeerMeat, ChickenMeat", 0f, false),
        new("Boar",   "Boar",    "Wildschwein", "Carrot, Turnip, Onion, Mushroom, Raspberry, Blueberries", 0f, false),
        new("Lox",    "Lox",     "Lox",       "Cloudberry, Barley, Flax", 0f, false),
        new("Hen",    "Hen",     "Henne",     "Dandelion, Barley, BeechSeeds, BirchSeeds, CarrotSeeds, OnionSeeds, TurnipSeeds", 0f, false),
        new("Asksvin", "Asksvin", "Asksvin",   "Vineberry, Fiddleheadfern, MushroomSmokePuff", 0f, false),
        new("Moose",  "Moose",   "Elch",      "Lingonberry", 0f, false),
    ];

    /// <summary>Portuguese (Brazil) names, by key prefab.</summary>
    public static readonly Dictionary<string, string> Brazilian = new()
    {
        ["Deer"] = "Cervo",
        ["Neck"] = "Lagarto",
        ["Greyling"] = "Cinzento",
        ["Greydwarf"] = "Anão cinzento",
        ["Greydwarf_Elite"] = "Anão cinzento bruto",
        ["Greydwarf_Shaman"] = "Anão cinzento xamã",
        ["Troll"] = "Troll",
        ["Skeleton"] = "Esqueleto",
        ["Draugr"] = "Draugr",
        ["Draugr_Elite"] = "Draugr de elite",
        ["Skeleton_Poison"] = "Carcaça rançosa",
        ["Blob"] = "Bolha",
        ["BlobElite"] = "Bolha Elite",
        ["Wraith"] = "Espectro",
        ["Abomination"] = "Abominação",
        ["Surtling"] = "Surtling",
        ["Bjorn"] = "Urso",
        ["Ulv"] = "Ulv",
        ["Fenring"] = "Fenring",
        ["Fenring_Cultist"] = "Cultista",
        ["Hatchling"] = "Dragão",
        ["StoneGolem"] = "Golem de pedra",
        ["Goblin"] = "Fuling",
        ["GoblinBrute"] = "Fuling furioso",
        ["GoblinShaman"] = "Xamã Fuling",
        ["Unbjorn"] = "Zomburso",
        ["BlobTar"] = "Betumor",
        ["Hare"] = "Lebre",
        ["Seeker"] = "Buscador",
        ["SeekerBrute"] = "Soldado buscador",
        ["Tick"] = "Carrapato",
        ["Dverger"] = "Anão dvergr",
        ["Charred_Melee"] = "Carbonizado",
        ["Volture"] = "Uruvul",
        ["Morgen"] = "Morgen",
        ["BlobLava"] = "Bolha de lava",
        ["TrollFrost"] = "Gammeltroll",
        ["Greydwarf_Frozen"] = "Anão cinzento (Norte profundo)",
        ["GoblinDeepNorth"] = "Fuling cativo",
        ["Wolf"] = "Lobo",
        ["Boar"] = "Javali",
        ["Lox"] = "Lox",
        ["Hen"] = "Galinha",
        ["Asksvin"] = "Asksvin",
        ["Moose"] = "Alce",
    };

    /// <summary>The creatures this mod makes tameable.</summary>
    public static readonly Spec[] All =
    [
        new("Deer",          "Deer",              "Hirsch",              "Raspberry, Blueberries, Dandelion", Meadows, true),
        new("Neck",          "Neck",              "Nixe",                "FishRaw, Raspberry",                Meadows, true),
        new("Greyling",      "Greyling",          "Gräuling",            "Resin, Raspberry",                  Meadows, false),
        new("Greydwarf",     "Greydwarf",         "Grauzwerg",           "Resin, Blueberries",                BlackForest, false),
        new("Greydwarf_Elite", "Greydwarf Brute", "Grauzwergen Berserker", "Resin, MushroomYellow",            BlackForest, false),
        new("Greydwarf_Shaman", "Greydwarf Shaman", "Grauzwergen Schamane", "Resin, Thistle",                  BlackForest, false, "Greydwarf_Shaman_Frozen"),
        new("Troll",         "Troll",             "Troll",               "Raspberry, Blueberries, Mushroom",  BlackForest, true, "Troll_sleeping"),
        new("Skeleton",      "Skeleton",          "Skelett",             "BoneFragments",                     BlackForest, false,
            "Skeleton_NoArcher", "Skeleton_Meadows", "Skeleton_Meadows_noarcher",
            "Skeleton_Swamps", "Skeleton_Swamps_noarcher", "Skeleton_Mountains",
            "Skeleton_Mountains_noarcher", "Skeleton_DeepNorth"),
        new("Draugr",        "Draugr",            "Draugr",              "Entrails, RottenMeat",              Mountain, false,
            "Draugr_sleeping", "Draugr_Ranged", "Draugr_Ranged_sleeping"),
        new("Draugr_Elite",  "Draugr Elite",      "Elite Draugr",        "Entrails, RottenMeat",              Mountain, false, "Draugr_Elite_sleeping"),
        new("Skeleton_Poison", "Rancid Remains",  "Ranzige Überreste",   "BoneFragments, Entrails",           Mountain, false),
        new("Blob",          "Blob",              "Schleimling",         "Entrails",                          Mountain, false),
        new("BlobElite",     "Oozer",             "Schleimmasse",        "Entrails, Bloodbag",                Mountain, false),
        new("Wraith",        "Wraith",            "Zorngeist",           "Ectoplasm",                         Mountain, false),
        new("Abomination",   "Abomination",       "Monstrosität",        "Root, ElderBark",                   Mountain, false),
        new("Surtling",      "Surtling",          "Surtling",            "Coal",                              Mountain, false),
        new("Bjorn",         "Bear",              "Bär",                 "Blueberries, Raspberry, Honey",     Mountain, true, "Bjorn_sleeping"),
        new("Ulv",           "Ulv",               "Ulv",                 "WolfMeat, RawMeat",                 Mountain, true),
        new("Fenring",       "Fenring",           "Fenring",             "WolfMeat, RawMeat",                 Mountain, true),
        new("Fenring_Cultist", "Cultist",         "Kultist",             "WolfMeat",                          Mountain, false),
        new("Hatchling",     "Drake",             "Drache",              "FreezeGland",                       Mountain, true),
        new("StoneGolem",    "Stone Golem",       "Steingolem",          "Crystal",                           Mountain, false),
        new("Goblin",        "Fuling",            "Fuling",              "Barley, Bread, LoxMeat",            Mistlands, false, "GoblinArcher"),
        new("GoblinBrute",   "Fuling Berserker",  "Fuling Berserker",    "LoxMeat, CookedLoxMeat",            Mistlands, false),
        new("GoblinShaman",  "Fuling Shaman",     "Fuling Schamane",     "Barley, Flax",                      Mistlands, false),
        new("Unbjorn",       "Vile",              "Aasbär",              "Blueberries, Cloudberry",           Mistlands, true),
        new("BlobTar",       "Growth",            "Plagewuchs",          "Tar",                               Mistlands, false),
        new("Hare",          "Hare",              "Hase",                "Carrot, Turnip, Dandelion",         Mistlands, true),
        new("Seeker",        "Seeker",            "Sucher",              "RoyalJelly, BugMeat",               Mistlands, true),
        new("SeekerBrute",   "Seeker Soldier",    "Suchersoldat",        "RoyalJelly",                        Mistlands, false),
        new("Tick",          "Tick",              "Zecke",               "Bloodbag",                          Mistlands, true),
        new("Dverger",       "Dvergr",            "Dvergr",              "Sausages, Bread",                   Mistlands, false, "DvergerMage", "DvergerMageFire", "DvergerMageIce", "DvergerMageSupport", "DvergerAshlands", "DvergerDeepNorth"),
        new("Charred_Melee", "Charred",           "Verkohlte",           "CharredBone",                       Ashlands, false, "Charred_Archer", "Charred_Mage", "Charred_Twitcher"),
        new("Volture",       "Volture",           "Vulkangeier",         "AsksvinMeat",                       Ashlands, true),
        new("Morgen",        "Morgen",            "Morgen",              "AsksvinMeat, BoneMawSerpentMeat",   Ashlands, true, "Morgen_NonSleeping") { Offspring = "Morgen_NonSleeping" },
        new("BlobLava",      "Lava Blob",         "Lavaklumpen",         "SulfurStone",                       Ashlands, false),
        new("TrollFrost",    "Gammeltroll",       "Gammeltroll",         "Lingonberry, MooseMeat",            Ashlands, true),
        new("Greydwarf_Frozen", "Greydwarf (Deep North)", "Grauzwerg (Tiefer Norden)", "Resin, Lingonberry",    Ashlands, false),
        new("GoblinDeepNorth", "Captive Fuling",  "Gefangener Fuling",   "MooseMeat, SealBlubber",            Ashlands, false),
    ];
}
