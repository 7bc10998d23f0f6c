using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace RaldaDor;

// Stars above the game's three keep scaling health, damage, loot, size and colour, and wild spawns may roll them.
internal static class Stars
{
    // The highest star the game itself draws. Above it there is only the star count.
    public const int GameMaxLevel = 3;

    /// <summary>
    /// This is a depth count rather than a flag, so nested spawn calls keep it above zero until the
    /// outermost one ends.
    /// </summary>
    private static int _spawning;

    private static readonly AccessTools.FieldRef<Attack, Humanoid> Attacker = AccessTools.FieldRefAccess<Attack, Humanoid>("m_character");

    [HarmonyPatch(typeof(Character), "SetupMaxHealth")]
    private static class Health
    {
        private static bool Prefix(Character __instance)
        {
            int level = __instance.GetLevel();
            if (level <= GameMaxLevel)
            {
                return true;
            }

            // Returning false skips the game's own method. For example, level 5 with HealthPerStar
            // 1.5 gives 3 + 2 × 1.5 = 6 times the base health.
            float factor = 3f + ((level - GameMaxLevel) * Settings.HealthPerStar.Value);
            __instance.SetMaxHealth(__instance.GetMaxHealthBase() * factor);
            return false;
        }
    }

    [HarmonyPatch(typeof(Attack), "GetLevelDamageFactor")]
    private static class Damage
    {
        private static void Postfix(Attack __instance, ref float __result)
        {
            Humanoid wielder = Attacker(__instance);
            if (wielder == null)
            {
                return;
            }

            int level = wielder.GetLevel();
            if (level <= GameMaxLevel)
            {
                return;
            }

            // Level 5 with DamagePerStar 0.5 gives 2 + 2 × 0.5 = 3.
            __result = 2f + ((level - GameMaxLevel) * Settings.DamagePerStar.Value);
        }
    }

    // In GenerateDropList the first int Mathf.Max after a Mathf.Pow is passed through Factor, so a creature above the third star drops by its own star level.
    private static readonly AccessTools.FieldRef<CharacterDrop, Character> DropOwner = AccessTools.FieldRefAccess<CharacterDrop, Character>("m_character");

    [HarmonyPatch(typeof(CharacterDrop), "GenerateDropList")]
    private static class Loot
    {
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            MethodInfo pow = AccessTools.Method(typeof(Mathf), nameof(Mathf.Pow));
            MethodInfo max = AccessTools.Method(typeof(Mathf), nameof(Mathf.Max), new[] { typeof(int), typeof(int) });
            MethodInfo factor = AccessTools.Method(typeof(Loot), nameof(Factor));
            List<CodeInstruction> code = new List<CodeInstruction>(instructions);
            bool inPow = false;
            bool done = false;

            // The loop stops after the single insertion, so the shifted indices are never walked
            // again.
            for (int i = 0; i < code.Count && !done; i++)
            {
                if (code[i].Calls(pow))
                {
                    inPow = true;
                    continue;
                }

                // Only the first int Mathf.Max after the Pow call is replaced.
                if (!inPow || !code[i].Calls(max))
                {
                    continue;
                }

                // After the int Max result, the instance is loaded so that Factor receives both
                // the count and the drop.
                code.Insert(i + 1, new CodeInstruction(OpCodes.Ldarg_0));
                code.Insert(i + 2, new CodeInstruction(OpCodes.Call, factor));
                done = true;
            }

            if (!done)
            {
                Log.Warning("Loot per star could not be set up; the game's own loot counts.");
            }

            return code;
        }

        // Same star level as SetupMaxHealth and GetLevelDamageFactor above.
        private static int Factor(int vanilla, CharacterDrop drop)
        {
            Character character = DropOwner(drop);
            if (character == null)
            {
                return vanilla;
            }

            int level = character.GetLevel();
            if (level <= GameMaxLevel)
            {
                return vanilla;
            }

            // Level 6 with LootPerStar 1 gives 4 + 3 = 7. The result is never below 1.
            return Mathf.Max(1, Mathf.RoundToInt(4f + ((level - GameMaxLevel) * Settings.LootPerStar.Value)));
        }
    }

    [HarmonyPatch(typeof(LevelEffects), "SetupLevelVisualization")]
    private static class Look
    {
        private static void Prefix(LevelEffects __instance, ref int level, out int __state)
        {
            __state = level;

            // A level past the table's last entry is set up as that last entry.
            int drawn = __instance.m_levelSetups.Count + 1;
            if (__instance.m_levelSetups.Count > 0 && level > drawn)
            {
                level = drawn;
            }
        }

        private static void Postfix(LevelEffects __instance, int level, int __state)
        {
            // Here the level is the value the prefix may have lowered, so this returns when
            // nothing was clamped.
            if (__state <= level)
            {
                return;
            }

            // Each level past the table grows the creature by SizePerStar, up to MaxSize.
            float extra = Mathf.Min(Settings.MaxSize.Value, 1f + ((__state - level) * Settings.SizePerStar.Value));
            if (extra > 1f)
            {
                __instance.transform.localScale *= extra;
            }
        }
    }

    // A level past the table's last entry takes that last entry's colour.
    [HarmonyPatch(typeof(LevelEffects), "GetColorChanges")]
    private static class CorpseColour
    {
        private static readonly AccessTools.FieldRef<LevelEffects, Character> OwnerOf = AccessTools.FieldRefAccess<LevelEffects, Character>("m_character");

        private static void Postfix(LevelEffects __instance, ref float hue, ref float saturation, ref float value)
        {
            int count = __instance.m_levelSetups.Count;
            Character character = OwnerOf(__instance);
            // Levels up to the number of entries plus one keep the game's colour, matching the
            // clamp in Look.
            if (count == 0 || character == null || character.GetLevel() - 1 <= count)
            {
                return;
            }

            LevelEffects.LevelSetup lastSetup = __instance.m_levelSetups[count - 1];
            hue = lastSetup.m_hue;
            saturation = lastSetup.m_saturation;
            value = lastSetup.m_value;
        }
    }

    // While one of these spawns runs, a creature's level is set as a spawn, which the wild roll below looks for.
    [HarmonyPatch]
    private static class Spawners
    {
        private static IEnumerable<MethodBase> TargetMethods()
        {
            yield return AccessTools.Method(typeof(SpawnSystem), "Spawn");
            yield return AccessTools.Method(typeof(CreatureSpawner), "Spawn");
            yield return AccessTools.Method(typeof(SpawnArea), "SpawnOne");
            yield return AccessTools.Method(typeof(TriggerSpawner), "Spawn");
        }

        private static void Prefix()
        {
            _spawning++;
        }

        /// <summary>
        /// A finalizer runs even when the spawn throws, so the count always comes back down. The
        /// exception is passed on unchanged.
        /// </summary>
        private static Exception Finalizer(Exception __exception)
        {
            _spawning--;
            return __exception;
        }
    }

    // A wild creature spawned at the game's highest star or above may roll further stars, each at the chance set, up to one above its biome's setting.
    [HarmonyPatch(typeof(Character), "SetLevel")]
    private static class WildRoll
    {
        /// <summary>
        /// Low priority makes this run after prefixes of normal priority, so it sees the level they
        /// set.
        /// </summary>
        [HarmonyPriority(Priority.Low)]
        private static void Prefix(Character __instance, ref int level)
        {
            if (_spawning <= 0 || level < GameMaxLevel || !Settings.WildStars.Value)
            {
                return;
            }

            if (__instance.IsPlayer() || __instance.IsBoss() || __instance.IsTamed())
            {
                return;
            }

            Heightmap.Biome biome = WorldGenerator.instance != null ? WorldGenerator.instance.GetBiome(__instance.transform.position) : 0;
            if (!Settings.BiomeStars.TryGetValue(biome, out ConfigEntry<int> mostStars))
            {
                return;
            }

            // With a biome setting of 5 and a chance of 20, each roll has a 20 in 100 chance to
            // add a star, up to level 6.
            int top = mostStars.Value + 1;
            float chance = Settings.WildStarChance.Value;
            while (level < top && UnityEngine.Random.Range(0f, 100f) < chance)
            {
                level++;
            }
        }
    }
}
