// Stand-in for the game, host side: the construction panel of the settlement's HUD, the rules of placing, and plain blueprints.
using System.Linq;
using Eremite.Buildings;
using Eremite.Controller;
using Eremite.View.HUD.Construction;
using UnityEngine;

namespace Eremite
{
    public static partial class GameHost
    {
        // The HUD's construction panel, where the player picks a building to place.
        private static void ShowBuildingsPanel(Canvas canvas)
        {
            var panel = Rect("Buildings Panel", canvas.transform, new Vector2(800, 96)).gameObject.AddComponent<BuildingsPanel>();
            Wire(panel, "roadPlanner", new RoadPlanner());
        }

        // The game's own buildings that are no blueprint are essential: every settlement has them from its start.
        private static void EssentialBuildings()
        {
            foreach (var building in content.Buildings.Where(b => !b.canBePicked)) building.initiallyEssential = true;
        }

        // The settlement's start unlocks the essential buildings; the others come as blueprints.
        private static void UnlockStartingBuildings()
        {
            foreach (var building in Settings.Buildings.Where(b => b.initiallyEssential)) Services.GameContentService.Unlock(building);
        }

        // The game places only what it has unlocked, and no more of a model than its limit (when it has one).
        private static bool CanBuild(BuildingModel model) => Services.GameContentService.IsUnlocked(model)
            && (model.maxAmount <= 0 || Services.BuildingsService.Buildings.Values.Count(b => b.model == model) < model.maxAmount);

        // The player takes a model's blueprint with a wildcard pick the game grants.
        public static void TakeBlueprint(string model)
        {
            Services.EffectsService.GrantWildcardPick(1);
            Services.EffectsService.UseWildcardPick(Settings.GetBuilding(model));
        }

        // Blueprints with no work of their own in the stand-in: a house and two workshops.
        private static void PlainBlueprints(BuildingCategoryModel category)
        {
            Building<HouseModel, House>("Homestead", category);
            Building<WorkshopModel, Workshop>("Rainpunk Foundry", category);
            Building<WorkshopModel, Workshop>("Finesmith", category);
        }
    }
}
