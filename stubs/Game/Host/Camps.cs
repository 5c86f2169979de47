// Stand-in for the game, host side: trees and deposits on the map, workers, and the camp panels.
using System.Linq;
using Eremite.Buildings;
using Eremite.Buildings.UI;
using Eremite.Characters.Villagers;
using Eremite.MapObjects;
using Eremite.Model;
using Eremite.View;
using Eremite.View.UI;
using TMPro;
using UnityEngine;

namespace Eremite
{
    public static partial class GameHost
    {
        private static int lastActorId;

        // A tree of the model standing on the field, with its full charges.
        public static NaturalResource PlantTree(string model, Vector2Int field)
        {
            var tree = MapObject<NaturalResource>(Settings.GetNaturalResource(model), field);
            tree.model = Settings.GetNaturalResource(model);
            tree.field = field;
            tree.charges = tree.model.charges;
            return tree;
        }

        // A deposit of the model lying on the field, with its full charges.
        public static ResourceDeposit PlaceDeposit(string model, Vector2Int field)
        {
            var deposit = MapObject<ResourceDeposit>(Settings.ResourcesDeposits.First(d => d.Name == model), field);
            deposit.model = Settings.ResourcesDeposits.First(d => d.Name == model);
            deposit.field = field;
            deposit.charges = deposit.model.charges;
            return deposit;
        }

        // A villager who takes the building's first free workplace.
        public static Villager Hire(ProductionBuilding building)
        {
            var villager = new GameObject("Villager").AddComponent<Villager>();
            villager.Id = ++lastActorId;
            Services.VillagersService.Villagers[villager.Id] = villager;
            building.AddWorker(villager);
            return villager;
        }

        // The game's camp panel: tabs over a recipes section holding the recipe toggles and their none button.
        public static CampPanel CampPanel()
        {
            var panel = Object.FindObjectsOfType<CampPanel>(true).FirstOrDefault();
            if (panel != null) return panel;
            panel = Panel<CampPanel>(out var recipes);
            Set(panel, "noneButton", UIRect("None", recipes).gameObject.AddComponent<ToggleButton>());
            var slots = Enumerable.Range(0, 3).Select(i =>
            {
                var slot = UIRect("Recipe slot", recipes).gameObject.AddComponent<CampRecipeSlot>();
                var checkmark = new GameObject("Checkmark");
                checkmark.transform.SetParent(slot.transform, false);
                UIRect("Toggle", slot.transform).gameObject.AddComponent<UnityEngine.UI.Button>().onClick.AddListener(slot.OnToggleClicked);
                SetBase(slot, "nameText", Label("Name", slot.transform));
                SetBase(slot, "toggleCheckmark", checkmark);
                return slot;
            }).ToList();
            Set(panel, "recipeSlots", slots);
            return panel;
        }

        // The game's gatherers' hut panel: tabs over a recipes section with a slot per recipe.
        public static GathererHutPanel GathererHutPanel()
        {
            var panel = Object.FindObjectsOfType<GathererHutPanel>(true).FirstOrDefault();
            if (panel != null) return panel;
            panel = Panel<GathererHutPanel>(out var recipes);
            var slots = Enumerable.Range(0, 3).Select(i =>
            {
                var slot = UIRect("Recipe slot", recipes).gameObject.AddComponent<GathererHutRecipeSlot>();
                var checkmark = new GameObject("Checkmark");
                checkmark.transform.SetParent(slot.transform, false);
                SetBase(slot, "nameText", Label("Name", slot.transform));
                SetBase(slot, "toggleCheckmark", checkmark);
                return slot;
            }).ToList();
            Set(panel, "recipeSlots", slots);
            Set(panel, "storageText", Label("Storage", UIRect("StoragePanel", panel.transform.Find("Content"))));
            return panel;
        }

        private static T MapObject<T>(ResourceModel model, Vector2Int field) where T : Component
        {
            var art = Object.Instantiate(model.prefabs[0]);
            art.transform.position = field.ToWorld();
            var mapObject = art.AddComponent<T>();
            for (int x = 0; x < model.size.x; x++)
                for (int y = 0; y < model.size.y; y++)
                    Services.MapService.SetObjectOn(field + new Vector2Int(x, y), mapObject);
            return mapObject;
        }

        // A hidden panel with a title, and Content holding the tabs, the recipes section and the workers section.
        private static T Panel<T>(out Transform recipes) where T : PreviewPanel
        {
            var panel = new GameObject(typeof(T).Name, typeof(RectTransform)).AddComponent<T>();
            panel.gameObject.SetActive(false);
            Label("Title", panel.transform);
            var content = UIRect("Content", panel.transform);
            var tabs = UIRect("Tabs", content).gameObject.AddComponent<AnimatedTabsPanel>();
            var sections = new[] { "RecipesPanel", "WorkersPanel" }.Select(name =>
            {
                var section = UIRect(name, content);
                section.sizeDelta = new Vector2(460f, 200f);
                var tab = UIRect(name + " Tab", tabs.transform).gameObject.AddComponent<AnimatedTab>();
                Set(tab, "toEnable", new[] { section.gameObject.AddComponent<ActivationLock>() });
                return tab;
            }).ToArray();
            tabs.Select(sections[0]);
            recipes = content.Find("RecipesPanel");
            return panel;
        }

        private static RectTransform UIRect(string name, Transform parent)
        {
            var rect = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
            rect.SetParent(parent, false);
            return rect;
        }

        private static TMP_Text Label(string name, Transform parent)
        {
            var label = UIRect(name, parent).gameObject.AddComponent<TextMeshProUGUI>();
            label.text = name;
            return label;
        }
    }
}
