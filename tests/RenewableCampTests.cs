/*
 * Checks the renewable camps, which gather from a chosen virtual node instead of the deposits on
 * the map. The helpers imported from LumberjackTests build a camp, wait, and read or click the
 * Sustainable Recipes section, which Panel returns in place of the game's recipe list. The tests
 * follow per-node harvest counts in GameIntegration.State, and the deposit statistics recorded
 * when a full count of virtual charges is used. They also cover node-choice cycling with its biome
 * edge cases, and how source-camp effects, overlays and deposit tooltips treat the camps.
 */
using System.Linq;
using Eremite;
using Eremite.Buildings;
using UnityEngine;
using Xunit;
using static Obmevik.ExpandedPostgame.Tests.LumberjackTests;

namespace Obmevik.ExpandedPostgame.Tests
{
    public class RenewableCampTests
    {
        /// <summary>
        /// Builds the camp kind with the given title. First throws if no kind has that title.
        /// </summary>
        private static GathererHut Camp(string title) => Built<GathererHut>(SustainableCamps.Kinds.First(k => k.Title == title).Name);

        /// <summary>
        /// Selecting the camp fills the gatherer hut panel. The game's own recipes panel must be
        /// hidden, and the sustainable section that replaces it is returned.
        /// </summary>
        private static Transform Panel(GathererHut camp)
        {
            var panel = GameHost.GathererHutPanel();
            GameHost.Select(camp);
            Assert.False(panel.transform.Find("Content/RecipesPanel").gameObject.activeSelf);
            return panel.transform.Find("Content/Sustainable Recipes");
        }

        /// <summary>
        /// Returns the name of the first node model shown on the camp, so tests can check that the
        /// visible decoration follows the chosen node.
        /// </summary>
        private static string Decoration(GathererHut camp) => camp.view.RotationParent.Find("Renewable Nodes").GetChild(0).name;

        [Fact]
        public void ForagersGardenGathersTheChosenNodeWithoutTouchingTheDepositsOnTheMap()
        {
            var garden = Camp("Forager's Garden");
            // A real deposit nearby lets the test show that the garden leaves it untouched.
            var deposit = GameHost.PlaceDeposit("Large Berries Deposit", new Vector2Int(2, 12));
            var recipes = Panel(garden);
            // The garden starts on the large berries deposit with a 10 second recipe.
            Assert.Equal(new[] { "Gather resources", "00:10", "Large Berries Deposit" }, new[] { "Recipe", "Time", "Tree" }.Select(p => Text(recipes, p)));
            Assert.Equal("Large Berries Deposit", Decoration(garden));

            var storage = GameHost.Services.StorageService;
            GameHost.Hire(garden);
            Until(() => storage.GetAmount("Berries") == 1);
            // After the first berry, clicking switches the choice to the herbs node, and the
            // decoration follows.
            Click(recipes);
            Assert.Equal("Large Herbs Deposit", Text(recipes, "Tree"));
            Assert.Equal("Large Herbs Deposit", Decoration(garden));
            Until(() => storage.GetAmount("Herbs") == 1);
            // The map deposit still has 10 charges, so the garden never drew from it.
            Assert.Equal(10, deposit.charges);
            // Harvests are counted separately for each camp and node, under the key "camp id|node
            // name".
            Assert.Equal(new[] { 1, 1 }, new[] { "Berries", "Herbs" }.Select(g => GameIntegration.State.SustainableHarvests[garden.Id + "|Large " + g + " Deposit"]));
            Assert.Empty(EngineHost.Errors);
        }

        [Fact]
        public void AFullCountOfVirtualChargesDepletesTheNodeForTheStatsAndTheTrackers()
        {
            var yard = Camp("Materials Yard");
            // The legendary cornerstone pays an amber for each deposit used up.
            TakeCornerstone(5);
            var services = GameHost.Services;
            var stats = services.StateService.Stats;
            // Reed's source camp sets the speed: a harvest a game second. Deposits hold two extra charges.
            services.StateService.Effects.buildingProductionRate["Harvester Camp"] = 9f;
            services.StateService.Effects.rawDepositsChargesBonus[Eremite.Model.ResourceSize.Large] = 2;
            GameHost.Hire(yard);
            // Every harvest counts as a used charge. At the 12th, a full count with the bonus of
            // 2, the node counts once as removed and depleted, and the cornerstone pays one amber.
            Until(() => services.StorageService.GetAmount("Reed") == 11);
            Assert.Equal((11, 0, 0), (stats.depositsChargesUsed, stats.depositsRemoved, services.StorageService.GetAmount("Amber")));
            Until(() => services.StorageService.GetAmount("Reed") == 12);
            Assert.Equal((12, 1, 1), (stats.depositsChargesUsed, stats.depositsRemoved, services.StorageService.GetAmount("Amber")));
            Assert.Equal(1, stats.depositsDepleted["Large Reed Deposit"]);
        }

        [Fact]
        public void TheNodeChoiceWrapsOffersTheLakeAOneNodeCampOnlyShowsTheNoticeAndANodelessBiomeRaisesTheAlert()
        {
            var yard = Camp("Materials Yard");
            var recipes = Panel(yard);
            // Two clicks run past the last node and wrap back to the first, the large reed
            // deposit.
            Click(recipes);
            Click(recipes);
            Assert.Equal("Large Reed Deposit", Text(recipes, "Tree"));

            // The lodge gathers the biome's lake as the fishing hut's node.
            GameHost.TakeBlueprint(SustainableCamps.Kinds.First(k => k.Title == "Wildlife Lodge").Name);
            var lodge = (GathererHut)GameHost.Place(SustainableCamps.Kinds.First(k => k.Title == "Wildlife Lodge").Name, new Vector2Int(30, 4));
            // The lodge must finish building before its panel is opened.
            Until(lodge.IsFinished);
            recipes = Panel(lodge);
            // The lodge starts on the fish lake, then the first click moves it on to the meat
            // deposit.
            Assert.Equal("Fish Lake", Text(recipes, "Tree"));
            GameHost.Hire(lodge);
            Until(() => GameHost.Services.StorageService.GetAmount("Fish") == 1);
            Click(recipes);
            Assert.Equal("Large Meat Deposit", Text(recipes, "Tree"));

            var biome = GameHost.Services.BiomeService;
            var lake = biome.Biome.gladesDeposits.levels[0].chances.Where(c => c.deposit is Eremite.Model.LakeModel).ToArray();
            // The biome is copied before it is changed, so the shared asset stays as it was. The
            // copy's glade deposits are then cut down to the lake chances only.
            biome.Biome = Object.Instantiate(biome.Biome);
            biome.Biome.gladesDeposits = new Eremite.WorldMap.GladesDepositsModel { levels = new[] { new Eremite.WorldMap.DepositsLevelModel { chances = lake } } };
            // With only the lake left, clicking shows the single-node notice, and the saved choice
            // stays on the meat deposit.
            Click(Panel(lodge));
            Assert.True(recipes.Find("Single tree notice").gameObject.activeSelf);
            Assert.Equal("Large Meat Deposit", GameIntegration.State.SustainableNodeChoices[lodge.Id]);

            // An empty glade deposits model leaves no eligible nodes. The panel says so, and the
            // next frame raises the no-deposits alert.
            biome.Biome = Object.Instantiate(biome.Biome);
            biome.Biome.gladesDeposits = new Eremite.WorldMap.GladesDepositsModel();
            Panel(lodge);
            Assert.Equal("No eligible nodes in this biome", Text(recipes, "Tree"));
            GameHost.Frame();
            Assert.Contains("No deposits in range", GameHost.Alerts);
        }

        [Fact]
        public void SourceCampBonusesAndPerksApplyAndOverlaysAndDepositSourcesLeaveTheCampsOut()
        {
            var garden = Camp("Forager's Garden");
            var services = GameHost.Services;
            // Applies an effect from the settings, looked up by name.
            void Apply(string effect) => GameHost.Settings.GetEffect(effect).Apply();
            // Each node's good takes the bonus of the source camp that gathers it.
            Apply("Herbalist's Camp Bonus");
            var recipes = Panel(garden);
            // The Herbalist's bonus leaves the berries recipe at 00:10, because berries come from
            // the Forager's Camp.
            Assert.Equal("00:10", Text(recipes, "Time"));
            // Storage effects from both source camps apply, and capacity ends 5 above the model
            // value.
            Apply("Forager's Camp Storage");
            Apply("Herbalist's Camp Storage");
            Assert.Equal(garden.model.storageCapacity + 5, garden.ProductionStorage.capacity);
            var worker = GameHost.Hire(garden);
            // Worker perks land on the hired worker, and building perks land on the camp's state.
            Apply("Forager's Camp Workers' Perk");
            Apply("Herbalist's Camp Perk");
            Assert.Equal(new[] { "Forager's Camp Know-how" }, worker.perks);
            Assert.Equal(new[] { "Herbalist's Camp Tools" }, garden.state.perks);
            Until(() => services.StorageService.GetAmount("Berries") == 1);
            Click(recipes);
            // With herbs chosen, the Herbalist's bonus brings the recipe time down to 00:05.
            Assert.Equal("00:05", Text(recipes, "Time"));
            Until(() => services.StorageService.GetAmount("Herbs") > 0);
            Assert.Equal(2, services.StorageService.GetAmount("Herbs"));
            // Herbs come with berries, and with the Herbalist's Camp's extra bonus.
            Assert.Equal(3, garden.ProductionStorage.goods["Berries"]);
            // A worker hired later receives the worker perk as well.
            Assert.Equal(new[] { "Forager's Camp Know-how" }, GameHost.Hire(garden).perks);

            // Neither an area request nor a highlight is set on the hut view at this point.
            Assert.Null(GameHost.GathererHutView.areaRequestedFor ?? GameHost.GathererHutView.highlighted);
            // Planning a second garden beside a deposit marks none; the deposit's sources leave the camps out.
            var deposit = GameHost.PlaceDeposit("Large Berries Deposit", new Vector2Int(2, 12));
            GameHost.Place(garden.ModelName, new Vector2Int(12, 12));
            Assert.Empty(GameHost.GathererHutPlanOverlay.highlighted);
            GameHost.Select(deposit);
            // The deposit's tooltip lists the Forager's Camp as its only source.
            Assert.Equal("Forager's Camp", Text(GameHost.DepositTooltip.transform, "Sources"));
        }
    }
}
