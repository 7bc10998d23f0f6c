using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace RaldaDor;

// One factor per biome scales each spawner's cap up and its interval down, from the values the game first set.
internal static class Spawns
{
    /// <summary>
    /// Both the normal and the alternative spawn lists are taken each time a SpawnSystem wakes, so
    /// lists it shares with other instances are seen more than once.
    /// </summary>
    [HarmonyPatch(typeof(SpawnSystem), "Awake")]
    private static class Adopt
    {
        private static void Postfix(SpawnSystem __instance)
        {
            foreach (SpawnSystemList list in __instance.m_spawnLists)
            {
                if (list != null)
                {
                    Take(list.m_spawners);
                }
            }
            // The alternative biomes hold spawners of their own, so they are taken too.
            foreach (AltBiome biome in AltBiomeList.m_altBiomes)
            {
                if (biome != null)
                {
                    Take(biome.m_spawn);
                }
            }
        }
    }

    // Keyed by the spawner itself, held for one running game and never saved.
    private static readonly Dictionary<SpawnSystem.SpawnData, Original> Originals = new();

    /// <summary>
    /// Remembers how many spawners each list held when it was last taken, so a list that has grown
    /// is walked again.
    /// </summary>
    private static readonly Dictionary<List<SpawnSystem.SpawnData>, int> Lists = new();

    public static void Refresh(string section)
    {
        // Factors are always applied to the stored originals, so refreshing any number of times
        // never compounds the scaling.
        if (section == Settings.MonstersSectionName && Originals.Count > 0)
        {
            ApplyAll();
        }
    }

    private static void Take(List<SpawnSystem.SpawnData> list)
    {
        if (list == null)
        {
            return;
        }

        // A list already taken with the same number of spawners is left alone.
        if (Lists.TryGetValue(list, out int count) && count == list.Count)
        {
            return;
        }

        Lists[list] = list.Count;
        foreach (SpawnSystem.SpawnData data in list)
        {
            // A spawner already stored keeps its first values and is not scaled a second time.
            if (data != null && !Originals.ContainsKey(data))
            {
                Originals[data] = new Original { Max = data.m_maxSpawned, Interval = data.m_spawnInterval };
                Apply(data, Originals[data]);
            }
        }
    }

    private static void ApplyAll()
    {
        foreach (KeyValuePair<SpawnSystem.SpawnData, Original> pair in Originals)
        {
            Apply(pair.Key, pair.Value);
        }
    }

    private static void Apply(SpawnSystem.SpawnData data, Original original)
    {
        float factor = Factor(data.m_biome);
        // A cap of zero stays zero, and a positive cap never falls below one. For example, a cap
        // of 3 at factor 0.25 gives 1, and a cap of 4 at factor 1.5 gives 6.
        data.m_maxSpawned = original.Max > 0 ? Mathf.Max(1, Mathf.RoundToInt(original.Max * factor)) : 0;
        // The clamp in Factor keeps the divisor at 0.25 or more. For example, an interval of 200
        // at factor 2 becomes 100.
        data.m_spawnInterval = original.Interval / factor;
    }

    private static float Factor(Heightmap.Biome biomes)
    {
        float global = Settings.Monsters.Value;
        float value = 0f;
        bool any = false;
        foreach (KeyValuePair<Heightmap.Biome, BepInEx.Configuration.ConfigEntry<float>> pair in Settings.BiomeMonsters)
        {
            // The biome is a set of flags, so a spawner may match several settings.
            if ((biomes & pair.Key) == 0)
            {
                continue;
            }

            float biome = pair.Value.Value;
            float v = biome > 0f ? biome : global;
            // The largest factor among the matched biomes wins. A biome set to zero or below
            // counts as the global value.
            value = any ? Mathf.Max(value, v) : v;
            any = true;
        }

        // With global 1, Meadows 2 and Forest 0, a spawner for both biomes gets max(2, 1) = 2.
        return Mathf.Clamp(any ? value : global, 0.25f, 5f);
    }

    // The maximum and interval as the game set them on first sight, before any factor scaled them.
    private struct Original
    {
        public int Max;
        public float Interval;
    }
}
