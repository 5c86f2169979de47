/*
 * Turns the lumberjack hut into a square building whose footprint takes in a disc of tree cells
 * around the original camp's footprint, with a straight passage left open from the entrance to the
 * edge. LumberjackGroveLayout computes the cell grid. Configure builds the footprint and passage
 * maps from it, stores both statically for other patches, and shifts the prefab's visuals into the
 * larger grid. LumberjackClearExit then blocks placement when the passage would leave the map,
 * cross a glade or disallowed terrain, or run over anything not traversable.
 */
using System;
using System.Linq;
using Eremite;
using Eremite.Buildings;
using Eremite.Controller;
using Eremite.Model;
using Eremite.Model.Generator;
using Eremite.Model.Orders;
using Eremite.MapObjects;
using Eremite.Services;
using Eremite.Services.Meta;
using HarmonyLib;
using UnityEngine;

namespace Obmevik.ExpandedPostgame
{
  internal sealed class LumberjackGroveLayout
  {
    internal readonly int Side;
    internal readonly int OffsetX, OffsetY, CoreWidth, CoreHeight;
    internal readonly double Radius;
    internal readonly bool[] Trees, Passage;

    /// <summary>
    /// Side is twice the rounded-up radius, and the core sits centred with offsets rounded down:
    /// radius 7.5 and a 3 × 3 core give Side 16 and offsets of 6. Entrance coordinates are relative
    /// to the core's corner.
    /// </summary>
    internal LumberjackGroveLayout(double radius, int coreWidth,
      int coreHeight, double entranceX, double entranceY)
    {
      Radius = radius;
      Side = (int)Math.Ceiling(radius) * 2;
      CoreWidth = coreWidth; CoreHeight = coreHeight;
      OffsetX = (Side - coreWidth) / 2;
      OffsetY = (Side - coreHeight) / 2;
      Trees = new bool[Side * Side]; Passage = new bool[Side * Side];
      // The entrance cell is clamped into the grid.
      int x = Math.Max(0, Math.Min(Side - 1,
        (int)Math.Floor(entranceX + OffsetX)));
      int y = Math.Max(0, Math.Min(Side - 1,
        (int)Math.Floor(entranceY + OffsetY)));
      double dx = entranceX - coreWidth / 2.0;
      double dy = entranceY - coreHeight / 2.0;
      // The passage runs away from the core centre along the axis where the entrance lies farthest
      // from it; a tie goes along y, and an entrance at the exact centre runs toward +y.
      int stepX = Math.Abs(dx) > Math.Abs(dy) ? dx < 0 ? -1 : 1 : 0;
      int stepY = stepX == 0 ? dy < 0 ? -1 : 1 : 0;
      // Marks cells from the entrance cell straight out to the grid edge.
      for (int cx = x, cy = y;
        cx >= 0 && cy >= 0 && cx < Side && cy < Side;
        cx += stepX, cy += stepY)
        Passage[cy * Side + cx] = true;
      for (int yy = 0; yy < Side; yy++)
        for (int xx = 0; xx < Side; xx++)
        {
          dx = xx + .5 - Side / 2.0;
          dy = yy + .5 - Side / 2.0;
          // A tree cell has its centre strictly inside the circle and lies outside both core and
          // passage; with Side 16 and radius 7.5, cell (0, 7) sits at 7.5² + 0.5² = 56.5, just
          // over 56.25, so it stays empty.
          Trees[yy * Side + xx] = dx * dx + dy * dy < radius * radius &&
            !InCore(xx, yy) && !Passage[yy * Side + xx];
        }
    }

    internal bool InCore(int x, int y) => x >= OffsetX && x < OffsetX + CoreWidth &&
      y >= OffsetY && y < OffsetY + CoreHeight;
  }

  internal static class LumberjackGrove
  {
    /// <summary>
    /// Configure sets these and Decorate and LumberjackClearExit read them, so Configure has to run
    /// before either.
    /// </summary>
    internal static LumberjackGroveLayout Layout;
    internal static FootprintMap Passage;

    internal static void Configure(CampModel model, CampModel original)
    {
      var rotationParent = (Transform)AccessTools.Field(typeof(BuildingView),
        "rotationParent").GetValue(model.prefab.view);
      var entrance = (Transform)AccessTools.Field(typeof(Building),
        "entrance").GetValue(model.prefab);
      Vector3 origin = rotationParent.InverseTransformPoint(entrance.position);
      // The grove radius is three tiles less than the original camp's maxDistance.
      Layout = new LumberjackGroveLayout(original.maxDistance - 3f,
        original.size.x, original.size.y, origin.x, origin.z);
      var fields = new FieldType[Layout.Side * Layout.Side];
      var passage = new FieldType[fields.Length];
      for (int z = 0; z < Layout.Side; z++)
        for (int x = 0; x < Layout.Side; x++)
        {
          int cell = z * Layout.Side + x;
          // Core cells copy the original footprint, tree cells become Terrain and everything else
          // Null; passage cells are Null in the footprint but Terrain in the separate passage map
          // checked at placement.
          fields[cell] = Layout.InCore(x, z) ? original.footprintMap.Get(
            x - Layout.OffsetX, z - Layout.OffsetY, 0) :
            Layout.Trees[cell] ? FieldType.Terrain : FieldType.Null;
          if (Layout.Passage[cell]) fields[cell] = FieldType.Null;
          passage[cell] = Layout.Passage[cell] ? FieldType.Terrain :
            FieldType.Null;
        }
      model.size = new Vector2Int(Layout.Side, Layout.Side);
      model.traversable = false;
      model.footprintMap = new FootprintMap { width = Layout.Side,
        height = Layout.Side, fields = fields };
      Passage = new FootprintMap { width = Layout.Side, height = Layout.Side,
        fields = passage };
      // Visuals move by the core offset so the building stays over the core; this edits the prefab
      // itself, so each further call would add the shift again.
      Vector3 slide = new Vector3(Layout.OffsetX, 0f, Layout.OffsetY);
      foreach (Transform child in rotationParent)
        child.localPosition += slide;
      foreach (var animator in model.prefab.GetComponentsInChildren<
        ConstructionAnimator>(true))
      {
        var buildingParent = AccessTools.Field(animator.GetType(),
          "buildingParent")?.GetValue(animator) as Transform;
        // Only animators whose building parent was among the moved children get their stored
        // positions shifted to match.
        if (buildingParent == null || buildingParent.parent != rotationParent)
          continue;
        foreach (string name in new[] { "unconstructedPosition",
          "constructedPosition" })
        {
          var field = AccessTools.Field(animator.GetType(), name);
          if (field != null) field.SetValue(animator,
            (Vector3)field.GetValue(animator) + slide);
        }
      }
      Plugin.Instance.Log($"Lumberjack grove radius {Layout.Radius}, footprint " +
        $"{Layout.Side}x{Layout.Side}, {Layout.Trees.Count(t => t)} tree tiles.");
    }
  }

  [HarmonyPatch(typeof(ConstructionService), "CanPlaceOnGrid")]
  internal static class LumberjackClearExit
  {
    /// <summary>
    /// Acts only after the normal check has passed for a hut. Passage cells are Null in the
    /// footprint, so they are checked here: each must be on the map, on allowed terrain and outside
    /// a glade, and must be either the hut's own cell or traversable.
    /// </summary>
    static void Postfix(Building mapObject, ref bool __result)
    {
      if (!__result || mapObject.ModelName !=
        LumberjackHut.Name) return;
      var map = GameIntegration.G.MapService;
      for (int y = 0; y < mapObject.Size.y; y++)
        for (int x = 0; x < mapObject.Size.x; x++)
        {
          // Get applies the building's rotation and mirroring to the passage map.
          if (LumberjackGrove.Passage.Get(x, y, mapObject.Rotation,
            mapObject.IsMirrored) == FieldType.Null) continue;
          var field = mapObject.Field + new Vector2Int(x, y);
          if (!map.InBounds(field) || !mapObject.BuildingModel.allowedTerrains
            .Contains(map.GetField(field).Type) ||
            GameIntegration.G.GladesService.IsGlade(field))
          {
            __result = false;
            return;
          }
          if (!ReferenceEquals(map.GetObjectOn(field), mapObject) &&
            !map.IsTraversable(field)) { __result = false; return; }
        }
    }
  }
}
