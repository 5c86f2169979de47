using System.Linq;
using Eremite;
using Eremite.Buildings;
using Eremite.Controller.Effects;
using Eremite.Services.Monitors;
using UnityEngine;
using Xunit;
using static Obmevik.ExpandedPostgame.Tests.LumberjackTests;

namespace Obmevik.ExpandedPostgame.Tests
{
    public class RenewableCampTests
    {
        private static GathererHut Camp(string title) => Built<GathererHut>(SustainableCamps.Kinds.First(k => k.Title == title).Name);

        private static Transform Panel(GathererHut camp)
        {
            var panel = GameHost.GathererHutPanel();
            panel.Show(camp);
            Assert.False(panel.transform.Find("Content/RecipesPanel").gameObject.activeSelf);
            return panel.transform.Find("Content/Sustainable Recipes");
        }

        private static string Decoration(GathererHut camp) => camp.view.RotationParent.Find("Renewable Nodes").GetChild(0).name;

        [Fact]
        public void ForagersGardenGathersTheChosenNodeWithoutTouchingTheDepositsOnTheMap()
        {
            var garden = Camp("Forager's Garden");
            var deposit = GameHost.PlaceDeposit("Large Berries Deposit", new Vector2Int(2, 12));
            var recipes = Panel(garden);
            Assert.Equal(new[] { "Gather resources", "00:10", "Large Berries Deposit" }, new[] { "Recipe", "Time", "Tree" }.Select(p => Text(recipes, p)));
            Assert.Equal("Large Berries Deposit", Decoration(garden));

            var storage = GameHost.Services.StorageService;
            GameHost.Hire(garden);
            Until(() => storage.GetAmount("Berries") == 1);
            Click(recipes);
            Assert.Equal("Large Herbs Deposit", Text(recipes, "Tree"));
            Assert.Equal("Large Herbs Deposit", Decoration(garden));
            Until(() => storage.GetAmount("Herbs") == 1);
            Assert.Equal(10, deposit.charges);
            Assert.Equal(new[] { 1, 1 }, new[] { "Berries", "Herbs" }.Select(g => GameIntegration.State.SustainableHarvests[garden.Id + "|Large " + g + " Deposit"]));
            Assert.Empty(EngineHost.Errors);
        }

        [Fact]
        public void AFullCountOfVirtualChargesDepletesTheNodeForTheStatsAndTheTrackers()
        {
            var yard = Camp("Materials Yard");
            var tracker = new DepositDepletedTracker();
            new DepositDepletedMonitor().AddHandle(tracker);
            var services = GameHost.Services;
            var stats = services.StateService.Stats;
            // Reed's source camp sets the speed: a harvest a game second. Deposits hold two extra charges.
            services.StateService.Effects.buildingProductionRate["Harvester Camp"] = 9f;
            services.StateService.Effects.rawDepositsChargesBonus[Eremite.Model.ResourceSize.Large] = 2;
            GameHost.Hire(yard);
            Until(() => services.StorageService.GetAmount("Reed") == 11);
            Assert.Equal((11, 0, 0), (stats.depositsChargesUsed, stats.depositsRemoved, tracker.amount));
            Until(() => services.StorageService.GetAmount("Reed") == 12);
            Assert.Equal((12, 1, 1), (stats.depositsChargesUsed, stats.depositsRemoved, tracker.amount));
            Assert.Equal(1, stats.depositsDepleted["Large Reed Deposit"]);
        }

        [Fact]
        public void TheNodeChoiceWrapsAOneNodeCampOnlyShowsTheNoticeAndANodelessBiomeRaisesTheAlert()
        {
            var yard = Camp("Materials Yard");
            var recipes = Panel(yard);
            Click(recipes);
            Click(recipes);
            Assert.Equal("Large Reed Deposit", Text(recipes, "Tree"));

            GameHost.TakeBlueprint(SustainableCamps.Kinds.First(k => k.Title == "Wildlife Lodge").Name);
            var lodge = (GathererHut)GameHost.Place(SustainableCamps.Kinds.First(k => k.Title == "Wildlife Lodge").Name, new Vector2Int(30, 4));
            recipes = Panel(lodge);
            Assert.Equal("Large Meat Deposit", Text(recipes, "Tree"));
            Click(recipes);
            Assert.True(recipes.Find("Single tree notice").gameObject.activeSelf);
            Assert.False(GameIntegration.State.SustainableNodeChoices.ContainsKey(lodge.Id));

            var biome = GameHost.Services.BiomeService;
            biome.Biome = Object.Instantiate(biome.Biome);
            biome.Biome.gladesDeposits = new Eremite.WorldMap.GladesDepositsModel();
            Panel(lodge);
            Assert.Equal("No eligible nodes in this biome", Text(recipes, "Tree"));
            Assert.True(new GathererHutsMonitor().HasNoDeposits(lodge));
        }

        [Fact]
        public void SourceCampBonusesAndPerksApplyAndOverlaysAndDepositSourcesLeaveTheCampsOut()
        {
            var garden = Camp("Forager's Garden");
            var services = GameHost.Services;
            var effects = services.StateService.Effects;
            // Each node's good takes the bonus of the source camp that gathers it.
            effects.buildingProductionBonus["Herbalist's Camp"] = 1f;
            effects.buildingProductionRate["Herbalist's Camp"] = 1f;
            var recipes = Panel(garden);
            Assert.Equal("00:10", Text(recipes, "Time"));
            services.EffectsService.GrantBuildingStorageCapacity("Forager's Camp", 3);
            services.EffectsService.GrantBuildingStorageCapacity("Herbalist's Camp", 5);
            Assert.Equal(garden.model.storageCapacity + 5, garden.ProductionStorage.capacity);
            var worker = GameHost.Hire(garden);
            var perk = ScriptableObject.CreateInstance<Eremite.Characters.Villagers.VillagerPerkModel>();
            perk.name = "Keen Eyes";
            services.WorkplacesService.AddPerk(GameHost.Settings.GetBuilding("Forager's Camp"), perk);
            Assert.Equal(new[] { "Keen Eyes" }, worker.perks);
            Assert.Equal(new[] { "Keen Eyes" }, services.WorkplacesService.GetPerksFor(garden.ModelName));
            Until(() => services.StorageService.GetAmount("Berries") == 1);
            Click(recipes);
            Assert.Equal("00:05", Text(recipes, "Time"));
            Until(() => services.StorageService.GetAmount("Herbs") > 0);
            Assert.Equal(2, services.StorageService.GetAmount("Herbs"));

            var view = new GameObject("Camp view").AddComponent<GathererHutView>();
            view.RequestArea(garden);
            view.RequestHighlight(garden);
            Assert.Null(view.areaRequestedFor ?? view.highlighted);
            var overlay = new GameObject("Plan overlay").AddComponent<Eremite.View.HUD.GathererHutPlanOverlay>();
            overlay.gameObject.SetActive(false);
            overlay.Show(garden);
            Assert.False(overlay.gameObject.activeSelf);
            var tooltip = new GameObject("Deposit tooltip").AddComponent<Eremite.MapObjects.Tooltips.ResourceDepositTooltip>();
            Assert.Equal("Forager's Camp", tooltip.CreateSourcesText(GameHost.Settings.ResourcesDeposits.First(d => d.Name == "Large Berries Deposit")));
        }
    }
}
