/*
 * Checks RaldaDor's creature display on the enemy HUD and its star count on the game's own bar.
 * Two empty plugins register under other mods' GUIDs and bind just the settings the star count
 * reacts to; loading this test assembly through the chainloader makes them visible. Each test
 * spawns one creature near the player, steps a frame so its HUD entry exists, and reads text,
 * scale and visibility from named children of that entry.
 */
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using TMPro;
using UnityEngine;
using Xunit;

namespace RaldaDor.Tests;

// The other mods whose star counts RaldaDor's stands down for, as far as their settings go.
[BepInPlugin("zenderen.valheim.betrvalheim", "CaltabexValheim", "1.0.0")]
public class CaltabexValheimEntry : BaseUnityPlugin
{
    private void Awake()
    {
        Config.Bind("9 - HUD (local)", "Enemy stars", false, "");
        Config.Bind("1 - General", "Enabled", true, "");
    }
}

[BepInPlugin("org.bepinex.plugins.creaturelevelcontrol", "CreatureLevelControl", "1.0.0")]
public class CllcEntry : BaseUnityPlugin
{
    private void Awake() => Config.Bind("1 - General", "Visual indicators for level", 0, "");
}

public class HudTests
{
    private const string Display = "7 - Display";

    /// <summary>
    /// Each test spawns a single creature, so the first child of the HUD root is that creature's
    /// entry.
    /// </summary>
    private static Transform Bar() => EnemyHud.instance.m_hudRoot.transform.GetChild(0);

    private static string Text(Transform parent, string name) => parent.Find(name).GetComponent<TMP_Text>().text;

    [Fact]
    public void The_display_replaces_the_bar_with_name_health_stars_and_status()
    {
        Host.NewWorld();
        Character wolf = Host.Spawn("Wolf", 5f, tamed: true);
        // Level 1 has no stars, so SetLevel(7) is six stars and the count reads 6.
        wolf.SetLevel(7);
        Frames.Step(0.1f);
        Transform display = Bar().Find("RaldaDor_CreatureHud");
        Assert.Equal("$enemy_wolf", Text(display, "Name"));
        Assert.Equal("400 / 400", Text(display, "HealthText"));
        Assert.Equal("6", Text(display, "StarCount"));
        Assert.Equal("Experience 0%", Text(display, "Status"));
        // By default the game's bar is faded to zero alpha and the display is drawn at 0.7 scale;
        // a size of 100 gives scale 1.
        Assert.Equal(0f, Bar().GetComponent<CanvasGroup>().alpha);
        Assert.Equal(0.7f, display.localScale.x, 4);

        Host.Set(Display, "Creature display size", 100);
        Assert.Equal(1f, display.localScale.x, 4);
        // Turning the display off deactivates it and brings the game's bar back to full alpha.
        Host.Set(Display, "Creature health display", false);
        Assert.False(display.gameObject.activeSelf);
        Assert.Equal(1f, Bar().GetComponent<CanvasGroup>().alpha);
    }

    private static void SetOther<T>(string guid, string section, string key, T value)
    {
        // Unlike Host.Set the lookup result is not asserted, so a missing entry leaves entry null
        // and the next line throws.
        Chainloader.PluginInfos[guid].Instance.Config.TryGetEntry(section, key, out ConfigEntry<T> entry);
        entry.Value = value;
        Frames.Step(0.1f);
    }

    [Fact]
    public void The_bar_shows_one_star_and_the_count_unless_another_mod_shows_it()
    {
        Host.NewWorld();
        // Both plugins above are in this assembly and load together, so checking one GUID is
        // enough to load it once.
        if (!Chainloader.PluginInfos.ContainsKey("org.bepinex.plugins.creaturelevelcontrol"))
            Chainloader.Load(typeof(HudTests).Assembly);
        Host.Set(Display, "Creature health display", false);
        Host.Spawn("Troll", 5f).SetLevel(7);
        Frames.Step(0.1f);
        // At six stars the bar keeps only its first star object on, and the number beside it
        // carries the count.
        Assert.True(Bar().Find("level_2").gameObject.activeSelf);
        Assert.False(Bar().Find("level_3").gameObject.activeSelf);
        Transform count = Bar().Find("RaldaDor_StarCount");
        Assert.Equal("6", count.GetComponent<TMP_Text>().text);
        Assert.True(count.gameObject.activeSelf);

        // Each other mod's setting hides the count on its own, and turning the first back off
        // shows it again.
        SetOther("zenderen.valheim.betrvalheim", "9 - HUD (local)", "Enemy stars", true);
        Assert.False(count.gameObject.activeSelf);
        SetOther("zenderen.valheim.betrvalheim", "9 - HUD (local)", "Enemy stars", false);
        Assert.True(count.gameObject.activeSelf);
        SetOther("org.bepinex.plugins.creaturelevelcontrol", "1 - General", "Visual indicators for level", 1);
        Assert.False(count.gameObject.activeSelf);
    }
}
