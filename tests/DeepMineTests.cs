/*
 * Checks the Deep Mine, a postgame mine that produces without ore under it, switches its product
 * through a button on the mine panel, and takes on the Mine's effects. Both tests start from
 * Postgame(), which wins the game, places ore away from the site, then builds and staffs the mine.
 * Frames run between steps so that construction finishes and production runs before storage is
 * read.
 */
using System.Linq;
using Eremite;
using Eremite.Buildings;
using Eremite.Characters.Villagers;
using Eremite.Model;
using Eremite.Model.Effects;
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
            // Win followed by one frame enters the postgame, and only then is the blueprint taken
            // and the mine placed.
            Host.Start();
            GameHost.Win();
            GameHost.Frame();
            GameHost.PlaceOre(new Vector2Int(40, 40), 5);
            GameHost.TakeBlueprint(DeepMine.Name);
            var mine = (Mine)GameHost.Place(DeepMine.Name, new Vector2Int(30, 10));
            GameHost.Hire(mine);
            // Frame(11) after hiring lets construction complete, so the tests can assert
            // IsFinished.
            GameHost.Frame(11);
            return mine;
        }

        [Fact]
        public void DeepMineMinesItsSelectedResourceWithoutOreAndCyclesOnItsSwapButton()
        {
            var mine = Postgame();
            Assert.True(mine.IsFinished());
            Assert.Empty(GameHost.Alerts);
            // The finished mine raises no alert and highlights no cells on the mine plan overlay,
            // although no ore lies under it.
            Assert.Empty(GameHost.MinePlanOverlay.highlighted);

            GameHost.Frame(101);
            Assert.Equal(new[] { "Coal", "Oil" }, mine.ProductionStorage.goods.Keys);
            var panel = GameHost.MinePanel();
            GameHost.Select(mine);
            // Passing true also searches inactive children, but only a button active in the
            // hierarchy is taken, so a hidden copy is passed over.
            var swap = panel.GetComponentsInChildren<Button>(true).First(b => b.name == "Deep Mine Resource" && b.gameObject.activeInHierarchy);
            swap.onClick.Invoke();
            GameHost.Frame(101);
            // After one click and another 101 frames, one Stone has come in beside the Coal, and
            // the possible products list all three goods.
            Assert.Equal(1, mine.ProductionStorage.goods["Coal"]);
            Assert.Equal(1, mine.ProductionStorage.goods["Stone"]);
            Assert.Equal(new[] { "Coal", "Oil", "Stone" }, mine.GetPossibleProducts());
            swap.onClick.Invoke();
            Assert.True(mine.state.recipes[0].active);
            Assert.False(mine.state.recipes[1].active);
        }

        [Fact]
        public void DeepMineTakesTheMinesBonusesPerksAndUpgrades()
        {
            var mine = Postgame();
            var game = GameIntegration.G;
            // The content's effects for the Mine, applied as the game applies them.
            void Apply(string effect) => GameHost.Settings.GetEffect("Mine " + effect).Apply();
            Apply("Bonus");
            int capacity = mine.ProductionStorage.capacity;
            Apply("Storage");
            // Capacity is read before the Storage effect, so the check is exactly 5 more slots
            // whatever the base value is.
            Assert.Equal(capacity + 5, mine.ProductionStorage.capacity);
            GameHost.Frame(51);
            // With the Bonus applied, 51 frames yield 2 Coal and 3 Oil.
            Assert.Equal(2, mine.ProductionStorage.goods["Coal"]);
            Assert.Equal(3, mine.ProductionStorage.goods["Oil"]);

            Apply("Perk");
            Apply("Workers' Perk");
            Assert.Equal(new[] { "Mine Tools" }, mine.state.perks);
            Assert.Contains("Mine Know-how", game.VillagersService.Villagers.Values.Single(v => v.GetWorkplace() == mine).perks);
            // A Deep Mine built later gets them too, and so does its worker.
            var later = (Mine)GameHost.Place(DeepMine.Name, new Vector2Int(34, 10));
            // Frame(11) finishes the second mine before its perks are read, and the new worker's
            // perks come from the villager that Hire returns.
            GameHost.Frame(11);
            Assert.Equal(new[] { "Mine Tools" }, later.state.perks);
            Assert.Equal(new[] { "Mine Know-how" }, GameHost.Hire(later).perks);
            // Removed, they leave both mines and their workers.
            GameHost.Settings.GetEffect("Mine Perk").Remove();
            GameHost.Settings.GetEffect("Mine Workers' Perk").Remove();
            Assert.Empty(mine.state.perks.Concat(later.state.perks).Concat(game.VillagersService.Villagers.Values.SelectMany(v => v.perks)));

            // The charge upgrade becomes the driller; the composite keeps only its other perks.
            var options = DeepMine.Model.levels[0].options;
            // Option 0 of level 0 is an automaton perk whose model is named after the Deep Mine
            // plus "_Automaton".
            Assert.Equal(DeepMine.Name + "_Automaton", ((AutomatonBuildingPerkModel)options[0]).model.name);
            Assert.Equal(new[] { "Better Picks" }, ((DeepMineUpgrade)options[1]).Perks.Select(p => p.Name));
        }
    }
}
