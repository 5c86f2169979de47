/*
 * Lifts a native scaffolding edge limit of 20 for the lumberjack hut. The Prepare prefix saves the
 * previous limit in Harmony state and sets a per-thread limit from the hut's footprint. The
 * transpiler replaces each constant 20 in Continiue with EdgeLimit, and the finalizer restores the
 * saved value even when Prepare throws.
 */
using Eremite.Buildings;
using Eremite.Buildings.Scaffoldings;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Reflection.Emit;

namespace Obmevik.ExpandedPostgame
{
    [HarmonyPatch(typeof(ScaffoldingConstructionAnimator), nameof(ScaffoldingConstructionAnimator.Prepare))]
    internal static class LumberjackScaffoldingScope
    {
        [ThreadStatic] private static int limit;
        /// <summary>
        /// Outside Prepare, or on another thread, limit is 0, so the native 20 applies.
        /// </summary>
        internal static int EdgeLimit() => limit > 0 ? limit : 20;

        private static void Prefix(Building building, out int __state)
        {
            __state = limit;
            // For a 3 by 3 hut: 4 * 9 + 1 = 37; a 2 by 2 hut gives 17, which is raised to 20.
            limit = building.ModelName == LumberjackHut.Name
                ? Math.Max(20, 4 * building.BuildingModel.size.x * building.BuildingModel.size.y + 1) : 20;
        }
        private static void Finalizer(int __state) => limit = __state;
    }

    [HarmonyPatch(typeof(BuildingEdgesCalculator), nameof(BuildingEdgesCalculator.Continiue))]
    internal static class LumberjackScaffoldingPerimeter
    {
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            bool replaced = false;
            foreach (var instruction in instructions)
            {
                if (instruction.LoadsConstant(20))
                {
                    instruction.opcode = OpCodes.Call;
                    instruction.operand = AccessTools.Method(typeof(LumberjackScaffoldingScope), nameof(LumberjackScaffoldingScope.EdgeLimit));
                    replaced = true;
                }
                yield return instruction;
            }
            // Fails the patch if no constant 20 was found to replace.
            if (!replaced) throw new InvalidOperationException("Native scaffolding edge limit was not found.");
        }
    }
}
