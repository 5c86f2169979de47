/*
 * Reroutes the workers of sustainable camps. Their gathering behaviour gets a three-step task
 * list: go to the camp, gather hidden inside it against the selected node, then return to the
 * store. A prefix creates their production on the hut's own field and skips the original
 * production setup. The harvest then goes through SustainableCamps.Harvested.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using Eremite;
using Eremite.Buildings;
using Eremite.Characters;
using Eremite.Characters.Behaviours;
using Eremite.Model;
using HarmonyLib;
using UnityEngine;

namespace Obmevik.ExpandedPostgame
{
    internal sealed class EnterSustainableCamp : GoToWorkplace
    {
        private GathererHut hut;
        public override ActorTaskType Type => (ActorTaskType)1301;
        protected override void OnSetUp()
        {
            base.OnSetUp();
            // Remembered only if the workplace is a GathererHut, so OnCancel does nothing for
            // other workplaces.
            hut = actor.HasWorkplace() ? GetWorkplace() as GathererHut : null;
        }
        protected override void OnCancel()
        {
            base.OnCancel();
            if (hut == null) return;
            // Finds the production that belongs to this worker by its Id and breaks it, so a
            // cancelled walk does not leave a job reserved.
            CampProductionState production = hut.state.production.FirstOrDefault(job => job != null && job.worker == Id);
            if (production != null && hut.HasProduction(production))
            {
                hut.ProductionBreaked(production);
            }
        }
    }
    /// <summary>
    /// Runs the camp's production with the actor hidden, finishes when the production reports
    /// IsFinished, and then hands the output to the actor to carry.
    /// </summary>
    internal sealed class GatherInsideCamp : ActorTask
    {
        private GathererHut hut;
        private CampProductionState production;
        public override ActorTaskType Type => (ActorTaskType)1302;
        protected override void OnInitFields()
        {
            hut = (GathererHut)GetWorkplace();
            production = hut.GetProductionFor(Id);
        }
        protected override void OnStart()
        {
            // The node name stored on the production is resolved and turned into a deposit model,
            // because StartProduction takes one.
            hut.StartProduction(production, SustainableCamps.Deposit(SustainableCamps.Resource(production.resourceModel)));
            HideActor();
        }
        protected override void OnRestore()
        {
            // Restoring skips OnStart, so the actor is hidden again here.
            HideActor();
        }
        protected override void OnUpdate()
        {
            if (production.IsFinished)
            {
                SetAsCompleted();
            }
        }
        protected override void OnComplete()
        {
            // The carried amount is the main product scaled by the production multiplier.
            SetCarriedGood(production.mainProduct * production.multiplier);
            hut.GatheringCompleted(production);
            SustainableCamps.Harvested(hut, production);
        }
        protected override void OnCancel()
        {
            if (production != null && hut.HasProduction(production))
            {
                hut.ProductionBreaked(production);
            }
        }
        protected override void OnEnd()
        {
            ShowActor();
        }
        public override string GetDescription()
        {
            return "Gather resources";
        }
        public override Sprite GetIcon()
        {
            return Config.productionIcon;
        }
        public override Good GetGoodToShow()
        {
            return production?.mainProduct ?? Good.None;
        }
        public override float GetProgress()
        {
            return production?.progress ?? 0f;
        }
    }
    [HarmonyPatch(typeof(GatherDeposits), "GetTasks")]
    internal static class SustainableTasks
    {
        /// <summary>
        /// Keeps one task array per behaviour instance without keeping that instance alive, so the
        /// same task objects come back on every call.
        /// </summary>
        private static readonly ConditionalWeakTable<GatherDeposits, ActorTask[]> tasks = new ConditionalWeakTable<GatherDeposits, ActorTask[]>();
        private static void Postfix(GatherDeposits __instance, Actor ___actor, ref ActorTask[] __result)
        {
            if (SustainableCamps.Is(___actor))
            {
                __result = tasks.GetValue(__instance, _ => new ActorTask[] { new EnterSustainableCamp(), new GatherInsideCamp(), new ReturnToStore() });
            }
        }
    }
    [HarmonyPatch(typeof(GatherDeposits), "CreateProduction")]
    internal static class SustainableCreateProduction
    {
        /// <summary>
        /// Returning false skips the original method for sustainable camps; any other hut runs it
        /// unchanged.
        /// </summary>
        private static bool Prefix(GathererHut ___hut, Actor ___actor, ref CampProductionState ___production)
        {
            if (!SustainableCamps.Is(___hut)) return true;
            ___production = ___hut.CreateNewProduction(___actor);
            ___production.resource = ___hut.Field;
            return false;
        }
    }
}
