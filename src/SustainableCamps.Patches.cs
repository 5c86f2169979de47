/*
 * Harmony patches take over gatherer-hut behaviour for huts that SustainableCamps.Is recognises,
 * driving them from SustainableCamps nodes, a selected resource and its recipe instead of world
 * resource deposits. Each prefix returns true for ordinary huts so the game's own method runs, and
 * false for sustainable huts after setting the result itself. Postfixes on SetUp and OnFinished
 * attach a decoration sync component and redraw the camp art. A transpiler and overlay prefixes
 * keep sustainable camps out of deposit panels, tooltips and world-range highlights.
 */
using Eremite;
using Eremite.Buildings;
using Eremite.Characters;
using Eremite.Map;
using Eremite.Model;
using Eremite.View.HUD;
using HarmonyLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Obmevik.ExpandedPostgame;

[HarmonyPatch(typeof(GathererHut), nameof(GathererHut.CreateProduction), new Type[] { typeof(Actor) })]
static class SustainableProductionRecipe
{
    // Builds the production state from the hut's selected resource and that resource's recipe
    // rather than from a nearby deposit; the index is the actor's slot in this hut.
    static bool Prefix(GathererHut __instance, Actor actor, ref CampProductionState __result)
    {
        if (!SustainableCamps.Is(__instance))
        {
            return true;
        }

        var resource = SustainableCamps.Selected(__instance);
        var recipe = SustainableCamps.Recipe(__instance, resource);
        __result = new()
        {
            index = __instance.GetIndexOf(actor),
            worker = actor.Id,
            recipe = recipe.Name,
            refGood = recipe.refGood.ToGood(),
            resourceModel = resource.Name
        };

        // Returning false skips the game's CreateProduction, so every field the caller reads must
        // already be set in __result.
        return false;
    }
}

[HarmonyPatch(typeof(GathererHut), nameof(GathererHut.CanStartProduction))]
static class SustainableResourcesAvailable
{
    static bool Prefix(GathererHut __instance, ref bool __result)
    {
        if (!SustainableCamps.Is(__instance))
        {
            return true;
        }

        // Production may start only while at least one node is listed; an empty node array blocks
        // it.
        __result = SustainableCamps.Nodes(__instance).Length > 0;
        return false;
    }
}

[HarmonyPatch(typeof(GathererHut), nameof(GathererHut.GetDepositModel))]
static class SustainableLakeOutput
{
    static bool Prefix(GathererHut __instance, CampProductionState production, ref ResourceDepositModel __result)
    {
        if (!SustainableCamps.Is(__instance))
        {
            return true;
        }

        // The deposit is recovered from the resource name that CreateProduction stored in
        // resourceModel, so both patches must agree on that name.
        __result = SustainableCamps.Deposit(SustainableCamps.Resource(production.resourceModel));
        return false;
    }
}

[HarmonyPatch(typeof(GathererHut), nameof(GathererHut.GetPossibleProducts))]
static class SustainableStorage
{
    static bool Prefix(GathererHut __instance, ref IEnumerable<string> __result)
    {
        if (!SustainableCamps.Is(__instance))
        {
            return true;
        }

        // Each node contributes its main good followed by its extra goods, and Distinct removes
        // repeats across nodes; for example, two nodes yielding X with extra Y give X, Y.
        __result = SustainableCamps.Nodes(__instance)
            .SelectMany(n => n.extraProduction.Select(g => g.Name).Prepend(n.GoodName))
            .Distinct();
        return false;
    }
}

[HarmonyPatch(typeof(GathererHut), nameof(GathererHut.SetUp))]
static class SustainableDecorations
{
    static void Postfix(GathererHut __instance)
    {
        if (!SustainableCamps.Is(__instance))
        {
            return;
        }

        // SetUp can run more than once on the same object, so the check keeps a second sync
        // component from being added.
        if (__instance.GetComponent<SustainableCampDecorationSync>() == null)
        {
            __instance.gameObject.AddComponent<SustainableCampDecorationSync>();
        }

        // Decorates immediately after setup so the camp art matches its current state.
        SustainableCampArt.Decorate(__instance);
    }
}

[HarmonyPatch(typeof(GathererHut), nameof(GathererHut.OnFinished))]
static class SustainableFinishedDecorations
{
    static void Postfix(GathererHut __instance)
    {
        if (SustainableCamps.Is(__instance))
        {
            // Redecorates once construction finishes, since the finished building may need
            // different art.
            SustainableCampArt.Decorate(__instance);
        }
    }
}

[HarmonyPatch(typeof(Eremite.Services.Monitors.GathererHutsMonitor), nameof(Eremite.Services.Monitors.GathererHutsMonitor.HasNoDeposits))]
static class SustainableNoDepositAlert
{
    static bool Prefix(GathererHut hut, ref bool __result)
    {
        if (!SustainableCamps.Is(hut))
        {
            return true;
        }

        // This is the inverse of the CanStartProduction check: the no-deposit alert fires exactly
        // when the node array is empty.
        __result = SustainableCamps.Nodes(hut).Length == 0;
        return false;
    }
}

[HarmonyPatch]
static class SustainableNoWorldRange
{
    // World-range overlays expect camps attached to world deposits; skip them for sustainable camps.
    static IEnumerable<MethodBase> TargetMethods()
    {
        yield return AccessTools.Method(typeof(GathererHutView), nameof(GathererHutView.RequestArea));
        yield return AccessTools.Method(typeof(GathererHutView), nameof(GathererHutView.RequestHighlight));
    }

    /// <summary>
    /// Returning false skips both view requests for sustainable huts; ordinary huts continue to the
    /// game's code.
    /// </summary>
    static bool Prefix(GathererHut hut) => !SustainableCamps.Is(hut);
}

[HarmonyPatch(typeof(GathererHutPlanOverlay), nameof(GathererHutPlanOverlay.Highlight))]
static class SustainableNoWorldHighlight
{
    /// <summary>
    /// Harmony fills ___hut from the overlay's private hut field.
    /// </summary>
    static bool Prefix(GathererHut ___hut) => !SustainableCamps.Is(___hut);
}

// Both source lookups dereference the dict by key; splice VisibleSources(list)
// in after the load so sustainable camps are dropped from the listed sources.
[HarmonyPatch]
static class SustainableCampSources
{
    static IEnumerable<MethodBase> TargetMethods()
    {
        yield return AccessTools.Method(typeof(Eremite.MapObjects.UI.DepositPanel), nameof(Eremite.MapObjects.UI.DepositPanel.SetUpHuts));
        yield return AccessTools.Method(typeof(Eremite.MapObjects.Tooltips.ResourceDepositTooltip), nameof(Eremite.MapObjects.Tooltips.ResourceDepositTooltip.CreateSourcesText));
    }

    /// <summary>
    /// Removes any hut model whose Name matches a sustainable kind and returns a new list, leaving
    /// the dictionary's own list unchanged.
    /// </summary>
    static List<GathererHutModel> VisibleSources(List<GathererHutModel> camps) => camps
        .Where(camp => !SustainableCamps.Kinds.Any(kind => kind.Name == camp.Name))
        .ToList();

    static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
    {
        var lookup = AccessTools.PropertyGetter(typeof(Dictionary<ResourceDepositModel, List<GathererHutModel>>), "Item");
        var filter = AccessTools.Method(typeof(SustainableCampSources), nameof(VisibleSources));

        foreach (var instruction in instructions)
        {
            yield return instruction;
            // Right after each dictionary indexer call, the inserted call consumes the list on the
            // stack and pushes the filtered list. The stack shape therefore stays the same for the
            // rest of the method.
            if (instruction.Calls(lookup))
            {
                yield return new CodeInstruction(System.Reflection.Emit.OpCodes.Call, filter);
            }
        }
    }
}

/// <summary>
/// Explicit values pin each member's integer, so reordering or inserting names does not shift the
/// numbers already in use.
/// </summary>
public enum CityOrder
{
    Outpost = 0,
    Calm = 1,
    Rites = 2,
    Housing = 3,
    Population = 4,
    FoodNeeds = 5,
    Standing4 = 6,
    Packs = 7,
    Sales = 8,
    Shopping = 9,
    FoodStock = 10,
    Hostility = 11,
    Services = 12,
    Clothing = 13,
    Resolve = 14,
    Standing6 = 15,
    Mysteries = 16
}

public enum RewardKind
{
    BlueprintChoice = 0,
    WildcardBlueprint = 1,
    EpicCornerstoneChoice = 2,
    LegendaryCornerstoneChoice = 3,
    StormforgedChoice = 4
}

public enum ShieldStage
{
    ForbiddenGlades = 0,
    Hearths = 1,
    TradeSupplies = 2,
    SettlementSupplies = 3
}
