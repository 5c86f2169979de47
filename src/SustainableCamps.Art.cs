/*
 * Reshapes a gatherer hut model into a 6x4 building and draws cloned resource meshes on built
 * huts. Configure rescales the original view shell and its construction animator positions into
 * one 2x2 cell, then replaces the size, footprint and entrance. Each hut carries
 * SustainableCampDecorationSync, which calls Decorate every half second. Decorate rebuilds the
 * "Renewable Nodes" group only when the selected resource or the hut's finished state no longer
 * matches what is shown. Prefab picks and rotations come from a generator seeded with the hut's
 * Id, so a rebuild for the same resource looks the same.
 */
namespace Obmevik.ExpandedPostgame;

using System;
using System.Linq;
using HarmonyLib;
using Eremite.Buildings;
using Eremite.Model;
using UnityEngine;

/// <summary>
/// Periodically refreshes the decorative resource nodes shown on a sustainable gatherer hut.
/// </summary>
internal sealed class SustainableCampDecorationSync : MonoBehaviour
{
    /// <summary>
    /// Set once in Awake; when the object has no GathererHut, Update returns early on every frame.
    /// </summary>
    GathererHut hut;
    /// <summary>
    /// Unscaled time of the next allowed refresh; it starts at 0, so the first Update that finds a
    /// model refreshes at once.
    /// </summary>
    float nextCheck;

    void Awake() => hut = GetComponent<GathererHut>();

    void Update()
    {
        if (hut == null || hut.model == null || Time.unscaledTime < nextCheck) return;
        // Unscaled time keeps the half-second poll independent of the game's time scale.
        nextCheck = Time.unscaledTime + .5f;
        SustainableCampArt.Decorate(hut);
    }
}

internal static class SustainableCampArt
{
    // Five 2x2 node slots inside the 6x4 footprint.
    internal static readonly Vector2Int[] Slots =
    { new(0, 0), new(4, 0), new(0, 2), new(2, 2), new(4, 2) };
    /// <summary>
    /// The six 2x2 cells of this area are (0,0) to (4,2); Slots leaves out (2,0), the front-middle
    /// cell that holds the rescaled shell and the entrance.
    /// </summary>
    const int Width = 6, Height = 4;

    // Reshape prefab, view and footprint together; the entrance is placed at the front edge of the 6x4 area.
    internal static void Configure(GathererHutModel model, GathererHutModel original)
    {
        var parent = (Transform)AccessTools.Field(typeof(BuildingView), "rotationParent").GetValue(model.prefab.view);
        // This squeezes the original footprint into 2x2 units, e.g. an original 3x3 gives a factor
        // of 2/3 on x and z. Height is kept, and origin shifts the shell to x 2..4, which is cell
        // (2,0).
        var convert = new Vector3(2f / original.size.x, 1f, 2f / original.size.y);
        var origin = new Vector3(2f, 0f, 0f);
        foreach (Transform child in parent)
        {
            child.localPosition = Vector3.Scale(child.localPosition, convert) + origin;
            child.localScale = Vector3.Scale(child.localScale, convert);
        }
        foreach (var animator in model.prefab.GetComponentsInChildren<ConstructionAnimator>(true))
        {
            // The construction animator's positions follow the same rescaled shell.
            var buildingParent = AccessTools.Field(animator.GetType(), "buildingParent")?.GetValue(animator) as Transform;
            // Only direct children of rotationParent were rescaled above, so other animators keep
            // their positions.
            if (buildingParent == null || buildingParent.parent != parent) continue;
            foreach (var name in new[] { "unconstructedPosition", "constructedPosition" })
            {
                var field = AccessTools.Field(animator.GetType(), name);
                if (field != null)
                    field.SetValue(animator, Vector3.Scale((Vector3)field.GetValue(animator), convert) + origin);
            }
        }

        // All fields are Empty, and the whole 6x4 area is blocked by traversable = false.
        model.size = new Vector2Int(Width, Height);
        model.traversable = false;
        model.footprintMap = new FootprintMap
        {
            width = Width,
            height = Height,
            fields = Enumerable.Repeat(FieldType.Empty, Width * Height).ToArray(),
        };
        var entrance = (Transform)AccessTools.Field(typeof(Building), "entrance").GetValue(model.prefab);
        // This centres the entrance at x = 3, a quarter unit inside the front edge, inside the
        // cell the shell occupies.
        entrance.localPosition = new Vector3(Width * .5f, entrance.localPosition.y, 0.25f);
    }

    // Cosmetic only: clones the selected resource prefab's visible meshes into each slot of the hut's view.
    internal static void Decorate(GathererHut hut)
    {
        var parent = (Transform)AccessTools.Field(typeof(BuildingView), "rotationParent").GetValue(hut.view);
        var old = parent.Find("Renewable Nodes");
        // When the hut is unfinished or removed, selected is null, so any old group is removed and
        // nothing new is built.
        var selected = hut.IsFinished() && !hut.IsRemoved.Value ? SustainableCamps.Selected(hut) : null;
        // Already decorated with the selected resource.
        if (selected != null && old != null && old.childCount == Slots.Length && old.GetChild(0).name == selected.Name)
            return;
        if (old != null)
        {
            // Destroy is deferred to the end of the frame, so the group is hidden and renamed
            // first; otherwise a Find in the same frame would still return it.
            old.gameObject.SetActive(false);
            old.name = "Retired Renewable Nodes";
            UnityEngine.Object.Destroy(old.gameObject);
        }
        if (selected == null) return;

        var group = new GameObject("Renewable Nodes").transform;
        group.SetParent(parent, false);
        var random = new System.Random(hut.Id);
        foreach (var origin in Slots)
        {
            var prefab = selected is ResourceDepositModel deposit
                ? deposit.prefabs[random.Next(deposit.prefabs.Length)].transform
                : ((LakeModel)selected).prefabs[random.Next(((LakeModel)selected).prefabs.Length)].transform;
            var node = new GameObject(selected.Name).transform;
            node.SetParent(group, false);
            var yaw = (float)random.NextDouble() * 360f;
            var rotation = Quaternion.Euler(0, yaw, 0);
            // This gives the extent of the rotated footprint. For a 2x2 resource at 45 degrees, c
            // = s ≈ 0.707, so both spans are ≈ 2.83 and fit ≈ 0.707. For a 1x1 at 0 degrees the
            // spans are clamped to 1, so fit = 2.
            var c = Mathf.Abs(Mathf.Cos(yaw * Mathf.Deg2Rad)); var s = Mathf.Abs(Mathf.Sin(yaw * Mathf.Deg2Rad));
            var spanX = c * selected.size.x + s * selected.size.y;
            var spanZ = s * selected.size.x + c * selected.size.y;
            var fit = Mathf.Min(2f / Mathf.Max(1f, spanX), 2f / Mathf.Max(1f, spanZ));
            var localRadius = new Vector3(selected.size.x * .5f, 0, selected.size.y * .5f);
            // This moves the node so that the point (size/2) in its rotated and scaled local space
            // lands on the slot centre (origin + 1).
            node.localPosition = new Vector3(origin.x + 1, 0, origin.y + 1) - rotation * (localRadius * fit);
            node.localRotation = rotation;
            node.localScale = Vector3.one * fit;
            foreach (var filter in prefab.GetComponentsInChildren<MeshFilter>(true))
            {
                var body = filter.GetComponent<MeshRenderer>();
                if (body == null || !body.enabled || filter.sharedMesh == null) continue;
                // Meshes whose renderer is disabled, which have no mesh, or which sit under an
                // inactive object below the prefab root are not copied.
                if (!Visible(filter.transform, prefab)) continue;
                var clone = new GameObject(filter.name) { layer = body.gameObject.layer };
                clone.transform.SetParent(node, false);
                // Each mesh keeps its own materials and its transform relative to the prefab root.
                var local = prefab.worldToLocalMatrix * filter.transform.localToWorldMatrix;
                clone.transform.localPosition = local.GetColumn(3);
                clone.transform.localRotation = local.rotation;
                clone.transform.localScale = local.lossyScale;
                clone.AddComponent<MeshFilter>().sharedMesh = filter.sharedMesh;
                var renderer = clone.AddComponent<MeshRenderer>();
                renderer.sharedMaterials = body.sharedMaterials;
                renderer.shadowCastingMode = body.shadowCastingMode;
                renderer.receiveShadows = body.receiveShadows;
            }
        }
    }

    /// <summary>
    /// The root's own active flag is not checked. If child is not under root, the walk continues to
    /// the top of the hierarchy.
    /// </summary>
    static bool Visible(Transform child, Transform root)
    {
        for (var t = child; t != null && t != root; t = t.parent)
            if (!t.gameObject.activeSelf) return false;
        return true;
    }
}
