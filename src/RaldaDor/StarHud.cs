using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RaldaDor;

// Above the game's highest star the bar keeps its stars and shows the count beside them, one plain text coloured like the stars and hidden until a creature goes above.
internal static class StarHud
{
    private static readonly Type HudData = AccessTools.Inner(typeof(EnemyHud), "HudData");
    private static readonly AccessTools.FieldRef<object, Character> CharacterOf = AccessTools.FieldRefAccess<object, Character>(AccessTools.Field(HudData, "m_character"));
    private static readonly AccessTools.FieldRef<object, RectTransform> OneStarOf = AccessTools.FieldRefAccess<object, RectTransform>(AccessTools.Field(HudData, "m_level2"));
    private static readonly AccessTools.FieldRef<object, TextMeshProUGUI> NameOf = AccessTools.FieldRefAccess<object, TextMeshProUGUI>(AccessTools.Field(HudData, "m_name"));

    // A bar's own for the life of that bar, and only once a creature goes above the game's stars.
    private static readonly ConditionalWeakTable<RectTransform, Count> Counts = new();

    private static readonly Color StarColor = new(1f, 0.85f, 0.25f, 1f);

    // A bar whose count cannot be built kept its game stars once, not on every frame after.
    private static readonly ConditionalWeakTable<RectTransform, object> Failed = new();

    private static bool _anyCount;
    private static bool _failureLogged;

    // While another star count is shown, ours stands down.
    // Caltabex Valheim's own enemy stars say the same thing, so where they are on this one stands down on their behalf.
    // Its settings are looked up by name and their state read live.
    private const string CaltabexValheimGuid = "zenderen.valheim.betrvalheim";
    private static bool _siblingLooked;
    private static ConfigEntry<bool> _siblingStars;
    private static ConfigEntry<bool> _siblingOn;

    private static bool OwnCount()
    {
        return Settings.StarNumber.Value && !Settings.HealthHud.Value && !SiblingStars() && !CllcStars.Shown;
    }

    private static bool SiblingStars()
    {
        if (!_siblingLooked)
        {
            _siblingLooked = true;
            if (Chainloader.PluginInfos.TryGetValue(CaltabexValheimGuid, out PluginInfo info) && info?.Instance != null)
            {
                info.Instance.Config.TryGetEntry("9 - HUD (local)", "Enemy stars", out _siblingStars);
                info.Instance.Config.TryGetEntry("1 - General", "Enabled", out _siblingOn);
            }
        }

        return _siblingStars != null && _siblingStars.Value && (_siblingOn == null || _siblingOn.Value);
    }

    // Above the game's highest star, while our count shows, the bar draws the two-star row and the count stands beside it.
    private static int Shown(int level)
    {
        return level > Stars.GameMaxLevel && OwnCount() ? Stars.GameMaxLevel - 1 : level;
    }

    private static void Apply(object bar)
    {
        RectTransform one = null;
        try
        {
            one = OneStarOf(bar);
            if (one != null && Failed.TryGetValue(one, out _))
            {
                return;
            }

            ApplyCount(bar);
        }
        catch (Exception error)
        {
            if (one != null && !Failed.TryGetValue(one, out _))
            {
                Failed.Add(one, null);
            }

            if (_failureLogged)
            {
                return;
            }

            _failureLogged = true;
            Log.Warning("The star count could not be shown on a bar; it keeps the game's stars. " + error);
        }
    }

    // Runs after the game has set the bar's stars on every update, so the count is written late and always.
    private static void ApplyCount(object bar)
    {
        Character character = CharacterOf(bar);
        RectTransform one = OneStarOf(bar);
        if (character == null || one == null)
        {
            return;
        }

        int level = character.GetLevel();

        bool extra = level > Stars.GameMaxLevel && OwnCount();
        if (!extra && !_anyCount)
        {
            return;
        }

        if (!Counts.TryGetValue(one, out Count count))
        {
            if (!extra)
            {
                return;
            }

            count = new Count { Text = Make(one, NameOf(bar)), Star = one.transform.Find("star")?.GetComponent<Image>() };
            Counts.Add(one, count);
            _anyCount = true;
        }

        if (!extra)
        {
            if (count.Stars != -1)
            {
                count.Text.gameObject.SetActive(false);
                count.Stars = -1;
            }

            return;
        }

        Color colour = count.Star != null && count.Star.color != Color.white ? count.Star.color : StarColor;
        if (count.Text.color != colour)
        {
            count.Text.color = colour;
        }

        int number = level - 1; // a creature's stars are one below its level
        if (count.Stars != number)
        {
            count.Stars = number;
            count.Text.text = number.ToString();
            count.Text.gameObject.SetActive(true);
        }
    }

    private static TextMeshProUGUI Make(RectTransform one, TextMeshProUGUI name)
    {
        RectTransform star = one.transform.Find("star") as RectTransform;
        GameObject obj = new GameObject("RaldaDor_StarCount", typeof(RectTransform));
        obj.SetActive(false);
        obj.transform.SetParent(one.transform.parent, false);
        RectTransform rect = (RectTransform)obj.transform;
        rect.anchorMin = one.anchorMin;
        rect.anchorMax = one.anchorMax;
        rect.pivot = new Vector2(0f, 0.5f);
        float x = star != null ? star.anchoredPosition.x + (star.sizeDelta.x * 0.5f) : 0f;
        float y = star != null ? star.anchoredPosition.y : 0f;
        rect.anchoredPosition = one.anchoredPosition + new Vector2(x + 2f, y);
        rect.sizeDelta = new Vector2(40f, 20f);
        TextMeshProUGUI text = obj.AddComponent<TextMeshProUGUI>();
        if (name != null)
        {
            text.font = name.font;
            text.fontSize = name.fontSize;
            text.fontSharedMaterial = name.fontSharedMaterial;
        }

        text.color = StarColor;
        text.alignment = TextAlignmentOptions.MidlineLeft;
        text.textWrappingMode = TextWrappingModes.NoWrap;
        text.raycastTarget = false;
        return text;
    }

    private sealed class Count
    {
        public TextMeshProUGUI Text;
        public Image Star;
        public int Stars = -1;
    }

    // The level the bar's stars are picked by passes through Shown, and once the star rows are set the count is applied.
    [HarmonyPatch(typeof(EnemyHud), "UpdateHuds")]
    private static class Weave
    {
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            FieldInfo threeStars = AccessTools.Field(HudData, "m_level3");
            MethodInfo setActive = AccessTools.Method(typeof(GameObject), nameof(GameObject.SetActive));
            MethodInfo getLevel = AccessTools.Method(typeof(Character), nameof(Character.GetLevel));
            MethodInfo shown = AccessTools.Method(typeof(StarHud), nameof(Shown));
            MethodInfo after = AccessTools.Method(typeof(StarHud), nameof(Apply));
            List<CodeInstruction> code = new List<CodeInstruction>(instructions);

            // The first level read is the one the star rows are picked by.
            int at = code.FindIndex(c => c.Calls(getLevel));
            if (at < 0)
            {
                Log.Warning("The star count above two could not be set up; bars show the game's own stars.");
                return code;
            }

            code.Insert(at + 1, new CodeInstruction(OpCodes.Call, shown));

            for (int i = at + 2; i < code.Count; i++)
            {
                if (!code[i].LoadsField(threeStars) || !code[i - 1].IsLdloc())
                {
                    continue;
                }

                CodeInstruction load = code[i - 1];
                for (int j = i + 1; j < code.Count; j++)
                {
                    if (!code[j].Calls(setActive))
                    {
                        continue;
                    }

                    code.Insert(j + 1, new CodeInstruction(load.opcode, load.operand));
                    code.Insert(j + 2, new CodeInstruction(OpCodes.Call, after));
                    return code;
                }

                break;
            }

            Log.Warning("The star count above two could not be set up; bars show the game's own stars.");
            return code;
        }
    }
}
