using System;
using System.Linq;
using Eremite.Model;
using Eremite.Services;

namespace Obmevik.ExpandedPostgame
{
    /// <summary>
    /// Prestige expeditions take back the modifiers that the settlement's prestige difficulty
    /// added, the two highest levels still in force at a time.
    /// </summary>
    internal static class PrestigeExpeditions
    {
        private static PostgameState State => GameIntegration.State;
        private static DifficultyModel Difficulty => GameIntegration.G.BiomeService.Difficulty;

        /// <summary>
        /// 0 when the settlement is not on a prestige difficulty.
        /// </summary>
        internal static int Level => Math.Max(0, Difficulty.prestigeLevel);
        internal static bool Available => Level >= 1 && State.NextPrestigeLevels(Level).Length > 0;
        internal static string NextLabel => string.Join(", ", State.NextPrestigeLevels(Level).Select(Label));
        internal static string Description
        {
            get
            {
                int left = Enumerable.Range(1, Level).Count(level => !State.RemovedPrestigeLevels.Contains(level));
                return "Removes the two highest prestige modifiers still in force from this settlement. "
                    + (left == 0 ? "Every prestige modifier has been removed." : left + " of " + Level + " remain.");
            }
        }

        /// <summary>
        /// Throws before any supplies are paid when the next expedition could not complete.
        /// </summary>
        internal static void ValidateNext()
        {
            foreach (int level in State.NextPrestigeLevels(Level))
                if (Modifier(level) == null) throw new InvalidOperationException("Prestige level " + level + " has no modifier to reverse.");
        }

        internal static void Complete()
        {
            foreach (int level in State.PendingPrestigeLevels)
            {
                EffectModel modifier = Modifier(level);
                modifier.Remove();
                State.ReversedPrestigeEffects.Add(modifier.Name);
            }
            State.CommitPrestigeExpedition();
        }

        /// <summary>
        /// The effect that prestige level <paramref name="level"/> adds; the first level is the
        /// first modifier.
        /// </summary>
        private static EffectModel Modifier(int level) =>
            level >= 1 && level <= Difficulty.modifiers.Length ? Difficulty.modifiers[level - 1] : null;

        private static string Label(int level) => "Prestige " + level + " (" + (Modifier(level)?.DisplayName ?? "no modifier") + ")";
    }
}
