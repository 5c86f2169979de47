// Stand-in for the game, host side: the settlement scene's institution panel, hostility tooltip, mysteries HUD and goods menu.
using System.Collections.Generic;
using Eremite.Buildings.UI;
using Eremite.View.HUD;
using Eremite.View.HUD.Hostility;
using Eremite.View.HUD.SeasonConditions;
using Eremite.View.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Eremite
{
    public static partial class GameHost
    {
        public static InstitutionPanel InstitutionPanel => Object.FindObjectOfType<InstitutionPanel>(true);
        public static HostilityTooltip HostilityTooltip => Object.FindObjectOfType<HostilityTooltip>(true);
        public static GoodsMenu GoodsMenu => Object.FindObjectOfType<GoodsMenu>(true);

        // The views as the scene's prefabs have them; the panel, tooltip and menu hidden until shown.
        private static void CreateBuildingViews()
        {
            var canvas = Rect("Panels", null, new Vector2(1920, 1080)).gameObject.AddComponent<Canvas>();
            var panel = Popup<InstitutionPanel>("Institution Panel", canvas);
            var content = Rect("Content", panel.transform, new Vector2(400, 600));
            content.gameObject.AddComponent<VerticalLayoutGroup>();
            content.gameObject.AddComponent<ContentSizeFitter>();
            Rect("BG_Panel", content).gameObject.AddComponent<Image>();
            Label("Name", Rect("MainPanel", content, new Vector2(400, 160)), "");
            Rect("Header", Rect("RecipesPanel", content, new Vector2(400, 200))).gameObject.AddComponent<Image>();
            Rect("ActiveEffectsPanel", content, new Vector2(400, 100));
            Wire(panel, "storagePanel", Rect("IngredientsStoragePanel", content, new Vector2(400, 100)));
            Wire(panel, "tabsPanel", Rect("TabsPanel", content, new Vector2(400, 40)).gameObject.AddComponent<AnimatedTabsPanel>());
            Wire(panel, "content", content.gameObject);

            var tooltip = Popup<HostilityTooltip>("Hostility Tooltip", canvas);
            var sources = new List<HostilitySourceSlot>();
            for (int i = 0; i < 4; i++)
            {
                var slot = Rect("Source " + i, tooltip.transform, new Vector2(300, 30)).gameObject.AddComponent<HostilitySourceSlot>();
                Wire(slot, "label", Label("Label", slot.transform, ""));
                Wire(slot, "counter", Label("Counter", slot.transform, ""));
                Wire(slot, "positiveColor", Color.green);
                Wire(slot, "negativeColor", Color.red);
                sources.Add(slot);
            }
            Wire(tooltip, "slots", sources);

            var mysteries = Rect("Season Effects", canvas.transform, new Vector2(400, 60)).gameObject.AddComponent<SeasonEffectsHUD>();
            var effects = new List<SeasonSimpleEffectSlot>();
            for (int i = 0; i < 4; i++) effects.Add(Rect("Effect " + i, mysteries.transform, new Vector2(60, 60)).gameObject.AddComponent<SeasonSimpleEffectSlot>());
            Wire(mysteries, "slots", effects);
            Popup<GoodsMenu>("Goods Menu", canvas);
        }
    }
}
