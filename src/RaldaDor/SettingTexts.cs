/*
 * Builds the display texts for the mod's BepInEx settings in German or Brazilian Portuguese, keyed
 * by slugs of the section and setting names. For walks every entry of a ConfigFile and turns its
 * section and key into slugs with Slug. It writes three kinds of keys: the section slug for the
 * section title, "section.setting" for the setting's name, and "section.setting.d" for its
 * description. Of picks one of two Language bundles; each pairs a table of translated texts with a
 * creature-naming function and two shared food descriptions. Creature and game-food entries are
 * named from Creatures specs, while other entries come from the tables, falling back to the
 * configuration's own key, description, or a title cut from the section name. The two tables are
 * declared above the bundles that point at them, and that order matters for static initialisation.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BepInEx.Configuration;

namespace RaldaDor
{
    /// <summary>
    /// The language the settings are shown in: German and Brazilian Portuguese.
    /// Every other language gets the configuration's own English - the default.
    /// </summary>
    internal static class SettingTexts
    {
        /// <summary>
        /// Bundles what one language needs. Texts covers section titles and ordinary settings by
        /// slug. Name and the two food texts cover the settings built from Creatures specs, which
        /// For handles in their own branches instead of looking them up in Texts.
        /// </summary>
        private sealed class Language
        {
            /// <summary>
            /// Keys are slugs as For builds them: "section", "section.setting" and
            /// "section.setting.d". For any key missing here, For shows the configuration's own
            /// English text instead.
            /// </summary>
            public Dictionary<string, string> Texts;
            /// <summary>
            /// Called with a creature's spec to name its setting in the creature and game-food
            /// sections; For stores whatever it returns as that setting's name, unchanged.
            /// </summary>
            public Func<Creatures.Spec, string> Name;
            /// <summary>
            /// One description shared by every matched setting in the creature section; with this
            /// language chosen it replaces each entry's own description.
            /// </summary>
            public string Food;
            /// <summary>
            /// The same for the game-food section; it replaces the description of every setting
            /// matched against Creatures.GameTames.
            /// </summary>
            public string GameFood;
        }

        // A configuration synced from the server ends its description with this sentence; it is
        // the same in every language, and it is not our text, so it is cut before looking up.
        private const string Synced = " Synced from the server.";

        /// <summary>
        /// Maps the game's language name to a bundle, ignoring case, so "german" and "GERMAN" both
        /// match. Any other name, null included, gives null, which For reads as "keep the
        /// configuration's English".
        /// </summary>
        private static Language Of(string language)
        {
            if (string.Equals(language, "German", StringComparison.OrdinalIgnoreCase))
            {
                // German resolves to a bundle built once in a static field, so every call with the
                // same language shares the same tables.
                return GermanTexts;
            }
            if (string.Equals(language, "Portuguese_Brazilian", StringComparison.OrdinalIgnoreCase))
            {
                // The game's name for Brazilian Portuguese carries the underscore, so it is
                // compared as one whole string, not split into language and region.
                return BrazilianTexts;
            }
            // Null rather than an empty bundle: every use of the result in For checks for null
            // before touching the bundle's members.
            return null;
        }

        /// <summary>
        /// Returns a fresh dictionary from slug keys to display text for the entries in config at
        /// the time of the call. Entries bound later only appear after another call. With an
        /// unknown language it still fills a name key and a ".d" key for every entry, plus one key
        /// per section, all from the configuration's English. Callers can therefore read the result
        /// the same way in any language.
        /// </summary>
        public static Dictionary<string, string> For(ConfigFile config, string language)
        {
            // Null when the language has no bundle; each branch below then takes its English
            // fallback instead of a translation.
            Language chosen = Of(language);
            // Ordinal keys are enough because Slug already lower-cases everything and the table
            // keys are written in lowercase.
            Dictionary<string, string> translated =
                new Dictionary<string, string>(StringComparer.Ordinal);

            // Index of creature specs by Key, so a setting in the creature section can be matched
            // to its spec by the configuration key alone.
            Dictionary<string, Creatures.Spec> byKey =
                new Dictionary<string, Creatures.Spec>(StringComparer.Ordinal);
            foreach (Creatures.Spec spec in Creatures.All)
            {
                // Assigned through the indexer, so two specs with the same key leave the later one
                // in Creatures.All instead of throwing.
                byKey[spec.Key] = spec;
            }

            // A separate index for the game's own tames, because their settings live in a
            // different section and get the GameFood description instead of Food.
            Dictionary<string, Creatures.Spec> gameByKey =
                new Dictionary<string, Creatures.Spec>(StringComparer.Ordinal);
            foreach (Creatures.Spec spec in Creatures.GameTames)
            {
                // Kept apart from byKey, so a key present in both lists resolves according to the
                // section the entry is in.
                gameByKey[spec.Key] = spec;
            }

            // Every entry yields a name key and a ".d" key, and the first entry of each section
            // also yields the section key. The configuration's enumeration order only decides
            // which entry sets a section's title, and all entries of one section would give the
            // same title.
            foreach (KeyValuePair<ConfigDefinition, ConfigEntryBase> entry in config)
            {
                // Example: the section "1 - Taming" becomes "1_taming".
                string section = Slug(entry.Key.Section);
                // A key "Tame more creatures" under that section gives
                // "1_taming.tame_more_creatures". Slug never outputs a dot, so the dots here
                // separate the parts unambiguously, and a section key can never collide with a
                // setting key.
                string setting = section + "." + Slug(entry.Key.Key);
                // An entry without a description object yields an empty string rather than null,
                // so the suffix check and the stored fallback never see null.
                string own = entry.Value.Description?.Description ?? string.Empty;
                // An exact ordinal match of the whole sentence, leading space included. For
                // example, "Abc. Synced from the server." is cut to "Abc.", while the same
                // sentence anywhere but at the end is left alone.
                if (own.EndsWith(Synced, StringComparison.Ordinal))
                {
                    own = own.Substring(0, own.Length - Synced.Length);
                }

                // Only the first entry seen in a section writes its title. Later entries of that
                // section skip this, since they would compute the same value.
                if (!translated.ContainsKey(section))
                {
                    // Without a translation, Title drops the numbering before " - ", so "1 -
                    // Taming" is shown as "Taming".
                    translated[section] = chosen != null && chosen.Texts.TryGetValue(section, out string t)
                        ? t : Title(entry.Key.Section);
                }

                // Matches on the raw section name, not its slug, and on the raw key against
                // spec.Key. An entry in this section whose key is no known spec falls through to
                // the generic lookup in the last branch.
                if (entry.Key.Section == Settings.CreatureSectionName && byKey.TryGetValue(entry.Key.Key, out Creatures.Spec spec))
                {
                    // The name comes from the spec, not from Texts, so creatures need no table
                    // entries. In English it is spec.English rather than the configuration key.
                    translated[setting] = chosen != null ? chosen.Name(spec) : spec.English;
                    // With a language chosen, every creature gets the same food description. In
                    // English, each keeps its own configuration description, with the sync
                    // sentence already cut.
                    translated[setting + ".d"] = chosen != null ? chosen.Food : own;
                }
                else if (entry.Key.Section == Settings.GameFoodSectionName && gameByKey.TryGetValue(entry.Key.Key, out Creatures.Spec gameSpec))
                {
                    // Mirrors the creature branch, but matches against the game's own tames.
                    translated[setting] = chosen != null ? chosen.Name(gameSpec) : gameSpec.English;
                    // GameFood rather than Food, so the shared text for these settings describes
                    // the game's defaults instead of "not tameable".
                    translated[setting + ".d"] = chosen != null ? chosen.GameFood : own;
                }
                else
                {
                    // Ordinary settings get the translated name if the table has one, otherwise
                    // the configuration key exactly as written, not its slug.
                    translated[setting] = chosen != null && chosen.Texts.TryGetValue(setting, out string t) ? t : entry.Key.Key;
                    // Name and description are looked up separately, so a table may translate a
                    // setting's name while its description stays English, or the reverse.
                    translated[setting + ".d"] = chosen != null && chosen.Texts.TryGetValue(setting + ".d", out string d) ? d : own;
                }
            }
            // Only keys derived from the entries in config are added. Table entries for settings
            // that are not bound go unused and never reach the result.
            return translated;
        }

        /// <summary>
        /// Returns the text after the first " - ", so "10 - More monsters" gives "More monsters".
        /// </summary>
        private static string Title(string section)
        {
            int dash = section.IndexOf(" - ", StringComparison.Ordinal);
            // Uses dash > 0 rather than >= 0, so a name that starts with " - " keeps its whole
            // text instead of being cut. No separator gives -1, and the name is returned
            // unchanged.
            return dash > 0 ? section.Substring(dash + " - ".Length) : section;
        }

        // Lower case letters and digits, each run of other characters becoming one underscore.
        private static string Slug(string text)
        {
            // The capacity is only a starting size. The output is never longer than the input,
            // because each underscore stands for at least one dropped character.
            StringBuilder built = new StringBuilder(text.Length);
            // True at the start and after any dropped character, meaning the next kept character
            // begins a new word and may need an underscore before it.
            bool first = true;
            // ToLowerInvariant keeps slugs independent of the player's culture, so they match the
            // lowercase table keys on every system.
            foreach (char ch in text.ToLowerInvariant())
            {
                // IsLetterOrDigit also accepts Unicode letters, so accented or non-Latin letters
                // are kept as they are; spaces, dashes, brackets and dots are all dropped.
                if (char.IsLetterOrDigit(ch))
                {
                    // The underscore is written only right before a kept character and never at
                    // the start, so a run of separators collapses to one and none lead or trail.
                    // For example, " - " between "1" and "Taming" gives a single underscore, and
                    // "Creature display size (%)" becomes "creature_display_size" with nothing
                    // after "size".
                    if (first && built.Length > 0) built.Append('_');
                    built.Append(ch);
                    // Cleared so the following kept characters join the same word until a
                    // separator sets it again.
                    first = false;
                }
                else first = true;
            }
            // A name with no letters or digits gives an empty string. Two names that differ only
            // in separators, such as "A-B" and "A B", give the same slug, and For then lets the
            // later entry's texts replace the earlier one's.
            return built.ToString();
        }

        /// <summary>
        /// German texts by slug. Each key must be exactly what Slug makes of the configuration's
        /// section and key names, because the lookup is ordinal; a key written any other way is
        /// never found, and that text stays English. Index initialisers assign through the indexer,
        /// so a key written twice keeps its last text instead of failing.
        /// </summary>
        private static readonly Dictionary<string, string> German =
            new Dictionary<string, string>(StringComparer.Ordinal)
            {
                // 1 - Taming
                ["1_taming"] = "Zähmen",
                ["1_taming.tame_more_creatures"] = "Mehr Kreaturen zähmen",
                ["1_taming.tame_more_creatures.d"] = "Macht die Kreaturen unter „Zähmbare Kreaturen“ zähmbar. Aus: nur was das Spiel selbst zähmen lässt.",
                ["1_taming.taming_time"] = "Zähmdauer",
                ["1_taming.taming_time.d"] = "Wie lange Zähmen dauert, mal der Zeit, die jede Kreatur braucht. 0,5 ist halb so lang. Gilt auch für die Gezähmten des Spiels.",
                ["1_taming.fed_time"] = "Satt-Dauer",
                ["1_taming.fed_time.d"] = "Wie lange ein gezähmtes Tier nach dem Fressen satt bleibt, mal den 10 Minuten des Spiels. Eine Kreatur, die noch gezähmt wird, bleibt mindestens 10 Minuten satt, sonst würde das Zähmen langsamer.",
                ["1_taming.command_every_tame"] = "Jedes Tier befehligen",
                ["1_taming.command_every_tame.d"] = "Jedes gezähmte Tier folgt dir oder bleibt, wenn du es benutzt – nicht nur Wölfe.",
                ["1_taming.breeding"] = "Nachwuchs",
                ["1_taming.breeding.d"] = "Durch diese Mod gezähmte Kreaturen, die sich vermehren, bekommen gezähmten Nachwuchs, wenn zwei satte zusammenstehen.",
                ["1_taming.growing_up_time"] = "Wachstumszeit",
                ["1_taming.growing_up_time.d"] = "Wie lange Junge brauchen, bis sie ausgewachsen sind, mal der Zeit des Spiels für jedes (ein Ferkel 50 Minuten). 0,5 ist halb so lang. Schon geborene Junge zählen ab ihrer Geburt.",
                ["1_taming.no_young_while_following"] = "Kein Nachwuchs beim Folgen",
                ["1_taming.no_young_while_following.d"] = "Ein gezähmtes Tier, das einem Spieler folgt, vermehrt sich nicht. Eines, das schon trächtig ist, bekommt sein Junges trotzdem.",
                ["1_taming.tame_only_near_a_player"] = "Zähmen nur mit Spieler in der Nähe",
                ["1_taming.tame_only_near_a_player.d"] = "Das Zähmen geht nur weiter, während ein Spieler in der Nähe der Kreatur ist. Aus, wie im Spiel: Eine satte wilde Kreatur zähmt sich überall von selbst, zum Beispiel nachdem sie liegengelassene Beute gefressen hat.",
                ["1_taming.player_distance_for_taming"] = "Spieler-Abstand fürs Zähmen",
                ["1_taming.player_distance_for_taming.d"] = "Wie nah ein Spieler sein muss, damit das Zähmen weitergeht, in Metern. Knapp außerhalb der Sichtweite einer Kreatur zählt auch als nah, denn eine Kreatur, die einen Spieler sieht, ist aufgeschreckt und lässt sich nicht zähmen.",
                ["1_taming.tames_fight_their_own_kind"] = "Gezähmte kämpfen gegen ihre Art",
                ["1_taming.tames_fight_their_own_kind.d"] = "Ein gezähmtes Tier kämpft gegen wilde seiner Art, außer gegen eines, das satt ist und gerade gezähmt wird. Aus: Ein zahmer und ein wilder Wolf lassen sich in Ruhe, wie im Spiel.",

                // 8 - Following
                ["8_following"] = "Folgen",
                ["8_following.come_back_after_death"] = "Nach dem Tod mitkommen",
                ["8_following.come_back_after_death.d"] = "Stirbst du, kommen die Tiere, die dir folgen, mit dir zurück: Sie warten dort, wo du wieder erscheinst, und ein Tier, das k. o. ist, steht dort wieder auf.",
                ["8_following.catch_up"] = "Nachholen",
                ["8_following.catch_up.d"] = "Ein Tier, das dir folgt und weit zurückfällt, wird zu dir gebracht. Nicht in Dungeons und nicht, während jemand darauf reitet.",
                ["8_following.catch_up_distance"] = "Abstand zum Nachholen",
                ["8_following.catch_up_distance.d"] = "Ab so vielen Metern Rückstand wird ein folgendes Tier zu dir gebracht.",
                ["8_following.extra_follow_distance"] = "Zusätzlicher Folgeabstand",
                ["8_following.extra_follow_distance.d"] = "Folgende Tiere bleiben so stehen, dass ein Meter Platz zwischen ihnen und dir bleibt, damit große dich nicht mehr schieben; nie näher als die drei Meter des Spiels. So viele Meter kommen noch dazu.",

                // 2 - Tame levels
                ["2_tame_levels"] = "Stufen der Gezähmten",
                ["2_tame_levels.enabled"] = "An",
                ["2_tame_levels.enabled.d"] = "Gezähmte sammeln Erfahrung mit dem, was sie töten, und verdienen damit Sterne – bis zur Höchstzahl unten.",
                ["2_tame_levels.most_stars"] = "Höchstens Sterne",
                ["2_tame_levels.most_stars.d"] = "So viele Sterne kann ein gezähmtes Tier höchstens verdienen.",
                ["2_tame_levels.experience"] = "Erfahrung",
                ["2_tame_levels.experience.d"] = "Erfahrung pro Tötung, mal der Lebenspunkte des Getöteten.",
                ["2_tame_levels.share_with_followers"] = "Anteil für Begleiter",
                ["2_tame_levels.share_with_followers.d"] = "Tötest du etwas, bekommt jedes Tier, das dir im Umkreis von 30 m folgt, diesen Anteil der Erfahrung. 0 ist aus.",
                ["2_tame_levels.heal_on_new_star"] = "Heilen bei neuem Stern",
                ["2_tame_levels.heal_on_new_star.d"] = "Ein Tier, das einen Stern verdient, wird ganz geheilt.",
                ["2_tame_levels.stars_passed_to_young"] = "Sterne für den Nachwuchs",
                ["2_tame_levels.stars_passed_to_young.d"] = "Nachwuchs kommt mit den Sternen der Eltern zur Welt, aber höchstens so vielen. 2 ist das des Spiels; den Rest verdient sich ein Tier selbst.",

                // 3 - Stars above two
                ["3_stars_above_two"] = "Sterne über zwei",
                ["3_stars_above_two.health_per_star"] = "Leben pro Stern",
                ["3_stars_above_two.health_per_star.d"] = "Über zwei Sternen gibt jeder Stern so viel vom Grundleben dazu. Bis zwei Sterne gilt das Spiel: jeder Stern das volle Grundleben.",
                ["3_stars_above_two.damage_per_star"] = "Schaden pro Stern",
                ["3_stars_above_two.damage_per_star.d"] = "Über zwei Sternen gibt jeder Stern so viel vom Grundschaden dazu. Bis zwei Sterne gilt das Spiel: jeder Stern die Hälfte.",
                ["3_stars_above_two.size_per_star"] = "Größe pro Stern",
                ["3_stars_above_two.size_per_star.d"] = "Über zwei Sternen macht jeder Stern die Kreatur um so viel größer.",
                ["3_stars_above_two.largest_size"] = "Größte Größe",
                ["3_stars_above_two.largest_size.d"] = "So groß können Sterne eine Kreatur höchstens machen, mal ihrer Größe mit zwei Sternen.",
                ["3_stars_above_two.loot_per_star"] = "Beute pro Stern",
                ["3_stars_above_two.loot_per_star.d"] = "Über zwei Sternen gibt jeder Stern so viel mal die Grundbeute dazu. Das Spiel verdoppelt sie mit jedem Stern – bei zehn Sternen wären das Hunderte Gegenstände.",

                // 4 - Wild stars
                ["4_wild_stars"] = "Wilde Sterne",
                ["4_wild_stars.enabled"] = "An",
                ["4_wild_stars.enabled.d"] = "Eine wilde Kreatur, die mit zwei Sternen erscheint, kann weitere würfeln – bis zur Höchstzahl ihres Bioms unten.",
                ["4_wild_stars.chance_per_star"] = "Chance pro Stern",
                ["4_wild_stars.chance_per_star.d"] = "Chance in Prozent für jeden Stern über zwei.",
                ["4_wild_stars.meadows"] = "Wiesen",
                ["4_wild_stars.meadows.d"] = "Höchstens so viele Sterne hat eine wilde Kreatur hier. 2 ist das des Spiels.",
                ["4_wild_stars.black_forest"] = "Schwarzwald",
                ["4_wild_stars.black_forest.d"] = "Höchstens so viele Sterne hat eine wilde Kreatur hier. 2 ist das des Spiels.",
                ["4_wild_stars.swamp"] = "Sumpf",
                ["4_wild_stars.swamp.d"] = "Höchstens so viele Sterne hat eine wilde Kreatur hier. 2 ist das des Spiels.",
                ["4_wild_stars.mountain"] = "Berge",
                ["4_wild_stars.mountain.d"] = "Höchstens so viele Sterne hat eine wilde Kreatur hier. 2 ist das des Spiels.",
                ["4_wild_stars.plains"] = "Ebene",
                ["4_wild_stars.plains.d"] = "Höchstens so viele Sterne hat eine wilde Kreatur hier. 2 ist das des Spiels.",
                ["4_wild_stars.ocean"] = "Ozean",
                ["4_wild_stars.ocean.d"] = "Höchstens so viele Sterne hat eine wilde Kreatur hier. 2 ist das des Spiels.",
                ["4_wild_stars.mistlands"] = "Nebelland",
                ["4_wild_stars.mistlands.d"] = "Höchstens so viele Sterne hat eine wilde Kreatur hier. 2 ist das des Spiels.",
                ["4_wild_stars.ashlands"] = "Aschland",
                ["4_wild_stars.ashlands.d"] = "Höchstens so viele Sterne hat eine wilde Kreatur hier. 2 ist das des Spiels.",
                ["4_wild_stars.deep_north"] = "Tiefer Norden",
                ["4_wild_stars.deep_north.d"] = "Höchstens so viele Sterne hat eine wilde Kreatur hier. 2 ist das des Spiels.",

                // 5 - Knocked out
                ["5_knocked_out"] = "K. o.",
                ["5_knocked_out.enabled"] = "An",
                ["5_knocked_out.enabled.d"] = "Ein gezähmtes Tier, das sterben würde, geht k. o., bleibt unverletzt liegen und steht wieder auf. Nur der Schlag eines Spielers – das Schlachtermesser – tötet es.",
                ["5_knocked_out.recovery_time"] = "Erholungszeit",
                ["5_knocked_out.recovery_time.d"] = "Sekunden, bis ein Tier wieder aufsteht. Die Zeit läuft weiter, auch wenn niemand in der Nähe ist.",
                ["5_knocked_out.health_when_up"] = "Leben beim Aufstehen",
                ["5_knocked_out.health_when_up.d"] = "Dieser Anteil seiner Lebenspunkte, wenn ein Tier wieder aufsteht.",

                // 6 - Tameable creatures
                ["6_tameable_creatures"] = "Zähmbare Kreaturen",
                ["6_tameable_creatures.other_creatures"] = "Weitere Kreaturen",
                ["6_tameable_creatures.other_creatures.d"] = "Weitere Kreaturen, auch aus anderen Mods: „Prefab: Futter, Futter; Prefab: Futter“. Eine Kreatur braucht die Monster- oder Tier-KI des Spiels, um gezähmt zu werden. Bosse werden nie gezähmt.",

                // 7 - Display
                ["7_display"] = "Anzeige",
                ["7_display.creature_health_display"] = "Lebensanzeige der Kreaturen",
                ["7_display.creature_health_display.d"] = "Zeigt Namen, aktuelle / maximale Lebenspunkte und Sterne im Aussehen der Leiste des Spiels. Eine dünne goldene Linie zeigt Zähmung oder Erfahrung; darunter stehen Zähmstatus und Levelaufstieg. Ersetzt die Kreaturenanzeige des Spiels; Spieler, Reittiere und Bosse behalten ihre Anzeige.",
                ["7_display.creature_display_size"] = "Größe der Kreaturenanzeige (%)",
                ["7_display.creature_display_size.d"] = "Größe der gesamten Kreaturenanzeige in Prozent, einschließlich Namen, Lebenspunkten, Sternen und Fortschritt. 70 ist der kleinere Standard; 100 ist die ursprüngliche Größe. Wirkt sofort und nur auf deine Anzeige.",
                ["7_display.star_count_above_two"] = "Sternzahl über zwei",
                ["7_display.star_count_above_two.d"] = "Über zwei Sternen zeigt die Leiste über einer Kreatur einen Stern und daneben die Zahl der Sterne. Ist in CaltabexValheim „Alle Sterne“ an, zeigt CaltabexValheim sie stattdessen. Nur solange „Lebensanzeige der Kreaturen“ aus ist; die Anzeige zeigt die Sterne selbst.",
                ["7_display.experience_on_tames"] = "Erfahrung an Gezähmten",
                ["7_display.experience_on_tames.d"] = "Zeigt die Sterne eines Tiers und seine Erfahrung zum nächsten, wenn du es ansiehst.",

                // 9 - Game tames food
                ["9_game_tames_food"] = "Futter der Spiel-Tiere",

                // 10 - More monsters
                ["10_more_monsters"] = "Mehr Monster",
                ["10_more_monsters.everywhere"] = "Überall",
                ["10_more_monsters.everywhere.d"] = "Wie viele Kreaturen die offene Welt erscheinen lässt, mal der Menge des Spiels: wie viele einer Art gleichzeitig da sein dürfen und wie oft neue kommen. 1 ist das des Spiels, 2 doppelt so viele. Monster und Tiere gleichermaßen; Raids, Lager und Dungeons bleiben wie im Spiel.",
                ["10_more_monsters.full_mornings"] = "Volle Morgen",
                ["10_more_monsters.full_mornings.d"] = "Ein Tagwesen wartet die Nacht über auf seinen Zug, statt erst im Morgengrauen neu zu warten, damit der Morgen nicht leer ist; ebenso ein Nachtwesen über den Tag. Höchstens so viele auf einmal, wie das Spiel von dieser Art zulässt.",
                ["10_more_monsters.meadows"] = "Wiesen",
                ["10_more_monsters.meadows.d"] = "Eigener Faktor für dieses Biom statt „Überall“. 0 nimmt „Überall“.",
                ["10_more_monsters.black_forest"] = "Schwarzwald",
                ["10_more_monsters.black_forest.d"] = "Eigener Faktor für dieses Biom statt „Überall“. 0 nimmt „Überall“.",
                ["10_more_monsters.swamp"] = "Sumpf",
                ["10_more_monsters.swamp.d"] = "Eigener Faktor für dieses Biom statt „Überall“. 0 nimmt „Überall“.",
                ["10_more_monsters.mountain"] = "Berge",
                ["10_more_monsters.mountain.d"] = "Eigener Faktor für dieses Biom statt „Überall“. 0 nimmt „Überall“.",
                ["10_more_monsters.plains"] = "Ebene",
                ["10_more_monsters.plains.d"] = "Eigener Faktor für dieses Biom statt „Überall“. 0 nimmt „Überall“.",
                ["10_more_monsters.ocean"] = "Ozean",
                ["10_more_monsters.ocean.d"] = "Eigener Faktor für dieses Biom statt „Überall“. 0 nimmt „Überall“.",
                ["10_more_monsters.mistlands"] = "Nebelland",
                ["10_more_monsters.mistlands.d"] = "Eigener Faktor für dieses Biom statt „Überall“. 0 nimmt „Überall“.",
                ["10_more_monsters.ashlands"] = "Aschland",
                ["10_more_monsters.ashlands.d"] = "Eigener Faktor für dieses Biom statt „Überall“. 0 nimmt „Überall“.",
                ["10_more_monsters.deep_north"] = "Tiefer Norden",
                ["10_more_monsters.deep_north.d"] = "Eigener Faktor für dieses Biom statt „Überall“. 0 nimmt „Überall“.",
            };

        /// <summary>
        /// Brazilian Portuguese texts in the same key scheme. The order of entries in the
        /// initialiser makes no difference, since every lookup goes by key. A key absent here shows
        /// the configuration's English name or description for that setting.
        /// </summary>
        private static readonly Dictionary<string, string> Brazilian =
            new Dictionary<string, string>(StringComparer.Ordinal)
            {
                ["1_taming"] = "Domar",
                ["2_tame_levels"] = "Níveis das criaturas domadas",
                ["3_stars_above_two"] = "Estrelas acima de duas",
                ["4_wild_stars"] = "Estrelas selvagens",
                ["5_knocked_out"] = "Nocaute",
                ["6_tameable_creatures"] = "Criaturas domáveis",
                ["7_display"] = "Exibição",
                ["7_display.creature_health_display"] = "Vida das criaturas",
                ["7_display.creature_display_size"] = "Tamanho da exibição (%)",
                ["7_display.creature_display_size.d"] = "Tamanho de toda a exibição das criaturas em porcentagem, incluindo nome, vida, estrelas e progresso. 70 é o padrão menor; 100 é o tamanho original. Aplica-se imediatamente e somente à sua exibição.",
                ["7_display.creature_health_display.d"] = "Mostra nome, vida atual / máxima e estrelas no visual da barra do próprio jogo. Uma linha dourada fina mostra domesticação ou experiência; abaixo aparecem o estado domado e a subida de nível. Substitui a exibição das criaturas; jogadores, montarias e chefes mantêm a sua.",
                ["8_following"] = "Seguir",
                ["9_game_tames_food"] = "Comida das criaturas domáveis do jogo",
                ["10_more_monsters"] = "Mais monstros",
                ["1_taming.tame_more_creatures"] = "Domar mais criaturas",
                ["1_taming.tame_more_creatures.d"] = "Torna domáveis as criaturas de “Criaturas domáveis“. Desligado: só o que o próprio jogo deixa domar.",
                ["1_taming.taming_time"] = "Tempo de domar",
                ["1_taming.taming_time.d"] = "Quanto tempo leva para domar, vezes o tempo que cada criatura precisa. 0,5 é metade do tempo. Vale também para as criaturas domáveis do jogo.",
                ["1_taming.fed_time"] = "Tempo alimentado",
                ["1_taming.fed_time.d"] = "Quanto tempo uma criatura domada fica alimentada depois de comer, vezes os 10 minutos do jogo. Uma criatura que ainda está sendo domada fica alimentada pelo menos 10 minutos; senão, domar ficaria mais lento.",
                ["1_taming.command_every_tame"] = "Comandar toda criatura domada",
                ["1_taming.command_every_tame.d"] = "Toda criatura domada segue você ou fica parada quando você interage com ela – não só os lobos.",
                ["1_taming.breeding"] = "Filhotes",
                ["1_taming.breeding.d"] = "Criaturas domadas por este mod que se reproduzem têm filhotes já domados quando duas alimentadas ficam juntas.",
                ["1_taming.growing_up_time"] = "Tempo de crescimento",
                ["1_taming.growing_up_time.d"] = "Quanto tempo os filhotes levam para crescer, vezes o tempo do jogo para cada um (um leitão 50 minutos). 0,5 é metade do tempo. Filhotes já nascidos contam desde o nascimento.",
                ["1_taming.no_young_while_following"] = "Sem filhotes ao seguir",
                ["1_taming.no_young_while_following.d"] = "Uma criatura domada que segue um jogador não se reproduz. Uma que já está prenha ainda tem seu filhote.",
                ["1_taming.tame_only_near_a_player"] = "Domar só com jogador por perto",
                ["1_taming.tame_only_near_a_player.d"] = "A domação só continua enquanto um jogador estiver perto da criatura. Desligado, como no jogo: uma criatura selvagem alimentada se doma sozinha em qualquer lugar, por exemplo depois de comer o saque deixado no chão.",
                ["1_taming.player_distance_for_taming"] = "Distância do jogador para domar",
                ["1_taming.player_distance_for_taming.d"] = "Quão perto um jogador precisa estar para a domação continuar, em metros. Logo além da visão da criatura também conta como perto, porque uma criatura que vê um jogador fica alerta e não é domada.",
                ["1_taming.tames_fight_their_own_kind"] = "Domadas lutam contra a própria espécie",
                ["1_taming.tames_fight_their_own_kind.d"] = "Uma criatura domada luta contra as selvagens da mesma espécie, menos contra uma que está alimentada e sendo domada. Desligado: um lobo domado e um selvagem se ignoram, como no jogo.",
                ["2_tame_levels.enabled"] = "Ligado",
                ["2_tame_levels.enabled.d"] = "Criaturas domadas ganham experiência com o que matam e conquistam estrelas com ela – até o máximo abaixo.",
                ["2_tame_levels.most_stars"] = "Máximo de estrelas",
                ["2_tame_levels.most_stars.d"] = "O máximo de estrelas que uma criatura domada pode conquistar.",
                ["2_tame_levels.experience"] = "Experiência",
                ["2_tame_levels.experience.d"] = "Experiência por abate, vezes a vida do que foi morto.",
                ["2_tame_levels.share_with_followers"] = "Parte para quem segue",
                ["2_tame_levels.share_with_followers.d"] = "Quando você mata algo, cada criatura domada que segue você num raio de 30 m recebe esta parte da experiência. 0 é desligado.",
                ["2_tame_levels.heal_on_new_star"] = "Curar com nova estrela",
                ["2_tame_levels.heal_on_new_star.d"] = "Uma criatura que conquista uma estrela é curada por completo.",
                ["2_tame_levels.stars_passed_to_young"] = "Estrelas passadas aos filhotes",
                ["2_tame_levels.stars_passed_to_young.d"] = "Filhotes nascem com as estrelas dos pais, mas no máximo esta quantidade. 2 é o do jogo; o resto a criatura conquista sozinha.",
                ["3_stars_above_two.health_per_star"] = "Vida por estrela",
                ["3_stars_above_two.health_per_star.d"] = "Acima de duas estrelas, cada estrela soma esta parte da vida base. Até duas estrelas vale o jogo: cada estrela soma a vida base inteira.",
                ["3_stars_above_two.damage_per_star"] = "Dano por estrela",
                ["3_stars_above_two.damage_per_star.d"] = "Acima de duas estrelas, cada estrela soma esta parte do dano base. Até duas estrelas vale o jogo: cada estrela soma metade.",
                ["3_stars_above_two.size_per_star"] = "Tamanho por estrela",
                ["3_stars_above_two.size_per_star.d"] = "Acima de duas estrelas, cada estrela deixa a criatura este tanto maior.",
                ["3_stars_above_two.largest_size"] = "Tamanho máximo",
                ["3_stars_above_two.largest_size.d"] = "O máximo que as estrelas podem aumentar uma criatura, vezes o tamanho dela com duas estrelas.",
                ["3_stars_above_two.loot_per_star"] = "Saque por estrela",
                ["3_stars_above_two.loot_per_star.d"] = "Acima de duas estrelas, cada estrela soma esta quantidade de vezes o saque base. O jogo dobra o saque a cada estrela – com dez estrelas seriam centenas de itens.",
                ["4_wild_stars.enabled"] = "Ligado",
                ["4_wild_stars.enabled.d"] = "Uma criatura selvagem que surge com duas estrelas pode sortear mais – até o máximo do seu bioma abaixo.",
                ["4_wild_stars.chance_per_star"] = "Chance por estrela",
                ["4_wild_stars.chance_per_star.d"] = "Chance em porcentagem para cada estrela acima de duas.",
                ["4_wild_stars.meadows"] = "Prado",
                ["4_wild_stars.meadows.d"] = "O máximo de estrelas de uma criatura selvagem aqui. 2 é o do jogo.",
                ["4_wild_stars.black_forest"] = "Floresta negra",
                ["4_wild_stars.black_forest.d"] = "O máximo de estrelas de uma criatura selvagem aqui. 2 é o do jogo.",
                ["4_wild_stars.swamp"] = "Pântano",
                ["4_wild_stars.swamp.d"] = "O máximo de estrelas de uma criatura selvagem aqui. 2 é o do jogo.",
                ["4_wild_stars.mountain"] = "Montanha",
                ["4_wild_stars.mountain.d"] = "O máximo de estrelas de uma criatura selvagem aqui. 2 é o do jogo.",
                ["4_wild_stars.plains"] = "Planície",
                ["4_wild_stars.plains.d"] = "O máximo de estrelas de uma criatura selvagem aqui. 2 é o do jogo.",
                ["4_wild_stars.ocean"] = "Oceano",
                ["4_wild_stars.ocean.d"] = "O máximo de estrelas de uma criatura selvagem aqui. 2 é o do jogo.",
                ["4_wild_stars.mistlands"] = "Terras nevoadas",
                ["4_wild_stars.mistlands.d"] = "O máximo de estrelas de uma criatura selvagem aqui. 2 é o do jogo.",
                ["4_wild_stars.ashlands"] = "Terras Cinzentas",
                ["4_wild_stars.ashlands.d"] = "O máximo de estrelas de uma criatura selvagem aqui. 2 é o do jogo.",
                ["4_wild_stars.deep_north"] = "Norte profundo",
                ["4_wild_stars.deep_north.d"] = "O máximo de estrelas de uma criatura selvagem aqui. 2 é o do jogo.",
                ["5_knocked_out.enabled"] = "Ligado",
                ["5_knocked_out.enabled.d"] = "Uma criatura domada que morreria fica nocauteada: deita sem sofrer dano e depois levanta de novo. Só o golpe de um jogador – a Faca de açougueiro – a mata.",
                ["5_knocked_out.recovery_time"] = "Tempo de recuperação",
                ["5_knocked_out.recovery_time.d"] = "Segundos até a criatura levantar. O tempo continua correndo mesmo sem ninguém por perto.",
                ["5_knocked_out.health_when_up"] = "Vida ao levantar",
                ["5_knocked_out.health_when_up.d"] = "Esta parte da vida quando a criatura levanta.",
                ["6_tameable_creatures.other_creatures"] = "Outras criaturas",
                ["6_tameable_creatures.other_creatures.d"] = "Mais criaturas, também de outros mods: “Prefab: Comida, Comida; Prefab: Comida“. A criatura precisa da IA de monstro ou de animal do jogo para ser domada. Chefes nunca são domados.",
                ["7_display.star_count_above_two"] = "Número de estrelas acima de duas",
                ["7_display.star_count_above_two.d"] = "Acima de duas estrelas, a barra sobre a criatura mostra uma estrela e o número de estrelas ao lado. Com “Todas as estrelas“ ligado no CaltabexValheim, quem mostra é o CaltabexValheim. Só enquanto “Vida das criaturas” estiver desligada; ela mesma mostra as estrelas.",
                ["7_display.experience_on_tames"] = "Experiência nas domadas",
                ["7_display.experience_on_tames.d"] = "Mostra as estrelas de uma criatura domada e a experiência até a próxima quando você olha para ela.",
                ["8_following.come_back_after_death"] = "Voltar com você após a morte",
                ["8_following.come_back_after_death.d"] = "Quando você morre, as criaturas que seguem você voltam junto: esperam onde você renasce, e uma nocauteada levanta lá.",
                ["8_following.catch_up"] = "Alcançar",
                ["8_following.catch_up.d"] = "Uma criatura que segue você e fica muito para trás é trazida até você. Não para dentro de masmorras e não enquanto alguém a monta.",
                ["8_following.catch_up_distance"] = "Distância para alcançar",
                ["8_following.catch_up_distance.d"] = "A partir de quantos metros de distância uma criatura que segue você é trazida até você.",
                ["8_following.extra_follow_distance"] = "Distância extra ao seguir",
                ["8_following.extra_follow_distance.d"] = "Criaturas que seguem você param deixando um metro entre elas e você, para que as grandes não empurrem mais você; nunca mais perto que os três metros do jogo. Soma esta quantidade de metros.",
                ["10_more_monsters.everywhere"] = "Em todo lugar",
                ["10_more_monsters.everywhere.d"] = "Quantas criaturas o mundo aberto faz surgir, vezes a quantidade do jogo: quantas de uma espécie podem estar por perto ao mesmo tempo e com que frequência surgem novas. 1 é o do jogo, 2 o dobro. Monstros e animais igualmente; invasões, acampamentos e masmorras ficam como no jogo.",
                ["10_more_monsters.full_mornings"] = "Manhãs cheias",
                ["10_more_monsters.full_mornings.d"] = "Uma criatura do dia espera a noite toda pela sua vez em vez de começar a esperar de novo ao amanhecer, para que as manhãs não fiquem vazias; da mesma forma uma criatura da noite espera o dia todo. No máximo tantas de uma vez quanto o jogo permite dessa espécie.",
                ["10_more_monsters.meadows"] = "Prado",
                ["10_more_monsters.meadows.d"] = "Fator próprio para este bioma, no lugar de “Em todo lugar“. 0 usa “Em todo lugar“.",
                ["10_more_monsters.black_forest"] = "Floresta negra",
                ["10_more_monsters.black_forest.d"] = "Fator próprio para este bioma, no lugar de “Em todo lugar“. 0 usa “Em todo lugar“.",
                ["10_more_monsters.swamp"] = "Pântano",
                ["10_more_monsters.swamp.d"] = "Fator próprio para este bioma, no lugar de “Em todo lugar“. 0 usa “Em todo lugar“.",
                ["10_more_monsters.mountain"] = "Montanha",
                ["10_more_monsters.mountain.d"] = "Fator próprio para este bioma, no lugar de “Em todo lugar“. 0 usa “Em todo lugar“.",
                ["10_more_monsters.plains"] = "Planície",
                ["10_more_monsters.plains.d"] = "Fator próprio para este bioma, no lugar de “Em todo lugar“. 0 usa “Em todo lugar“.",
                ["10_more_monsters.ocean"] = "Oceano",
                ["10_more_monsters.ocean.d"] = "Fator próprio para este bioma, no lugar de “Em todo lugar“. 0 usa “Em todo lugar“.",
                ["10_more_monsters.mistlands"] = "Terras nevoadas",
                ["10_more_monsters.mistlands.d"] = "Fator próprio para este bioma, no lugar de “Em todo lugar“. 0 usa “Em todo lugar“.",
                ["10_more_monsters.ashlands"] = "Terras Cinzentas",
                ["10_more_monsters.ashlands.d"] = "Fator próprio para este bioma, no lugar de “Em todo lugar“. 0 usa “Em todo lugar“.",
                ["10_more_monsters.deep_north"] = "Norte profundo",
                ["10_more_monsters.deep_north.d"] = "Fator próprio para este bioma, no lugar de “Em todo lugar“. 0 usa “Em todo lugar“.",
            };

        /// <summary>
        /// Static field initialisers run in textual order, so German must stay declared above this
        /// field. If it were moved below, Texts would capture null, and For would fail the first
        /// time it touched chosen.Texts.
        /// </summary>
        private static readonly Language GermanTexts = new Language
        {
            Texts = German,
            Name = spec => spec.German,
            Food = "Was es frisst: Prefab-Namen von Gegenständen, durch Kommas getrennt. Leer: nicht zähmbar.",
            GameFood = "Was es frisst: Prefab-Namen von Gegenständen, durch Kommas getrennt. Leer: das Futter des Spiels. Zähmdauer und Nachwuchs bleiben die des Spiels.",
        };

        /// <summary>
        /// Creature names come from Creatures.Brazilian by spec key. A creature not listed there
        /// keeps its English name, so a new spec shows in English until it gets an entry.
        /// </summary>
        private static readonly Language BrazilianTexts = new Language
        {
            Texts = Brazilian,
            Name = spec => Creatures.Brazilian.TryGetValue(spec.Key, out string name) ? name : spec.English,
            Food = "O que ela come: nomes de prefab de itens, separados por vírgulas. Vazio: não domável.",
            GameFood = "O que ela come: nomes de prefab de itens, separados por vírgulas. Vazio: a comida do jogo. Tempo de domar e filhotes ficam como no jogo.",
        };
    }
}
