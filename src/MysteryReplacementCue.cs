/*
 * Shows a short-lived arrow under the seasonal effect slot whose model has the given name. Show
 * removes any earlier cue, then finds the slot by reading its private model field through
 * reflection. It attaches a holder just below that slot, and the cue's Update fades it in and out
 * before destroying it after 5 seconds.
 */
using Eremite.Model;
using Eremite.View.HUD;
using Eremite.View.HUD.SeasonConditions;
using HarmonyLib;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Obmevik.ExpandedPostgame
{
    // Small, finite arrow under our replacement icon.
    internal sealed class MysteryReplacementCue : MonoBehaviour
    {
        private float started;
        private Image arrow;
        internal static void Show(string modelName)
        {
            foreach (var old in FindObjectsOfType<MysteryReplacementCue>())
                GameObject.Destroy(old.gameObject);
            var slot = FindObjectsOfType<SeasonSimpleEffectSlot>().FirstOrDefault(s =>
                (AccessTools.Field(typeof(SeasonSimpleEffectSlot), "model").GetValue(s) as SimpleSeasonalEffectModel)?.Name == modelName);
            // With no matching slot nothing is shown, though earlier cues are already gone.
            if (slot == null) return;
            var holder = PostgameHud.NewRect("New forest mystery", slot.transform);
            holder.anchorMin = holder.anchorMax = new Vector2(.5f, 0f);
            holder.pivot = new Vector2(.5f, 1f);
            holder.anchoredPosition = new Vector2(0f, -6f);
            holder.sizeDelta = new Vector2(24f, 28f);
            var cue = holder.gameObject.AddComponent<MysteryReplacementCue>();
            cue.arrow = holder.gameObject.AddComponent<Image>();
            // Same Eremite up arrow used by resource and mystery indicators.
            cue.arrow.sprite = Resources.FindObjectsOfTypeAll<Sprite>().FirstOrDefault(s => s.name == "Indicator Arrow Up");
            cue.arrow.preserveAspect = true;
            cue.arrow.raycastTarget = false;
            cue.started = Time.unscaledTime;
            // Starts fully transparent; Update fades it in.
            cue.arrow.color = new Color(1f, .85f, .3f, 0f);
        }

        private void Update()
        {
            float age = Time.unscaledTime - started;
            if (age >= 5f) { Destroy(gameObject); return; }
            // Fades in over 0.4 s and out over the last 0.7 s, smoothed: at age 0.2 or 4.65 the
            // ramp is 0.5, and between 0.4 and 4.3 it is 1.
            float alpha = Mathf.SmoothStep(0f, 1f, Mathf.Min(age / .4f, (5f - age) / .7f));
            arrow.color = new Color(1f, .85f, .3f, alpha);
        }
    }
}
