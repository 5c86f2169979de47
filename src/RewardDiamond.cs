/*
 * Draws a reward marker as three nested diamonds: a dark outer border, a gold middle band, and an
 * inner diamond in the graphic's own color.
 */
using Eremite.Model.State;
using Eremite.Services;
using HarmonyLib;
using UnityEngine;

namespace Obmevik.ExpandedPostgame
{
    public sealed class RewardDiamond : UnityEngine.UI.MaskableGraphic
    {
        protected override void OnPopulateMesh(UnityEngine.UI.VertexHelper mesh)
        {
            mesh.Clear();
            Rect rect = rectTransform.rect;
            Vector2 center = rect.center;
            // Sizes are fractions of the rect's half-extents. A 100 by 60 rect gives diamonds of
            // 50 by 30, 41 by 24.6 and 29 by 17.4.
            Diamond(mesh, center, rect.width * 0.5f, rect.height * 0.5f, new Color(0.08f, 0.06f, 0.025f));
            Diamond(mesh, center, rect.width * 0.41f, rect.height * 0.41f, new Color(0.7f, 0.55f, 0.26f));
            Diamond(mesh, center, rect.width * 0.29f, rect.height * 0.29f, color);
        }

        static void Diamond(UnityEngine.UI.VertexHelper mesh, Vector2 center, float x, float y, Color tint)
        {
            // Triangle indices are offset from the current vertex count, so each diamond indexes
            // its own four vertices (top, right, bottom, left), split into two triangles.
            int first = mesh.currentVertCount;
            foreach (Vector2 delta in new[] { new Vector2(0, y), new Vector2(x, 0), new Vector2(0, -y), new Vector2(-x, 0) })
            {
                mesh.AddVert(center + delta, tint, Vector2.zero);
            }
            mesh.AddTriangle(first, first + 1, first + 2);
            mesh.AddTriangle(first, first + 2, first + 3);
        }
    }
}
