/*
 * Builds a "Deep Mine" building at runtime as a copy of the base mine model, and appends it to the
 * game settings. The copy gets its own text, recipes and upgrade levels. Any mine-charge perk in
 * the levels is removed, and an option made only of charges becomes a perk that adds a new mining
 * automaton. Register fills the static fields in order: the automaton, then the driller perk that
 * Upgrade returns, then the model itself. The other helpers keep exactly one recipe of a mine
 * active and cycle the selection.
 */
using System.Collections.Generic;
using System.Linq;
using ATS_API.Localization;
using Eremite;
using Eremite.Buildings;
using Eremite.Characters;
using Eremite.Model;
using Eremite.Services;
using HarmonyLib;
using UnityEngine;

namespace Obmevik.ExpandedPostgame;

internal sealed class DeepMine : Serviceable
{
    internal const string Name = "obmevik.expandedpostgame_DeepMine";
    internal const string Original = "Mine";
    internal static MineModel Model;
    private static AutomatonBuildingPerkModel driller;

    internal static bool Is(Building building) => building != null && building.ModelName == Name;
    /// <summary>
    /// An actor counts when its assigned workplace is a Deep Mine building.
    /// </summary>
    internal static bool Is(Actor actor) => actor != null && actor.HasWorkplace() && Is(actor.GetWorkplace());
    private static LocaText Text(string key, string value) => LocalizationManager.ToLocaText(GameIntegration.Id, "DeepMine", key, value, SystemLanguage.English);

    internal static void Register()
    {
        // Registration is guarded so a second call adds no duplicate automaton or building.
        if (Model != null) return;
        var original = (MineModel)Settings.GetBuilding(Original);

        // Clones the first automaton that extracts resources and occupies a workplace; First
        // throws if there is none.
        var automaton = Object.Instantiate(Settings.Automatons.First(a =>
            a.behaviour == ActorTaskType.ExtractResources && a.occupiesWorkplace));
        automaton.name = Name + "_Automaton";
        automaton.displayName = Text("automatonName", "Mining Automaton");
        automaton.description = Text("automatonDesc", "Works continuously in the Deep Mine without breaks.");
        // Concat builds a new array, and the cache reset clears entries built from the old one.
        Settings.Automatons = Settings.Automatons.Concat(new[] { automaton }).ToArray();
        ResetCache("automatonsCache");

        // The driller must exist before the levels are built, because Upgrade hands it out for
        // charge-only options.
        driller = ScriptableObject.CreateInstance<AutomatonBuildingPerkModel>();
        driller.name = Name + "_Driller";
        driller.model = automaton;
        driller.amount = 1;
        driller.icon = automaton.icon;
        AccessTools.Field(typeof(BuildingPerkModel), "displayName")
            .SetValue(driller, Text("drillerName", "Automated Excavation"));
        AccessTools.Field(typeof(BuildingPerkModel), "description")
            .SetValue(driller, Text("drillerDesc", "Adds one Mining Automaton to a worker slot."));
        driller.formatDescription = false;

        Model = Object.Instantiate(original);
        Model.name = Name;
        Model.initiallyEssential = false;
        Model.canBePicked = false;
        Model.maxAmount = 0;
        Model.replaces = null;
        Model.dlc = default;
        Model.displayName = Text("displayName", "Deep Mine");
        AccessTools.Field(typeof(BuildingModel), "description")
            .SetValue(Model, Text("description", "Extracts renewable resources from deep underground. Choose which resource to mine; no deposit required."));
        // ToArray gives the copy its own array, so editing it leaves the original's recipe array
        // alone.
        Model.recipes = original.recipes.ToArray();
        // Each level keeps the original's required goods, and every option is passed through
        // Upgrade.
        Model.levels = original.levels.Select(l => new BuildingLevelModel
        {
            requiredGoods = l.requiredGoods,
            options = l.options.Select(Upgrade).ToArray(),
        }).ToArray();

        // The holder is inactive, so the prefab cloned under it stays inactive in the hierarchy
        // and is not live in the scene.
        var holder = new GameObject("Deep Mine Prefab");
        holder.transform.SetParent(Plugin.Instance.transform, false);
        holder.SetActive(false);
        Model.prefab = Object.Instantiate(original.prefab, holder.transform);
        // The cloned prefab still points at the base model until it is pointed at the new one
        // here.
        Model.prefab.model = Model;
        // A recoloring failure is logged and registration goes on. The icon stays the original's
        // if VioletIcon throws.
        try { DeepMineArt.Recolor(Model.prefab.gameObject); Model.icon = DeepMineArt.VioletIcon(original.icon); }
        catch (System.Exception exception) { Plugin.Instance.Log("Deep Mine recoloring: " + exception); }
        Settings.Buildings = Settings.Buildings.Concat(new[] { Model }).ToArray();
        ResetCache("buildingsCache");
        Plugin.Instance.Log("Registered Deep Mine with " + Model.recipes.Length + " resources and " + Model.levels.Length + " upgrade levels.");
    }

    /// <summary>
    /// Reads the named private cache object from Settings and nulls its inner "cache" field.
    /// </summary>
    private static void ResetCache(string name)
    {
        var cache = AccessTools.Field(typeof(Settings), name).GetValue(Settings);
        AccessTools.Field(cache.GetType(), "cache").SetValue(cache, null);
    }

    /// <summary>
    /// Recursively flattens composite perks and drops charge perks; a composite of a charge perk
    /// and X yields just X.
    /// </summary>
    private static IEnumerable<BuildingPerkModel> WithoutCharges(BuildingPerkModel perk)
    {
        if (perk is MineChargesBuildingPerkModel) yield break;
        if (perk is CompositeBuildingPerkModel composite)
            foreach (var nested in composite.nestedPerks.SelectMany(WithoutCharges)) yield return nested;
        else yield return perk;
    }

    /// <summary>
    /// A charge-only option becomes the driller, a plain perk passes through, and a composite is
    /// rebuilt as a DeepMineUpgrade. The rebuilt one holds the flattened perks, the same icon and
    /// the same display name.
    /// </summary>
    private static BuildingPerkModel Upgrade(BuildingPerkModel perk)
    {
        var nested = WithoutCharges(perk).ToArray();
        if (nested.Length == 0) return driller;
        if (perk is not CompositeBuildingPerkModel) return perk;
        var composite = ScriptableObject.CreateInstance<DeepMineUpgrade>();
        composite.name = Name + "_" + perk.Name;
        composite.Perks = nested;
        composite.icon = perk.icon;
        AccessTools.Field(typeof(BuildingPerkModel), "displayName")
            .SetValue(composite, AccessTools.Field(typeof(BuildingPerkModel), "displayName").GetValue(perk));
        return composite;
    }

    /// <summary>
    /// Falls back to the first recipe when none is active; First throws on an empty list.
    /// </summary>
    internal static RecipeState Selected(Mine mine) =>
        mine.state.recipes.FirstOrDefault(r => r.active) ?? mine.state.recipes.First();

    internal static void Normalize(Mine mine)
    {
        var selected = Selected(mine);
        foreach (var recipe in mine.state.recipes) recipe.active = recipe == selected;
    }

    internal static void Next(Mine mine)
    {
        var recipes = mine.state.recipes;
        // With fewer than two recipes there is nothing to cycle, and no sound plays.
        if (recipes.Count < 2) return;
        // Wraps around: with three recipes and index 2 selected, the next index is 0.
        int next = (recipes.IndexOf(Selected(mine)) + 1) % recipes.Count;
        for (int i = 0; i < recipes.Count; i++) recipes[i].active = i == next;
        OutpostWindow.PlayUpgradeButtonSound();
    }
}
