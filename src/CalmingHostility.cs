/*
 * Two Harmony postfixes tie the calming mechanic into the hostility display when the integration
 * is active. One refreshes the outpost actions after a relic resolves. The other adds a "Calming
 * the Forest" row to the hostility tooltip, showing the reduction and calming points. It builds
 * this row once by cloning the first slot and reuses it on later rebuilds.
 */
using System.Collections.Generic;
using System.Linq;
using Eremite.View.HUD.Hostility;
using HarmonyLib;
using TMPro;
using UnityEngine;

namespace Obmevik.ExpandedPostgame;

[HarmonyPatch(typeof(Eremite.Buildings.Relic), "Resolve")]
static class UpdateCalmingOnResolution
{
    /// <summary>
    /// Runs after every relic resolution, but refreshes only when the integration is active.
    /// </summary>
    static void Postfix() { if (GameIntegration.Active) OutpostActions.Refresh(); }
}

/// <summary>Adds the calming reduction as the last row of the hostility-source breakdown.</summary>
[HarmonyPatch(typeof(HostilityTooltip), "SetUpSlots")]
static class CalmingTooltipRow
{
    static void Postfix(HostilityTooltip __instance)
    {
        var slots = (List<HostilitySourceSlot>)AccessTools.Field(typeof(HostilityTooltip), "slots").GetValue(__instance);
        // With no slots there is no template to clone the row from, and no parent to hold it.
        if (slots.Count == 0) return;
        var container = slots[0].transform.parent;
        // The row is looked up by name, so later rebuilds reuse it instead of stacking new clones.
        var added = container.Find("Calming the Forest row");
        if (!GameIntegration.Active)
        {
            if (added != null) added.gameObject.SetActive(false);
            return;
        }
        var slot = added != null ? added.GetComponent<HostilitySourceSlot>() : UnityEngine.Object.Instantiate(slots[0], container, false);
        slot.name = "Calming the Forest row";
        slot.gameObject.SetActive(true);
        // Moving it to the last sibling keeps it at the bottom, even after the game reorders or
        // adds slots.
        slot.transform.SetAsLastSibling();
        var label = (TMP_Text)AccessTools.Field(typeof(HostilitySourceSlot), "label").GetValue(slot);
        var counter = (TMP_Text)AccessTools.Field(typeof(HostilitySourceSlot), "counter").GetValue(slot);
        // P0 renders the fraction as a whole percentage, so 0.25 shows as 25 percent.
        label.text = string.Format("Calming the Forest ({0:P0})", OutpostActions.Reduction);
        counter.text = "−" + OutpostActions.CalmingPoints;
        counter.color = (Color)AccessTools.Field(typeof(HostilitySourceSlot), "positiveColor").GetValue(slots[0]);
        var setUp = AccessTools.Method(typeof(HostilityTooltip), "SetUpHeight", null, null);
        // The cloned row is not in the slots list, so the height is computed from the active
        // listed slots plus one.
        setUp.Invoke(__instance, new object[] { slots.Count(s => s.gameObject.activeSelf) + 1 });
    }
}
