// Stand-in for the game, host side: the HUD's alerts, raised by the game's monitors checked each frame.
using System.Collections.Generic;
using Eremite.Services.Monitors;

namespace Eremite
{
    public static partial class GameHost
    {
        // The alerts the HUD shows now, by name.
        public static readonly List<string> Alerts = new List<string>();
        private static readonly CampsMonitor campsMonitor = new CampsMonitor();
        private static readonly GathererHutsMonitor gathererHutsMonitor = new GathererHutsMonitor();
        private static readonly NoTreesMarkedMonitor noTreesMarkedMonitor = new NoTreesMarkedMonitor();
        private static readonly MinesMonitor minesMonitor = new MinesMonitor();

        // The HUD asks each monitor whether its alert is on.
        private static void CheckAlerts()
        {
            Alerts.Clear();
            if (campsMonitor.IsActive()) Alerts.Add("No resources in range");
            if (gathererHutsMonitor.IsActive()) Alerts.Add("No deposits in range");
            if (noTreesMarkedMonitor.IsActive()) Alerts.Add("No trees marked");
            if (minesMonitor.IsActive()) Alerts.Add("No ore");
        }
    }
}
