/*
 * Checks the diamond markers for postgame milestones. Each RewardMarker holds milestone ids and
 * hides once the reward of its milestone has been used, whether a cornerstone pick or a wildcard
 * pick. Adding rung 2's reputation claims the first three rungs together.
 */
using System.Linq;
using Eremite;
using UnityEngine;
using Xunit;

namespace Obmevik.ExpandedPostgame.Tests
{
    public class MilestoneMarkerTests
    {
        private static GameObject Diamond(int milestone) =>
            Object.FindObjectsOfType<RewardMarker>(true).Single(m => m.Ids.Contains(milestone)).gameObject;

        [Fact]
        public void UsedCornerstoneAndWildcardPicksHideTheirDiamonds()
        {
            Host.Start();
            GameHost.Win();
            GameHost.Frame();
            var game = GameIntegration.G;
            var state = GameIntegration.State;
            var rungs = Rules.Milestones(state.ReputationTarget);
            // Past the blueprint, wildcard and stormforged rungs.
            game.ReputationService.AddReputationPoints(rungs[2].Reputation, Eremite.Model.ReputationChangeSource.Quest, "test");
            GameHost.Frame(3);
            Assert.Equal(new[] { rungs[0].Id, rungs[1].Id, rungs[2].Id }, state.ClaimedMilestones);
            Assert.Empty(state.SelectedMilestones);
            Assert.All(rungs.Take(3), rung => Assert.True(Diamond(rung.Id).activeSelf));

            var pick = game.StateService.Cornerstones.currentPicks.Single(p => p.id == state.MilestoneCornerstones[rungs[2].Id]);
            game.CornerstonesService.RewardPicked(pick, pick.options[0]);
            // The wildcard pick is used directly through the effects service, with the biome's
            // first wildcard building.
            game.EffectsService.UseWildcardPick(game.BiomeService.Blueprints.wildcards[0].building);
            GameHost.Frame(3);
            // SelectedMilestones follows the order of use: the rung 2 cornerstone first, then the
            // rung 1 wildcard, while rung 0's diamond stays shown.
            Assert.Equal(new[] { rungs[2].Id, rungs[1].Id }, state.SelectedMilestones);
            Assert.False(Diamond(rungs[1].Id).activeSelf);
            Assert.False(Diamond(rungs[2].Id).activeSelf);
            Assert.True(Diamond(rungs[0].Id).activeSelf);
        }
    }
}
