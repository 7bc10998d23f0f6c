using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace RaldaDor;

// The taming rules of sections 1, 6 and 9, put on the game's prefabs once they are there and again after every change.
// The game's own values are kept on first sight, so a setting switched back gives them back.
internal static class Taming
{
    // The game's own fed time, ten minutes.
    private const float GameFedTime = 600f;

    // Just beyond a creature's sight a player counts as near too.
    private const float BeyondSight = 5f;

    private sealed class Original
    {
        public bool HadTameable;
        public bool HadProcreation;
        public float TamingTime = -1f;
        public float FedTime;
        public bool Commandable;
        public List<ItemDrop> Food;
    }

    // What a prefab is set to: its taming time before the factor (below zero its Tameable's own), its food and its young.
    private sealed class Wanted
    {
        public float TamingTime = -1f;
        public List<ItemDrop> Food;
        public string Offspring;
    }

    private static readonly Dictionary<GameObject, Original> Originals = new();
    private static readonly Dictionary<string, GameObject> Offspring = new();
    private static readonly Dictionary<Growup, float> GrowTimes = new();
    private static readonly HashSet<GameObject> Touched = new();
    private static bool _dirty = true;
    private static ZNetScene _scene;

    public static void MarkDirty() => _dirty = true;

    public static void Tick()
    {
        if (ZNetScene.instance == null || ObjectDB.instance == null)
        {
            return;
        }

        if (_scene == ZNetScene.instance && !_dirty)
        {
            return;
        }

        // The game loads its prefabs once, so what an earlier world changed is still there; only prefabs gone are dropped.
        _dirty = false;
        _scene = ZNetScene.instance;
        Touched.RemoveWhere(prefab => prefab == null);
        Apply();
    }

    private static void Apply()
    {
        Dictionary<string, Wanted> wanted = Wants();
        Animals.ClearFood();
        Offspring.Clear();
        foreach (string name in wanted.Keys)
        {
            GameObject prefab = ZNetScene.instance.GetPrefab(name);
            if (prefab != null)
            {
                Touched.Add(prefab);
            }
        }

        // Every prefab handled before and no longer wanted gets the game's values back.
        foreach (GameObject prefab in Touched)
        {
            Set(prefab, wanted.TryGetValue(prefab.name, out Wanted want) ? want : null);
        }

        foreach (GameObject prefab in ZNetScene.instance.m_prefabs)
        {
            Growup growup = prefab.GetComponent<Growup>();
            if (growup == null)
            {
                continue;
            }

            if (!GrowTimes.TryGetValue(growup, out float time))
            {
                GrowTimes[growup] = time = growup.m_growTime;
            }

            growup.m_growTime = time * Settings.GrowTime.Value;
        }

        // Young already born count from their birth, so they take their prefab's new time too.
        foreach (BaseAI ai in BaseAI.BaseAIInstances)
        {
            Growup young = ai.GetComponent<Growup>();
            GameObject prefab = young != null ? ZNetScene.instance.GetPrefab(Utils.GetPrefabName(young.gameObject)) : null;
            if (prefab != null && prefab.GetComponent<Growup>() != null)
            {
                young.m_growTime = prefab.GetComponent<Growup>().m_growTime;
            }
        }
    }

    // The game's tames always, for their taming time, fed time, command and food; the mod's own while "Tame more creatures" is on and their food is set.
    private static Dictionary<string, Wanted> Wants()
    {
        Dictionary<string, Wanted> wants = new();
        foreach (Creatures.Spec spec in Creatures.GameTames)
        {
            wants[spec.Key] = new Wanted { Food = Items(Settings.GameFood[spec.Key].Value) };
        }

        if (!Settings.TameMore.Value)
        {
            return wants;
        }

        foreach (Creatures.Spec spec in Creatures.All)
        {
            List<ItemDrop> food = Items(Settings.Food[spec.Key].Value);
            if (food.Count == 0)
            {
                continue;
            }

            foreach (string prefab in spec.Prefabs)
            {
                wants[prefab] = new Wanted { TamingTime = spec.TamingTime, Food = food, Offspring = spec.Breeds ? spec.Offspring : null };
            }
        }

        // "Prefab: Food, Food; Prefab: Food"
        foreach (string part in Settings.OtherCreatures.Value.Split(';'))
        {
            int colon = part.IndexOf(':');
            List<ItemDrop> food = colon > 0 ? Items(part.Substring(colon + 1)) : null;
            if (food != null && food.Count > 0)
            {
                wants[part.Substring(0, colon).Trim()] = new Wanted { Food = food };
            }
        }

        return wants;
    }

    private static List<ItemDrop> Items(string names)
    {
        List<ItemDrop> items = new();
        foreach (string name in names.Split(','))
        {
            GameObject prefab = ObjectDB.instance.GetItemPrefab(name.Trim());
            ItemDrop item = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            if (item != null)
            {
                items.Add(item);
            }
        }

        return items;
    }

    private static void Set(GameObject prefab, Wanted want)
    {
        BaseAI ai = prefab.GetComponent<BaseAI>();
        Character character = prefab.GetComponent<Character>();
        if (!(ai is MonsterAI || ai is AnimalAI) || character == null || character.IsBoss())
        {
            return;
        }

        Tameable tame = prefab.GetComponent<Tameable>();
        Procreation procreation = prefab.GetComponent<Procreation>();
        if (!Originals.TryGetValue(prefab, out Original original))
        {
            Originals[prefab] = original = new Original
            {
                HadTameable = tame != null,
                HadProcreation = procreation != null,
                Food = (ai as MonsterAI)?.m_consumeItems,
            };
            if (tame != null)
            {
                original.TamingTime = tame.m_tamingTime;
                original.FedTime = tame.m_fedDuration;
                original.Commandable = tame.m_commandable;
            }
        }

        if (want == null)
        {
            Restore(prefab, ai, original);
            return;
        }

        if (tame == null)
        {
            tame = prefab.AddComponent<Tameable>();
            if (original.TamingTime < 0f)
            {
                original.TamingTime = tame.m_tamingTime;
            }
        }

        tame.m_tamingTime = (want.TamingTime >= 0f ? want.TamingTime : original.TamingTime) * Settings.TamingTime.Value;
        tame.m_fedDuration = GameFedTime * Settings.FedTime.Value;
        tame.m_commandable = Settings.CommandAll.Value || original.Commandable;

        List<ItemDrop> food = want.Food.Count > 0 ? want.Food : original.Food;
        if (ai is MonsterAI monster)
        {
            monster.m_consumeItems = food;
        }
        else if (food != null)
        {
            Animals.SetFood(prefab.name, food);
        }

        GameObject young = want.Offspring != null && Settings.Breeding.Value ? ZNetScene.instance.GetPrefab(want.Offspring) : null;
        if (young != null)
        {
            Offspring[prefab.name] = young;
        }

        if (young != null && procreation == null)
        {
            prefab.AddComponent<Procreation>().m_offspring = young;
        }
        else if (young == null && procreation != null && !original.HadProcreation)
        {
            UnityEngine.Object.DestroyImmediate(procreation);
        }
    }

    private static void Restore(GameObject prefab, BaseAI ai, Original original)
    {
        Tameable tame = prefab.GetComponent<Tameable>();
        if (tame != null && !original.HadTameable)
        {
            UnityEngine.Object.DestroyImmediate(tame);
        }
        else if (tame != null)
        {
            tame.m_tamingTime = original.TamingTime;
            tame.m_fedDuration = original.FedTime;
            tame.m_commandable = original.Commandable;
        }

        if (ai is MonsterAI monster)
        {
            monster.m_consumeItems = original.Food;
        }

        Procreation procreation = prefab.GetComponent<Procreation>();
        if (procreation != null && !original.HadProcreation)
        {
            UnityEngine.Object.DestroyImmediate(procreation);
        }
    }

    // A prefab that is its own offspring would point at the instance once cloned, so each one is pointed back at the prefab.
    [HarmonyPatch(typeof(Procreation), "Awake")]
    private static class Young
    {
        private static void Postfix(Procreation __instance)
        {
            if (Offspring.TryGetValue(Utils.GetPrefabName(__instance.gameObject), out GameObject young))
            {
                __instance.m_offspring = young;
            }
        }
    }

    // A creature still being tamed stays fed at least the game's ten minutes, or taming would get slower.
    [HarmonyPatch(typeof(Tameable), nameof(Tameable.IsHungry))]
    private static class StillFed
    {
        private static void Postfix(Tameable __instance, ref bool __result)
        {
            if (!__result || __instance.m_fedDuration >= GameFedTime || __instance.IsTamed())
            {
                return;
            }

            ZNetView view = __instance.GetComponent<ZNetView>();
            long fed = view != null && view.IsValid() ? view.GetZDO().GetLong(ZDOVars.s_tameLastFeeding, 0L) : 0L;
            __result = (ZNet.instance.GetTime() - new DateTime(fed)).TotalSeconds > GameFedTime;
        }
    }

    // Taming time goes down only while a player is near, or just beyond the creature's sight.
    [HarmonyPatch(typeof(Tameable), "DecreaseRemainingTime")]
    private static class NearPlayer
    {
        private static bool Prefix(Tameable __instance)
        {
            if (!Settings.TameNearPlayer.Value)
            {
                return true;
            }

            BaseAI ai = __instance.GetComponent<BaseAI>();
            float range = Mathf.Max(Settings.TameNearRange.Value, ai != null ? ai.m_viewRange + BeyondSight : 0f);
            return Player.GetClosestPlayer(__instance.transform.position, range) != null;
        }
    }

    // A tame that follows a player does not get pregnant; one already expecting still has its young.
    [HarmonyPatch(typeof(Procreation), "Procreate")]
    private static class NotWhileFollowing
    {
        private static bool Prefix(Procreation __instance)
        {
            Character character = __instance.GetComponent<Character>();
            return !Settings.NoYoungWhileFollowing.Value || __instance.IsPregnant() || character == null || CatchUp.Leader(character) == null;
        }
    }

    // A tame fights wild creatures of its own kind, unless the wild one is fed and being tamed.
    [HarmonyPatch(typeof(BaseAI), nameof(BaseAI.IsEnemy), typeof(Character), typeof(Character))]
    private static class OwnKind
    {
        private static void Postfix(Character a, Character b, ref bool __result)
        {
            if (__result || !Settings.FightOwnKind.Value || a == null || b == null || a.IsTamed() == b.IsTamed())
            {
                return;
            }

            Character wild = a.IsTamed() ? b : a;
            if (wild.IsPlayer() || Utils.GetPrefabName(a.gameObject) != Utils.GetPrefabName(b.gameObject))
            {
                return;
            }

            Tameable tameable = wild.GetComponent<Tameable>();
            __result = tameable == null || tameable.IsHungry();
        }
    }
}
