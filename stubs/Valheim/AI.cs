// Stand-in for the game's creature minds on flat open ground: walking, looking, following,
// alertness, and who is whose enemy; monsters eat what they consume, animals keep calm.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class BaseAI : MonoBehaviour
{
    public static List<BaseAI> BaseAIInstances { get; } = new List<BaseAI>();
    public float m_viewRange = 20f, m_walkSpeed = 2f, m_runSpeed = 6f;
    protected Character m_character;
    protected ZSyncAnimation m_animator;
    protected ZNetView m_nview;
    protected Character m_targetCreature;
    Rigidbody m_body;
    bool m_alerted;
    Vector3 m_lookDir = Vector3.forward;

    public virtual void Awake()
    {
        m_character = GetComponent<Character>();
        m_animator = GetComponent<ZSyncAnimation>();
        m_nview = GetComponent<ZNetView>();
        m_body = GetComponent<Rigidbody>();
        if (m_nview.GetZDO().GetLong(ZDOVars.s_spawnTime) == 0L) m_nview.GetZDO().Set(ZDOVars.s_spawnTime, ZNet.instance.GetTime().Ticks);
        BaseAIInstances.Add(this);
    }

    void OnDestroy() => BaseAIInstances.Remove(this);

    void Update()
    {
        if (m_nview.IsOwner()) UpdateAI(Time.deltaTime);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual bool UpdateAI(float dt) => m_nview.IsValid() && m_nview.IsOwner() && !m_character.IsDead();

    public TimeSpan GetTimeSinceSpawned() => ZNet.instance.GetTime() - new DateTime(m_nview.GetZDO().GetLong(ZDOVars.s_spawnTime));

    internal void OnDamaged(HitData hit)
    {
        SetAlerted(true);
        m_targetCreature = hit.GetAttacker();
    }

    public void SetAlerted(bool alert) => m_alerted = alert;
    public bool IsAlerted() => m_alerted;
    public bool HaveTarget() => m_targetCreature != null;
    public void StopMoving() => m_body.linearVelocity = Vector3.zero;

    // nothing stands in the way on open ground
    public bool HavePath(Vector3 target) => true;

    /// <summary>
    /// Stands still here, while the game's idle movement wanders about.
    /// </summary>
    public void IdleMovement(float dt) => StopMoving();

    public bool MoveTo(float dt, Vector3 point, float dist, bool run)
    {
        var away = point - transform.position;
        away.y = 0f;
        if (away.magnitude <= Mathf.Max(dist, 0.1f))
        {
            StopMoving();
            return true;
        }
        // the body carries it there, without passing the point this frame
        m_lookDir = away.normalized;
        m_body.linearVelocity = m_lookDir * Mathf.Min(run ? m_runSpeed : m_walkSpeed, away.magnitude / dt);
        return false;
    }

    public void LookAt(Vector3 point)
    {
        var toward = point - transform.position;
        toward.y = 0f;
        if (toward.sqrMagnitude > 1e-6f) m_lookDir = toward.normalized;
    }

    public bool IsLookingAt(Vector3 point, float minAngle, bool inverted)
    {
        var toward = point - transform.position;
        toward.y = 0f;
        if (toward.sqrMagnitude < 1e-6f) return true;
        var dir = toward.normalized * (inverted ? -1f : 1f);
        float dot = Mathf.Clamp(dir.x * m_lookDir.x + dir.z * m_lookDir.z, -1f, 1f);
        return MathF.Acos(dot) / Mathf.Deg2Rad <= minAngle;
    }

    // walks after what it follows, and stands still within three metres
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Follow(GameObject go, float dt)
    {
        float distance = Vector3.Distance(go.transform.position, transform.position);
        if (distance < 3f) StopMoving();
        else MoveTo(dt, go.transform.position, 0f, distance > 10f);
    }

    // other factions are enemies; a tame stands with the players, and leaves its own kind alone
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool IsEnemy(Character a, Character b)
    {
        if (a == b) return false;
        var fa = a.m_faction;
        var fb = b.m_faction;
        if (a.IsTamed() != b.IsTamed() && fa == fb) return false;
        if (a.IsTamed()) fa = Character.Faction.Players;
        if (b.IsTamed()) fb = Character.Faction.Players;
        return fa != fb;
    }
}

public class MonsterAI : BaseAI
{
    public List<ItemDrop> m_consumeItems = new List<ItemDrop>();
    public float m_consumeRange = 2f, m_consumeSearchRange = 10f;
    public Action<ItemDrop> m_onConsumedItem;
    GameObject m_follow;
    ItemDrop m_consumeTarget;
    static readonly Collider[] s_hits = new Collider[64];

    public GameObject GetFollowTarget() => m_follow;

    public void SetFollowTarget(GameObject go)
    {
        m_follow = go;
        var player = go != null ? go.GetComponent<Player>() : null;
        m_nview.GetZDO().Set(ZDOVars.s_follow, player != null ? player.GetPlayerName() : "");
    }

    /// <summary>
    /// Only eats, follows or idles here; it never hunts or attacks the target set by damage, unlike
    /// the game's monsters, which fight their enemies.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override bool UpdateAI(float dt)
    {
        if (!base.UpdateAI(dt)) return false;
        if (UpdateConsumeItem(dt)) return true;
        if (m_follow != null) Follow(m_follow, dt);
        else IdleMovement(dt);
        return true;
    }

    // a hungry tame, or one being tamed, walks to the nearest item it eats and eats it
    bool UpdateConsumeItem(float dt)
    {
        var tame = GetComponent<Tameable>();
        if (tame == null || m_consumeItems.Count == 0 || !tame.IsHungry()) return false;
        if (m_consumeTarget == null) m_consumeTarget = FindClosestConsumableItem();
        if (m_consumeTarget == null) return false;
        var point = m_consumeTarget.transform.position;
        if (!MoveTo(dt, point, m_consumeRange, false)) return true;
        LookAt(point);
        if (m_consumeTarget.RemoveOne()) m_onConsumedItem?.Invoke(m_consumeTarget);
        m_consumeTarget = null;
        return true;
    }

    ItemDrop FindClosestConsumableItem()
    {
        ItemDrop closest = null;
        int found = Physics.OverlapSphereNonAlloc(transform.position, m_consumeSearchRange, s_hits, LayerMask.GetMask("item"));
        for (int i = 0; i < found; i++)
        {
            var item = s_hits[i].GetComponent<ItemDrop>();
            if (item != null && m_consumeItems.Exists(c => c.m_itemData.m_shared.m_name == item.m_itemData.m_shared.m_name)
                && (closest == null || Vector3.Distance(item.transform.position, transform.position) < Vector3.Distance(closest.transform.position, transform.position)))
                closest = item;
        }
        return closest;
    }
}

public class AnimalAI : BaseAI
{
    public float m_timeToSafe = 4f;
    float m_inDangerTimer;

    // calms down a while after the danger
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override bool UpdateAI(float dt)
    {
        // Stands still even while alerted, where the game's animals run from danger; the timer
        // only clears the alert once it passes m_timeToSafe.
        if (!base.UpdateAI(dt)) return false;
        if (IsAlerted() && (m_inDangerTimer += dt) > m_timeToSafe)
        {
            m_inDangerTimer = 0f;
            SetAlerted(false);
        }
        IdleMovement(dt);
        return true;
    }
}
