using System;
using System.Linq;

namespace Obmevik.ExpandedPostgame;

public sealed class Milestone
{
    public int Id;
    public int Reputation;
    public RewardKind Reward;
    /// <summary>
    /// Id keeps the unscaled rung, so it stays the same when Milestones rescales Reputation for
    /// another target.
    /// </summary>
    public Milestone(int reputation, RewardKind reward) { Id = reputation; Reputation = reputation; Reward = reward; }
}

public static class Rules
{
    /// <summary>Smallest count that is more than half the total.</summary>
    public static int ForbiddenRequired(int total) => total > 0 ? total / 2 + 1 : 0;

    /// <summary>100, 200, then a flat 300 for each later standing extension.</summary>
    public static int StandingPrice(int purchased) => 100 * (Math.Max(0, Math.Min(2, purchased)) + 1);

    /// <summary>Reconstructs a save's standing from both durable facts.</summary>
    public static int StandingExtensions(int purchased, int highestSaved, int baseCount) =>
        Math.Max(Math.Max(0, purchased), Math.Max(0, highestSaved - baseCount + 1));

    /// <summary>Each prior purchase raises the price by 10% (50% for wildcards), up to double, rounded up.</summary>
    public static int Price(int basePrice, int priorPurchases, bool wildcard = false)
    {
        if (basePrice < 0 || priorPurchases < 0) throw new ArgumentOutOfRangeException();
        long steps = wildcard ? 50 : 10;
        // The count is clamped before multiplying, so a huge priorPurchases cannot overflow.
        // Examples: 3 purchases give 130%; 3 wildcard purchases give 200%, the cap.
        long percent = 100 + Math.Min(100, Math.Min(priorPurchases, 100 / steps) * steps);
        // Adding 99 before dividing rounds up: 15 at 130% is 1950, which becomes 20. checked
        // throws OverflowException instead of wrapping.
        return checked((int)(((long)basePrice * percent + 99) / 100));
    }

    /// <summary>The whole extra cycle years earned.</summary>
    public static double ExtraCycleYears(double postgameYears, double percentage, double cap) =>
        Math.Floor(FractionalCycleYears(postgameYears, percentage, cap));

    /// <summary>The capped, percentage-scaled share of postgame years.</summary>
    public static double FractionalCycleYears(double postgameYears, double percentage, double cap)
    {
        RequireFinite(postgameYears); RequireFinite(percentage); RequireFinite(cap);
        // Negative years and caps count as 0, and the percentage is held to 0–100. Example: 10
        // years at 25% with cap 5 gives 2.5, and ExtraCycleYears floors that to 2.
        return Math.Min(Math.Max(0, cap), Math.Max(0, postgameYears) * Math.Max(0, Math.Min(100, percentage)) / 100);
    }

    /// <summary>Scales a cost by a multiplier, rounding up.</summary>
    public static int ScaledCost(int amount, double multiplier)
    {
        RequireFinite(multiplier);
        if (amount < 0 || multiplier < 0) throw new ArgumentOutOfRangeException();
        // Example: 7 × 1.5 = 10.5, which rounds up to 11. A result beyond int range throws
        // OverflowException.
        return checked((int)Math.Ceiling(amount * multiplier));
    }


    /// <summary>Whether the model is one of the default storm penalty mysteries.</summary>
    public static bool IsDefaultStormMystery(string model) =>
        model == "[SSE] [BIOME] Storm Penalty" || model == "[SSE] [BIOME] Tut 1 Storm Penalty";

    /// <summary>Maps completed shield stages (0 to 4), scaled by the share of completed glades, to a hostility reduction.</summary>
    public static double ShieldReduction(int completedStages, int completedGlades, int totalGlades)
    {
        if (totalGlades < 0 || completedGlades < 0 || completedGlades > totalGlades) throw new ArgumentOutOfRangeException();
        // With no glades the full share applies. Example: 2 stages with 3 of 4 glades gives 0.5 ×
        // 0.75 = 0.375.
        double glades = totalGlades == 0 ? 1.0 : (double)completedGlades / totalGlades;
        return Math.Max(0, Math.Min(4, completedStages)) / 4.0 * glades;
    }

    public static int CalmedHostility(int original, double reduction)
    {
        RequireFinite(reduction);
        // Rounding up keeps any positive hostility at 1 or more unless the reduction is 1.
        // Example: 7 at 0.375 gives 4.375, which becomes 5. A negative original counts as 0.
        return (int)Math.Ceiling(Math.Max(0, original) * (1 - Math.Max(0, Math.Min(1, reduction))));
    }

    /// <summary>
    /// Calming reduces every positive hostility source, then adds every negative
    /// source at its full value.
    /// </summary>
    public static int CalmedHostilityWithReductions(int positive, int negative, double reduction) =>
        Math.Max(0, CalmedHostility(positive, reduction) + Math.Min(0, negative));

    public static double Completion(double reputation, int target)
    {
        RequireFinite(reputation);
        if (target <= 0) throw new ArgumentOutOfRangeException(nameof(target));
        // The result is held to 0–1, so reputation past the target earns no more than the maximum.
        return Math.Max(0, Math.Min(1, reputation / target));
    }
    public static int ScaledReward(int maximum, double reputation, int target, bool enabled)
    {
        if (maximum < 0) throw new ArgumentOutOfRangeException(nameof(maximum));
        // maximum is validated even when the reward is disabled. Example: maximum 10 with
        // reputation 9 of 18 gives 5.
        if (!enabled) return 0;
        // Keep an exact result from flooring one lower due to floating-point
        // division at the top of the scale.
        return (int)Math.Floor(maximum * Completion(reputation, target) + 1e-9);
    }

    /// <summary>
    /// Scales the fixed reputation ladder, defined for a target of 18, to the
    /// chosen target, keeping each rung above the previous one and no higher
    /// than the target.
    /// </summary>
    public static Milestone[] Milestones(int target)
    {
        if (target <= 0) throw new ArgumentOutOfRangeException(nameof(target));
        int[] rungs = { 1, 2, 3, 4, 5, 6, 8, 10, 13 };
        var milestones = new[]
        {
            new Milestone(rungs[0], RewardKind.BlueprintChoice),
            new Milestone(rungs[1], RewardKind.WildcardBlueprint),
            new Milestone(rungs[2], RewardKind.StormforgedChoice),
            new Milestone(rungs[3], RewardKind.BlueprintChoice),
            new Milestone(rungs[4], RewardKind.EpicCornerstoneChoice),
            new Milestone(rungs[5], RewardKind.LegendaryCornerstoneChoice),
            new Milestone(rungs[6], RewardKind.BlueprintChoice),
            new Milestone(rungs[7], RewardKind.EpicCornerstoneChoice),
            new Milestone(rungs[8], RewardKind.LegendaryCornerstoneChoice),
        };
        int previous = 0;
        for (var i = 0; i < milestones.Length; i++)
        {
            // The double cast avoids integer division. Example: target 36 gives 2, 4, 6, 8, 10,
            // 12, 16, 20, 26.
            var scaled = (int)Math.Ceiling(rungs[i] * (double)target / 18d);
            // Example: target 9 gives 1 through 9. Below 9 the cap wins, so later rungs tie at the
            // target: target 3 gives 1, 2, 3, 3, 3, and so on.
            milestones[i].Reputation = Math.Min(target, Math.Max(previous + 1, scaled));
            previous = milestones[i].Reputation;
        }
        return milestones;
    }
    /// <summary>The scaled ladder while a postgame run is active, otherwise empty.</summary>
    public static Milestone[] VisibleMilestones(PostgameState state) =>
        state is not { Started: true, Departed: false } || state.ReputationTarget <= 0
            ? Array.Empty<Milestone>()
            : Milestones(state.ReputationTarget);
    /// <summary>
    /// Undefined enum values throw.
    /// </summary>
    public static string RewardLabel(RewardKind kind) => kind switch
    {
        RewardKind.BlueprintChoice => "Blueprint choice",
        RewardKind.WildcardBlueprint => "Wildcard blueprint",
        RewardKind.EpicCornerstoneChoice => "Cornerstone choice",
        RewardKind.LegendaryCornerstoneChoice => "Legendary cornerstone",
        RewardKind.StormforgedChoice => "Stormforged choice",
        _ => throw new ArgumentOutOfRangeException(nameof(kind)),
    };

    public static string RewardColor(RewardKind kind) => kind switch
    {
        RewardKind.BlueprintChoice => "#55B9FF",
        RewardKind.WildcardBlueprint => "#FFD166",
        RewardKind.EpicCornerstoneChoice => "#BC8CFF",
        RewardKind.LegendaryCornerstoneChoice => "#FFD166",
        RewardKind.StormforgedChoice => "#F22E29",
        _ => throw new ArgumentOutOfRangeException(nameof(kind)),
    };
    /// <summary>
    /// Only two slots can be bought; a third purchase throws.
    /// </summary>
    public static int TradeSlotPrice(int priorPurchases) => priorPurchases switch
    {
        0 => 100, 1 => 300,
        _ => throw new InvalidOperationException("Both additional trade route slots are already unlocked."),
    };
    /// <summary>
    /// Blank text and text containing placeholder markers count as unpublished.
    /// </summary>
    public static bool IsPublishedRewardText(string? text) =>
        !string.IsNullOrWhiteSpace(text)
        && text.IndexOf("missing key", StringComparison.OrdinalIgnoreCase) < 0
        && text.IndexOf("TODO", StringComparison.OrdinalIgnoreCase) < 0;
    private static void RequireFinite(double value)
    {
        if (double.IsNaN(value) || double.IsInfinity(value)) throw new ArgumentOutOfRangeException(nameof(value));
    }
}
