using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace RaldaDor;

/// <summary>
/// What a tame does when a blow other than a player's would kill it: lies down for a while,
/// then gets back up at a fraction of its health.
/// </summary>
internal static class Knockout
{
    private static readonly int UntilKey = "RaldaDor_down".GetStableHashCode();
    private const string Rpc = "RaldaDor_Down";

    /// <summary>The animation flag the down pose uses.</summary>
    private static readonly int SleepingHash = ZSyncAnimation.GetHash("sleeping");

    private static readonly AccessTools.FieldRef<Character, ZNetView> ViewOf =
        AccessTools.FieldRefAccess<Character, ZNetView>("m_nview");
    private static readonly AccessTools.FieldRef<Character, HitData> LastHitOf =
        AccessTools.FieldRefAccess<Character, HitData>("m_lastHit");
    private static readonly AccessTools.FieldRef<BaseAI, Character> CharacterOf =
        AccessTools.FieldRefAccess<BaseAI, Character>("m_character");
    private static readonly AccessTools.FieldRef<BaseAI, ZSyncAnimation> AnimatorOf =
        AccessTools.FieldRefAccess<BaseAI, ZSyncAnimation>("m_animator");

    private static readonly HashSet<Character> Down = [];
    private static readonly List<Character> Scratch = [];
    private static float _nextCheck;

    /// <summary>True while the tame is lying down.</summary>
    public static bool IsDown(Character character) => Down.Count > 0 && Down.Contains(character);

    /// <summary>Hooks the call that brings the lying down to whoever is watching the creature.</summary>
    public static void Register(Character character, ZNetView view)
    {
        view.Register<bool>(Rpc, (long sender, bool down) => SetDown(character, down));
        if (view.GetZDO().GetLong(UntilKey, 0) != 0)
            Down.Add(character);
    }

    /// <summary>Stops tracking a creature that is about to die or has been unloaded.</summary>
    public static void Forget(Character character) => Down.Remove(character);

    /// <summary>Gets up, on the owner's side, whoever has had enough rest.</summary>
    public static void Tick()
    {
        if (Down.Count == 0 || Time.time < _nextCheck || ZNet.instance == null)
            return;

        _nextCheck = Time.time + 1f;
        long now = ZNet.instance.GetTime().Ticks;

        Scratch.Clear();
        Scratch.AddRange(Down);
        foreach (Character character in Scratch)
        {
            if (character == null)
            {
                Down.Remove(character);   // destroyed without its OnDestroy reaching us
                continue;
            }

            ZNetView view = ViewOf(character);
            if (view == null || !view.IsValid() || !view.IsOwner())
                continue;

            long until = view.GetZDO().GetLong(UntilKey, 0);
            if (until != 0 && now < until)
                continue;

            view.GetZDO().Set(UntilKey, 0L);
            character.SetHealth(character.GetMaxHealth() * Settings.RecoveryHealth.Value);
            view.InvokeRPC(ZNetView.Everybody, Rpc, false);
        }
    }

    /// <summary>Whole seconds still to lie down, for the creature's hover.</summary>
    public static int SecondsLeft(Character tame)
    {
        ZNetView view = ViewOf(tame);
        if (view == null || !view.IsValid() || ZNet.instance == null)
            return 0;
        long until = view.GetZDO().GetLong(UntilKey, 0);
        if (until == 0)
            return 0;
        return Mathf.Max(0, Mathf.CeilToInt((float)new TimeSpan(until - ZNet.instance.GetTime().Ticks).TotalSeconds));
    }

    private static void SetDown(Character tame, bool down)
    {
        if (tame == null)
            return;

        if (down)
            Down.Add(tame);
        else
            Down.Remove(tame);

        BaseAI ai = tame.GetBaseAI();
        if (ai == null)
            return;

        ai.StopMoving();
        ZNetView view = ViewOf(tame);
        if (view != null && view.IsValid() && view.IsOwner())
            AnimatorOf(ai)?.SetBool(SleepingHash, down);
    }

    [HarmonyPatch(typeof(Character), "CheckDeath")]
    private static class InsteadOfDeath
    {
        private static bool Prefix(Character __instance)
        {
            if (!Settings.Knockout.Value || !__instance.IsTamed())
                return true;
            if (__instance.GetHealth() > 0f || __instance.IsPlayer() || __instance.IsDead())
                return true;

            // A player's blow still kills.
            if (LastHitOf(__instance)?.GetAttacker() is Player)
                return true;

            Tameable tameable = __instance.GetComponent<Tameable>();
            if (tameable == null || Tames.IsSummon(tameable))
                return true;

            ZNetView view = ViewOf(__instance);
            if (view == null || !view.IsValid() || !view.IsOwner())
                return true;

            long until = ZNet.instance.GetTime().AddSeconds(Settings.RecoveryTime.Value).Ticks;
            view.GetZDO().Set(UntilKey, until);
            __instance.SetHealth(1f);   // above zero, so nothing downstream reads it as dead
            Down.Add(__instance);
            view.InvokeRPC(ZNetView.Everybody, Rpc, true);
            return false;
        }
    }

    [HarmonyPatch(typeof(Character), "ApplyDamage")]
    private static class NoHarm
    {
        private static bool Prefix(Character __instance, HitData hit)
        {
            if (!IsDown(__instance))
                return true;
            // Lying there is not an invitation — but hurting one on purpose is still the
            // player's call to make.
            return hit?.GetAttacker() is Player;
        }
    }

    [HarmonyPatch(typeof(MonsterAI), "UpdateAI")]
    private static class LieStill
    {
        /// <summary>Keeps the brain from deciding to walk anyway — it runs on every instance, tame or wild.</summary>
        private static bool Prefix(MonsterAI __instance, ref bool __result)
        {
            if (Down.Count == 0)
                return true;
            if (!Down.Contains(CharacterOf(__instance)))
                return true;

            __instance.StopMoving();
            __result = true;
            return false;
        }
    }

    [HarmonyPatch(typeof(Procreation), "Procreate")]
    private static class NoBreeding
    {
        private static bool Prefix(Procreation __instance)
        {
            return Down.Count == 0 || !Down.Contains(__instance.GetComponent<Character>());
        }
    }

    /// <summary>
    /// A creature that is down is nobody's enemy, and nobody is its enemy.
    /// </summary>
    [HarmonyPatch(typeof(BaseAI), nameof(BaseAI.IsEnemy), typeof(Character), typeof(Character))]
    private static class NobodysEnemy
    {
        /// <remarks>
        /// Runs after every other postfix, so only an enemy verdict is ever taken back.
        /// </remarks>
        [HarmonyPriority(Priority.Last)]
        private static void Postfix(Character a, Character b, ref bool __result)
        {
            if (__result && Down.Count > 0 && (Down.Contains(a) || Down.Contains(b)))
                __result = false;
        }
    }
}
