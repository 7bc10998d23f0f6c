using System;
using HarmonyLib;
using UnityEngine;

namespace RaldaDor;

/// <summary>
/// Stars for tames: every owned creature earns experience from its kills, a player's kills
/// share a part with nearby followers, and each level costs more than the last. Offspring
/// are born with no more than the set number of stars.
/// </summary>
internal static class Levels
{
    /// <summary>
    /// Experience lives on the ZDO, so it goes along to whichever peer owns the creature.
    /// </summary>
    private static readonly int XpKey = "RaldaDor_xp".GetStableHashCode();

    private const string XpRpc = "RaldaDor_Xp";
    private const string LevelRpc = "RaldaDor_Level";
    private const float ShareRange = 30f;

    private static int _breeding;

    private static readonly AccessTools.FieldRef<Character, int> LevelOf =
        AccessTools.FieldRefAccess<Character, int>("m_level");
    private static readonly AccessTools.FieldRef<Character, HitData> LastHitOf =
        AccessTools.FieldRefAccess<Character, HitData>("m_lastHit");
    private static readonly AccessTools.FieldRef<Character, ZNetView> ViewOf =
        AccessTools.FieldRefAccess<Character, ZNetView>("m_nview");

    public static void Register(Character character, ZNetView view)
    {
        // The sender is ignored, and the handlers act on the instance the view was registered
        // with.
        view.Register<float>(XpRpc, (long _, float xp) => RpcXp(character, view, xp));
        view.Register<int>(LevelRpc, (long _, int level) => RpcLevel(character, level));
    }

    /// <summary>Experience needed to go from the level to the next.</summary>
    public static float Needed(int level) => 100f * level * level;

    /// <summary>The highest level the setting allows.</summary>
    public static int MaxLevel => Settings.MaxTameStars.Value + 1;

    /// <summary>The experience stored toward the next level.</summary>
    public static float Experience(Character character)
    {
        ZNetView view = ViewOf(character);
        return view != null && view.IsValid() ? view.GetZDO().GetFloat(XpKey, 0f) : 0f;
    }

    /// <summary>Sends experience to whoever owns the creature.</summary>
    private static void Give(Character tame, float xp)
    {
        ZNetView view = ViewOf(tame);
        if (view == null || !view.IsValid() || tame.GetComponent<Tameable>() == null)
            return;
        view.InvokeRPC(XpRpc, xp);
    }

    /// <summary>Adds the experience and climbs every level the total now pays for.</summary>
    private static void RpcXp(Character tame, ZNetView view, float xp)
    {
        // Only the owner writes the ZDO, so a call that arrives after ownership moved is dropped.
        if (tame == null || !view.IsValid() || !view.IsOwner() || !tame.IsTamed() || tame.IsDead())
            return;
        if (!Settings.Levels.Value)
            return;

        int level = tame.GetLevel();
        int max = MaxLevel;
        // A creature at the top level earns nothing, and nothing is stored toward a level that
        // cannot come.
        if (level >= max)
            return;

        // No more than one level's worth at a time, however much the kill was worth.
        xp = Mathf.Min(xp, Needed(level));

        ZDO zdo = view.GetZDO();
        // At level 2 one call adds at most 400. Stored 350 plus 400 makes 750, which pays level 2
        // and leaves 350 toward level 3's 900.
        float stored = zdo.GetFloat(XpKey, 0f) + xp;

        int levelAfter = level;
        while (levelAfter < max && stored >= Needed(levelAfter))
        {
            stored -= Needed(levelAfter);
            levelAfter++;
        }

        // At the top level the leftover is cleared, so the hover never shows progress that can no
        // longer pay.
        zdo.Set(XpKey, levelAfter >= max ? 0f : stored);
        if (levelAfter == level)
            return;

        tame.SetLevel(levelAfter);
        if (Settings.HealOnLevelUp.Value)
            tame.SetHealth(tame.GetMaxHealth());
        // Sent to everybody so every instance of the creature takes the new level.
        view.InvokeRPC(ZNetView.Everybody, LevelRpc, levelAfter);
    }

    /// <summary>Carries the new star to the creature's instance and announces it to whoever owns it.</summary>
    private static void RpcLevel(Character tame, int level)
    {
        if (tame == null)
            return;

        // The owner already holds the level, so the event is not raised twice there.
        if (tame.GetLevel() != level)
        {
            // m_level moves on the owner by itself; everybody else's instance hears
            // about it here, which is what runs the visual update as well.
            LevelOf(tame) = level;
            tame.m_onLevelSet?.Invoke(level);
        }

        Player local = Player.m_localPlayer;
        if (local == null)
            return;

        // Only the player the creature follows, or a player close by, hears of it.
        ZNetView view = ViewOf(tame);
        // The follow value is matched against the player's name.
        if ((view == null || !view.IsValid() || view.GetZDO().GetString(ZDOVars.s_follow, "") != local.GetPlayerName()) &&
            (tame.transform.position - local.transform.position).sqrMagnitude > ShareRange * ShareRange)
            return;

        local.Message(MessageHud.MessageType.Center,
            Localization.instance.Localize("$bt_new_star", tame.GetHoverName(), (level - 1).ToString()));
    }

    /// <summary>The hover's line about the creature's stars, or null when it is switched off.</summary>
    public static string HoverLine(Character tame)
    {
        if (!Settings.Levels.Value || !Settings.LevelInHover.Value)
            return null;

        int level = tame.GetLevel();
        int stars = level - 1;

        if (level >= MaxLevel)
            return Localization.instance.Localize("$bt_hover_stars_max", stars.ToString());

        // Capped at 99 so the hover never reads 100 before the level actually changes.
        int percent = Mathf.Clamp(Mathf.FloorToInt(Experience(tame) / Needed(level) * 100f), 0, 99);
        return Localization.instance.Localize("$bt_hover_stars", stars.ToString(), percent.ToString());
    }

    [HarmonyPatch(typeof(Character), "OnDeath")]
    private static class Kill
    {
        private static void Prefix(Character __instance)
        {
            // Only wild, non-player deaths pay.
            if (!Settings.Levels.Value || __instance.IsPlayer() || __instance.IsTamed())
                return;

            ZNetView view = ViewOf(__instance);
            // Only the victim's owner pays out, so one kill is paid once and not once per peer.
            if (view == null || !view.IsValid() || !view.IsOwner())
                return;

            Character killer = LastHitOf(__instance)?.GetAttacker();
            if (killer == null)
                return;

            // A victim with 200 max health and a setting of 0.5 is worth 100.
            float xp = __instance.GetMaxHealth() * Settings.Experience.Value;
            if (xp <= 0f)
                return;

            // A creature's own kill pays it; a player's kill pays its followers nearby.
            if (killer.IsTamed())
            {
                Give(killer, xp);
                return;
            }

            float share = Settings.FollowerShare.Value;
            // Attackers that are neither tames nor players pay nothing.
            if (!(killer is Player player) || share <= 0f)
                return;

            string owner = player.GetPlayerName();
            Vector3 near = player.transform.position;
            foreach (Character candidate in Character.GetAllCharacters())
            {
                if (candidate == null || !candidate.IsTamed() || candidate.IsPlayer())
                    continue;
                if ((candidate.transform.position - near).sqrMagnitude > ShareRange * ShareRange)
                    continue;
                ZNetView cview = ViewOf(candidate);
                if (cview == null || !cview.IsValid() || cview.GetZDO().GetString(ZDOVars.s_follow, "") != owner)
                    continue;
                // With a share of 0.5, each nearby follower gets 50 of a 100 kill.
                Give(candidate, xp * share);
            }
        }
    }

    /// <summary>Marks the span in which an offspring is spawned, so its level can be capped.</summary>
    [HarmonyPatch(typeof(Procreation), "Procreate")]
    private static class Breeding
    {
        /// <summary>
        /// A counter instead of a flag keeps nested spawns counted.
        /// </summary>
        private static void Prefix() => _breeding++;

        private static Exception Finalizer(Exception __exception)
        {
            // The finalizer runs even when Procreate throws, so the count always comes back down.
            _breeding--;
            return __exception;
        }
    }

    [HarmonyPatch(typeof(Character), nameof(Character.SetLevel))]
    private static class YoungLevel
    {
        private static void Prefix(ref int level)
        {
            if (_breeding <= 0)
                return;
            // With OffspringStars at 1, a newborn is held to level 2, and never set below 1.
            level = Mathf.Min(level, Settings.OffspringStars.Value + 1);
            if (level < 1)
                level = 1;
        }
    }
}
