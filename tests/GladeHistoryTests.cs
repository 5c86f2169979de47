/*
 * Checks that the glade counts reported by OutpostActions survive a save and reload: the total of
 * forbidden glades, how many were completed, and the total of glades, which also counts discovery
 * records added to the game's stats. Frames after the reload and after the added record let the
 * counts update.
 */
using System.Linq;
using Eremite;
using Eremite.Model;
using Eremite.Services;
using Xunit;

namespace Obmevik.ExpandedPostgame.Tests
{
    public class GladeHistoryTests
    {
        [Fact]
        public void RevealedGladesStayCountedAfterReload()
        {
            Host.Start();
            // The player reveals one of the map's two forbidden glades and investigates its event.
            var glades = GameIntegration.G.StateService.World.glades;
            var glade = GameHost.RevealGlade(glades.First(g => g.dangerLevel == DangerLevel.Forbidden).fields[0]);
            GameIntegration.G.BuildingsService.Relics.Values.Single(r => r.Field == glade.relics[0].field).StartInvestigation();
            GameHost.Frame(3, 5f);
            GameHost.Win();
            GameHost.Frame();
            GameHost.SaveAndReload();
            GameHost.Frame(4);
            // Both forbidden glades are counted, and only the investigated one counts as
            // completed.
            Assert.Equal(2, OutpostActions.TotalForbidden);
            Assert.Equal(1, OutpostActions.CompletedForbidden);
            GameIntegration.G.StateService.Stats.gladesDiscovered.Add(new GladeDiscoveryRecord { level = DangerLevel.Dangerous });
            GameHost.Frame(4);
            // The new discovery record raises the total to the map's glade count plus one.
            Assert.Equal(glades.Count + 1, OutpostActions.TotalGlades);
        }
    }
}
