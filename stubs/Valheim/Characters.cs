// Stand-in for the game's creatures: health, level and tamed state kept in the ZDO, damage down to
// death and loot, players, attacks and the look of stars.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
    public enum Faction { Players, AnimalsVeg, ForestMonsters, Undead, MountainMonsters, Boss }

    static readonly List<Character> s_characters = new List<Character>();
    public string m_name = "";
    public float m_health = 10f;
    public Faction m_faction;
    public bool m_boss;
    public Action<int> m_onLevelSet;
    protected ZNetView m_nview;
    protected BaseAI m_baseAI;
    protected CapsuleCollider m_collider;
    protected HitData m_lastHit;
    protected int m_level = 1;
    protected bool m_dead;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void Awake()
    {
        s_characters.Add(this);
        m_nview = GetComponent<ZNetView>();
        m_baseAI = GetComponent<BaseAI>();
        m_collider = GetComponent<CapsuleCollider>();
        m_level = m_nview.GetZDO().GetInt(ZDOVars.s_level, 1);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnDestroy() => s_characters.Remove(this);

    public static List<Character> GetAllCharacters() => s_characters;
    public BaseAI GetBaseAI() => m_baseAI;
    public ZDOID GetZDOID() => m_nview.GetZDO().m_uid;
    public virtual bool IsPlayer() => false;
    public bool IsBoss() => m_boss;
    public virtual bool IsDead() => m_dead;
    public bool IsTamed() => m_nview.IsValid() && m_nview.GetZDO().GetBool(ZDOVars.s_tamed);
    public void SetTamed(bool tamed) => m_nview.GetZDO().Set(ZDOVars.s_tamed, tamed);
    public string GetHoverName() => Localization.instance.Localize(m_name);
    public Vector3 GetCenterPoint() => transform.position + Vector3.up * (m_collider != null ? m_collider.height / 2f : 1f);
    public float GetRadius() => m_collider.radius;

    public int GetLevel() => m_level;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetLevel(int level)
    {
        if (level < 1) return;
        m_level = level;
        m_nview.GetZDO().Set(ZDOVars.s_level, level);
        SetupMaxHealth();
        m_onLevelSet?.Invoke(level);
    }

    // base health times the level
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetupMaxHealth() => SetMaxHealth(GetMaxHealthBase() * m_level);

    public float GetMaxHealthBase() => m_health;
    public float GetMaxHealth() => m_nview.GetZDO().GetFloat(ZDOVars.s_maxHealth, m_health);
    public float GetHealth() => m_nview.GetZDO().GetFloat(ZDOVars.s_health, GetMaxHealth());
    public void SetHealth(float health) => m_nview.GetZDO().Set(ZDOVars.s_health, Mathf.Clamp(health, 0f, GetMaxHealth()));

    public void SetMaxHealth(float health)
    {
        m_nview.GetZDO().Set(ZDOVars.s_maxHealth, health);
        if (GetHealth() > health) SetHealth(health);
    }

    public void Damage(HitData hit)
    {
        if (IsDead() || !m_nview.IsValid()) return;
        m_lastHit = hit;
        if (m_baseAI != null) m_baseAI.OnDamaged(hit);
        ApplyDamage(hit, true, true);
    }

    /// <summary>
    /// Ignores both flags, so no damage text or hit effects appear as in the game; the single
    /// damage sum is subtracted, health is clamped at zero, then death is checked.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ApplyDamage(HitData hit, bool showDamageText, bool triggerEffects)
    {
        SetHealth(GetHealth() - hit.m_damage);
        CheckDeath();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CheckDeath()
    {
        if (!IsDead() && GetHealth() <= 0f) OnDeath();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnDeath()
    {
        m_dead = true;
        var drop = GetComponent<CharacterDrop>();
        if (drop != null) drop.OnDeath();
        ZNetScene.instance.Destroy(gameObject);
    }
}

/// <summary>
/// Adds nothing here; the game's humanoid carries inventory, equipment and attacks.
/// </summary>
public class Humanoid : Character { }

public class Player : Humanoid
{
    public static Player m_localPlayer;
    static readonly List<Player> s_players = new List<Player>();
    public string m_playerName = "Viking";

    public override void Awake()
    {
        base.Awake();
        s_players.Add(this);
        if (m_localPlayer == null) m_localPlayer = this;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        s_players.Remove(this);
    }

    public override bool IsPlayer() => true;
    public static List<Player> GetAllPlayers() => s_players;
    public string GetPlayerName() => m_playerName;

    // dungeons lie far above the world
    public bool InInterior() => transform.position.y > 3000f;

    public void Message(MessageHud.MessageType type, string msg)
    {
        if (MessageHud.instance != null) MessageHud.instance.ShowMessage(type, msg);
    }

    public static Player GetClosestPlayer(Vector3 point, float maxRange)
    {
        Player closest = null;
        foreach (var player in s_players)
            if (Vector3.Distance(player.transform.position, point) <= maxRange
                && (closest == null || Vector3.Distance(player.transform.position, point) < Vector3.Distance(closest.transform.position, point)))
                closest = player;
        return closest;
    }

    // a player lies dead until it respawns
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnDeath() => m_dead = true;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSpawned()
    {
        m_dead = false;
        SetHealth(GetMaxHealth());
    }
}

public class HitData
{
    public float m_damage;
    public ZDOID m_attacker;

    public void SetAttacker(Character attacker) => m_attacker = attacker.GetZDOID();
    public Character GetAttacker() => ZNetScene.instance.FindInstance(m_attacker)?.GetComponent<Character>();
}

public class Attack
{
    Humanoid m_character;

    public bool Start(Humanoid character)
    {
        m_character = character;
        return true;
    }

    // half a base for each star
    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetLevelDamageFactor() => 1f + (m_character.GetLevel() - 1) * 0.5f;
}

public class CharacterDrop : MonoBehaviour
{
    public class Drop
    {
        public GameObject m_prefab;
        public int m_amountMin = 1, m_amountMax = 1;
        public float m_chance = 1f;
        public bool m_levelMultiplier = true;
    }

    public List<Drop> m_drops = new List<Drop>();
    Character m_character;

    void Awake() => m_character = GetComponent<Character>();

    // each star doubles what a drop gives
    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<KeyValuePair<GameObject, int>> GenerateDropList()
    {
        var list = new List<KeyValuePair<GameObject, int>>();
        int level = m_character != null ? m_character.GetLevel() : 1;
        int multiplier = Mathf.Max(1, (int)Mathf.Pow(2f, level - 1));
        foreach (var drop in m_drops)
        {
            if (UnityEngine.Random.value > drop.m_chance) continue;
            int amount = UnityEngine.Random.Range(drop.m_amountMin, drop.m_amountMax + 1);
            if (drop.m_levelMultiplier) amount *= multiplier;
            if (amount > 0) list.Add(new KeyValuePair<GameObject, int>(drop.m_prefab, amount));
        }
        return list;
    }

    public void OnDeath()
    {
        foreach (var pair in GenerateDropList())
            Instantiate(pair.Key, transform.position + Vector3.up, Quaternion.identity).GetComponent<ItemDrop>().m_itemData.m_stack = pair.Value;
    }
}

public class LevelEffects : MonoBehaviour
{
    public class LevelSetup
    {
        public float m_scale = 1f, m_hue, m_saturation, m_value;
    }

    public List<LevelSetup> m_levelSetups = new List<LevelSetup>();
    Character m_character;

    void Awake()
    {
        m_character = GetComponentInParent<Character>();
        m_character.m_onLevelSet += SetupLevelVisualization;
        SetupLevelVisualization(m_character.GetLevel());
    }

    /// <summary>
    /// Only sets the scale from the setup for the level; the game's version also tints the
    /// creature's renderers and turns on the setup's objects.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetupLevelVisualization(int level)
    {
        if (level <= 1 || m_levelSetups.Count < level - 1) return;
        float scale = m_levelSetups[level - 2].m_scale;
        transform.localScale = new Vector3(scale, scale, scale);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GetColorChanges(out float hue, out float saturation, out float value)
    {
        int level = m_character.GetLevel();
        var setup = level > 1 && m_levelSetups.Count >= level - 1 ? m_levelSetups[level - 2] : new LevelSetup();
        hue = setup.m_hue;
        saturation = setup.m_saturation;
        value = setup.m_value;
    }
}
