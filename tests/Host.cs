/*
 * Gives every test the same starting point and a small set of actions. NewWorld loads the mod
 * through the BepInEx chainloader the first time only, stops any running world, puts every setting
 * back to its default, switches to English, starts a world and steps one frame. The other helpers
 * spawn creatures or items on the ground plane at x/z, change a setting and step a frame so it
 * applies, let time pass in fixed steps, deal a hit from a given attacker, read a tame's hover
 * text and mark a creature as just fed.
 */
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using UnityEngine;
using Xunit;

// The mod keeps static state and patches once per process: the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RaldaDor.Tests;

/// <summary>Loads RaldaDor as BepInEx does, once, and starts a fresh stand-in world with the default settings for each test.</summary>
internal static class Host
{
    /// <summary>
    /// Reads the instance from the chainloader's table; until NewWorld has loaded the mod the GUID
    /// is absent and the indexer throws.
    /// </summary>
    public static BaseUnityPlugin Plugin => Chainloader.PluginInfos[RaldaDor.Plugin.Guid].Instance;

    public static Player NewWorld()
    {
        // The GUID check keeps later calls from loading and patching the mod a second time.
        if (!Chainloader.PluginInfos.ContainsKey(RaldaDor.Plugin.Guid))
            Chainloader.Load(typeof(RaldaDor.Plugin).Assembly);
        if (Game.instance != null)
            Game.StopWorld();
        // BoxedValue works for entries of every type, so each test begins from defaults whatever
        // earlier tests changed.
        foreach (var entry in Plugin.Config.ToList())
            entry.Value.BoxedValue = entry.Value.DefaultValue;
        Localization.instance.SetLanguage("English");
        Player player = Game.StartWorld();
        Frames.Step(0.1f);
        return player;
    }

    public static void Set<T>(string section, string key, T value)
    {
        // The key is the assertion message, so a misspelled section or key names itself in the
        // failure.
        Assert.True(Plugin.Config.TryGetEntry(section, key, out ConfigEntry<T> entry), key);
        entry.Value = value;
        Frames.Step(0.1f);   // a changed setting is applied on the next frame
    }

    public static Character Spawn(string prefab, float x, float z = 0f, bool tamed = false)
    {
        var character = Object.Instantiate(ZNetScene.instance.GetPrefab(prefab), new Vector3(x, 0f, z), Quaternion.identity).GetComponent<Character>();
        character.SetTamed(tamed);
        return character;
    }

    public static ItemDrop Drop(string item, float x, float z = 0f) =>
        Object.Instantiate(ObjectDB.instance.GetItemPrefab(item), new Vector3(x, 0f, z), Quaternion.identity).GetComponent<ItemDrop>();

    /// <summary>
    /// The step count is truncated: Run(62) at 0.5 s is 124 steps, but Run(1.2) is only 2 steps, or
    /// 1 s.
    /// </summary>
    public static void Run(float seconds, float dt = 0.5f) => Frames.Run((int)(seconds / dt), dt);

    public static void Hit(Character victim, Character attacker, float damage)
    {
        var hit = new HitData { m_damage = damage };
        hit.SetAttacker(attacker);
        victim.Damage(hit);
    }

    /// <summary>
    /// A character without a Tameable makes this throw a NullReferenceException.
    /// </summary>
    public static string Hover(Character character) => character.GetComponent<Tameable>().GetHoverText();

    /// <summary>
    /// Stores the current network time in ticks as the last feeding, so the creature counts as fed
    /// from now.
    /// </summary>
    public static void Feed(Character character) =>
        character.GetComponent<ZNetView>().GetZDO().Set(ZDOVars.s_tameLastFeeding, ZNet.instance.GetTime().Ticks);
}
