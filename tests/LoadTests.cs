/*
 * Checks the plugin's life cycle and its texts. Loading binds ten config sections and patches the
 * game; destroying the plugin's GameObject takes the patched hover text away, and loading again
 * restores it and logs a line to the console. The other tests read setting names and the hover,
 * HUD and message texts in German and English.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using UnityEngine;
using Xunit;

namespace RaldaDor.Tests;

public class LoadTests
{
    [Fact]
    public void Load_binds_ten_sections_logs_and_patches_until_destroyed()
    {
        Host.NewWorld();
        // Counts distinct section names, not entries.
        Assert.Equal(10, Host.Plugin.Config.Select(e => e.Key.Section).Distinct().Count());
        Character wolf = Host.Spawn("Wolf", 5f, tamed: true);
        Assert.Contains("Stars: 0 (0% to the next)", Host.Hover(wolf));

        UnityEngine.Object.Destroy(Host.Plugin.gameObject);
        Assert.DoesNotContain("Stars", Host.Hover(wolf));

        // Console output is captured only around the load, and the finally block restores it even
        // if loading throws.
        TextWriter console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try
        {
            Chainloader.Load(typeof(Plugin).Assembly);
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.Contains("RaldaDor 0.1.5 loaded.", log.ToString());
        Assert.Contains("Stars: 0", Host.Hover(wolf));
    }

    [Fact]
    public void Setting_texts_are_german_or_english()
    {
        Host.NewWorld();
        var german = Plugin.SettingTexts("German");
        Assert.Equal("Zähmen", german["1_taming"]);
        Assert.Equal("Zähmdauer", german["1_taming.taming_time"]);
        Assert.Equal("Hirsch", german["6_tameable_creatures.deer"]);
        // A language with no texts of its own gets the English ones.
        var french = Plugin.SettingTexts("French");
        Assert.Equal("Taming", french["1_taming"]);
        Assert.Equal("Taming time", french["1_taming.taming_time"]);
    }

    [Fact]
    public void Texts_read_as_words_in_the_selected_language()
    {
        Player player = Host.NewWorld();
        Character wolf = Host.Spawn("Wolf", 5f, tamed: true);
        wolf.GetComponent<MonsterAI>().SetFollowTarget(player.gameObject);
        Localization.instance.SetLanguage("German");
        Assert.Contains("Sterne: 0 (0 % bis zum nächsten)", Host.Hover(wolf));
        Frames.Step(0.1f);
        Transform status = EnemyHud.instance.m_hudRoot.transform.GetChild(0).Find("RaldaDor_CreatureHud/Status");
        Assert.Equal("Erfahrung 0 %", status.GetComponent<TMPro.TMP_Text>().text);

        Host.Hit(Host.Spawn("Troll", 8f), wolf, 1e6f);
        Assert.Equal("$enemy_wolf hat einen Stern verdient: jetzt 1", MessageHud.instance.m_shown.Last());
        // Level 31 is thirty stars, which the hover text reports as the most.
        wolf.SetLevel(31);
        Assert.Contains("Sterne: 30 (Höchstzahl)", Host.Hover(wolf));
    }
}
