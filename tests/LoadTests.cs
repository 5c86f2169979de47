/*
 * Checks that the plug-in loads: its log line appears, the engine reports no errors, config values
 * read their defaults, and every class carrying a HarmonyPatch attribute has at least one method
 * registered as a patch under the plug-in's Harmony id.
 */
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Obmevik.ExpandedPostgame.Tests
{
    public class LoadTests
    {
        [Fact]
        public void PluginLoadsBindsItsConfigAndAppliesEveryPatch()
        {
            var log = Host.Load();
            Assert.Contains("Expanded Postgame 1.0.0 loaded.", log);
            Assert.Empty(EngineHost.Errors);
            Assert.Equal(50f, Plugin.Setting<float>("Cycle", "Postgame time percentage"));
            Assert.Equal(1f, Plugin.Multiplier("Relic cost"));
            // Every patch class of the plug-in has its methods on a patched target.
            var applied = Harmony.GetAllPatchedMethods().Select(Harmony.GetPatchInfo)
                .SelectMany(info => info.Prefixes.Concat(info.Postfixes).Concat(info.Transpilers).Concat(info.Finalizers))
                .Where(patch => patch.owner == GameIntegration.Id).Select(patch => patch.PatchMethod.DeclaringType).ToHashSet();
            // Inherited attributes are not counted; only classes declaring HarmonyPatch themselves
            // must appear in the applied set.
            var classes = typeof(Plugin).Assembly.GetTypes().Where(t => t.GetCustomAttributes(typeof(HarmonyPatch), false).Length > 0);
            Assert.All(classes, t => Assert.Contains(t, applied));
        }
    }
}
