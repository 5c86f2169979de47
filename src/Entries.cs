using System;
using System.Collections.Generic;
using System.Linq;
using Eremite;
using Eremite.Model;
using Eremite.Model.Orders;
using Eremite.Services;
using HarmonyLib;
using UniRx;
using UnityEngine;

namespace Obmevik.ExpandedPostgame
{
    /// <summary>
    /// Static holder for the postgame orders of the current city. Views[i] is the browser copy of
    /// State.Orders[i], and Pick, Complete and Sync all rely on that shared index.
    /// </summary>
    internal sealed class PostgameOrders : Serviceable
    {
        /// <summary>
        /// Holds one view per order record, in the same order. Owns matches by reference, so only
        /// these exact objects are routed away from the Vanilla service.
        /// </summary>
        internal static readonly List<OrderState> Views = new List<OrderState>();
        private static CityOrdersState bound;
        private static IDisposable salesSubscription;
        private static double updateDelta;
        /// <summary>
        /// Bumped whenever the set or content of the views changes, so readers can compare it to
        /// their last seen value.
        /// </summary>
        internal static int Revision;

        internal static CityOrdersState State => GameIntegration.State.CityOrders;
        /// <summary>
        /// One year is the sum of the three season durations. For example, 300 + 200 + 100 makes a
        /// 600-second year.
        /// </summary>
        internal static double YearLength => GameIntegration.G.CalendarService.GetDuration(Season.Drizzle) + GameIntegration.G.CalendarService.GetDuration(Season.Clearance) + GameIntegration.G.CalendarService.GetDuration(Season.Storm);

        internal static void Bind()
        {
            // Reset both the live state reference and the cached
            // browser views so the next city cannot inherit slots
            // from the city that was left behind.
            salesSubscription?.Dispose();
            salesSubscription = null;
            bound = null;
            Views.Clear();
            updateDelta = 0;
            Revision++;
            // Only trades made after the order was accepted count.
            salesSubscription = GameIntegration.G.TradeService.OnWaresSold.Subscribe(value =>
            {
                // Sales accrue only while the postgame is active and only for positive values.
                // Sales orders then compare this total against their own Baseline.
                if (GameIntegration.Active && value > 0) State.Sales += value;
            });
        }

        internal static void Spend(int amount)
        {
            // This is deliberately called by mod relic/blueprint
            // shops, not the vanilla standard shop: buying goods from
            // the market is trade, not order spending.
            if (GameIntegration.Active && amount > 0) State.Shopping += amount;
        }

        internal static void Tick(float delta)
        {
            // Loading reconstructs the whole runtime graph. If the
            // order state hasn't entered yet, create and bind it before
            // the normal update; later loads present a different state
            // object, causing a visible rebind.
            if (!ReferenceEquals(bound, State))
            {
                bound = State;
                // An empty order list with no elapsed seconds but elapsed game years means this
                // state was never filled. With 2 years and a 600-second year, Seconds becomes
                // 1200, which is already past every unlock point.
                if (State.Orders.Count == 0 && State.Seconds == 0 && GameIntegration.State.ElapsedYears > 0)
                {
                    // Load a save made before this state graph existed.
                    State.Years = GameIntegration.State.ElapsedYears;
                    State.Seconds = State.Years * YearLength;
                }
                // Initialize does nothing once orders exist, so a loaded city keeps its saved
                // choices.
                State.Initialize(GameIntegration.G.StateService.Conditions.seed);
                Views.Clear();
                // Each slot gets its own negative id, -210000 down to -210004. It starts with one
                // placeholder objective, and Sync resizes the array to match the model.
                for (var i = 0; i < State.Orders.Count; i++) Views.Add(new OrderState { id = -210000 - i, tierModel = Settings.ordersTiers.First().Name, objectives = new[] { new ObjectiveState() }, picks = new List<OrderPickState>() });
                Sync();
                Revision++;
                RefreshHud();
            }
            // The unlocked count is taken before advancing so any unlock during this step can be
            // detected.
            var before = State.Orders.Count(o => o.Unlocked);
            // If the user enters an old postgame after being away, the
            // first observation can unlock several orders. Apply each
            // reward once and replace the browser list once.
            State.Advance(Math.Max(0, delta), YearLength);
            if (State.Orders.Count(o => o.Unlocked) != before)
            {
                Sync();
                Revision++;
                Notify();
                SoundsManager.PlaySoundEffect(Sounds.OrderStarted);
            }
            // Time is summed across frames and handed to Observe in one piece. Frames of 0.1 s
            // give one observation of about 0.3 s, so hold timers still count every second.
            updateDelta += Math.Max(0, delta);
            if (updateDelta < .25) return;
            Observe(updateDelta);
            updateDelta = 0;
            // Recomputing the browser models on a quarter-second
            // rhythm avoids temporary objective arrays every frame
            // while keeping the displayed progress current.
            Sync();
        }
        internal static bool HasNewOrders => GameIntegration.Active && State.Orders.Any(o => o.Unlocked && !o.Seen);
        internal static void Notify()
        {
            // Orders can be accepted while the Citadel logbook is
            // already open. Its visual buttons are Vanilla singleton
            // MonoBehaviours that subscribe only to Vanilla services,
            // so call their existing UpdateView methods after our
            // service has changed.
            foreach (var button in UnityEngine.Object.FindObjectsOfType<Eremite.View.HUD.OrdersPopupButton>()) GameIntegration.Call(button, "UpdateView");
        }
        internal static void RefreshHud()
        {
            // The regular orders panel refreshes itself after its
            // normal service events. These order objectives are
            // observed here, so its existing UpdateSlots method must
            // be called after Sync changes the displayed progress or
            // tracked set.
            foreach (var hud in UnityEngine.Object.FindObjectsOfType<Eremite.View.HUD.Orders.OrdersHUD>()) GameIntegration.Call(hud, "UpdateSlots");
        }

        /// <summary>
        /// Null and any order not in Views fall through to the Vanilla service.
        /// </summary>
        internal static bool Owns(OrderState order) => order != null && Views.Contains(order);
        internal static void Pick(OrderState order, OrderPickState pick)
        {
            // Each displayed pick carries the model name of one order
            // kind; map it back to the record's choice index.
            if (!GameIntegration.Active) return;
            var index = Views.IndexOf(order);
            if (index < 0) return;
            // FindIndex yields -1 when no choice has this model name, and State.Pick rejects -1.
            var choice = State.Orders[index].Choices.FindIndex(kind => PostgameOrdersModels.Models[kind].Name == pick.model);
            if (!State.Pick(index, choice)) return;
            // The next periodic observation starts a fresh quarter-second interval after this
            // immediate Observe(0).
            updateDelta = 0;
            // The choice can be made with the game paused. Observe the
            // now-known target immediately and refresh every visible
            // copy of the order before control returns to Unity.
            Observe(0);
            Sync();
            Revision++;
            RefreshHud();
        }
        internal static void Sync()
        {
            // Adapt the native order slots into order views: named
            // generated models, concrete objective state and rewards.
            // There is no Vanilla objective writeback.
            for (var i = 0; i < Views.Count; i++)
            {
                var record = State.Orders[i];
                var view = Views[i];
                // Until is 0 once a slot is unlocked, so an unlocked order shows the current game
                // time as its start.
                view.startTime = GameTime + (float)State.Until(i, YearLength);
                view.started = record.Unlocked;
                // Seen only ever turns on. A view marked seen by the game persists into the
                // record, and a rebuilt view inherits the record's flag.
                record.Seen |= view.seen;
                view.seen = record.Seen;
                view.tracked = record.Tracked;
                view.picked = record.Selection >= 0;
                view.completed = record.Completed;
                // Before a pick, the view shows the first choice's model.
                var kind = view.picked ? record.Selected : record.Choices[0];
                var model = PostgameOrdersModels.Models[kind];
                view.model = model.Name;
                view.setIndex = 0;
                view.rewards = PostgameOrdersModels.Rewards[(int)kind];
                view.picks = record.Choices.Select(k => new OrderPickState { model = PostgameOrdersModels.Models[k].Name, setIndex = 0, rewards = PostgameOrdersModels.Rewards[(int)k] }).ToList();
                // The objective states are rebuilt only when the model's objective count differs,
                // so otherwise the same objects are reused.
                if (view.objectives.Length != model.GetLogics(0).Length)
                {
                    view.objectives = model.GetLogics(0).Select(_ => new ObjectiveState()).ToArray();
                }
                // A second objective shows SecondaryAmount. Packs writes the trade-goods count
                // there.
                if (view.objectives.Length > 1)
                {
                    view.objectives[1].floatAmount = (float)record.SecondaryAmount;
                    view.objectives[1].completed = record.ConditionMet;
                }
                var objective = view.objectives[0];
                objective.floatAmount = (float)record.Amount;
                // The integer amount is truncated from the double, so 49.9 shows as 49.
                objective.amount = (int)record.Amount;
                objective.complyTime = (float)record.HeldSeconds;
                objective.completed = record.ConditionMet;
                // Clearing picked/setIndex would summon Vanilla's
                // procedural replacement; never do that.
            }
        }
        internal static void Observe(double delta)
        {
            var services = GameIntegration.G;
            // One snapshot of living villagers is shared by every percentage and count goal in
            // this pass.
            var pop = services.VillagersService.Villagers.Values.Where(v => v.IsAlive()).ToArray();
            foreach (var record in State.Orders.Where(o => o.Selection >= 0 && !o.Completed))
            {
                double amount = 0;
                var condition = false;
                switch (record.Selected)
                {
                    case CityOrder.Outpost:
                        amount = services.BuildingsService.Institutions.Values.Any(b => b.ModelName == GameIntegration.OutpostName && b.IsFinished()) ? 1 : 0;
                        condition = amount >= 1;
                        break;
                    case CityOrder.Calm:
                        // This is the donation reduction already applied
                        // by the Outpost itself. Do not add Commander,
                        // eliminations or research.
                        amount = OutpostActions.Reduction * 100;
                        // This tolerance lets a 0.3 reduction count even when the floating-point
                        // product lands just below 30.
                        condition = amount >= 29.99999;
                        break;
                    case CityOrder.Rites:
                        amount = GameIntegration.State.Stages.Distinct().Count();
                        condition = amount >= 4;
                        break;
                    case CityOrder.Housing:
                        // House assignment is runtime. Inhabitants
                        // without a species housing need count fully as
                        // unmet; a worker using another species' house
                        // no longer remains "housed".
                        amount = pop.Length == 0 ? 0 : 100.0 * pop.Count(v => v.GetHouse() != null && v.raceModel.needs.Any(n => n.Name.EndsWith(" Housing") && n.Name != "Any Housing" && v.GetHouse().HasRecipeFor(n)))
                            / pop.Length;
                        // An empty city reports 0% and never meets a percentage goal.
                        condition = pop.Length > 0 && amount >= 100;
                        break;
                    case CityOrder.Population:
                        amount = pop.Length;
                        condition = amount >= 100;
                        break;
                    case CityOrder.FoodNeeds:
                    case CityOrder.Services:
                    case CityOrder.Clothing:
                        // Food needs require two matching fulfilled needs per villager, while
                        // services and clothing need one.
                        var required = record.Selected == CityOrder.FoodNeeds ? 2 : 1;
                        amount = pop.Length == 0 ? 0 : 100.0 * pop.Count(v => v.raceModel.needs.Count(n => NeedMatches(n, record.Selected) && v.IsNeedFulfilled(n)) >= required) / pop.Length;
                        condition = pop.Length > 0 && amount >= 100;
                        break;
                    case CityOrder.Standing4:
                    case CityOrder.Standing6:
                        var towns = services.StateService.Trade.tradeTowns;
                        // The weakest trading town decides the standing. With no towns the amount
                        // is 0 and the goal is never met.
                        amount = towns.Count == 0 ? 0 : towns.Min(t => t.standingLevel);
                        condition = towns.Count > 0 && amount >= CityOrdersData.Target(record.Selected);
                        break;
                    case CityOrder.Packs:
                        // Vanilla trades use singular names such as
                        // "Pack of Luxury Goods".
                        var luxury = services.StorageService.GetAmount(GameIntegration.Good("Pack of Luxury Goods").Name);
                        var packs = services.StorageService.GetAmount(GameIntegration.Good("Pack of Trade Goods").Name);
                        amount = luxury;
                        record.SecondaryAmount = packs;
                        // These thresholds match the quantities removed in Complete.
                        condition = luxury >= 50 && packs >= 100;
                        break;
                    case CityOrder.Sales:
                        amount = Math.Max(0, State.Sales - record.Baseline);
                        condition = amount >= 1500;
                        break;
                    case CityOrder.Shopping:
                        amount = Math.Max(0, State.Shopping - record.Baseline);
                        condition = amount >= 1000;
                        break;
                    case CityOrder.FoodStock:
                        amount = Settings.Goods.Where(good => good.eatable || good.Name.StartsWith("[Food Raw] ") || good.Name.StartsWith("[Food Processed] ")).Sum(good => services.StorageService.GetAmount(good.Name));
                        // The condition is strictly greater than 2000, which is why Target lists
                        // 2001.
                        condition = amount > 2000;
                        break;
                    case CityOrder.Hostility:
                        // The running total: the service's points count within the current level.
                        amount = OutpostActions.CurrentHostility();
                        condition = amount < 100;
                        break;
                    case CityOrder.Resolve:
                        // The lowest rounded resolve among the species present is used, so every
                        // species must reach 40.
                        amount = pop.Length == 0 ? 0 : pop.Select(v => v.Race).Distinct().Min(r => services.ResolveService.GetRoundedResolveFor(r));
                        condition = pop.Length > 0 && amount >= 40;
                        break;
                    case CityOrder.Mysteries:
                        amount = services.StateService.SeasonalEffects.effects.Values.Count(e => !e.isPositive);
                        condition = amount == 0;
                        break;
                }
                record.Observe(amount, condition, delta);
            }
        }
        /// <summary>
        /// Clothing matches by category or by the names Clothes and Boots. Services match any need
        /// requiring an institution. Food needs match a processed-food reference good, ignoring
        /// case.
        /// </summary>
        private static bool NeedMatches(NeedModel need, CityOrder kind) => kind == CityOrder.Clothing ? need.category?.Name == "Clothing" || need.Name == "Clothes" || need.Name == "Boots" : kind == CityOrder.Services ? need.requiresInstitution : need.referenceGood != null && need.referenceGood.Name.StartsWith("[Food Processed] ", StringComparison.OrdinalIgnoreCase);
        internal static void Complete(OrderState view)
        {
            if (!GameIntegration.Active) return;
            var index = Views.IndexOf(view);
            if (index < 0) return;
            var record = State.Orders[index];
            if (record.Completed || record.Selection < 0 || !record.Unlocked) return;
            // ConditionMet is refreshed before checking it, since a click can arrive between
            // quarter-second observations.
            Observe(0);
            // A record whose delivery was already taken may finish paying even if its goal no
            // longer holds. Removing the packs would otherwise stop a retry from ever completing.
            if (!record.ConditionMet && !record.DeliveryPaid) return;
            var model = PostgameOrdersModels.Models[record.Selected];
            if (!record.DeliveryPaid)
            {
                if (record.Selected == CityOrder.Packs)
                {
                    // Remove only this order's cost.
                    GameIntegration.G.StorageService.Remove(new Good(GameIntegration.Good("Pack of Luxury Goods").Name, 50), StorageOperationType.OrderCompleted);
                    GameIntegration.G.StorageService.Remove(new Good(GameIntegration.Good("Pack of Trade Goods").Name, 100), StorageOperationType.OrderCompleted);
                }
                // This is set after the goods are removed and before any reward is paid, so a
                // retry never removes the packs a second time.
                record.DeliveryPaid = true;
            }
            // The reward effects come first and the reputation effect is always last. RewardsPaid
            // indexes into this array.
            var effects = PostgameOrdersModels.Rewards[(int)record.Selected].Select(Settings.GetEffect).Concat(new[] { model.reputationReward }).ToArray();
            // RewardsPaid is advanced after each effect. If one throws, a retry resumes at that
            // effect without paying the earlier ones again.
            while (record.RewardsPaid < effects.Length)
            {
                effects[record.RewardsPaid].ConsumeAsNonPerk(EffectContextType.Quest, model.Name, view.id);
                record.RewardsPaid++;
            }
            // An order is marked completed only after every effect has been paid.
            record.Completed = true;
            Sync();
            Revision++;
            RefreshHud();
            SoundsManager.PlaySoundEffect(Sounds.OrderCompleted);
        }

        public static string UnlockOrders()
        {
            // Convenience for testing the later orders without waiting
            // or changing any order objective. This never completes or
            // pays any order, and it synchronizes the already-open
            // Vanilla HUD as though the normal service had created the
            // orders.
            if (!GameIntegration.Active) return "Enter postgame first.";
            // Tick(0) binds and initializes the state first, so the records exist before they are
            // unlocked.
            Tick(0);
            // Only the unlock flags change here. Seconds and Years are left as they were.
            foreach (var record in State.Orders) record.Unlocked = true;
            Sync();
            Revision++;
            Notify();
            return "All five postgame orders are available. Objectives are unchanged.";
        }
    }

    /// <summary>
    /// For owned orders the prefix returns false, so the Vanilla method is skipped. All other
    /// orders pass through unchanged.
    /// </summary>
    [HarmonyPatch(typeof(OrdersService), "OrderPicked")]
    internal static class PickCityOrderPatch { private static bool Prefix(OrderState order, OrderPickState pick) { if (!PostgameOrders.Owns(order)) return true; PostgameOrders.Pick(order, pick); return false; } }

    [HarmonyPatch(typeof(OrdersService), "CompleteOrder")]
    internal static class CompleteCityOrderPatch { private static bool Prefix(OrderState state) { if (!PostgameOrders.Owns(state)) return true; PostgameOrders.Complete(state); return false; } }
}
