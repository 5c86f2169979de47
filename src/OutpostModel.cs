/*
 * Swaps the Outpost institution's Academy visuals for a mesh and atlas loaded from the plugin's
 * assets/outpost folder, and adds a brazier fire that burns while the building works. Install
 * builds or reuses a cached mesh and material, parents a new renderer under the prefab content,
 * resizes the footprint to 4 by 4, hides the old visuals and attaches OutpostBrazier. On failure
 * it removes the new object, restores the old visuals' active flags and returns false. ReadMesh
 * and ReadTexture validate the packed files before Unity uses them, and OutpostBrazier asks
 * CreateFire for a recolored copy of the game's hearth fire the first time the building is active.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Eremite.Buildings;
using Eremite.Model;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.VFX;
namespace Obmevik.ExpandedPostgame
{
    internal static class OutpostModel
    {
        /// <summary>
        /// Resolved next to the plugin assembly, so the assets must ship in that folder beside it.
        /// </summary>
        private static readonly string Folder = Path.Combine(Path.GetDirectoryName(typeof(Plugin).Assembly.Location), "assets", "outpost");
        /// <summary>
        /// Cached across calls: once set, the mesh, painted material and icon are reused instead of
        /// being loaded again.
        /// </summary>
        private static Mesh mesh; private static Material material; private static Sprite icon;
        internal const string VisualName = "Citadel Outpost Original Model";
        private static VisualEffect fireTemplate;
        internal static bool Install(InstitutionModel model)
        {
            GameObject created = null;
            Transform academy = null, explorer = null;
            // Remembered so the catch block can put both visuals back exactly as they were.
            bool academyActive = false, explorerActive = false;
            try
            {
                Transform content = model.prefab.transform.Find("ToRotate/Content");
                academy = content == null ? null : content.Find("Bat Academy");
                if (academy == null) throw new InvalidOperationException("Academy visual root was not found.");
                explorer = content.Find("Explorers Lodge");
                academyActive = academy.gameObject.activeSelf;
                explorerActive = explorer != null && explorer.gameObject.activeSelf;

                // The Academy renderer with the most vertices supplies the material, layer and
                // shadow settings; renderers without a mesh count as zero, and First throws into
                // the rollback if there are no renderers.
                MeshRenderer template = academy.GetComponentsInChildren<MeshRenderer>(true)
                    .OrderByDescending(r => r.GetComponent<MeshFilter>()?.sharedMesh?.vertexCount ?? 0).First();
                mesh = mesh ?? ReadMesh(Path.Combine(Folder, "citadel.mesh.gz"));
                if (material == null)
                {
                    Texture2D atlas = ReadTexture("citadel-atlas.png", true);
                    // Cloning the template keeps the game's shader and render settings while the
                    // atlas replaces its textures.
                    material = new Material(template.sharedMaterial) { name = "Citadel Outpost Painted Atlas" };
                    foreach (string property in new[] { "_BaseMap", "_MainTex" })
                        if (material.HasProperty(property))
                        {
                            material.SetTexture(property, atlas);
                            material.SetTextureScale(property, Vector2.one);
                            material.SetTextureOffset(property, Vector2.zero);
                        }
                    // White tints and cleared detail maps let the atlas show its painted colors
                    // unmodified, and the keywords are switched off so the shader stops using the
                    // removed maps.
                    foreach (string property in new[] { "_BaseColor", "_Color" })
                        if (material.HasProperty(property)) material.SetColor(property, Color.white);
                    foreach (string property in new[] { "_BumpMap", "_EmissionMap", "_SpecGlossMap" })
                        if (material.HasProperty(property)) material.SetTexture(property, null);
                    material.DisableKeyword("_NORMALMAP");
                    material.DisableKeyword("_EMISSION");
                    if (material.HasProperty("_Smoothness")) material.SetFloat("_Smoothness", 0.12f);
                }

                created = new GameObject(VisualName);
                created.layer = template.gameObject.layer;
                created.transform.SetParent(content, false);
                // The footprint is 4 × 4 = 16 cells, all occupied, and the building cannot be
                // walked through.
                model.size = new Vector2Int(4, 4);
                model.footprintMap = new FootprintMap { width = 4, height = 4, fields = Enumerable.Repeat(FieldType.BuildingOccupied, 16).ToArray() };
                model.traversable = false;
                // Fits the mesh on its tighter axis with a 1% margin: min(4 / 4.2171, 4 / 3.9707)
                // = min(0.9485, 1.0074) = 0.9485, and times 0.99 that gives about 0.939.
                float scale = Mathf.Min(model.size.x / 4.2171f, model.size.y / 3.9707f) * 0.99f;
                created.transform.localScale = Vector3.one * scale;
                // Centers the mesh on the footprint, at (2, 0, 2.15) for a 4 × 4 size, with a
                // small extra offset along z.
                created.transform.localPosition = new Vector3(model.size.x * 0.5f, 0f, model.size.y * 0.5f + .15f);
                MeshFilter filter = created.AddComponent<MeshFilter>();
                filter.sharedMesh = mesh;
                MeshRenderer renderer = created.AddComponent<MeshRenderer>();
                renderer.sharedMaterial = material;
                renderer.shadowCastingMode = template.shadowCastingMode;
                renderer.receiveShadows = template.receiveShadows;
                // The old visuals are only hidden, not destroyed, so the rollback can show them
                // again.
                academy.gameObject.SetActive(false);
                if (explorer != null) explorer.gameObject.SetActive(false);
                // Added to the prefab root, so each placed instance carries a brazier; Unity
                // remaps the VisualRoot reference to the instance's own copy when the prefab is
                // instantiated.
                model.prefab.gameObject.AddComponent<OutpostBrazier>().VisualRoot = created.transform;
                // A missing or bad icon is only logged and the model keeps its existing icon; it
                // does not fail the install.
                try { model.icon = ReadIcon(); } catch (Exception e) { Plugin.Instance.Log("Outpost icon fallback: " + e.Message); }
                // The triangle count is the index count of submesh 0 divided by three.
                Plugin.Instance.Log("Citadel Outpost original mesh: " + (mesh.GetIndexCount(0) / 3).ToString() + " triangles, one atlas; shader " + material.shader.name + ".");
                return true;
            }
            catch (Exception e)
            {
                // DestroyImmediate removes the new object at once, so the prefab no longer holds
                // it by the time false is returned.
                if (created != null) UnityEngine.Object.DestroyImmediate(created);
                if (academy != null) academy.gameObject.SetActive(academyActive);
                if (explorer != null) explorer.gameObject.SetActive(explorerActive);
                Plugin.Instance.Error(e);
                Plugin.Instance.Log("Custom Outpost assets could not load; retaining the Academy fallback.");
                return false;
            }
        }
        private static Texture2D ReadTexture(string name, bool mipmaps)
        {
            byte[] data = File.ReadAllBytes(Path.Combine(Folder, name));
            // The 2 × 2 size is a placeholder: LoadImage resizes the texture to the decoded image
            // and returns false on data it cannot decode, in which case the texture is destroyed
            // before throwing.
            Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, mipmaps);
            texture.name = name;
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.filterMode = FilterMode.Trilinear;
            texture.anisoLevel = 4;
            if (!texture.LoadImage(data, false)) { UnityEngine.Object.Destroy(texture); throw new InvalidDataException("Invalid texture: " + name); }
            // LoadImage kept the texture readable so Compress can run here; Apply with
            // makeNoLongerReadable then frees the CPU copy. Only mipmapped textures are
            // compressed.
            if (mipmaps) texture.Compress(false);
            texture.Apply(false, true);
            return texture;
        }
        private static Sprite ReadIcon()
        {
            // The icon is built once with a centered pivot at 100 pixels per unit, then served
            // from the cache.
            if (icon != null) return icon;
            Texture2D texture = ReadTexture("citadel-icon.png", false);
            return icon = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(.5f, .5f), 100f);
        }
        private static Mesh ReadMesh(string path)
        {
            using (FileStream file = File.OpenRead(path))
            using (GZipStream compressed = new GZipStream(file, CompressionMode.Decompress))
            using (BinaryReader r = new BinaryReader(compressed))
            {
                // The gzip stream holds little-endian binary: a fixed 32-bit header value that
                // must match, the vertex and index counts, eight floats per vertex (position xyz,
                // normal xyz, uv xy), and then the int32 indices.
                if (r.ReadUInt32() != 827150405u) throw new InvalidDataException("Unknown Outpost mesh format.");
                int vertexCount = r.ReadInt32();
                int indexCount = r.ReadInt32();
                // The counts are capped before any array is allocated, and the index count must be
                // a whole number of triangles: 36 indices pass, 37 do not.
                if (vertexCount < 3 || vertexCount > 200000 || indexCount < 3 || indexCount > 600000 || indexCount % 3 != 0) throw new InvalidDataException("Invalid Outpost mesh counts.");
                Vector3[] vertices = new Vector3[vertexCount], normals = new Vector3[vertexCount];
                Vector2[] uvs = new Vector2[vertexCount];
                for (int i = 0; i < vertexCount; i++)
                {
                    vertices[i] = new Vector3(ReadFloat(r), ReadFloat(r), ReadFloat(r));
                    normals[i] = new Vector3(ReadFloat(r), ReadFloat(r), ReadFloat(r));
                    uvs[i] = new Vector2(ReadFloat(r), ReadFloat(r));
                }
                int[] indices = new int[indexCount];
                // Every index must name an existing vertex, so a bad file fails here instead of
                // inside Unity.
                for (int i = 0; i < indexCount; i++) { indices[i] = r.ReadInt32(); if (indices[i] < 0 || indices[i] >= vertexCount) throw new InvalidDataException("Outpost mesh index out of bounds."); }
                // Any byte left after the last index means the file does not match its declared
                // counts.
                if (r.BaseStream.ReadByte() != -1) throw new InvalidDataException("Trailing Outpost mesh data.");
                Mesh result = new Mesh();
                result.name = "Citadel Outpost (original)";
                // 16-bit indices reach at most vertex 65535, so larger meshes switch to 32-bit;
                // this is set before the triangles so that assignment accepts the larger indices.
                result.indexFormat = vertexCount > 65535 ? IndexFormat.UInt32 : IndexFormat.UInt16;
                // Vertices go in before triangles because Unity checks triangle indices against
                // the current vertex count.
                result.vertices = vertices;
                result.normals = normals;
                result.uv = uvs;
                result.triangles = indices;
                result.RecalculateBounds();
                // Tangents are built from the normals and uvs; UploadMeshData(true) then sends the
                // mesh to the GPU and drops the CPU-side copy, so the mesh is no longer readable
                // afterwards.
                result.RecalculateTangents();
                result.UploadMeshData(true);
                return result;
            }
        }
        private static float ReadFloat(BinaryReader reader)
        {
            float value = reader.ReadSingle();
            // NaN or infinite values would corrupt bounds and tangents, so they reject the whole
            // mesh.
            if (float.IsNaN(value) || float.IsInfinity(value)) throw new InvalidDataException("Nonfinite mesh coordinate.");
            return value;
        }

        internal static VisualEffect CreateFire(Transform parent)
        {
            // Searches every loaded VisualEffect, inactive ones included, for the game's
            // Fire_Hearth effect, skips this class's own copies by name and prefers the least
            // rotated one. The result is cached, and a destroyed template reads as null, which
            // triggers a new search.
            if (fireTemplate == null)
                fireTemplate = UnityEngine.Resources.FindObjectsOfTypeAll<VisualEffect>()
                .Where(v => v.visualEffectAsset != null && v.visualEffectAsset.name == "Fire_Hearth" && !v.name.StartsWith("Citadel Brazier"))
                .OrderBy(v => Quaternion.Angle(v.transform.localRotation, Quaternion.identity)).FirstOrDefault();
            // Without a template there is no fire; the brazier asks again on later checks.
            if (fireTemplate == null) return null;
            GameObject copied = UnityEngine.Object.Instantiate(fireTemplate.gameObject, parent, false);
            copied.name = "Citadel Brazier | Orange and Green Fire";
            // Starts inactive so the brazier's first state check switches it on through Reinit and
            // Play.
            copied.SetActive(false);
            // Strips the copied scripts; VisualEffect is not a MonoBehaviour, so the effect itself
            // survives.
            foreach (MonoBehaviour behaviour in copied.GetComponents<MonoBehaviour>()) UnityEngine.Object.Destroy(behaviour);
            // Placed relative to the visual root, so it follows the Outpost mesh's scale and
            // position.
            copied.transform.localPosition = new Vector3(1.12f, 0.795f, -1.32f);
            copied.transform.localRotation = Quaternion.identity;
            copied.transform.localScale = Vector3.one * .24f;
            VisualEffect fire = copied.GetComponent<VisualEffect>();
            fire.enabled = true; fire.pause = false; fire.playRate = 1f;
            foreach (Renderer renderer in copied.GetComponentsInChildren<Renderer>(true)) renderer.enabled = true;
            Gradient gradient = new Gradient();
            // Color keys above 1 are HDR intensities, so the flame runs from bright orange through
            // green to a dim dark green, fading in over the first 12% of its life and out to zero
            // at the end.
            gradient.SetKeys(new[] { new GradientColorKey(new Color(3.2f, .9f, .06f), 0f), new GradientColorKey(new Color(2f, .48f, .025f), .28f), new GradientColorKey(new Color(.48f, 1.25f, .12f), .62f), new GradientColorKey(new Color(.04f, .28f, .085f), 1f) }, new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, .12f), new GradientAlphaKey(.8f, .65f), new GradientAlphaKey(0f, 1f) });
            // Each exposed property is set only if this effect graph defines it, so a graph
            // without it keeps its own value.
            if (fire.HasGradient("Color")) fire.SetGradient("Color", gradient);
            if (fire.HasFloat("Second Color")) fire.SetFloat("Second Color", 0f);
            if (fire.HasVector2("Circle Smoke Size")) fire.SetVector2("Circle Smoke Size", new Vector2(.4f, .4f));
            Plugin.Instance.Log("Citadel brazier: native hearth fire; orange/green gradient supported=" + fire.HasGradient("Color") + ".");
            return fire;
        }
    }
    internal sealed class OutpostBrazier : MonoBehaviour
    {
        private Institution building;
        private VisualEffect fire;
        public Transform VisualRoot;
        private float nextCheck;
        private void Awake() { building = GetComponent<Institution>(); }
        private void Update()
        {
            // Checks at most twice a second on unscaled time, so the polling continues while the
            // game is paused or sped up.
            if (Time.unscaledTime < nextCheck) return; nextCheck = Time.unscaledTime + .5f;
            // The fire burns only for a finished building that is neither removed nor sleeping.
            bool active = building != null && building.BuildingState != null && building.IsFinished() && !building.IsRemoved.Value && !building.IsSleeping.Value;
            // The fire is created on the first active check, so an unfinished or idle building
            // never makes one.
            if (active && fire == null && VisualRoot != null) fire = OutpostModel.CreateFire(VisualRoot);
            // Only a change of state toggles the effect; Reinit restarts the simulation so the
            // flame does not resume from an old state.
            if (fire != null && fire.gameObject.activeSelf != active)
            {
                fire.gameObject.SetActive(active);
                if (active) { fire.Reinit(); fire.Play(); }
                else fire.Stop();
            }
        }
    }
}
