/*
 * Replaces the Codex building preview for the Outpost with a cloned simple preview that shows the
 * model's description and hides its specialization line; every other building falls through to the
 * game's own ShowPreviewFor.
 */
using HarmonyLib;
using System;
using System.Reflection;
using Eremite.Buildings;
using Eremite.Buildings.UI;
using Eremite.View.UI.Wiki;
using TMPro;
using UnityEngine;
namespace Obmevik.ExpandedPostgame
{
    /// <summary>
    /// Attached to the Codex panel to hold its cloned preview, so the clone is made once per panel
    /// and then reused.
    /// </summary>
    internal sealed class OutpostCodexPreview : MonoBehaviour { internal SimplePreview Preview; }
    [HarmonyPatch(typeof(WikiBuildingsPanel), "ShowPreviewFor")]
    internal static class OutpostCodex
    {
        private static readonly FieldInfo Description = AccessTools.Field(typeof(BuildingPreview), "descText");
        private static readonly FieldInfo Specialization = AccessTools.Field(typeof(BuildingPreview), "specializationText");
        private static bool Prefix(WikiBuildingsPanel __instance, BuildingModel model, SimplePreview ___simplePreview, ref Component ___currentPreview)
        {
            if (model == null || model.Name != GameIntegration.OutpostName) return true;
            OutpostCodexPreview host = __instance.GetComponent<OutpostCodexPreview>();
            if (host == null) host = __instance.gameObject.AddComponent<OutpostCodexPreview>();
            if (host.Preview == null)
            {
                // The clone sits beside the original under the same parent and starts inactive, so
                // it only appears after it is filled in below.
                host.Preview = UnityEngine.Object.Instantiate(___simplePreview, ___simplePreview.transform.parent, false);
                host.Preview.name = "Citadel Outpost Codex Description";
                host.Preview.gameObject.SetActive(false);
            }
            SimplePreview p = host.Preview;
            p.Show(model);
            ((TMP_Text)Description.GetValue(p)).text = model.Description;
            ((Component)Specialization.GetValue(p)).gameObject.SetActive(false);
            // Hides the previously shown preview and records the clone through the injected field,
            // so the panel treats the clone as its current preview.
            if (___currentPreview != null && ___currentPreview != p) ___currentPreview.gameObject.SetActive(false);
            ___currentPreview = p;
            p.gameObject.SetActive(true);
            p.UpdateLayouts();
            // Returning false skips the original method for the Outpost.
            return false;
        }
    }
}
