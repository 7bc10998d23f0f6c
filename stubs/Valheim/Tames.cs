// Stand-in for the game's taming: a Tameable is hungry once its fed time has passed since it last ate,
// and every 3 s takes time off while fed and calm until it is tamed; commands; breeding and growing up.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Imitates the game's taming, commands, breeding and growing up, each driven by InvokeRepeating
/// timers started in Awake; Tameable and Procreation keep their state on the object's ZDO.
/// EffectList.Create here makes nothing, while the game's spawns the listed effect prefabs.
/// </summary>
public class EffectList
{
    // effects are sights and sounds only
    public void Create(Vector3 basePos, Quaternion baseRot) { }
}

public class Sadle : MonoBehaviour
{
    public Character m_user;
    public bool HaveValidUser() => m_user != null && !m_user.IsDead();
}

public class Tameable : MonoBehaviour
{
    public float m_fedDuration = 30f, m_tamingTime = 1800f;
    public bool m_commandable;
    public EffectList m_sootheEffect = new EffectList(), m_tamedEffect = new EffectList();
    public Sadle m_saddle;
    public float m_unsummonDistance, m_unsummonOnOwnerLogoutSeconds;
    Character m_character;
    MonsterAI m_monsterAI;
    ZNetView m_nview;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_character = GetComponent<Character>();
        m_monsterAI = GetComponent<MonsterAI>();
        if (m_monsterAI != null) m_monsterAI.m_onConsumedItem += OnConsumedItem;
        m_nview.Register<ZDOID, bool>("Command", RPC_Command);
        InvokeRepeating(nameof(TamingUpdate), 3f, 3f);
    }

    public bool IsTamed() => m_character.IsTamed();
    public string GetHoverName() => m_character.GetHoverName();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsHungry()
    {
        var fed = new DateTime(m_nview.GetZDO().GetLong(ZDOVars.s_tameLastFeeding));
        return (ZNet.instance.GetTime() - fed).TotalSeconds > m_fedDuration;
    }

    void OnConsumedItem(ItemDrop item)
    {
        m_sootheEffect.Create(transform.position, Quaternion.identity);
        m_nview.GetZDO().Set(ZDOVars.s_tameLastFeeding, ZNet.instance.GetTime().Ticks);
    }

    // only what a MonsterAI drives tames here
    [MethodImpl(MethodImplOptions.NoInlining)]
    void TamingUpdate()
    {
        if (!m_nview.IsOwner() || m_monsterAI == null || IsTamed() || IsHungry() || m_monsterAI.IsAlerted()) return;
        DecreaseRemainingTime(3f);
        if (GetRemainingTime() > 0f) return;
        m_character.SetTamed(true);
        m_monsterAI.SetAlerted(false);
        m_tamedEffect.Create(transform.position, transform.rotation);
        Player.GetClosestPlayer(transform.position, 30f)?.Message(MessageHud.MessageType.Center, m_character.m_name + " $hud_tamedone");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void DecreaseRemainingTime(float time) => m_nview.GetZDO().Set(ZDOVars.s_tameTimeLeft, Mathf.Max(0f, GetRemainingTime() - time));

    float GetRemainingTime() => m_nview.GetZDO().GetFloat(ZDOVars.s_tameTimeLeft, m_tamingTime);
    int GetTameness() => (int)((1f - Mathf.Clamp(GetRemainingTime() / m_tamingTime, 0f, 1f)) * 100f);

    /// <summary>
    /// Hold and alt are ignored here, and a tame that can't be commanded gives false. The game's
    /// Interact also lets the player pet such a tame and rename a tame with the alternate key.
    /// </summary>
    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (!IsTamed() || !m_commandable) return false;
        m_nview.InvokeRPC("Command", user.GetZDOID(), true);
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void RPC_Command(long sender, ZDOID characterID, bool message)
    {
        var player = ZNetScene.instance.FindInstance(characterID)?.GetComponent<Player>();
        if (player == null || m_monsterAI == null) return;
        bool stay = m_monsterAI.GetFollowTarget() != null;
        m_monsterAI.SetFollowTarget(stay ? null : player.gameObject);
        if (message) player.Message(MessageHud.MessageType.Center, GetHoverName() + (stay ? " $hud_tamestay" : " $hud_tamefollow"));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText()
    {
        string state = IsTamed() ? "$hud_tame, " + (IsHungry() ? "$hud_tamehungry" : "$hud_tamehappy") : "$hud_tameness " + GetTameness() + "%";
        return Localization.instance.Localize(GetHoverName() + " ( " + state + " )");
    }
}

public class Procreation : MonoBehaviour
{
    public GameObject m_offspring;
    public int m_maxCreatures = 4;
    public float m_updateInterval = 10f, m_totalCheckRange = 10f, m_partnerCheckRange = 3f, m_pregnancyChance = 0.5f, m_pregnancyDuration = 60f;
    ZNetView m_nview;
    Character m_character;
    Tameable m_tameable;
    GameObject m_myPrefab;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_character = GetComponent<Character>();
        m_tameable = GetComponent<Tameable>();
        m_myPrefab = ZNetScene.instance.GetPrefab(m_nview.GetZDO().GetPrefab());
        InvokeRepeating(nameof(Procreate), m_updateInterval, m_updateInterval);
    }

    // fed tames with a partner near, and room around them, have young of their own level, born tame
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Procreate()
    {
        if (!m_nview.IsOwner() || !m_character.IsTamed()) return;
        var zdo = m_nview.GetZDO();
        if (IsPregnant())
        {
            if ((ZNet.instance.GetTime() - new DateTime(zdo.GetLong(ZDOVars.s_pregnant))).TotalSeconds < m_pregnancyDuration) return;
            zdo.Set(ZDOVars.s_pregnant, 0L);
            var young = Instantiate(m_offspring, transform.position + transform.forward * 2f, Quaternion.identity).GetComponent<Character>();
            if (young == null) return;
            young.SetTamed(true);
            young.SetLevel(m_character.GetLevel());
            return;
        }
        if (m_tameable.IsHungry()) return;
        int all = SpawnSystem.GetNrOfInstances(m_myPrefab, transform.position, m_totalCheckRange, false, false);
        int partners = SpawnSystem.GetNrOfInstances(m_myPrefab, transform.position, m_partnerCheckRange, false, true);
        if (all < m_maxCreatures && partners >= 2 && UnityEngine.Random.value <= m_pregnancyChance)
            zdo.Set(ZDOVars.s_pregnant, ZNet.instance.GetTime().Ticks);
    }

    public bool IsPregnant() => m_nview.GetZDO().GetLong(ZDOVars.s_pregnant) != 0L;
    public bool ReadyForProcreation() => m_character.IsTamed() && !IsPregnant() && !m_tameable.IsHungry();
}

public class Growup : MonoBehaviour
{
    public float m_growTime = 60f;
    public GameObject m_grownPrefab;

    void Awake() => InvokeRepeating(nameof(GrowUpdate), 5f, 5f);

    // grown up once its time has passed since birth
    void GrowUpdate()
    {
        var ai = GetComponent<BaseAI>();
        var young = GetComponent<Character>();
        if (ai.GetTimeSinceSpawned().TotalSeconds <= m_growTime) return;
        var grown = Instantiate(m_grownPrefab, transform.position, transform.rotation).GetComponent<Character>();
        grown.SetTamed(young.IsTamed());
        grown.SetLevel(young.GetLevel());
        ZNetScene.instance.Destroy(gameObject);
    }
}
