/*
 * Replaces the content area of the game's institution building panel with a custom five-page
 * interface for forest-calming rites, expeditions, an amber reward shop, trade upgrades and
 * departure rewards. Show hides the native children, turns off their layout components, records
 * the host rect's geometry and builds a root, a body and a tab strip. Restore undoes each of those
 * steps. OpenPage clears the body and calls one page builder, which stacks rows with PlaceRow and
 * registers repaint closures in refresh. Update runs those closures five times a second and
 * rebuilds the page when options or the expedition unlock change. Sprites, fonts and frames are
 * borrowed from native widgets through reflection, with flat colours used when a source is not
 * found.
 */
using Eremite;
using Eremite.Buildings;
using Eremite.Buildings.UI;
using Eremite.Model;
using Eremite.Services;
using Eremite.View.HUD;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Obmevik.ExpandedPostgame
{
    /// <summary>
    /// Awake publishes the component as Instance and OnDestroy clears it. Every control this class
    /// builds lives under root, body or nav, so destroying those two rects in Restore removes the
    /// whole custom interface at once.
    /// </summary>
    internal sealed class OutpostWindow : MonoBehaviour
    {
        /// <summary>
        /// Cached first BaseRecipeSlot found among loaded objects. It is used only to borrow its
        /// checkmark sprite, and the lookup is retried on each build while it stays null.
        /// </summary>
        private Eremite.Buildings.UI.BaseRecipeSlot repeatTemplate;

        /// <summary>
        /// Builds a 34-pixel checkbox row. The prestige flag chooses which of the two auto-repeat
        /// settings in State it reads and writes, and which availability check applies. The value
        /// is captured at build time, so BuildExpeditions rebuilds the page whenever the expedition
        /// kind changes.
        /// </summary>
        private void AutoRepeatControl(bool prestige = false)
        {
            var row = PostgameHud.NewRect("Auto-repeat", body);
            PlaceRow(row, 34);
            // The clear Image gives the row a raycast surface, so a click anywhere on the row,
            // label included, reaches the Toggle on the same object.
            row.gameObject.AddComponent<Image>().color = Color.clear;
            var toggle = row.gameObject.AddComponent<Toggle>();
            // With no transition the checkmark appears or disappears at once, without a fade.
            toggle.toggleTransition = Toggle.ToggleTransition.None;
            var box = PostgameHud.NewRect("Checkbox", row);
            box.anchorMin = box.anchorMax = new Vector2(0, .5f);
            box.pivot = new Vector2(0, .5f);
            box.sizeDelta = new Vector2(24, 24);
            var frame = box.gameObject.AddComponent<Image>();
            frame.color = new Color(.05f, .08f, .04f);
            // The frame, checkmark and label are not raycast targets, so the row's own clear Image
            // is what receives pointer events.
            frame.raycastTarget = false;
            var frameOutline = box.gameObject.AddComponent<Outline>();
            frameOutline.effectColor = new Color(.5f, .4f, .2f);
            frameOutline.effectDistance = new Vector2(1, 1);
            var check = PostgameHud.NewRect("Check", box);
            check.anchorMin = Vector2.zero;
            check.anchorMax = Vector2.one;
            check.offsetMin = check.offsetMax = Vector2.zero;
            // Reads the private toggleCheckmark field of the native slot by reflection. A missing
            // slot or a null field value falls through to the text checkmark below.
            if (repeatTemplate == null) repeatTemplate = Resources.FindObjectsOfTypeAll<BaseRecipeSlot>().FirstOrDefault();
            var templateToggle = repeatTemplate == null ? null : AccessTools.Field(typeof(BaseRecipeSlot), "toggleCheckmark").GetValue(repeatTemplate) as GameObject;
            var templateIcon = templateToggle == null ? null : templateToggle.GetComponentInChildren<Image>(true);
            // When a native sprite is found it becomes Toggle.graphic, and the Toggle shows or
            // hides it as the value changes. Otherwise a coloured text check glyph plays the same
            // role.
            if (templateIcon != null && templateIcon.sprite != null)
            {
                var icon = check.gameObject.AddComponent<Image>();
                icon.sprite = templateIcon.sprite;
                icon.preserveAspect = true;
                icon.raycastTarget = false;
                toggle.graphic = icon;
            }
            else
            {
                var mark = Text(check, "✓", 23);
                mark.color = new Color(.1f, .75f, 1);
                mark.alignment = TextAlignmentOptions.Center;
                mark.raycastTarget = false;
                toggle.graphic = mark;
            }
            // The frame is the tint target, so hover and press colours apply only to the 24-pixel
            // box.
            toggle.targetGraphic = frame;
            var label = PostgameHud.NewRect("Label", row);
            label.anchorMin = Vector2.zero;
            label.anchorMax = Vector2.one;
            label.offsetMin = new Vector2(34, 0);
            label.offsetMax = Vector2.zero;
            Text(label, "Auto-repeat", 18).raycastTarget = false;
            // Both closures are re-read on every refresh, so the row follows State changes made
            // elsewhere, such as a run that ends auto-repeat.
            Func<bool> enabled = () => prestige ? State.AutoRepeatPrestigeExpeditions : State.AutoRepeatExpeditions;
            Func<bool> available = () => prestige ? PrestigeExpeditions.Available : Progression.ExpeditionAvailable;
            // Setting the value without notification keeps onValueChanged from writing the same
            // value back into State during the build and on every refresh.
            toggle.SetIsOnWithoutNotify(enabled());
            toggle.onValueChanged.AddListener(value =>
            {
                if (prestige) State.AutoRepeatPrestigeExpeditions = value;
                else State.AutoRepeatExpeditions = value;
            });
            row.gameObject.AddComponent<SimpleTooltipRemoteTrigger>().SetUp(() => "Auto-repeat", () => "Launch another expedition when one returns. Stops when supplies or eligible targets run out.");
            // The toggle stays clickable while it is on, so it can always be switched off. It can
            // be switched on only when the building is operational and a target exists. Example:
            // enabled is true and Operational is false, so interactable is true; enabled is false
            // and nothing is available, so interactable is false.
            refresh.Add(() =>
            {
                toggle.SetIsOnWithoutNotify(enabled());
                toggle.interactable = enabled() || Operational && available();
            });
        }
        /// <summary>
        /// Maps each rite to its display title. Any value other than the three named cases falls to
        /// the default title, which BuildForest uses for SettlementSupplies.
        /// </summary>
        private static string StageName(ShieldStage stage)
        {
            switch (stage)
            {
                case ShieldStage.ForbiddenGlades: return "Beyond the Veil";
                case ShieldStage.Hearths: return "Three Sacred Flames";
                case ShieldStage.TradeSupplies: return "Citadel Covenant";
                default: return "Offering of Plenty";
            }
        }

        /// <summary>
        /// Cached forbidden-glade icon. It is looked up on first use and again whenever it is still
        /// null.
        /// </summary>
        private Sprite forbiddenStageIcon;

        /// <summary>
        /// For forbidden glades, reads the private forbiddenSprite of a loaded GladeMarker. If that
        /// fails it falls back to a named UI sprite, and UiIcon falls back to a good's icon, so a
        /// sprite is nearly always cached. The other rites are resolved on each call: Hearths takes
        /// the effect icon of the last hub tier, and the supply rites take good icons.
        /// </summary>
        private Sprite StageIcon(ShieldStage stage)
        {
            switch (stage)
            {
                case ShieldStage.ForbiddenGlades:
                    if (forbiddenStageIcon == null)
                    {
                        var native = Resources.FindObjectsOfTypeAll<Eremite.Glades.Controller.GladeMarker>().FirstOrDefault();
                        forbiddenStageIcon = native == null ? null : AccessTools.Field(typeof(Eremite.Glades.Controller.GladeMarker), "forbiddenSprite").GetValue(native) as Sprite;
                        if (forbiddenStageIcon == null) forbiddenStageIcon = UiIcon("ForbiddenMark Icon", "Simple Tools");
                    }
                    return forbiddenStageIcon;
                case ShieldStage.Hearths: return GameIntegration.Models.hubsTiers.Last().effect.GetIcon();
                case ShieldStage.TradeSupplies: return GameIntegration.Good("Pack of Trade Goods").icon;
                default: return GameIntegration.Good("Biscuits").icon;
            }
        }
        /// <summary>
        /// Tells whether a rite's condition is met. The stage action button is enabled by this
        /// result. TradeSupplies checks stock for whichever pack kind DeliveryLuxury currently
        /// selects.
        /// </summary>
        private bool ReadyStage(ShieldStage stage)
        {
            switch (stage)
            {
                case ShieldStage.ForbiddenGlades: return OutpostActions.CompletedForbidden >= OutpostActions.RequiredForbidden;
                case ShieldStage.Hearths: return OutpostActions.MaxHearths >= 3;
                case ShieldStage.TradeSupplies: return OutpostActions.TradeReady(State.DeliveryLuxury);
                default: return OutpostActions.SettlementReady;
            }
        }
        /// <summary>
        /// Tooltip text for a rite. Costs pass through Plugin.StageCost from the same base amounts
        /// that FixedGood, TradeChoice and CategoryChoice use on page 0, so the tooltip and the
        /// tiles show matching numbers.
        /// </summary>
        private string StageDetail(ShieldStage stage)
        {
            switch (stage)
            {
                case ShieldStage.ForbiddenGlades: return string.Format("Resolve a majority of forbidden glades.\nProgress: {0}/{1}", OutpostActions.CompletedForbidden, OutpostActions.RequiredForbidden);
                case ShieldStage.Hearths: return string.Format("Raise three hearths to their highest level.\nProgress: {0}/3", OutpostActions.MaxHearths);
                case ShieldStage.TradeSupplies: return string.Format("Deliver {0} packs each of building materials, crops and provisions, plus {1} trade-goods packs or {2} luxury-goods packs.", Plugin.StageCost(50), Plugin.StageCost(50), Plugin.StageCost(25));
                default: return string.Format("Deliver {0} non-wood fuel, {1} complex food and {2} tools. Choose goods below; fuel and food can also use mixed stocks.", Plugin.StageCost(100), Plugin.StageCost(200), Plugin.StageCost(50));
            }
        }

        /// <summary>
        /// Page 0. It shows two progress bars and a row of four rite tiles. Below them comes either
        /// a summary, when nothing valid is selected, or the selected rite's offerings and action
        /// button.
        /// </summary>
        private void BuildForest()
        {
            ProgressRow(() => OutpostActions.Reduction, () => string.Format("Calmed forest: {0:P0}", OutpostActions.Reduction), new Color(.35f, .65f, .3f));
            // A glade total of zero gives an empty bar instead of dividing by zero. Example: 3 of
            // 12 glades resolved fills a quarter of the bar.
            ProgressRow(() => OutpostActions.TotalGlades > 0 ? (double)OutpostActions.CompletedGlades / OutpostActions.TotalGlades : 0,
                () => string.Format("Glades resolved: {0}/{1}", OutpostActions.CompletedGlades, OutpostActions.TotalGlades), new Color(.35f, .65f, .3f));
            var row = PostgameHud.NewRect("Forest stages", body);
            PlaceRow(row, 100);
            // The array order sets the tile columns: each tile is centred at (index + 0.5) / 4 of
            // the row width.
            var stages = new[] { ShieldStage.ForbiddenGlades, ShieldStage.Hearths, ShieldStage.TradeSupplies, ShieldStage.SettlementSupplies };
            for (var index = 0; index < stages.Length; index++)
            {
                var stage = stages[index];
                // The counter is empty for completed rites and for the two supply rites, and shows
                // progress for the two condition rites. A click selects the rite and rebuilds page
                // 0, because the offerings section below depends on the selection. Clicks on
                // completed rites are ignored.
                var button = Square(row, index, 4, () => StageIcon(stage), () => State.Stages.Contains(stage) ? "" :
                    stage == ShieldStage.ForbiddenGlades ? string.Format("{0}/{1}", OutpostActions.CompletedForbidden, OutpostActions.RequiredForbidden) :
                    stage == ShieldStage.Hearths ? string.Format("{0}/3", OutpostActions.MaxHearths) : "",
                    () => { if (State.Stages.Contains(stage)) return; selectedStage = stage; hasSelectedStage = true; OpenPage(0); });
                // The selection frame shows only on the selected rite and only while that rite is
                // unfinished.
                AddSelectionMarker(button, () => hasSelectedStage && stage == selectedStage && !State.Stages.Contains(stage));
                AddCompletedMarker(button, () => State.Stages.Contains(stage));
                // A rite's tile stays disabled once the rite is recorded in State.Stages.
                refresh.Add(() => { button.interactable = !State.Stages.Contains(stage); });
                button.gameObject.AddComponent<SimpleTooltipRemoteTrigger>().SetUp(() => StageName(stage), () => StageDetail(stage));
            }

            // Drops a selection whose rite has since been completed, so the page falls back to the
            // summary view.
            if (!hasSelectedStage || State.Stages.Contains(selectedStage))
            {
                hasSelectedStage = false;
                SectionHeading(() => "Forest-calming rites");
                // Once all four rites are done, the message depends on whether Reduction has
                // reached 1, meaning a fully calmed forest.
                if (stages.All(stage => State.Stages.Contains(stage)))
                    Label(() => OutpostActions.Reduction >= 1 ? "The forest is completely calmed and will generate no more hostility." :
                        "All four rites are complete. Resolve more glades to calm the forest further.", 20, height: 100);
                else
                {
                    Label(() => "Pick a rite", 20, height: 100);
                    // Shows the action slot as a button that is always disabled and does nothing,
                    // until a rite is picked.
                    Action(() => "Complete stage", () => false, () => { });
                }
                // Ends the build here, so no offerings row is created for the summary view.
                return;
            }

            SectionHeading(() => StageName(selectedStage));
            var choices = PostgameHud.NewRect("Required offerings", body);
            PlaceRow(choices, 100);
            // Trade supplies show three fixed packs plus the trade-or-luxury choice in four
            // columns. Settlement supplies show the fuel and food choices plus tools in three
            // columns. The condition rites show one display-only tile with their progress counter.
            switch (selectedStage)
            {
                case ShieldStage.TradeSupplies:
                    FixedGood(choices, 0, 4, "Pack of Building Materials", 50);
                    FixedGood(choices, 1, 4, "Pack of Crops", 50);
                    FixedGood(choices, 2, 4, "Pack of Provisions", 50);
                    TradeChoice(choices, 3, 4);
                    break;
                case ShieldStage.SettlementSupplies:
                    CategoryChoice(choices, 0, 3, true);
                    CategoryChoice(choices, 1, 3, false);
                    FixedGood(choices, 2, 3, "Simple Tools", 50);
                    break;
                default:
                    Square(choices, 0, 1, () => StageIcon(selectedStage), () => selectedStage == ShieldStage.Hearths ? string.Format("{0}/3", OutpostActions.MaxHearths) :
                        string.Format("{0}/{1}", OutpostActions.CompletedForbidden, OutpostActions.RequiredForbidden), () => { }).gameObject.AddComponent<SimpleTooltipRemoteTrigger>()
                        .SetUp(() => StageName(selectedStage), () => StageDetail(selectedStage));
                    break;
            }
            // The label reads Completed once the rite is done, Deliver offering for the supply
            // rites, and Complete stage for the condition rites. The button is enabled only when
            // the building is operational, the rite is unfinished and ReadyStage passes.
            Action(() => State.Stages.Contains(selectedStage) ? "Completed" : selectedStage == ShieldStage.TradeSupplies ||
                selectedStage == ShieldStage.SettlementSupplies ? "Deliver offering" : "Complete stage",
                () => Operational && !State.Stages.Contains(selectedStage) && ReadyStage(selectedStage), () =>
                {
                    // Supply rites consume goods through the matching delivery call. Condition
                    // rites are claimed directly.
                    if (selectedStage == ShieldStage.TradeSupplies) OutpostActions.DeliverTrade(State.DeliveryLuxury);
                    else if (selectedStage == ShieldStage.SettlementSupplies) OutpostActions.DeliverSettlement();
                    else OutpostActions.ClaimCondition(selectedStage);
                    // The selection is cleared and the page rebuilt only when the call actually
                    // recorded the rite. After a failed delivery the rite stays selected and its
                    // message stays visible.
                    if (State.Stages.Contains(selectedStage)) { hasSelectedStage = false; OpenPage(0); }
                });
        }
        /// <summary>
        /// Builds a 60-pixel tile button centred at (index + 0.5) / count of the parent's width and
        /// raised 6 pixels. Example: index 1 of 4 anchors at x = 0.375. The icon and counter
        /// closures are evaluated again on every refresh. The children named Icon and Count are
        /// found by name later, in FixedGood, SetAffordableIcon, UseChoiceFrame and PriceBelowIcon.
        /// </summary>
        private Button Square(RectTransform parent, int index, int count, Func<Sprite> icon, Func<string> counter, Action click)
        {
            var button = MakeButton(parent, "", click);
            var tile = (RectTransform)button.transform;
            tile.anchorMin = tile.anchorMax = new Vector2((index + .5f) / count, .5f);
            tile.sizeDelta = new Vector2(60, 60);
            tile.anchoredPosition = new Vector2(0, 6);
            var frame = button.GetComponent<Image>();
            // MakeButton has already applied the button style. When no native square style is
            // found, the sprite is cleared and a flat brown fill is used instead.
            CopyStyle(squareStyle, frame);
            if (squareStyle == null)
            {
                frame.sprite = null;
                frame.color = new Color(.35f, .28f, .14f);
            }
            var iconRect = PostgameHud.NewRect("Icon", tile);
            iconRect.anchorMin = new Vector2(.12f, .12f);
            // The icon is inset by 12% on each side of the tile.
            iconRect.anchorMax = new Vector2(.88f, .88f);
            iconRect.offsetMin = iconRect.offsetMax = Vector2.zero;
            var image = iconRect.gameObject.AddComponent<Image>();
            image.sprite = icon();
            image.preserveAspect = true;
            image.raycastTarget = false;
            var counterRect = PostgameHud.NewRect("Count", tile);
            // The counter band runs from 22% below the tile to 18% up into it, and extends 10%
            // past each side so longer numbers fit.
            counterRect.anchorMin = new Vector2(-.1f, -.22f);
            counterRect.anchorMax = new Vector2(1.1f, .18f);
            counterRect.offsetMin = counterRect.offsetMax = Vector2.zero;
            var text = Text(counterRect, counter(), 16);
            text.alignment = TextAlignmentOptions.Center;
            refresh.Add(() => { image.sprite = icon(); text.text = counter(); });
            return button;
        }
        /// <summary>
        /// Tile showing storage against the required amount for one good. Only page 0 scales the
        /// amount through StageCost. Expedition supplies on page 1 use the raw setting. Example: a
        /// Coats cost of 5 shows as "stock/5". The good model is looked up once when the tile is
        /// built.
        /// </summary>
        private void FixedGood(RectTransform row, int index, int count, string suffix, int amount)
        {
            if (page == 0) amount = Plugin.StageCost(amount);
            var good = GameIntegration.Good(suffix);
            var button = Square(row, index, count, () => good.icon, () => string.Format("{0}/{1}", GameIntegration.G.StorageService.GetAmount(good.Name), amount), () => { });
            // The count text turns reddish while storage is below the requirement and white once
            // it is met.
            refresh.Add(() => button.transform.Find("Count").GetComponent<TMP_Text>().color = GameIntegration.G.StorageService.GetAmount(good.Name) >= amount ? Color.white : new Color(1, .4f, .3f));
            button.gameObject.AddComponent<SimpleTooltipRemoteTrigger>().SetUp(() => good.displayName.Text, () =>
                string.Format("Required: {0}\nIn storage: {1}", amount, GameIntegration.G.StorageService.GetAmount(good.Name)));
        }
        /// <summary>
        /// Tile that switches between the trade-goods pack, at base 50, and the luxury-goods pack,
        /// at base 25, following State.DeliveryLuxury. The button variable is declared first so the
        /// click closure can pass the tile's rect to ChooseGoods as the anchor for the picker.
        /// </summary>
        private void TradeChoice(RectTransform row, int index, int count)
        {
            Func<GoodModel> good = () => GameIntegration.Good(State.DeliveryLuxury ? "Pack of Luxury Goods" : "Pack of Trade Goods");
            Button button = null;
            button = Square(row, index, count, () => good().icon, () => string.Format("{0}/{1}", GameIntegration.G.StorageService.GetAmount(good().Name), Plugin.StageCost(State.DeliveryLuxury ? 25 : 50)), () =>
            {
                if (State.Stages.Contains(ShieldStage.TradeSupplies)) return;
                // Both pack kinds are offered with their scaled amounts. DeliveryLuxury is set to
                // true only when the luxury pack is picked. Clicks are ignored once the trade rite
                // is complete.
                OutpostActions.ChooseGoods((RectTransform)button.transform, new[] { new GoodRef { good = GameIntegration.Good("Pack of Trade Goods"), amount = Plugin.StageCost(50) },
                    new GoodRef { good = GameIntegration.Good("Pack of Luxury Goods"), amount = Plugin.StageCost(25) } }, picked => State.DeliveryLuxury = picked.good == GameIntegration.Good("Pack of Luxury Goods"));
            });
            UseChoiceFrame(button);
            button.gameObject.AddComponent<SimpleTooltipRemoteTrigger>().SetUp(() => good().displayName.Text, () =>
                string.Format("Click to choose {0} trade-goods packs or {1} luxury-goods packs.", Plugin.StageCost(50), Plugin.StageCost(25)));
        }
        /// <summary>
        /// Fuel or food offering tile, at base 100 or 200 scaled by StageCost. A null or empty
        /// choice string means mixed stocks, and the tooltip then says so instead of naming a good.
        /// </summary>
        private void CategoryChoice(RectTransform row, int index, int count, bool fuel)
        {
            var amount = Plugin.StageCost(fuel ? 100 : 200);
            Func<string> choice = () => fuel ? State.DeliveryFuel : State.DeliveryFood;
            Button button = null;
            button = Square(row, index, count, () => OutpostActions.DisplayDelivery(fuel).icon, () => string.Format("{0}/{1}", OutpostActions.DeliveryStock(fuel), amount), () =>
            {
                if (State.Stages.Contains(ShieldStage.SettlementSupplies)) return;
                // Every candidate good is offered with the same required amount, and the picked
                // good's Name is stored in State.
                OutpostActions.ChooseGoods((RectTransform)button.transform, OutpostActions.DeliveryModels(fuel).Select(g => new GoodRef { good = g, amount = amount }).ToArray(), picked =>
                {
                    if (fuel) State.DeliveryFuel = picked.Name; else State.DeliveryFood = picked.Name;
                });
            });
            UseChoiceFrame(button);
            button.gameObject.AddComponent<SimpleTooltipRemoteTrigger>().SetUp(() => fuel ? "Fuel offering" : "Food offering", () =>
                string.Format("Required: {0}\nUsing: {1}\nClick to choose a good. Right-click to allow mixed stocks.", amount, string.IsNullOrEmpty(choice()) ? "mixed stocks" : OutpostActions.DisplayDelivery(fuel).displayName.Text));
            // ResetDeliverySelection calls this closure, which sets the choice back to null and so
            // back to mixed stocks. After the settlement rite is complete the reset does nothing.
            button.gameObject.AddComponent<ResetDeliverySelection>().Reset = () =>
            {
                if (State.Stages.Contains(ShieldStage.SettlementSupplies)) return;
                if (fuel) State.DeliveryFuel = null; else State.DeliveryFood = null;
            };
        }
        /// <summary>
        /// Greys a tile's icon with the shared greyscale material and a 55% tint when the tile is
        /// not available. It does nothing when the button has no direct child named Icon.
        /// </summary>
        private static void SetAffordableIcon(Button button, bool available)
        {
            var icon = button.transform.Find("Icon")?.GetComponent<Image>();
            if (icon == null) return;
            icon.material = available ? null : GameIntegration.Greyscale;
            icon.color = available ? Color.white : new Color(.55f, .55f, .55f, 1);
        }
        /// <summary>
        /// Draws four 2-pixel strips. Edges 0 and 1 lie along the bottom and top; edges 2 and 3 lie
        /// along the left and right. Example: edge 3 anchors at x = 1 from y = 0 to 1 and is 2
        /// pixels wide. Each strip is centred on its edge, so half of it sits outside the card.
        /// </summary>
        private static void AddColorBorder(RectTransform card, Color color)
        {
            for (var edge = 0; edge < 4; edge++)
            {
                var border = PostgameHud.NewRect("Rarity border", card);
                if (edge < 2) { border.anchorMin = new Vector2(0, edge); border.anchorMax = new Vector2(1, edge); border.sizeDelta = new Vector2(0, 2); }
                else { border.anchorMin = new Vector2(edge - 2, 0); border.anchorMax = new Vector2(edge - 2, 1); border.sizeDelta = new Vector2(2, 0); }
                border.anchoredPosition = Vector2.zero;
                var image = border.gameObject.AddComponent<Image>();
                image.color = color;
                image.raycastTarget = false;
            }
        }
        /// <summary>
        /// Clears the tile's frame colour and moves its Icon child into a 46-pixel masked container
        /// whose mask graphic is hidden. The swap-arrows frame sprite is laid over the top. After
        /// this, Find("Icon") on the button no longer finds the icon, because it is not a direct
        /// child any more.
        /// </summary>
        private void UseChoiceFrame(Button button)
        {
            button.GetComponent<Image>().color = Color.clear;
            var maskRect = PostgameHud.NewRect("Circular ingredient mask", button.transform);
            maskRect.anchorMin = maskRect.anchorMax = new Vector2(.5f, .5f);
            maskRect.sizeDelta = new Vector2(46, 46);
            var mask = maskRect.gameObject.AddComponent<IngredientCircle>();
            mask.raycastTarget = false;
            maskRect.gameObject.AddComponent<Mask>().showMaskGraphic = false;
            var icon = (RectTransform)button.transform.Find("Icon");
            icon.SetParent(maskRect, false);
            icon.anchorMin = Vector2.zero;
            icon.anchorMax = Vector2.one;
            icon.offsetMin = icon.offsetMax = Vector2.zero;
            var arrows = PostgameHud.NewRect("Ingredient circular arrows", button.transform);
            arrows.anchorMin = Vector2.zero;
            arrows.anchorMax = Vector2.one;
            arrows.offsetMin = arrows.offsetMax = Vector2.zero;
            var image = arrows.gameObject.AddComponent<Image>();
            image.sprite = UiIcon("FRAME_Swap", "Amber");
            image.preserveAspect = true;
            image.raycastTarget = false;
        }

        /// <summary>
        /// Every loaded sprite seen so far, keyed by sprite name, plus fallback icons stored under
        /// names that were not found.
        /// </summary>
        private readonly Dictionary<string, Sprite> uiIcons = new Dictionary<string, Sprite>();

        /// <summary>
        /// On a miss, or when the cached sprite has been destroyed, scans all loaded sprites once
        /// and adds each name not already held, so the first sprite found for a name wins. A name
        /// still missing after the scan gets the fallback good's icon stored under it, so later
        /// calls for that name skip the scan.
        /// </summary>
        private Sprite UiIcon(string name, string fallback)
        {
            if (!uiIcons.TryGetValue(name, out var icon) || icon == null)
            {
                foreach (var sprite in Resources.FindObjectsOfTypeAll<Sprite>())
                    if (!uiIcons.TryGetValue(sprite.name, out var existing) || existing == null) uiIcons[sprite.name] = sprite;
                if (!uiIcons.TryGetValue(name, out icon) || icon == null) uiIcons[name] = icon = GameIntegration.Good(fallback).icon;
            }
            return icon;
        }

        /// <summary>
        /// Cropped tab sprite created by HostilityTabIcon. This class owns it and destroys it in
        /// OnDestroy.
        /// </summary>
        private Sprite hostilityTabIcon;

        /// <summary>
        /// Crops the central 54% of the hostility HUD sprite, trimming 23% from each side (23 + 54
        /// + 23 = 100). Example: a 100-pixel-wide source rect gives x + 23 and width 54. The result
        /// is created once and then cached.
        /// </summary>
        private Sprite HostilityTabIcon()
        {
            if (hostilityTabIcon != null) return hostilityTabIcon;
            var source = UiIcon("HUD_HostilityIcon", "Wood");
            var inset = source.textureRect;
            inset = new Rect(
                inset.x + inset.width * .23f,
                inset.y + inset.height * .23f,
                inset.width * .54f,
                inset.height * .54f);
            return hostilityTabIcon = Sprite.Create(source.texture, inset, new Vector2(.5f, .5f), source.pixelsPerUnit);
        }

        /// <summary>
        /// Page 1. When expeditions are locked, it shows a card pointing back to the rites.
        /// Otherwise it shows the two expedition kinds, the journey progress, four supply tiles,
        /// the auto-repeat row and the send button.
        /// </summary>
        private void BuildExpeditions()
        {
            // Snapshot of the unlock flag. Update compares it with State and rebuilds this page
            // when the flag changes.
            expeditionUnlocked = State.ExpeditionsUnlocked;
            // The window outlives the settlement, so a prestige choice made in an earlier one is dropped.
            if (PrestigeExpeditions.Level < 1) prestigeExpeditionSelected = false;
            SectionHeading(() => "Expeditions");
            if (!expeditionUnlocked)
            {
                var locked = PostgameHud.NewRect("Expedition unlock card", body); PlaceRow(locked, 215);
                var lockedImage = locked.gameObject.AddComponent<Image>(); CopyStyle(backgroundStyle, lockedImage);
                var lockIcon = UiIcon("Icon_Lock", "Coal");
                // The counter shows how many of the four rites are done.
                Square(locked, 0, 1, () => lockIcon, () => string.Format("{0}/4", State.Stages.Count), () => { })
                    .gameObject.AddComponent<SimpleTooltipRemoteTrigger>().SetUp(() => "Forest expeditions locked", () => "Complete all four forest-calming rites to unlock expeditions.");
                Label(() => "Calm the forest", 22, Gold, 30);
                Action(() => "View forest-calming rites", () => true, () => OpenPage(0));
                return;
            }

            var types = PostgameHud.NewRect("Expedition types", body);
            PlaceRow(types, 85);
            // Clicking a kind sets prestigeExpeditionSelected and rebuilds the page. The heading,
            // the auto-repeat row and the send button all read the selection, and
            // AutoRepeatControl captures it at build time.
            var forest = Square(types, 0, 2, () => UiIcon("Icon_Spec_Forest_64x64", "Wood"), () => $"{State.ExpeditionsCompleted}", () =>
            {
                prestigeExpeditionSelected = false;
                OpenPage(1);
            });
            forest.gameObject.AddComponent<SimpleTooltipRemoteTrigger>().SetUp(() => "Forest expedition", () => "Replace one negative forest mystery with a positive one.\nCompleted: " + State.ExpeditionsCompleted);
            var prestige = Square(types, 1, 2, () => UiIcon("Icon_PrestigeMod_PrestigiousExpedition", "Amber"), () => $"{State.PrestigeExpeditionsCompleted}", () =>
            {
                prestigeExpeditionSelected = true;
                OpenPage(1);
            });
            prestige.gameObject.AddComponent<SimpleTooltipRemoteTrigger>().SetUp(() => "Prestige expedition", () => PrestigeExpeditions.Level < 1
                ? "Requires Prestige difficulty." : PrestigeExpeditions.Description);
            // The prestige tile is clickable only at Prestige level 1 or higher. Each kind's icon
            // turns grey when no expedition of that kind is available, and both frames are kept
            // white.
            refresh.Add(() =>
            {
                prestige.interactable = PrestigeExpeditions.Level >= 1;
                prestige.transform.Find("Icon").GetComponent<Image>().color = PrestigeExpeditions.Available ? Color.white : Color.gray;
                forest.transform.Find("Icon").GetComponent<Image>().color = Progression.ExpeditionAvailable ? Color.white : Color.gray;
                forest.GetComponent<Image>().color = Color.white;
                prestige.GetComponent<Image>().color = Color.white;
            });
            AddSelectionMarker(forest, () => !prestigeExpeditionSelected);
            AddSelectionMarker(prestige, () => prestigeExpeditionSelected);

            SectionHeading(() => prestigeExpeditionSelected ? "Prestige expedition" : "Forest expedition");
            Label(() => prestigeExpeditionSelected ? PrestigeExpeditions.Available ? "Next: " + PrestigeExpeditions.NextLabel :
                "No prestige modifiers remain" : "Replace a negative forest mystery", 18, height: 26);
            // While an expedition runs, the fill is 1 minus remaining time over the configured
            // duration. Example: duration 600 with 150 seconds left fills three quarters. The
            // caption formats seconds as minutes:seconds with an escaped colon.
            ProgressRow(() => State.ExpeditionRunning ? 1 - State.ExpeditionSecondsRemaining / Plugin.Setting<float>("Expedition", "Duration in seconds") : 0,
                () => State.ExpeditionRunning ? string.Format("{0}: {1:mm\\:ss}", State.PrestigeExpedition ? "Prestige" : "Forest",
                    TimeSpan.FromSeconds(State.ExpeditionSecondsRemaining)) : string.Format("Journey: {0:mm\\:ss}", TimeSpan.FromSeconds(Plugin.Setting<float>("Expedition", "Duration in seconds"))), Gold);
            var supplies = PostgameHud.NewRect("Expedition supplies", body);
            PlaceRow(supplies, 90);
            // Supply tiles use the configured amounts as they are, because FixedGood scales only
            // on page 0.
            FixedGood(supplies, 0, 4, "Pack of Provisions", Plugin.Setting<int>("Expedition", "Provision packs"));
            FixedGood(supplies, 1, 4, "Coats", Plugin.Setting<int>("Expedition", "Coats cost"));
            FixedGood(supplies, 2, 4, "Boots", Plugin.Setting<int>("Expedition", "Boots cost"));
            FixedGood(supplies, 3, 4, "Blight Fuel", Plugin.Setting<int>("Expedition", "Purging fire cost"));
            AutoRepeatControl(prestigeExpeditionSelected);
            // The label checks in this order: running, then nothing available, then missing
            // supplies, then ready to send. The button also needs Operational and
            // State.CanSendExpedition.
            Func<bool> available = () => prestigeExpeditionSelected ? PrestigeExpeditions.Available : Progression.ExpeditionAvailable;
            Action(() => State.ExpeditionRunning ? "Expedition underway" : !available() ? "Completed" : !Progression.ExpeditionSupplies ?
                "Awaiting supplies" : "Send expedition", () => Operational && State.CanSendExpedition && available() && Progression.ExpeditionSupplies,
                () => Progression.SendExpedition(prestigeExpeditionSelected));
        }

        /// <summary>
        /// A 32-pixel row with the amber icon and the stored amber count, updated on each refresh.
        /// </summary>
        private void AmberBalance()
        {
            var balanceRow = PostgameHud.NewRect("Amber balance", body);
            PlaceRow(balanceRow, 32);
            var icon = PostgameHud.NewRect("Amber icon", balanceRow);
            icon.anchorMin = icon.anchorMax = new Vector2(0, .5f);
            icon.pivot = new Vector2(0, .5f);
            icon.sizeDelta = new Vector2(25, 25);
            var image = icon.gameObject.AddComponent<Image>();
            image.sprite = GameIntegration.Good("Amber").icon;
            image.preserveAspect = true;
            image.raycastTarget = false;
            var available = PostgameHud.NewRect("Available amber", balanceRow);
            available.anchorMin = Vector2.zero;
            available.anchorMax = Vector2.one;
            available.offsetMin = new Vector2(34, 0);
            available.offsetMax = Vector2.zero;
            var amount = Text(available, "", 19);
            refresh.Add(() => amount.text = string.Format("Amber: {0}", GameIntegration.G.StorageService.GetAmount(GameIntegration.Good("Amber").Name)));
        }

        /// <summary>
        /// Page 2: three relic cards and three blueprint cards. Relic cards pass a null reward kind
        /// and a rarity. Blueprint cards pass a reward kind and the default rarity. The key string
        /// selects the price track and, for experimental, the purchase path.
        /// </summary>
        private void BuildRewardShop()
        {
            AmberBalance();
            SectionHeading(() => "Relics");
            var relics = PostgameHud.NewRect("Relic choices", body);
            PlaceRow(relics, 130);
            var relicIcon = UiIcon("Icon_MetaReward_CornerstoneReroll", "Amber");
            PurchaseCard(relics, 0, 3, "common", 40, "Uncommon / Rare", relicIcon, null, EffectRarity.Uncommon, new Color(.3f, .9f, .35f));
            PurchaseCard(relics, 1, 3, "rare", 50, "Epic", relicIcon, null, EffectRarity.Epic, new Color(.75f, .4f, 1));
            PurchaseCard(relics, 2, 3, "epic", 100, "Legendary", relicIcon, null, EffectRarity.Legendary, Gold);

            // A 2-pixel tinted row that divides the two card groups.
            var divider = PostgameHud.NewRect("Relics and blueprints divider", body);
            PlaceRow(divider, 2);
            divider.gameObject.AddComponent<Image>().color = new Color(.55f, .43f, .22f, .9f);
            SectionHeading(() => "Blueprints");
            var blueprints = PostgameHud.NewRect("Blueprint choices", body);
            PlaceRow(blueprints, 130);
            var blueprintIcon = UiIcon("Monitor_Icon_Blueprint", "Planks");
            PurchaseCard(blueprints, 0, 3, "blueprint", 50, "Blueprint choice", blueprintIcon, RewardKind.BlueprintChoice, default(EffectRarity), new Color(.35f, .7f, 1));
            PurchaseCard(blueprints, 1, 3, "wildcard", 150, "Wildcard", UiIcon("Icon_MetaReward_BlueprintChoice", "Planks"), RewardKind.WildcardBlueprint, default(EffectRarity), Gold);
            PurchaseCard(blueprints, 2, 3, "experimental", 150, "Experimental", UiIcon("Icon_MetaReward_BlueprintChoice", "Planks"), RewardKind.BlueprintChoice, default(EffectRarity), new Color(.5f, .9f, .8f));
        }
        /// <summary>
        /// Raises the tile to y 18 and moves its Count text to a band below the tile, from -0.38 to
        /// -0.08. A 14-pixel amber icon is added at the left of that band. The icon is returned so
        /// callers can hide it.
        /// </summary>
        private Image PriceBelowIcon(Button button)
        {
            ((RectTransform)button.transform).anchoredPosition = new Vector2(0, 18);
            var count = (RectTransform)button.transform.Find("Count");
            count.anchorMin = new Vector2(-.1f, -.38f);
            count.anchorMax = new Vector2(1.1f, -.08f);
            count.offsetMin = count.offsetMax = Vector2.zero;
            var amberRect = PostgameHud.NewRect("Amber", button.transform);
            amberRect.anchorMin = amberRect.anchorMax = new Vector2(.05f, -.23f);
            amberRect.sizeDelta = new Vector2(14, 14);
            var amber = amberRect.gameObject.AddComponent<Image>();
            amber.sprite = GameIntegration.Good("Amber").icon;
            amber.preserveAspect = true;
            amber.raycastTarget = false;
            return amber;
        }
        /// <summary>
        /// The price is recomputed on each refresh from key and basis. The third argument is true
        /// only for the wildcard card. A click on the experimental card goes to
        /// ExperimentalBlueprints.Buy, and every other card buys through OutpostActions.BuyChoice.
        /// </summary>
        private void PurchaseCard(RectTransform row, int index, int count, string key, int basis, string title, Sprite icon, RewardKind? reward, EffectRarity rarity, Color tint)
        {
            Func<int> price = () => OutpostActions.Price(key, basis, key == "wildcard");
            var button = Square(row, index, count, () => icon, () => price().ToString(), () =>
            {
                if (key == "experimental") ExperimentalBlueprints.Buy();
                else OutpostActions.BuyChoice(key, basis, reward, rarity);
            });
            button.GetComponent<Image>().color = Color.white;
            AddColorBorder((RectTransform)button.transform, tint);
            PriceBelowIcon(button);
            var name = PostgameHud.NewRect("Name", button.transform);
            // The name band sits below the price and extends well past the tile's sides so longer
            // titles fit on one line.
            name.anchorMin = new Vector2(-.65f, -.82f);
            name.anchorMax = new Vector2(1.65f, -.48f);
            name.offsetMin = name.offsetMax = Vector2.zero;
            Text(name, title, 16).alignment = TextAlignmentOptions.Center;
            // Tooltip text is chosen in this order: experimental, wildcard, any card with a reward
            // kind (random blueprints), and otherwise relics named after the lower-cased title.
            button.gameObject.AddComponent<SimpleTooltipRemoteTrigger>().SetUp(() => title, () =>
                key == "experimental" ? "Choose from a selection of powerful blueprints." : key == "wildcard" ? "Choose any eligible blueprint." : reward.HasValue ?
                "Choose from a random selection of blueprints." : "Choose from a random selection of " + title.ToLowerInvariant() + " relics.");
            refresh.Add(() =>
            {
                // A card needs an operational building, experimental availability for the
                // experimental card, and at least its price in stored amber. Its icon greys out
                // whenever it cannot be bought.
                button.interactable = Operational && (key != "experimental" || ExperimentalBlueprints.Available) && GameIntegration.G.StorageService.GetAmount(GameIntegration.Good("Amber").Name) >= price();
                SetAffordableIcon(button, button.interactable);
            });
        }


        /// <summary>
        /// Sizes the panel to the rows built so far. Content height is rowY + 12, with a minimum of
        /// 220. Example: header 150 and rowY 300 give content 312, a host height of 494 and a root
        /// bottom offset of -478. It runs after a page is built, when rowY is final.
        /// </summary>
        private void ResizePage()
        {
            var content = Mathf.Max(220, rowY + 12);
            hostRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, panelHeaderHeight + content + 32); root.offsetMin = new Vector2(16, -panelHeaderHeight - content - 16);
        }
        /// <summary>
        /// A 32-pixel heading row styled with the native recipes header image when one was found,
        /// with a title that is refreshed.
        /// </summary>
        private void SectionHeading(Func<string> title)
        {
            var row = PostgameHud.NewRect("Section header", body);
            PlaceRow(row, 32);
            var image = row.gameObject.AddComponent<Image>();
            CopyStyle(sectionStyle, image);
            image.raycastTarget = false;
            var text = PostgameHud.NewRect("Title", row);
            text.anchorMin = Vector2.zero;
            text.anchorMax = Vector2.one;
            text.offsetMin = new Vector2(12, 0);
            text.offsetMax = new Vector2(-12, 0);
            var label = Text(text, title(), 20);
            label.alignment = TextAlignmentOptions.Center;
            refresh.Add(() => label.text = title());
        }
        /// <summary>
        /// A 30-pixel bar whose fill is anchored at the left and whose anchorMax.x is set to the
        /// clamped fraction on each refresh. The fill is off at zero, because a zero-width anchor
        /// with the 2-pixel inset would leave a negative width. It starts off, and the refresh that
        /// OpenPage runs right after the build sets its state.
        /// </summary>
        private void ProgressRow(Func<double> fraction, Func<string> caption, Color tint)
        {
            var row = PostgameHud.NewRect("Progress", body);
            PlaceRow(row, 30);
            var backdrop = row.gameObject.AddComponent<Image>();
            backdrop.color = new Color(.035f, .045f, .025f, .9f);
            backdrop.raycastTarget = false;
            var fillRect = PostgameHud.NewRect("Fill", row);
            fillRect.anchorMin = Vector2.zero;
            fillRect.offsetMin = new Vector2(2, 2);
            fillRect.offsetMax = new Vector2(-2, -2);
            var fill = fillRect.gameObject.AddComponent<Image>();
            // The fill uses the tint at 35% alpha, so the caption stays readable over it.
            fill.color = new Color(tint.r, tint.g, tint.b, .35f);
            fill.raycastTarget = false;
            fill.enabled = false;
            var labelRect = PostgameHud.NewRect("Progress label", row);
            labelRect.anchorMin = Vector2.zero;
            labelRect.anchorMax = Vector2.one;
            labelRect.offsetMin = labelRect.offsetMax = Vector2.zero;
            var text = Text(labelRect, caption(), 17);
            text.alignment = TextAlignmentOptions.Center;
            refresh.Add(() =>
            {
                var amount = Mathf.Clamp01((float)fraction());
                fillRect.anchorMax = new Vector2(amount, 1);
                fill.enabled = amount > 0;
                text.text = caption();
            });
        }

        /// <summary>
        /// Page 3: three trade upgrades, capped at 2 routes, 3 standing levels and 1 offer.
        /// </summary>
        private void BuildTradeCards()
        {
            AmberBalance();
            SectionHeading(() => "Trade network");
            var row = PostgameHud.NewRect("Trade upgrades", body);
            PlaceRow(row, 140);
            TradeCard(row, 0, "routes", "Trade routes", "Icon_MetaReward_MoreTradeRoutes", 2, () => OutpostActions.TradePrice("routes"), "Unlock another simultaneous trade route.");
            TradeCard(row, 1, "standing", "Standing", "Icon_UI_OrderStanding", 3, () => OutpostActions.TradePrice("standing"), "Allow every trading town to gain one additional standing level.");
            TradeCard(row, 2, "offers", "Offers", "Icon_TradeRoutesButton", 1, () => OutpostActions.TradePrice("offers"), "Add one more offer per trading town.");
        }
        /// <summary>
        /// The counter shows the price until the purchase count reaches the limit, then turns empty
        /// while the completed frame appears and the amber icon hides. Example: with limit 2, the
        /// second purchase completes the card.
        /// </summary>
        private void TradeCard(RectTransform row, int index, string key, string title, string sprite, int limit, Func<int> price, string detail)
        {
            var icon = UiIcon(sprite, "Pack of Trade Goods");
            var button = Square(row, index, 3, () => icon, () => OutpostActions.Count(key) < limit ? price().ToString() : "", () => OutpostActions.BuyTrade(key));
            AddCompletedMarker(button, () => OutpostActions.Count(key) >= limit);
            var amber = PriceBelowIcon(button);
            refresh.Add(() => amber.enabled = OutpostActions.Count(key) < limit);
            var name = PostgameHud.NewRect("Upgrade name", button.transform);
            name.anchorMin = new Vector2(-.55f, -.82f);
            name.anchorMax = new Vector2(1.55f, -.48f);
            name.offsetMin = name.offsetMax = Vector2.zero;
            Text(name, title, 16).alignment = TextAlignmentOptions.Center;
            button.gameObject.AddComponent<SimpleTooltipRemoteTrigger>().SetUp(() => title, () => detail);
            refresh.Add(() => {
                var complete = OutpostActions.Count(key) >= limit;
                button.interactable = Operational && !complete && GameIntegration.G.StorageService.GetAmount(GameIntegration.Good("Amber").Name) >= price();
                button.GetComponent<Image>().color = complete ? new Color(.5f, 1, .5f) : Color.white;
                // A completed card keeps a full-colour icon even though it is no longer clickable.
                SetAffordableIcon(button, button.interactable || complete);
            });
        }

        /// <summary>
        /// Page 4: reputation progress, three extra-reward tiles, one tile per base Citadel
        /// currency, and labels for the cycle time.
        /// </summary>
        private void BuildDepartureCards()
        {
            SectionHeading(() => "Departure rewards");
            // Rules.Completion turns reputation and target into the bar fraction, which
            // ProgressRow then clamps to 0 to 1.
            ProgressRow(() => Rules.Completion(State.Reputation, State.ReputationTarget),
                () => string.Format("Gold reputation: {0:0.##}/{1}", State.Reputation, State.ReputationTarget), Gold);
            var extras = PostgameHud.NewRect("Extra rewards", body);
            PlaceRow(extras, 90);
            SummaryIcon(extras, 0, 3, UiIcon("Icon_WorldMap_SealFragment", "Amber"), () => Progression.Fragments, "Seal fragments", "Additional seal fragments awarded when moving on.");
            SummaryIcon(extras, 1, 3, UiIcon("Icon_MetaReward_EmbarkationPoints", "Pack of Provisions"), () => Progression.Embarkation, "Reserve embarkation points", "Additional reserve embarkation points awarded when moving on.");
            SummaryIcon(extras, 2, 3, UiIcon("Icon_UI_Experience", "Amber"), () => Progression.ExtraXp, "Citadel experience", "Additional Citadel XP awarded when moving on.");
            SectionHeading(() => "Citadel resources");
            var resources = PostgameHud.NewRect("Resource rewards", body);
            PlaceRow(resources, 80);
            // The currency entries are copied to an array when the page is built. Each one gets a
            // column, with count equal to the number of entries.
            var currencies = State.BaseCurrencies.ToArray();
            for (var index = 0; index < currencies.Length; index++)
            {
                var pair = currencies[index];
                var meta = GameIntegration.Models.GetMetaCurrency(pair.Key);
                // The bonus is the base value times the configured percentage, floored, and then
                // passed through Progression.Reward. Example: base 40 at 25% gives floor(10.0) =
                // 10.
                SummaryIcon(resources, index, currencies.Length, meta.Icon,
                    () => Progression.Reward((int)Math.Floor(pair.Value * Plugin.Setting<float>("Rewards", "Additional Citadel rewards percentage") / 100f)),
                    meta.DisplayName, "Additional resources awarded when moving on.");
            }
            Label(() => string.Format("Cycle time: +{0:0} years", Progression.ExtraYears), 18);
            Label(() => Progression.CycleProgress, 17);
            Label(() => Progression.CycleRate, 15, height: 42);
            // This fixed note explains the cycle-time line above it: the displayed years may be
            // fractional, but only whole years are charged.
            Label(() => "Only whole years are charged when leaving.", 15, height: 26);
        }

        /// <summary>
        /// A tile that only displays a value, showing "+amount". The tooltip adds the current
        /// reward to the description.
        /// </summary>
        private void SummaryIcon(RectTransform row, int index, int count, Sprite icon, Func<int> amount, string title, string description)
        {
            var button = Square(row, index, count, () => icon, () => "+" + amount(), () => { });
            button.gameObject.AddComponent<SimpleTooltipRemoteTrigger>().SetUp(
                () => title,
                () => description + "\nCurrent reward: " + amount());
        }

        /// <summary>
        /// Borrows the ButtonSound of the native upgrade panel's button, caches it in a static, and
        /// calls its PlayClickSound method by reflection. When no panel is loaded it plays nothing,
        /// and the next call tries the lookup again.
        /// </summary>
        internal static void PlayUpgradeButtonSound()
        {
            if (upgradeSound == null)
            {
                var panel = Resources.FindObjectsOfTypeAll<BuildingUpgradesPanel>().FirstOrDefault();
                var button = panel == null ? null : AccessTools.Field(typeof(BuildingUpgradesPanel), "upgradeButton").GetValue(panel) as Button;
                if (button != null) upgradeSound = button.GetComponent<Eremite.Sound.ButtonSound>();
            }
            if (upgradeSound != null) AccessTools.Method(upgradeSound.GetType(), "PlayClickSound").Invoke(upgradeSound, null);
        }

        /// <summary>
        /// Native perk slot whose size serves as the reference for scaling the selection frame.
        /// </summary>
        private UpgradePerkSlot selectionTemplate;
        /// <summary>
        /// Image of that slot's private pick highlight, used as the sprite and colour for the
        /// selection frame.
        /// </summary>
        private Image selectionStyle;
        private static Eremite.Sound.ButtonSound upgradeSound;

        /// <summary>
        /// Adds a frame that shows while selected() is true. Its overhang is the native highlight's
        /// extra size over the native slot, per side, scaled to the 60-pixel tile. Example: a slot
        /// 80 wide and a highlight 96 wide give 8 per side, times 60/80, which is 6 pixels. A zero
        /// slot width leaves the scale at 1. No frame is added when either native source is
        /// missing.
        /// </summary>
        private void AddSelectionMarker(Button button, Func<bool> selected)
        {
            if (selectionTemplate == null || selectionStyle == null)
            {
                selectionTemplate = Resources.FindObjectsOfTypeAll<UpgradePerkSlot>().FirstOrDefault();
                var pickHighlight = selectionTemplate == null
                    ? null
                    : AccessTools.Field(typeof(UpgradePerkSlot), "pickHighlight").GetValue(selectionTemplate) as UIHighlight;
                selectionStyle = pickHighlight == null
                    ? null
                    : AccessTools.Field(typeof(UIHighlight), "image").GetValue(pickHighlight) as Image;
            }
            if (selectionTemplate == null || selectionStyle == null) return;

            var marker = PostgameHud.NewRect("Selected upgrade frame", button.transform);
            marker.anchorMin = Vector2.zero;
            marker.anchorMax = Vector2.one;
            var buttonRect = (RectTransform)selectionTemplate.transform;
            var inverseScale = buttonRect.rect.width > 0 ? 60 / buttonRect.rect.width : 1;
            var widerBy = Mathf.Max(0, (selectionStyle.rectTransform.rect.width - buttonRect.rect.width) * .5f * inverseScale);
            var tallerBy = Mathf.Max(0, (selectionStyle.rectTransform.rect.height - buttonRect.rect.height) * .5f * inverseScale);
            marker.offsetMin = new Vector2(-widerBy, -tallerBy);
            marker.offsetMax = new Vector2(widerBy, tallerBy);
            var image = marker.gameObject.AddComponent<Image>();
            CopyStyle(selectionStyle, image);
            // The highlight colour is copied with alpha forced to 1, so the frame is always fully
            // opaque.
            image.color = new Color(selectionStyle.color.r, selectionStyle.color.g, selectionStyle.color.b, 1);
            image.raycastTarget = false;
            marker.gameObject.SetActive(selected());
            refresh.Add(() => marker.gameObject.SetActive(selected()));
        }

        /// <summary>
        /// Adds the native completed-upgrade frame, 70 wide and 70 × 60 / 52 (about 80.8) tall,
        /// shifted 7 pixels down. It shows while completed() is true.
        /// </summary>
        private void AddCompletedMarker(Button button, Func<bool> completed)
        {
            var marker = PostgameHud.NewRect("Completed upgrade frame", button.transform);
            marker.anchorMin = marker.anchorMax = new Vector2(.5f, .5f);
            marker.pivot = new Vector2(.5f, .5f);
            marker.sizeDelta = new Vector2(70, 70 * 60f / 52f);
            marker.anchoredPosition = new Vector2(0, -7);
            var image = marker.gameObject.AddComponent<Image>();
            image.sprite = UiIcon("Upgrade Frame Completed", "Amber");
            image.preserveAspect = true;
            image.raycastTarget = false;
            marker.gameObject.SetActive(completed());
            refresh.Add(() => marker.gameObject.SetActive(completed()));
        }

        /// <summary>
        /// Set in Awake and cleared in OnDestroy only when it still points at this component.
        /// </summary>
        internal static OutpostWindow Instance;
        /// <summary>
        /// Layout components on the host that Show turned off. Restore turns them back on.
        /// </summary>
        private readonly List<Behaviour> layoutDrivers = new List<Behaviour>();
        private RectTransform root, body, nav, hostRect;
        /// <summary>
        /// Native objects hidden by Hide, each paired with its activeSelf state from before.
        /// </summary>
        private readonly List<KeyValuePair<GameObject, bool>> hidden = new List<KeyValuePair<GameObject, bool>>();
        /// <summary>
        /// Host rect geometry recorded by Show and put back by Restore.
        /// </summary>
        private Vector2 oldHostSize, oldAnchorMin, oldAnchorMax, oldPivot, oldPosition;
        /// <summary>
        /// Repaint closures for the current page. OpenPage and Restore clear the list before the
        /// controls they refer to are destroyed.
        /// </summary>
        private readonly List<Action> refresh = new List<Action>();
        private readonly List<Button> tabs = new List<Button>();
        /// <summary>
        /// rowY is the running top offset inside body used by PlaceRow. panelHeaderHeight is the
        /// native header height, at least 150.
        /// </summary>
        private float rowY, panelHeaderHeight;
        /// <summary>
        /// Options revision the current page was built with. Update rebuilds the page when
        /// Plugin.OptionsRevision moves past it.
        /// </summary>
        private int optionsRevision = -1;
        private Image sectionStyle;
        private InstitutionPanel panel;
        private Institution building;
        private Image buttonStyle, backgroundStyle, squareStyle, choiceStyle;
        /// <summary>
        /// Panel the style images were last taken from. Styles are taken again only for a different
        /// panel, or when a key style has gone missing.
        /// </summary>
        private InstitutionPanel styledPanel;
        private Image tabStyle;
        private ShieldStage selectedStage;
        private bool hasSelectedStage;
        private bool expeditionUnlocked;
        private TMP_Text fontStyle;
        private float nextRefresh;
        /// <summary>
        /// Current page index. It is not reset by Restore, so reopening the panel returns to the
        /// last page.
        /// </summary>
        private int page;
        private bool prestigeExpeditionSelected;
        private static readonly Color Gold = new Color(1, .81f, .43f);

        private PostgameState State => GameIntegration.State;
        /// <summary>
        /// Gate for every purchase and delivery: an outpost exists, the building is set and
        /// finished, and it is not sleeping.
        /// </summary>
        private bool Operational => GameIntegration.HasOutpost && building != null && building.IsFinished() && !building.state.isSleeping;

        private void Awake() { Instance = this; }
        /// <summary>
        /// Undoes Show: re-activates hidden objects to their recorded state, re-enables layout
        /// components, restores host geometry, and destroys nav and root. With nothing shown, the
        /// lists are empty and the null checks skip the rest, so Show can call it first every time.
        /// </summary>
        internal void Restore()
        {
            foreach (var item in hidden) if (item.Key != null) item.Key.SetActive(item.Value);
            hidden.Clear(); refresh.Clear(); tabs.Clear();
            foreach (var driver in layoutDrivers)
                if (driver != null) driver.enabled = true;
            layoutDrivers.Clear();
            if (hostRect != null)
            {
                hostRect.anchorMin = oldAnchorMin;
                hostRect.anchorMax = oldAnchorMax;
                hostRect.pivot = oldPivot;
                hostRect.sizeDelta = oldHostSize;
                hostRect.anchoredPosition = oldPosition;
            }
            // Each rect is deactivated before Destroy, because Destroy takes effect only at the
            // end of the frame and the interface should disappear at once.
            if (nav != null) { nav.gameObject.SetActive(false); Destroy(nav.gameObject); } nav = null;
            if (root != null) { root.gameObject.SetActive(false); Destroy(root.gameObject); } root = null; body = null; building = null; hostRect = null;
        }
        /// <summary>
        /// Entry point for a selected institution. It records the panel and building, then either
        /// only hides native sub-panels for an unfinished building or builds the full interface.
        /// </summary>
        internal void Show(InstitutionPanel native, Institution selected)
        {
            Restore();
            panel = native;
            building = selected;
            // For an unfinished building only four native sub-panels are hidden, and no root is
            // built. While root is null, Update calls Show again once the building finishes and is
            // still the one shown.
            if (!selected.IsFinished())
            {
                var content = (GameObject)AccessTools.Field(typeof(PreviewPanel), "content").GetValue(native);
                foreach (var name in new[] { "RecipesPanel", "ActiveEffectsPanel", "IngredientsStoragePanel", "TabsPanel" })
                    Hide(content.transform.Find(name));
                return;
            }
            var host = (GameObject)AccessTools.Field(typeof(PreviewPanel), "content").GetValue(native);
            // Style images are taken from this panel once, and again only for a new panel or when
            // the font, button or tab style is missing.
            if (styledPanel != native || fontStyle == null || buttonStyle == null || tabStyle == null)
            {
                fontStyle = native.GetComponentsInChildren<TMP_Text>(true).FirstOrDefault(t => t.font != null);
                // The first button image that is nine-sliced or has a bordered sprite. The native
                // upgrade button's graphic replaces it when that panel is loaded.
                buttonStyle = native.GetComponentsInChildren<Button>(true).Select(b => b.targetGraphic as Image)
                    .FirstOrDefault(i => i != null && i.sprite != null && (i.type == Image.Type.Sliced || i.sprite.border.sqrMagnitude > 0));
                var upgradesPanel = Resources.FindObjectsOfTypeAll<BuildingUpgradesPanel>().FirstOrDefault();
                var upgradeButton = upgradesPanel == null ? null : AccessTools.Field(typeof(BuildingUpgradesPanel), "upgradeButton").GetValue(upgradesPanel) as Button;
                if (upgradeButton != null) buttonStyle = upgradeButton.targetGraphic as Image;
                var storage = (Component)AccessTools.Field(typeof(InstitutionPanel), "storagePanel").GetValue(native);
                backgroundStyle = storage.GetComponentsInChildren<Image>(true)
                    .FirstOrDefault(i => i.sprite != null && i.type == Image.Type.Sliced);
                var goodsSlot = native.GetComponentsInChildren<GoodsSetSlot>(true).FirstOrDefault();
                // Private frames of a goods slot: the locked frame styles the tiles and the active
                // frame is kept as the choice style.
                squareStyle = goodsSlot == null ? null : (Image)AccessTools.Field(typeof(GoodsSetSlot), "lockedFrame").GetValue(goodsSlot);
                choiceStyle = goodsSlot == null ? null : (Image)AccessTools.Field(typeof(GoodsSetSlot), "activeFrame").GetValue(goodsSlot);
                var tabsPanel = (Component)AccessTools.Field(typeof(InstitutionPanel), "tabsPanel").GetValue(native);
                tabStyle = tabsPanel.GetComponentsInChildren<Image>(true)
                    .FirstOrDefault(i => i.sprite != null && (i.type == Image.Type.Sliced || i.sprite.border.sqrMagnitude > 0));
                styledPanel = native;
            }
            hostRect = (RectTransform)host.transform;
            oldHostSize = hostRect.sizeDelta;
            oldAnchorMin = hostRect.anchorMin;
            oldAnchorMax = hostRect.anchorMax;
            oldPivot = hostRect.pivot;
            oldPosition = hostRect.anchoredPosition;
            var nativeHeader = host.transform.Find("MainPanel") as RectTransform;
            // The native header is a precondition. Without it the method throws before changing
            // any host geometry.
            if (nativeHeader == null) throw new InvalidOperationException("Native building header missing.");
            // Hides every host child except the header and decorative ones whose names start with
            // BG_ or contain background, border or frame.
            foreach (Transform child in host.transform)
            {
                if (child != nativeHeader && !child.name.StartsWith("BG_") &&
                    !child.name.ToLowerInvariant().Contains("background") && !child.name.ToLowerInvariant().Contains("border") &&
                    !child.name.ToLowerInvariant().Contains("frame")) Hide(child);
            }
            // Layout groups, size fitters and any component whose type name contains Resizer are
            // turned off so the manual sizes set below are not overridden. Each one is recorded so
            // Restore can turn it back on.
            foreach (var behaviour in host.GetComponents<Behaviour>())
            {
                if (behaviour.enabled && (behaviour is LayoutGroup ||
                    behaviour is ContentSizeFitter || behaviour.GetType().Name.Contains("Resizer")))
                {
                    behaviour.enabled = false;
                    layoutDrivers.Add(behaviour);
                }
            }
            var nativeHeight = Math.Max(150f, nativeHeader.rect.height);
            panelHeaderHeight = nativeHeight;
            sectionStyle = host.transform.Find("RecipesPanel/Header")?.GetComponentInChildren<Image>(true);
            // The host is pinned to the top edge, with y anchors and pivot at 1 and x values kept,
            // so its height grows downward. The starting height is the header plus 440.
            hostRect.anchorMin = new Vector2(oldAnchorMin.x, 1);
            hostRect.anchorMax = new Vector2(oldAnchorMax.x, 1);
            hostRect.pivot = new Vector2(oldPivot.x, 1);
            hostRect.anchoredPosition = new Vector2(oldPosition.x, 0);
            hostRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, nativeHeight + 440);
            Plugin.Instance.Log("Outpost panel opened with fixed content height " + hostRect.rect.height);
            root = PostgameHud.NewRect("Citadel Outpost pages", host.transform);
            root.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
            root.anchorMin = new Vector2(0, 1);
            root.anchorMax = Vector2.one;
            root.pivot = new Vector2(.5f, 1);
            // Root spans from 8 to 428 pixels below the header, with 16-pixel side margins.
            // ResizePage later moves its bottom edge.
            root.offsetMin = new Vector2(16, -nativeHeight - 428);
            root.offsetMax = new Vector2(-16, -nativeHeight - 8);
            body = PostgameHud.NewRect("Page content", root);
            body.anchorMin = Vector2.zero; body.anchorMax = Vector2.one;
            body.offsetMin = new Vector2(10, 8); body.offsetMax = new Vector2(-10, -8);
            // A pivot at y 0 on the top anchor puts the 55-pixel tab strip just above the host's
            // top edge, inset 12 pixels on each side.
            nav = PostgameHud.NewRect("Outpost icon tabs", host.transform);
            nav.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
            nav.anchorMin = new Vector2(0, 1); nav.anchorMax = Vector2.one; nav.pivot = new Vector2(.5f, 0);
            nav.sizeDelta = new Vector2(-24, 55); nav.anchoredPosition = new Vector2(0, 0);
            var labels = new[] { "Hostility", "Expeditions", "Rewards", "Trade", "Departure" };
            var icons = new[] { "Wood", "Simple Tools", "Amber", "Pack of Trade Goods", "Planks" };
            for (var index = 0; index < labels.Length; index++)
            {
                var i = index;
                // A click on the current tab is ignored. Any other tab plays the tab sound and
                // opens its page.
                var button = MakeButton(nav, "", () => { if (page != i) { OutpostActions.PlayTabSound(); OpenPage(i); } });
                tabs.Add(button);
                var rect = (RectTransform)button.transform;
                // Each tab takes a fifth of the width. Example: index 2 spans 0.4 to 0.6, with 2
                // pixels trimmed from each side.
                rect.anchorMin = new Vector2(index / (float)labels.Length, 0);
                rect.anchorMax = new Vector2((index + 1) / (float)labels.Length, 1);
                rect.offsetMin = new Vector2(2, 0);
                rect.offsetMax = new Vector2(-2, 0);
                if (tabStyle != null) CopyStyle(tabStyle, button.GetComponent<Image>());
                var iconRect = PostgameHud.NewRect(labels[index], rect);
                iconRect.anchorMax = iconRect.anchorMin = new Vector2(.5f, .5f);
                iconRect.sizeDelta = index == 0 ? new Vector2(36, 36) : new Vector2(27, 27);
                var image = iconRect.gameObject.AddComponent<Image>();
                // Tabs 0, 1 and 4 use named UI sprites, with the first tab's sprite cropped. Tabs
                // 2 and 3 use good icons.
                image.sprite = index == 0 ? HostilityTabIcon() : index == 1 ? UiIcon("Icon_Spec_Forest_64x64", "Wood") : index == 4 ? UiIcon("FRAME_Swap", "Planks") : GameIntegration.Good(icons[index]).icon;
                image.preserveAspect = true;
                image.raycastTarget = false;
                var title = labels[index];
                button.gameObject.AddComponent<SimpleTooltipRemoteTrigger>().SetUp(() => title);
            }
            // Opens the last page viewed, or page 0 on first use.
            OpenPage(page);
        }
        /// <summary>
        /// Records the object's current activeSelf before deactivating it, so Restore can return it
        /// to that state. Null components are ignored.
        /// </summary>
        private void Hide(Component component)
        {
            if (component == null) return;
            hidden.Add(new KeyValuePair<GameObject, bool>(component.gameObject, component.gameObject.activeSelf));
            component.gameObject.SetActive(false);
        }
        private void Update()
        {
            // With no interface built, it waits until the remembered building is finished and
            // shown again, then builds it.
            if (root == null)
            {
                if (building != null && panel != null && GameIntegration.Active &&
                    InstitutionPanel.currentBuilding == building && building.IsFinished()) Show(panel, building);
                return;
            }
            // Eases the current tab's top edge toward 8 pixels and the others toward 0, moving 1 −
            // e^(−18·dt) of the remaining distance each frame. At 60 fps that is about 26% per
            // frame. Unscaled time keeps it moving while the game is paused.
            for (var index = 0; index < tabs.Count; index++)
            {
                var r = (RectTransform)tabs[index].transform;
                var top = r.offsetMax;
                top.y = Mathf.Lerp(top.y, index == page ? 8 : 0, 1 - Mathf.Exp(-18 * Time.unscaledDeltaTime));
                r.offsetMax = top;
                var bottom = r.offsetMin;
                bottom.y = 0;
                r.offsetMin = bottom;
            }
            // The interface shows only while the game integration is active and the native panel
            // is on this building.
            var visible = GameIntegration.Active && InstitutionPanel.currentBuilding == building;
            root.gameObject.SetActive(visible);
            if (nav != null) nav.gameObject.SetActive(visible);
            // Refresh work is throttled by nextRefresh to once every 0.2 seconds.
            if (!visible || !root.gameObject.activeInHierarchy || Time.unscaledTime < nextRefresh) return;
            // Native objects that something else re-activated are hidden again.
            foreach (var hiddenObject in hidden) if (hiddenObject.Key != null && hiddenObject.Key.activeSelf) hiddenObject.Key.SetActive(false);
            // A change in the unlock state while page 1 is open rebuilds it, because the locked
            // and unlocked layouts differ.
            if (page == 1 && expeditionUnlocked != State.ExpeditionsUnlocked) { OpenPage(1); return; }
            // An options change rebuilds the current page, because costs and durations are read
            // when the page is built.
            if (optionsRevision != Plugin.OptionsRevision) { optionsRevision = Plugin.OptionsRevision; OpenPage(page); return; }
            nextRefresh = Time.unscaledTime + .2f;
            foreach (var update in refresh) update();
        }
        /// <summary>
        /// Rebuilds the body for one page. It clears the rows, the repaint list and the shared
        /// message, calls the page builder, and adds the message label at the bottom.
        /// </summary>
        private void OpenPage(int index)
        {
            optionsRevision = Plugin.OptionsRevision;
            // rowY restarts at the top of body, and the old closures are dropped along with the
            // rows they refer to.
            page = index; rowY = 0; refresh.Clear(); GameIntegration.Message = "";
            // Rows are deactivated before Destroy, because Destroy is deferred to the end of the
            // frame.
            foreach (Transform child in body) { child.gameObject.SetActive(false); Destroy(child.gameObject); }
            for (var tabIndex = 0; tabIndex < tabs.Count; tabIndex++)
                tabs[tabIndex].GetComponent<Image>().color = tabIndex == page ? Color.white : new Color(.7f, .7f, .7f);
            switch (page)
            {
                case 0: BuildForest(); break;
                case 1: BuildExpeditions(); break;
                case 2: BuildRewardShop(); break;
                case 3: BuildTradeCards(); break;
                case 4: BuildDepartureCards(); break;
            }
            // Every page ends with the shared message label, where failures from MakeButton and
            // the actions appear.
            Label(() => GameIntegration.Message ?? "", 16, Gold, 36);
            // One refresh pass runs right away so controls show current values. The panel is then
            // sized from the final rowY.
            foreach (var update in refresh) update(); ResizePage();
        }
        /// <summary>
        /// Action button for a rite: it reads Completed once the rite is recorded, and is enabled
        /// only when the building is operational, the rite is unfinished and eligible() holds.
        /// </summary>
        private void Stage(ShieldStage stage, Func<string> text, Func<bool> eligible, Action action)
        {
            Action(() => State.Stages.Contains(stage) ? "Completed" : text(), () => Operational && !State.Stages.Contains(stage) && eligible(), action);
        }
        /// <summary>
        /// Action button whose label shows the current price. The wildcard key uses the wildcard
        /// pricing flag.
        /// </summary>
        private void Shop(string key, int price, string name, RewardKind? reward, EffectRarity rarity = default(EffectRarity))
        {
            Action(() => string.Format("{0} choice — {1} amber", name, OutpostActions.Price(key, price, key == "wildcard")), () => Operational, () => OutpostActions.BuyChoice(key, price, reward, rarity));
        }
        /// <summary>
        /// Places a full-width row of the given height at the current rowY from the top of body,
        /// then moves rowY down by the height plus a 7-pixel gap. Example: rowY 0 and height 32
        /// fill 0 to 32, and the next row starts at 39.
        /// </summary>
        private void PlaceRow(RectTransform rect, float height)
        {
            rect.anchorMin = new Vector2(0, 1); rect.anchorMax = Vector2.one; rect.pivot = new Vector2(.5f, 1);
            rect.offsetMin = new Vector2(0, -rowY - height); rect.offsetMax = new Vector2(0, -rowY); rowY += height + 7;
        }
        /// <summary>
        /// A text row of the given height whose text is taken from value() again on each refresh.
        /// The colour defaults to white.
        /// </summary>
        private void Label(Func<string> value, int size = 20, Color? color = null, float height = 30)
        {
            var rect = PostgameHud.NewRect("Label", body);
            PlaceRow(rect, height);
            var text = Text(rect, value(), size); text.color = color ?? Color.white;
            refresh.Add(() => text.text = value());
        }
        /// <summary>
        /// A 48-pixel button spanning the middle 66% of the row. It uses colour-tint transitions
        /// with no fade and a grey disabled state. Its label and enabled state are re-evaluated on
        /// each refresh.
        /// </summary>
        private void Action(Func<string> label, Func<bool> enabled, Action action)
        {
            var button = MakeButton(body, label(), action);
            var rect = (RectTransform)button.transform; PlaceRow(rect, 48);
            rect.anchorMin = new Vector2(.17f, 1); rect.anchorMax = new Vector2(.83f, 1);
            button.GetComponent<Image>().color = Color.white;
            var colors = button.colors; colors.normalColor = Color.white; colors.highlightedColor = new Color(1, .85f, .55f);
            colors.pressedColor = new Color(.63f, .48f, .3f); colors.selectedColor = Color.white; colors.disabledColor = new Color(.4f, .4f, .4f); colors.fadeDuration = 0; button.colors = colors;
            button.transition = Selectable.Transition.ColorTint;
            button.interactable = enabled(); button.gameObject.AddComponent<OutpostPressFeedback>();
            var text = button.GetComponentInChildren<TMP_Text>();
            refresh.Add(() => { text.text = label(); button.interactable = enabled(); });
        }

        /// <summary>
        /// Creates a styled button with a centred label. The click handler catches any exception,
        /// logs it and sets the shared message, so a failing action shows a notice instead of the
        /// exception escaping the Unity event.
        /// </summary>
        private Button MakeButton(Transform parent, string label, Action action)
        {
            var buttonRect = PostgameHud.NewRect("Action", parent);
            var image = buttonRect.gameObject.AddComponent<Image>();
            CopyStyle(buttonStyle, image);
            var button = buttonRect.gameObject.AddComponent<Button>();
            button.targetGraphic = image;
            var text = PostgameHud.NewRect("Label", buttonRect);
            text.anchorMin = Vector2.zero; text.anchorMax = Vector2.one;
            text.offsetMin = new Vector2(5, 2); text.offsetMax = new Vector2(-5, -2);
            Text(text, label, 18).alignment = TextAlignmentOptions.Center;
            button.onClick.AddListener(() => { try { action(); } catch (Exception e) { Plugin.Instance.Error(e); GameIntegration.Message = "Action failed; check the log."; } });
            return button;
        }
        /// <summary>
        /// Adds a TextMeshPro label with fixed size, left-middle alignment and no raycast. It uses
        /// the font and material taken from the native panel when one was found.
        /// </summary>
        private TMP_Text Text(RectTransform rect, string label, int size)
        {
            var text = rect.gameObject.AddComponent<TextMeshProUGUI>();
            if (fontStyle != null)
            {
                text.font = fontStyle.font;
                text.fontSharedMaterial = fontStyle.fontSharedMaterial;
            }
            text.text = label; text.fontSize = size; text.enableAutoSizing = false; text.raycastTarget = false;
            text.alignment = TextAlignmentOptions.MidlineLeft;
            return text;
        }
        /// <summary>
        /// Copies sprite, image type, colour and pixels-per-unit multiplier. A null source leaves
        /// the sprite alone and sets a dark, nearly opaque green instead.
        /// </summary>
        private static void CopyStyle(Image source, Image target)
        {
            if (source != null)
            {
                target.sprite = source.sprite;
                target.type = source.type;
                target.color = source.color;
                target.pixelsPerUnitMultiplier = source.pixelsPerUnitMultiplier;
            }
            else target.color = new Color(.08f, .12f, .08f, .98f);
        }
        /// <summary>
        /// Destroys the cropped tab sprite this class created, restores the native panel, and
        /// clears Instance only when it still refers to this component.
        /// </summary>
        private void OnDestroy() { if (hostilityTabIcon != null) Destroy(hostilityTabIcon); Restore(); if (Instance == this) Instance = null; }
    }
}
