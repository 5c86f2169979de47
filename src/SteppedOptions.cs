/*
 * Replaces the mod menu's float sliders for this plugin's own settings with a whole-number slider
 * whose positions index a fixed list of allowed values. The patch builds the control and sets the
 * slider range, and then SteppedOptionRow draws notches and keeps the slider, the label and the
 * config entry in sync. Normalize snaps every stored float setting to its nearest allowed value,
 * so stored values match a slider position.
 */
using System;
using System.Linq;
using BepInEx.Configuration;
using Eremite.View;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Obmevik.ExpandedPostgame
{
    internal sealed class SteppedOptionRow : MonoBehaviour
    {
        private ConfigEntryBase entry;
        private Slider slider;
        private TMP_Text label;
        private float[] values;

        private string Format(float value)
        {
            // Multipliers show as e.g. "0.5×" or "2×", the postgame time rate as "25%", and
            // everything else as a whole number.
            if (entry.Definition.Section == "Multipliers") return value.ToString("0.#") + "×";
            if (entry.Definition.Key == "Postgame time percentage") return value.ToString("0") + "%";
            return value.ToString("0");
        }

        internal void SetUp(ConfigEntryBase config, Slider control, TMP_Text text)
        {
            entry = config;
            slider = control;
            label = text;
            values = SteppedOptions.Values(entry);
            // Notches go under the handle's parent and are moved to first sibling so they draw
            // behind the handle. Anchor x is i/(n-1), e.g. 0, 0.25, 0.5, 0.75 and 1 for five
            // values.
            Transform notchParent = slider.handleRect != null ? slider.handleRect.parent : slider.transform;
            for (int i = 0; i < values.Length; i++)
            {
                RectTransform notch = PostgameHud.NewRect("Notch " + i, notchParent);
                Vector2 anchor = new Vector2((float)i / (values.Length - 1), 0.5f);
                notch.anchorMax = anchor; notch.anchorMin = anchor;
                notch.sizeDelta = new Vector2(2f, 12f);
                Image image = notch.gameObject.AddComponent<Image>();
                image.color = new Color(0.7f, 0.58f, 0.3f); image.raycastTarget = false;
                notch.SetAsFirstSibling();
            }
            // The slider reports an index, which is mapped back to the allowed value before being
            // written to the entry.
            slider.onValueChanged.AddListener(index => { entry.BoxedValue = values[(int)index]; Refresh(); });
            Refresh();
        }

        private void OnEnable() { if (entry != null) Refresh(); }
        /// <summary>
        /// SetValueWithoutNotify keeps the listener from writing the value back. Array.IndexOf
        /// gives -1 for a stored value outside the list, which is why Normalize snaps values first.
        /// </summary>
        private void Refresh() { slider.SetValueWithoutNotify(Array.IndexOf(values, (float)entry.BoxedValue)); label.text = entry.Definition.Key + " (" + Format((float)entry.BoxedValue) + ")"; }
    }

    internal static class SteppedOptions
    {
        private static bool normalizing;

        /// <summary>
        /// Multipliers allow 0.5 to 10, the postgame time rate allows 0 to 100 percent, and every
        /// other float setting allows 0 to 6.
        /// </summary>
        internal static float[] Values(ConfigEntryBase entry)
        {
            if (entry.Definition.Section == "Multipliers") return new float[] { 0.5f, 1.0f, 2f, 3f, 5f, 10f };
            if (entry.Definition.Key == "Postgame time percentage") return new float[] { 0f, 10f, 25f, 50f, 100f };
            return new float[] { 0f, 1f, 2f, 3f, 4f, 5f, 6f };
        }

        /// <summary>
        /// Only entries from this plugin's own config file get stepped sliders; all others keep the
        /// game's slider.
        /// </summary>
        internal static bool Own(ConfigEntryBase entry) => Plugin.Instance != null && entry.ConfigFile == Plugin.Instance.Config;

        /// <summary>
        /// Each float entry moves to the nearest allowed value, e.g. 0.8 as a multiplier becomes 1.
        /// On a tie, the stable OrderBy keeps the earlier list value, so 0.75 becomes 0.5. The flag
        /// blocks re-entry while values are being written.
        /// </summary>
        internal static void Normalize()
        {
            if (normalizing) return;
            normalizing = true;
            try
            {
                foreach (var pair in Plugin.Instance.Config)
                {
                    if (pair.Value.SettingType != typeof(float)) continue;
                    float value = (float)pair.Value.BoxedValue;
                    pair.Value.BoxedValue = Values(pair.Value).OrderBy(v => Math.Abs(v - value)).First();
                }
            }
            finally { normalizing = false; }
        }
    }

    [HarmonyPatch(typeof(ModMenuTab), "AddFloatSlider")]
    internal static class SteppedOptionsPatch
    {
        /// <summary>
        /// Builds the control from the game's template but returns false to skip the game's own
        /// slider. Localization is removed so it cannot overwrite the label, template listeners are
        /// cleared, and the range is set to whole-number indexes 0 to count-1 before SetUp reads
        /// the slider.
        /// </summary>
        private static bool Prefix(GameObject sliderTemplate, GameObject modSection, ConfigEntryBase entry)
        {
            if (!SteppedOptions.Own(entry)) return true;
            GameObject control = UnityEngine.Object.Instantiate(sliderTemplate, modSection.transform);
            control.name = entry.Definition.Key;
            AccessTools.Method(typeof(ModMenuTab), "PopulateToolTip").Invoke(null, new object[] { control, entry });
            Component labelObject = control.transform.Find("Label");
            LocalizationText localization = labelObject.GetComponent<LocalizationText>();
            if (localization != null) { localization.enabled = false; UnityEngine.Object.Destroy(localization); }
            TMP_Text label = labelObject.GetComponent<TMP_Text>();
            Slider slider = control.GetComponentInChildren<Slider>(true);
            slider.onValueChanged.RemoveAllListeners(); slider.minValue = 0; slider.maxValue = SteppedOptions.Values(entry).Length - 1; slider.wholeNumbers = true;
            control.AddComponent<SteppedOptionRow>().SetUp(entry, slider, label);
            control.SetActive(true);
            return false;
        }
    }
}
