/*
 * Holds the serializable postgame state and the rules that change it. Expeditions run in order:
 * StartExpedition or StartPrestigeExpedition, then AdvanceExpedition until it reports zero time
 * left, then the matching commit. Each commit throws unless that order was kept. Harvest counters
 * are keyed by "camp|resource" strings. The experimental-blueprint queue is kept the same length
 * as a pending count passed in from outside. Completing all four shield stages, or setting the
 * debug flag, unlocks expeditions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obmevik.ExpandedPostgame;


[Serializable]
public sealed class PostgameState
{
    public int SchemaVersion = 1;
    public Dictionary<string, int> VictoryCurrencies = new(), BaseCurrencies = new();
    public List<string> VictoryGoals = new(), VictoryUnlocks = new();
    public string? DeliveryFuel;
    public string? DeliveryFood;
    public bool DeliveryLuxury;
    public CityOrdersState CityOrders = new();
    public bool VictoryCaptured;
    public bool VictoryPresentationCaptured;
    public int VictorySealFragments;
    public int BaseXp;
    public List<int> RemovedPrestigeLevels = new(), PendingPrestigeLevels = new();
    public List<string> ReversedPrestigeEffects = new();
    public List<ShieldStage> Stages = new();
    public List<int> SelectedMilestones = new();
    public Dictionary<int, int> MilestoneCornerstones = new(), MilestoneBlueprints = new();
    public List<bool> ExperimentalBlueprintQueue = new();
    public Dictionary<string, int> LumberjackHarvests = new(), SustainableHarvests = new();
    public Dictionary<int, string> SustainableNodeChoices = new(), LumberjackTreeChoices = new();
    public List<int> PendingWildcardMilestones = new(), OutpostChoiceIds = new(), ClaimedMilestones = new();
    public Dictionary<string, int> Purchases = new(), DeliveredGoods = new();
    public List<string> RemovedMysteries = new(), AddedMysteries = new();
    public bool Started, Departed;
    public int ReputationTarget;
    public double Reputation, ElapsedYears;
    public double ExpeditionSecondsRemaining;
    public bool ExpeditionRunning, PrestigeExpedition, AutoRepeatPrestigeExpeditions;
    public int PrestigeExpeditionsCompleted;
    public bool AutoRepeatExpeditions;
    public int ExpeditionsCompleted, BlueprintSelections;
    /// <summary>Unlocks expeditions regardless of completed stages.</summary>
    public bool DebugExpeditionsUnlocked;
    /// <summary>Advances the postgame clock by game seconds, freezing on completion or departure.</summary>
    public void AdvanceCycleTime(double seconds, double yearDuration)
    {
        // The clock only moves while a started run with a positive target is under that target;
        // 300 seconds at a 600-second year adds 0.5 years.
        if (Started && !Departed && ReputationTarget > 0 && Reputation < ReputationTarget && seconds > 0 && yearDuration > 0)
            ElapsedYears += seconds / yearDuration;
    }
    /// <summary>The two highest levels that have not been removed yet.</summary>
    public int[] NextPrestigeLevels(int originalLevel) =>
        Enumerable.Range(1, Math.Max(0, originalLevel)).Where(level => !RemovedPrestigeLevels.Contains(level))
            .OrderByDescending(level => level).Take(2).ToArray();

    /// <summary>
    /// With original level 5 and level 5 already removed, levels 4 and 3 are pending. The method
    /// throws before starting when no levels remain.
    /// </summary>
    public void StartPrestigeExpedition(double seconds, int originalLevel)
    {
        var levels = NextPrestigeLevels(originalLevel);
        if (levels.Length == 0) throw new InvalidOperationException("No prestige modifiers remain.");
        StartExpedition(seconds);
        // This must follow StartExpedition, which resets the prestige flag to false.
        PrestigeExpedition = true;
        PendingPrestigeLevels = levels.ToList();
    }

    public void CommitPrestigeExpedition()
    {
        // The expedition must be a running prestige one whose time has reached zero, with levels
        // still pending.
        if (!ExpeditionRunning || !PrestigeExpedition || Departed || ExpeditionSecondsRemaining > 0 || PendingPrestigeLevels.Count == 0)
            throw new InvalidOperationException("No completed prestige expedition to commit.");
        // Levels already removed are skipped, so the removed list holds no duplicates.
        foreach (var level in PendingPrestigeLevels) if (!RemovedPrestigeLevels.Contains(level)) RemovedPrestigeLevels.Add(level);
        PendingPrestigeLevels.Clear();
        ExpeditionRunning = false;
        PrestigeExpeditionsCompleted++;
    }

    /// <summary>Counts deliveries for one camp/resource pair; true means the current pass is exhausted.</summary>
    public bool RecordSustainableHarvest(int camp, string resource, int charges)
    {
        var key = camp + "|" + resource;
        SustainableHarvests.TryGetValue(key, out var count);
        count++;
        // Charges below one count as one, so every call then exhausts the pass.
        bool exhausted = count >= Math.Max(1, charges);
        SustainableHarvests[key] = exhausted ? 0 : count; // encoded as camp|resource
        return exhausted;
    }

    public bool RecordLumberjackHarvest(int camp, string resource, int charges)
    {
        var key = camp + "|" + resource;
        LumberjackHarvests.TryGetValue(key, out var count);
        count++;
        bool exhausted = count >= Math.Max(1, charges);
        // Unlike the sustainable counter, any overflow is carried over. For example, a stored
        // count of 4 with charges now 3 stores 2.
        LumberjackHarvests[key] = exhausted ? count - Math.Max(1, charges) : count;
        return exhausted;
    }

    /// <summary>Matches the queue to the pending count, then queues one more blueprint.</summary>
    public void QueueBlueprint(bool experimental, int existingPending)
    {
        // Reconciling first keeps the flags of already pending blueprints lined up before the new
        // one is appended.
        ReconcileBlueprintQueue(existingPending);
        ExperimentalBlueprintQueue.Add(experimental);
    }

    public void ReconcileBlueprintQueue(int pending)
    {
        pending = Math.Max(0, pending);
        // Surplus entries are dropped from the front, the oldest first. Missing ones are padded at
        // the end as non-experimental.
        if (ExperimentalBlueprintQueue.Count > pending) ExperimentalBlueprintQueue.RemoveRange(0, ExperimentalBlueprintQueue.Count - pending);
        while (ExperimentalBlueprintQueue.Count < pending) ExperimentalBlueprintQueue.Add(false);
    }

    public void ConsumeQueuedBlueprint()
    {
        // Entries are taken from the front, first in first out; an empty queue is left as is.
        if (ExperimentalBlueprintQueue.Count > 0) ExperimentalBlueprintQueue.RemoveAt(0);
    }

    public void ReconcileBlueprintMarkers(int pending)
    {
        if (MilestoneBlueprints.Count == 0) return;
        // Selections are never lowered. Markers {10: 2, 13: 3} with one pending raise it to at
        // least 2. Milestone 10 is then marked selected, and 13 is not.
        BlueprintSelections = Math.Max(BlueprintSelections, MilestoneBlueprints.Values.Max() - Math.Max(0, pending));
        foreach (var marker in MilestoneBlueprints)
            if (marker.Value <= BlueprintSelections && !SelectedMilestones.Contains(marker.Key))
                SelectedMilestones.Add(marker.Key);
    }

    public bool CompleteStage(ShieldStage stage)
    {
        // Rejects a run not started or already departed, undefined stage values, and stages
        // already recorded.
        if (!Started || Departed || !Enum.IsDefined(typeof(ShieldStage), stage) || Stages.Contains(stage)) return false;
        Stages.Add(stage);
        return true;
    }
    public bool ExpeditionsUnlocked => DebugExpeditionsUnlocked
        || Stages.Distinct().Count() == 4;
    public bool CanSendExpedition => Started && !Departed && ExpeditionsUnlocked && !ExpeditionRunning;
    public bool CanRepeatExpedition(bool operational, bool eligible, bool supplies) =>
        AutoRepeatExpeditions && CanSendExpedition && operational && eligible && supplies;

    public void StartExpedition(double seconds)
    {
        // NaN, infinite, zero and negative durations are rejected, as is any start that
        // CanSendExpedition refuses.
        if (!CanSendExpedition || double.IsNaN(seconds) || double.IsInfinity(seconds) || seconds <= 0)
            throw new InvalidOperationException("An expedition cannot start now.");
        // Clears any prestige flag left over, so a plain start commits through CommitExpedition.
        PrestigeExpedition = false;
        ExpeditionRunning = true;
        ExpeditionSecondsRemaining = seconds;
    }

    public bool AdvanceExpedition(double gameSeconds)
    {
        if (double.IsNaN(gameSeconds) || double.IsInfinity(gameSeconds) || gameSeconds < 0)
            throw new ArgumentOutOfRangeException(nameof(gameSeconds));
        // An idle or departed state is left untouched and reports no completion.
        if (!ExpeditionRunning || Departed) return false;
        // Time clamps at zero. Every later call also returns true until the expedition is
        // committed.
        ExpeditionSecondsRemaining = Math.Max(0, ExpeditionSecondsRemaining - gameSeconds);
        return ExpeditionSecondsRemaining == 0;
    }

    public void CommitExpedition(string removedMystery, string addedMystery)
    {
        // Only a finished non-prestige expedition can commit, and both mystery names must be
        // non-empty.
        if (!ExpeditionRunning || PrestigeExpedition || Departed || ExpeditionSecondsRemaining > 0 || string.IsNullOrEmpty(removedMystery) || string.IsNullOrEmpty(addedMystery))
            throw new InvalidOperationException("No completed expedition to commit.");
        RemovedMysteries.Add(removedMystery);
        AddedMysteries.Add(addedMystery);
        ExpeditionRunning = false;
        ExpeditionsCompleted++;
    }
}
