using System.Collections.Generic;
using UnityEngine;

namespace RaldaDor;

// followers that end up far away are brought back. every two seconds, a
// tame this client owns that is beyond the catch-up distance from the
// player it follows is set down behind that player, unless the player is
// indoors, the tame is knocked down or someone rides it.
internal static class CatchUp
{
    private const float Interval = 2f; // seconds between passes

    private static float _next;
    // reused, so a tick allocates nothing
    private static readonly List<Character> Scratch = new List<Character>();
    public static void Tick()
    {
        // nothing to do without a running network
        if (Time.time < _next || ZNet.instance == null || !Settings.CatchUp.Value)
        {
            return;
        }

        _next = Time.time + Interval;

        float distance = Settings.CatchUpDistance.Value;
        // squared to compare with sqrMagnitude; a distance of 40 gives 1600
        float range = distance * distance;

        Scratch.Clear();
        // a snapshot, so the pass works on the characters present when it started
        Scratch.AddRange(Character.GetAllCharacters());
        foreach (Character candidate in Scratch)
        {
            if (candidate == null || candidate.IsPlayer() || !candidate.IsTamed() || candidate.IsDead())
            {
                continue;
            }

            ZNetView view = candidate.GetComponent<ZNetView>();
            // only the owner moves a tame; the new position goes out through its ZDO
            if (view == null || !view.IsValid() || !view.IsOwner())
            {
                continue;
            }

            GameObject leader = Leader(candidate);
            if (leader == null)
            {
                continue;
            }

            Player player = leader.GetComponent<Player>();
            // players indoors are skipped, so a tame is never set down beside an interior
            if (player == null || player.IsDead() || player.InInterior())
            {
                continue;
            }

            Vector3 there = player.transform.position;
            if
            (
                (candidate.transform.position - there).sqrMagnitude < range ||
                Knockout.IsDown(candidate)
                || (candidate.GetComponent<Tameable>() is Tameable tameable && tameable.m_saddle != null && tameable.m_saddle.HaveValidUser())
            )
            {
                continue;
            }

            Bring(candidate, view, player);
        }

        Scratch.Clear(); // no references kept between ticks
    }

    // the player a tame follows, for monsters and animals alike
    internal static GameObject Leader(Character tame)
    {
        BaseAI ai = tame.GetBaseAI();
        if (ai is MonsterAI monster)
        {
            return monster.GetFollowTarget();
        }

        if (ai == null)
        {
            return null;
        }

        return Animals.FollowTarget(ai);
    }

    private static void Bring(Character tame, ZNetView view, Player player)
    {
        // behind the player, three plus the tame's radius, on the ground there
        Transform playerTransform = player.transform;
        // a tame of radius 0.5 lands 3.5 m behind the player
        Vector3 point = playerTransform.position - playerTransform.forward * (3f + tame.GetRadius());
        if (ZoneSystem.instance != null && ZoneSystem.instance.GetSolidHeight(point, out float height, 1000))
        {
            // never lower than a metre under the player, then lifted 0.2; ground at 10 with the
            // player at 15 gives 14.2
            point.y = Mathf.Max(height, playerTransform.position.y - 1f) + 0.2f;
        }
        else
        {
            point.y = playerTransform.position.y + 0.2f;
        }

        // the transform, the body and the ZDO have to agree or the next
        // physics step puts it back where it was
        tame.transform.position = point;
        if (tame.GetComponent<Rigidbody>() is Rigidbody body)
        {
            body.position = point;
            // the old velocity would carry it on from the new point
            body.linearVelocity = Vector3.zero;
        }

        view.GetZDO().SetPosition(point);
    }
}
