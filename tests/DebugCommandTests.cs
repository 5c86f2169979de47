/*
 * Sends the postgame's debug commands to QuantumConsole as typed text after a won game, and checks
 * their effects on GameIntegration.State and on Amber in storage.
 */
using Eremite;
using QFSW.QC;
using Xunit;

namespace Obmevik.ExpandedPostgame.Tests
{
    public class DebugCommandTests
    {
        [Fact]
        public void TypedCommandsReachThePostgame()
        {
            Host.Start();
            GameHost.Win();
            GameHost.Frame();
            var state = GameIntegration.State;
            Assert.True(state.Started);
            var amber = GameIntegration.G.StorageService.GetAmount("Amber");
            QuantumConsole.InvokeCommand("Cash");
            Assert.Equal(amber + 5000, GameIntegration.G.StorageService.GetAmount("Amber"));

            Assert.False(state.ExpeditionsUnlocked);
            QuantumConsole.InvokeCommand("UnlockExpeditions");
            Assert.True(state.ExpeditionsUnlocked);
            state.StartExpedition(600);
            QuantumConsole.InvokeCommand("AdvanceExpedition 50");
            // Advancing a 600 s expedition by 50 percent leaves 300 s, compared to three decimal
            // places.
            Assert.Equal(300, state.ExpeditionSecondsRemaining, 3);
            // An out-of-range percentage returns this message and leaves the remaining time
            // unchanged.
            Assert.Equal("Use a percentage from 0 to 100.", QuantumConsole.InvokeCommand("AdvanceExpedition 150"));
            Assert.Equal(300, state.ExpeditionSecondsRemaining, 3);

            QuantumConsole.InvokeCommand("UnlockOrders");
            // The command opens all five slots at once, which otherwise takes two years.
            Assert.Equal(5, state.CityOrders.Orders.FindAll(o => o.Unlocked).Count);
        }
    }
}
