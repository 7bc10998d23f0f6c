/*
 * Checks taming, feeding, commanding, breeding and growing up under the taming and creature
 * settings. Trough builds a container holding one item at a given z for a creature to eat from,
 * and Count counts live AIs by clone name. Most tests place wild or tamed creatures near the
 * player, put food beside them, let time run with Host.Run, then check tame state, hunger, hover
 * text, distances, or Procreation components on prefabs.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace RaldaDor.Tests;

public class TamingTests
{
    private const string Taming = "1 - Taming";
    private const string Creatures = "6 - Tameable creatures";

    private static void Trough(float z, string item)
    {
        var trough = new GameObject("Trough");
        // Built inactive so its components start only after all are added.
        trough.SetActive(false);
        trough.AddComponent<ZNetView>();
        // It is given the trough's name, the only trough-specific thing set on it.
        trough.AddComponent<Container>().m_name = "$bv_trough";
        trough.AddComponent<CapsuleCollider>();
        trough.transform.position = new Vector3(0f, 0f, z);
        trough.SetActive(true);
        trough.GetComponent<Container>().GetInventory().AddItem(ObjectDB.instance.GetItemPrefab(item).GetComponent<ItemDrop>().m_itemData);
    }

    [Fact]
    public void Fed_wild_deer_and_troll_end_tamed_and_stay_wild_without_their_food()
    {
        Host.NewWorld();
        Host.Set(Taming, "Taming time", 0.05f);
        Character deer = Host.Spawn("Deer", 20f);
        // Each creature gets its food about 3 m away: a raspberry on the ground, blueberries in a
        // trough, a mushroom for the troll.
        Host.Drop("Raspberry", 23f);
        Character troughDeer = Host.Spawn("Deer", 0f, 20f);
        Trough(23f, "Blueberries");
        Character troll = Host.Spawn("Troll", -20f);
        Host.Drop("Mushroom", -23f);
        // Naming a boss with a food in Other creatures still gives it no Tameable.
        Host.Set(Creatures, "Other creatures", "Eikthyr: Raspberry");
        Character boss = Host.Spawn("Eikthyr", 0f, -20f);
        Host.Drop("Raspberry", 0f, -22f);
        Host.Run(90f);
        Assert.True(deer.IsTamed());
        Assert.True(troughDeer.IsTamed());
        Assert.True(troll.IsTamed());
        Assert.Null(boss.GetComponent<Tameable>());

        // An empty food list makes new deer untameable, and Tame more creatures off removes
        // Tameable from trolls but not from wolves, which the game tames itself.
        Host.Set(Creatures, "Deer", "");
        Assert.Null(Host.Spawn("Deer", 20f).GetComponent<Tameable>());
        Host.Set(Taming, "Tame more creatures", false);
        Assert.Null(Host.Spawn("Troll", -20f).GetComponent<Tameable>());
        Assert.NotNull(Host.Spawn("Wolf", -20f).GetComponent<Tameable>());
    }

    // the prefabs outlive a world, so a setting changed in the main menu holds in the next one
    [Fact]
    public void Tame_more_creatures_turned_off_between_worlds_holds_in_the_next()
    {
        Host.NewWorld();
        Assert.NotNull(Host.Spawn("Deer", 20f).GetComponent<Tameable>());
        Game.StopWorld();
        // Set steps a frame while no world runs, and StartWorld is then called directly because
        // NewWorld would reset every setting to its default.
        Host.Set(Taming, "Tame more creatures", false);
        Game.StartWorld();
        Frames.Step(0.1f);
        Assert.Null(Host.Spawn("Deer", 20f).GetComponent<Tameable>());
        Assert.NotNull(Host.Spawn("Wolf", -20f).GetComponent<Tameable>());
    }

    [Fact]
    public void Taming_takes_the_set_time_and_only_near_a_player()
    {
        Host.NewWorld();
        Host.Set(Taming, "Taming time", 0.1f);
        Character near = Host.Spawn("Deer", 25f);
        Host.Drop("Raspberry", 26f);
        Character far = Host.Spawn("Deer", 200f);
        Host.Drop("Raspberry", 201f);
        // The near deer is still wild after 45 s but tamed by 75 s, while the deer 200 m out stays
        // at 0% until Tame only near a player is off.
        Host.Run(45f);
        Assert.False(near.IsTamed());
        Host.Run(30f);
        Assert.True(near.IsTamed());
        Assert.False(far.IsTamed());
        Assert.Contains("$hud_tameness 0%", Host.Hover(far));

        Host.Set(Taming, "Tame only near a player", false);
        Host.Run(75f);
        Assert.True(far.IsTamed());
        // A freshly spawned wolf reads 180 as its taming time with the setting at 0.1.
        Assert.Equal(180f, Host.Spawn("Wolf", 5f).GetComponent<Tameable>().m_tamingTime);
    }

    [Fact]
    public void A_monster_far_from_players_makes_no_progress()
    {
        Host.NewWorld();
        Character troll = Host.Spawn("Troll", 200f);
        Host.Drop("Mushroom", 201f);
        Host.Run(30f);
        // Far from players the troll still eats, so it is not hungry, yet its tameness stays at
        // 0%.
        Assert.False(troll.GetComponent<Tameable>().IsHungry());
        Assert.Contains("$hud_tameness 0%", Host.Hover(troll));
        Host.Set(Taming, "Tame only near a player", false);
        Host.Run(30f);
        // The text is matched with its opening parenthesis, so the check passes once the progress
        // shown is no longer exactly 0%.
        Assert.DoesNotContain("( $hud_tameness 0%", Host.Hover(troll));
    }

    [Fact]
    public void Fed_time_counts_for_tames_and_at_least_ten_minutes_while_being_tamed()
    {
        Host.NewWorld();
        Host.Set(Taming, "Fed time", 0.5f);
        Character tame = Host.Spawn("Boar", 5f, tamed: true);
        Character wild = Host.Spawn("Boar", -5f);
        Host.Feed(tame);
        Host.Feed(wild);
        Host.Run(310f, 1f);
        // After 310 s the tame is hungry while the wild boar being tamed is still fed; only after
        // another 300 s, over 600 s in all, is it hungry, the ten-minute floor.
        Assert.True(tame.GetComponent<Tameable>().IsHungry());
        Assert.False(wild.GetComponent<Tameable>().IsHungry());
        Host.Run(300f, 1f);
        Assert.True(wild.GetComponent<Tameable>().IsHungry());
    }

    [Fact]
    public void Command_every_tame_off_leaves_only_the_games_commandable_ones()
    {
        Player player = Host.NewWorld();
        Host.Set(Taming, "Command every tame", false);
        // With the setting off Interact fails on the tamed troll, while the wolf still answers and
        // takes the player as its follow target.
        Assert.False(Host.Spawn("Troll", 5f, tamed: true).GetComponent<Tameable>().Interact(player, false, false));
        Character wolf = Host.Spawn("Wolf", 5f, tamed: true);
        Assert.True(wolf.GetComponent<Tameable>().Interact(player, false, false));
        Assert.Equal(player.gameObject, wolf.GetComponent<MonsterAI>().GetFollowTarget());
    }

    [Fact]
    public void A_tamed_deer_follows_on_command_and_stays_on_the_next()
    {
        Player player = Host.NewWorld();
        Character deer = Host.Spawn("Deer", 5f, tamed: true);
        Assert.True(deer.GetComponent<Tameable>().Interact(player, false, false));
        // The deer closes the 40 m gap to under 5 m in 20 s, and after the second command it stays
        // while the player moves 80 m the other way.
        Assert.EndsWith("$hud_tamefollow", MessageHud.instance.m_shown.Last());
        player.transform.position = new Vector3(-40f, 0f, 0f);
        Host.Run(20f);
        Assert.True(Vector3.Distance(deer.transform.position, player.transform.position) < 5f);

        deer.GetComponent<Tameable>().Interact(player, false, false);
        Assert.EndsWith("$hud_tamestay", MessageHud.instance.m_shown.Last());
        player.transform.position = new Vector3(40f, 0f, 0f);
        Host.Run(20f);
        Assert.True(Vector3.Distance(deer.transform.position, player.transform.position) > 40f);
    }

    [Fact]
    public void A_tamed_deer_picks_its_follow_up_again_by_name()
    {
        Player player = Host.NewWorld();
        Character deer = Host.Spawn("Deer", 30f, tamed: true);
        // Only the player's name is written as the follow value, with no follow target set; ending
        // within 5 m shows the name alone is resolved back to the player.
        deer.GetComponent<ZNetView>().GetZDO().Set(ZDOVars.s_follow, player.GetPlayerName());
        Host.Run(20f);
        Assert.True(Vector3.Distance(deer.transform.position, player.transform.position) < 5f);
    }

    private static int Count(string prefab) => BaseAI.BaseAIInstances.Count(ai => ai.gameObject.name == prefab + "(Clone)");

    [Fact]
    public void Two_fed_tame_deer_have_a_tame_young_of_at_most_the_passed_stars()
    {
        Host.NewWorld();
        Character[] parents = { Host.Spawn("Deer", 10f, tamed: true), Host.Spawn("Deer", 11f, tamed: true) };
        foreach (Character parent in parents)
        {
            // Level 5 parents have four stars; the young looked for has level 3, two stars, fewer
            // than theirs.
            parent.SetLevel(5);
            Host.Feed(parent);
        }
        for (int i = 0; i < 3; i++)
            Host.Spawn("Deer", 12f, i);   // wild ones near do not count
        Host.Run(400f);
        Character young = Character.GetAllCharacters().FirstOrDefault(c => c.IsTamed() && c.GetLevel() == 3);
        Assert.NotNull(young);
        Assert.Equal("Deer(Clone)", young.gameObject.name);
    }

    [Fact]
    public void Young_grow_up_in_the_set_time_and_breeding_off_takes_the_mods_young_away()
    {
        Host.NewWorld();
        // The first piglet exists before Growing up time is lowered and the second after; both
        // grown within 160 s shows the setting also reaches young already in the world.
        Host.Spawn("Boar_piggy", 5f, tamed: true);
        Host.Set(Taming, "Growing up time", 0.05f);
        Host.Spawn("Boar_piggy", -5f, tamed: true);
        Host.Run(160f);
        Assert.Equal(0, Count("Boar_piggy"));
        Assert.All(Character.GetAllCharacters().Where(c => c.gameObject.name == "Boar(Clone)"), c => Assert.True(c.IsTamed()));
        // Both grown boars are tamed, and exactly two exist.
        Assert.Equal(2, Count("Boar"));

        Assert.NotNull(ZNetScene.instance.GetPrefab("Deer").GetComponent<Procreation>());
        // Breeding off removes Procreation from the Deer prefab but leaves the Boar's, which the
        // game breeds itself.
        Host.Set(Taming, "Breeding", false);
        Assert.Null(ZNetScene.instance.GetPrefab("Deer").GetComponent<Procreation>());
        Assert.NotNull(ZNetScene.instance.GetPrefab("Boar").GetComponent<Procreation>());
    }

    [Fact]
    public void A_knocked_out_tame_has_no_young()
    {
        Host.NewWorld();
        Character[] parents = { Host.Spawn("Deer", 10f, tamed: true), Host.Spawn("Deer", 11f, tamed: true) };
        foreach (Character parent in parents)
            Host.Feed(parent);
        // A 3600 s recovery keeps the parent down through all 400 s, and it is checked every 10 s
        // not to be pregnant.
        Host.Set("5 - Knocked out", "Recovery time", 3600f);
        Host.Hit(parents[0], Host.Spawn("Wolf", 12f), 1e6f);
        for (int i = 0; i < 40; i++)
        {
            Host.Run(10f);
            Assert.False(parents[0].GetComponent<Procreation>().IsPregnant());
        }
        // A deer count above two shows young were still born meanwhile, so the checks above ran
        // while breeding was going on.
        Assert.True(Count("Deer") > 2);
    }

    [Fact]
    public void A_tame_following_a_player_has_no_young()
    {
        Player player = Host.NewWorld();
        Character[] parents = { Host.Spawn("Deer", 10f, tamed: true), Host.Spawn("Deer", 11f, tamed: true) };
        foreach (Character parent in parents)
        {
            Host.Feed(parent);
            parent.GetComponent<Tameable>().Interact(player, false, false);
        }
        // Both parents were commanded to follow, so after 400 s no young has appeared.
        Host.Run(400f);
        Assert.Equal(2, Count("Deer"));
    }

    [Fact]
    public void Tames_fight_their_own_kind_unless_it_is_being_tamed()
    {
        Host.NewWorld();
        Character tame = Host.Spawn("Troll", 5f, tamed: true);
        Character wild = Host.Spawn("Troll", 10f);
        Assert.True(BaseAI.IsEnemy(tame, wild));
        // Feeding the wild troll starts its taming, and from then on the two are not enemies.
        Host.Feed(wild);
        Assert.False(BaseAI.IsEnemy(wild, tame));
        Host.Set(Taming, "Tames fight their own kind", false);
        // With the setting off, even a fresh wild troll is not the tame's enemy.
        Assert.False(BaseAI.IsEnemy(tame, Host.Spawn("Troll", 12f)));
    }

    [Fact]
    public void A_boar_eats_the_food_set_and_its_own_again_when_emptied()
    {
        Host.NewWorld();
        // Raspberry replaces the boar's food, so it eats the berry 3 m away and is fed.
        Host.Set("9 - Game tames food", "Boar", "Raspberry");
        Character boar = Host.Spawn("Boar", 10f);
        ItemDrop raspberry = Host.Drop("Raspberry", 13f);
        Host.Run(10f);
        Assert.True(raspberry == null);
        Assert.False(boar.GetComponent<Tameable>().IsHungry());

        Host.Set("9 - Game tames food", "Boar", "");
        // With the setting empty, a new boar gets the game's own carrot and mushroom list back.
        var food = Host.Spawn("Boar", 20f).GetComponent<MonsterAI>().m_consumeItems.Select(i => i.name);
        Assert.Equal(new[] { "Carrot", "Mushroom" }, food);
    }
}
