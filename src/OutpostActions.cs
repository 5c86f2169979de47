/*
 * Runs the postgame outpost: it tallies cleared dangerous and forbidden glades and top-tier
 * hearths into static fields, and turns them into a shield reduction that sets the settlement's
 * hostility. Refresh must run before the prices, hostility targets and stage checks that read
 * those fields. It also re-applies the hostility target, reopens trade standing and claims
 * reputation milestones. Purchases and deliveries check storage first and take goods only once the
 * reward or stage has been granted, then call Refresh again. Harmony patches at the end feed the
 * purchased routes, offers and extra standing levels back into the game's trade code.
 */
namespace Obmevik.ExpandedPostgame;

using Eremite.Buildings;
using Eremite.Model;
using Eremite.Model.State;
using Eremite.Services;
using Eremite.View.HUD;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

internal sealed class OutpostActions : Serviceable {
    /// <summary>
    /// One shared unseeded generator serves both the option shuffle and the pick seeds in
    /// CornerstoneChoice.
    /// </summary>
    private static readonly System.Random random = new();
    internal static int CompletedGlades;
    internal static int TotalGlades;
    internal static int CompletedForbidden;
    internal static int TotalForbidden;
    internal static int MaxHearths;
    internal static double Reduction;
    internal static void PlayTabSound() => SoundsManager.PlayButtonSound();
    private static Eremite.Services.IGameServices G => GameIntegration.G;
    private static PostgameState State => GameIntegration.State;

    internal static int RequiredForbidden => Rules.ForbiddenRequired(TotalForbidden);

    // General glade stats count dangerous and forbidden glades. Forbidden-glade stats
    // count only forbidden glades.
    internal static void Refresh() {
        var glades = GladeHistory.All
            .Where(g => g.dangerLevel == DangerLevel.Dangerous || g.dangerLevel == DangerLevel.Forbidden)
            .ToArray();
        TotalGlades = glades.Length;
        CompletedGlades = glades.Count(IsCleared);
        var forbidden = glades.Where(g => g.dangerLevel == DangerLevel.Forbidden).ToArray();
        TotalForbidden = forbidden.Length;
        CompletedForbidden = forbidden.Count(IsCleared);
        // Legacy totals are added by reference on top of the counts from the live glade history,
        // so all four fields end up as combined values.
        GladeHistory.AddLegacyCounts(ref TotalGlades, ref CompletedGlades, ref TotalForbidden, ref CompletedForbidden);
        State.ReconcileBlueprintMarkers(G.StateService.ReputationRewards.wildPicksLeft);
        // Cornerstone and wildcard milestones count as selected once the game no longer holds the
        // pick they granted; wildcard picks are not told apart, so the oldest milestone goes first.
        foreach (var marker in State.MilestoneCornerstones)
            if (!G.StateService.Cornerstones.currentPicks.Any(p => p.id == marker.Value) && !State.SelectedMilestones.Contains(marker.Key))
                State.SelectedMilestones.Add(marker.Key);
        // Example: with three pending wildcard milestones and one wildcard pick still held, the
        // loop moves the two oldest into SelectedMilestones and leaves one pending.
        while (State.PendingWildcardMilestones.Count > G.StateService.Effects.wildcardPicks) {
            State.SelectedMilestones.Add(State.PendingWildcardMilestones[0]);
            State.PendingWildcardMilestones.RemoveAt(0);
        }
        // A hearth counts only when it is finished and its hub index has reached the last
        // configured tier.
        MaxHearths = G.BuildingsService.Hearths.Values.Count(h => h.IsFinished() && h.state.hubIndex >= Settings.hubsTiers.Length - 1);
        Reduction = Rules.ShieldReduction(State.Stages.Count, CompletedGlades, TotalGlades);
        // A zero change is routed through ShieldPatch, which replaces it with the gap to the
        // target, so new stats take effect at once.
        G.HostilityService.ChangePoints(0);

        // Clear the wrapper when a different game is loaded so a new game can extend standing.
        if (tradeGame != G) { extendedTrade = null; tradeGame = G; }
        // Runs on every refresh once standing has been bought, so towns loaded at maximum standing
        // are reopened for the extra levels.
        if (Count("standing") > 0)
            PrepareExtraStanding();
        // When Grant returns false, for example because a cornerstone pool is empty, the milestone
        // stays unclaimed and is tried again on the next refresh.
        foreach (var milestone in Rules.Milestones(State.ReputationTarget))
            if (State.Reputation >= milestone.Reputation && !State.ClaimedMilestones.Contains(milestone.Id) && Grant(milestone.Reward, milestone.Id))
                State.ClaimedMilestones.Add(milestone.Id);
    }

    /// <summary>
    /// Covers glade events of Dangerous level or higher, including Forbidden.
    /// </summary>
    internal static bool IsCalmingEvent(RelicModel model) => model.isGladeEvent && model.dangerLevel >= DangerLevel.Dangerous;
    /// <summary>
    /// Sums only the sources that add hostility; NegativeHostility below sums only the sources that
    /// remove it, as a zero or negative value.
    /// </summary>
    internal static int PositiveHostility => G.StateService.Hostility.sources.Values.Sum(s => Math.Max(0, s.points));
    internal static int NegativeHostility => G.StateService.Hostility.sources.Values.Sum(s => Math.Min(0, s.points));
    /// <summary>
    /// The number of points the shield removes, found as raw positive hostility minus its calmed
    /// value.
    /// </summary>
    internal static int CalmingPoints => PositiveHostility - Rules.CalmedHostility(PositiveHostility, Reduction);

    // A calming glade event keeps the glade uncleared until its investigation is finished;
    // other glade content does not block it.
    private static bool IsCleared(GladeState glade) {
        // An undiscovered glade never counts as cleared.
        if (!glade.wasDiscovered) return false;
        foreach (var relic in glade.relics) {
            if (relic.blocked || !IsCalmingEvent(Settings.GetRelic(relic.name))) continue;
            // Buildings are matched to relics by field; when no building is found, the event does
            // not hold the glade back.
            var building = G.BuildingsService.Relics.Values.FirstOrDefault(r => r.state.field == relic.field);
            if (building != null && !building.state.investigationFinished) return false;
        }
        return true;
    }

    /// <summary>
    /// Rebuilds the total from level and progress. Example: at level 2 with 30 points, and levels 0
    /// and 1 needing 50 and 60 to leave, the result is 140.
    /// </summary>
    internal static int CurrentHostility() {
        var value = G.HostilityService.Points.Value;
        for (var i = 0; i < G.HostilityService.Level.Value; i++)
            value += G.BiomeService.Hostility.levels[i].pointsToLeave;
        return value;
    }
    internal static int DesiredHostility() => Rules.CalmedHostilityWithReductions(PositiveHostility, NegativeHostility, Reduction);

    /// <summary>
    /// Only the ForbiddenGlades and Hearths stages can be claimed here, and they are checked
    /// against the stats of the previous Refresh. The Refresh that follows recomputes the reduction
    /// with the new stage count.
    /// </summary>
    internal static void ClaimCondition(ShieldStage stage) {
        if (!GameIntegration.HasOutpost) return;
        // && binds tighter than ||, so each stage is paired with its own condition.
        if (stage == ShieldStage.ForbiddenGlades && CompletedForbidden >= RequiredForbidden ||
            stage == ShieldStage.Hearths && MaxHearths >= 3)
            if (State.CompleteStage(stage)) OutpostWindow.PlayUpgradeButtonSound();
        Refresh();
    }

    /// <summary>
    /// Amber amounts are used as given; every other good is scaled through Plugin.StageCost.
    /// </summary>
    private static Good Item(string suffix, int count) =>
        new(GameIntegration.Good(suffix).Name, suffix == "Amber" ? count : Plugin.StageCost(count));
    internal static int Count(string key) => State.Purchases.TryGetValue(key, out var count) ? count : 0;
    /// <summary>
    /// Blueprint, wildcard and experimental keys scale under the blueprint setting and all other
    /// keys under the relic setting; the purchase count makes repeat buys dearer.
    /// </summary>
    internal static int Price(string key, int basePrice, bool wildcard = false) =>
        Plugin.Scale(Rules.Price(basePrice, Count(key), wildcard), key == "blueprint" || key == "wildcard" || key == "experimental" ? "Blueprint cost" : "Relic cost");

    /// <summary>
    /// Keys other than routes and standing use a fixed base of 100 before scaling.
    /// </summary>
    internal static int TradePrice(string key) =>
        Plugin.Scale(key == "routes" ? Rules.TradeSlotPrice(Count(key)) : key == "standing" ? Rules.StandingPrice(Count(key)) : 100, "Trade upgrade cost");

    /// <summary>
    /// Checks each good on its own against storage.
    /// </summary>
    private static bool CanPay(IEnumerable<Good> goods) => goods.All(g => G.StorageService.GetAmount(g.name) >= g.amount);
    private static void Pay(IEnumerable<Good> goods) { foreach (var good in goods) G.StorageService.Remove(good, StorageOperationType.Construction); }

    /// <summary>
    /// Does nothing once the stage is complete. Goods are taken only after all four are confirmed,
    /// so a short delivery spends nothing.
    /// </summary>
    internal static void DeliverTrade(bool luxury) {
        if (!GameIntegration.HasOutpost || State.Stages.Contains(ShieldStage.TradeSupplies)) return;
        var goods = new[] { Item("Pack of Building Materials", 50), Item("Pack of Crops", 50),
            Item("Pack of Provisions", 50), Item(luxury ? "Pack of Luxury Goods" : "Pack of Trade Goods", luxury ? 25 : 50) };
        if (!CanPay(goods)) { GameIntegration.Message = "Not enough packs in storage."; return; }
        Pay(goods);
        State.CompleteStage(ShieldStage.TradeSupplies);
        OutpostWindow.PlayUpgradeButtonSound();
        Refresh();
    }

    /// <summary>
    /// Fuel means active burnable goods other than Wood, and food means processed goods found by
    /// their name prefix. Both are sorted by name so the order stays stable.
    /// </summary>
    internal static GoodModel[] DeliveryModels(bool fuel) => Settings.Goods
        .Where(g => g.isActive && (fuel ? g.canBeBurned && g != GameIntegration.Good("Wood") :
            g.Name.StartsWith("[Food Processed] ", StringComparison.OrdinalIgnoreCase)))
        .OrderBy(g => g.Name).ToArray();

    // An unknown or empty choice displays the most plentiful model; payment still follows the choice.
    internal static GoodModel DisplayDelivery(bool fuel) {
        var chosen = fuel ? State.DeliveryFuel : State.DeliveryFood;
        var models = DeliveryModels(fuel);
        var display = models.FirstOrDefault(g => g.Name == chosen);
        if (display == null) display = models.OrderByDescending(g => G.StorageService.GetAmount(g.Name)).First();
        return display;
    }

    /// <summary>
    /// An empty choice counts every model of the category; a name that matches no model counts as
    /// zero, unlike DisplayDelivery, which falls back to a visible model.
    /// </summary>
    internal static int DeliveryStock(bool fuel) {
        var chosen = fuel ? State.DeliveryFuel : State.DeliveryFood;
        return DeliveryModels(fuel).Where(g => string.IsNullOrEmpty(chosen) || g.Name == chosen)
            .Sum(g => G.StorageService.GetAmount(g.Name));
    }

    // The game's own table aggregates compatible resources; choosing one specific
    // resource avoids accidentally spending a different compatible fuel or food.
    internal static void ChooseGoods(RectTransform anchor, GoodRef[] choices, Action<GoodRef> selected) =>
        TooltipsService.Get<GoodsMenu>().Show(anchor, choices, new HashSet<string>(), selected);

    /// <summary>
    /// Builds the same goods list as DeliverTrade, so the two must be changed together.
    /// </summary>
    internal static bool TradeReady(bool luxury) => CanPay([
        Item("Pack of Building Materials", 50), Item("Pack of Crops", 50),
        Item("Pack of Provisions", 50), Item(luxury ? "Pack of Luxury Goods" : "Pack of Trade Goods", luxury ? 25 : 50)]);
    /// <summary>
    /// Uses the same thresholds that DeliverSettlement collects, so the ready state matches the
    /// delivery.
    /// </summary>
    internal static bool SettlementReady => DeliveryStock(true) >= Plugin.StageCost(100) &&
        DeliveryStock(false) >= Plugin.StageCost(200) && G.StorageService.GetAmount(GameIntegration.Good("Simple Tools").Name) >= Plugin.StageCost(50);

    /// <summary>
    /// Pays greedily from the most plentiful good, breaking ties by name. Example: needing 100 with
    /// 70 and 50 in stock takes 70 and 30 and returns true. On failure the partial entries stay in
    /// the list, and the caller discards it.
    /// </summary>
    private static bool CollectCategory(List<Good> payment, IEnumerable<GoodModel> models, int needed) {
        foreach (var g in models.OrderByDescending(g => G.StorageService.GetAmount(g.Name)).ThenBy(g => g.Name)) {
            var available = G.StorageService.GetAmount(g.Name);
            var pay = Math.Min(needed, available);
            if (pay > 0) { payment.Add(new(g.Name, pay)); needed -= pay; if (needed == 0) return true; }
        }
        return needed == 0;
    }

    internal static void DeliverSettlement() {
        if (!GameIntegration.HasOutpost || State.Stages.Contains(ShieldStage.SettlementSupplies)) return;
        var payment = new List<Good> { Item("Simple Tools", 50) };
        var fuel = CollectCategory(payment, DeliveryModels(true).Where(g => string.IsNullOrEmpty(State.DeliveryFuel) || g.Name == State.DeliveryFuel), Plugin.StageCost(100));
        var food = CollectCategory(payment, DeliveryModels(false).Where(g => string.IsNullOrEmpty(State.DeliveryFood) || g.Name == State.DeliveryFood), Plugin.StageCost(200));
        // CanPay also checks the tools entry, which CollectCategory never looked at.
        if (!fuel || !food || !CanPay(payment)) { GameIntegration.Message = "Not enough of the selected supplies."; return; }
        Pay(payment);
        State.CompleteStage(ShieldStage.SettlementSupplies);
        OutpostWindow.PlayUpgradeButtonSound();
        Refresh();
    }

    /// <summary>
    /// Stormforged choices come from the active, drawable altar upgrades. Other choices come from
    /// season reward tables and from the merchandise of active traders with a nonzero chance, and
    /// an Uncommon request also accepts Rare. All are then limited to positive, drawable perks with
    /// published text, without duplicates.
    /// </summary>
    private static EffectModel[] Pool(EffectRarity rarity, bool stormforged) {
        var lampEffects = Settings.traders.Where(t => t.isActive).SelectMany(t => t.merchandise)
            .Where(d => d.Chance > 0).Select(d => d.reward);
        var seasonEffects = Biome.seasons.SeasonRewards.Where(t => t.effectsTable != null)
            .SelectMany(t => t.effectsTable.GetAllEffects());
        return [.. (stormforged ? Settings.altarEffects.Where(a => a.isActive && a.CanBeDrawn()).Select(a => a.upgradedEffect)
                : seasonEffects.Concat(lampEffects)
                    .Where(e => e != null && (e.rarity == rarity || (rarity == EffectRarity.Uncommon && e.rarity == EffectRarity.Rare))))
            .Where(e => e != null && e.IsPositive && e.IsPerk && e.CanBeDrawn() && HasPublishedText(e)).Distinct()];
    }

    private static bool HasPublishedText(EffectModel effect) {
        // Any exception while reading the name or description leaves the effect out of the pool.
        try { return Rules.IsPublishedRewardText(effect.DisplayName) && Rules.IsPublishedRewardText(effect.Description); }
        catch (Exception) { return false; }
    }

    /// <summary>
    /// Draws up to three options in random order. An empty pool returns false before any state
    /// changes. The pick id is kept in OutpostChoiceIds, and for milestones also in
    /// MilestoneCornerstones, which Refresh checks to see whether the pick has been taken.
    /// </summary>
    private static bool CornerstoneChoice(EffectRarity rarity, bool stormforged = false, int milestone = 0) {
        var options = Pool(rarity, stormforged).OrderBy(_ => random.Next()).Take(3).ToArray();
        if (options.Length == 0) return false;
        var id = TwitchService.GetUniqueTwitchId();
        State.OutpostChoiceIds.Add(id);
        if (milestone > 0) State.MilestoneCornerstones[milestone] = id;
        G.StateService.Cornerstones.currentPicks.Add(new() {
            date = G.CalendarService.GameDate, seed = random.Next(), isExtra = true, id = id,
            options = options.Select(e => e.Name).ToList() });

        // A settlement cornerstone card can be open; notify it that the picks changed.
        G.CornerstonesService.OnPicksChanged.OnNext(Unit.Default);
        return true;
    }

    internal static bool Grant(RewardKind reward, int milestone = 0) {
        switch (reward) {
            case RewardKind.BlueprintChoice:
                // Stores the number of blueprint picks needed to reach this one. Example: two
                // selections made and one pick already held gives 4.
                if (milestone > 0) State.MilestoneBlueprints[milestone] = State.BlueprintSelections + G.StateService.ReputationRewards.wildPicksLeft + 1;
                G.ReputationRewardsService.GrantWildPick();
                return true;
            case RewardKind.WildcardBlueprint:
                // Queued so that Refresh can mark it selected once the game's wildcard pick count
                // drops.
                if (milestone > 0) State.PendingWildcardMilestones.Add(milestone);
                G.EffectsService.GrantWildcardPick(1);
                return true;
            case RewardKind.EpicCornerstoneChoice: return CornerstoneChoice(EffectRarity.Epic, false, milestone);
            case RewardKind.LegendaryCornerstoneChoice: return CornerstoneChoice(EffectRarity.Legendary, false, milestone);
            case RewardKind.StormforgedChoice: return CornerstoneChoice(EffectRarity.Mythic, true, milestone);
            default: return false;
        }
    }

    /// <summary>
    /// The order is: affordability, blueprint availability, the grant itself, and only then
    /// payment, so a failed grant costs nothing. A null reward means a cornerstone choice of the
    /// given rarity with no milestone.
    /// </summary>
    internal static void BuyChoice(string key, int basePrice, RewardKind? reward, EffectRarity rarity = EffectRarity.None) {
        if (!GameIntegration.HasOutpost) return;
        var goods = new[] { Item("Amber", Price(key, basePrice, key == "wildcard")) };
        if (!CanPay(goods)) { GameIntegration.Message = "Not enough amber."; return; }

        if (reward is RewardKind.BlueprintChoice or RewardKind.WildcardBlueprint) {
            var checker = new BuildingConditionChecker();
            // Blocks the purchase when no wildcard blueprint of the biome can still be picked.
            if (!G.BiomeService.Blueprints.wildcards.Any(b => checker.CanBePicked(b.building)))
            { GameIntegration.Message = "All available blueprints are already unlocked."; return; }
        }
        if (!(reward is null ? CornerstoneChoice(rarity) : Grant(reward.Value))) { GameIntegration.Message = "No eligible rewards remain in this category."; return; }
        Pay(goods);
        // Raising the count also raises the next Price for this key.
        State.Purchases[key] = Count(key) + 1;
        PostgameOrders.Spend(goods[0].amount);
        SoundsManager.PlaySoundEffect(Sounds.TraderTransactionCompleted);
        // An empty message clears any earlier error shown to the player.
        GameIntegration.Message = "";
    }

    // Routes can be bought twice, standing three times and offers once.
    internal static void BuyTrade(string key) {
        // Keys other than routes and standing are capped at one purchase.
        if (!GameIntegration.HasOutpost || Count(key) >= (key == "routes" ? 2 : key == "standing" ? 3 : 1)) return;
        var cost = TradePrice(key);
        var goods = new[] { Item("Amber", cost) };
        if (!CanPay(goods)) { GameIntegration.Message = "Not enough amber."; return; }
        Pay(goods);
        State.Purchases[key] = Count(key) + 1;
        SoundsManager.PlaySoundEffect(Sounds.TraderTransactionCompleted);
        if (key == "standing") PrepareExtraStanding();
        // Offers are generated at once for existing towns; extra routes reach the game through
        // ExtraRoutesPatch.
        if (key == "offers") foreach (var town in G.StateService.Trade.tradeTowns) new TradeRoutesGenerator().GenerateMissingOffersFor(town);
    }

    // Copy the standing array only for purchased extra slots.
    private static Eremite.Model.Configs.TradeRoutesConfig extendedTrade;
    /// <summary>
    /// Records which game services the cached clone was built for, so a new game rebuilds it.
    /// </summary>
    private static IGameServices tradeGame;
    /// <summary>
    /// Called from the Config getter patch. It returns the original when no level is added,
    /// otherwise a cached clone whose standing array is longer by the extension count.
    /// </summary>
    internal static Eremite.Model.Configs.TradeRoutesConfig TradeConfig(Eremite.Model.Configs.TradeRoutesConfig original) {
        var bought = GameIntegration.Active ? Count("standing") : 0;
        // Takes the highest standing among trade towns, or -1 when there are none or the state is
        // not available.
        var top = G?.StateService?.Trade?.tradeTowns?.Select(t => t.standingLevel).DefaultIfEmpty(-1).Max() ?? -1;
        var count = Rules.StandingExtensions(bought, top, original.standingLevels.Length);
        if (count == 0) return original;
        if (tradeGame != G) { extendedTrade = null; tradeGame = G; }
        // Rebuilds the clone only when its length no longer fits, destroying the stale instance
        // first.
        if (extendedTrade == null || extendedTrade.standingLevels.Length != original.standingLevels.Length + count) {
            if (extendedTrade != null) UnityEngine.Object.Destroy(extendedTrade);
            extendedTrade = UnityEngine.Object.Instantiate(original);
            var levels = original.standingLevels.ToList();
            // Uses the advance value of the second-to-last level, or of level 0 when there is only
            // one, and never less than 1.
            var previous = Math.Max(1, original.standingLevels[Math.Max(0, original.standingLevels.Length - 2)].valueToAdvance);
            // The former top level gets that advance value so it can be passed. Example: five
            // levels with two extensions become seven, and levels 4 to 6 all share level 3's value
            // and the last label.
            levels[levels.Count - 1] = new() { valueToAdvance = previous, label = levels.Last().label };
            for (var i = 0; i < count; i++)
                levels.Add(new() { valueToAdvance = previous, label = levels.Last().label });
            extendedTrade.standingLevels = levels.ToArray();
        }
        return extendedTrade;
    }
    // Reopens towns at maximum standing that are below the extended top level.
    private static void PrepareExtraStanding() {
        var extended = TradeConfig(Settings.tradeRoutesConfig);
        foreach (var town in G.StateService.Trade.tradeTowns)
            if (town.isMaxStanding && town.standingLevel < extended.standingLevels.Length - 1) {
                town.isMaxStanding = false;
                // Reads the same second-to-last value from the unextended config that TradeConfig
                // gives the former top level.
                town.valueForLevelUp = Math.Max(1, Settings.tradeRoutesConfig.standingLevels[Math.Max(0, Settings.tradeRoutesConfig.standingLevels.Length - 2)].valueToAdvance);
            }
    }
}

// Hostility is always a specific target.
[HarmonyPatch(typeof(HostilityService), nameof(HostilityService.ChangePoints))]
internal static class ShieldPatch {
    /// <summary>
    /// Replaces any requested change with the gap between the desired and current totals, so
    /// hostility lands on the target after every change once a stage exists.
    /// </summary>
    static void Prefix(ref int amount) {
        if (GameIntegration.Active && GameIntegration.State.Stages.Count > 0) amount = OutpostActions.DesiredHostility() - OutpostActions.CurrentHostility();
    }
}
[HarmonyPatch(typeof(EffectsService), nameof(EffectsService.GetTradeRoutesAmount))]
internal static class ExtraRoutesPatch {
    /// <summary>
    /// Adds one trade route per purchase.
    /// </summary>
    static void Postfix(ref int __result) { if (GameIntegration.Active) __result += OutpostActions.Count("routes"); }
}
[HarmonyPatch(typeof(TradeRoutesGenerator), nameof(TradeRoutesGenerator.GetOffersAmount))]
internal static class ExtraOffersPatch {
    /// <summary>
    /// Adds one offer per purchase to every generated count.
    /// </summary>
    static void Postfix(ref int __result) { if (GameIntegration.Active) __result += OutpostActions.Count("offers"); }
}

[HarmonyPatch(typeof(TradeRoutesService), nameof(TradeRoutesService.Config), MethodType.Getter)]
internal static class ExtraStandingPatch {
    /// <summary>
    /// Every read of the trade config passes through TradeConfig, so the game sees the extended
    /// standing levels.
    /// </summary>
    private static void Postfix(ref Eremite.Model.Configs.TradeRoutesConfig __result) =>
        __result = OutpostActions.TradeConfig(__result);
}

// Levels beyond the configured standing levels get a fixed label.
[HarmonyPatch(typeof(TradeRoutesService), nameof(TradeRoutesService.GetStandingLabelFor))]
internal static class ExtraStandingLabelPatch {
    /// <summary>
    /// Compares against the unextended config's length. Returning false skips the game's method and
    /// uses the fixed label; returning true lets the game label configured levels.
    /// </summary>
    private static bool Prefix(TradeTownState state, ref string __result) {
        if (state.standingLevel >= GameIntegration.Models.tradeRoutesConfig.standingLevels.Length)
        { __result = "Citadel Partner"; return false; }
        return true;
    }
}
