using System;
using HarmonyLib;
using UnityEngine;

namespace RaldaDor;

/// <summary>
/// The distance a tame keeps from what it follows, set so the two bodies don't overlap.
/// </summary>
internal static class FollowDistance
{
    private const float GameStop = 3f;      // below this the game's own rule applies
    private static readonly AccessTools.FieldRef<Character, CapsuleCollider> ColliderOf =
        AccessTools.FieldRefAccess<Character, CapsuleCollider>("m_collider");

    private const float Gap = 1f;        // the air between their hides
    private static GameObject _lastTarget;
    private static Character _lastTargetCharacter;   // null when the target is no character
    private static bool _failed;

    /// <summary>How far off the pursuer stands while it follows; never less than the game's own.</summary>
    public static float StopRange(Character tame, GameObject target)
    {
        float stop = Radius(tame) + Radius(TargetCharacter(target)) + Gap + Settings.ExtraFollowDistance.Value;
        return Mathf.Max(GameStop, stop);
    }

    /// <summary>The character a follow is aimed at, read once per target rather than every frame.</summary>
    private static Character TargetCharacter(GameObject target)
    {
        if (target != _lastTarget)
        {
            _lastTarget = target;
            _lastTargetCharacter = target != null ? target.GetComponent<Character>() : null;
        }
        return _lastTargetCharacter;
    }

    /// <summary>The horizontal reach of a capsule, the part that can be stepped into.</summary>
    private static float Radius(Character character)
    {
        if (character == null)
            return 0f;
        CapsuleCollider capsule = ColliderOf(character);
        if (capsule == null)
            return 0f;
        Vector3 scale = capsule.transform.lossyScale;
        return capsule.radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.z));
    }

    [HarmonyPatch(typeof(BaseAI), "Follow")]
    [HarmonyPriority(Priority.Low)]
    private static class Stop
    {
        /// <summary>
        /// Stops a tame while it is closer to its target than the stand-off; otherwise the
        /// game's own follow runs.
        /// </summary>
        private static bool Prefix(BaseAI __instance, Character ___m_character, GameObject go, bool __runOriginal)
        {
            if (!__runOriginal || _failed || go == null || ___m_character == null || !___m_character.IsTamed())
                return true;

            try
            {
                float stop = StopRange(___m_character, go);
                if (stop <= GameStop)
                    return true;
                if ((go.transform.position - __instance.transform.position).sqrMagnitude >= stop * stop)
                    return true;

                __instance.StopMoving();
                return false;
            }
            catch (Exception e)
            {
                _failed = true;
                Log.Warning($"Follow distance switched off, the game's own is used: {e.Message}");
                return true;
            }
        }
    }
}
