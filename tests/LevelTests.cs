/*
 * Checks how tames earn stars by killing and how star counts scale creatures. Kills come from one
 * 1e6 hit through Host.Hit, which names the attacker that gets the credit. Assertions read level,
 * health, the last HUD message and the hover text that reports stars and progress. Level is always
 * stars plus one here, so SetLevel(6) means five stars.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace RaldaDor.Tests;

public class LevelTests
{
    [Fact]
    public void A_tame_that_kills_earns_a_star_is_healed_and_announced()
    {
        Player player = Host.NewWorld();
        Character wolf = Host.Spawn("Wolf", 5f, tamed: true);
        wolf.GetComponent<MonsterAI>().SetFollowTarget(player.gameObject);
        // Health is lowered first, so 160 after the kill shows a heal rather than untouched
        // health.
        wolf.SetHealth(10f);
        Host.Hit(Host.Spawn("Troll", 8f), wolf, 1e6f);
        Assert.Equal(2, wolf.GetLevel());
        Assert.Equal(160f, wolf.GetHealth());
        Assert.Equal("$enemy_wolf earned a star: 1 now", MessageHud.instance.m_shown.Last());
    }

    [Fact]
    public void A_tame_at_the_most_stars_earns_no_more()
    {
        Host.NewWorld();
        Host.Set("2 - Tame levels", "Most stars", 2);
        Character wolf = Host.Spawn("Wolf", 5f, tamed: true);
        // Level 3 is already two stars, equal to the lowered most, so the kill adds nothing.
        wolf.SetLevel(3);
        Host.Hit(Host.Spawn("Troll", 8f), wolf, 1e6f);
        Assert.Equal(3, wolf.GetLevel());
        Assert.Contains("Stars: 2 (the most)", Host.Hover(wolf));
    }

    [Fact]
    public void A_players_kill_pays_only_its_followers_within_30_m()
    {
        Player player = Host.NewWorld();
        Character near = Host.Spawn("Wolf", 5f, tamed: true);
        Character far = Host.Spawn("Wolf", 50f, tamed: true);
        Character other = Host.Spawn("Wolf", -5f, tamed: true);
        near.GetComponent<MonsterAI>().SetFollowTarget(player.gameObject);
        far.GetComponent<MonsterAI>().SetFollowTarget(player.gameObject);
        // Only near both follows the player and is close; far follows but stands 50 m out, and
        // other follows nobody, so both stay at 0%.
        Host.Hit(Host.Spawn("Deer", 3f), player, 100f);
        Assert.Contains("Stars: 0 (5% to the next)", Host.Hover(near));
        Assert.Contains("Stars: 0 (0% to the next)", Host.Hover(far));
        Assert.Contains("Stars: 0 (0% to the next)", Host.Hover(other));
    }

    [Fact]
    public void Five_stars_scale_health_damage_loot_and_size_by_the_settings()
    {
        Host.NewWorld();
        Character troll = Host.Spawn("Troll", 10f);
        troll.SetLevel(6);
        // Three of the five stars are above two, so each term adds three times a per-star setting:
        // health 600 × (3 + 3 × 0.5) = 2700, damage factor 2 + 3 × 0.15 = 2.45.
        Assert.Equal(600f * (3f + 3 * 0.5f), troll.GetMaxHealth());
        var attack = new Attack();
        attack.Start((Humanoid)troll);
        Assert.Equal(2f + 3 * 0.15f, attack.GetLevelDamageFactor(), 4);
        List<KeyValuePair<GameObject, int>> loot = troll.GetComponent<CharacterDrop>().GenerateDropList();
        Assert.Equal(7, loot.Single().Value);
        Assert.Equal(1.2f * 1.06f, troll.transform.localScale.x, 4);
        troll.GetComponent<LevelEffects>().GetColorChanges(out float hue, out _, out _);
        Assert.Equal(0.2f, hue);

        // With 1 per star, 600 × (3 + 3 × 1) = 3600 = 600 × 6; the level is set again before it is
        // read.
        Host.Set("3 - Stars above two", "Health per star", 1f);
        troll.SetLevel(6);
        Assert.Equal(600f * 6f, troll.GetMaxHealth());
    }

    [Fact]
    public void A_tame_killed_by_a_wolf_lies_down_then_gets_up_and_a_player_still_kills()
    {
        Player player = Host.NewWorld();
        Character tame = Host.Spawn("Troll", 5f, tamed: true);
        Character wolf = Host.Spawn("Wolf", 8f);
        // A lethal hit from a wild wolf leaves the tame alive and knocked out; while it is down
        // the wolf is not its enemy and a further 100 damage leaves it at 1 health.
        Host.Hit(tame, wolf, 1e6f);
        Assert.False(tame == null);
        Assert.False(BaseAI.IsEnemy(wolf, tame));
        Assert.Contains("Knocked out, up in 60 s", Host.Hover(tame));
        Host.Hit(tame, wolf, 100f);
        Assert.Equal(1f, tame.GetHealth());
        // 62 s runs past the 60 s recovery, after which health is back to 600 and the wolf is
        // hostile again.
        Host.Run(62f);
        Assert.Equal(600f, tame.GetHealth());
        Assert.True(BaseAI.IsEnemy(wolf, tame));

        // A player's lethal hit still destroys it; Unity's overloaded == makes a destroyed object
        // equal null.
        Host.Hit(tame, player, 1e6f);
        Assert.True(tame == null);
    }
}
