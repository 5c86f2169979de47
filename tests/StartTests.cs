/*
 * Starts the hosted game once, then checks the returned log, engine errors and game settings to
 * confirm that the outpost and the other added buildings, orders and rewards were registered.
 */
using System.Linq;
using Eremite;
using Eremite.Buildings;
using UnityEngine;
using Xunit;

namespace Obmevik.ExpandedPostgame.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartRegistersEveryAddedModelInTheGamesContentWithNoError()
        {
            var log = Host.Start();
            Assert.Contains("Registered Citadel Outpost.", log);
            Assert.DoesNotContain("[Error", log);
            Assert.Empty(EngineHost.Errors);
            // The packaged art was read, not the fallback.
            Assert.Contains("Citadel Outpost original mesh", log);
            Assert.DoesNotContain("packaged texture", log, System.StringComparison.OrdinalIgnoreCase);
            var settings = GameHost.Settings;
            var outpost = (InstitutionModel)settings.GetBuilding(GameIntegration.OutpostName);
            Assert.Contains(outpost, settings.Institutions);
            // Both order and amounts matter, because the sequence of name-amount strings must
            // match exactly.
            Assert.Equal(new[] { "Planks 60", "Bricks 30", "Fabric 30" }, outpost.requiredGoods.Select(g => g.Name + " " + g.amount));
            var added = new[] { GameIntegration.OutpostName, LumberjackHut.Name, ExperimentalBlueprints.SoilName, DeepMine.Name }
                .Concat(GeyserBlueprints.Names).Concat(SustainableCamps.Kinds.Select(k => k.Name)).ToArray();
            // Ten distinct names means no added building reuses another's name, so each lookup
            // below reaches a different model.
            Assert.Equal(10, added.Distinct().Count());
            // The prefab's model must be the very object that settings return for that name.
            foreach (var name in added) Assert.Same(settings.GetBuilding(name), settings.GetBuilding(name).prefab.model);
            // Counts only the orders the postgame module owns, so the game's own orders don't
            // affect the 17.
            Assert.Equal(17, settings.orders.Count(o => PostgameOrdersModels.Owns(o.Name)));
            Assert.Equal(51, settings.effects.Count(e => e is CityOrderReward));
            // The settlement's frame bound its postgame state.
            Assert.NotNull(GameIntegration.State);
        }
    }
}
