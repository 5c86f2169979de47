/*
 * Replaces the gatherer hut window's native recipe list with a custom panel for any camp that
 * SustainableCamps.Is accepts. Harmony patches drive it: a prefix skips native recipe setup for
 * such camps, a postfix on Show adds or reuses a SustainableCampPanel and passes it the camp and
 * the "Content/RecipesPanel" transform, and a postfix on OnUpdate calls Refresh. The UI is built
 * once, on the first sustainable camp shown, as the next sibling of the native recipes panel. It
 * shows the selected node, its production time and its outputs, and clicking the node cycles the
 * selection. Refresh is throttled and rebuilds outputs only when the selected node changes.
 */
using Eremite;
using Eremite.Buildings;
using Eremite.Buildings.UI;
using Eremite.Model;
using Eremite.View;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Obmevik.ExpandedPostgame
{
    /// <summary>
    /// Component that lives on the hut panel's GameObject. It keeps references to the UI it builds
    /// plus per-camp display state, so one instance serves every camp the window shows.
    /// </summary>
    internal sealed class SustainableCampPanel : MonoBehaviour
    {
        private RectTransform root, outputs;
        private TMPro.TMP_Text nodeName, timeText;
        private GameObject arrows;
        private Image nodeImage;
        private Sprite normalNodeSprite, normalArrowSprite, grayNodeSprite, grayArrowSprite;
        private CanvasGroup oneNodeNotice;
        private float noticeStarted;
        private ActivationLock recipeLock;
        private Button nodeButton;
        private GathererHut camp;
        /// <summary>
        /// Name of the node whose outputs are currently drawn; setting it to null makes the next
        /// unthrottled Refresh rebuild everything.
        /// </summary>
        private string shownNode;
        /// <summary>
        /// Unscaled time before which Refresh returns without doing anything.
        /// </summary>
        private float nextRefresh;
        private TMPro.TMP_FontAsset font;

        /// <summary>
        /// The pivot is centred. With equal anchors, size is absolute; with stretched anchors, size
        /// is an offset from the parent, so a width of -20 makes the rect 20 narrower than its
        /// parent.
        /// </summary>
        private static RectTransform Rect(string name, Transform parent, Vector2 min, Vector2 max, Vector2 position, Vector2 size)
        {
            var rect = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
            rect.SetParent(parent, false); rect.anchorMin = min; rect.anchorMax = max; rect.pivot = new Vector2(.5f, .5f);
            rect.anchoredPosition = position; rect.sizeDelta = size; return rect;
        }

        /// <summary>
        /// Depends on the font field, so it only works after Build has set font. Raycasts are off
        /// so labels never block clicks on the button beneath them.
        /// </summary>
        private TMPro.TMP_Text Text(string name, Transform parent, string text, Vector2 min, Vector2 max, Vector2 position, Vector2 size,
            float fontSize, TMPro.TextAlignmentOptions alignment)
        {
            var t = Rect(name, parent, min, max, position, size).gameObject.AddComponent<TMPro.TextMeshProUGUI>();
            t.font = font; t.fontSize = fontSize; t.text = text; t.color = new Color(.85f, .85f, .8f);
            t.alignment = alignment; t.textWrappingMode = TMPro.TextWrappingModes.NoWrap; t.overflowMode = TMPro.TextOverflowModes.Ellipsis;
            t.raycastTarget = false; return t;
        }

        /// <summary>
        /// Anchors stretch over the parent, so size is an inset: (-24,-24) inside the 52x52 choice
        /// area gives a 28x28 icon.
        /// </summary>
        private static Image Icon(string name, Transform parent, Sprite sprite, Vector2 position, Vector2 size)
        {
            var image = Rect(name, parent, Vector2.zero, Vector2.one, position, size).gameObject.AddComponent<Image>();
            image.sprite = sprite; image.preserveAspect = true; image.raycastTarget = false; return image;
        }

        /// <summary>
        /// Disabled color stays white so a non-interactable button keeps its own tint instead of
        /// being darkened.
        /// </summary>
        private static void Feedback(Button button)
        {
            var colors = button.colors;
            colors.normalColor = Color.white; colors.highlightedColor = new Color(1f, .88f, .55f);
            colors.pressedColor = new Color(.6f, .48f, .3f); colors.disabledColor = Color.white; colors.fadeDuration = .08f;
            button.colors = colors;
        }

        internal void Show(GathererHut value, Transform settings)
        {
            // Clears any notice left from the previously shown camp.
            HideNotice();
            camp = value;
            bool sustainable = SustainableCamps.Is(camp);
            // This component's lock on the native recipes panel is switched on for sustainable
            // camps and off otherwise; for other camps the custom panel's lock is switched on
            // before returning.
            settings.GetComponent<ActivationLock>().SwitchLock(this, sustainable);
            if (!sustainable) { if (recipeLock != null) recipeLock.SwitchLock(this, true); return; }
            // Built lazily, so windows that only ever show non-sustainable camps never create the
            // custom UI.
            if (root == null) Build(settings);
            recipeLock.SwitchLock(this, false);
            // Clearing shownNode and nextRefresh forces a full rebuild for the new camp despite
            // the throttle.
            shownNode = null; nextRefresh = 0f; Refresh(); GetComponent<GathererHutPanel>().UpdateLayouts();
        }

        /// <summary>
        /// Copies the font of a recipe slot's private nameText through reflection, falling back to
        /// any text under this panel. The root goes right after the native panel in sibling order.
        /// recipeLock is appended to the toEnable array of every tab that already lists the native
        /// panel's lock, and locked for each such tab except the current one, so switching tabs
        /// treats it like the native panel.
        /// </summary>
        private void Build(Transform settings)
        {
            var reference = Resources.FindObjectsOfTypeAll<GathererHutRecipeSlot>().FirstOrDefault();
            var referenceText = reference == null ? null : (TMPro.TMP_Text)AccessTools.Field(typeof(BaseRecipeSlot), "nameText").GetValue(reference);
            font = referenceText != null ? referenceText.font : GetComponentInChildren<TMPro.TMP_Text>(true).font;
            var panel = (RectTransform)settings;
            // Before the first layout pass the rect width can be zero, so 460 is used instead.
            float width = panel.rect.width > 0f ? panel.rect.width : 460f;
            root = Rect("Sustainable Recipes", settings.parent, Vector2.zero, Vector2.zero, Vector2.zero, new Vector2(width, 204f));
            root.pivot = new Vector2(.5f, 1f); root.SetSiblingIndex(settings.GetSiblingIndex() + 1);
            recipeLock = root.gameObject.AddComponent<ActivationLock>();
            var originalLock = settings.GetComponent<ActivationLock>();
            var panels = GetComponentInChildren<Eremite.View.UI.AnimatedTabsPanel>(true);
            var currentTab = (Eremite.View.UI.AnimatedTab)AccessTools.Field(typeof(Eremite.View.UI.AnimatedTabsPanel), "current").GetValue(panels);
            foreach (var candidate in panels.GetComponentsInChildren<Eremite.View.UI.AnimatedTab>(true))
            {
                FieldInfo field = AccessTools.Field(typeof(Eremite.View.UI.AnimatedTab), "toEnable");
                ActivationLock[] enabled = (ActivationLock[])field.GetValue(candidate);
                if (enabled.Contains(originalLock))
                {
                    field.SetValue(candidate, enabled.Concat(new[] { recipeLock }).ToArray());
                    recipeLock.SwitchLock(candidate, candidate != currentTab);
                }
            }
            // Fixed 204-unit height so the parent layout reserves space for the panel.
            var layout = root.gameObject.AddComponent<LayoutElement>();
            layout.minWidth = width; layout.preferredWidth = width; layout.flexibleWidth = 0f;
            layout.minHeight = 204f; layout.preferredHeight = 204f;
            Text("Recipe", root, "Gather resources", new Vector2(0, 1), new Vector2(1, 1), new Vector2(-28, -23), new Vector2(-88, 28), 20f,
                TMPro.TextAlignmentOptions.Left);
            timeText = Text("Time", root, "", new Vector2(1, 1), new Vector2(1, 1), new Vector2(-38, -23), new Vector2(65, 25), 16f,
                TMPro.TextAlignmentOptions.Right);

            var choice = Rect("Tree choice", root, new Vector2(0, 1), new Vector2(0, 1), new Vector2(36, -80), new Vector2(52, 52));
            choice.gameObject.AddComponent<Image>().color = Color.clear;
            // Looks the sprite up by name among all loaded sprites and falls back to the Wood
            // good's icon when it isn't found.
            Sprite nodeSprite = Resources.FindObjectsOfTypeAll<Sprite>().FirstOrDefault(s => s.name == "Icon_Spec_Forest_64x64")
                ?? GameIntegration.Good("Wood").icon;
            var image = Icon("Tree symbol", choice, nodeSprite, Vector2.zero, new Vector2(-24f, -24f)); nodeImage = image;
            normalNodeSprite = nodeSprite; grayNodeSprite = GraySprite(nodeSprite);
            nodeButton = choice.gameObject.AddComponent<Button>(); nodeButton.targetGraphic = image; Feedback(nodeButton);
            Sprite sourceArrowSprite = Resources.FindObjectsOfTypeAll<Sprite>().FirstOrDefault(s => s.name == "FRAME_Swap");
            var change = Icon("Change tree", choice, sourceArrowSprite, Vector2.zero, Vector2.zero);
            arrows = change.gameObject; normalArrowSprite = sourceArrowSprite; grayArrowSprite = GraySprite(sourceArrowSprite);
            // With a single node the click only shows the notice. Otherwise it advances the
            // selection and clears the cache and throttle so the new node is drawn at once.
            nodeButton.onClick.AddListener(() =>
            {
                if (SustainableCamps.Nodes(camp).Length == 1) { ShowNotice(); return; }
                HideNotice();
                SustainableCamps.Next(camp);
                shownNode = null; nextRefresh = 0f; Refresh();
            });
            // The lambdas run when the tooltip opens, so they read the camp's current selection,
            // falling back to "Tree" when there is none.
            choice.gameObject.AddComponent<Eremite.View.HUD.SimpleTooltipRemoteTrigger>().SetUp(
                () => SustainableCamps.Selected(camp)?.displayName.Text ?? "Tree",
                () => "Choose which node to gather. Current jobs finish before switching.");
            nodeName = Text("Tree", root, "", new Vector2(0, 1), new Vector2(1, 1), new Vector2(34, -80), new Vector2(-92, 32), 18f,
                TMPro.TextAlignmentOptions.Left);
            outputs = Rect("Tree outputs", root, new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(0f, -151f), new Vector2(-20f, 60f));
            var divider = Rect("Divider", root, new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(0f, -48f), new Vector2(-20f, 1f)).gameObject.AddComponent<Image>();
            divider.color = new Color(.45f, .35f, .17f); divider.raycastTarget = false;
        }

        /// <summary>
        /// Draws the texture into a temporary render texture and reads it back, which works whether
        /// or not the source is CPU-readable. Only the sprite's textureRect is copied, so a sprite
        /// packed in an atlas yields just its own area. Each pixel becomes its grayscale value with
        /// alpha kept. The finally block restores the previous active render texture and releases
        /// the temporary one even if reading fails. Returns null for a null source.
        /// </summary>
        private static Sprite GraySprite(Sprite source)
        {
            if (source == null) return null;
            var previous = RenderTexture.active;
            var render = RenderTexture.GetTemporary(source.texture.width, source.texture.height, 0, RenderTextureFormat.ARGB32);
            try
            {
                Graphics.Blit(source.texture, render); RenderTexture.active = render;
                var rect = source.textureRect;
                var copy = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGBA32, false);
                copy.ReadPixels(rect, 0, 0);
                Color[] pixels = copy.GetPixels();
                for (int i = 0; i < pixels.Length; i++) { float gray = pixels[i].grayscale; pixels[i] = new Color(gray, gray, gray, pixels[i].a); }
                copy.SetPixels(pixels); copy.Apply();
                return Sprite.Create(copy, new Rect(0, 0, copy.width, copy.height), new Vector2(.5f, .5f), source.pixelsPerUnit);
            }
            finally { RenderTexture.active = previous; RenderTexture.ReleaseTemporary(render); }
        }

        /// <summary>
        /// The notice is built on first use. Moving it to the last sibling draws it over the
        /// outputs, and resetting alpha and the start time restarts Update's fade.
        /// </summary>
        private void ShowNotice()
        {
            if (oneNodeNotice == null)
            {
                var area = Rect("Single tree notice", root, new Vector2(0, 1), new Vector2(1, 1), new Vector2(0, -113), new Vector2(-20, 36));
                var image = area.gameObject.AddComponent<Image>(); image.color = new Color(.035f, .065f, .025f, .97f); image.raycastTarget = false;
                var outline = area.gameObject.AddComponent<Outline>(); outline.effectColor = new Color(.45f, .35f, .17f); outline.effectDistance = new Vector2(1, 1);
                oneNodeNotice = area.gameObject.AddComponent<CanvasGroup>(); oneNodeNotice.blocksRaycasts = false; oneNodeNotice.interactable = false;
                Text("Message", area, "Only one node type in this biome!", Vector2.zero, Vector2.one, Vector2.zero, new Vector2(-12, -4), 18f, TMPro.TextAlignmentOptions.Center);
            }
            oneNodeNotice.transform.SetAsLastSibling(); oneNodeNotice.gameObject.SetActive(true); oneNodeNotice.alpha = 0f; noticeStarted = Time.unscaledTime;
        }

        private void HideNotice() { if (oneNodeNotice != null) oneNodeNotice.gameObject.SetActive(false); }
        private void OnDisable() { HideNotice(); }

        /// <summary>
        /// Fades the notice in over 0.15 s and out over the last 0.6 s of a 4 s life. At 1 s alpha
        /// is min(1, 3/0.6 clamped to 1) = 1; at 3.7 s it is min(1, 0.3/0.6) = 0.5. It is hidden
        /// early if the panel is no longer active.
        /// </summary>
        private void Update()
        {
            if (oneNodeNotice == null || !oneNodeNotice.gameObject.activeSelf) return;
            float elapsed = Time.unscaledTime - noticeStarted;
            if (root == null || !root.gameObject.activeInHierarchy || elapsed >= 4f) { HideNotice(); return; }
            oneNodeNotice.alpha = Mathf.Min(Mathf.Clamp01(elapsed / .15f), Mathf.Clamp01((4f - elapsed) / .6f));
        }

        /// <summary>
        /// Called every panel update, from Show and after a node click. Past the 0.2 s throttle the
        /// time text is always recomputed, but icons, colors and outputs are rebuilt only when the
        /// selected node's name differs from shownNode.
        /// </summary>
        internal void Refresh()
        {
            if (root == null || !root.gameObject.activeInHierarchy || camp == null || Time.unscaledTime < nextRefresh) return;
            nextRefresh = Time.unscaledTime + .2f;
            ResourceModel node = SustainableCamps.Selected(camp);
            // With no eligible node, the button is disabled and the outputs and time are left as
            // they were, unless the camp was just switched to and they are the previous camp's.
            if (node == null)
            {
                nodeName.text = "No eligible nodes in this biome"; nodeButton.interactable = false;
                if (shownNode == null) { timeText.text = ""; nodeImage.sprite = normalNodeSprite; foreach (Transform child in outputs) Destroy(child.gameObject); }
                return;
            }
            GathererHutRecipeModel recipe = SustainableCamps.Recipe(camp, node);
            // The base recipe time is passed through the effects service so building modifiers
            // apply, then formatted as minutes and seconds; 95 seconds shows as "01:35".
            float seconds = GameIntegration.G.EffectsService.GetBuildingProductionTime(camp, recipe, recipe.productionTime);
            timeText.text = TimeSpan.FromSeconds(seconds).ToString(@"mm\:ss");
            if (shownNode == node.Name) return;
            shownNode = node.Name; nodeName.text = node.displayName.Text;
            // With a single node the icon, arrows and button colors are grayed, but the button
            // stays interactable so a click can still show the notice.
            bool single = SustainableCamps.Nodes(camp).Length == 1;
            nodeButton.interactable = true; arrows.SetActive(true);
            nodeImage.sprite = node.Icon; nodeImage.color = single ? new Color(.4f, .4f, .4f) : Color.white;
            var arrowImage = arrows.GetComponent<Image>(); arrowImage.sprite = single ? grayArrowSprite : normalArrowSprite;
            var colors = nodeButton.colors; colors.normalColor = single ? new Color(.55f, .55f, .55f) : Color.white;
            colors.highlightedColor = single ? new Color(.65f, .65f, .65f) : new Color(1f, .88f, .55f);
            colors.pressedColor = single ? new Color(.4f, .4f, .4f) : new Color(.6f, .48f, .3f); nodeButton.colors = colors;
            arrowImage.color = single ? new Color(.55f, .55f, .55f) : Color.white;
            // Destroy takes effect only at the end of the frame, so the old outputs are
            // deactivated first to keep them from showing alongside the new ones.
            foreach (Transform child in outputs) { var go = child.gameObject; go.SetActive(false); Destroy(go); }
            // The main product is listed first with a chance of 1, followed by the node's extra
            // products.
            var outputsToShow = new List<GoodRefChance> { new GoodRefChance { good = node.production.good, amount = node.production.amount, chance = 1f } };
            outputsToShow.AddRange(node.extraProduction);
            for (int index = 0; index < outputsToShow.Count; index++)
            {
                var outputData = outputsToShow[index];
                // Splits the outputs width evenly, capped at 54 and with the width floored at 1.
                // For a 440-wide area and 3 outputs, 146.7 is capped to 54 and the centres fall at
                // -54, 0 and 54.
                float slot = Mathf.Min(54f, Mathf.Max(1f, outputs.rect.width) / outputsToShow.Count);
                float center = (index - (outputsToShow.Count - 1) * .5f) * slot;
                var output = Rect("Output", outputs, new Vector2(.5f, .5f), new Vector2(.5f, .5f), new Vector2(center, 0f), new Vector2(slot, 60f));
                var frame = Rect("Resource frame", output, new Vector2(.5f, 1f), new Vector2(.5f, 1f), new Vector2(0f, -22f), new Vector2(44f, 44f));
                RenewableResourceFrame.Apply(frame);
                var good = Rect("Good", frame, new Vector2(.5f, .5f), new Vector2(.5f, .5f), Vector2.zero, new Vector2(34f, 34f));
                var icon = good.gameObject.AddComponent<Image>(); icon.sprite = outputData.good.icon; icon.preserveAspect = true;
                Text("Amount", good, outputData.amount.ToString(), Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero, 14f, TMPro.TextAlignmentOptions.BottomRight);
                Text("Chance", output, outputData.chance.ToString("P0"), new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 5), new Vector2(0, 20), 14f, TMPro.TextAlignmentOptions.Center);
                // outputData is a fresh local on each iteration, so every tooltip reports its own
                // good.
                good.gameObject.AddComponent<Eremite.View.HUD.SimpleTooltipRemoteTrigger>().SetUp(
                    () => outputData.DisplayName, () => $"{outputData.amount} per harvest / {outputData.chance:P0} chance");
            }
        }
    }

    [HarmonyPatch(typeof(GathererHutPanel), "SetUpRecipes")]
    internal static class SustainableHideNativeRecipes
    {
        /// <summary>
        /// Returning false skips the native SetUpRecipes for sustainable camps; ___hut is the
        /// panel's private hut field, which Harmony injects by name.
        /// </summary>
        private static bool Prefix(GathererHut ___hut) { return !SustainableCamps.Is(___hut); }
    }

    [HarmonyPatch(typeof(GathererHutPanel), "Show")]
    internal static class ShowSustainableRecipe
    {
        /// <summary>
        /// Runs after the native Show and adds the component the first time. Show expects
        /// "Content/RecipesPanel" to exist and to carry an ActivationLock.
        /// </summary>
        private static void Postfix(GathererHutPanel __instance, GathererHut gathererHut)
        {
            var panel = __instance.GetComponent<SustainableCampPanel>() ?? __instance.gameObject.AddComponent<SustainableCampPanel>();
            panel.Show(gathererHut, __instance.transform.Find("Content/RecipesPanel"));
        }
    }

    [HarmonyPatch(typeof(GathererHutPanel), "OnUpdate")]
    internal static class RefreshSustainableRecipe
    {
        /// <summary>
        /// Forwards every panel update to Refresh, which applies its own throttle.
        /// </summary>
        private static void Postfix(GathererHutPanel __instance) { __instance.GetComponent<SustainableCampPanel>()?.Refresh(); }
    }
}
