// Stand-in for the game, host side: the map's views shown when the player selects or places a building or selects a deposit.
using System.Linq;
using Eremite.Buildings;
using Eremite.Buildings.UI;
using Eremite.MapObjects;
using Eremite.MapObjects.Tooltips;
using Eremite.MapObjects.UI;
using Eremite.View.HUD;
using UnityEngine;

namespace Eremite
{
    public static partial class GameHost
    {
        public static CampView CampView => Object.FindObjectOfType<CampView>(true);
        public static GathererHutView GathererHutView => Object.FindObjectOfType<GathererHutView>(true);
        public static GathererHutPlanOverlay GathererHutPlanOverlay => Object.FindObjectOfType<GathererHutPlanOverlay>(true);
        public static MinePlanOverlay MinePlanOverlay => Object.FindObjectOfType<MinePlanOverlay>(true);
        public static DepositPanel DepositPanel => Object.FindObjectOfType<DepositPanel>(true);
        public static ResourceDepositTooltip DepositTooltip => Object.FindObjectOfType<ResourceDepositTooltip>(true);

        // The scene's map views, plan overlays and deposit panels (hidden until shown) and its building panels.
        private static void CreateMapViews()
        {
            new GameObject("Camps View").AddComponent<CampView>();
            new GameObject("Gatherer Huts View").AddComponent<GathererHutView>();
            new GameObject("Gatherer Hut Plan Overlay").AddComponent<GathererHutPlanOverlay>().Hide();
            new GameObject("Mine Plan Overlay").AddComponent<MinePlanOverlay>().Hide();
            var canvas = Rect("Map Panels", null, new Vector2(1920, 1080)).gameObject.AddComponent<Canvas>();
            Popup<DepositPanel>("Deposit Panel", canvas);
            var tooltip = Popup<ResourceDepositTooltip>("Deposit Tooltip", canvas);
            Wire(tooltip, "sourcesText", Label("Sources", tooltip.transform, ""));
            CampPanel();
            GathererHutPanel();
            MinePanel();
        }

        // The player selects a building or a deposit on the map: its panel shows with the views the game draws for it.
        public static void Select(Component picked)
        {
            switch (picked)
            {
                case Camp camp:
                    CampPanel().Show(camp);
                    CampView.ShowArea(camp);
                    break;
                case GathererHut hut:
                    GathererHutPanel().Show(hut);
                    GathererHutView.RequestArea(hut);
                    GathererHutView.RequestHighlight(hut);
                    break;
                case Mine mine:
                    MinePanel().Show(mine);
                    break;
                case Institution institution:
                    InstitutionPanel.Show(institution);
                    break;
                case ResourceDeposit deposit:
                    DepositPanel.Show(deposit.model);
                    DepositTooltip.Show(deposit.model);
                    break;
            }
        }

        // While a building is planned on the map, its plan overlay marks the deposits or the free ore it would use.
        private static void ShowPlanOverlays(Building building)
        {
            if (building is GathererHut hut) GathererHutPlanOverlay.Show(hut);
            if (building is Mine mine) MinePlanOverlay.Show(mine, Object.FindObjectsOfType<Ore>().Select(o => new View.Field { position = o.field }));
        }

        private static void HidePlanOverlays()
        {
            GathererHutPlanOverlay.Hide();
            MinePlanOverlay.Hide();
        }
    }
}
