using System.Collections.Generic;
using Eremite;
using Eremite.Model;
using Eremite.Model.State;
using Eremite.Services;
using UnityEngine;
using Xunit;

namespace Obmevik.ExpandedPostgame.Tests
{
    public class GladeHistoryTests
    {
        [Fact]
        public void RevealedGladesStayCountedAfterReload()
        {
            Host.Start();
            var glade = new GladeState { model = "Glade", dangerLevel = DangerLevel.Forbidden, fields = new List<Vector2Int> { new(10, 10) } };
            GameIntegration.G.GladesService.RevealGlade(glade);
            GameHost.Win();
            GameHost.Frame();
            GameHost.SaveAndReload();
            GameHost.Frame(4);
            Assert.Equal(1, OutpostActions.TotalForbidden);
            Assert.Equal(1, OutpostActions.CompletedForbidden);
            GameIntegration.G.StateService.Stats.gladesDiscovered.Add(new GladeDiscoveryRecord { level = DangerLevel.Dangerous });
            GameHost.Frame(4);
            Assert.Equal(2, OutpostActions.TotalGlades);
        }
    }
}
