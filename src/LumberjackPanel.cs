/*
 * Adds a "Cut Tree" recipe block to the native camp panel whenever the shown camp is the
 * lumberjack hut. The block is built from code on the first such show and reused after that. A
 * Harmony postfix on CampPanel.Show attaches this component and calls Show, which switches the
 * block's activation locks and forces a redraw. A postfix on OnUpdate calls Refresh, which runs at
 * most once per 0.2 seconds of unscaled time. Refresh always rewrites the production time, but
 * rebuilds the tree name, gray styling and output cells only when the selected tree differs from
 * shownTree, so clearing shownTree and nextRefresh forces a full redraw.
 */
using Eremite;
using Eremite.Buildings;
using Eremite.Buildings.UI;
using Eremite.Model;
using Eremite.Model.Effects;
using Eremite.View;
using Eremite.View.HUD;
using Eremite.View.UI;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Obmevik.ExpandedPostgame
{
    internal sealed class LumberjackPanel : MonoBehaviour
    {
        private RectTransform root;
        private RectTransform outputs;
        private TMP_Text treeName;
        private TMP_Text timeText;
        private GameObject arrows;
        private Image treeImage;
        private Sprite normalTreeSprite;
        private Sprite normalArrowSprite;
        private Sprite grayTreeSprite;
        private Sprite grayArrowSprite;
        private CanvasGroup oneTreeNotice;
        private float noticeStarted;
        /// <summary>
        /// Lock on the recipe block; owners are this panel (hidden for other huts) and each native
        /// tab that also drives the settings lock.
        /// </summary>
        private ActivationLock recipeLock;
        private Button treeButton;
        private Camp camp;
        /// <summary>
        /// Name of the tree last drawn; null makes the next Refresh rebuild the tree row and
        /// outputs.
        /// </summary>
        private string shownTree;
        /// <summary>
        /// Unscaled time before which Refresh does nothing; zero lets the next call run at once.
        /// </summary>
        private float nextRefresh;
        private TMP_FontAsset font;

        /// <summary>
        /// With equal min and max anchors, size is absolute; with stretched anchors it is an offset
        /// from the parent, so (-20, 60) across a full-width parent is 20 narrower than it.
        /// </summary>
        private static RectTransform Rect(string name, Transform parent, Vector2 min, Vector2 max, Vector2 position, Vector2 size)
        {
            var item = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
            item.SetParent(parent, false);
            item.anchorMin = min;
            item.anchorMax = max;
            item.pivot = new Vector2(.5f, .5f);
            item.anchoredPosition = position;
            item.sizeDelta = size;
            return item;
        }

        /// <summary>
        /// Relies on font, which Build assigns before it creates any label; ShowNotice only runs
        /// after Build.
        /// </summary>
        private TMP_Text Text(string name, Transform parent, string text, Vector2 min, Vector2 max,
            Vector2 position, Vector2 size, float fontSize, TextAlignmentOptions alignment)
        {
            var label = Rect(name, parent, min, max, position, size).gameObject.AddComponent<TextMeshProUGUI>();
            label.font = font;
            label.fontSize = fontSize;
            label.text = text;
            label.color = new Color(.85f, .85f, .8f);
            label.alignment = alignment;
            label.textWrappingMode = TextWrappingModes.NoWrap;
            label.overflowMode = TextOverflowModes.Ellipsis;
            label.raycastTarget = false;
            return label;
        }

        /// <summary>
        /// Anchors stretch to the parent, so size is an inset: (-24, -24) in the 52-pixel tree box
        /// gives a 28-pixel icon, and zero fills the box.
        /// </summary>
        private static Image Icon(string name, Transform parent, Sprite sprite, Vector2 position, Vector2 size)
        {
            var image = Rect(name, parent, Vector2.zero, Vector2.one, position, size).gameObject.AddComponent<Image>();
            image.sprite = sprite;
            image.preserveAspect = true;
            image.raycastTarget = false;
            return image;
        }

        // MuseumCrate's clickable icons use the crate's known colors plus a nearly
        // flat click tint, instead of inheriting an unknown scaled game ColorBlock.
        private static void Feedback(Button button)
        {
            var colors = button.colors;
            colors.normalColor = Color.white;
            colors.highlightedColor = new Color(1f, .88f, .55f);
            colors.pressedColor = new Color(.6f, .48f, .3f);
            colors.disabledColor = Color.white;
            colors.fadeDuration = .08f;
            button.colors = colors;
        }

        internal void Show(Camp value, Transform settings)
        {
            // A notice from an earlier camp must not stay over a different one.
            HideNotice();
            camp = value;
            bool show = LumberjackHut.Is(camp);

            // The huts share this native panel. When Logger settings is closed,
            // or another hut is selected, the inactive settings child hides us.
            settings.GetComponent<ActivationLock>().SwitchLock(this, show);

            // For any other camp the recipe block is locked under this owner, keeping it hidden.
            if (!show)
            {
                if (recipeLock != null) recipeLock.SwitchLock(this, true);
                return;
            }

            // Built lazily on the first lumberjack show, because sizing reads the settings panel.
            if (root == null) Build(settings);
            recipeLock.SwitchLock(this, false);
            shownTree = null;
            nextRefresh = 0f;
            Refresh();
            // The block can appear or disappear here, so the native layouts are recomputed.
            GetComponent<CampPanel>().UpdateLayouts();
        }

        private void Build(Transform settings)
        {
            // Borrows the font of a native recipe slot through its private nameText field; if no
            // slot is loaded, any text in this panel supplies it.
            var slot = Resources.FindObjectsOfTypeAll<GathererHutRecipeSlot>().FirstOrDefault();
            var text = slot == null ? null : (TMP_Text)AccessTools.Field(typeof(BaseRecipeSlot), "nameText").GetValue(slot);
            font = text != null ? text.font : GetComponentInChildren<TMP_Text>(true).font;

            var panel = (RectTransform)settings;
            // A zero width means the layout has not been computed yet, so 460 is used instead.
            float width = panel.rect.width > 0f ? panel.rect.width : 460f;
            root = Rect("Lumberjack Recipes", settings.parent, Vector2.zero, Vector2.zero, Vector2.zero, new Vector2(width, 204f));
            root.pivot = new Vector2(.5f, 1f);
            // Placed right after the settings container so it sits directly below it.
            root.SetSiblingIndex(settings.GetSiblingIndex() + 1);

            // Native tabs switch GameObject children. Keep our lock out of that
            // hierarchy, or the tab lock first removes us and then re-adds us with
            // all siblings.
            recipeLock = root.gameObject.AddComponent<ActivationLock>();
            var settingsLock = settings.GetComponent<ActivationLock>();
            var tabs = GetComponentInChildren<AnimatedTabsPanel>(true);
            // The tab that is open now, read from a private field, decides the starting lock state
            // below.
            var current = (AnimatedTab)AccessTools.Field(typeof(AnimatedTabsPanel), "current").GetValue(tabs);
            foreach (var tab in tabs.GetComponentsInChildren<AnimatedTab>(true))
            {
                var field = AccessTools.Field(typeof(AnimatedTab), "toEnable");
                var toEnable = (ActivationLock[])field.GetValue(tab);
                // Only tabs that already enable the settings lock also get ours, so the block
                // follows the same tab visibility.
                if (toEnable.Contains(settingsLock))
                {
                    field.SetValue(tab, toEnable.Concat(new[] { recipeLock }).ToArray());
                    // One owner per tab: the normal algorithm decides whether this
                    // locker is currently inactive.
                    recipeLock.SwitchLock(tab, tab != current);
                }
            }

            // Pins the block to the settings width and a fixed 204-pixel height for the
            // surrounding layout.
            var layout = root.gameObject.AddComponent<LayoutElement>();
            layout.minWidth = width;
            layout.preferredWidth = width;
            layout.flexibleWidth = 0f;
            layout.minHeight = 204f;
            layout.preferredHeight = 204f;

            Text("Recipe", root, "Cut Tree", new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(-28f, -23f), new Vector2(-88f, 28f), 20f, TextAlignmentOptions.Left);

            timeText = Text("Time", root, "", new Vector2(1f, 1f), new Vector2(1f, 1f), new Vector2(-38f, -23f), new Vector2(65f, 25f), 16f, TextAlignmentOptions.Right);

            var treeParent = Rect("Tree choice", root, new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(36f, -80f), new Vector2(52f, 52f));
            // The tree icon ignores raycasts, so this clear image is what receives clicks across
            // the whole 52-pixel box.
            var clickable = treeParent.gameObject.AddComponent<Image>();
            clickable.color = Color.clear;

            // Falls back to the Wood good's icon when the forest sprite is not among the loaded
            // assets.
            var useIcon = Resources.FindObjectsOfTypeAll<Sprite>().FirstOrDefault(s => s.name == "Icon_Spec_Forest_64x64") ?? GameIntegration.Good("Wood").icon;
            var tree = Icon("Tree symbol", treeParent, useIcon, Vector2.zero, new Vector2(-24f, -24f));
            treeImage = tree;
            normalTreeSprite = useIcon;
            // Gray copies are made once here and swapped in by Refresh when only one tree exists.
            grayTreeSprite = GraySprite(useIcon);

            treeButton = treeParent.gameObject.AddComponent<Button>();
            treeButton.targetGraphic = tree;
            Feedback(treeButton);
            // The existing custom-toggle swap glyph, exactly as MuseumCrate uses
            // it to switch enabled crates. Its natural surrounding gap supplies
            // the spacing.
            var arrowSprite = Resources.FindObjectsOfTypeAll<Sprite>().FirstOrDefault(s => s.name == "FRAME_Swap");
            // With a zero size and stretched anchors the swap frame fills the tree box around the
            // icon.
            arrows = Icon("Change tree", treeParent, arrowSprite, Vector2.zero, Vector2.zero).gameObject;
            normalArrowSprite = arrowSprite;
            grayArrowSprite = GraySprite(arrowSprite);
            // With one tree, a click only shows the notice; otherwise it advances the selection
            // and forces a full redraw.
            treeButton.onClick.AddListener(() =>
            {
                if (LumberjackHut.Trees().Length == 1)
                {
                    ShowNotice();
                    return;
                }
                HideNotice();
                LumberjackHut.NextTree(camp);
                shownTree = null;
                nextRefresh = 0f;
                Refresh();
            });
            // Both texts are evaluated when the tooltip opens, so they follow the current
            // selection, with "Tree" when none is selected.
            treeParent.gameObject.AddComponent<SimpleTooltipRemoteTrigger>().SetUp(
                () => LumberjackHut.SelectedTree(camp)?.displayName.Text ?? "Tree",
                () => "Choose which tree to cut. Current jobs finish before switching.");

            treeName = Text("Tree", root, "", new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(34f, -80f), new Vector2(-92f, 32f), 18f, TextAlignmentOptions.Left);

            // Output row centered 151 pixels below the top, 60 tall, 20 narrower than the block.
            outputs = Rect("Tree outputs", root, new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(0f, -151f), new Vector2(-20f, 60f));

            // Visual subsection: produced resources, not cost/duration.
            var divider = Rect("Divider", root, new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(0f, -48f), new Vector2(-20f, 1f)).gameObject.AddComponent<Image>();
            divider.color = new Color(.45f, .35f, .17f);
            divider.raycastTarget = false;
        }

        // Make a sprite grayscale by reading the texture, applying grayscale to all pixels, and creating a new texture and sprite. This allows us to preserve the original texture and sprite for when the tree is active.
        private static Sprite GraySprite(Sprite source)
        {
            // Returns null when the sprite is missing, so the gray sprites can be null too.
            if (source == null) return null;
            var previous = RenderTexture.active;
            var holder = RenderTexture.GetTemporary(source.texture.width, source.texture.height, 0, RenderTextureFormat.ARGB32);
            try
            {
                // Copies the whole texture into a temporary render texture, because the source
                // need not be CPU-readable.
                Graphics.Blit(source.texture, holder);
                RenderTexture.active = holder;
                var crop = source.textureRect;
                var readable = new Texture2D((int)crop.width, (int)crop.height, TextureFormat.RGBA32, false);
                // Reads only the sprite's textureRect region from the active render target, so an
                // atlas sprite becomes a standalone texture starting at the origin.
                readable.ReadPixels(crop, 0, 0);
                var pixels = readable.GetPixels();
                for (int i = 0; i < pixels.Length; ++i)
                {
                    // Color.grayscale is a luminance-weighted mix of RGB; alpha is kept so
                    // transparent edges stay transparent.
                    float gray = pixels[i].grayscale;
                    pixels[i] = new Color(gray, gray, gray, pixels[i].a);
                }
                readable.SetPixels(pixels);
                readable.Apply();
                return Sprite.Create(readable, new Rect(0, 0, readable.width, readable.height), new Vector2(.5f, .5f), source.pixelsPerUnit);
            }
            finally
            {
                // Restores the previous render target and releases the temporary even if reading
                // fails.
                RenderTexture.active = previous;
                RenderTexture.ReleaseTemporary(holder);
            }
        }

        private void ShowNotice()
        {
            // Created once, as an overlay between the tree row and the outputs.
            if (oneTreeNotice == null)
            {
                var panel = Rect("Single tree notice", root, new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(0f, -113f), new Vector2(-20f, 36f));
                var background = panel.gameObject.AddComponent<Image>();
                background.color = new Color(.035f, .065f, .025f, .97f);
                background.raycastTarget = false;
                var outline = panel.gameObject.AddComponent<Outline>();
                outline.effectColor = new Color(.45f, .35f, .17f);
                outline.effectDistance = new Vector2(1f, 1f);
                // The CanvasGroup neither blocks raycasts nor takes input, so clicks still reach
                // the tree button beneath it.
                oneTreeNotice = panel.gameObject.AddComponent<CanvasGroup>();
                oneTreeNotice.blocksRaycasts = false;
                oneTreeNotice.interactable = false;
                Text("Message", panel, "Only one tree type in this biome!", Vector2.zero, Vector2.one, Vector2.zero, new Vector2(-12f, -4f), 18f, TextAlignmentOptions.Center);
            }
            // Moves the notice above output cells that were created after it.
            oneTreeNotice.transform.SetAsLastSibling();
            oneTreeNotice.gameObject.SetActive(true);
            // Starts transparent; Update fades it in from noticeStarted.
            oneTreeNotice.alpha = 0f;
            noticeStarted = Time.unscaledTime;
        }

        private void HideNotice()
        {
            if (oneTreeNotice != null) oneTreeNotice.gameObject.SetActive(false);
        }

        // Closing the game does not run Hide/SwitchLock; a surviving notice
        // would otherwise be active when this panel becomes visible again.
        private void OnDisable()
        {
            HideNotice();
        }

        private void Update()
        {
            // Nothing to animate unless a notice is showing.
            if (oneTreeNotice == null || !oneTreeNotice.gameObject.activeSelf) return;
            float age = Time.unscaledTime - noticeStarted;
            // Fades in over 0.15 s and out over the last 0.6 s of 4 s. At age 0.075 alpha is 0.5,
            // from 0.15 to 3.4 it is 1, and at 3.7 it is 0.5 again. It hides at 4 s or once the
            // block leaves the hierarchy.
            if (root == null || !root.gameObject.activeInHierarchy || age >= 4f) HideNotice();
            else oneTreeNotice.alpha = Mathf.Min(Mathf.Clamp01(age / .15f),
                Mathf.Clamp01((4f - age) / .6f));
        }

        internal void Refresh()
        {
            // Skips work while the block is unbuilt or hidden, with no camp, or inside the
            // 0.2-second throttle window.
            if (root == null || !root.gameObject.activeInHierarchy || camp == null || Time.unscaledTime < nextRefresh) return;
            nextRefresh = Time.unscaledTime + .2f;
            var tree = LumberjackHut.SelectedTree(camp);
            if (tree == null) return;

            // Runs the first recipe's base time through the effects service, so active building
            // modifiers apply; 95 seconds shows as 01:35.
            float time = GameIntegration.G.EffectsService.GetBuildingProductionTime(camp, camp.model.recipes[0], camp.model.recipes[0].productionTime);
            timeText.text = TimeSpan.FromSeconds(time).ToString(@"mm\:ss");
            // The time above updates on every pass, but the rest only when the selected tree
            // changes.
            if (shownTree == tree.Name) return;
            shownTree = tree.Name;
            treeName.text = tree.displayName.Text;
            bool onlyTree = LumberjackHut.Trees().Length == 1;
            // Stays interactable even with one tree, so clicks can still show the notice; the
            // single-tree look comes from gray sprites and tints instead.
            treeButton.interactable = true;
            arrows.SetActive(true);
            treeImage.sprite = onlyTree ? grayTreeSprite : normalTreeSprite;
            var arrowImage = arrows.GetComponent<Image>();
            arrowImage.sprite = onlyTree ? grayArrowSprite : normalArrowSprite;
            var colors = treeButton.colors;
            colors.normalColor = onlyTree ? new Color(.55f, .55f, .55f) : Color.white;
            colors.highlightedColor = onlyTree ? new Color(.65f, .65f, .65f) : new Color(1f, .88f, .55f);
            colors.pressedColor = onlyTree ? new Color(.4f, .4f, .4f) : new Color(.6f, .48f, .3f);
            treeButton.colors = colors;
            arrowImage.color = onlyTree ? new Color(.55f, .55f, .55f) : Color.white;

            // After a selected tree is cut down, the hut rebuilds all work
            // immediately. Never touch a just-destroyed output object.
            foreach (Transform child in outputs)
            {
                child.gameObject.SetActive(false);
                UnityEngine.Object.Destroy(child.gameObject);
            }
            // The main production is listed first as a certain output with chance 1, followed by
            // the tree's extra productions.
            var outputsList = new List<GoodRefChance> { new GoodRefChance { good = tree.production.good, amount = tree.production.amount, chance = 1f } };
            outputsList.AddRange(tree.extraProduction);

            for (int i = 0; i < outputsList.Count; ++i)
            {
                var good = outputsList[i];
                // Cells share the row width but are capped at 54: with a 440-pixel row and 3
                // outputs, 146.7 becomes 54, giving x = -54, 0 and 54 around the center.
                float cell = Mathf.Min(54f, Mathf.Max(1f, outputs.rect.width) / outputsList.Count);
                float x = (i - (outputsList.Count - 1) * .5f) * cell;

                var item = Rect("Output", outputs, new Vector2(.5f, .5f), new Vector2(.5f, .5f), new Vector2(x, 0f), new Vector2(cell, 60f));
                var framed = Rect("Resource frame", item, new Vector2(.5f, 1f), new Vector2(.5f, 1f), new Vector2(0f, -22f), new Vector2(44f, 44f));
                // Reuse the native renewable resource NineSlice frame/material
                // exactly as MuseumCrate does, instead of drawing a plain box.
                RenewableResourceFrame.Apply(framed);
                var iconParent = Rect("Good", framed, new Vector2(.5f, .5f), new Vector2(.5f, .5f), Vector2.zero, new Vector2(34f, 34f));
                var icon = iconParent.gameObject.AddComponent<Image>();
                icon.sprite = good.good.icon;
                icon.preserveAspect = true;

                Text("Amount", iconParent, good.amount.ToString(), Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero, 14f, TextAlignmentOptions.BottomRight);
                // Chance is formatted as a whole percentage, so 0.25 shows as 25 percent.
                Text("Chance", item, good.chance.ToString("P0"), new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 5f), new Vector2(0f, 20f), 14f, TextAlignmentOptions.Center);
                // good is declared inside the loop, so each tooltip captures its own output.
                iconParent.gameObject.AddComponent<SimpleTooltipRemoteTrigger>().SetUp(() => good.DisplayName, () => $"{good.amount} per cut / {good.chance:P0} chance");
            }
        }
    }

    [HarmonyPatch(typeof(CampPanel), "Show")]
    internal static class ShowLumberjackRecipe
    {
        /// <summary>
        /// Adds the component to a panel only once; the native none button's parent is used as the
        /// settings container that the block follows.
        /// </summary>
        private static void Postfix(CampPanel __instance, Camp camp, ToggleButton ___noneButton)
        {
            (__instance.GetComponent<LumberjackPanel>() ?? __instance.gameObject.AddComponent<LumberjackPanel>())
                .Show(camp, ___noneButton.transform.parent);
        }
    }

    [HarmonyPatch(typeof(CampPanel), "OnUpdate")]
    internal static class RefreshLumberjackRecipe
    {
        private static void Postfix(CampPanel __instance)
        {
            // Runs on every native panel update; Refresh throttles itself.
            __instance.GetComponent<LumberjackPanel>()?.Refresh();
        }
    }

}
