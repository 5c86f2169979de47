using System.Linq;
using Eremite;
using Eremite.Buildings;
using Eremite.Characters.Villagers;
using Eremite.Model;
using Eremite.Model.Effects;
using Eremite.Services.Monitors;
using Eremite.View.HUD;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Obmevik.ExpandedPostgame.Tests
{
    public class DeepMineTests
    {
        // A postgame settlement with a finished, staffed Deep Mine on bare ground.
        private static Mine Postgame()
        {
            Host.Start();
            GameHost.Win();
            GameHost.Frame();
            GameHost.TakeBlueprint(DeepMine.Name);
            var mine = (Mine)GameHost.Place(DeepMine.Name, new Vector2Int(30, 10));
            GameHost.Hire(mine);
            GameHost.Frame(11);
            return mine;
        }

        [Fact]
        public void DeepMineMinesItsSelectedResourceWithoutOreAndCyclesOnItsSwapButton()
        {
            var mine = Postgame();
            Assert.True(mine.IsFinished());
            Assert.False(new MinesMonitor().IsActive());
            GameHost.PlaceOre(new Vector2Int(40, 40), 5);
            var overlay = new GameObject("Mine Plan").AddComponent<MinePlanOverlay>();
            overlay.Show(mine, new[] { new Eremite.View.Field { position = new Vector2Int(40, 40) } });
            Assert.Empty(overlay.highlighted);

            GameHost.Frame(101);
            Assert.Equal(new[] { "Coal" }, mine.ProductionStorage.goods.Keys);
            var panel = GameHost.MinePanel();
            panel.Show(mine);
            var swap = panel.GetComponentsInChildren<Button>(true).First(b => b.name == "Deep Mine Resource" && b.gameObject.activeInHierarchy);
            swap.onClick.Invoke();
            GameHost.Frame(101);
            Assert.Equal(1, mine.ProductionStorage.goods["Coal"]);
            Assert.Equal(1, mine.ProductionStorage.goods["Stone"]);
            Assert.Equal(new[] { "Coal", "Stone" }, mine.GetPossibleProducts());
            swap.onClick.Invoke();
            Assert.True(mine.state.recipes[0].active);
            Assert.False(mine.state.recipes[1].active);
        }

        [Fact]
        public void DeepMineTakesTheMinesBonusesPerksAndUpgrades()
        {
            var mine = Postgame();
            var game = GameIntegration.G;
            var regular = GameHost.Settings.GetBuilding("Mine");
            game.StateService.Effects.buildingProductionBonus["Mine"] = 1f;
            game.StateService.Effects.buildingProductionRate["Mine"] = 1f;
            int capacity = mine.ProductionStorage.capacity;
            game.EffectsService.GrantBuildingStorageCapacity("Mine", 5);
            Assert.Equal(capacity + 5, mine.ProductionStorage.capacity);
            GameHost.Frame(51);
            Assert.Equal(2, mine.ProductionStorage.goods["Coal"]);

            var perk = ScriptableObject.CreateInstance<RecordingPerk>();
            var effect = ScriptableObject.CreateInstance<BuildingPerkEffectModel>();
            effect.building = regular;
            effect.perk = perk;
            effect.Apply();
            Assert.Equal(new Building[] { mine }, perk.buildings);
            var villagerPerk = ScriptableObject.CreateInstance<VillagerPerkModel>();
            villagerPerk.name = "Steady Hands";
            game.WorkplacesService.AddPerk(regular, villagerPerk);
            Assert.Contains("Steady Hands", game.VillagersService.Villagers.Values.Single(v => v.GetWorkplace() == mine).perks);

            // The charge upgrade becomes the driller; the composite keeps only its other perks.
            var options = DeepMine.Model.levels[0].options;
            Assert.Equal(DeepMine.Name + "_Automaton", ((AutomatonBuildingPerkModel)options[0]).model.name);
            Assert.Equal(new[] { "Better Picks" }, ((DeepMineUpgrade)options[1]).Perks.Select(p => p.Name));
        }

        public class RecordingPerk : BuildingPerkModel
        {
            public System.Collections.Generic.List<Building> buildings = new();
            protected override void OnApply(Building building) => buildings.Add(building);
        }
    }
}
