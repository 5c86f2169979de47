/*
 * Lets the Fertile Soil model be placed by dragging across many tiles at once. The CreateRequest
 * patch swaps in FertileSoilRequest only for that model. The request then places one building per
 * distinct dragged tile that passes terrain, emptiness, glade, ore and placement checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eremite;
using Eremite.Buildings;
using Eremite.Controller;
using Eremite.Model;
using Eremite.Services;
using Eremite.View.HUD;
using Eremite.View.HUD.Construction;
using Eremite.WorldMap;
using HarmonyLib;
using UnityEngine;

namespace Obmevik.ExpandedPostgame
{
    internal sealed class FertileSoilRequest : GroupRequest
    {
        readonly BuildingModel model;
        public override BuildingModel Model => model;

        internal FertileSoilRequest(BuildingModel model, RoadPlanner planner, Action finished)
            : base(planner, finished)
        {
            this.model = model;
        }

        protected override void Spawn(List<Vector2Int> positions)
        {
            var creator = new BuildingCreator();
            // Distinct keeps a tile crossed twice in one drag from getting two buildings.
            foreach (Vector2Int pos in positions.Distinct())
            {
                bool valid = MapService.InBounds(pos) && model.allowedTerrains.Contains(MapService.GetField(pos).Type)
                    && MapService.IsFieldEmpty(pos) && !GladesService.IsGlade(pos) && !OreService.HasOre(pos);
                // Tiles that fail the checks are skipped silently, so one bad tile does not cancel
                // the rest of the drag.
                if (!valid) continue;
                Building building = creator.CreateBuilding(model, 0);
                building.SetPosition(pos.ToWorld());
                if (!building.CanBePlaced())
                {
                    // A building created but not placeable is destroyed, so no half-made object is
                    // left behind.
                    UnityEngine.Object.Destroy(building.gameObject);
                    continue;
                }
                building.ManualPlacingFinished();
            }
        }
    }

    [HarmonyPatch(typeof(BuildingsPanel), "CreateRequest")]
    internal static class FertileSoilDragPlacement
    {
        static bool Prefix(BuildingsPanel __instance, BuildingModel model, RoadPlanner ___roadPlanner, ref IBuildingRequest __result)
        {
            if (model.Name != ExperimentalBlueprints.SoilName) return true;
            // The finished callback reaches the panel's private PlacingFinished through
            // reflection, and false skips the game's own request.
            __result = new FertileSoilRequest(model, ___roadPlanner, () => GameIntegration.Call(__instance, "PlacingFinished"));
            return false;
        }
    }
}
