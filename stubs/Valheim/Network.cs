// Stand-in for the game's network: one session that is server and owner of everything. ZDOs keep
// values by int key; RPCs reach their handlers at once; ZNetScene holds the prefabs and instances.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Keeps all networked state in this one process: each ZNetView's Awake creates a ZDO through
/// ZDOMan and files it in ZNetScene, and OnDestroy removes it there and invalidates it, so ZNet
/// (which sets up ZDOMan) and ZNetScene must have woken before any ZNetView does.
/// </summary>
public struct ZDOID
{
    public long UserID;
    public uint ID;
    public ZDOID(long userID, uint id) { UserID = userID; ID = id; }
    public static bool operator ==(ZDOID a, ZDOID b) => a.UserID == b.UserID && a.ID == b.ID;
    public static bool operator !=(ZDOID a, ZDOID b) => !(a == b);
    public override bool Equals(object other) => other is ZDOID id && id == this;
    public override int GetHashCode() => HashCode.Combine(UserID, ID);
}

public class ZDO
{
    public ZDOID m_uid;
    internal int m_prefab;
    internal long m_owner;
    internal bool m_valid = true;
    readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();
    readonly Dictionary<int, int> m_ints = new Dictionary<int, int>();
    readonly Dictionary<int, long> m_longs = new Dictionary<int, long>();
    readonly Dictionary<int, string> m_strings = new Dictionary<int, string>();

    public bool Persistent => true;
    public bool IsValid() => m_valid;
    public int GetPrefab() => m_prefab;
    public void SetOwner(long uid) => m_owner = uid;

    // moves the instance of this ZDO along with it
    public void SetPosition(Vector3 pos)
    {
        var view = ZNetScene.instance != null ? ZNetScene.instance.FindInstance(this) : null;
        if (view != null) view.transform.position = pos;
    }

    public void Set(int hash, float value) => m_floats[hash] = value;
    public void Set(int hash, int value) => m_ints[hash] = value;
    public void Set(int hash, long value) => m_longs[hash] = value;
    public void Set(int hash, string value) => m_strings[hash] = value;
    public void Set(int hash, bool value) => m_ints[hash] = value ? 1 : 0;
    public float GetFloat(int hash, float defaultValue = 0f) => m_floats.TryGetValue(hash, out var v) ? v : defaultValue;
    public int GetInt(int hash, int defaultValue = 0) => m_ints.TryGetValue(hash, out var v) ? v : defaultValue;
    public long GetLong(int hash, long defaultValue = 0L) => m_longs.TryGetValue(hash, out var v) ? v : defaultValue;
    public string GetString(int hash, string defaultValue = "") => m_strings.TryGetValue(hash, out var v) ? v : defaultValue;
    public bool GetBool(int hash, bool defaultValue = false) => GetInt(hash, defaultValue ? 1 : 0) != 0;
}

public class ZDOMan
{
    public static ZDOMan instance;
    // one sector holds the whole stand-in world
    List<ZDO>[] m_objectsBySector = { new List<ZDO>() };
    uint m_nextUid = 1;

    public static long GetSessionID() => ZNet.SessionID;

    public ZDO CreateNewZDO(int prefab)
    {
        var zdo = new ZDO { m_uid = new ZDOID(GetSessionID(), m_nextUid++), m_prefab = prefab, m_owner = GetSessionID() };
        m_objectsBySector[0].Add(zdo);
        return zdo;
    }

    public void DestroyZDO(ZDO zdo)
    {
        zdo.m_valid = false;
        m_objectsBySector[0].Remove(zdo);
    }
}

public class ZNetPeer
{
    public long m_uid;
    public string m_playerName;
    public Vector3 m_refPos;
}

public class ZNet : MonoBehaviour
{
    public const long SessionID = 1;
    public static ZNet instance;
    public double m_netTime = 3600;
    readonly List<ZNetPeer> m_peers = new List<ZNetPeer>();

    void Awake()
    {
        instance = this;
        ZDOMan.instance = new ZDOMan();
        ZRoutedRpc.instance = new ZRoutedRpc();
    }

    void Update() => m_netTime += Time.deltaTime;

    public DateTime GetTime() => new DateTime(2000, 1, 1).AddSeconds(m_netTime);
    public void SetNetTime(double time) => m_netTime = time;
    public bool IsServer() => true;
    public bool IsDedicated() => false;
    public ZNetPeer GetPeer(long uid) => m_peers.Find(p => p.m_uid == uid);
}

public class ZNetView : MonoBehaviour
{
    public static long Everybody = 0;
    ZDO m_zdo;
    Dictionary<string, Delegate> m_functions;

    void Awake()
    {
        m_functions = new Dictionary<string, Delegate>();
        m_zdo = ZDOMan.instance.CreateNewZDO(Utils.GetPrefabName(gameObject).GetStableHashCode());
        ZNetScene.instance.m_instances[m_zdo] = this;
    }

    void OnDestroy()
    {
        if (m_zdo == null) return;
        ZNetScene.instance?.m_instances.Remove(m_zdo);
        ZDOMan.instance.DestroyZDO(m_zdo);
    }

    public bool IsValid() => m_zdo != null && m_zdo.IsValid();
    public bool IsOwner() => IsValid() && m_zdo.m_owner == ZDOMan.GetSessionID();
    public ZDO GetZDO() => m_zdo;

    public void Register<T>(string name, Action<long, T> f) => m_functions[name] = f;
    public void Register<T, U>(string name, Action<long, T, U> f) => m_functions[name] = f;

    public void InvokeRPC(string method, params object[] parameters) => InvokeRPC(m_zdo.m_owner, method, parameters);

    /// <summary>
    /// The targetID is ignored: the handler runs in this process at once, with this session as the
    /// sender, whereas the game sends the call to the target peer.
    /// </summary>
    public void InvokeRPC(long targetID, string method, params object[] parameters)
    {
        if (IsValid() && m_functions.TryGetValue(method, out var f))
            f.DynamicInvoke(parameters.Prepend(ZDOMan.GetSessionID()).ToArray());
    }
}

public class ZRoutedRpc
{
    public static ZRoutedRpc instance;
    readonly Dictionary<string, Delegate> m_functions = new Dictionary<string, Delegate>();

    public void Register<T>(string name, Action<long, T> f) => m_functions[name] = f;

    // to the server, which is this session
    public void InvokeRoutedRPC(string methodName, params object[] parameters)
    {
        if (m_functions.TryGetValue(methodName, out var f))
            f.DynamicInvoke(parameters.Prepend(ZDOMan.GetSessionID()).ToArray());
    }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();
    internal readonly Dictionary<ZDO, ZNetView> m_instances = new Dictionary<ZDO, ZNetView>();

    void Awake()
    {
        instance = this;
        m_prefabs.AddRange(Prefabs.Creatures());
    }

    public GameObject GetPrefab(string name) => m_prefabs.Find(p => p.name == name);
    public GameObject GetPrefab(int hash) => m_prefabs.Find(p => p.name.GetStableHashCode() == hash);
    public ZNetView FindInstance(ZDO zdo) => m_instances.TryGetValue(zdo, out var view) ? view : null;
    public GameObject FindInstance(ZDOID id) => m_instances.FirstOrDefault(p => p.Key.m_uid == id).Value?.gameObject;
    public void Destroy(GameObject go) => UnityEngine.Object.Destroy(go);
}

public static class ZDOVars
{
    public static readonly int s_follow = "follow".GetStableHashCode();
    public static readonly int s_tamed = "tamed".GetStableHashCode();
    public static readonly int s_tameLastFeeding = "TameLastFeeding".GetStableHashCode();
    public static readonly int s_tameTimeLeft = "TameTimeLeft".GetStableHashCode();
    public static readonly int s_health = "health".GetStableHashCode();
    public static readonly int s_maxHealth = "max_health".GetStableHashCode();
    public static readonly int s_level = "level".GetStableHashCode();
    public static readonly int s_pregnant = "pregnant".GetStableHashCode();
    public static readonly int s_spawnTime = "spawntime".GetStableHashCode();
}

public class ZSyncAnimation : MonoBehaviour
{
    public static int GetHash(string name) => name.GetStableHashCode();

    // kept in the ZDO, where every peer reads it
    public void SetBool(int hash, bool value) => GetComponent<ZNetView>().GetZDO().Set(438569 + hash, value);
}

public static class StringExtensionMethods
{
    // FNV-1a over the characters: the same number for the same text in every run
    public static int GetStableHashCode(this string str)
    {
        // FNV-1a differs from the game's own stable string hash, so the keys made here are not the
        // numbers the game gives the same text.
        uint hash = 2166136261;
        foreach (char c in str) hash = (hash ^ c) * 16777619;
        return (int)hash;
    }
}

public static class Utils
{
    public static string GetPrefabName(GameObject gameObject)
    {
        var name = gameObject.name;
        int clone = name.IndexOf("(Clone)", StringComparison.Ordinal);
        return clone >= 0 ? name.Substring(0, clone) : name;
    }
}
