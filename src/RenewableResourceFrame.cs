/*
 * Gives a rectangle a non-clickable background Image. Where possible it copies the sprite, type,
 * color, material and pixel multiplier of a goods slot's private lockedFrame; otherwise it uses a
 * dark fill with a brown one-pixel outline.
 */
using System.Linq;
using Eremite.View.HUD;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace Obmevik.ExpandedPostgame
{
    internal static class RenewableResourceFrame
    {
        private static Image style;

        internal static void Apply(RectTransform rect)
        {
            // The lookup result is cached. While no slot with a sprite exists, style stays null
            // and the search runs again on the next call.
            if (style == null)
            {
                style = Resources.FindObjectsOfTypeAll<GoodsSetSlot>()
                    .Select(s => AccessTools.Field(typeof(GoodsSetSlot), "lockedFrame").GetValue(s) as Image)
                    .FirstOrDefault(i => i != null && i.sprite != null);
            }
            Image image = rect.gameObject.AddComponent<Image>();
            // raycastTarget is off so the frame never takes clicks meant for content above it.
            image.raycastTarget = false;
            if (style != null)
            {
                image.sprite = style.sprite;
                image.type = style.type;
                image.color = style.color;
                image.material = style.material;
                image.pixelsPerUnitMultiplier = style.pixelsPerUnitMultiplier;
                return;
            }
            image.color = new Color(0.035f, 0.045f, 0.025f);
            Outline outline = rect.gameObject.AddComponent<Outline>();
            outline.effectColor = new Color(0.45f, 0.35f, 0.17f); outline.effectDistance = new Vector2(1f, 1f);
        }
    }
}
