/*
 * Tests two buildings the plug-in adds. Geyser spawners leave a spring of their own kind on their
 * field once built. Fertile soil is placed by dragging across tiles, turns each accepted grass
 * tile fertile, and then leaves the map. Each test starts the host, wins, and runs one frame
 * before placing anything.
 */
using System.Collections.Generic;
using System.Linq;
using Eremite;
using Eremite.Buildings;
using Eremite.Model;
using Eremite.View.HUD.Construction;
using UnityEngine;
using Xunit;

namespace Obmevik.ExpandedPostgame.Tests
{
    public class GeyserSoilTests
    {
        [Fact]
        public void GeyserSpawnerLeavesASpringOfItsKindOnItsField()
        {
            Host.Start();
            GameHost.Win();
            GameHost.Frame();
            var springs = GameIntegration.G.SpringsService;
            var field = new Vector2Int(30, 30);
            GameHost.TakeBlueprint("obmevik.expandedpostgame_StormGeyser");
            Assert.NotNull(GameHost.Place("obmevik.expandedpostgame_StormGeyser", field));
            // The same spawner is refused at (4, 4), where Place returns null, though it is
            // accepted at (30, 30).
            Assert.Null(GameHost.Place("obmevik.expandedpostgame_StormGeyser", new Vector2Int(4, 4)));
            // 301 frames let the spawner build, after which the spring on its field is a Storm
            // Spring.
            GameHost.Frame(301);
            Assert.Equal("Storm Spring", springs.springs[field].Name);
            GameHost.TakeBlueprint("obmevik.expandedpostgame_DrizzleGeyser");
            // A site whose fields are still taken (here by itself, unbuilt) gets no spring.
            var site = GameHost.Place("obmevik.expandedpostgame_DrizzleGeyser", new Vector2Int(36, 30));
            ((SpawnerModel)site.model).effects[0].Apply(EffectContextType.Building, site.ModelName, site.Id);
            Assert.False(springs.springs.ContainsKey(site.Field));
        }

        [Fact]
        public void DraggedFertileSoilTakesEachValidGrassTileOnce()
        {
            Host.Start();
            GameHost.Win();
            GameHost.Frame();
            var panel = Object.FindObjectOfType<BuildingsPanel>();
            panel.StartPlacing(GameHost.Settings.GetBuilding(ExperimentalBlueprints.SoilName));
            GameHost.PlaceOre(new Vector2Int(4, 2), 5);
            // The drag repeats (3, 2), crosses ore at (4, 2) and reaches (30, 2) and (60, 2). Only
            // (2, 2) and (3, 2) receive soil, each once.
            var tiles = new List<Vector2Int> { new(2, 2), new(3, 2), new(3, 2), new(4, 2), new(30, 2), new(60, 2) };
            panel.request.Place(tiles);
            // Placing the dragged tiles ends the placement request.
            Assert.Null(panel.request);
            var soil = GameIntegration.G.BuildingsService.Buildings.Values.Where(b => b.ModelName == ExperimentalBlueprints.SoilName);
            Assert.Equal(new[] { new Vector2Int(2, 2), new Vector2Int(3, 2) }, soil.Select(b => b.Field).OrderBy(f => f.x));
            GameHost.Frame(301);
            Assert.True(GameIntegration.G.MapService.GetField(new Vector2Int(3, 2)).fertileSoil);
            // soil is a lazy query evaluated again here, so an empty result means every soil
            // building has gone after it made its field fertile.
            Assert.Empty(soil);
        }
    }
}
