/*
 * Exposes console commands through the Quantum Console Command attribute for testing postgame
 * content, and each one returns the message the console shows. Cash needs only a loaded
 * settlement, while the expedition commands need the postgame to be active.
 */
using System.Linq;
using Eremite.Model;
using QFSW.QC;
using UnityEngine;
namespace Obmevik.ExpandedPostgame
{
    public static class PostgameDebugCommands
    {
        [Command]
        public static string UnlockOrders() { return PostgameOrders.UnlockOrders(); }
        [Command]
        public static string Cash()
        {
            if (!GameIntegration.Ready) return "Load a settlement first.";
            GoodModel amber = GameIntegration.Good("Amber");
            // Stores 5,000 of the good named Amber as a custom storage operation.
            GameIntegration.G.StorageService.Store(new Good(amber.Name, 5000), StorageOperationType.custom);
            return "Added 5,000 amber.";
        }
        [Command]
        public static string UnlockExpeditions()
        {
            if (!GameIntegration.Active) return "Enter postgame first.";
            GameIntegration.State.DebugExpeditionsUnlocked = true;
            return "Expeditions unlocked for this settlement. Rites and hostility unchanged.";
        }
        [Command]
        public static string AdvanceExpedition(float percent = 99f)
        {
            if (!GameIntegration.Active || !GameIntegration.State.ExpeditionRunning) return "Send an expedition first.";
            // NaN, infinite and out-of-range inputs are refused before any time is ticked.
            if (float.IsNaN(percent) || float.IsInfinity(percent) || percent < 0f || percent > 100f) return "Use a percentage from 0 to 100.";
            // Ticks by that share of the remaining time, computed in double: 50 with 600 seconds
            // left ticks 300 seconds.
            Progression.TickExpedition((float)(GameIntegration.State.ExpeditionSecondsRemaining * percent / 100d));
            return "Advanced " + percent + "% of the remaining expedition time.";
        }
    }
}
