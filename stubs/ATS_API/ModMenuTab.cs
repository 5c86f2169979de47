// Stand-in for the modding API's mod-menu tab that builds controls for a plug-in's config.
using BepInEx;
using BepInEx.Configuration;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class ModMenuTab
{
    // Host side: builds the plug-in's section under parent, one slider per float entry.
    public static GameObject BuildConfigSection(BaseUnityPlugin plugin, Transform parent)
    {
        var section = new GameObject(plugin.Info.Metadata.Name);
        section.transform.SetParent(parent, false);
        var template = SliderTemplate();
        foreach (var pair in plugin.Config)
            if (pair.Value.SettingType == typeof(float)) AddFloatSlider(template, section, pair.Value);
        Object.Destroy(template);
        return section;
    }

    // An inactive row: a "Label" child with a text and a "Slider" child with a slider.
    private static GameObject SliderTemplate()
    {
        var template = new GameObject("Slider Template");
        template.SetActive(false);
        var label = new GameObject("Label");
        label.transform.SetParent(template.transform, false);
        label.AddComponent<TextMeshProUGUI>();
        var slider = new GameObject("Slider");
        slider.transform.SetParent(template.transform, false);
        slider.AddComponent<Slider>();
        return template;
    }

    private static void AddFloatSlider(GameObject sliderTemplate, GameObject modSection, ConfigEntryBase entry)
    {
        var control = Object.Instantiate(sliderTemplate, modSection.transform);
        control.name = entry.Definition.Key;
        PopulateToolTip(control, entry);
        control.transform.Find("Label").GetComponent<TMP_Text>().text = entry.Definition.Key;
        var slider = control.GetComponentInChildren<Slider>(true);
        if (entry.Description.AcceptableValues is AcceptableValueRange<float> range)
        {
            slider.minValue = range.MinValue;
            slider.maxValue = range.MaxValue;
        }
        slider.SetValueWithoutNotify((float)entry.BoxedValue);
        slider.onValueChanged.AddListener(value => entry.BoxedValue = value);
        control.SetActive(true);
    }

    private static void PopulateToolTip(GameObject control, ConfigEntryBase entry)
    {
        var tooltip = control.AddComponent<ModMenuTooltip>();
        tooltip.title = entry.Definition.Key;
        tooltip.description = entry.Description.Description;
    }
}

// The tooltip text shown when hovering a mod-menu control.
public partial class ModMenuTooltip : MonoBehaviour
{
    public string title;
    public string description;
}
