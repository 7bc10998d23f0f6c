// Stand-in for the game's prefabs: a few creatures and items, inactive templates that
// ZNetScene and ObjectDB hold, each with the components the game gives it.
// Like the game's assets they are made once: every world holds the same objects.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds the creature and item prefabs in code, each an inactive GameObject with only the
/// components listed here. The game loads its prefabs from its assets, with many more components
/// and settings.
/// </summary>
internal static class Prefabs
{
    static readonly string[] ItemNames = { "Raspberry", "Blueberries", "Dandelion", "Mushroom", "Carrot", "RawMeat", "LeatherScraps", "TrollHide" };
    static List<GameObject> s_items, s_creatures;

    internal static List<GameObject> Items() => s_items ??= MakeItems();
    internal static List<GameObject> Creatures() => s_creatures ??= MakeCreatures();
    static GameObject Item(string name) => Items().Find(i => i.name == name);

    static GameObject Prefab(string name, params Type[] components)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        foreach (var type in components) go.AddComponent(type);
        return go;
    }

    static List<GameObject> MakeItems()
    {
        var items = new List<GameObject>();
        foreach (var name in ItemNames)
        {
            var item = Prefab(name, typeof(ZNetView), typeof(ItemDrop), typeof(Rigidbody), typeof(CapsuleCollider));
            item.layer = LayerMask.NameToLayer("item");
            item.GetComponent<ItemDrop>().m_itemData.m_shared.m_name = "$item_" + name.ToLowerInvariant();
            items.Add(item);
        }
        return items;
    }

    static GameObject Creature(List<GameObject> prefabs, string name, Type character, Type ai, float health, Character.Faction faction, string drop, params Type[] more)
    {
        var go = Prefab(name, typeof(ZNetView), character, ai, typeof(CapsuleCollider), typeof(Rigidbody), typeof(ZSyncAnimation), typeof(CharacterDrop), typeof(LevelEffects));
        foreach (var type in more) go.AddComponent(type);
        go.layer = LayerMask.NameToLayer("character");
        var c = go.GetComponent<Character>();
        c.m_name = "$enemy_" + name.ToLowerInvariant();
        c.m_health = health;
        c.m_faction = faction;
        go.GetComponent<CharacterDrop>().m_drops.Add(new CharacterDrop.Drop { m_prefab = Item(drop) });
        var looks = go.GetComponent<LevelEffects>().m_levelSetups;
        looks.Add(new LevelEffects.LevelSetup { m_scale = 1.1f, m_hue = 0.1f });
        looks.Add(new LevelEffects.LevelSetup { m_scale = 1.2f, m_hue = 0.2f, m_saturation = 0.1f });
        prefabs.Add(go);
        return go;
    }

    static List<GameObject> MakeCreatures()
    {
        var prefabs = new List<GameObject>();
        var player = Prefab("Player", typeof(ZNetView), typeof(Player), typeof(CapsuleCollider), typeof(Rigidbody));
        player.GetComponent<Player>().m_health = 25f;
        prefabs.Add(player);

        Creature(prefabs, "Deer", typeof(Character), typeof(AnimalAI), 10f, Character.Faction.AnimalsVeg, "LeatherScraps");
        Creature(prefabs, "Troll", typeof(Humanoid), typeof(MonsterAI), 600f, Character.Faction.ForestMonsters, "TrollHide").GetComponent<CapsuleCollider>().radius = 1.5f;
        Creature(prefabs, "Eikthyr", typeof(Character), typeof(MonsterAI), 500f, Character.Faction.Boss, "TrollHide").GetComponent<Character>().m_boss = true;

        var wolf = Creature(prefabs, "Wolf", typeof(Character), typeof(MonsterAI), 80f, Character.Faction.MountainMonsters, "RawMeat", typeof(Tameable));
        Tame(wolf, 1800f, true, "RawMeat");

        var boar = Creature(prefabs, "Boar", typeof(Character), typeof(MonsterAI), 10f, Character.Faction.AnimalsVeg, "RawMeat", typeof(Tameable), typeof(Procreation));
        Tame(boar, 1800f, false, "Carrot", "Mushroom");
        var piggy = Creature(prefabs, "Boar_piggy", typeof(Character), typeof(MonsterAI), 5f, Character.Faction.AnimalsVeg, "RawMeat", typeof(Tameable), typeof(Growup));
        Tame(piggy, 1800f, false, "Carrot", "Mushroom");
        boar.GetComponent<Procreation>().m_offspring = piggy;
        piggy.GetComponent<Growup>().m_grownPrefab = boar;
        piggy.GetComponent<Growup>().m_growTime = 3000f;
        return prefabs;
    }

    static void Tame(GameObject creature, float tamingTime, bool commandable, params string[] food)
    {
        var tame = creature.GetComponent<Tameable>();
        tame.m_tamingTime = tamingTime;
        tame.m_fedDuration = 600f;
        tame.m_commandable = commandable;
        foreach (var name in food) creature.GetComponent<MonsterAI>().m_consumeItems.Add(Item(name).GetComponent<ItemDrop>());
    }
}
