/*
 * Exercises the postgame city orders end to end. Each test builds a won settlement with Postgame
 * and moves simulated time with GameHost.Frame, where 480 s is one year. It then picks orders,
 * changes stock, trade or hostility, and checks unlocking, HUD progress and rewards. Pick goes
 * through the game's OrdersService, and Progress always advances a frame before it reads the
 * OrdersHUD lines, so every progress check also moves time. The helpers read shared static state
 * in GameHost, PostgameOrders and GameIntegration, so each test calls Postgame before anything
 * else.
 */
using System.Linq;
using Eremite;
using Eremite.Model;
using Eremite.Model.Orders;
using Eremite.Model.State;
using Eremite.Services;
using Eremite.View.HUD;
using Eremite.View.HUD.Orders;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Obmevik.ExpandedPostgame.Tests
{
    public class CityOrdersTests
    {
        // A won settlement of the seed in its postgame (seed 1: Outpost | Rites, Calm | Packs, Standing4 |
        // Hostility, Shopping | Services, Clothing). A year is the three seasons, 480 s.
        private static CityOrdersState Postgame(int seed = 1, float seconds = 0)
        {
            Host.Start();
            // The seed is written after Host.Start and before the win and first frame, and the
            // per-seed choices listed above depend on it.
            GameHost.Services.StateService.Conditions.seed = seed;
            GameHost.Win();
            GameHost.Frame();
            // The optional time passes as one frame; for example, 479 leaves the first year one
            // second short.
            if (seconds > 0) GameHost.Frame(1, seconds);
            return PostgameOrders.State;
        }

        private static OrderState Pick(int slot, CityOrder kind)
        {
            var view = PostgameOrders.Views[slot];
            // Single throws unless exactly one pick of the slot carries that kind's model name, so
            // asking for a kind the seed did not offer there fails the test at this line.
            GameHost.Services.OrdersService.OrderPicked(view, view.picks.Single(p => p.model == PostgameOrdersModels.Models[kind].Name));
            return view;
        }

        /// <summary>
        /// The default 0.3 s frame is short enough not to cross a timed threshold; "Done" marks a
        /// finished order, and an untracked or completed order gives no line.
        /// </summary>
        private static string[] Progress(float seconds = .3f)
        {
            GameHost.Frame(1, seconds);
            return Object.FindObjectOfType<OrdersHUD>().progress.ToArray();
        }

        // The player opens the trade panel and takes the town's first offer as a route, times over.
        private static void TakeOffers(int town, int times)
        {
            for (var i = 0; i < times; i++)
            {
                GameHost.Frame();
                GameHost.TradePanel.Show();
                // Towns are found by name counted from 1, so index 0 is "Town 1"; the panel is
                // shown again and a frame passes before every route.
                GameHost.TradePanel.transform.Find("Town " + (town + 1)).GetComponentInChildren<Button>().onClick.Invoke();
            }
        }

        // The player reveals the map's glades of the level (+20 hostility per danger level each).
        private static void Reveal(DangerLevel level, int count = 2)
        {
            // Only undiscovered glades are taken, so repeated calls reveal new ones; if fewer than
            // count remain, fewer are revealed.
            foreach (var glade in GameHost.Services.StateService.World.glades.Where(g => g.dangerLevel == level && !g.wasDiscovered).Take(count)) GameHost.RevealGlade(glade.fields[0]);
        }

        // Hearths the player builds, each calming 10 hostility once finished.
        private static void Hearths(params int[] xs)
        {
            // All hearths are placed on row 30, and a single one-second frame follows the whole
            // batch.
            foreach (var x in xs) GameHost.Place("Hearth", new Vector2Int(x, 30));
            GameHost.Frame(1, 1f);
        }

        private static bool[] Unlocked(CityOrdersState orders) => orders.Orders.Select(o => o.Unlocked).ToArray();
        private static int Stock(string good) => GameHost.Services.StorageService.GetAmount(good);
        private static void Store(string good, int amount) => GameHost.Services.StorageService.Store(new Good(good, amount), StorageOperationType.SetupGoods);
        /// <summary>
        /// This counts plays since the last SoundsManager.Played.Clear, which is why tests clear
        /// the list before counting.
        /// </summary>
        private static int Played(SoundModel sound) => SoundsManager.Played.Count(s => s == sound);

        [Fact]
        public void OutpostOrderUnlocksIsPickedObservedAndCompletedThroughTheGamesOrdersViews()
        {
            var orders = Postgame();
            // The outpost order, two tier-1 pairs, two tier-2 pairs, no kind twice.
            Assert.Equal(new[] { "0", "11", "11", "22", "22" }, orders.Orders.Select(o => string.Concat(o.Choices.Select(CityOrdersData.Tier))));
            Assert.Equal(CityOrder.Outpost, orders.Orders[0].Choices.Single());
            // 1 + 2 + 2 + 2 + 2 = 9 choices, so 9 distinct kinds means no kind repeats across
            // slots.
            Assert.Equal(9, orders.Orders.SelectMany(o => o.Choices).Distinct().Count());
            var button = Object.FindObjectOfType<OrdersPopupButton>();
            SoundsManager.Played.Clear();
            // The first slot unlocks at 30 s: it is still locked at 29 s, and one more second
            // unlocks it, makes the button animate and plays one sound.
            GameHost.Frame(1, 29f);
            Assert.False(orders.Orders[0].Unlocked);
            Assert.False(button.animating);
            GameHost.Frame(1, 1f);
            Assert.Equal(new[] { true, false, false, false, false }, Unlocked(orders));
            Assert.True(button.animating);
            Assert.Equal(1, Played(Sounds.OrderStarted));

            // The popup opens on the postgame page; showing the new order quiets the button.
            var popup = Object.FindObjectOfType<OrdersPopup>(true);
            popup.Show(false);
            var toggle = popup.GetComponentsInChildren<Button>().Single(b => b.name == "Postgame orders switch");
            // The switch is labelled with the page it leads to, so "Vanilla orders" means the
            // postgame page is showing.
            Assert.Equal("Vanilla orders", toggle.GetComponentInChildren<TMP_Text>().text);
            GameHost.Frame();
            Assert.False(button.animating);
            toggle.onClick.Invoke();
            Assert.Equal("Postgame orders", toggle.GetComponentInChildren<TMP_Text>().text);
            // The vanilla page shows no order slots here, and switching back brings all five
            // postgame slots.
            Assert.Empty(popup.GetComponentsInChildren<OrderSlot>());
            toggle.onClick.Invoke();
            Assert.Equal(5, popup.GetComponentsInChildren<OrderSlot>().Length);

            // The single choice opens the pick popup instead of being taken at once.
            popup.GetComponentsInChildren<OrderToPickSlot>()[0].GetComponent<Button>().onClick.Invoke();
            var pickPopup = Object.FindObjectOfType<OrderPickPopup>();
            Assert.NotNull(pickPopup);
            // Selection is -1 until a choice is taken; afterwards it is the index of that choice,
            // here 0.
            Assert.Equal(-1, orders.Orders[0].Selection);
            pickPopup.Pick(PostgameOrders.Views[0].picks[0]);
            Assert.Equal(0, orders.Orders[0].Selection);
            Assert.Equal(new[] { "0/1" }, Progress());

            Assert.NotNull(GameHost.Place(GameIntegration.OutpostName, new Vector2Int(4, 4)));
            // Two one-second frames after the outpost is placed are enough for the order to read
            // as done.
            GameHost.Frame(2, 1f);
            Assert.Equal(new[] { "Done" }, Progress());
            var complete = popup.GetComponentsInChildren<Button>().First(b => b.name == "Complete");
            complete.onClick.Invoke();
            // The second click must pay nothing, so the stock, wild picks, reputation and sound
            // counts below are those of a single completion.
            complete.onClick.Invoke();
            Assert.True(orders.Orders[0].Completed);
            Assert.Equal((75, 25), (Stock("Amber"), Stock("Simple Tools")));
            Assert.Equal(1, GameHost.Services.StateService.ReputationRewards.wildPicksLeft);
            Assert.Equal(1, GameIntegration.State.Reputation);
            Assert.Equal(1, Played(Sounds.OrderCompleted));
            // A completed order leaves the HUD, so the list is empty.
            Assert.Empty(Progress());
            Assert.Empty(EngineHost.Errors);
        }

        [Fact]
        public void LaterSlotsUnlockAfterOneAndTwoYears()
        {
            // After 479 s only the outpost slot is open.
            var orders = Postgame(seconds: 479f);
            SoundsManager.Played.Clear();
            Assert.Equal(new[] { true, false, false, false, false }, Unlocked(orders));
            GameHost.Frame(1, 1f);
            // At 480 s the two tier-1 slots open together, and at 960 s the two tier-2 slots open.
            Assert.Equal(new[] { true, true, true, false, false }, Unlocked(orders));
            GameHost.Frame(1, 479f);
            Assert.Equal(new[] { true, true, true, false, false }, Unlocked(orders));
            GameHost.Frame(1, 1f);
            Assert.All(orders.Orders, o => Assert.True(o.Unlocked));
            // Sounds were cleared at 479 s, so the two plays are the unlocks at 480 s and at 960
            // s, one per moment rather than one per slot.
            Assert.Equal(2, Played(Sounds.OrderStarted));
        }

        [Fact]
        public void SaveFromBeforeOrdersGetsItsSlotsWithTheElapsedYearsCounted()
        {
            Postgame();
            // An empty CityOrdersState stands for a save made before orders existed. With 1.5
            // years already counted, the reload gives five views with the first three slots open.
            GameIntegration.State.CityOrders = new CityOrdersState();
            GameIntegration.State.ElapsedYears = 1.5;
            GameHost.SaveAndReload();
            GameHost.Frame();
            var orders = PostgameOrders.State;
            Assert.Equal(5, PostgameOrders.Views.Count);
            Assert.Equal(new[] { true, true, true, false, false }, Unlocked(orders));
            // 240 s is half a year, bringing the total to 2 years, which opens the last two slots.
            GameHost.Frame(1, 240f);
            Assert.All(orders.Orders, o => Assert.True(o.Unlocked));
        }

        [Fact]
        public void SalesCountOnlyWhatIsSoldAfterThePick()
        {
            // Seed 4 offers Sales or Shopping in slot 4.
            var orders = Postgame(4, 960f);
            var sold = GameHost.Services.TradeService.OnWaresSold;
            // The 700 sold before the pick becomes the order's Baseline. The 1000 sold after it
            // shows as 1000/1500, and 500 more reaches 1500 and completes the order.
            sold.OnNext(700);
            Pick(4, CityOrder.Sales);
            Assert.Equal(700, orders.Orders[4].Baseline);
            sold.OnNext(1000);
            Assert.Equal(new[] { "1000/1500" }, Progress());
            sold.OnNext(500);
            Assert.Equal(new[] { "Done" }, Progress());
        }

        [Fact]
        public void FoodStockAndStandingAreReadFromTheGamesState()
        {
            // Seed 2 offers Standing4 in slot 2 and FoodStock in slot 3; the map's towns stand at levels 1 and 4.
            Postgame(2, 960f);
            Pick(2, CityOrder.Standing4);
            Pick(3, CityOrder.FoodStock);
            Store("[Food Processed] Biscuits", 2000);
            Store("Wood", 900);
            // The standing line reads 1/4 because the weakest town is at level 1. The food line
            // counts the 2000 biscuits but not the 900 wood, against a target of 2001.
            Assert.Equal(new[] { "1/4", "2000/2001" }, Progress());
            // Two routes at a time to the weakest town, each raising its standing by 25.
            var towns = GameHost.Services.StateService.Trade.tradeTowns;
            var weakest = towns.IndexOf(towns.OrderBy(t => t.standingLevel).First());
            TakeOffers(weakest, 2);
            GameHost.Frame(1, 60f);
            // Two routes and a minute raise the weakest town to 3 of 4, and two more routes reach
            // 4.
            Assert.Equal(new[] { "3/4", "2000/2001" }, Progress());
            TakeOffers(weakest, 2);
            GameHost.Frame(1, 60f);
            // One pie brings food to 2001, so both orders read done.
            Store("[Food Processed] Pie", 1);
            Assert.Equal(new[] { "Done", "Done" }, Progress());
        }

        [Fact]
        public void HostilityMustStayBelow100InAllFor300Seconds()
        {
            Postgame(seconds: 960f);
            Pick(3, CityOrder.Hostility);
            // 100 in all: two forbidden glades and a dangerous one.
            Reveal(DangerLevel.Forbidden);
            Reveal(DangerLevel.Dangerous, 1);
            // At exactly 100 the held time stays at 0, because the total must be below 100.
            Assert.Equal(new[] { "0/300s" }, Progress(100f));
            Hearths(2);
            Progress(100f);
            // After one hearth lowers the total below 100, two 100 s frames show 200 s held.
            Assert.Equal(new[] { "200/300s" }, Progress(100f));
            // Rising to 100 or more drops the time held.
            Reveal(DangerLevel.Dangerous, 1);
            // The extra dangerous glade pushes the total back to 100 or more, and the held time
            // resets to 0.
            Assert.Equal(new[] { "0/300s" }, Progress(10f));
            // Two more hearths bring the total below 100 again, and two 150 s frames reach the 300
            // s goal.
            Hearths(6, 10);
            Progress(150f);
            Assert.Equal(new[] { "Done" }, Progress(150f));
        }

        [Fact]
        public void PacksDeliveryIsTakenOnlyWhenThereAndPaidOnce()
        {
            var orders = Postgame(seconds: 480f);
            var view = Pick(2, CityOrder.Packs);
            var service = GameHost.Services.OrdersService;
            Store("Pack of Luxury Goods", 49);
            Store("Pack of Trade Goods", 120);
            service.CompleteOrder(view);
            // 49 luxury packs fall short, so the order is not completed, no packs are taken and no
            // Amber is paid.
            Assert.False(orders.Orders[2].Completed);
            Assert.Equal(0, Stock("Amber"));
            Store("Pack of Luxury Goods", 11);
            service.CompleteOrder(view);
            // With 60 luxury packs present, the second CompleteOrder call must change nothing. The
            // leftovers of 10 and 20 show that 50 luxury and 100 trade packs were taken once.
            service.CompleteOrder(view);
            Assert.True(view.completed);
            Assert.Equal((10, 20), (Stock("Pack of Luxury Goods"), Stock("Pack of Trade Goods")));
            Assert.Equal((200, 50), (Stock("Amber"), Stock("Simple Tools")));
            var pick = GameHost.Services.StateService.Cornerstones.currentPicks.Single();
            Assert.Equal(new[] { "Epic Cornerstone" }, pick.options);
            Assert.Equal(1, GameIntegration.State.Reputation);
        }

        [Fact]
        public void ChoicesThatCannotBeGrantedPayAmber()
        {
            var orders = Postgame(seconds: 480f);
            var services = GameHost.Services;
            // Taking every wildcard blueprint and applying Epic Cornerstone leaves neither a wild
            // pick nor the cornerstone to grant.
            foreach (var wildcard in services.BiomeService.Blueprints.wildcards) GameHost.TakeBlueprint(wildcard.building.Name);
            GameHost.Settings.effects.Single(e => e.Name == "Epic Cornerstone").Apply();
            GameHost.Place(GameIntegration.OutpostName, new Vector2Int(4, 4));
            Store("Pack of Luxury Goods", 50);
            Store("Pack of Trade Goods", 100);
            GameHost.Frame(2, 1f);
            services.OrdersService.CompleteOrder(Pick(0, CityOrder.Outpost));
            // The outpost pays its 75 Amber plus 75 in place of the wild pick.
            Assert.Equal(75 + 75, Stock("Amber"));
            services.OrdersService.CompleteOrder(Pick(2, CityOrder.Packs));
            // The 150 already held, plus the packs order's 200, plus 150 in place of the
            // cornerstone, give 500.
            Assert.Equal(150 + 200 + 150, Stock("Amber"));
            Assert.Equal(0, services.StateService.ReputationRewards.wildPicksLeft);
            Assert.Empty(services.StateService.Cornerstones.currentPicks);
            Assert.Equal(2, GameIntegration.State.Reputation);
        }

        [Fact]
        public void TrackingSwitchedOffStaysOffThroughObservationAndReload()
        {
            Postgame(seconds: 30f);
            Pick(0, CityOrder.Outpost);
            var popup = Object.FindObjectOfType<OrdersPopup>(true);
            popup.Show(false);
            Assert.Equal(new[] { "0/1" }, Progress());
            // The first Toggle in the popup switches tracking off for the outpost order, which
            // empties the HUD.
            EngineHost.Click(popup.GetComponentsInChildren<Toggle>().First().gameObject);
            Assert.Empty(Progress());
            GameHost.SaveAndReload();
            GameHost.Frame();
            // The untracked state is saved and survives the reload, and the popup found before the
            // reload is used again afterwards.
            Assert.False(PostgameOrders.Views[0].tracked);
            // Tracked again after the load: the HUD shows the loaded order.
            EngineHost.Click(popup.GetComponentsInChildren<Toggle>().First().gameObject);
            Assert.Equal(new[] { "0/1" }, Progress());
        }
    }
}
