/*
 * Gives lumberjack hut camps their cyan look and their decorative grove, and ties them to the
 * game's effects for LumberjackHut.Original. Recolor and CyanIcon share one per-pixel rule that
 * turns saturated red-to-orange tones cyan, and Recolor caches its tinted materials in a static
 * dictionary. Decorate rebuilds a "Lumberjack Grove" child of tree meshes under the camp's
 * rotating view. For hut camps the trees go on the grove cells from LumberjackGrove.Layout, and
 * other camps get three fixed spots. The Harmony patches answer production, speed, storage, perk
 * and alert queries for huts through the original building, and push live perk and storage changes
 * on that building to huts already built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eremite;
using Eremite.Buildings;
using Eremite.MapObjects;
using Eremite.Model.Orders;
using Eremite.Services;
using HarmonyLib;
using UnityEngine;
using UniRx;

namespace Obmevik.ExpandedPostgame
{
  internal static class LumberjackArt
  {
    /// <summary>
    /// Maps each source material to its tinted copy, so every renderer that shares a material also
    /// shares one copy; Recolor adds entries and none are ever removed.
    /// </summary>
    static readonly Dictionary<Material, Material> materials =
      new Dictionary<Material, Material>();

    /// <summary>
    /// Keeps a colour unless its hue is below 0.095 or above 0.97, its saturation above 0.38 and
    /// its value above 0.28. Such colours get hue 0.5 with the same saturation, value and alpha, so
    /// pure red (hue 0, saturation 1, value 1) becomes (0, 1, 1), while grey or dark pixels stay as
    /// they are.
    /// </summary>
    static Color Cyan(Color color)
    {
      Color.RGBToHSV(color, out float hue, out float sat, out float value);
      if ((hue >= 0.095f && hue <= 0.97f) ||
          sat <= 0.38f ||
          value <= 0.28f)
        return color;
      var cyan = Color.HSVToRGB(0.50f, sat, value);
      cyan.a = color.a;
      return cyan;
    }

    /// <summary>
    /// Texture swaps are looked up in PackagedTextures under the fixed key given here, rather than
    /// recoloured pixel by pixel.
    /// </summary>
    static Texture RecolorTexture(Texture original)
    {
      return PackagedTextures.Get(original, "GatheringCyan-v1");
    }

    /// <summary>
    /// Tints every MeshRenderer below root, inactive ones included, by swapping in cached copies of
    /// its shared materials; the source materials themselves are not edited.
    /// </summary>
    internal static void Recolor(GameObject root)
    {
      foreach (var renderer in root
                 .GetComponentsInChildren<MeshRenderer>(true))
      {
        // sharedMaterials hands back a copy of the array, so the edited array has to be assigned
        // back after the loop.
        Material[] sources = renderer.sharedMaterials;
        for (int i = 0; i < sources.Length; i++)
        {
          var source = sources[i];
          // Empty material slots stay empty.
          if (source == null) continue;
          if (!materials.TryGetValue(source, out var tinted))
          {
            // The copy is made once per source material and reused on later calls.
            tinted = new Material(source);
            tinted.name = source.name + " Lumberjack Cyan";
            // Only colour textures are swapped, matched by property name: any name containing
            // albedo or diffuse in any case, plus _MainTex and _BaseMap. Unset textures are left
            // alone.
            foreach (string prop in source.GetTexturePropertyNames())
            {
              string lower = prop.ToLowerInvariant();
              if ((lower.Contains("albedo") || prop == "_MainTex" ||
                  prop == "_BaseMap" || lower.Contains("diffuse")) &&
                  source.GetTexture(prop) != null)
                tinted.SetTexture(prop, RecolorTexture(source.GetTexture(prop)));
            }
            // Tint colours are shifted too, so a material that takes its colour from _Color or
            // _BaseColor rather than from a texture still turns cyan.
            foreach (string prop in new[] { "_Color", "_BaseColor" })
            {
              if (tinted.HasProperty(prop))
                tinted.SetColor(prop, Cyan(tinted.GetColor(prop)));
            }
            materials[source] = tinted;
          }
          sources[i] = tinted;
        }
        renderer.sharedMaterials = sources;
      }
    }

    /// <summary>
    /// Builds a new sprite from the source's area of its texture, with Cyan applied to each pixel.
    /// The pixels go through a temporary render texture and are read back with ReadPixels, which
    /// reads the GPU copy rather than the texture asset. On any exception it logs and returns the
    /// source sprite.
    /// </summary>
    internal static Sprite CyanIcon(Sprite source)
    {
      if (source == null) return null;
      var previous = RenderTexture.active;
      RenderTexture temporary = null;
      try
      {
        Rect rect = source.textureRect;
        // The whole atlas texture is blitted, so textureRect still addresses the sprite's pixels
        // inside the render texture.
        temporary = RenderTexture.GetTemporary(source.texture.width,
          source.texture.height, 0, RenderTextureFormat.ARGB32);
        Graphics.Blit(source.texture, temporary);
        // ReadPixels reads from the active render texture; the previous one is restored in
        // finally.
        RenderTexture.active = temporary;
        var sprite = new Texture2D((int)rect.width, (int)rect.height,
          TextureFormat.RGBA32, false);
        sprite.ReadPixels(rect, 0, 0);
        Color[] pixels = sprite.GetPixels();
        for (int i = 0; i < pixels.Length; i++) pixels[i] = Cyan(pixels[i]);
        sprite.SetPixels(pixels);
        sprite.Apply();
        // The new sprite gets a centred pivot and the source's pixels per unit, whatever pivot the
        // source had.
        return Sprite.Create(sprite,
          new Rect(0f, 0f, sprite.width, sprite.height), new Vector2(.5f, .5f),
          source.pixelsPerUnit);
      }
      catch (Exception e)
      {
        Plugin.Instance.Log("Lumberjack icon uses the original sprite: " + e.Message);
        return source;
      }
      finally
      {
        // Runs on success and failure alike, so later rendering keeps its target and the temporary
        // texture goes back to the pool.
        RenderTexture.active = previous;
        if (temporary != null) RenderTexture.ReleaseTemporary(temporary);
      }
    }

    /// <summary>
    /// Returns false when child or any ancestor below root is inactive; root's own active flag is
    /// not checked, so an inactive prefab root still counts as visible.
    /// </summary>
    static bool VisibleBranch(Transform child, Transform root)
    {
      for (Transform cursor = child; cursor != null && cursor != root;
           cursor = cursor.parent)
        if (!cursor.gameObject.activeSelf) return false;
      return true;
    }

    /// <summary>
    /// Measures a prefab's enabled, visible meshes in its own space after turning it by facing. It
    /// transforms all eight corners of each mesh's bounds box and grows one box around them. With
    /// nothing to measure it returns a one-unit box centred at (0.5, 0, 0.5).
    /// </summary>
    static Bounds TreeBounds(Transform prefab, Quaternion facing)
    {
      // Becomes true once a corner has been taken in; the first corner starts the box so that the
      // origin is not included.
      bool first = false;
      Bounds bounds = new Bounds(Vector3.zero, Vector3.zero);
      foreach (var filter in prefab.GetComponentsInChildren<MeshFilter>(true))
      {
        var renderer = filter.GetComponent<MeshRenderer>();
        if (renderer == null || !renderer.enabled || filter.sharedMesh == null ||
            !VisibleBranch(filter.transform, prefab)) continue;
        Bounds local = filter.sharedMesh.bounds;
        // Takes mesh space to prefab-root space, then applies the yaw used for the decorative
        // copy.
        Matrix4x4 toRoot = Matrix4x4.Rotate(facing) *
          prefab.worldToLocalMatrix * filter.transform.localToWorldMatrix;
        Vector3 center = local.center;
        Vector3 extents = local.extents;
        for (int corner = 0; corner < 8; corner++)
        {
          // Bits 0, 1 and 2 of corner pick the sign on x, y and z, so corner 5 (binary 101) is the
          // corner at +x, -y, +z.
          Vector3 point = center + Vector3.Scale(extents, new Vector3(
            (corner & 1) == 0 ? -1f : 1f, (corner & 2) == 0 ? -1f : 1f,
            (corner & 4) == 0 ? -1f : 1f));
          Vector3 transformed = toRoot.MultiplyPoint3x4(point);
          if (!first)
          {
            bounds = new Bounds(transformed, Vector3.zero);
            first = true;
          }
          else bounds.Encapsulate(transformed);
        }
      }
      return first ? bounds : new Bounds(new Vector3(.5f, 0f, .5f), Vector3.one);
    }

    /// <summary>
    /// Makes the camp's decorative grove match its current tree, and keeps an existing grove whose
    /// first tree already carries that tree's name. Rebuilds come out the same: rotations come from
    /// a generator seeded with camp.Id, and prefabs are taken in turn starting from that id.
    /// </summary>
    internal static void Decorate(Camp camp)
    {
      // rotationParent is private to BuildingView and is read by reflection; the grove hangs under
      // it so it turns with the building.
      var rotation = (Transform)AccessTools.Field(typeof(BuildingView),
        "rotationParent").GetValue(camp.view);
      if (rotation == null) rotation = camp.transform;
      var old = rotation.Find("Lumberjack Grove");
      // Unfinished or removed camps get no tree, which tears down any existing grove and then
      // stops.
      var tree = camp.IsFinished() && !camp.IsRemoved.Value
        ? LumberjackHut.SelectedTree(camp) : null;
      if (tree != null && old != null && old.childCount > 0 &&
          old.GetChild(0).name == "Decorative " + tree.Name) return;
      // Destroy takes effect later in the frame, so the old grove is hidden at once and renamed so
      // that a later Find for the grove name does not return it.
      if (old != null)
      {
        old.gameObject.SetActive(false);
        old.name = "Retired Lumberjack Grove";
        UnityEngine.Object.Destroy(old.gameObject);
      }
      if (tree == null || tree.prefabs.Length == 0) return;
      var grove = new GameObject("Lumberjack Grove").transform;
      grove.SetParent(rotation, false);
      // Camp size in tiles; it is used only for the three fixed spots of camps that are not huts.
      float width = camp.model.size.x, depth = camp.model.size.y;
      var positions = new List<Vector3>();
      // Hut camps get one spot per tree cell of the shared grove layout, one unit per cell; other
      // camps get three spots near three corners of their footprint.
      if (camp.ModelName == LumberjackHut.Name)
      {
        LumberjackGroveLayout layout = LumberjackGrove.Layout;
        for (int y = 0; y < layout.Side; y++)
          for (int x = 0; x < layout.Side; x++)
            if (layout.Trees[y * layout.Side + x])
              positions.Add(new Vector3(x, 0f, y));
      }
      else positions.AddRange(new[] {
        new Vector3(0.15f, 0f, 0.2f),
        new Vector3(width - 0.45f, 0f, 0.2f),
        new Vector3(0.15f, 0f, depth - 0.5f) });
      var occupied = new HashSet<Vector2Int>();
      // Seeding with the camp id gives the same rotations each time the grove is rebuilt.
      var random = new System.Random(camp.Id);
      for (int i = 0; i < positions.Count; i++)
      {
        // Prefabs are used in turn starting at camp.Id; with three prefabs and id 7, spots 0, 1
        // and 2 use prefabs 1, 2 and 0.
        var source = tree.prefabs[(camp.Id + i) % tree.prefabs.Length];
        // Drawn before any spot can be skipped below, so each spot's rotation depends only on its
        // index.
        var facing = Quaternion.Euler(0f, (float)random.NextDouble() * 360f, 0f);
        float scale = camp.ModelName == LumberjackHut.Name
          ? 1f : .55f;
        Vector3 position = positions[i];
        bool lastCoreBiome = tree.Name == "Last Biome 1" ||
                             tree.Name == "Last Biome 2" ||
                             tree.Name == "Last Biome 3" ||
                             tree.Name == "Last Biome 4";
        // In a hut, trees named Last Biome 1 to 4 are scaled so that their wider horizontal side
        // is at most 2.8 units, and each claims a block of grove cells. A spot whose block leaves
        // the grid, covers a non-tree cell or overlaps an earlier block gets no tree.
        if (camp.ModelName == LumberjackHut.Name &&
            lastCoreBiome)
        {
          Bounds bounds = TreeBounds(source.transform, facing);
          // A tree 4 units wide gets scale 2.8 / 4 = 0.7, trees up to 2.8 wide keep scale 1, and
          // the 0.01 floor avoids dividing by zero.
          scale = Mathf.Min(1f, 2.8f / Mathf.Max(.01f,
            Mathf.Max(bounds.size.x, bounds.size.z)));
          // Cells covered, with 0.1 of margin: 4 × 0.7 + 0.1 = 2.9, which rounds up to 3 cells.
          int spanX = Mathf.Max(1, Mathf.CeilToInt(bounds.size.x * scale + .1f));
          int spanZ = Mathf.Max(1, Mathf.CeilToInt(bounds.size.z * scale + .1f));
          int anchorX = (int)position.x, anchorZ = (int)position.z;
          LumberjackGroveLayout layout = LumberjackGrove.Layout;
          bool free = true;
          for (int z = 0; z < spanZ && free; z++)
            for (int x = 0; x < spanX; x++)
            {
              int cellX = anchorX + x, cellZ = anchorZ + z;
              if (cellX >= layout.Side || cellZ >= layout.Side ||
                  !layout.Trees[cellZ * layout.Side + cellX] ||
                  occupied.Contains(new Vector2Int(cellX, cellZ)))
              {
                free = false;
                break;
              }
            }
          // A skipped spot leaves its cells free for later blocks.
          if (!free) continue;
          for (int z = 0; z < spanZ; z++)
            for (int x = 0; x < spanX; x++)
              occupied.Add(new Vector2Int(anchorX + x, anchorZ + z));
          // Moves the tree's bounds centre to the middle of its block; with a 3-cell span, a
          // centre at x 0.2 and scale 0.7 the shift is 1.5 - 0.14 = 1.36.
          position += new Vector3(spanX * .5f - bounds.center.x * scale, 0f,
            spanZ * .5f - bounds.center.z * scale);
        }
        else
        {
          // Turns the tree about the middle of its scaled tile instead of about its origin: for
          // every facing, the local point (0.5, 0, 0.5) lands at position + centerShift.
          Vector3 centerShift = new Vector3(.5f, 0f, .5f) * scale;
          position += centerShift - (facing * centerShift);
        }
        var decorative = new GameObject("Decorative " + tree.Name).transform;
        decorative.SetParent(grove, false);
        decorative.localPosition = position;
        decorative.localRotation = facing;
        decorative.localScale = Vector3.one * scale;
        // Only enabled, visible mesh filter and renderer pairs are copied, so the decoration
        // carries none of the prefab's other components or hidden children.
        foreach (var filter in source.GetComponentsInChildren<MeshFilter>(true))
        {
          var sourceRenderer = filter.GetComponent<MeshRenderer>();
          if (sourceRenderer == null || !sourceRenderer.enabled ||
              filter.sharedMesh == null ||
              !VisibleBranch(filter.transform, source.transform)) continue;
          var part = new GameObject(filter.name)
          {
            layer = sourceRenderer.gameObject.layer
          };
          part.transform.SetParent(decorative, false);
          // Each part's placement relative to the prefab root, split into position, rotation and
          // scale for its local transform under the decorative node.
          Matrix4x4 toKit = source.transform.worldToLocalMatrix *
            filter.transform.localToWorldMatrix;
          part.transform.localPosition = toKit.GetColumn(3);
          part.transform.localRotation = toKit.rotation;
          part.transform.localScale = toKit.lossyScale;
          part.AddComponent<MeshFilter>().sharedMesh = filter.sharedMesh;
          var renderer = part.AddComponent<MeshRenderer>();
          // Materials are shared with the prefab, not copied.
          renderer.sharedMaterials = sourceRenderer.sharedMaterials;
          renderer.shadowCastingMode = sourceRenderer.shadowCastingMode;
          renderer.receiveShadows = sourceRenderer.receiveShadows;
        }
      }
    }
  }

  [HarmonyPatch(typeof(ProductionCalculator), nameof(ProductionCalculator
    .GetBuildingProductionBonus))]
  internal static class HutYieldBonus
  {
    /// <summary>
    /// Adds the original building's production bonus to a hut's, so bonuses granted to the original
    /// also reach huts.
    /// </summary>
    static void Postfix(ProductionCalculator __instance, string building,
      ref float __result)
    {
      if (LumberjackHut.IsName(building))
        __result += __instance.GetBuildingProductionBonus(LumberjackHut.Original);
    }
  }

  [HarmonyPatch(typeof(ProductionCalculator), nameof(ProductionCalculator
    .GetBuildingExtraProductionBonus))]
  internal static class HutSecondaryYieldBonus
  {
    static void Postfix(Building building, bool isExtra, ref float __result)
    {
      // Changes only the extra-production query for a hut, adding the original's percentage bonus
      // when the effects state holds one.
      if (!isExtra || !LumberjackHut.Is(building)) return;
      if (GameIntegration.G.StateService.Effects
        .buildingPercentageExtraProductionBonus.TryGetValue(LumberjackHut.Original,
          out float bonus))
        __result += bonus;
    }
  }

  [HarmonyPatch(typeof(EffectsService), nameof(EffectsService
    .GetBuildingRawProductionRate))]
  internal static class HutSpeedBonus
  {
    /// <summary>
    /// Swaps the model argument before the original method runs, so a hut's raw production rate is
    /// worked out as the original building's.
    /// </summary>
    static void Prefix(ref Eremite.Buildings.BuildingModel buildingModel)
    {
      if (LumberjackHut.IsName(buildingModel.Name))
        buildingModel = GameIntegration.Models.GetBuilding(LumberjackHut.Original);
    }
  }

  [HarmonyPatch(typeof(EffectsService), nameof(EffectsService
    .GetBuildingStorageCapacity))]
  internal static class HutStorageBonus
  {
    static void Postfix(string building, ref int __result)
    {
      // A hut's storage capacity gains the raw storage bonus recorded for the original building.
      if (LumberjackHut.IsName(building) && GameIntegration.G.StateService
        .Effects.buildingRawStorageBonus.TryGetValue(LumberjackHut.Original,
          out int bonus)) __result += bonus;
    }
  }

  [HarmonyPatch(typeof(EffectsService), "GrantBuildingStorageCapacity")]
  internal static class HutRefreshStorage
  {
    static void Postfix(string building)
    {
      // When the original building gains storage, each hut camp's storage recalculates its
      // capacity through a call by name, so the bonus from HutStorageBonus reaches huts already
      // built.
      if (building != LumberjackHut.Original) return;
      foreach (var camp in GameIntegration.G.BuildingsService.Camps.Values.Where(
        LumberjackHut.Is))
        GameIntegration.Call(camp.ProductionStorage, "RecalculateCapacity");
    }
  }

  [HarmonyPatch(typeof(EffectsService), nameof(EffectsService.GetPerksFor))]
  internal static class HutBuildingPerks
  {
    static void Postfix(EffectsService __instance,
      Eremite.Buildings.BuildingModel building,
      ref List<string> __result)
    {
      // Hut perk lists get the original building's perks appended; a null list on either side
      // counts as empty, and duplicates are kept.
      if (!LumberjackHut.IsName(building.Name)) return;
      __result = (__result ?? new List<string>()).Concat(
        __instance.GetPerksFor(GameIntegration.Models.GetBuilding(
          LumberjackHut.Original)) ?? new List<string>()).ToList();
    }
  }

  [HarmonyPatch]
  internal static class HutLiveBuildingPerks
  {
    /// <summary>
    /// One postfix serves both OnApply and OnRemove, and __originalMethod tells them apart.
    /// </summary>
    static System.Collections.Generic.IEnumerable<System.Reflection.MethodBase>
      TargetMethods()
    {
      yield return AccessTools.Method(typeof(Eremite.Model.Effects
        .BuildingPerkEffectModel), nameof(Eremite.Model.Effects
        .BuildingPerkEffectModel.OnApply));
      yield return AccessTools.Method(typeof(Eremite.Model.Effects
        .BuildingPerkEffectModel), nameof(Eremite.Model.Effects
        .BuildingPerkEffectModel.OnRemove));
    }

    static void Postfix(Eremite.Model.Effects.BuildingPerkEffectModel
      __instance, System.Reflection.MethodBase __originalMethod)
    {
      if (__instance.building.Name != LumberjackHut.Original) return;
      // Finished hut camps get the same perk applied or removed as the original; ToArray takes a
      // snapshot, so the loop does not walk the camp dictionary while perk code runs.
      foreach (var camp in GameIntegration.G.BuildingsService.Camps.Values
        .Where(camp => LumberjackHut.Is(camp) && camp.IsFinished()).ToArray())
      {
        if (__originalMethod.Name == "OnApply")
          __instance.perk.Apply(camp);
        else __instance.perk.Remove(camp);
      }
    }
  }

  [HarmonyPatch(typeof(WorkplacesService), nameof(WorkplacesService
    .GetPerksFor), typeof(string))]
  internal static class HutWorkplacePerks
  {
    static void Postfix(WorkplacesService __instance, string building,
      ref List<string> __result)
    {
      // Workplace perks for a hut are its own, followed by the original's.
      if (LumberjackHut.IsName(building))
        __result = __result.Concat(__instance.GetPerksFor(
          LumberjackHut.Original)).ToList();
    }
  }

  [HarmonyPatch]
  internal static class HutLiveWorkplacePerks
  {
    static System.Collections.Generic.IEnumerable<System.Reflection.MethodBase>
      TargetMethods()
    {
      // Both patched methods are the overloads that take a BuildingModel and a VillagerPerkModel.
      yield return AccessTools.Method(typeof(WorkplacesService), nameof(
        WorkplacesService.AddPerk), new[] { typeof(Eremite.Buildings.BuildingModel),
        typeof(Eremite.Characters.Villagers.VillagerPerkModel) });
      yield return AccessTools.Method(typeof(WorkplacesService), nameof(
        WorkplacesService.RemovePerk), new[] { typeof(Eremite.Buildings.BuildingModel),
        typeof(Eremite.Characters.Villagers.VillagerPerkModel) });
    }

    static void Postfix(WorkplacesService __instance, Eremite.Buildings
      .BuildingModel building, Eremite.Characters.Villagers.VillagerPerkModel
      perk, System.Reflection.MethodBase __originalMethod)
    {
      if (building.Name != LumberjackHut.Original) return;
      // Each villager that LumberjackHut.Is matches gets the perk applied or removed through the
      // service's own ApplyVillagerPerk or RemoveVillagerPerk, chosen by the patched method's
      // name.
      foreach (var villager in GameIntegration.G.VillagersService.Villagers
        .Values.Where(LumberjackHut.Is).ToArray())
        GameIntegration.Call(__instance, __originalMethod.Name == "AddPerk" ?
          "ApplyVillagerPerk" : "RemoveVillagerPerk", villager, perk);
    }
  }

  [HarmonyPatch(typeof(Eremite.Controller.Effects
    .NaturalResourceDepletedHooksMonitor), "AddHandle")]
  internal static class HutTreeCornerstones
  {
    static void Postfix(Eremite.Controller.Effects
      .NaturalResourceDepletedTracker tracker)
    {
      // Each TreeFelled event from huts makes the depletion tracker update; the subscription is
      // stored in tracker.handle with its others.
      tracker.handle.Add(LumberjackHut.TreeFelled.Subscribe(_ =>
        tracker.Update(null)));
    }
  }

  [HarmonyPatch(typeof(Eremite.Services.Monitors.CampsMonitor),
    "HasNoResources")]
  internal static class HutNoMissingTreesAlert
  {
    /// <summary>
    /// Returning false skips the original check, so a hut never reports having no resources.
    /// </summary>
    static bool Prefix(Camp camp, ref bool __result)
    {
      if (!LumberjackHut.Is(camp)) return true;
      __result = false;
      return false;
    }
  }

  [HarmonyPatch(typeof(Eremite.Services.Monitors.NoTreesMarkedMonitor),
    "HaveAnyCamps")]
  internal static class HutDoesNotNeedTreeMarking
  {
    static void Postfix(ref bool __result)
    {
      // Can only turn true to false: the monitor sees camps only while some finished camp is not a
      // hut.
      if (__result) __result = GameIntegration.G.BuildingsService.Camps.Values
        .Any(c => !LumberjackHut.Is(c) && c.IsFinished());
    }
  }
}
