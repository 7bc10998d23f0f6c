/*
 * Tests with xUnit how tames that follow the player are brought back to them. Each test starts a
 * fresh world through Host, spawns tamed creatures that follow the player, runs game time and then
 * checks distances. A distant follower is pulled in, but one knocked down by a huge hit, one being
 * ridden, or one high above at height 3500 stays where it is. A big follower stops at its own size
 * plus the settings. After death, the followers, and no other tame, gather by the respawned
 * player.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace RaldaDor.Tests;

public class FollowTests
{
    /// <summary>
    /// Spawns a tamed creature at x and sets its MonsterAI to follow the player. This suits only
    /// prefabs with a MonsterAI, such as Wolf and Troll; Deer has an AnimalAI.
    /// </summary>
    private static Character Follower(Player player, string prefab, float x)
    {
        Character tame = Host.Spawn(prefab, x, tamed: true);
        tame.GetComponent<MonsterAI>().SetFollowTarget(player.gameObject);
        return tame;
    }

    private static float Distance(Component a, Component b) => Vector3.Distance(a.transform.position, b.transform.position);

    [Fact]
    public void A_follower_far_behind_is_brought_near_but_not_indoors_down_or_ridden()
    {
        Player player = Host.NewWorld();
        Character follower = Follower(player, "Wolf", 80f);
        Host.Run(3f);
        Assert.True(Distance(follower, player) < 6f);

        Character down = Follower(player, "Wolf", 80f);
        Host.Hit(down, Host.Spawn("Troll", 82f), 1e6f);
        Character ridden = Follower(player, "Wolf", -80f);
        ridden.GetComponent<Tameable>().m_saddle = ridden.gameObject.AddComponent<Sadle>();
        ridden.GetComponent<Tameable>().m_saddle.m_user = player;
        Host.Run(3f);
        Assert.True(Distance(down, player) > 70f);
        Assert.True(Distance(ridden, player) > 50f);

        player.transform.position = new Vector3(0f, 3500f, 0f);
        follower.transform.position = new Vector3(0f, 3500f, 100f);
        Host.Run(3f);
        Assert.True(Distance(follower, player) > 80f);
    }

    [Fact]
    public void A_big_follower_stops_a_metre_clear_plus_the_extra_distance()
    {
        Player player = Host.NewWorld();
        Host.Set("8 - Following", "Extra follow distance", 2f);
        Character troll = Follower(player, "Troll", 20f);
        Host.Run(15f, 0.1f);
        // The 1.5 is the radius Prefabs gives the Troll's collider, 2 is the extra distance set
        // above, and 1 is the metre clear the test name asks for. The sum is 5, and the Troll must
        // stop no more than 0.01 short of it and no more than 0.3 beyond it.
        float stop = 1.5f + 0.5f + 1f + 2f;
        Assert.InRange(Distance(troll, player), stop - 0.01f, stop + 0.3f);
    }

    [Fact]
    public void After_death_and_respawn_the_followers_gather_at_the_spawn_point()
    {
        Player player = Host.NewWorld();
        player.transform.position = new Vector3(500f, 0f, 0f);
        Character[] followers = { Follower(player, "Wolf", 505f), Follower(player, "Troll", 1500f) };
        Host.Hit(followers[1], Host.Spawn("Wolf", 1502f), 1e6f);
        Character stranger = Host.Spawn("Wolf", 510f, tamed: true);
        Host.Hit(player, Host.Spawn("Troll", 503f), 1e6f);
        Assert.True(player.IsDead());

        Game.instance.RequestRespawn();
        Host.Run(2f);
        Assert.All(followers, f => Assert.True(Distance(f, player) < 5f));
        Assert.True(Distance(stranger, player) > 400f);
        Assert.Equal(600f, followers[1].GetHealth());
        Assert.DoesNotContain("Knocked out", Host.Hover(followers[1]));
    }
}
