// Stand-in for the game, host side: ores under the map and the mine panel.
using System.Linq;
using System.Reflection;
using Eremite.Buildings.UI;
using Eremite.MapObjects;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Eremite
{
    public static partial class GameHost
    {
        // An ore vein lying on the field, with its charges.
        public static Ore PlaceOre(Vector2Int field, int charges)
        {
            var ore = new GameObject("Ore").AddComponent<Ore>();
            ore.field = field;
            ore.charges = ore.maxCharges = charges;
            return ore;
        }

        // The game's mine panel: a slot per recipe with its toggle button and charges bar.
        public static MinePanel MinePanel()
        {
            var panel = Object.FindObjectsOfType<MinePanel>(true).FirstOrDefault();
            if (panel != null) return panel;
            panel = Panel<MinePanel>(out var recipes);
            var slots = Enumerable.Range(0, 3).Select(i =>
            {
                var slot = UIRect("Recipe slot", recipes).gameObject.AddComponent<MineRecipeSlot>();
                var checkmark = new GameObject("Checkmark");
                checkmark.transform.SetParent(slot.transform, false);
                var toggle = UIRect("Toggle", slot.transform).gameObject.AddComponent<Button>();
                toggle.onClick.AddListener(slot.OnToggleClicked);
                SetBase(slot, "nameText", Label("Name", slot.transform));
                SetBase(slot, "toggleCheckmark", checkmark);
                Set(slot, "toggleButton", toggle);
                Set(slot, "progressText", Label("Charges", slot.transform));
                Set(slot, "progressBar", UIRect("Charges bar", slot.transform).gameObject.AddComponent<Slider>());
                return slot;
            }).ToList();
            Set(panel, "recipeSlots", slots);
            return panel;
        }

        private static void SetBase(BaseRecipeSlot slot, string field, object value) =>
            typeof(BaseRecipeSlot).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(slot, value);
    }
}
