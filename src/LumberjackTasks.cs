/*
 * Replaces woodcutting for workers of the Lumberjack Hut. A Harmony postfix on both CutTrees
 * GetTasks methods swaps in a go-to-workplace task and CutTreeInsideHut. That task starts
 * production on the camp's selected tree, hides the worker until production finishes, and then
 * hands over the output. The non-batch variant also returns the goods to store. Prefixes redirect
 * production creation, resource availability and recipe choice for the hut, hide its world range,
 * and keep its recipes active. Setup and finish postfixes decorate the camp.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Eremite.Buildings;
using HarmonyLib;
using Eremite.Characters;
using Eremite.Characters.Behaviours;
using Eremite.Model;
using UnityEngine;

namespace Obmevik.ExpandedPostgame;

internal sealed class GoIntoLumberjackHut : GoToWorkplace
{
    private Camp camp;
    public override ActorTaskType Type { get { return (ActorTaskType)401; } }

    protected override void OnSetUp()
    {
        base.OnSetUp();
        // camp is null when there is no workplace or the workplace is not a Camp, and OnCancel
        // then does nothing extra.
        camp = actor.HasWorkplace() ? GetWorkplace() as Camp : null;
    }

    protected override void OnCancel()
    {
        base.OnCancel();
        if (camp == null) return;
        // Finds the production slot this task's Id is working and breaks it only while the camp
        // still holds it.
        var job = camp.state.production.FirstOrDefault(j => j != null && j.worker == Id);
        if (job != null && camp.HasProudction(job)) camp.ProductionBreaked(job);
    }
}

internal sealed class CutTreeInsideHut : ActorTask
{
    private Camp camp;
    private CampProductionState production;
    public override ActorTaskType Type { get { return (ActorTaskType)402; } }

    protected override void OnInitFields()
    {
        camp = (Camp)GetWorkplace();
        // The slot is looked up by this task's Id, and OnStart and OnComplete both depend on it.
        production = camp.GetProductionFor(Id);
    }

    protected override void OnStart()
    {
        // Production starts on the tree chosen for this camp, not on a found world resource, and
        // the worker is hidden while cutting.
        camp.StartProduction(production, LumberjackHut.SelectedTree(camp));
        HideActor();
    }

    /// <summary>
    /// On restore production is already running, so only the hiding is redone.
    /// </summary>
    protected override void OnRestore() { HideActor(); }

    protected override void OnUpdate()
    {
        // Completion is polled every update.
        if (production.IsFinished) SetAsCompleted();
    }

    protected override void OnComplete()
    {
        // The carried amount is mainProduct scaled by multiplier. It is set before the camp is
        // told gathering completed and before the harvest is recorded.
        SetCarriedGood(production.mainProduct * production.multiplier);
        camp.GatheringCompleted(production);
        LumberjackHut.Harvested(camp, production);
    }

    protected override void OnCancel()
    {
        // The null check covers a cancel that arrives before the fields were initialized.
        if (production != null && camp.HasProudction(production)) camp.ProductionBreaked(production);
    }

    /// <summary>
    /// Reverses the HideActor done in OnStart or OnRestore.
    /// </summary>
    protected override void OnEnd() { ShowActor(); }
    public override string GetDescription() { return "Cut Tree"; }
    public override Sprite GetIcon() { return Config.productionIcon; }
    public override Good GetGoodToShow() { return production?.mainProduct ?? Good.None; }
    public override float GetProgress() { return production?.progress ?? 0f; }
}

[HarmonyPatch]
internal static class LumberjackTasks
{
    static IEnumerable<MethodBase> TargetMethods()
    {
        yield return AccessTools.Method(typeof(CutTrees), "GetTasks");
        yield return AccessTools.Method(typeof(CutTreesInBatches), "GetTasks");
    }

    /// <summary>
    /// Caches one task array per behaviour instance. The table does not keep the instance alive, so
    /// the entry goes away with it.
    /// </summary>
    private static readonly ConditionalWeakTable<CutTrees, ActorTask[]> tasks = new();
    static void Postfix(CutTrees __instance, Actor ___actor, ref ActorTask[] __result)
    {
        if (!LumberjackHut.Is(___actor)) return;
        // The batch variant leaves out ReturnToStore.
        __result = tasks.GetValue(__instance, t => t is CutTreesInBatches
            ? new ActorTask[] { new GoIntoLumberjackHut(), new CutTreeInsideHut() }
            : new ActorTask[] { new GoIntoLumberjackHut(), new CutTreeInsideHut(), new ReturnToStore() });
    }
}

[HarmonyPatch(typeof(CutTrees), "CreateProduction")]
internal static class LumberjackCreateProduction
{
    static bool Prefix(Camp ___camp, Actor ___actor, ref CampProductionState ___production)
    {
        if (!LumberjackHut.Is(___camp)) return true;
        // Skips the original method and uses the camp's Field as the resource instead of a located
        // tree.
        ___production = ___camp.CreateNewProduction(___actor);
        ___production.resource = ___camp.Field;
        return false;
    }
}

[HarmonyPatch(typeof(CampResourceFinder), "AnyResourceAvailable")]
internal static class LumberjackResources
{
    static bool Prefix(Camp ___camp, ref bool __result)
    {
        if (!LumberjackHut.Is(___camp)) return true;
        // For the hut, availability depends only on whether the current biome has matching trees.
        __result = LumberjackHut.Trees().Length > 0;
        return false;
    }
}

[HarmonyPatch(typeof(CampResourceFinder), "GetRandomPossibleRecipe")]
internal static class LumberjackRecipe
{
    static bool Prefix(Camp ___camp, ref CampRecipeModel __result)
    {
        if (!LumberjackHut.Is(___camp)) return true;
        // Always takes the first recipe in the camp state instead of a random one, so at least one
        // recipe must exist.
        __result = ___camp.GetRecipeModel(___camp.state.recipes.First());
        return false;
    }
}

[HarmonyPatch(typeof(Camp), "OnFinished")]
internal static class LumberjackFinishedDecorations
{
    static void Postfix(Camp __instance)
    {
        if (LumberjackHut.Is(__instance)) LumberjackArt.Decorate(__instance);
    }
}

[HarmonyPatch(typeof(Camp), "SetUp")]
internal static class LumberjackDecorations
{
    static void Postfix(Camp __instance)
    {
        if (LumberjackHut.Is(__instance))
        {
            // Every recipe is forced active on setup, and LumberjackAlwaysCuts keeps it that way.
            foreach (var recipe in __instance.state.recipes) recipe.active = true;
            // The guard keeps repeated SetUp calls from adding duplicate sync components.
            if (__instance.GetComponent<LumberjackDecorationSync>() == null) __instance.gameObject.AddComponent<LumberjackDecorationSync>();
            LumberjackArt.Decorate(__instance);
        }
    }
}

[HarmonyPatch(typeof(CampView), "ShowArea")]
internal static class LumberjackNoWorldRange
{
    /// <summary>
    /// Returning false skips ShowArea, but only for the hut.
    /// </summary>
    static bool Prefix(Camp camp) { return !LumberjackHut.Is(camp); }
}

[HarmonyPatch(typeof(Camp), "SwitchProductionOf")]
internal static class LumberjackAlwaysCuts
{
    static bool Prefix(Camp __instance, RecipeState recipe)
    {
        if (!LumberjackHut.Is(__instance)) return true;
        // Any switch request leaves the recipe active and skips the original, so hut recipes
        // cannot be turned off.
        recipe.active = true;
        return false;
    }
}
