/*
 * Adds a copy of the "Woodcutters Camp" building with its own name, localized text, recolored
 * prefab and icon, appends it to the settings building list, and clears a building lookup cache.
 * Trees() lists the current biome's natural resources whose good matches one of the hut's recipes,
 * rebuilding the list only when the biome changes. Each camp's chosen tree is stored by camp Id in
 * GameIntegration.State, read by SelectedTree and cycled by NextTree. Harvested reports each
 * finished cut to that state and announces felled trees through TreeFelled.
 */
using System;
using System.Linq;
using ATS_API.Localization;
using Eremite.Buildings;
using Eremite.Model;
using Eremite.Services;
using HarmonyLib;
using UnityEngine;

namespace Obmevik.ExpandedPostgame;

internal sealed class LumberjackHut : Serviceable
{
    internal const string Name = "obmevik.expandedpostgame_LumberjackHutGrove";
    internal const string Original = "Woodcutters Camp";
    internal static CampModel Model;
    private static object cachedBiome;
    private static NaturalResourceModel[] cachedTrees;

    internal static bool IsName(string name) { return name == Name; }
    internal static bool Is(Building b) { return b != null && IsName(b.ModelName); }
    internal static bool Is(Eremite.Characters.Actor a) { return a != null && a.HasWorkplace() && Is(a.GetWorkplace()); }

    internal static void Register()
    {
        // A second call returns here, so the model is never appended twice.
        if (Model != null) return;

        var source = (CampModel)Settings.GetBuilding(Original);
        Model = UnityEngine.Object.Instantiate(source);
        Model.name = Name;
        Model.initiallyEssential = false; Model.canBePicked = false; Model.maxAmount = 0;
        Model.replaces = null; Model.dlc = default;
        Model.displayName = LocalizationManager.ToLocaText(GameIntegration.Id, "LumberjackHut", "displayName", "Lumberjack Hut", SystemLanguage.English);
        AccessTools.Field(typeof(BuildingModel), "description").SetValue(Model, LocalizationManager.ToLocaText(GameIntegration.Id, "LumberjackHut", "description", "Cuts renewable trees inside the hut. Produces wood and the local trees' bonus resources. Benefits from Woodcutters' Camp bonuses.", SystemLanguage.English));

        // The root is inactive, so the cloned prefab parented under it stays inactive in the
        // hierarchy.
        var root = new GameObject("Lumberjack Hut Prefab");
        root.transform.SetParent(Plugin.Instance.transform, false);
        root.SetActive(false);
        Model.prefab = UnityEngine.Object.Instantiate(source.prefab, root.transform);
        // Points the cloned prefab at the new model rather than the source camp's model.
        Model.prefab.model = Model;
        // If recoloring throws, the error is logged and registration continues with the uncolored
        // prefab.
        try { LumberjackArt.Recolor(Model.prefab.gameObject); } catch (Exception ex) { Plugin.Instance.Log("Lumberjack Hut recoloring failed: " + ex); }
        Model.icon = LumberjackArt.CyanIcon(source.icon);
        LumberjackGrove.Configure(Model, source);

        Settings.Buildings = Settings.Buildings.Concat(new BuildingModel[] { Model }).ToArray();
        // Sets the private cache held by buildingsCache to null after the list grows, so the stale
        // lookup is discarded.
        var cache = AccessTools.Field(typeof(Settings), "buildingsCache").GetValue(Settings);
        AccessTools.Field(cache.GetType(), "cache").SetValue(cache, null);

        Plugin.Instance.Log("Registered Lumberjack Hut with native woodcutting recipes, profession, and upgrades.");
    }

    internal static NaturalResourceModel[] Trees()
    {
        // This is a reference comparison, so the list is rebuilt only when a different Biome
        // object is current.
        if (cachedBiome != (object)Biome)
        {
            cachedBiome = Biome;
            // Distinct drops resources listed by several rules, and the filter keeps only those
            // whose good is some recipe's RefGood.
            cachedTrees = Biome.mapResources.resourcesRules.Select(r => r.resource).Distinct().Where(r => r != null &&
                Model.recipes.Any(recipe => recipe.RefGood == r.RefGoodName)).ToArray();
        }
        return cachedTrees;
    }

    internal static NaturalResourceModel SelectedTree(Camp camp)
    {
        var trees = Trees();
        // If the stored name is not in the current list, the first tree is used; an empty list
        // gives null.
        if (GameIntegration.State != null && GameIntegration.State.LumberjackTreeChoices.TryGetValue(camp.Id, out var name))
            return trees.FirstOrDefault(t => t.Name == name) ?? trees.FirstOrDefault();
        return trees.FirstOrDefault();
    }

    internal static void NextTree(Camp camp)
    {
        var trees = Trees();
        // With fewer than two trees there is nothing to cycle.
        if (trees.Length < 2 || GameIntegration.State == null) return;
        // Example with 3 trees and index 2 selected: (2 + 1) % 3 = 0, which wraps to the first
        // tree. A null selection gives IndexOf -1, which also yields index 0.
        var next = trees[(Array.IndexOf(trees, SelectedTree(camp)) + 1) % trees.Length];
        GameIntegration.State.LumberjackTreeChoices[camp.Id] = next.Name;
        LumberjackArt.Decorate(camp);
        OutpostWindow.PlayUpgradeButtonSound();
    }

    internal static readonly UniRx.Subject<UniRx.Unit> TreeFelled = new();

    internal static void Harvested(Camp camp, CampProductionState production)
    {
        var tree = Settings.GetNaturalResource(production.resourceModel);
        var state = GameIntegration.State;
        if (state == null) return;
        // The removal counter and the TreeFelled event fire only when RecordLumberjackHarvest,
        // given the tree's charges, returns true.
        if (state.RecordLumberjackHarvest(camp.Id, tree.Name, tree.charges))
        {
            StateService.Stats.resourcesRemoved++;
            TreeFelled.OnNext(UniRx.Unit.Default);
        }
    }
}
