/*
 * Tests the experimental blueprint card bought with amber. The card opens a pick of three
 * still-locked buildings that the plug-in adds, each marked with the set "Experimental". That pick
 * refuses rerolls and extensions, is topped up when a blueprint is taken meanwhile, and waits in a
 * queue while another pick is open. Postgame() builds an outpost and stores 150 amber, which the
 * first test shows is exactly one card's price.
 */
using System.Linq;
using Eremite;
using Eremite.Buildings;
using Eremite.Model;
using UnityEngine;
using Xunit;

namespace Obmevik.ExpandedPostgame.Tests
{
    public class ExperimentalPickTests
    {
        // A postgame settlement with a finished outpost and the amber for one experimental card.
        private static void Postgame()
        {
            Host.Start();
            GameHost.Win();
            GameHost.Frame();
            GameHost.Place(GameIntegration.OutpostName, new Vector2Int(4, 4));
            GameHost.Frame(11);
            // 150 amber: with one removed, Buy fails, and with it restored, Buy succeeds and
            // leaves 0.
            GameIntegration.G.StorageService.Store(new Good("Amber", 150), StorageOperationType.Base);
        }

        [Fact]
        public void ExperimentalCardOffersLockedAddedBuildingsWithoutRerollOrExtend()
        {
            Postgame();
            var rewards = GameIntegration.G.ReputationRewardsService;
            var state = GameIntegration.G.StateService.ReputationRewards;
            // One reroll and one extension are available, so the later false results come from the
            // experimental pick itself, not from none being left.
            rewards.rerollsLeft = rewards.extendsLeft = 1;
            GameIntegration.G.StorageService.Remove(new Good("Amber", 1), StorageOperationType.Base);
            ExperimentalBlueprints.Buy();
            // Buy reports a refusal through GameIntegration.Message; after a successful purchase
            // the message is empty.
            Assert.Equal("Not enough amber.", GameIntegration.Message);
            GameIntegration.G.StorageService.Store(new Good("Amber", 1), StorageOperationType.Base);
            ExperimentalBlueprints.Buy();
            Assert.Equal("", GameIntegration.Message);

            // Every building the plug-in adds, including the geysers and the sustainable camps;
            // every offered option must be one of them.
            var added = new[] { "Homestead", "Rainpunk Foundry", "Finesmith", LumberjackHut.Name, DeepMine.Name, ExperimentalBlueprints.SoilName }.Concat(GeyserBlueprints.Names)
                .Concat(SustainableCamps.Kinds.Select(k => k.Name)).ToArray();
            var offered = state.currentPick.options;
            Assert.Equal(3, offered.Count);
            Assert.All(offered, o => Assert.Contains(o.building, added));
            Assert.All(offered, o => Assert.Equal("Experimental", o.set));
            Assert.Equal(0, GameIntegration.G.StorageService.GetAmount("Amber"));
            Assert.False(rewards.CanAffordReroll());
            Assert.False(rewards.CanExtend());
            var before = offered.Select(o => o.building).ToArray();
            // Reroll and Extend are called anyway, and the offered buildings stay the same, in the
            // same order.
            rewards.Reroll();
            rewards.Extend();
            Assert.Equal(before, state.currentPick.options.Select(o => o.building));
            // A blueprint taken meanwhile leaves the open pick, which is topped up from the locked ones.
            GameHost.TakeBlueprint(before[1]);
            GameHost.Frame();
            Assert.Equal(3, offered.Count);
            Assert.DoesNotContain(before[1], offered.Select(o => o.building));
            Assert.All(offered, o => Assert.Equal("Experimental", o.set));

            var picked = GameHost.Settings.GetBuilding(offered[0].building);
            // Picking an option unlocks that building and leaves the queue empty, so the bought
            // card is used up.
            rewards.SetRewardAsPicked(offered[0]);
            Assert.True(GameIntegration.G.GameContentService.IsUnlocked(picked));
            Assert.Empty(GameIntegration.State.ExperimentalBlueprintQueue);

            // With one locked building left, one card is sold: a second would have nothing to offer.
            foreach (var name in added.Where(n => !GameIntegration.G.GameContentService.IsUnlocked(GameHost.Settings.GetBuilding(n))).Skip(1))
                GameHost.TakeBlueprint(name);
            GameIntegration.G.StorageService.Store(new Good("Amber", 1000), StorageOperationType.Base);
            ExperimentalBlueprints.Buy();
            ExperimentalBlueprints.Buy();
            Assert.Equal(new[] { true }, GameIntegration.State.ExperimentalBlueprintQueue);
            // Single() also asserts that the last pick offers exactly the one remaining building.
            rewards.SetRewardAsPicked(state.currentPick.options.Single());

            // A normal wild pick afterwards is the game's own.
            rewards.GrantWildPick();
            Assert.All(state.currentPick.options, o => Assert.Null(o.set));
            Assert.True(rewards.CanAffordReroll());
        }

        [Fact]
        public void ExperimentalCardBoughtDuringAnOpenPickIsOfferedAfterItStillLocked()
        {
            Postgame();
            var rewards = GameIntegration.G.ReputationRewardsService;
            var state = GameIntegration.G.StateService.ReputationRewards;
            rewards.rerollsLeft = 1;
            rewards.GrantWildPick();
            // A card bought while the wild pick is open does not replace it. Its pick opens one
            // frame after the wild pick is taken, and it still blocks rerolls although one is
            // left.
            ExperimentalBlueprints.Buy();
            Assert.All(state.currentPick.options, o => Assert.Null(o.set));

            rewards.SetRewardAsPicked(state.currentPick.options[0]);
            GameHost.Frame();
            Assert.All(state.currentPick.options, o => Assert.Equal("Experimental", o.set));
            Assert.False(rewards.CanAffordReroll());
        }
    }
}
