// Stand-in for the game's world: flat ground in rings of biomes, day and night from the world's
// time, the game's start and respawn, and the spawners.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Stands in for terrain, time of day and spawning: SpawnSystem polls every four seconds, counts
/// live creatures through BaseAI and places new ones at random points whose WorldGenerator ring
/// matches the entry's biome, while Game.StartWorld builds the managers on one object and spawns
/// the local player.
/// </summary>
public class Heightmap
{
    [Flags]
    public enum Biome { None = 0, Meadows = 1, Swamp = 2, Mountain = 4, BlackForest = 8, Plains = 16, AshLands = 32, DeepNorth = 64, Ocean = 256, Mistlands = 512 }
}

public class WorldGenerator
{
    public static WorldGenerator instance;
    static readonly Heightmap.Biome[] Rings =
    {
        Heightmap.Biome.Meadows, Heightmap.Biome.BlackForest, Heightmap.Biome.Swamp, Heightmap.Biome.Mountain,
        Heightmap.Biome.Plains, Heightmap.Biome.Mistlands, Heightmap.Biome.AshLands, Heightmap.Biome.DeepNorth,
    };

    // a ring of a thousand metres each, from the world's middle outward, and the ocean beyond
    public Heightmap.Biome GetBiome(Vector3 point)
    {
        int ring = (int)(MathF.Sqrt(point.x * point.x + point.z * point.z) / 1000f);
        return ring < Rings.Length ? Rings[ring] : Heightmap.Biome.Ocean;
    }
}

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;
    void Awake() => instance = this;

    // the ground is flat at zero
    public bool GetSolidHeight(Vector3 p, out float height, int heightMargin = 1000)
    {
        height = 0f;
        return true;
    }
}

public static class EnvMan
{
    const double DayLength = 1800;

    // the middle half of each day is day, the rest night
    public static bool IsDay()
    {
        double fraction = ZNet.instance.m_netTime % DayLength / DayLength;
        return fraction >= 0.25 && fraction < 0.75;
    }

    public static bool IsNight() => !IsDay();
}

public class Game : MonoBehaviour
{
    public static Game instance;
    public Vector3 m_spawnPoint;

    void Awake()
    {
        instance = this;
        WorldGenerator.instance = new WorldGenerator();
    }

    // the game's start, where mods register what they need in the world
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start() { }

    public Player SpawnPlayer(Vector3 spawnPoint) =>
        Instantiate(ZNetScene.instance.GetPrefab("Player"), spawnPoint, Quaternion.identity).GetComponent<Player>();

    /// <summary>
    /// Moves the current player back at once and calls OnSpawned, whereas the game respawns after a
    /// delay with a new player object.
    /// </summary>
    public void RequestRespawn()
    {
        var player = Player.m_localPlayer;
        player.transform.position = m_spawnPoint;
        player.OnSpawned();
    }

    /// <summary>The host's start of a world: the game's managers, then the local player at the spawn point.</summary>
    public static Player StartWorld()
    {
        new GameObject("_GameMain", typeof(ZNet), typeof(ObjectDB), typeof(ZNetScene), typeof(ZoneSystem), typeof(MessageHud), typeof(EnemyHud), typeof(Game));
        return instance.SpawnPlayer(instance.m_spawnPoint);
    }

    public static void StopWorld()
    {
        foreach (var component in Frames.Live.ToArray())
            if (component.transform.root.name != "BepInEx_Manager") Destroy(component.transform.root.gameObject);
        Player.m_localPlayer = null;
    }
}

public class SpawnSystemList
{
    public List<SpawnSystem.SpawnData> m_spawners = new List<SpawnSystem.SpawnData>();
}

public class AltBiome
{
    public List<SpawnSystem.SpawnData> m_spawn = new List<SpawnSystem.SpawnData>();
}

public static class AltBiomeList
{
    public static List<AltBiome> m_altBiomes = new List<AltBiome>();
}

public class SpawnSystem : MonoBehaviour
{
    public class SpawnData
    {
        public GameObject m_prefab;
        public bool m_enabled = true, m_spawnAtDay = true, m_spawnAtNight = true;
        public Heightmap.Biome m_biome;
        public int m_maxSpawned = 1, m_minLevel = 1, m_maxLevel = 1;
        public float m_spawnInterval = 100f, m_levelUpChance = 10f;
    }

    public List<SpawnSystemList> m_spawnLists = new List<SpawnSystemList>();
    public float m_spawnRadius = 32f;
    ZNetView m_nview;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        InvokeRepeating(nameof(UpdateSpawning), 4f, 4f);
    }

    void UpdateSpawning()
    {
        foreach (var list in m_spawnLists) UpdateSpawnList(list.m_spawners, ZNet.instance.GetTime(), false, "");
    }

    // each entry waits its interval, kept in the ZDO, then spawns as many as that allows below its most;
    // outside its time of day its wait starts again
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateSpawnList(List<SpawnData> spawners, DateTime currentTime, bool eventSpawners, string groupSalt)
    {
        var zdo = m_nview.GetZDO();
        for (int i = 0; i < spawners.Count; i++)
        {
            var data = spawners[i];
            if (!data.m_enabled || data.m_prefab == null) continue;
            int key = (groupSalt + data.m_prefab.name + (i + 1)).GetStableHashCode();
            double waited = (currentTime - new DateTime(zdo.GetLong(key))).TotalSeconds;
            int count = Mathf.Min(data.m_maxSpawned, (int)(waited / data.m_spawnInterval));
            if (count <= 0) continue;
            zdo.Set(key, currentTime.Ticks);
            if (!(data.m_spawnAtDay && EnvMan.IsDay() || data.m_spawnAtNight && EnvMan.IsNight())) continue;
            for (int n = 0; n < count && GetNrOfInstances(data.m_prefab, transform.position, m_spawnRadius * 2f, false, false) < data.m_maxSpawned; n++)
            {
                var point = transform.position + new Vector3(UnityEngine.Random.Range(-m_spawnRadius, m_spawnRadius), 0f, UnityEngine.Random.Range(-m_spawnRadius, m_spawnRadius));
                if ((WorldGenerator.instance.GetBiome(point) & data.m_biome) != 0) Spawn(data, point, eventSpawners);
            }
        }
    }

    /// <summary>
    /// The eventSpawner argument is ignored here, whereas the game marks creatures from event
    /// spawners as event creatures.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    void Spawn(SpawnData critter, Vector3 spawnPoint, bool eventSpawner)
    {
        var character = Instantiate(critter.m_prefab, spawnPoint, Quaternion.identity).GetComponent<Character>();
        int level = critter.m_minLevel;
        while (level < critter.m_maxLevel && UnityEngine.Random.Range(0f, 100f) <= critter.m_levelUpChance) level++;
        if (character != null && level > 1) character.SetLevel(level);
    }

    // the creatures of a prefab within range; with procreationOnly, not those that cannot breed now
    public static int GetNrOfInstances(GameObject prefab, Vector3 center, float maxRange, bool eventCreaturesOnly, bool procreationOnly)
    {
        string name = prefab.name + "(Clone)";
        int count = 0;
        foreach (var ai in BaseAI.BaseAIInstances)
        {
            if (ai.gameObject.name != name || maxRange > 0f && Vector3.Distance(center, ai.transform.position) > maxRange) continue;
            var procreation = ai.GetComponent<Procreation>();
            // With eventCreaturesOnly, every creature is skipped and the count is 0, whereas the
            // game counts only event creatures.
            if (eventCreaturesOnly || procreationOnly && procreation != null && !procreation.ReadyForProcreation()) continue;
            count++;
        }
        return count;
    }
}

public class CreatureSpawner : MonoBehaviour
{
    public GameObject m_creaturePrefab;
    public int m_minLevel = 1, m_maxLevel = 1;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ZNetView Spawn() => Place(m_creaturePrefab, transform.position, m_minLevel, m_maxLevel);

    internal static ZNetView Place(GameObject prefab, Vector3 at, int minLevel, int maxLevel)
    {
        var go = Instantiate(prefab, at, Quaternion.identity);
        int level = UnityEngine.Random.Range(minLevel, maxLevel + 1);
        if (level > 1) go.GetComponent<Character>().SetLevel(level);
        return go.GetComponent<ZNetView>();
    }
}

public class SpawnArea : MonoBehaviour
{
    public GameObject m_prefab;
    public int m_minLevel = 1, m_maxLevel = 1;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool SpawnOne() => CreatureSpawner.Place(m_prefab, transform.position, m_minLevel, m_maxLevel) != null;
}

public class TriggerSpawner : MonoBehaviour
{
    public GameObject m_prefab;
    public int m_minLevel = 1, m_maxLevel = 1;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Spawn() => CreatureSpawner.Place(m_prefab, transform.position, m_minLevel, m_maxLevel);
}
