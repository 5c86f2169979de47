/*
 * Holds the saved progress of the postgame orders and the fixed tables that describe each order
 * kind. CityOrdersState draws five order slots from a seed, advances elapsed time to unlock them,
 * and fixes one choice per slot. Each CityOrderRecord then takes observed amounts and tracks how
 * long its goal has held. CityOrdersData maps a kind's integer value to its tier, hold time, texts
 * and target, and CityOrderRewards builds goods and choice rewards scaled by that tier. Until and
 * Pick address slots by index, so they only make sense after Initialize has filled Orders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eremite;
using Eremite.Model;

namespace Obmevik.ExpandedPostgame;

// Save/replay structures. The order list itself, including selected
// choices and completions, is persisted in CityOrdersState.
    /// <summary>
    /// Saved progress for one order slot.
    /// </summary>
    public sealed class CityOrderRecord
    {
        public bool Unlocked;
        public bool Completed;
        // Some goals must hold for a while before they count; this
        // stores whether the goal has been met.
        public bool ConditionMet;
        // Once the delivery has been made, never make the delivery
        // payment again on a later save.
        public bool DeliveryPaid;
        public bool Seen;
        /// <summary>
        /// Seconds the condition has held without a break, capped at the order's duration; any
        /// failing observation resets it to zero until the goal is first met.
        /// </summary>
        public double HeldSeconds;
        public double Amount;
        public double SecondaryAmount;
        // Actions accepted after this baseline count.
        public double Baseline;
        /// <summary>
        /// Count of reward effects already applied, so completion resumes from the first unpaid
        /// effect instead of paying one twice.
        /// </summary>
        public int RewardsPaid;
        public List<CityOrder> Choices = new();
        /// <summary>
        /// -1 means no choice yet; otherwise an index into Choices.
        /// </summary>
        public int Selection = -1;
        public bool Tracked = true;
        /// <summary>
        /// Valid only once Selection is 0 or more; with -1 the list indexer throws.
        /// </summary>
        internal CityOrder Selected => Choices[Selection];
        public void Observe(double amount, bool condition, double delta)
        {
            // Unchosen, completed or delivered orders keep their last recorded amount.
            if (Selection < 0 || Completed || DeliveryPaid) return;
            Amount = amount;
            var duration = CityOrdersData.Duration(Selected);
            // Goals with no hold time follow the latest observation, so ConditionMet can turn
            // false again.
            if (duration <= 0) { ConditionMet = condition; return; }
            // Dropping out of the condition discards accumulated hold
            // seconds until the goal has been met once.
            if (!ConditionMet) HeldSeconds = condition ? Math.Min(duration, HeldSeconds + Math.Max(0, delta)) : 0;
            // Once met, ConditionMet is never cleared here, so the hold stops resetting; a
            // 60-second goal observed true in 0.25-second steps is met on the 240th step.
            if (HeldSeconds >= duration) ConditionMet = true;
        }
    }
    public sealed class CityOrdersState
    {
        public double Seconds;
        public double Years;
        public double Sales;
        // Relic and blueprint purchases from the mod-owned Outpost.
        // This deliberately does not observe vanilla market purchases.
        public double Shopping;
        public List<CityOrderRecord> Orders = new();
        public void Initialize(int seed)
        {
            // Existing slots mean a loaded save, so its drawn choices and progress are kept.
            if (Orders.Count > 0) return;
            var rng = new Random(seed);
            Orders.Add(new CityOrderRecord { Choices = new() { CityOrder.Outpost } });
            // Slot 0 is always Outpost; the values 1-7 and then 8-16 are each shuffled by seeded
            // random keys, and the first four of each fill two slots of two choices, giving five
            // slots in all. The same seed reproduces the same draw.
            foreach (var range in new[] { Enumerable.Range(1, 7), Enumerable.Range(8, 9) })
            {
                var shuffled = range.OrderBy(_ => rng.Next()).Select(i => (CityOrder)i).Take(4).ToArray();
                for (var i = 0; i < 4; i += 2) Orders.Add(new CityOrderRecord { Choices = new() { shuffled[i], shuffled[i + 1] } });
            }
        }
        public void Advance(double delta, double yearLength)
        {
            // Non-finite or negative time and a non-positive or non-finite year length leave all
            // counters untouched.
            if (double.IsNaN(delta) || double.IsInfinity(delta) || delta < 0 || yearLength <= 0 || double.IsNaN(yearLength) || double.IsInfinity(yearLength)) return;
            Seconds += delta; Years += delta / yearLength;
            // Slot 0 unlocks after 30 seconds, slots 1-2 after one year and slots 3-4 after two;
            // the 1e-9 slack absorbs rounding in the summed year fractions. Unlocking is never
            // reversed.
            for (var i = 0; i < Orders.Count; i++) if (i == 0 ? Seconds >= 30 : Years + 1e-9 >= (i <= 2 ? 1 : 2)) Orders[i].Unlocked = true;
        }
        /// <summary>
        /// Seconds left until a slot unlocks, zero once it has; with Years 0.4 and a 600-second
        /// year, slot 1 gives (1 - 0.4) × 600 = 360.
        /// </summary>
        public double Until(int slot, double yearLength) => Orders[slot].Unlocked ? 0 : Math.Max(0, slot == 0 ? 30 - Seconds : ((slot <= 2 ? 1 : 2) - Years) * yearLength);
        public bool Pick(int slot, int choice)
        {
            if (slot < 0 || slot >= Orders.Count) return false;
            var order = Orders[slot];
            // A choice can be made only on an unlocked slot, only once, and only with an index
            // inside Choices.
            if (!order.Unlocked || order.Selection >= 0 || choice < 0 || choice >= order.Choices.Count) return false;
            order.Selection = choice;
            // Snapshots the running counter so that only later sales or spending count; other
            // kinds use 0.
            order.Baseline = order.Selected == CityOrder.Sales ? Sales : order.Selected == CityOrder.Shopping ? Shopping : 0;
            return true;
        }
    }

    /// <summary>
    /// The text, good and target arrays are indexed by the kind's integer value, so each must keep
    /// 17 entries in the same order as those values.
    /// </summary>
    internal static class CityOrdersData
    {
        /// <summary>
        /// Outpost is tier 0, kinds up to Packs are tier 1 and the rest tier 2; the tier drives
        /// reward scaling and the rarity of the choice.
        /// </summary>
        internal static int Tier(CityOrder kind) => kind == CityOrder.Outpost ? 0 : kind <= CityOrder.Packs ? 1 : 2;
        /// <summary>
        /// Seconds a goal must hold before it counts; 0 means it counts as soon as it is observed.
        /// </summary>
        internal static double Duration(CityOrder kind) => kind == CityOrder.Hostility ? 300 : kind == CityOrder.Population || kind == CityOrder.FoodNeeds || kind == CityOrder.Services || kind == CityOrder.Clothing || kind == CityOrder.Resolve ? 60 : 0;
        internal static string Name(CityOrder kind) => new[] { "A Foothold Beyond the Storm", "A Forest at Peace", "The Fourfold Covenant", "A Home for Every Hearth", "A Hundred Souls", "A Table for Every Kin", "Friends Beyond the Forest", "Treasures for the Citadel", "The Amber Road", "Patrons of Progress", "Granaries Without End", "A Quiet Kingdom", "The Art of Living", "Clothed Against the Storm", "Hearts Unbowed", "A League of Trusted Cities", "The Forest Reborn" }[(int)kind];
        internal static string Description(CityOrder kind) => new[] { "Build the Citadel Outpost.", "Reach 30% Calmed Forest.", "Complete all four forest-calming rites.", "House every inhabitant in species housing.", "Maintain at least 100 inhabitants for 60 seconds.", "Fulfill at least two complex food needs for every inhabitant for 60 seconds.", "Reach standing 4 with every trading town.", "Deliver 50 packs of luxury goods and 100 packs of trade goods.", "Sell 1,500 amber worth of goods after accepting this order.", "Spend 1,000 amber on blueprints or relics at the Outpost after accepting this order.", "Stockpile more than 2,000 food.", "Keep hostility below 100 for 300 seconds.", "Fulfill a service need for every inhabitant for 60 seconds.", "Fulfill a clothing need for every inhabitant for 60 seconds.", "Keep every species at 40 or more resolve for 60 seconds.", "Reach standing 6 with every trading town.", "Remove every negative forest mystery." }[(int)kind];
        internal static string Good(CityOrder kind) => new[] { "Planks", "Wood", "Pack of Trade Goods", "Planks", "Amber", "Biscuits", "Pack of Trade Goods", "Pack of Luxury Goods", "Amber", "Amber", "Biscuits", "Wood", "Ale", "Coats", "Ale", "Pack of Trade Goods", "Wood" }[(int)kind];
        internal static double Target(CityOrder kind) => new[] { 1, 30, 4, 100, 100, 100, 4, 100, 1500, 1000, 2001, 100, 100, 100, 40, 6, 0 }[(int)kind];
    }
    /// <summary>
    /// Holds either a good with its amount or a reward choice, whose amount is always 1.
    /// </summary>
    internal sealed class CityOrderRewardSpec { internal string Good; internal int Amount; internal RewardKind? Choice; internal CityOrderRewardSpec(string good, int amount){Good=good;Amount=amount;} internal CityOrderRewardSpec(RewardKind choice){Choice=choice;Amount=1;} }
    internal static class CityOrderRewards
    {
        // Each reward mixes two goods with one choice whose rarity
        // follows the order's tier.
        internal static CityOrderRewardSpec[] For(CityOrder kind)
        {
            // Any kind not listed takes the last arm.
            var (first, firstAmount, second, secondAmount) = kind switch
            {
                CityOrder.Outpost => ("Amber", 75, "Simple Tools", 25),
                CityOrder.Calm => ("Coal", 150, "Oil", 100),
                CityOrder.Rites => ("Blight Fuel", 75, "Simple Tools", 75),
                CityOrder.Housing => ("Planks", 100, "Bricks", 75),
                CityOrder.Population => ("Biscuits", 150, "Pie", 150),
                CityOrder.FoodNeeds => ("Flour", 200, "Oil", 100),
                CityOrder.Standing4 => ("Amber", 200, "Pack of Trade Goods", 60),
                CityOrder.Packs => ("Amber", 400, "Simple Tools", 100),
                CityOrder.Sales => ("Amber", 500, "Pack of Trade Goods", 100),
                CityOrder.Shopping => ("Simple Tools", 150, "Parts", 20),
                CityOrder.FoodStock => ("Flour", 300, "Grain", 300),
                CityOrder.Hostility => ("Coal", 250, "Blight Fuel", 100),
                CityOrder.Services => ("Ale", 200, "Wine", 200),
                CityOrder.Clothing => ("Coats", 200, "Boots", 200),
                CityOrder.Resolve => ("Biscuits", 250, "Training Gear", 150),
                CityOrder.Standing6 => ("Amber", 600, "Pack of Luxury Goods", 100),
                _ => ("Blight Fuel", 150, "Oil", 250)
            };
            // Tier-1 kinds other than Housing halve both amounts, rounding up: Rites' 75 Blight
            // Fuel and 75 Simple Tools each become 38.
            if (CityOrdersData.Tier(kind) == 1 && kind != CityOrder.Housing) { firstAmount = (firstAmount + 1) / 2; secondAmount = (secondAmount + 1) / 2; }
            // Tier 2 halves only amber, rounding down: Sales' 500 Amber becomes 250 while its 100
            // packs stay.
            if (CityOrdersData.Tier(kind) == 2) { if (first == "Amber") firstAmount /= 2; if (second == "Amber") secondAmount /= 2; }
            // Outpost and Housing offer a blueprint choice; other tier-1 kinds offer an epic
            // cornerstone and tier-2 kinds a legendary one.
            var choice = kind == CityOrder.Outpost || kind == CityOrder.Housing ? RewardKind.BlueprintChoice : CityOrdersData.Tier(kind) == 1 ? RewardKind.EpicCornerstoneChoice : RewardKind.LegendaryCornerstoneChoice;
            return new[] { new CityOrderRewardSpec(first, firstAmount), new CityOrderRewardSpec(second, secondAmount), new CityOrderRewardSpec(choice) };
        }
        internal static int Reputation => 1;
    }
