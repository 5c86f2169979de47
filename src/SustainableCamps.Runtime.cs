namespace Obmevik.ExpandedPostgame;

using HarmonyLib;
using UniRx;

/// <summary>
/// Lets deposit depletion trackers also react when a sustainable hut's node is depleted.
/// </summary>
[HarmonyPatch(typeof(Eremite.Controller.Effects.DepositDepletedMonitor), "AddHandle")]
internal static class SustainableDepletionPerks
{
    static void Postfix(Eremite.Controller.Effects.DepositDepletedTracker tracker)
    {
        // Adding the subscription to the tracker's handle disposes it along with the tracker. The
        // event value is discarded and null is passed.
        tracker.handle.Add(SustainableCamps.NodeDepleted.Subscribe(_ => tracker.Update(null)));
    }
}
