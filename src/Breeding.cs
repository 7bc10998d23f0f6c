using HarmonyLib;
using System.Collections.Generic;
using System.Reflection.Emit;
using UnityEngine;

namespace RaldaDor;

// Procreation refuses above a count of the creature's own prefab within
// range. SpawnSystem.GetNrOfInstances counts all of them, wild or tame.
// The call is redirected to a count of the tames instead, so wild ones
// nearby no longer block breeding
internal static class Breeding
{
    /// <summary>
    /// the stock call's five arguments plus the Procreation, pushed last by the transpiler
    /// </summary>
    private static int Instances(GameObject prefab, Vector3 center, float range, bool eventOnly, bool procreationOnly, Procreation self)
    {
        // the stock count unless the offspring is the parent's own prefab
        if (procreationOnly || eventOnly || prefab == null || self.m_offspring == null || self.m_offspring.name != prefab.name ||
            Utils.GetPrefabName(self.gameObject) != prefab.name)
        {
            return SpawnSystem.GetNrOfInstances(prefab, center, range, eventOnly, procreationOnly);
        }

        // Unity names spawned copies after their prefab with "(Clone)" added
        string ours = prefab.name + "(Clone)";
        int tames = 0;
        foreach (BaseAI ai in BaseAI.BaseAIInstances)
        {
            if (ai.gameObject.name != ours)
            {
                continue;
            }

            // a range of zero or less counts matching tames anywhere
            if (range > 0f && Vector3.Distance(center, ai.transform.position) > range)
            {
                continue;
            }

            Character instance = ai.GetComponent<Character>();
            if (instance != null && instance.IsTamed())
            {
                ++tames;
            }
        }

        // wild ones never count; the game then refuses only when there are too many tames nearby
        return tames;
    }

    // redirects the instance count to Instances, with the Procreation as
    // its last argument
    [HarmonyPatch(typeof(Procreation), "Procreate")]
    private static class Count
    {
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            var original = AccessTools.Method
            (
                typeof(SpawnSystem),
                "GetNrOfInstances",
                new System.Type[]
                {
                    typeof(GameObject),
                    typeof(Vector3),
                    typeof(float),
                    typeof(bool),
                    typeof(bool),
                }
            );
            var own = AccessTools.Method(typeof(Breeding), "Instances");
            int replaced = 0;

            // every call to the count is replaced, not only the first
            foreach (var code in instructions)
            {
                if (code.Calls(original))
                {
                    // the Procreation goes on the stack as the last argument;
                    // labels move to it so jumps into the call still arrive
                    // there
                    yield return new CodeInstruction(OpCodes.Ldarg_0).WithLabels(code.labels);
                    code.labels.Clear();
                    // the exception blocks stay on the replacing call
                    yield return new CodeInstruction(OpCodes.Call, own) { blocks = code.blocks };
                    ++replaced;
                    continue;
                }

                yield return code;
            }

            // with nothing replaced the game's own count stays in use
            if (replaced == 0)
            {
                Log.Warning("Breeding count could not be set up; wild creatures nearby count as in the game.");
            }
        }
    }
}
