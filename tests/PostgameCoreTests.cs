/*
 * Checks the postgame end to end in a hosted game. A won, eligible settlement enters the postgame,
 * and reputation then fills a separate counter up to the game's own win target. The reputation bar
 * and the completion popup show progress and rewards, and moving on pays those rewards once. Most
 * tests call Postgame or Host.Start, then step frames through GameHost so the integration can
 * react, and read private UI fields by reflection through Field. State is read from
 * GameIntegration.State, which a reload replaces with a new object. Tests that change shared
 * config values restore them in finally blocks so later tests see the defaults.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using Eremite;
using Eremite.Controller;
using Eremite.Model;
using Eremite.Services;
using Eremite.View.HUD.Orders;
using Eremite.View.HUD.Result;
using Eremite.View.Popups;
using Eremite.View.UI.Wiki;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Obmevik.ExpandedPostgame.Tests
{
    public class PostgameCoreTests
    {
        private static ReputationService Reputation => GameHost.Services.ReputationService;
        private static GameContentService Content => GameHost.Services.GameContentService;
        /// <summary>
        /// Credits reputation as if it came from a quest. The tests route every gain through here,
        /// including NaN and negative amounts, to check which gains the postgame counter accepts.
        /// </summary>
        private static void Gain(float amount) => Reputation.AddReputationPoints(amount, ReputationChangeSource.Quest, "Order");
        /// <summary>
        /// Reads a private field by name through Harmony reflection and casts it to T. If no field
        /// has that name, GetValue is called on a null FieldInfo and the test throws.
        /// </summary>
        private static T Field<T>(object target, string name) => (T)AccessTools.Field(target.GetType(), name).GetValue(target);
        /// <summary>
        /// Reads a button's caption from its first TextMeshPro child, counting inactive children,
        /// so a hidden label is still found.
        /// </summary>
        private static string Label(Button button) => button.GetComponentInChildren<TMP_Text>(true).text;
        /// <summary>
        /// The comparison groups as (name == "Postgame completion") == postgame, so true picks the
        /// popup with that name and false picks the other one. Inactive popups are included, and
        /// Single throws unless exactly one matches.
        /// </summary>
        private static GameResultPopup Popup(bool postgame) => Object.FindObjectsOfType<GameResultPopup>(true).Single(p => p.name == "Postgame completion" == postgame);

        // A won settlement that has entered its postgame.
        private static PostgameState Postgame(bool ironman = false, bool tutorial = false, bool sealedBiome = false)
        {
            // One frame after the win gives the integration a chance to react to the victory
            // before the state is returned.
            Host.Start(ironman, tutorial, sealedBiome);
            GameHost.Win();
            GameHost.Frame();
            return GameIntegration.State;
        }

        // Job 3.
        [Fact]
        public void WonSettlementEntersThePostgameAndItsStateComesBackAfterAReload()
        {
            var state = Postgame();
            Assert.True(state.Started);
            Assert.Equal(Reputation.GetReputationToWin(), state.ReputationTarget);
            Assert.True(Content.IsUnlocked(GameIntegration.Outpost));
            // The three points gained before saving must survive the reload, along with the target
            // of 20 and the base XP and currencies captured at the start.
            Gain(3);
            GameHost.SaveAndReload();
            GameHost.Frame();
            var loaded = GameIntegration.State;
            // NotSame shows that the loaded state was rebuilt from the save rather than kept in
            // memory.
            Assert.NotSame(state, loaded);
            Assert.True(loaded.Started);
            Assert.Equal((20, 3d, state.BaseXp), (loaded.ReputationTarget, loaded.Reputation, loaded.BaseXp));
            Assert.Equal(state.BaseCurrencies, loaded.BaseCurrencies);
            Assert.Empty(EngineHost.Errors);
        }

        // Jobs 3 and 17: ironman, tutorial and sealed settlements keep the game's own victory.
        [Fact]
        public void IneligibleSettlementsNeverStartThePostgameNorUnlockTheOutpost()
        {
            // Each tuple turns on exactly one of the three disqualifying conditions.
            foreach (var (ironman, tutorial, sealedBiome) in new[] { (true, false, false), (false, true, false), (false, false, true) })
            {
                var state = Postgame(ironman, tutorial, sealedBiome);
                // Three extra frames give the postgame every chance to start, so a wrong start
                // would show up here.
                GameHost.Frame(3);
                Assert.False(state.Started);
                // The victory popup keeps the game's own CONTINUE caption instead of the postgame
                // one.
                Assert.Equal("CONTINUE", Label(Field<Button>(Popup(false), "continueButton")));
                // Taking the blueprint must still leave the outpost locked, because unlocking
                // follows the postgame start and not the blueprint.
                GameHost.TakeBlueprint(GameIntegration.OutpostName);
                Assert.False(Content.IsUnlocked(GameIntegration.Outpost));
            }
        }

        // Job 17.
        [Fact]
        public void VictoryScreenOffersThePostgameAndTheOutpostStaysLockedUntilItStarts()
        {
            Host.Start();
            GameHost.Win();
            // No frame has run since the win, so the postgame has not started yet. The popup
            // already offers it, but the outpost stays locked and cannot be placed.
            var popup = Popup(false);
            Assert.True(popup.gameObject.activeSelf);
            Assert.Equal("POSTGAME SETTLEMENT", Label(Field<Button>(popup, "continueButton")));
            GameHost.TakeBlueprint(GameIntegration.OutpostName);
            Assert.False(Content.IsUnlocked(GameIntegration.Outpost));
            Assert.Null(GameHost.Place(GameIntegration.OutpostName, new Vector2Int(4, 4)));
            // Clicking continue hides the popup. The following frame starts the postgame, and only
            // after that can the outpost be placed.
            Field<Button>(popup, "continueButton").onClick.Invoke();
            Assert.False(popup.gameObject.activeSelf);
            GameHost.Frame();
            Assert.NotNull(GameHost.Place(GameIntegration.OutpostName, new Vector2Int(4, 4)));
            // A second outpost at another cell is expected to be refused.
            Assert.Null(GameHost.Place(GameIntegration.OutpostName, new Vector2Int(20, 4)));
        }

        // Job 4.
        [Fact]
        public void ReputationFeedsThePostgameCounterUpToItsTarget()
        {
            var state = Postgame();
            Gain(5);
            // The NaN and negative gains must leave the postgame counter at 5. The game's own
            // reputation stays at 20, the target it reached at victory.
            Gain(float.NaN);
            Gain(-2);
            Assert.Equal((5d, 20f), (state.Reputation, Reputation.Reputation));
            // The game still reports gains as valid while the postgame counter is below its
            // target.
            Assert.True(Reputation.IsValidReputationGain(1));
            // Resolve still earns reputation after victory: 50 points at 0.01 per second, for one second.
            GameHost.Services.ResolveService.resolve["Beaver"] = 50;
            // The ten frames make up the one second, so 5 + 50 × 0.01 × 1 = 5.5, compared to three
            // decimals.
            GameHost.Frame(10);
            Assert.Equal(5.5, state.Reputation, 3);
            // The game counts as finished while reputation keeps feeding the postgame.
            Assert.True(Reputation.IsGameFinished());
            // A gain of 100 clamps the counter at the target of 20. Further gains then become
            // invalid, a completion message is posted and completion is requested.
            Gain(100);
            Assert.Equal(20, state.Reputation);
            Assert.False(Reputation.IsValidReputationGain(1));
            Assert.StartsWith("Postgame reputation complete.", GameIntegration.Message);
            Assert.True(PostgameCompletion.Requested);
            // One frame consumes the request. A further gain at the target must not raise it
            // again.
            GameHost.Frame();
            Assert.False(PostgameCompletion.Requested);
            Gain(1);
            Assert.False(PostgameCompletion.Requested);
        }

        // Job 5.
        [Fact]
        public void ReputationBarShowsTheGoldFillAndAMilestoneDiamondAtEachRung()
        {
            Postgame();
            Gain(5);
            GameHost.Frame();
            var bar = Object.FindObjectOfType<ReputationBar>();
            Assert.NotNull(bar.GetComponent<PostgameHud>());
            // With 5 of 20 reached, the gold fill's left anchor is 1 − 5/20 = 0.75.
            var gold = bar.GetComponentsInChildren<RectTransform>().Single(r => r.name == "Postgame reputation");
            Assert.Equal(.75f, gold.anchorMin.x, 3);
            var markers = Object.FindObjectsOfType<RewardMarker>();
            // Exactly one marker must exist per milestone for a target of 20, each found by its
            // name.
            var milestones = Rules.Milestones(20);
            Assert.Equal(milestones.Length, markers.Length);
            foreach (var milestone in milestones)
            {
                var marker = markers.Single(m => m.name == "Reward at " + milestone.Reputation);
                bool blueprint = milestone.Reward is RewardKind.BlueprintChoice or RewardKind.WildcardBlueprint;
                // Each marker sits at x = 1 − reputation / 20, so a milestone at 10 would sit at
                // 0.5. Blueprint rewards sit at y 0 and all others at y 1.
                Assert.Equal(new Vector2(1 - milestone.Reputation / 20f, blueprint ? 0 : 1), ((RectTransform)marker.transform).anchorMin);
                EngineHost.PointerEnter(marker.gameObject);
                var tooltip = Object.FindObjectsOfType<TMP_Text>().Single(t => t.transform.parent.name == "Reward details");
                // Milestones at or below the current 5 points are marked as reached in the tooltip
                // text.
                var reached = milestone.Reputation <= 5 ? " — reached" : "";
                Assert.Equal(milestone.Reputation + " reputation" + reached + "\n" + Rules.RewardLabel(milestone.Reward), tooltip.text);
                EngineHost.PointerExit(marker.gameObject);
                // FindObjectsOfType skips inactive objects, so hiding the tooltip here keeps the
                // next marker's lookup down to a single text.
                Assert.False(tooltip.gameObject.activeInHierarchy);
            }
        }

        // Job 15.
        [Fact]
        public void CompletionScreenRevealsTheRewardsAndKeepPlayingClosesIt()
        {
            Host.Start();
            // Level, XP and the XP needed for the next level are reset so the reward rows show
            // known values.
            var level = Serviceable.MetaStateService.Level;
            (level.level, level.exp, level.targetExp) = (0, 0, 100);
            GameHost.Win();
            GameHost.Frame();
            // Reaching the full 20 and running one frame opens the completion screen, which pauses
            // time.
            Gain(20);
            GameHost.Frame();
            var screen = Popup(true);
            Assert.True(screen.gameObject.activeInHierarchy);
            Assert.Equal("POSTGAME COMPLETE", Field<TMP_Text>(screen, "headerText").text);
            Assert.Equal(0, Time.timeScale);
            // Twenty frames of half a second each let the reward rows finish appearing before they
            // are read.
            GameHost.Frame(20, .5f);
            var rows = Field<RectTransform>(screen, "content").Find("Postgame reward list").GetComponentsInChildren<TMP_Text>().Select(t => t.text).ToArray();
            // The game's settlement rewards come first, then the postgame extras. With no postgame
            // time elapsed, the added cycle time reads 0 years.
            Assert.Equal(new[] { "SETTLEMENT REWARDS", "Citadel XP: 300", "Coins: 40", "Supplies: 40", "Seal fragments: 1", "Win a Settlement",
                "Citadel Upgrade 1", "Citadel Upgrade 2", "POSTGAME REWARDS",
                "Citadel XP: +150", "Coins: +20", "Supplies: +20", "Seal fragments: +5", "Reserve embarkation points: +2",
                "Postgame rewards collected when moving on.", "Additional cycle time: 0 years (rounded down)" }, rows);
            var keep = Field<Button>(screen, "continueButton");
            Assert.Equal("KEEP PLAYING", Label(keep));
            // Keep playing closes the screen and sets the time scale back to 1.
            keep.onClick.Invoke();
            Assert.False(screen.gameObject.activeSelf);
            Assert.Equal(1, Time.timeScale);
            Assert.Empty(EngineHost.Errors);
        }

        /// <summary>
        /// Snapshots cycle year, seal fragments, bonus preparation points, coins, citadel level and
        /// XP so tests can compare before and after moving on. A missing Coins entry reads as 0.
        /// </summary>
        private static (int, int, int, int, int, int) Payouts()
        {
            var world = Serviceable.WorldStateService;
            var meta = Serviceable.MetaStateService;
            return (world.Cycle.year, world.Cycle.sealFragments, world.CycleEffects.bonusPreparationPoints,
                meta.Economy.currencies.GetValueOrDefault("Coins"), meta.Level.level, meta.Level.exp);
        }

        // Job 14.
        [Fact]
        public void MovingOnPaysTheFullPostgameRewardsOnce()
        {
            Postgame();
            var level = Serviceable.MetaStateService.Level;
            (level.level, level.exp, level.targetExp) = (0, 0, 100);
            // Two postgame years at 50% add one cycle year.
            GameHost.Frame(100, 10f);
            // Reaching the target after that long stretch of time opens the completion screen,
            // whose menu button moves on.
            Gain(20);
            GameHost.Frame();
            // The snapshot is taken after completion and before the click, so the comparison
            // measures only what moving on adds.
            var (year, fragments, points, coins, _, _) = Payouts();
            Field<Button>(Popup(true), "menuButton").onClick.Invoke();
            // 150 XP: level 0 filled at 100, then 50 of the next.
            Assert.Equal((year + 1, fragments + 5, points + 2, coins + 20, 1, 50), Payouts());
            // Moving on leaves the settlement: no game controller remains, the world map is loaded
            // and the time scale is back at 1.
            Assert.Null(GameController.Instance);
            Assert.True(MainController.Instance.IsWorldMapLoaded);
            Assert.Equal(1, Time.timeScale);
            // Three more frames must not pay a second time, so the values stay the same.
            GameHost.Frame(3);
            Assert.Equal((year + 1, fragments + 5, points + 2, coins + 20, 1, 50), Payouts());
            Assert.Empty(EngineHost.Errors);
        }

        // Job 14: with extra rewards off only the years are added; a custom game adds nothing.
        [Fact]
        public void MovingOnWithoutExtraRewardsAddsOnlyTheYears()
        {
            // The extra-rewards switch is read from the plugin config and set back to true in
            // finally so other tests are unaffected.
            var enabled = Plugin.Instance.Config[new ConfigDefinition("Rewards", "Enable extra rewards")];
            // Runs once as a normal game and once as a custom game.
            foreach (var custom in new[] { false, true })
            {
                Postgame();
                GameHost.Services.StateService.Conditions.isCustomGame = custom;
                GameHost.Frame(100, 10f);
                Gain(20);
                // The snapshot is taken before the switch is turned off and before moving on.
                var before = Payouts();
                try
                {
                    enabled.BoxedValue = false;
                    // MoveOn is called directly on the game menu popup rather than through the
                    // completion screen's button.
                    Object.FindObjectOfType<GameMenuPopup>(true).MoveOn();
                }
                finally { enabled.BoxedValue = true; }
                GameHost.Frame();
                // The with expression copies the snapshot with only Item1 replaced. The year
                // therefore rises by one in a normal game, by none in a custom game, and nothing
                // else changes.
                Assert.Equal(before with { Item1 = before.Item1 + (custom ? 0 : 1) }, Payouts());
                Assert.Null(GameController.Instance);
            }
        }

        // Job 24.
        [Fact]
        public void CodexShowsTheOutpostsOwnDescriptionAndOtherBuildingsTheGamesPreview()
        {
            Host.Start();
            var wiki = Object.FindObjectOfType<WikiBuildingsPanel>(true);
            // The wiki panel must be active before previews are shown.
            wiki.gameObject.SetActive(true);
            var own = Field<SimplePreview>(wiki, "simplePreview");
            var academy = GameHost.Settings.GetBuilding("Academy");
            wiki.ShowPreviewFor(academy);
            // Showing the Academy and then the outpost swaps the panel's current preview to a
            // separate outpost preview and hides the panel's own.
            wiki.ShowPreviewFor(GameIntegration.Outpost);
            var outpost = Field<Component>(wiki, "currentPreview");
            Assert.NotSame(own, outpost);
            Assert.True(outpost.gameObject.activeSelf);
            Assert.False(own.gameObject.activeSelf);
            Assert.StartsWith("A permanent link to the Smoldering City", Field<TMP_Text>(outpost, "descText").text);
            // The outpost preview hides its specialization text.
            Assert.False(Field<TMP_Text>(outpost, "specializationText").gameObject.activeSelf);
            // Going back to an ordinary building restores the panel's own simple preview and hides
            // the outpost's.
            wiki.ShowPreviewFor(academy);
            Assert.Same(own, Field<Component>(wiki, "currentPreview"));
            Assert.True(own.gameObject.activeSelf);
            Assert.False(outpost.gameObject.activeSelf);
            Assert.Equal(academy.Description, Field<TMP_Text>(own, "descText").text);
        }

        // Job 25.
        [Fact]
        public void ModMenuSlidersStepThroughTheAllowedValues()
        {
            Host.Load();
            // Builds the plugin's settings section under a new parent, which is expected to hold 8
            // rows.
            var section = ModMenuTab.BuildConfigSection(Plugin.Instance, new GameObject("Mod menu").transform);
            Assert.Equal(8, section.transform.childCount);
            var row = section.transform.Find("Relic cost");
            var slider = row.GetComponentInChildren<Slider>(true);
            // The relic cost slider runs over whole numbers from 0 to 5 and starts at 1. There is
            // one notch per allowed value, so 0 to 5 gives 6 notches.
            Assert.Equal((0f, 5f, true, 1f), (slider.minValue, slider.maxValue, slider.wholeNumbers, slider.value));
            Assert.Equal(6, row.GetComponentsInChildren<RectTransform>(true).Count(r => r.name.StartsWith("Notch")));
            // Each slider change is expected to raise the options revision by exactly one and to
            // update the row label.
            var revision = Plugin.OptionsRevision;
            try
            {
                slider.value = 3;
                Assert.Equal(3f, Plugin.Multiplier("Relic cost"));
                Assert.Equal(revision + 1, Plugin.OptionsRevision);
                Assert.Equal("Relic cost (3×)", row.Find("Label").GetComponent<TMP_Text>().text);
            }
            finally { Plugin.Instance.Config[new ConfigDefinition("Multipliers", "Relic cost")].BoxedValue = 1f; }
            // The maximum added years slider has its own range, up to 6, with a starting value of
            // 3.
            var years = section.transform.Find("Maximum added years").GetComponentInChildren<Slider>(true);
            Assert.Equal((6f, 3f), (years.maxValue, years.value));
        }
    }
}
