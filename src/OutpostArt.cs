/*
 * Gives the Outpost a teal look by cloning materials and icons and shifting their colors, and
 * freezes the cornerstone pick while an Outpost choice is on offer. Recolor swaps the shared
 * materials of each mesh renderer under a root for cached clones whose albedo textures and tint
 * colors are replaced. CyanIcon copies a sprite's pixels out through a temporary render texture
 * and hue-shifts them, and both color paths go through Cyan. OutpostChoices.Current decides when
 * the four Harmony patches take effect: they zero the rerolls, refuse extension, and skip Reroll
 * and Extend.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.IO;
using Eremite.Services;
using UnityEngine;
namespace Obmevik.ExpandedPostgame
{
    // Recolors inherited meshes and icons for the Outpost.
    internal static class OutpostArt
    {
        /// <summary>
        /// Maps each source material to its recolored clone, so renderers that share a material
        /// also share one clone; nothing in this class clears the map.
        /// </summary>
        private static readonly Dictionary<Material, Material> materials = new Dictionary<Material, Material>();
        private static Color Cyan(Color color)
        {
            float h, s, v;
            Color.RGBToHSV(color, out h, out s, out v);
            // Keeps hues from 0.095 to 0.5, plus washed-out colors (s ≤ 0.38) and dark colors (v ≤
            // 0.28), unchanged; anything else moves to hue 0.46 with its saturation, value and
            // alpha kept. Pure red (h 0, s 1, v 1) becomes HSV(0.46, 1, 1), while yellow (h about
            // 0.167) is left as is.
            if (h >= 0.095f && h <= 0.5f || s <= 0.38f || v <= 0.28f) return color;
            Color cyan = Color.HSVToRGB(0.46f, s, v);
            cyan.a = color.a;
            return cyan;
        }
        private static Texture RecolorTexture(Texture original)
        {
            return PackagedTextures.Get(original, "OutpostTeal-v1");
        }
        internal static void Recolor(GameObject root)
        {
            foreach (MeshRenderer renderer in root.GetComponentsInChildren<MeshRenderer>(true))
            {
                Material[] shared = renderer.sharedMaterials;
                for (int i = 0; i < shared.Length; i++)
                {
                    Material m = shared[i];
                    if (m == null) continue;
                    Material recolored;
                    if (!materials.TryGetValue(m, out recolored))
                    {
                        recolored = new Material(m);
                        recolored.name = m.name + " Citadel Outpost Teal";
                        foreach (string property in m.GetTexturePropertyNames())
                        {
                            string lower = property.ToLowerInvariant();
                            // Only albedo-like slots are swapped: names containing albedo or
                            // diffuse in any case, or exactly _MainTex or _BaseMap, and only when
                            // a texture is assigned; normal, mask and other maps stay shared with
                            // the source.
                            if ((lower.Contains("albedo") || property == "_MainTex" || property == "_BaseMap" || lower.Contains("diffuse")) && m.GetTexture(property) != null)
                                recolored.SetTexture(property, RecolorTexture(m.GetTexture(property)));
                        }
                        foreach (string property in new[] { "_Color", "_BaseColor" })
                            if (recolored.HasProperty(property)) recolored.SetColor(property, Cyan(recolored.GetColor(property)));
                        materials[m] = recolored;
                    }
                    // The array returned by sharedMaterials is a copy, so these edits only take
                    // effect when it is assigned back below.
                    shared[i] = recolored;
                }
                renderer.sharedMaterials = shared;
            }
        }
        internal static Sprite CyanIcon(Sprite source)
        {
            if (source == null) return null;
            RenderTexture previous = RenderTexture.active;
            RenderTexture target = null;
            try
            {
                Rect rect = source.textureRect;
                // Blitting the whole texture into a temporary render texture lets its pixels be
                // read even when the source texture is not CPU-readable; ReadPixels then copies
                // only the sprite's textureRect, so an atlased sprite yields just its own region.
                target = RenderTexture.GetTemporary(source.texture.width, source.texture.height, 0, RenderTextureFormat.ARGB32);
                Graphics.Blit(source.texture, target);
                RenderTexture.active = target;
                Texture2D icon = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGBA32, false);
                icon.ReadPixels(rect, 0, 0);
                Color[] pixels = icon.GetPixels();
                for (int i = 0; i < pixels.Length; i++) pixels[i] = Cyan(pixels[i]);
                icon.SetPixels(pixels);
                icon.Apply();
                return Sprite.Create(icon, new Rect(0, 0, icon.width, icon.height), new Vector2(0.5f, 0.5f), source.pixelsPerUnit);
            }
            catch (Exception e)
            {
                // Any failure falls back to the untouched sprite, so the caller still gets an
                // icon.
                Plugin.Instance.Log("Citadel Outpost icon uses the original sprite: " + e.Message);
                return source;
            }
            finally
            {
                // Runs on both paths: restores whichever render texture was active before and
                // returns the temporary one to Unity's pool.
                RenderTexture.active = previous;
                if (target != null) RenderTexture.ReleaseTemporary(target);
            }
        }
    }

    internal static class OutpostChoices
    {
        /// <summary>
        /// True only while a settlement is loaded, state exists and the current cornerstone pick's
        /// id is one of the Outpost choice ids; a null pick yields false.
        /// </summary>
        internal static bool Current { get { return GameIntegration.Ready && GameIntegration.State != null && GameIntegration.G.CornerstonesService.GetCurrentPick() != null && GameIntegration.State.OutpostChoiceIds.Contains(GameIntegration.G.CornerstonesService.GetCurrentPick().id); } }
    }

    /// <summary>
    /// The postfixes rewrite the original result: while an Outpost pick is showing, rerolls left
    /// read as zero and extending is refused.
    /// </summary>
    [HarmonyPatch(typeof(CornerstonesService), "GetRerollsLeft")]
    internal static class OutpostRerollCount { private static void Postfix(ref int __result) { if (OutpostChoices.Current) __result = 0; } }
    [HarmonyPatch(typeof(CornerstonesService), "CanExtend")]
    internal static class OutpostCanExtend { private static void Postfix(ref bool __result) { if (OutpostChoices.Current) __result = false; } }
    /// <summary>
    /// A prefix that returns false skips the original method, so Reroll and Extend do nothing
    /// during an Outpost pick even if they are called directly.
    /// </summary>
    [HarmonyPatch(typeof(CornerstonesService), "Reroll")]
    internal static class OutpostReroll { private static bool Prefix() { return !OutpostChoices.Current; } }
    [HarmonyPatch(typeof(CornerstonesService), "Extend")]
    internal static class OutpostExtend { private static bool Prefix() { return !OutpostChoices.Current; } }
}
