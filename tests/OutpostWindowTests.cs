/*
 * Tests the Citadel Outpost window that the plug-in puts into the game's institution panel. Its
 * five icon tabs each show a page of named rows, tiles and action buttons, and the tests click
 * them as a player would. Outpost() starts the host at a given prestige, wins, places the outpost,
 * optionally finishes it, and selects it. The helpers find active rows, tiles and buttons by name
 * or label, and Message reads the page's last active text, where refusals are reported. Each test
 * then checks plug-in state, storage, hostility or picks against what the clicks should have done.
 */
using System.Linq;
using Eremite;
using Eremite.Buildings;
using Eremite.Buildings.UI;
using Eremite.Model;
using Eremite.Model.State;
using Eremite.Services;
using Eremite.View.HUD;
using Eremite.View.HUD.SeasonConditions;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Obmevik.ExpandedPostgame.Tests
{
    public class OutpostWindowTests
    {
        private static PostgameState State => GameIntegration.State;
        private static GameServices Game => GameHost.Services;
        /// <summary>
        /// Content and Page are looked up on every access, so they see children the window adds or
        /// removes between steps.
        /// </summary>
        private static Transform Content => GameHost.InstitutionPanel.transform.Find("Content");
        private static Transform Page => Content.Find("Citadel Outpost pages/Page content");

        // A won settlement in its postgame with a Citadel Outpost, its panel opened by the player.
        private static Institution Outpost(int prestige = 0, bool finished = true)
        {
            Host.Start(prestige: prestige);
            GameHost.Win();
            GameHost.Frame();
            var outpost = (Institution)GameHost.Place(GameIntegration.OutpostName, new Vector2Int(20, 20));
            // Frame(12) finishes construction; with finished false the site stays unbuilt, so the
            // window's wait can be tested.
            if (finished) GameHost.Frame(12);
            GameHost.Select(outpost);
            GameHost.Frame();
            return outpost;
        }

        /// <summary>
        /// Good names are passed through GameIntegration.Good to get the game's names before
        /// storing or reading amounts.
        /// </summary>
        private static void Store(string good, int amount) => Game.StorageService.Store(new Good(GameIntegration.Good(good).Name, amount), StorageOperationType.Base);
        private static int Stock(string good) => Game.StorageService.GetAmount(GameIntegration.Good(good).Name);
        /// <summary>
        /// Adds sets times each good of Progression.ExpeditionCost; one set includes 50 Coats, as
        /// the Coats stock shows after Supplies(1) and Supplies(2).
        /// </summary>
        private static void Supplies(int sets) { foreach (var good in Progression.ExpeditionCost) Game.StorageService.Store(good * sets, StorageOperationType.Base); }
        /// <summary>
        /// Only active rows are matched, so a hidden row with the same name is skipped.
        /// </summary>
        private static Transform Row(string name) => Page.Cast<Transform>().First(t => t.name == name && t.gameObject.activeSelf);
        /// <summary>
        /// GetComponentsInChildren without includeInactive skips inactive buttons, so index counts
        /// visible tiles in hierarchy order.
        /// </summary>
        private static Button Tile(string row, int index) => Row(row).GetComponentsInChildren<Button>()[index];
        /// <summary>
        /// Buttons are matched by their current label, which changes with state, such as "Awaiting
        /// supplies" versus "Send expedition".
        /// </summary>
        private static Button Action(string label) => Page.GetComponentsInChildren<Button>().First(b => b.GetComponentInChildren<TMP_Text>().text == label);
        private static string Count(Component tile) => tile.transform.Find("Count").GetComponent<TMP_Text>().text;
        private static string[] Texts => Page.GetComponentsInChildren<TMP_Text>().Select(t => t.text).ToArray();
        private static string Message => Page.Cast<Transform>().Last(t => t.gameObject.activeSelf).GetComponent<TMP_Text>().text;
        private static Button Tab(int index) => Content.Find("Outpost icon tabs").GetComponentsInChildren<Button>()[index];
        /// <summary>
        /// Level and points are folded into one number: level 1 with 20 points reads as 120.
        /// </summary>
        private static int Hostility => Game.HostilityService.Level.Value * 100 + Game.HostilityService.Points.Value;

        // A click and the moments after it (the window refreshes its rows every 0.2 s).
        private static void Click(Button button)
        {
            button.onClick.Invoke();
            GameHost.Frame(3);
        }

        private static void Gain(float reputation)
        {
            Game.ReputationService.AddReputationPoints(reputation, ReputationChangeSource.Quest, "Test");
            // Three frames after gaining reputation let the milestones be claimed and the window
            // refresh.
            GameHost.Frame(3);
        }

        // The player reveals every glade of the map; the glade event in each blocks it until investigated.
        private static GladeState[] RevealGlades() => Game.StateService.World.glades.Select(g => GameHost.RevealGlade(g.fields[0])).ToArray();

        private static void Investigate(GladeState glade)
        {
            Game.BuildingsService.Relics.Values.Single(r => r.Field == glade.relics[0].field).StartInvestigation();
            // The glade's one relic is found by its field, and three frames of 5 game seconds let
            // the investigation finish.
            GameHost.Frame(3, 5f);
        }

        // The player opens the trade panel and takes the town's first offer as a route, times over.
        private static void TakeOffers(int town, int times)
        {
            for (var i = 0; i < times; i++)
            {
                // One frame before each Show lets the trade panel refresh; towns are named from 1,
                // so index 0 is "Town 1".
                GameHost.Frame();
                GameHost.TradePanel.Show();
                GameHost.TradePanel.transform.Find("Town " + (town + 1)).GetComponentInChildren<Button>().onClick.Invoke();
            }
        }

        [Fact]
        public void WindowWaitsForTheFinishedOutpostCatchesClickErrorsAndRestoresThePanelForOtherInstitutions()
        {
            Outpost(prestige: 21, finished: false);
            // Before construction ends the window adds no pages, and the game's recipes panel is
            // already hidden.
            Assert.Null(Content.Find("Citadel Outpost pages"));
            Assert.False(Content.Find("RecipesPanel").gameObject.activeSelf);
            GameHost.Frame(12);
            Assert.True(Page.gameObject.activeInHierarchy);
            Assert.Equal(new[] { "Hostility", "Expeditions", "Rewards", "Trade", "Departure" },
                Content.Find("Outpost icon tabs").GetComponentsInChildren<Button>().Select(t => t.GetComponent<SimpleTooltipRemoteTrigger>().title()));
            // Only the window's pages and tabs are active beside the panel's background and main
            // panel.
            Assert.Equal(new[] { "BG_Panel", "MainPanel", "Citadel Outpost pages", "Outpost icon tabs" },
                Content.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name));

            // Prestige 21 has no 21st modifier: the click fails before anything is paid.
            State.DebugExpeditionsUnlocked = true;
            Supplies(1);
            Click(Tab(1));
            Click(Tile("Expedition types", 1));
            Click(Action("Send expedition"));
            Assert.Equal("Action failed; check the log.", Message);
            Assert.False(State.ExpeditionRunning);
            // Coats are still 50, so nothing was paid, and the failure was caught: the plug-in is
            // not marked Failed and the engine logged no error.
            Assert.Equal(50, Stock("Coats"));
            Assert.False(Plugin.Instance.Failed);
            Assert.Empty(EngineHost.Errors);

            GameHost.TakeBlueprint("Academy");
            var academy = (Institution)GameHost.Place("Academy", new Vector2Int(30, 30));
            GameHost.Frame(12);
            GameHost.Select(academy);
            GameHost.Frame();
            // Selecting another institution restores the game's panel: its six children only, its
            // layout group enabled, and its original size and pivot.
            Assert.Equal(new[] { "BG_Panel", "MainPanel", "RecipesPanel", "ActiveEffectsPanel", "IngredientsStoragePanel", "TabsPanel" },
                Content.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name));
            Assert.Equal(6, Content.childCount);
            Assert.True(Content.GetComponent<VerticalLayoutGroup>().enabled);
            Assert.Equal(new Vector2(400, 600), ((RectTransform)Content).sizeDelta);
            Assert.Equal(new Vector2(.5f, .5f), ((RectTransform)Content).pivot);
        }

        [Fact]
        public void RitesCompleteOnlyWhenTheirConditionHoldsAndPinHostilityToTheCalmedTotal()
        {
            Outpost();
            // Two forbidden and two dangerous glades: 120 hostility; three hearths calm 30 of it.
            var glades = RevealGlades();
            var hearths = new[] { 2, 6, 10 }.Select(x => (Hearth)GameHost.Place("Hearth", new Vector2Int(x, 30))).ToArray();
            GameHost.Frame(12);
            // 120 from the revealed glades minus the hearths' 30 gives 90.
            Assert.Equal(90, Hostility);
            var forbidden = glades.Where(g => g.dangerLevel == DangerLevel.Forbidden).ToArray();
            Investigate(forbidden[0]);
            Click(Tab(0));

            Click(Tile("Forest stages", 0));
            var claim = Action("Complete stage");
            // With one forbidden glade investigated the claim button is disabled, and clicking it
            // anyway completes nothing.
            Assert.False(claim.interactable);
            Click(claim);
            Assert.Empty(State.Stages);
            Assert.Equal(90, Hostility);
            Investigate(forbidden[1]);
            Click(claim);
            Assert.Equal(new[] { ShieldStage.ForbiddenGlades }, State.Stages);
            // 120 positive hostility calmed by 1/4 of the rites times 2/4 of the glades, then the hearths' -30.
            Assert.Equal(75, Hostility);
            // A resolved glade event refreshes the calming at once: 3/4 of the glades.
            Investigate(glades.First(g => g.dangerLevel == DangerLevel.Dangerous));
            // A quarter of the rites times 3/4 of the glades is 0.1875 of 120, which is 22.5,
            // shown as −22, so 120 − 22 − 30 gives 68.
            Assert.Equal(68, Hostility);
            GameHost.HostilityTooltip.Show();
            var row = GameHost.HostilityTooltip.transform.Find("Calming the Forest row");
            Assert.Equal(string.Format("Calming the Forest ({0:P0})", .1875), row.Find("Label").GetComponent<TMP_Text>().text);
            Assert.Equal("−22", row.Find("Counter").GetComponent<TMP_Text>().text);

            hearths[0].UpgradeHub();
            hearths[1].UpgradeHub();
            GameHost.Frame(3);
            Click(Tile("Forest stages", 1));
            // With two of three hearths upgraded the second stage is refused, and it completes
            // only once the third is upgraded.
            Click(Action("Complete stage"));
            Assert.Single(State.Stages);
            hearths[2].UpgradeHub();
            GameHost.Frame(3);
            Click(Action("Complete stage"));
            Assert.Equal(2, State.Stages.Count);
            // Two of four rites times 3/4 of the glades is 0.375 of 120, which is 45, so 120 − 45
            // − 30 gives 45.
            Assert.Equal(45, Hostility);
            Assert.Contains(string.Format("Calmed forest: {0:P0}", .375), Texts);
            // A completed stage's tile shows no count.
            Assert.Equal("", Count(Tile("Forest stages", 1)));
        }

        [Fact]
        public void OfferingsTakeExactlyTheChosenGoodsOrTheLargestStocksAndNothingWhenShort()
        {
            Outpost();
            foreach (var pack in new[] { "Pack of Building Materials", "Pack of Crops", "Pack of Provisions", "Pack of Trade Goods" }) Store(pack, 60);
            Store("Pack of Luxury Goods", 25);
            Click(Tab(0));
            Click(Tile("Forest stages", 2));
            Click(Tile("Required offerings", 3));
            // The luxury tile's second good switches the fourth offering from trade goods to
            // luxury goods.
            GameHost.GoodsMenu.Pick(GameHost.GoodsMenu.goods[1]);
            Assert.True(State.DeliveryLuxury);
            Click(Action("Deliver offering"));
            // 50 each is taken from three packs, all 25 luxury packs replace the trade goods, and
            // the 60 trade packs are left alone.
            Assert.Equal(new[] { 10, 10, 10, 60, 0 }, new[] { "Pack of Building Materials", "Pack of Crops", "Pack of Provisions", "Pack of Trade Goods", "Pack of Luxury Goods" }.Select(Stock));

            Store("Coal", 150); Store("Oil", 110); Store("Biscuits", 150); Store("Pie", 120); Store("Simple Tools", 40);
            Click(Tile("Forest stages", 3));
            var fuel = Tile("Required offerings", 0);
            Click(fuel);
            GameHost.GoodsMenu.Pick(GameHost.GoodsMenu.goods.First(g => g.Name == "Oil"));
            Assert.Equal("Oil", State.DeliveryFuel);
            // A right click clears the chosen fuel, and the tile then counts every fuel together:
            // 150 Coal plus 110 Oil against 100.
            EngineHost.PointerClick(fuel.gameObject, PointerEventData.InputButton.Right);
            GameHost.Frame(3);
            Assert.Null(State.DeliveryFuel);
            Assert.Equal("260/100", Count(fuel));
            Click(fuel);
            GameHost.GoodsMenu.Pick(GameHost.GoodsMenu.goods.First(g => g.Name == "Oil"));
            Click(Action("Deliver offering"));
            Assert.Equal("Not enough of the selected supplies.", Message);
            // With 40 Simple Tools the delivery is refused and every stock stays as it was.
            Assert.Equal(new[] { 150, 110, 150, 120, 40 }, new[] { "Coal", "Oil", "Biscuits", "Pie", "Simple Tools" }.Select(Stock));
            Store("Simple Tools", 10);
            Click(Action("Deliver offering"));
            // Once 50 tools are stored, 100 Oil is taken as chosen and Coal is untouched. For
            // food, all 150 Biscuits go first, then 50 from the 120 Pie.
            Assert.Equal(new[] { 150, 10, 0, 70, 0 }, new[] { "Coal", "Oil", "Biscuits", "Pie", "Simple Tools" }.Select(Stock));
            // Stages are recorded in the order they were completed.
            Assert.Equal(new[] { ShieldStage.TradeSupplies, ShieldStage.SettlementSupplies }, State.Stages);
        }

        [Fact]
        public void ExpeditionsSwapNegativeMysteriesForPositiveOnesAndRepeatWhileSuppliesLast()
        {
            Outpost();
            // The map's second negative mystery belongs to the second hostility level: the glades' 120 switch it on.
            Assert.DoesNotContain("Thick Fog Effect", Game.StateService.Effects.activeEffects);
            RevealGlades();
            Assert.Contains("Thick Fog Effect", Game.StateService.Effects.activeEffects);
            State.DebugExpeditionsUnlocked = true;
            Supplies(2);
            // Blight Fuel is emptied, so the send is refused and both sets of Coats are left.
            Game.StorageService.goods[GameIntegration.Good("Blight Fuel").Name] = 0;
            Click(Tab(1));
            Click(Tile("Expedition types", 0));
            Click(Action("Awaiting supplies"));
            Assert.Equal("Not enough expedition supplies.", Message);
            Assert.Equal(100, Stock("Coats"));
            Store("Blight Fuel", 40);
            GameHost.Frame(3);
            // EngineHost.Click on the row turns auto-repeat on before sending.
            EngineHost.Click(Row("Auto-repeat").gameObject);
            Assert.True(State.AutoRepeatExpeditions);
            Click(Action("Send expedition"));
            Assert.True(State.ExpeditionRunning);
            Assert.Equal(50, Stock("Coats"));

            // 100-second frames let the expedition finish: one mystery is added and one of the two
            // negative ones removed.
            GameHost.Frame(3, 100f);
            var added = Assert.Single(State.AddedMysteries);
            Assert.Contains(Assert.Single(State.RemovedMysteries), new[] { "Heavy Rain", "Thick Fog" });
            var cue = Assert.Single(Object.FindObjectsOfType<MysteryReplacementCue>());
            // The cue sits under the slot of the added mystery, whose model is read through
            // reflection on the slot's private field.
            Assert.Equal(added, ((SimpleSeasonalEffectModel)AccessTools.Field(typeof(SeasonSimpleEffectSlot), "model").GetValue(cue.transform.parent.GetComponent<SeasonSimpleEffectSlot>())).Name);
            // Auto-repeat sent the next one with the second set of supplies.
            Assert.True(State.ExpeditionRunning);
            Assert.Equal(0, Stock("Coats"));

            GameHost.Frame(3, 100f);
            Assert.Equal(2, State.ExpeditionsCompleted);
            Assert.Equal(new[] { "Heavy Rain", "Thick Fog" }, State.RemovedMysteries.OrderBy(m => m));
            var positives = new[] { "Clear Skies", "Gentle Breeze", "Warm Winds" };
            Assert.Equal(positives, Game.StateService.SeasonalEffects.effects.Keys.OrderBy(m => m));
            Assert.Equal(positives, Game.StateService.Conditions.seasonalEffects.Select(e => e.name).OrderBy(m => m));
            // The added mysteries apply at once, the removed ones no longer.
            Assert.Equal(positives.Select(m => m + " Effect"), Game.StateService.Effects.activeEffects.Where(e => e.EndsWith(" Effect")).OrderBy(e => e));
            // After the second expedition both flags are off, since only two sets of supplies were
            // stored.
            Assert.False(State.ExpeditionRunning || State.AutoRepeatExpeditions);
            Assert.Contains("Completed", Texts);
        }

        [Fact]
        public void PrestigeExpeditionsReverseTheTwoHighestModifiersThenTheLast()
        {
            Outpost(prestige: 3);
            State.DebugExpeditionsUnlocked = true;
            Supplies(2);
            Click(Tab(1));
            Click(Tile("Expedition types", 1));
            Click(Action("Send expedition"));
            GameHost.Frame(3, 100f);
            // The first prestige expedition reverses modifiers 3 and 2, leaving only modifier 1
            // active; the second reverses that one.
            Assert.Equal(new[] { "Prestige Modifier 3", "Prestige Modifier 2" }, State.ReversedPrestigeEffects);
            Assert.Equal(new[] { "Prestige Modifier 1" }, Game.StateService.Effects.activeEffects.Where(e => e.StartsWith("Prestige")));
            Click(Action("Send expedition"));
            GameHost.Frame(3, 100f);
            Assert.Equal(new[] { "Prestige Modifier 3", "Prestige Modifier 2", "Prestige Modifier 1" }, State.ReversedPrestigeEffects);
            Assert.DoesNotContain(Game.StateService.Effects.activeEffects, e => e.StartsWith("Prestige"));
            Assert.Contains("No prestige modifiers remain", Texts);

            // Outpost() restarts the host at prestige 0, where the prestige tile is disabled and
            // clicking it leaves the forest expedition shown.
            Outpost();
            State.DebugExpeditionsUnlocked = true;
            Click(Tab(1));
            var prestige = Tile("Expedition types", 1);
            Assert.False(prestige.interactable);
            EngineHost.Click(prestige.gameObject);
            GameHost.Frame(3);
            Assert.Contains("Forest expedition", Texts);
        }

        [Fact]
        public void MilestonesGrantEachRewardOnceAndOutpostPicksCannotBeRerolledOrExtended()
        {
            Outpost();
            var picks = Game.StateService.Cornerstones;
            picks.rerollsLeft = 2;
            picks.extendsLeft = 1;
            // Reputation adds up: 2 grants a wild pick, 3 a wildcard pick, 4 the stormforged
            // cornerstone pick.
            Gain(2);
            Assert.Equal(1, Game.StateService.ReputationRewards.wildPicksLeft);
            Gain(1);
            Assert.Equal(1, Game.StateService.Effects.wildcardPicks);
            Gain(1);
            var stormforged = Assert.Single(picks.currentPicks);
            Assert.Equal(new[] { "Stormforged Perk" }, stormforged.options);
            Assert.Equal(0, Game.CornerstonesService.GetRerollsLeft());
            Assert.False(Game.CornerstonesService.CanExtend());
            Game.CornerstonesService.Reroll();
            // Reroll on an outpost pick consumes nothing, and rerollsLeft stays 2.
            Assert.Equal(2, picks.rerollsLeft);

            Gain(11);
            Gain(5);
            // 20 reputation in total has claimed nine milestones, each granting its reward once.
            Assert.Equal(9, State.ClaimedMilestones.Count);
            Assert.Equal(3, Game.StateService.ReputationRewards.wildPicksLeft);
            Assert.Equal(1, Game.StateService.Effects.wildcardPicks);
            Assert.Equal(new[] { "Stormforged Perk", "Epic Cornerstone", "Legendary Cornerstone", "Epic Cornerstone", "Legendary Cornerstone" },
                picks.currentPicks.Select(p => Assert.Single(p.options)));

            // The game's own pick keeps its rerolls and extension.
            picks.currentPicks.Insert(0, new CornerstonePickState { id = Serviceable.TwitchService.GetUniqueTwitchId(), options = { "Rare Cornerstone" } });
            Assert.Equal(2, Game.CornerstonesService.GetRerollsLeft());
            Assert.True(Game.CornerstonesService.CanExtend());
            Game.CornerstonesService.Reroll();
            Assert.Equal(1, picks.rerollsLeft);
        }

        [Fact]
        public void AmberShopCardsChargeRisingPricesAndRefuseWithoutAmberOrBlueprints()
        {
            Outpost();
            Store("Amber", 500);
            Click(Tab(2));
            var common = Tile("Relic choices", 0);
            Assert.Equal("40", Count(common));
            Click(common);
            // The common relic costs 40 and, once bought, offers its two options under a pick id
            // recorded as the outpost's.
            Assert.Equal(460, Stock("Amber"));
            var pick = Game.StateService.Cornerstones.currentPicks.Last();
            Assert.Equal(new[] { "Rare Cornerstone", "Trader Perk" }, pick.options.OrderBy(o => o));
            Assert.Contains(pick.id, State.OutpostChoiceIds);
            // The next common relic costs 44.
            Assert.Equal("44", Count(common));

            Click(Tile("Blueprint choices", 0));
            Click(Tile("Blueprint choices", 1));
            // The first two blueprint cards cost 200 together and grant one wild pick and one
            // wildcard pick; the second card then costs 225.
            Assert.Equal(260, Stock("Amber"));
            Assert.Equal(1, Game.StateService.ReputationRewards.wildPicksLeft);
            Assert.Equal(1, Game.StateService.Effects.wildcardPicks);
            Assert.Equal("225", Count(Tile("Blueprint choices", 1)));
            Click(Tile("Blueprint choices", 2));
            // The experimental card costs 150 and is queued.
            Assert.Equal(110, Stock("Amber"));
            Assert.Equal(new[] { false, true }, State.ExperimentalBlueprintQueue);
            Click(Tile("Relic choices", 2));
            // The legendary relic costs 100, leaving 10 amber.
            Assert.Equal(new[] { "Legendary Cornerstone" }, Game.StateService.Cornerstones.currentPicks.Last().options);

            Click(common);
            Assert.Equal("Not enough amber.", Message);
            // At 44 the common relic is refused and the 10 amber stays.
            Assert.Equal(10, Stock("Amber"));
            Store("Amber", 90);
            foreach (var blueprint in Game.BiomeService.Blueprints.wildcards) GameHost.TakeBlueprint(blueprint.building.Name);
            Click(Tile("Blueprint choices", 0));
            Assert.Equal("All available blueprints are already unlocked.", Message);
            // With every wildcard blueprint taken the card is refused, and the 100 amber stays.
            Assert.Equal(100, Stock("Amber"));
            Assert.Equal(2, Game.StateService.ReputationRewards.wildPicksLeft);
        }

        [Fact]
        public void TradeUpgradesRaiseRoutesOffersAndStandingUpToTheirLimits()
        {
            Outpost();
            Store("Amber", 2000);
            var trade = Game.StateService.Trade;
            var top = trade.tradeTowns.OrderBy(t => t.standingLevel).Last();
            var row = trade.tradeTowns.IndexOf(top);
            // Two routes at once, four once bought twice (a third purchase is refused).
            TakeOffers(row, 3);
            // Three offers taken yield only two routes.
            Assert.Equal(2, trade.routes.Count);
            Click(Tab(3));
            for (var i = 0; i < 3; i++) Click(Tile("Trade upgrades", 0));
            // Two purchases max the first upgrade: the third click is refused, and the tile then
            // shows no count.
            Assert.Equal("", Count(Tile("Trade upgrades", 0)));
            TakeOffers(row, 3);
            Assert.Equal(4, trade.routes.Count);
            for (var i = 0; i < 2; i++) Click(Tile("Trade upgrades", 2));
            // Two purchases of the third upgrade give every town three offers.
            Assert.All(trade.tradeTowns, town => Assert.Equal(3, town.offers.Count));

            // The routes arrive: the town reaches the top standing, which a purchase extends.
            GameHost.Frame(1, 60f);
            Assert.True(top.isMaxStanding);
            Click(Tile("Trade upgrades", 1));
            // At top standing, a purchase of the second upgrade lifts the cap again, and more
            // routes reach the "Citadel Partner" standing.
            Assert.False(top.isMaxStanding);
            TakeOffers(row, 2);
            GameHost.Frame(1, 60f);
            GameHost.TradePanel.Show();
            Assert.Equal("Citadel Partner", GameHost.TradePanel.transform.Find("Town " + (row + 1) + "/Standing").GetComponent<TMP_Text>().text);
            for (var i = 0; i < 3; i++) Click(Tile("Trade upgrades", 1));
            Assert.False(top.isMaxStanding);
            Assert.Equal(2000 - 400 - 100 - 600, Stock("Amber"));
        }

        [Fact]
        public void DeparturePageShowsTheRewardsProgressionComputes()
        {
            Outpost();
            // 10 reputation, then 1200 game seconds of postgame before the departure page is read.
            Gain(10);
            GameHost.Frame(1, 1200f);
            Click(Tab(4));
            Assert.Contains("Gold reputation: 10/20", Texts);
            Assert.Equal(new[] { "+2", "+1", "+75" }, Row("Extra rewards").GetComponentsInChildren<Button>().Select(Count));
            Assert.Equal(new[] { "+10", "+10" }, Row("Resource rewards").GetComponentsInChildren<Button>().Select(Count));
            Assert.Contains("Cycle time: +1 years", Texts);
            Assert.Contains("Next year: 0.25 / 1.00", Texts);
            // The 50% rate matches the "Postgame time percentage" default that the load test
            // reads.
            Assert.Contains("Rate: 50% - 1 postgame year adds 0.5 years", Texts);
        }
    }
}
