using HarmonyLib;
using UnityEngine;

namespace RaldaDor;

// Tameable creatures are registered for levels, knockouts and animals when they wake, and forgotten when destroyed.
internal static class Tames
{
    // A summon is what unsummons by distance or when its owner logs out.
    public static bool IsSummon(Tameable tame)
    {
        return tame.m_unsummonDistance > 0f || tame.m_unsummonOnOwnerLogoutSeconds > 0f;
    }

    [HarmonyPatch(typeof(Character), "Awake")]
    private static class Born
    {
        private static void Postfix(Character __instance)
        {
            Register(__instance);
        }
    }

    [HarmonyPatch(typeof(Character), "OnDestroy")]
    private static class Gone
    {
        private static void Postfix(Character __instance)
        {
            Knockout.Forget(__instance);
            Animals.Forget(__instance);
        }
    }

    public static void Register(Character character)
    {
        if (character == null || character.IsPlayer() || character.GetComponent<Tameable>() == null)
        {
            return;
        }

        ZNetView view = ViewOf(character);
        if (view == null || !view.IsValid())
        {
            return;
        }

        Levels.Register(character, view);
        Knockout.Register(character, view);
        Animals.Register(character, view);
    }

    private static readonly AccessTools.FieldRef<Character, ZNetView> ViewOf = AccessTools.FieldRefAccess<Character, ZNetView>("m_nview");

    // The hover of a tamed creature adds the time left while it is down, and its level line.
    [HarmonyPatch(typeof(Tameable), nameof(Tameable.GetHoverText))]
    private static class Hover
    {
        private static readonly AccessTools.FieldRef<Tameable, Character> CharacterOf = AccessTools.FieldRefAccess<Tameable, Character>("m_character");

        private static void Postfix(Tameable __instance, ref string __result)
        {
            if (string.IsNullOrEmpty(__result) || !__instance.IsTamed())
            {
                return;
            }

            Character character = CharacterOf(__instance);
            if (character == null)
            {
                return;
            }

            if (Knockout.IsDown(character))
            {
                __result += "\n" + Localization.instance.Localize("$bt_hover_down", Knockout.SecondsLeft(character).ToString());
            }

            string level = Levels.HoverLine(character);
            if (level != null)
            {
                __result += "\n" + level;
            }
        }
    }
}
