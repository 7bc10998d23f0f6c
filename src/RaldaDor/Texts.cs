/*
 * Keeps a fixed table of the mod's texts in three of the game's languages and, when Register is
 * called, copies each language's table into Jotunn's localization for this mod, so the game can
 * show these keys, written with a leading $, in the player's language. All three tables hold the
 * same twelve keys, so none of them lacks a key.
 */
using System.Collections.Generic;
using Jotunn.Managers;

namespace RaldaDor;

// The words the mod shows in the game, handed to Jotunn for each language it speaks. A word passed in stands as $1, $2.
internal static class Texts
{
    /// <summary>
    /// Outer keys are the game's language names as Jotunn takes them, and inner keys are tokens
    /// without their $. Numbers come in bare as $1 and $2, so each language adds its own percent
    /// sign; German puts a space before it.
    /// </summary>
    private static readonly Dictionary<string, Dictionary<string, string>> Languages = new()
    {
        ["English"] = new()
        {
            ["bt_new_star"] = "$1 earned a star: $2 now",
            ["bt_hover_stars"] = "Stars: $1 ($2% to the next)",
            ["bt_hover_stars_max"] = "Stars: $1 (the most)",
            ["bt_hover_down"] = "Knocked out, up in $1 s",
            ["bt_hud_taming"] = "Taming $1%",
            ["bt_hud_hungry"] = "Hungry",
            ["bt_hud_alerted"] = "Alerted",
            ["bt_hud_xp"] = "Experience $1%",
            ["bt_hud_max"] = "The most stars",
            ["bt_hud_tamed"] = "Tamed",
            ["bt_hud_tamed_now"] = "Tamed!",
            ["bt_hud_level_up"] = "New star!",
        },
        ["German"] = new()
        {
            ["bt_new_star"] = "$1 hat einen Stern verdient: jetzt $2",
            ["bt_hover_stars"] = "Sterne: $1 ($2 % bis zum nächsten)",
            ["bt_hover_stars_max"] = "Sterne: $1 (Höchstzahl)",
            ["bt_hover_down"] = "Bewusstlos, steht in $1 s auf",
            ["bt_hud_taming"] = "Zähmen $1 %",
            ["bt_hud_hungry"] = "Hungrig",
            ["bt_hud_alerted"] = "Alarmiert",
            ["bt_hud_xp"] = "Erfahrung $1 %",
            ["bt_hud_max"] = "Höchstzahl an Sternen",
            ["bt_hud_tamed"] = "Gezähmt",
            ["bt_hud_tamed_now"] = "Gezähmt!",
            ["bt_hud_level_up"] = "Neuer Stern!",
        },
        ["Portuguese_Brazilian"] = new()
        {
            ["bt_new_star"] = "$1 ganhou uma estrela: agora $2",
            ["bt_hover_stars"] = "Estrelas: $1 ($2% até a próxima)",
            ["bt_hover_stars_max"] = "Estrelas: $1 (o máximo)",
            ["bt_hover_down"] = "Nocauteado, levanta em $1 s",
            ["bt_hud_taming"] = "Domando $1%",
            ["bt_hud_hungry"] = "Com fome",
            ["bt_hud_alerted"] = "Alerta",
            ["bt_hud_xp"] = "Experiência $1%",
            ["bt_hud_max"] = "Máximo de estrelas",
            ["bt_hud_tamed"] = "Domado",
            ["bt_hud_tamed_now"] = "Domado!",
            ["bt_hud_level_up"] = "Nova estrela!",
        },
    };

    public static void Register()
    {
        // GetLocalization gives the localization Jotunn keeps for the calling mod, so these texts
        // are filed under this mod and not another.
        var localization = LocalizationManager.Instance.GetLocalization();
        foreach (KeyValuePair<string, Dictionary<string, string>> language in Languages)
        {
            localization.AddTranslation(language.Key, language.Value);
        }
    }
}
