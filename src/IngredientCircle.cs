/*
 * Two UI graphics that build their shapes as meshes in code: a white filled ellipse that fills the
 * rect, and a gold mark made of two opposed curved arrows.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Obmevik.ExpandedPostgame {
    // Triangle fan avoids PNG resources.
    public sealed class IngredientCircle : MaskableGraphic {
        protected override void OnPopulateMesh(VertexHelper mesh) {
            mesh.Clear();
            var r = rectTransform.rect;
            var c = r.center;
            mesh.AddVert(c, Color.white, Vector2.zero);
            const int segments = 48;
            // Vertex 0 is the centre and rim point i is vertex i + 1; the 49th point repeats the
            // first angle to close the fan, which gives 48 triangles.
            for (int i = 0; i <= segments; i++) {
                float a = i * Mathf.PI * 2f / segments;
                // Width and height are halved separately, so a non-square rect gives an ellipse.
                mesh.AddVert(c + new Vector2(Mathf.Cos(a) * r.width * .5f, Mathf.Sin(a) * r.height * .5f), Color.white, Vector2.zero);
                if (i > 0) mesh.AddTriangle(0, i, i + 1);
            }
        }
    }

    // A simple exchange mark of two curved arrows built from triangle meshes.
    public sealed class IngredientArrows : MaskableGraphic {
        protected override void OnPopulateMesh(VertexHelper mesh) {
            mesh.Clear();
            // The radius is 44% of the shorter side, so a 100 by 80 rect gives 35.2.
            float outer = Mathf.Min(rectTransform.rect.width, rectTransform.rect.height) * .44f;
            var c = rectTransform.rect.center;
            var color = new Color(.82f, .69f, .39f);
            for (int turn = 0; turn < 2; turn++) {
                // Each arc spans pi minus 0.62 radians, and the second starts pi later, which
                // leaves gaps between the two.
                float start = turn * Mathf.PI + .22f, end = start + Mathf.PI - .62f;
                const int segments = 24;
                for (int i = 0; i < segments; i++) {
                    float a = Mathf.Lerp(start, end, i / (float)segments);
                    float b = Mathf.Lerp(start, end, (i + 1) / (float)segments);
                    // Each segment is a 3-unit-wide quad of four vertices, indexed from the
                    // current vertex count.
                    int vertex = mesh.currentVertCount;
                    mesh.AddVert(Point(c, outer, a), color, Vector2.zero);
                    mesh.AddVert(Point(c, outer, b), color, Vector2.zero);
                    mesh.AddVert(Point(c, outer - 3f, b), color, Vector2.zero);
                    mesh.AddVert(Point(c, outer - 3f, a), color, Vector2.zero);
                    mesh.AddTriangle(vertex, vertex + 1, vertex + 2);
                    mesh.AddTriangle(vertex, vertex + 2, vertex + 3);
                }
                int head = mesh.currentVertCount;
                mesh.AddVert(Point(c, outer + 3f, end - .1f), color, Vector2.zero);
                mesh.AddVert(Point(c, outer - 6f, end - .1f), color, Vector2.zero);
                // The head reaches from 3 outside the band to 6 inside it, and its tip lies 0.35
                // radians further along the arc.
                mesh.AddVert(Point(c, outer - 1f, end + .25f), color, Vector2.zero);
                mesh.AddTriangle(head, head + 1, head + 2);
            }
        }
        static Vector2 Point(Vector2 center, float radius, float angle) { return center + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * radius; }
    }
}
