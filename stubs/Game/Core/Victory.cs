// Stand-in for the game: what a victory gives, the settlement's goals completed and the Citadel's experience.
using System.Collections.Generic;
using Eremite.Model;
using Eremite.Model.Meta;
using Eremite.View.HUD.Result;

namespace Eremite.Services
{
    public partial class GameObjectivesState
    {
        public List<string> completedGoals = new List<string>();
    }

    public partial class ReputationService
    {
        // The settlement's goals complete; the result screen keeps the Citadel's level before the settlement's experience is added.
        private void GrantVictoryRewards()
        {
            foreach (GoalModel goal in Settings.goals)
            {
                StateService.GameObjectives.completedGoals.Add(goal.Name);
            }
            foreach (GameProgressionPanel panel in UnityEngine.Object.FindObjectsOfType<GameProgressionPanel>(true))
            {
                panel.CacheState();
            }
            MetaEconomyService.AddExp(new GameExpCalculator().CalculateFullExp());
        }
    }
}

namespace Eremite.Services.Meta
{
    public partial class MetaEconomyService
    {
        // Citadel experience fills one level after another; each level completed gives its rewards. Nothing is kept past the last level.
        public void AddExp(int amount)
        {
            var level = MetaStateService.Level;
            var levels = IronmanService.MetaConfig.levels;
            while (amount > 0 && !IsLastLevel(level))
            {
                int step = System.Math.Min(amount, level.targetExp - level.exp);
                level.exp += step;
                amount -= step;
                if (level.exp < level.targetExp) continue;
                LevelModel reached = levels[level.level];
                level.level++;
                level.exp = 0;
                level.targetExp = levels[level.level].expCeiling;
                foreach (MetaRewardModel reward in reached.rewards) reward.Consume();
            }
        }
    }
}
