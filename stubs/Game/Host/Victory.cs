// Stand-in for the game, host side: the content a victory reads, the settlement's goals and the Citadel levels' rewards.
using System.Linq;
using Eremite.Model;
using Eremite.Model.Meta;

namespace Eremite
{
    public static partial class GameHost
    {
        // One goal every settlement completes by winning; each Citadel level unlocks an upgrade when completed.
        private static void VictoryContent()
        {
            content.goals = new[] { Named<GoalModel>("Win a Settlement", g => { g.displayName = Text(g.name); g.icon = Icon("Icon_Goal"); }) };
            foreach (var (level, index) in metaConfig.levels.Select((l, i) => (l, i)))
                level.rewards = new[] { Named<MetaRewardModel>("Citadel Upgrade " + (index + 1), r => { r.displayName = Text(r.name); r.icon = Icon("Icon_" + r.name); r.showUnlocking = true; }) };
            content.metaRewards = metaConfig.levels.SelectMany(l => l.rewards).ToArray();
        }
    }
}
