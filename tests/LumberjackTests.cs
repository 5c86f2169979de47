/*
 * Tests the Lumberjack Hut, a camp whose grove of tree cells is part of its footprint. Its worker
 * cuts the chosen kind of tree, and the camp panel cycles that choice. Harvests are counted per
 * hut and tree, and a full count fells a tree for the stats. The Woodcutters Camp's effects reach
 * the hut. Static helpers used by the tests build a finished building, advance game time until a
 * condition holds, read panel text, and take a milestone cornerstone.
 */
using System;
using System.Linq;
using Eremite;
using Eremite.Buildings;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Obmevik.ExpandedPostgame.Tests
{
    public class LumberjackTests
    {
        // A won settlement in its postgame, with the building placed at (4, 4) through the game's path and finished.
        internal static T Built<T>(string model) where T : Building
        {
            Host.Start();
            GameHost.Win();
            GameHost.Frame();
            // Started confirms that Win and one frame opened the postgame before the blueprint is
            // taken.
            Assert.True(GameIntegration.State.Started);
            GameHost.TakeBlueprint(model);
            var building = (T)GameHost.Place(model, new Vector2Int(4, 4));
            // Construction is awaited through Until rather than a fixed frame count.
            Until(building.IsFinished);
            return building;
        }

        // Game seconds pass, one a frame, until the condition holds.
        internal static void Until(Func<bool> done)
        {
            // At most 300 frames of one game second each; the closing assert fails the test if the
            // condition never holds.
            for (int i = 0; i < 300 && !done(); i++) GameHost.Frame(1, 1f);
            Assert.True(done());
        }

        /// <summary>
        /// A wrong path makes Find return null, so GetComponent on it throws instead of returning
        /// empty text.
        /// </summary>
        internal static string Text(Transform panel, string path) => panel.Find(path).GetComponent<TMP_Text>().text;

        // The postgame's reputation reaches the milestone and the player takes its cornerstone.
        internal static void TakeCornerstone(int rung)
        {
            // The milestone list is derived from the postgame's reputation target, and exactly
            // that rung's reputation is added.
            var milestone = Rules.Milestones(GameIntegration.State.ReputationTarget)[rung];
            GameHost.Services.ReputationService.AddReputationPoints(milestone.Reputation, Eremite.Model.ReputationChangeSource.Quest, "Orders");
            // Waits until the plug-in has recorded which cornerstone pick belongs to the
            // milestone, then takes its first option through the game's service.
            Until(() => GameIntegration.State.MilestoneCornerstones.ContainsKey(milestone.Id));
            var pick = GameHost.Services.StateService.Cornerstones.currentPicks.Single(p => p.id == GameIntegration.State.MilestoneCornerstones[milestone.Id]);
            GameHost.Services.CornerstonesService.RewardPicked(pick, pick.options[0]);
        }

        internal static void Click(Transform panel) => panel.Find("Tree choice").GetComponent<Button>().onClick.Invoke();

        [Fact]
        public void HutWorkerCutsTheChosenTreeInsideTheGroveAndThePanelCyclesIt()
        {
            var hut = Built<Camp>(LumberjackHut.Name);
            var tree = GameHost.PlantTree("Common Tree", new Vector2Int(2, 2));
            var grove = hut.view.RotationParent.Find("Lumberjack Grove");
            // The grove holds one child for each true cell of the layout's tree mask, and the
            // first child is the chosen tree with the "Decorative " prefix.
            Assert.Equal(LumberjackGrove.Layout.Trees.Count(t => t), grove.childCount);
            Assert.Equal("Decorative Common Tree", grove.GetChild(0).name);

            var panel = GameHost.CampPanel();
            GameHost.Select(hut);
            // Selecting the hut shows no camp area, and the game's recipes panel is hidden in
            // favour of the plug-in's Lumberjack Recipes.
            Assert.Null(GameHost.CampView.areaShownFor);
            var recipes = panel.transform.Find("Content/Lumberjack Recipes");
            Assert.False(panel.transform.Find("Content/RecipesPanel").gameObject.activeSelf);
            Assert.Equal(new[] { "Cut Tree", "00:10", "Common Tree", "1" },
                new[] { "Recipe", "Time", "Tree", "Tree outputs/Output/Resource frame/Good/Amount" }.Select(p => Text(recipes, p)));

            var storage = GameHost.Services.StorageService;
            var worker = GameHost.Hire(hut);
            // The worker is hidden before any wood is counted; Until then waits for the first Wood
            // in the settlement's storage.
            Until(() => worker.isHidden);
            Until(() => storage.GetAmount("Wood") == 1);
            // After the first cut the choice switches to Old Tree, and the grove's decoration
            // follows at once.
            Click(recipes);
            Assert.Equal("Old Tree", Text(recipes, "Tree"));
            Assert.Equal("Decorative Old Tree", hut.view.RotationParent.Find("Lumberjack Grove").GetChild(0).name);
            Until(() => storage.GetAmount("Wood") == 2);
            // Harvests are kept under keys of the form "hutId|tree", so each kind has its own
            // count: one cut each here.
            Assert.Equal(new[] { 1, 1 }, new[] { "Common Tree", "Old Tree" }.Select(t => GameIntegration.State.LumberjackHarvests[hut.Id + "|" + t]));
            // The tree planted at (2, 2) ends with 10 charges.
            Assert.Equal(10, tree.charges);
            Assert.Empty(EngineHost.Errors);
        }

        [Fact]
        public void AFullCountOfHarvestsFellsTheTreeForTheStatsAndTheCornerstoneTrackers()
        {
            var hut = Built<Camp>(LumberjackHut.Name);
            // The epic cornerstone pays an amber for each tree cut down.
            TakeCornerstone(4);
            var services = GameHost.Services;
            // The camp's speed reaches the hut: a cut takes a game second.
            services.StateService.Effects.buildingProductionRate["Woodcutters Camp"] = 9f;
            GameHost.Hire(hut);
            // The first nine cuts leave the stats and the amber untouched; the tenth fells a tree,
            // raising resourcesRemoved and amber by one each.
            Until(() => services.StorageService.GetAmount("Wood") == 9);
            Assert.Equal((0, 0), (services.StateService.Stats.resourcesRemoved, services.StorageService.GetAmount("Amber")));
            Until(() => services.StorageService.GetAmount("Wood") == 10);
            Assert.Equal((1, 1), (services.StateService.Stats.resourcesRemoved, services.StorageService.GetAmount("Amber")));
            // The full count resets the hut's Common Tree harvests to 0.
            Assert.Equal(0, GameIntegration.State.LumberjackHarvests[hut.Id + "|Common Tree"]);
        }

        [Fact]
        public void CuttingInBatchesLeavesTheWoodInTheHut()
        {
            var hut = Built<Camp>(LumberjackHut.Name);
            // With a Beaver hired, the cut Wood stays in the hut's own storage, and the
            // settlement's storage still holds none.
            GameHost.Hire(hut, "Beaver");
            Until(() => hut.ProductionStorage.goods.TryGetValue("Wood", out int wood) && wood == 1);
            Assert.Equal(0, GameHost.Services.StorageService.GetAmount("Wood"));
        }

        [Fact]
        public void TheGroveIsTheFootprintAndItsExitPassageMustStayClear()
        {
            Host.Start();
            var map = GameHost.Services.MapService;
            // The entrance faces down: the passage leaves the core at column 7 and runs to row 0 of the 14x14 grove.
            GameHost.PlantTree("Common Tree", new Vector2Int(4 + 7, 4));
            GameHost.TakeBlueprint(LumberjackHut.Name);
            Assert.Null(GameHost.Place(LumberjackHut.Name, new Vector2Int(4, 4)));
            // A glade field at (37, 6) lies in the passage of a hut at (30, 4), so that placement
            // is refused too.
            GameHost.Services.StateService.World.glades.Add(new Eremite.Model.State.GladeState { fields = { new Vector2Int(30 + 7, 6) } });
            Assert.Null(GameHost.Place(LumberjackHut.Name, new Vector2Int(30, 4)));

            // A tree on a corner cell outside the grove's circle stands beside the hut.
            var corner = GameHost.PlantTree("Old Tree", new Vector2Int(4, 20));
            var hut = GameHost.Place(LumberjackHut.Name, new Vector2Int(4, 20));
            Assert.NotNull(hut);
            Assert.Same(corner, map.GetObjectOn(new Vector2Int(4, 20)));
            // The grove's tree cells are the hut's; the passage beside them stays free.
            Assert.Same(hut, map.GetObjectOn(new Vector2Int(4 + 8, 20)));
            // (12, 20) is column 8 of row 0, a tree cell owned by the hut, while column 7 of the
            // same row is passage and holds nothing.
            Assert.Null(map.GetObjectOn(new Vector2Int(4 + 7, 20)));
            // The scaffolding rings the whole grove, past the game's limit of 20 edge cells.
            Assert.True(hut.GetComponentInChildren<Eremite.Buildings.Scaffoldings.ScaffoldingConstructionAnimator>().edges.Count > 20);
        }

        [Fact]
        public void TheTreeChoiceWrapsAndWithOneTreeTheButtonOnlyShowsTheNotice()
        {
            var hut = Built<Camp>(LumberjackHut.Name);
            var panel = GameHost.CampPanel();
            GameHost.Select(hut);
            var recipes = panel.transform.Find("Content/Lumberjack Recipes");
            Click(recipes);
            Click(recipes);
            // Two clicks bring the choice back to Common Tree, so the forest biome offers two
            // kinds of tree.
            Assert.Equal("Common Tree", Text(recipes, "Tree"));

            var biome = GameHost.Services.BiomeService;
            var forest = biome.Biome;
            // The biome is replaced by an instantiated copy, so dropping the first resource rule
            // leaves the original asset untouched.
            biome.Biome = UnityEngine.Object.Instantiate(forest);
            biome.Biome.mapResources = new Eremite.Model.Generator.MapResourcesModel { resourcesRules = forest.mapResources.resourcesRules.Skip(1).ToArray() };
            GameHost.Frame(5);
            // With one kind of tree left, the panel and the grove show Old Tree within 5 frames.
            Assert.Equal("Old Tree", Text(recipes, "Tree"));
            Assert.Equal("Decorative Old Tree", hut.view.RotationParent.Find("Lumberjack Grove").GetChild(0).name);
            Click(recipes);
            // The click does not change the stored choice, which stays Common Tree; it only shows
            // the notice.
            Assert.Equal("Common Tree", GameIntegration.State.LumberjackTreeChoices[hut.Id]);
            Assert.True(recipes.Find("Single tree notice").gameObject.activeSelf);
            // After 41 frames the notice is hidden again.
            GameHost.Frame(41);
            Assert.False(recipes.Find("Single tree notice").gameObject.activeSelf);
        }

        [Fact]
        public void TheWoodcuttersCampsBonusesAndPerksReachTheHutAndTheTreeAlertsLeaveItAlone()
        {
            var hut = Built<Camp>(LumberjackHut.Name);
            var services = GameHost.Services;
            // The content's effects for the Woodcutters Camp, applied as the game applies them.
            void Apply(string effect) => GameHost.Settings.GetEffect("Woodcutters Camp " + effect).Apply();
            Apply("Bonus");
            var panel = GameHost.CampPanel();
            GameHost.Select(hut);
            // With the Bonus applied, the cut time shown drops from 00:10 to 00:05.
            Assert.Equal("00:05", Text(panel.transform, "Content/Lumberjack Recipes/Time"));
            Apply("Storage");
            // Storage capacity is the model's capacity plus 5.
            Assert.Equal(hut.model.storageCapacity + 5, hut.ProductionStorage.capacity);
            var worker = GameHost.Hire(hut);
            Apply("Workers' Perk");
            // The workers' perk reaches the worker hired before it was applied, and the hut perk
            // lands in the hut's state.
            Assert.Equal(new[] { "Woodcutters Camp Know-how" }, worker.perks);
            Apply("Perk");
            Assert.Equal(new[] { "Woodcutters Camp Tools" }, hut.state.perks);
            Until(() => services.StorageService.GetAmount("Wood") > 0);
            // The first Wood to arrive comes as 2, and the hut's storage holds 3 Herbs.
            Assert.Equal(2, services.StorageService.GetAmount("Wood"));
            Assert.Equal(3, hut.ProductionStorage.goods["Herbs"]);
            // A worker hired after the effect also gets the know-how perk.
            Assert.Equal(new[] { "Woodcutters Camp Know-how" }, GameHost.Hire(hut).perks);
            // No alert is raised for the hut.
            Assert.Empty(GameHost.Alerts);
        }
    }
}
