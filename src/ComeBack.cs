using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using HarmonyLib;
using UnityEngine;

namespace RaldaDor
{
    // Reunion after a death. When the local player respawns, the server is
    // asked to gather every tame that follows them, wherever in the world it
    // is, and to bring it to where they stand.
    internal static class ComeBack
    {
        private const string Rpc = "RaldaDor_ComeBack";
        private const double BudgetMs = 1d;
        private const float Trust = 128f;

        static readonly int DownKey = "RaldaDor_down".GetStableHashCode();

        // The sleeping flag: a companion brought back is woken.
        static readonly int SleepingKey = 438569 + ZSyncAnimation.GetHash("sleeping");

        // Taming is prefab-constant, so during a scan each prefab is asked
        // about once rather than hundreds of times.
        static readonly Dictionary<int, bool> TameableByPrefab = new Dictionary<int, bool>();

        // ZDOMan's private m_objectsBySector: the view that reaches every
        // creature in the world, and it is complete only on the server.
        static readonly AccessTools.FieldRef<ZDOMan, List<ZDO>[]> SectorsOf =
            AccessTools.FieldRefAccess<ZDOMan, List<ZDO>[]>("m_objectsBySector");

        [HarmonyPatch(typeof(Game), nameof(Game.Start))]
        static class Register
        {
            static void Postfix() => ZRoutedRpc.instance?.Register<Vector3>(Rpc,
                (sender, at) => Requested(sender, at));
        }

        [HarmonyPatch(typeof(Player), nameof(Player.OnDeath))]
        static class Died
        {
            static void Postfix(Player __instance)
            {
                if (__instance == Player.m_localPlayer) _died = true;
            }
        }

        [HarmonyPatch(typeof(Player), nameof(Player.OnSpawned))]
        static class Respawned
        {
            static void Postfix(Player __instance)
            {
                if (__instance != Player.m_localPlayer || !_died) return;
                // The flag is cleared even when the setting is off, so an old death never triggers
                // a later spawn.
                _died = false;
                if (!Settings.ComeBack.Value || ZRoutedRpc.instance == null) return;
                ZRoutedRpc.instance.InvokeRoutedRPC(Rpc, __instance.transform.position);
            }
        }

        static bool _died;

        // The server answers for its own instance too. It is never a peer, so
        // the position is its.
        static void Requested(long sender, Vector3 at)
        {
            if (ZNet.instance == null || !ZNet.instance.IsServer()
                || !Settings.ComeBack.Value) return;

            string name;
            var peer = ZNet.instance.GetPeer(sender);
            // No peer means the request came from the server's own player.
            if (peer != null)
            {
                name = peer.m_playerName;
                // A reported position far from where the server sees the peer
                // is not trusted.
                if (peer.m_refPos != Vector3.zero && (peer.m_refPos - at).sqrMagnitude > Trust * Trust)
                    at = peer.m_refPos;
            }
            else
            {
                if (Player.m_localPlayer == null) return;
                name = Player.m_localPlayer.GetPlayerName();
                at = Player.m_localPlayer.transform.position;
            }
            if (string.IsNullOrEmpty(name)) return;
            ZNet.instance.StartCoroutine(Gather(name, at));
        }

        static IEnumerator Gather(string name, Vector3 at)
        {
            var zdoMan = ZDOMan.instance;
            if (zdoMan == null) yield break;
            var sectors = SectorsOf(zdoMan);
            if (sectors == null) yield break;

            // Each gather starts with an empty cache, so prefab answers are looked up fresh per
            // scan.
            TameableByPrefab.Clear();

            // The scan is spread over frames; the moves happen together once
            // it is done.
            var found = new List<ZDO>();
            var clock = Stopwatch.StartNew();
            for (int i = 0; i < sectors.Length; i++)
            {
                var sector = sectors[i];
                if (sector != null) foreach (var zdo in sector)
                    if (CanBeTamed(zdo.GetPrefab())
                        && zdo.GetBool(ZDOVars.s_tamed)
                        && zdo.GetString(ZDOVars.s_follow) == name)
                        found.Add(zdo);
                // The check runs once per sector, so a sector is never split; a scan that goes
                // over one millisecond waits for the next frame and resumes at the next sector.
                if (clock.Elapsed.TotalMilliseconds >= BudgetMs)
                {
                    yield return null;
                    clock.Restart();
                }
            }

            int n = 0;
            foreach (var zdo in found)
            {
                // Across the yields the thing may have been destroyed or
                // handed to someone else.
                if (!zdo.IsValid() || !zdo.Persistent) continue;
                // The follow target is checked again because the list was built frames earlier; a
                // tame that changed leader since is left where it is.
                if (zdo.GetString(ZDOVars.s_follow) != name) continue;
                Move(zdo, at + Ring(n++));
            }
            if (n > 0) Log.Info($"{n} tame(s) of {name} came back with them.");
        }

        static bool CanBeTamed(int prefab)
        {
            if (TameableByPrefab.TryGetValue(prefab, out bool known)) return known;
            var obj = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(prefab) : null;
            known = obj != null && obj.GetComponent<Tameable>() != null;
            TameableByPrefab[prefab] = known;
            return known;
        }

        static void Move(ZDO zdo, Vector3 to)
        {
            // The server takes ownership before writing, so the new position and health are its
            // own writes.
            zdo.SetOwner(ZDOMan.GetSessionID());
            if (ZoneSystem.instance != null
                && ZoneSystem.instance.GetSolidHeight(to, out float y, 1000))
                to.y = y + 0.2f;
            zdo.SetPosition(to);

            // A downed companion arrives awake and partly healed.
            if (zdo.GetLong(DownKey) == 0L) return;
            zdo.Set(DownKey, 0L);
            zdo.Set(SleepingKey, 0);
            // Without a stored maximum the prefab's health is used; if that is zero too, health is
            // left unchanged.
            float max = zdo.GetFloat(ZDOVars.s_maxHealth, PrefabHealth(zdo));
            if (max > 0f)
                zdo.Set(ZDOVars.s_health, max * Settings.RecoveryHealth.Value);
        }

        static float PrefabHealth(ZDO zdo)
        {
            var obj = ZNetScene.instance != null
                ? ZNetScene.instance.GetPrefab(zdo.GetPrefab()) : null;
            var ch = obj != null ? obj.GetComponent<Character>() : null;
            return ch != null ? ch.m_health : 0f;
        }

        static Vector3 Ring(int n)
        {
            // Eight places per ring, 45 degrees apart, each ring 1.5 wider: n = 9 gives 45 degrees
            // at radius 4.
            float a = (n % 8) * Mathf.PI / 4f;
            float r = 2.5f + (n / 8) * 1.5f;
            return new Vector3(Mathf.Cos(a) * r, 0f, Mathf.Sin(a) * r);
        }
    }
}
