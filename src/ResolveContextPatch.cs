/*
 * Marks when ResolveReputationCalculator's Update or GetDisplayableReputationChange runs while the
 * mod is active, and during that window makes ReputationService.IsGameFinished report false. The
 * prefix saves the previous per-thread flag and the finalizer restores it even if the method
 * throws, so nested calls unwind correctly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Eremite.Services;

namespace Obmevik.ExpandedPostgame {
    [HarmonyPatch]
    static class ResolveContextPatch {
        [ThreadStatic] internal static bool InResolve;

        static IEnumerable<MethodBase> TargetMethods() {
            return AccessTools.GetDeclaredMethods(typeof(ResolveReputationCalculator))
                .Where(m => m.Name == "Update" || m.Name == "GetDisplayableReputationChange");
        }

        static void Prefix(out bool __state) {
            __state = InResolve;
            InResolve = GameIntegration.Active;
        }

        static void Finalizer(bool __state) {
            InResolve = __state;
        }
    }

    [HarmonyPatch(typeof(ReputationService), nameof(ReputationService.IsGameFinished))]
    static class ResolveAfterVictoryPatch {
        static void Postfix(ref bool __result) {
            if (ResolveContextPatch.InResolve && GameIntegration.Active) __result = false;
        }
    }
}
