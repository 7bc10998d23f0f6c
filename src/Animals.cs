/*
 * lets tame and tameable animals eat food items lying nearby and from troughs, follow or stay on
 * command, and get fed time counted toward taming where no MonsterAI drives them. each animal with
 * a Tameable and a valid view gets a State in Live when it wakes, and the Think prefix takes over
 * AnimalAI.UpdateAI for every registered animal that is tamed or has a food list for its prefab.
 * each tick runs BaseAI's own update first, then picks one of eating, walking after the player or
 * idling. food lists come in through SetFood, and troughs are collected into Troughs as they wake.
 * the followed player is kept both in State.Follow and, by name, in the tame's ZDO, so
 * KeepFollowing can pick it up again after the object is reloaded.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace RaldaDor;

// pets take food from the floor, and from troughs. the patches:
// 1. register the tame when it wakes
// 2. think once a tick. knocked down stays where it is; a follower walks
//    after its player and only eats while it is close to it
// 3. remember every trough that wakes
// 4. count fed time toward taming, for tames no MonsterAI drives
// 5. the follow and stay command for animals
//
internal static class Animals {
    /// <summary>
    /// keyed by the stable hash of a prefab name and looked up in Active with the prefab number
    /// from the tame's ZDO, so SetFood must get the prefab name whose hash that number is
    /// </summary>
    private static readonly Dictionary<int, List<ItemDrop>> FoodByPrefab = new Dictionary<int, List<ItemDrop>>();
    /// <summary>
    /// keyed by the AI component; entries leave only through Forget or when Register replaces them,
    /// and Active skips an entry whose Tameable has been destroyed
    /// </summary>
    private static readonly Dictionary<BaseAI, State> Live = new Dictionary<BaseAI, State>();

    /// <summary>
    /// per animal state; Food and Trough are the current eating target, Follow the player it walks
    /// after, and Danger how long it has been alerted
    /// </summary>
    private sealed class State {
        public Character Character;
        public Tameable Tame;
        public ZNetView View;
        public int Prefab;
        public ItemDrop Food;
        public Container Trough;
        public string TroughItem;       // the name in hand, asked again at touch time
        public Vector3 TroughEdge;      // the closest point of its collider
        public Vector3 TroughSpot;      // a step clear of it, where the feeding starts
        public float SearchTimer;
        public GameObject Follow;
        public float FollowCheck;
        public float Danger;
        /// <summary>
        /// Eat tries the dropped item first and only goes to the trough when there is no item
        /// </summary>
        public bool HasFood => Food != null || Trough != null;
    }

    public static void ClearFood()
    {
        FoodByPrefab.Clear();
    }

    public static void SetFood(string prefab, List<ItemDrop> food)
    {
        // the list itself is kept, not copied, so later changes to it show up in the next search
        FoodByPrefab[prefab.GetStableHashCode()] = food;
    }

    [HarmonyPatch(typeof(Tameable), "Awake")]
    private static class TameReady
    {
        /// <summary>
        /// Register itself drops anything whose AI is not an AnimalAI
        /// </summary>
        private static void Postfix(Tameable __instance)
        {
            Character character = __instance.GetComponent<Character>();
            if (character != null)
            {
                Register(character, __instance.GetComponent<ZNetView>());
            }
        }
    }

    [HarmonyPatch(typeof(AnimalAI), "UpdateAI")]
    private static class Think
    {
        /// <summary>
        /// returning true lets the game's own AnimalAI update run; returning false skips it, and
        /// __result is then what the caller sees
        /// </summary>
        private static bool Prefix(AnimalAI __instance, float dt, ref bool __result)
        {
            if (!Active(__instance, out State state, out List<ItemDrop> food))
            {
                return true;
            }

            if (!state.Character.IsTamed())
            {
                // untamed animals are handled here only on the owning client, while calm and
                // hungry; otherwise the game's update runs
                if (!state.View.IsOwner() || __instance.IsAlerted() || !state.Tame.IsHungry())
                {
                    return true;
                }

                if (!state.HasFood && !Search(__instance, state, food, dt))
                {
                    return true;
                }

                // BaseAI's own update still runs, and eating is only tried when it returns true
                __result = BaseUpdate(__instance, dt);
                if (__result)
                {
                    Eat(__instance, state, dt);
                }

                return false;
            }

            // tamed path: when the base update returns false, nothing else happens this tick
            __result = BaseUpdate(__instance, dt);
            if (!__result)
            {
                return false;
            }

            // done before the knockdown check, so being alerted wears off even while the animal is
            // down
            CalmDown(__instance, state, dt);
            if (Knockout.IsDown(state.Character))
            {
                __instance.StopMoving();
                return false;
            }

            KeepFollowing(state);
            // with no food list, or when the followed player is at or past the stop range, the
            // eating target is dropped and the animal walks after the player instead; with no food
            // list and no one to follow it falls through to idling
            if (food == null || state.Follow != null && Vector3.Distance(state.Follow.transform.position, __instance.transform.position) >= FollowDistance.StopRange(state.Character, state.Follow))
            {
                state.Food = null;
                state.Trough = null;
                if (state.Follow != null)
                {
                    FollowTo(__instance, state.Character, state.Follow, dt);
                    return false;
                }
            }

            // a follower only gets here while within the stop range of its player, so it eats only
            // close to it
            if (food != null && state.Tame.IsHungry())
            {
                if (state.HasFood || Search(__instance, state, food, dt))
                {
                    Eat(__instance, state, dt);
                    return false;
                }
            }

            if (state.Follow != null)
            {
                FollowTo(__instance, state.Character, state.Follow, dt);
            }
            else
            {
                Idle(__instance, dt);
            }

            return false;
        }
    }

    [HarmonyPatch(typeof(Container), "Awake")]
    private static class TroughSeen
    {
        private static void Postfix(Container __instance)
        {
            // only containers with the trough's name are kept
            if (__instance.m_name != TroughName)
            {
                return;
            }

            // destroyed troughs are pruned on every add, so the list does not grow with dead
            // entries
            Troughs.RemoveAll(trough => trough == null);
            Troughs.Add(__instance);
        }
    }

    [HarmonyPatch(typeof(Tameable), "TamingUpdate")]
    private static class Count
    {
        /// <summary>
        /// runs after the game's taming update and counts only for untamed animals this client
        /// owns, that are fed (not hungry) and not alerted
        /// </summary>
        private static void Postfix(Tameable __instance)
        {
            if (Live.Count == 0 || MonsterAiOf(__instance) != null)
            {
                return;
            }

            Character character = __instance.GetComponent<Character>();
            BaseAI ai = character != null ? character.GetBaseAI() : null;
            if (ai == null || !Active(ai, out State state, out _))
            {
                return;
            }

            if (!state.View.IsValid() || !state.View.IsOwner() || character.IsTamed())
            {
                return;
            }

            if (__instance.IsHungry() || ai.IsAlerted())
            {
                return;
            }

            // three is taken off each call; with 9 left, the third call brings it to 0, which is
            // not above zero, so the animal becomes tamed then
            DecreaseRemainingTime(__instance, 3f);
            if (RemainingTime(__instance) > 0f)
            {
                __instance.m_sootheEffect.Create(__instance.transform.position, __instance.transform.rotation);
                return;
            }

            character.SetTamed(true);
            SetAlerted(ai, false);
            __instance.m_tamedEffect.Create(__instance.transform.position, __instance.transform.rotation);
            // the taming message goes to the closest player within 30 metres, if any
            Player player = Player.GetClosestPlayer(__instance.transform.position, 30f);
            if (player != null)
            {
                player.Message(MessageHud.MessageType.Center, character.m_name + " $hud_tamedone");
            }
        }
    }

    [HarmonyPatch(typeof(Tameable), "RPC_Command")]
    private static class Command
    {
        /// <summary>
        /// takes over the follow and stay command for AnimalAI tames; MonsterAI tames and anything
        /// else go to the game's handler
        /// </summary>
        private static bool Prefix(Tameable __instance, ZDOID characterID, bool message)
        {
            if (MonsterAiOf(__instance) != null)
            {
                return true;
            }

            Character character = __instance.GetComponent<Character>();
            BaseAI ai = character != null ? character.GetBaseAI() : null;
            if (!(ai is AnimalAI))
            {
                return true;
            }

            // a tame that never registered gets one try here; if that still fails, the game's
            // handler runs
            if (!Live.TryGetValue(ai, out State state))
            {
                Register(character, __instance.GetComponent<ZNetView>());
                if (!Live.TryGetValue(ai, out state))
                {
                    return true;
                }
            }

            GameObject source = ZNetScene.instance.FindInstance(characterID);
            Player player = source != null ? source.GetComponent<Player>() : null;
            // returning false here skips the game's handler, so a command from something that is
            // not a player does nothing
            if (player == null)
            {
                return false;
            }

            // every client updates its own State.Follow, but only the owner writes the ZDO
            bool owner = state.View.IsOwner();
            if (state.Follow != null)
            {
                state.Follow = null;
                if (owner)
                {
                    // an empty name means no one to follow; KeepFollowing treats it the same way
                    state.View.GetZDO().Set(ZDOVars.s_follow, "");
                }

                if (message)
                {
                    player.Message(MessageHud.MessageType.Center, __instance.GetHoverName() + " $hud_tamestay");
                }
            }
            else
            {
                state.Follow = player.gameObject;
                if (owner)
                {
                    state.View.GetZDO().Set(ZDOVars.s_follow, player.GetPlayerName());
                }

                if (message)
                {
                    player.Message(MessageHud.MessageType.Center, __instance.GetHoverName() + " $hud_tamefollow");
                }
            }

            return false;
        }
    }

    public static void Register(Character character, ZNetView view)
    {
        // only AnimalAI creatures with a Tameable and a valid view are taken
        if (character.GetBaseAI() is not AnimalAI ai)
        {
            return;
        }

        Tameable tame = character.GetComponent<Tameable>();
        if (tame == null || view == null || !view.IsValid())
        {
            return;
        }

        // a tame that died and came back is a fresh one
        if (Live.TryGetValue(ai, out State existing) && existing.Tame == tame && existing.View == view)
        {
            return;
        }

        // overwrites any entry whose Tameable or view differ; the random start spreads the first
        // searches of many animals over the ten seconds
        Live[ai] = new State
        {
            Character = character,
            Tame = tame,
            View = view,
            Prefab = view.GetZDO().GetPrefab(),
            SearchTimer = Random.Range(0f, SearchInterval),
        };
    }

    public static void Forget(Character character)
    {
        BaseAI ai = character.GetBaseAI();
        if (ai != null)
        {
            Live.Remove(ai);
        }
    }

    // the creature walks to the player itself, running when it is far off
    private static void FollowTo(BaseAI ai, Character self, GameObject target, float dt)
    {
        Vector3 leader = target.transform.position;
        float distance = Vector3.Distance(leader, ai.transform.position);
        // the same stop range Think uses, so an animal inside it stands still and may eat
        if (distance < FollowDistance.StopRange(self, target))
        {
            ai.StopMoving();
            return;
        }

        // MoveTo aims straight at the player with no stopping distance, and runs when more than
        // FollowRunRange away: at 14 metres it runs, at 7 it walks
        MoveTo(ai, dt, leader, 0f, distance > FollowRunRange);
    }

    public static GameObject FollowTarget(BaseAI ai)
    {
        // null for animals that were never registered
        return Live.Count > 0 && Live.TryGetValue(ai, out State state) ? state.Follow : null;
    }

    private static bool Active(BaseAI ai, out State state, out List<ItemDrop> food)
    {
        food = null;
        state = null;
        // false sends the caller back to the game's own behaviour
        if (Live.Count == 0 || !Live.TryGetValue(ai, out state) || state.Tame == null)
        {
            return false;
        }

        FoodByPrefab.TryGetValue(state.Prefab, out food);
        // a tamed animal is active even with no food list, then with food null, so following still
        // works; an untamed one needs a list
        return state.Character.IsTamed() || food != null;
    }

    private static void CalmDown(AnimalAI ai, State state, float dt)
    {
        if (!ai.IsAlerted())
        {
            state.Danger = 0f;
            return;
        }

        // alerted time adds up each tick; once it goes past m_timeToSafe, for example 4 seconds,
        // the alert is cleared and the count starts over
        state.Danger += dt;
        if (state.Danger <= ai.m_timeToSafe)
        {
            return;
        }

        state.Danger = 0f;
        SetAlerted(ai, false);
    }

    private static bool Search(BaseAI ai, State state, List<ItemDrop> food, float dt)
    {
        // a search runs only once every SearchInterval seconds; between searches this returns
        // false
        state.SearchTimer += dt;
        if (state.SearchTimer < SearchInterval)
        {
            return false;
        }

        state.SearchTimer = 0f;

        // zero stands for not looked up yet, so the layer mask is fetched once
        if (_itemMask == 0)
        {
            _itemMask = LayerMask.GetMask("item");
        }

        Vector3 where = ai.transform.position;
        // at most 64 colliders come back, as many as Hits holds
        int found = Physics.OverlapSphereNonAlloc(where, SearchRange, Hits, _itemMask);
        ItemDrop nearest = null;
        float best = float.MaxValue;

        for (int i = 0; i < found; i++)
        {
            Rigidbody body = Hits[i].attachedRigidbody;
            ItemDrop item = body != null ? body.GetComponent<ItemDrop>() : null;
            if (item == null || !Eats(food, item))
            {
                continue;
            }

            ZNetView view = item.GetComponent<ZNetView>();
            if (view == null || !view.IsValid())
            {
                continue;
            }

            // squared distance is enough to compare which is nearer
            float distance = (item.transform.position - where).sqrMagnitude;
            if (distance < best)
            {
                nearest = item;
                best = distance;
            }
        }

        // only the nearest item is checked for a path; if that one cannot be reached, no other
        // item is tried and the troughs are searched instead
        if (nearest != null && HavePath(ai, nearest.transform.position))
        {
            state.Food = nearest;
        }

        if (state.Food == null)
        {
            SearchTroughs(ai, state, food);
        }

        return state.HasFood;
    }

    // the nearest trough within ten metres that holds food and has a path
    // to a spot beside it
    private static void SearchTroughs(BaseAI ai, State state, List<ItemDrop> food)
    {
        // cleared first, so a search that finds nothing leaves no old trough behind
        state.Trough = null;
        if (Troughs.Count == 0)
        {
            return;
        }

        Vector3 where = ai.transform.position;
        // best holds a squared distance, so 100 means ten metres, and it shrinks to each accepted
        // trough's distance
        float best = 100f;
        // walked backwards so removing a destroyed trough does not skip the next one
        for (int i = Troughs.Count - 1; i >= 0; i--)
        {
            Container candidate = Troughs[i];
            if (candidate == null)
            {
                Troughs.RemoveAt(i);
                continue;
            }

            float distance = (candidate.transform.position - where).sqrMagnitude;
            if (distance > best)
            {
                continue;
            }

            ZNetView view = candidate.GetComponent<ZNetView>();
            if (view == null || !view.IsValid())
            {
                continue;
            }

            string match = FoodIn(candidate, food);
            if (match == null)
            {
                continue;
            }

            Collider body = candidate.GetComponentInChildren<Collider>();
            // without an enabled collider, the trough's own position stands in for its surface
            Vector3 edge = body != null && body.enabled ? body.ClosestPoint(where) : candidate.transform.position;

            // a step clear of that surface, on the animal's side
            Vector3 away = where - edge;
            away.y = 0f;
            // with the animal at (3,0,0) and the edge at (1,0,0), away is (2,0,0) and the spot is
            // (1.5,0,0); an animal right over the edge uses the edge itself
            Vector3 spot = away.sqrMagnitude < 0.0001f ? edge : edge + away.normalized * BesideTrough;

            if (!HavePath(ai, spot))
            {
                continue;
            }

            best = distance;
            state.Trough = candidate;
            state.TroughItem = match;
            state.TroughEdge = edge;
            state.TroughSpot = spot;
        }
    }

    // the name of food that is in there
    private static string FoodIn(Container trough, List<ItemDrop> food)
    {
        Inventory inventory = trough.GetInventory();
        if (inventory == null)
        {
            return null;
        }

        // returns the first item in the trough, in inventory order, that is on the food list
        foreach (ItemDrop.ItemData item in inventory.GetAllItems())
        {
            foreach (ItemDrop wanted in food)
            {
                if (wanted != null && wanted.m_itemData.m_shared.m_name == item.m_shared.m_name)
                {
                    return item.m_shared.m_name;
                }
            }
        }

        return null;
    }

    private static void EatFromTrough(BaseAI ai, State state, float dt)
    {
        Container trough = state.Trough;
        ZNetView view = trough != null ? trough.GetComponent<ZNetView>() : null;
        // the trough can be emptied or destroyed between search and arrival, so its view and the
        // chosen item are checked again every tick
        if (view == null || !view.IsValid() || !Holds(trough, state.TroughItem))
        {
            state.Trough = null;
            return;
        }

        // MoveTo returning true is taken as having arrived within EatRange of the feeding spot
        if (!MoveTo(ai, dt, state.TroughSpot, EatRange, false))
        {
            return;
        }

        LookAt(ai, state.TroughEdge);
        // eating waits until the animal faces the trough surface within 20 degrees
        if (!ai.IsLookingAt(state.TroughEdge, 20f, false))
        {
            return;
        }

        // the item name goes out through the trough's RPC and the animal is counted as fed right
        // away, without waiting for an answer; the target is then dropped
        view.InvokeRPC(TroughEatRpc, new object[] { state.TroughItem });
        Fed(state);
        state.Trough = null;
    }

    private static bool Holds(Container trough, string name)
    {
        Inventory inventory = trough.GetInventory();
        if (inventory == null || name == null)
        {
            return false;
        }

        foreach (ItemDrop.ItemData item in inventory.GetAllItems())
        {
            if (item.m_shared.m_name == name)
            {
                return true;
            }
        }

        return false;
    }

    private static bool Eats(List<ItemDrop> food, ItemDrop item)
    {
        // food matches by item name, so any item with the same name counts, whatever its prefab
        string name = item.m_itemData.m_shared.m_name;
        foreach (ItemDrop wanted in food)
        {
            if (wanted != null && wanted.m_itemData.m_shared.m_name == name)
            {
                return true;
            }
        }

        return false;
    }

    private static void Eat(BaseAI ai, State state, float dt)
    {
        if (state.Food == null && state.Trough != null)
        {
            EatFromTrough(ai, state, dt);
            return;
        }

        ItemDrop item = state.Food;
        // a destroyed item compares equal to null here, so the target is dropped
        if (item == null)
        {
            state.Food = null;
            return;
        }

        Vector3 point = item.transform.position;
        if (!MoveTo(ai, dt, point, EatRange, false))
        {
            return;
        }

        LookAt(ai, point);
        if (!ai.IsLookingAt(point, 20f, false))
        {
            return;
        }

        // fed only when one could be taken from the stack, but the target is dropped either way,
        // so the next search starts fresh
        if (item.RemoveOne())
        {
            Fed(state);
        }

        state.Food = null;
    }

    private static void Fed(State state)
    {
        // stores the network time in ticks under the game's last-feeding key on the tame's ZDO
        state.View.GetZDO().Set(ZDOVars.s_tameLastFeeding, ZNet.instance.GetTime().Ticks);
        state.Tame.m_sootheEffect.Create(state.Character.GetCenterPoint(), Quaternion.identity);
    }

    // picks the followed player back up by the name saved on the tame
    private static void KeepFollowing(State state)
    {
        // looks the name up at most once a second, and only while no player is attached
        if (state.Follow != null || Time.time < state.FollowCheck)
        {
            return;
        }

        state.FollowCheck = Time.time + 1f;
        string wanted = state.View.GetZDO().GetString(ZDOVars.s_follow, "");
        if (string.IsNullOrEmpty(wanted))
        {
            return;
        }

        foreach (Player player in Player.GetAllPlayers())
        {
            // the first player with that name wins
            if (player.GetPlayerName() == wanted)
            {
                state.Follow = player.gameObject;
                return;
            }
        }
    }

    /// <summary>
    /// one buffer shared by every search, so searches allocate nothing
    /// </summary>
    private static readonly Collider[] Hits = new Collider[64];
    /// <summary>
    /// built with a non virtual call, so BaseAI's own UpdateAI runs instead of AnimalAI's override,
    /// which would land in the Think prefix again
    /// </summary>
    private static readonly System.Func<BaseAI, float, bool> BaseUpdate = AccessTools.MethodDelegate<System.Func<BaseAI, float, bool>>
    (
        AccessTools.Method(typeof(BaseAI), "UpdateAI"),
        null,
        false,
        new[] { typeof(BaseAI), typeof(float) }
    );
    /// <summary>
    /// the delegates below take the AI or Tameable as their first argument and call the game's non
    /// public methods on it
    /// </summary>
    private static readonly System.Action<BaseAI, float> Idle = AccessTools.MethodDelegate<System.Action<BaseAI, float>>
    (
        AccessTools.Method(typeof(BaseAI), "IdleMovement"),
        null,
        true
    );
    private static readonly System.Func<BaseAI, float, Vector3, float, bool, bool> MoveTo = AccessTools.MethodDelegate<System.Func<BaseAI, float, Vector3, float, bool, bool>>
    (
        AccessTools.Method(typeof(BaseAI), "MoveTo"),
        null,
        true
    );
    private static readonly System.Action<BaseAI, Vector3> LookAt = AccessTools.MethodDelegate<System.Action<BaseAI, Vector3>>
    (
        AccessTools.Method(typeof(BaseAI), "LookAt"),
        null,
        true
    );
    private static readonly System.Func<BaseAI, Vector3, bool> HavePath = AccessTools.MethodDelegate<System.Func<BaseAI, Vector3, bool>>
    (
        AccessTools.Method(typeof(BaseAI), "HavePath"),
        null,
        true
    );
    private static readonly System.Action<BaseAI, bool> SetAlerted = AccessTools.MethodDelegate<System.Action<BaseAI, bool>>
    (
        AccessTools.Method(typeof(BaseAI), "SetAlerted"),
        null,
        true
    );
    /// <summary>
    /// these two are used only by the taming count
    /// </summary>
    private static readonly System.Action<Tameable, float> DecreaseRemainingTime = AccessTools.MethodDelegate<System.Action<Tameable, float>>
    (
        AccessTools.Method(typeof(Tameable), "DecreaseRemainingTime"),
        null,
        true
    );
    private static readonly System.Func<Tameable, float> RemainingTime = AccessTools.MethodDelegate<System.Func<Tameable, float>>
    (
        AccessTools.Method(typeof(Tameable), "GetRemainingTime"),
        null,
        true
    );

    // tames a MonsterAI drives are left to the game
    private static readonly AccessTools.FieldRef<Tameable, MonsterAI> MonsterAiOf = AccessTools.FieldRefAccess<Tameable, MonsterAI>("m_monsterAI");

    // the troughs seen so far
    private static readonly List<Container> Troughs = new List<Container>();
    /// <summary>
    /// also the upper end of the random delay before each animal's first search
    /// </summary>
    private const float SearchInterval = 10f;
    /// <summary>
    /// radius in metres of the sphere searched for dropped food
    /// </summary>
    private const float SearchRange = 10f;
    /// <summary>
    /// how near, in metres, the animal must get to the food or feeding spot before it eats
    /// </summary>
    private const float EatRange = 1.5f;
    /// <summary>
    /// beyond this many metres a follower runs instead of walking
    /// </summary>
    private const float FollowRunRange = 10f;

    // the trough, by name
    private const string TroughName = "$bv_trough";
    // its one RPC
    private const string TroughEatRpc = "BV_TroughEat";
    // how far from the trough's surface the feeding spot lies
    private const float BesideTrough = 0.5f;

    /// <summary>
    /// filled by the first search and kept for all later ones
    /// </summary>
    private static int _itemMask;
}
