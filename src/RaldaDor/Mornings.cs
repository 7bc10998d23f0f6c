using System;
using System.Collections.Generic;
using HarmonyLib;

namespace RaldaDor
{
    // A spawn entry whose time of day has not come would have its wait restarted by the game while
    // it is held back. Its stored time is noted before the spawn list is updated and put back after,
    // so it spawns as soon as its own time comes.
    internal static class Mornings
    {
        /// <summary>
        /// One noted entry: the key its time is stored under, and the ticks read before the update.
        /// </summary>
        private struct Kept
        {
            public int Key;
            public long Ticks;
        }

        // The keys the game stores each entry's time under: the group's salt, the prefab's name and
        // the entry's place in the list, counted from one. Made once per list and salt.
        static int[] KeysOf(List<SpawnSystem.SpawnData> spawners, string salt)
        {
            // A list that is reused with another length gets its keys made again, because each key
            // holds the entry's place in the list.
            if (Keys.TryGetValue((spawners, salt), out var made)
                && made.Length == spawners.Count) return made;
            made = new int[spawners.Count];
            for (var i = 0; i < spawners.Count; i++)
            {
                var spawner = spawners[i];
                // For example, the first entry with prefab "Boar" under salt "S" is keyed by the
                // hash of "SBoar1". An entry without a prefab gets 0, and the prefix skips such
                // entries, so that key is never read.
                made[i] = spawner?.m_prefab != null
                    ? StringExtensionMethods.GetStableHashCode(salt + spawner.m_prefab.name + (i + 1))
                    : 0;
            }
            Keys[(spawners, salt)] = made;
            return made;
        }

        static readonly AccessTools.FieldRef<SpawnSystem, ZNetView> View =
            AccessTools.FieldRefAccess<SpawnSystem, ZNetView>("m_nview");

        /// <summary>
        /// The prefix fills this and the postfix of the same call empties it. It is shared, so two
        /// updates must not run interleaved.
        /// </summary>
        static readonly List<Kept> KeptNotes = new List<Kept>(16);

        static readonly Dictionary<(List<SpawnSystem.SpawnData>, string), int[]> Keys =
            new Dictionary<(List<SpawnSystem.SpawnData>, string), int[]>();

        [HarmonyPatch(typeof(SpawnSystem), "UpdateSpawnList")]
        static class KeepPatch
        {
            static void Prefix(SpawnSystem __instance, List<SpawnSystem.SpawnData> spawners,
                               bool eventSpawners, string groupSalt)
            {
                // This is cleared first, so an early return never leaves an earlier call's notes
                // for the postfix.
                KeptNotes.Clear();
                if (eventSpawners || spawners == null || !Settings.KeepWaiting.Value) return;
                var nview = View(__instance);
                var data = nview != null && nview.IsValid() ? nview.GetZDO() : null;
                if (data == null) return;
                var day = EnvMan.IsDay();
                var night = EnvMan.IsNight();
                // While neither day nor night holds, nothing is noted.
                if (!day && !night) return;
                int[] keys = null;

                for (var i = 0; i < spawners.Count; i++)
                {
                    var spawner = spawners[i];
                    if (spawner == null || !spawner.m_enabled || spawner.m_prefab == null) continue;
                    // Not allowed at this time of day: its stored time is noted to be put back.
                    if (day && !spawner.m_spawnAtDay || night && !spawner.m_spawnAtNight)
                    {
                        // Keys are only made once some entry is held back.
                        keys ??= KeysOf(spawners, groupSalt);
                        // An entry with no stored time is noted as 0 and gets 0 back.
                        KeptNotes.Add(new Kept { Key = keys[i], Ticks = data.GetLong(keys[i], 0) });
                    }
                }
            }

            static void Postfix(SpawnSystem __instance)
            {
                if (KeptNotes.Count == 0) return;
                var nview = View(__instance);
                var data = nview != null && nview.IsValid() ? nview.GetZDO() : null;
                if (data != null)
                    foreach (var note in KeptNotes)
                        if (data.GetLong(note.Key, 0) != note.Ticks)
                            data.Set(note.Key, note.Ticks);
                KeptNotes.Clear();
            }
        }
    }
}
