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

        // Blueprints with no work of their own in the stand-in: a house and two workshops.
        private static void PlainBlueprints(BuildingCategoryModel category)
        {
            Building<HouseModel, House>("Homestead", category);
            Building<WorkshopModel, Workshop>("Rainpunk Foundry", category);
            Building<WorkshopModel, Workshop>("Finesmith", category);
        }
    }
}
