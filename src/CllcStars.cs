/*
 * reports whether another plugin's level-indicator setting is on: the first read of Shown finds
 * that plugin through the BepInEx chainloader, keeps its config entry and re-reads it on every
 * config change, and a missing plugin or setting leaves Shown false.
 */
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using System;

namespace RaldaDor;

// asks Creature Level and Loot Control whether its level indicators show.
// looked up once, then read again whenever its settings change
internal static class CllcStars
{
    private const string Guid = "org.bepinex.plugins.creaturelevelcontrol";
    /// <summary>
    /// both On and BossesOff count as shown; any other value does not.
    /// </summary>
    private const int On = 1;
    private const int BossesOff = 2;

    private static bool _looked;
    private static bool _shows;

    private static ConfigEntryBase _entry;

    public static bool Shown
    {
        get
        {
            if (!_looked)
            {
                Look();
            }

            return _shows;
        }
    }

    private static void Look()
    {
        // set before searching so a missing plugin or setting is not searched for again.
        _looked = true;

        if (!Chainloader.PluginInfos.TryGetValue(Guid, out PluginInfo cllc) || cllc?.Instance == null)
        {
            return;
        }

        ConfigFile config = cllc.Instance.Config;
        var definition = new ConfigDefinition("1 - General", "Visual indicators for level");
        if (!config.ContainsKey(definition))
        {
            return;
        }

        _entry = config[definition];

        // read again whenever its settings change
        config.SettingChanged += (sender, args) => Read();
        Read();
    }

    private static void Read()
    {
        try
        {
            // a value that cannot convert to an int counts as not shown.
            int value = Convert.ToInt32(_entry.BoxedValue);
            _shows = value == On || value == BossesOff;
        }
        catch (Exception)
        {
            _shows = false;
        }
    }
}
