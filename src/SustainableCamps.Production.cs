/*
 * Makes sustainable huts inherit production, storage and perk modifiers from their linked source
 * buildings. For a hut and a recipe, SustainableBonusSource.For picks the source whose recipes
 * make the same good. The GetResult prefix stores that source in a thread-static slot, and the
 * finalizer restores it. While the slot is set, the bonus postfixes add the source's flat and
 * extra bonuses. Speed is computed with the source's model instead of the hut's. Storage adds the
 * largest source bonus. Building and workplace perks are merged at lookup and pushed to existing
 * huts and workers when a source gains or loses one.
 */
namespace Obmevik.ExpandedPostgame;

using System;
using System.Linq;
using HarmonyLib;
using Eremite.Buildings;
using Eremite.Characters.Villagers;
using Eremite.Model;
using Eremite.Model.Effects;
using Eremite.Model.State;
using Eremite.Services;

/// <summary>
/// Picks the linked source building whose bonuses a sustainable hut inherits for a given recipe.
/// </summary>
internal static class SustainableBonusSource
{
    /// <summary>
    /// Each thread has its own value. It is non-null only inside a patched GetResult call for a
    /// building that has sources.
    /// </summary>
    [ThreadStatic] internal static string Current;

    internal static string For(string name, RecipeModel recipe)
    {
        var names = SustainableCamps.Sources(name).ToArray();
        if (names.Length == 0) return null;
        // With sources [A, B], where only B has a recipe for the recipe's good, the result is B.
        // When none match, the result is the first source, A.
        return names.FirstOrDefault(n => GameIntegration.Models.GetBuilding(n) is GathererHutModel g ?
            g.recipes.Any(r => r.GetProducedGood() == recipe?.GetProducedGood()) :
            GameIntegration.Models.GetBuilding(n) is FishingHutModel f && f.recipes.Any(r => r.GetProducedGood() == recipe?.GetProducedGood())) ?? names[0];
    }
}

// GetResult sets the bonus source for the duration of the call, so other buildings stay unchanged.
[HarmonyPatch(typeof(ProductionCalculator), nameof(ProductionCalculator.GetResult), new[] { typeof(Building), typeof(Good), typeof(RecipeModel), typeof(bool) })]
internal static class SustainableYieldContext
{
    // Signature: GetResult(Building building, Good good, RecipeModel recipe, bool includeExtraBonus).
    static void Prefix(Building building, RecipeModel recipe, out string __state)
    {
        // The outer value is saved, so a nested GetResult call restores it instead of clearing it.
        __state = SustainableBonusSource.Current;
        // The context is active only while computing this building's result.
        SustainableBonusSource.Current = SustainableBonusSource.For(building.ModelName, recipe);
    }

    // A finalizer runs even when GetResult throws, so the context cannot outlive the call.
    static void Finalizer(string __state) => SustainableBonusSource.Current = __state;
}

[HarmonyPatch(typeof(ProductionCalculator), nameof(ProductionCalculator.GetBuildingProductionBonus))]
internal static class SustainableYieldBonus
{
    // Signature: float GetBuildingProductionBonus(string building).
    static void Postfix(ProductionCalculator __instance, string building, ref float __result)
    {
        // The nested call passes through this postfix again with the source's name. It adds
        // nothing more as long as that source has no sources of its own.
        if (SustainableCamps.Sources(building).Any() && SustainableBonusSource.Current != null)
            __result += __instance.GetBuildingProductionBonus(SustainableBonusSource.Current);
    }
}

[HarmonyPatch(typeof(ProductionCalculator), nameof(ProductionCalculator.GetBuildingExtraProductionBonus))]
internal static class SustainableExtraBonus
{
    static void Postfix(Building building, bool isExtra, ref float __result)
    {
        // This applies only to the extra-production query, and only to sustainable buildings while
        // a source is active.
        if (isExtra && SustainableCamps.Is(building) && SustainableBonusSource.Current != null &&
            GameIntegration.G.StateService.Effects.buildingPercentageExtraProductionBonus.TryGetValue(SustainableBonusSource.Current, out var bonus))
            __result += bonus;
    }
}

[HarmonyPatch(typeof(EffectsService), nameof(EffectsService.GetBuildingRawProductionRate))]
internal static class SustainableSpeedBonus
{
    static void Prefix(ref BuildingModel buildingModel, RecipeModel recipe)
    {
        // For returns null for buildings without sources, which keeps their own model. Otherwise
        // the rate is looked up as if the source building ran this recipe.
        var source = SustainableBonusSource.For(buildingModel.Name, recipe);
        if (source != null) buildingModel = GameIntegration.Models.GetBuilding(source);
    }
}

[HarmonyPatch(typeof(EffectsService), nameof(EffectsService.GetBuildingStorageCapacity))]
internal static class SustainableCapacityBonus
{
    // Signature: int GetBuildingStorageCapacity(string building). Adds the largest storage bonus among the linked sources.
    static void Postfix(string building, ref int __result)
    {
        var effects = GameIntegration.G.StateService.Effects;
        // This takes the largest bonus, not the sum: bonuses of 2 and 5 add 5. DefaultIfEmpty
        // makes the addition 0 for huts without sources.
        __result += SustainableCamps.Sources(building)
            .Select(n => effects.buildingRawStorageBonus.TryGetValue(n, out var r) ? r : 0)
            .DefaultIfEmpty(0).Max();
    }
}

[HarmonyPatch(typeof(EffectsService), nameof(EffectsService.GrantBuildingStorageCapacity))]
internal static class SustainableRefreshStorage
{
    static void Postfix(string building)
    {
        // Capacity is read through the patched getter above, so huts linked to the source whose
        // grant changed must recalculate.
        foreach (var instance in GameIntegration.G.BuildingsService.GathererHuts.Values.Where(c => SustainableCamps.Sources(c.ModelName).Contains(building)))
            GameIntegration.Call(instance.ProductionStorage, "RecalculateCapacity");
    }
}

[HarmonyPatch(typeof(EffectsService), nameof(EffectsService.GetPerksFor))]
internal static class SustainableBuildingPerks
{
    static void Postfix(EffectsService __instance, BuildingModel building, ref System.Collections.Generic.List<string> __result)
    {
        if (!SustainableCamps.Sources(building.Name).Any()) return;
        // Distinct drops a perk that the hut and a source both carry. A null result from either
        // side is treated as empty.
        __result = (__result ?? new()).Concat(SustainableCamps.Sources(building.Name).SelectMany(n =>
            __instance.GetPerksFor(GameIntegration.Models.GetBuilding(n)) ?? new())).Distinct().ToList();
    }
}

[HarmonyPatch]
internal static class SustainableLiveBuildingPerks
{
    // GetPerksFor covers future huts; these coverage-change methods resync already finished huts.
    static System.Collections.Generic.IEnumerable<System.Reflection.MethodBase> TargetMethods()
    {
        yield return AccessTools.Method(typeof(BuildingPerkEffectModel), "OnApply");
        yield return AccessTools.Method(typeof(BuildingPerkEffectModel), "OnRemove");
    }

    static void Postfix(BuildingPerkEffectModel __instance, System.Reflection.MethodBase __originalMethod)
    {
        if (!SustainableCamps.Kinds.Any(k => k.Sources.Contains(__instance.building.Name))) return;
        // Only finished huts are updated here; huts finished later get the perk through the
        // GetPerksFor postfix.
        foreach (var child in GameIntegration.G.BuildingsService.GathererHuts.Values.Where(c => SustainableCamps.Sources(c.ModelName).Contains(__instance.building.Name) && c.IsFinished()).ToArray())
        {
            // One postfix serves both targets, so the original method's name decides between apply
            // and remove.
            if (__originalMethod.Name == "OnApply") __instance.perk.Apply(child);
            else __instance.perk.Remove(child);
        }
    }
}

// Workers of a sustainable hut also receive the workplace perks of its linked sources.
[HarmonyPatch(typeof(WorkplacesService), nameof(WorkplacesService.GetPerksFor), new[] { typeof(string) })]
internal static class SustainableWorkplacePerks
{
    static void Postfix(WorkplacesService __instance, string building, ref System.Collections.Generic.List<string> __result)
    {
        // Each source's perks are added without duplicates to the hut's own perks.
        if (SustainableCamps.Sources(building).Any()) __result = __result.Concat(SustainableCamps.Sources(building).SelectMany(__instance.GetPerksFor)).Distinct().ToList();
    }
}

// Adding or removing a workplace perk on a source building updates the workers of linked sustainable huts.
[HarmonyPatch]
internal static class SustainableLiveWorkplacePerks
{
    static System.Collections.Generic.IEnumerable<System.Reflection.MethodBase> TargetMethods()
    {
        yield return AccessTools.Method(typeof(WorkplacesService), nameof(WorkplacesService.AddPerk), new[] { typeof(BuildingModel), typeof(VillagerPerkModel) });
        yield return AccessTools.Method(typeof(WorkplacesService), nameof(WorkplacesService.RemovePerk), new[] { typeof(BuildingModel), typeof(VillagerPerkModel) });
    }

    static void Postfix(WorkplacesService __instance, BuildingModel building, VillagerPerkModel perk, System.Reflection.MethodBase __originalMethod)
    {
        if (!SustainableCamps.Kinds.Any(k => k.Sources.Contains(building.Name))) return;
        // Only villagers for which SustainableCamps.Is holds, and whose workplace links to the
        // changed source, receive the perk. The matching apply or remove method is chosen from the
        // patched method's name.
        foreach (var v in GameIntegration.G.VillagersService.Villagers.Values.Where(v => SustainableCamps.Is(v) && SustainableCamps.Sources(v.GetWorkplace().ModelName).Contains(building.Name)).ToArray())
            GameIntegration.Call(__instance, __originalMethod.Name == "AddPerk" ? "ApplyVillagerPerk" : "RemoveVillagerPerk", v, perk);
    }
}
