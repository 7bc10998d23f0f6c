/*
 * Checks the mod's effect on the game's spawn system. System builds a spawn controller at a given
 * x from spawn entries, Data makes an entry for one prefab in one biome at a fixed level, and
 * Spawned finds the live clones by instance name. Tests either let time run and read the spawned
 * creatures' levels, or change a setting and read the scaled fields of the same SpawnData objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace RaldaDor.Tests;

public class SpawnTests
{
    private static SpawnSystem System(float x, params SpawnSystem.SpawnData[] spawners)
    {
        var go = new GameObject("_ZoneCtrl");
        // The object stays inactive while components and the spawn list are added, so SpawnSystem
        // starts up only once its list is complete.
        go.SetActive(false);
        go.AddComponent<ZNetView>();
        var system = go.AddComponent<SpawnSystem>();
        system.m_spawnLists.Add(new SpawnSystemList { m_spawners = spawners.ToList() });
        go.transform.position = new Vector3(x, 0f, 0f);
        go.SetActive(true);
        return system;
    }

    /// <summary>
    /// Equal min and max level make the game's own roll always land on that level.
    /// </summary>
    private static SpawnSystem.SpawnData Data(string prefab, Heightmap.Biome biome, int level = 1) => new()
    {
        m_prefab = ZNetScene.instance.GetPrefab(prefab), m_biome = biome, m_minLevel = level, m_maxLevel = level, m_spawnInterval = 100f,
    };

    private static IEnumerable<Character> Spawned(string prefab) =>
        Character.GetAllCharacters().Where(c => c.gameObject.name == prefab + "(Clone)");

    [Fact]
    public void Two_star_spawns_roll_up_to_their_biomes_most_but_a_boss_never()
    {
        Host.NewWorld();
        // At 100% every star roll succeeds: the level 3 Mountain deer climbs to 6, five stars,
        // while the boss and the Meadows troll stay at 3.
        Host.Set("4 - Wild stars", "Chance per star", 100f);
        System(3500f, Data("Deer", Heightmap.Biome.Mountain, 3), Data("Eikthyr", Heightmap.Biome.Mountain, 3));
        System(500f, Data("Troll", Heightmap.Biome.Meadows, 3));
        Host.Run(5f);
        Assert.Equal(6, Spawned("Deer").Single().GetLevel());
        Assert.Equal(3, Spawned("Eikthyr").Single().GetLevel());
        Assert.Equal(3, Spawned("Troll").Single().GetLevel());
    }

    [Fact]
    public void More_monsters_scales_caps_and_intervals_at_once()
    {
        Host.NewWorld();
        SpawnSystem.SpawnData data = Data("Deer", Heightmap.Biome.Meadows);
        data.m_maxSpawned = 3;
        System(500f, data);
        // Everywhere 2 doubles the cap from 3 to 6 and halves the interval from 100 to 50.
        Host.Set("10 - More monsters", "Everywhere", 2f);
        Assert.Equal(6, data.m_maxSpawned);
        Assert.Equal(50f, data.m_spawnInterval);
        // Meadows 3 then gives 3 × 3 = 9, not 18, so the biome factor takes the place of
        // Everywhere rather than multiplying with it.
        Host.Set("10 - More monsters", "Meadows", 3f);
        Assert.Equal(9, data.m_maxSpawned);
    }

    [Fact]
    public void A_day_creature_keeps_its_wait_through_the_night()
    {
        Host.NewWorld();
        ZNet.instance.SetNetTime(1800 * 10);
        SpawnSystem.SpawnData day = Data("Deer", Heightmap.Biome.Meadows);
        day.m_spawnAtNight = false;
        SpawnSystem system = System(500f, day);
        ZDO zdo = system.GetComponent<ZNetView>().GetZDO();
        // The controller keeps the last spawn time for this entry in its ZDO under this key.
        int key = "Deer1".GetStableHashCode();
        DateTime now = ZNet.instance.GetTime();
        long waiting = now.AddSeconds(-500).Ticks;
        zdo.Set(key, waiting);
        // With Full mornings at its default, an update at this hour leaves the stored time 500 s
        // back unchanged; turned off, the update writes the current time.
        system.UpdateSpawnList(system.m_spawnLists[0].m_spawners, now, false, "");
        Assert.Equal(waiting, zdo.GetLong(key));

        Host.Set("10 - More monsters", "Full mornings", false);
        system.UpdateSpawnList(system.m_spawnLists[0].m_spawners, now, false, "");
        Assert.Equal(now.Ticks, zdo.GetLong(key));
    }
}
