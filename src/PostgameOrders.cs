/*
 * Adds postgame city orders to the game's native order system. Register builds one order model and
 * three reward effects for each CityOrder value; CityOrderLogic supplies objective text and
 * amounts, and CityOrderReward pays goods or a choice, with amber as the fallback. While the mode
 * is active, PostgameOrdersUi attaches to the orders popup on its first SetUpSlots and adds a
 * switch button; when the switch is on, it fills the native slots with PostgameOrders.Views. The
 * Harmony patches feed those same states into the HUD list, the unseen-order light, tracking saves
 * and the pick popup. Other patches gate the outpost unlock and retitle the victory screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Eremite;
using Eremite.Buildings;
using Eremite.Model;
using Eremite.Model.Effects;
using Eremite.Model.Orders;
using Eremite.Services;
using Eremite.View;
using Eremite.View.HUD;
using Eremite.View.HUD.Orders;
using Eremite.View.HUD.Result;
using ATS_API.Localization;
using ATS_API.Effects;
using ATS_API.Orders;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Obmevik.ExpandedPostgame {
internal static class PostgameOrdersModels {
	/// <summary>
	/// Filled only by Register, one entry per CityOrder value, so a non-empty dictionary also marks
	/// registration as done.
	/// </summary>
	internal static readonly Dictionary<CityOrder, OrderModel> Models = new();
    /// <summary>
    /// Keyed by the enum's integer value; each list holds three effect names in part order 0, 1, 2.
    /// </summary>
    internal static readonly Dictionary<int, List<string>> Rewards = new();
    /// <summary>
    /// The value is the default text for the key under this mod's id and the "Orders" group.
    /// </summary>
    internal static LocaText Text(string key, string value) => LocalizationManager.ToLocaText(GameIntegration.Id, "Orders", key, value);
    /// <summary>
    /// A null name gives false, because null compared with true is false.
    /// </summary>
    internal static bool Owns(string model) => model?.StartsWith("obmevik.expandedpostgame_CityOrder_") == true;
    internal static void Register() {
        // Stops repeated calls from creating duplicate effects and order models.
        if (Models.Count > 0) return;
        foreach (CityOrder kind in Enum.GetValues(typeof(CityOrder))) {
            var rewards = new List<string>();
            // Each kind gets exactly three parts, so CityOrderRewards.For(kind) must supply at
            // least three specs, indexed by part.
            for (int part = 0; part < 3; part++) {
                // The effect name embeds the kind and the part, for example
                // "CityOrderRewardV2_Packs_1".
                CityOrderReward reward = EffectManager.CreateEffect<CityOrderReward>(GameIntegration.Id, "CityOrderRewardV2_" + kind + "_" + part).EffectModel;
                reward.Kind = kind;
                reward.Part = part;
                // Copies the label of the first goods effect that has one; First throws if the
                // game defines none.
                reward.label = GameIntegration.Models.effects.OfType<GoodsEffectModel>().First(e => e.label != null).label!;
                // displayName and description are written through reflection on EffectModel, and
                // each carries its own localization key built from the kind and part.
                AccessTools.Field(typeof(EffectModel), "displayName").SetValue(reward, reward.RewardName);
                AccessTools.Field(typeof(EffectModel), "description").SetValue(reward, Text("RewardDescV2" + kind + "_" + part, reward.RewardDescription));
                reward.formatDescription = false;
                rewards.Add(reward.Name);
            }
            Rewards[(int)kind] = rewards;
            OrderModel model = OrdersManager.New(GameIntegration.Id, "CityOrder_" + kind).Model;
            model.displayName = Text(kind.ToString(), CityOrdersData.Name(kind));
            model.hasCustomDeliverText = true;
            // Packs reads "Deliver" on its button; every other kind reads "Complete".
            model.customDeliverText = Text("Complete" + kind, kind == CityOrder.Packs ? "Deliver" : "Complete");
            model.isActive = false;
            model.tiers = Array.Empty<OrderTierModel>();
            model.excludeOnBiomes = Array.Empty<Eremite.WorldMap.BiomeModel>();
            // A single Hard logics set. Packs gets two objectives, component 0 for luxury packs
            // and component 1 for trade packs; every other kind gets one.
            model.logicsSets = new[] { new OrderLogicsSet { difficulty = OrderDifficulty.Hard, logics = kind == CityOrder.Packs ? new OrderLogic[] { new CityOrderLogic { Kind = kind }, new CityOrderLogic { Kind = kind, Component = 1 } } : new OrderLogic[] { new CityOrderLogic { Kind = kind } } } };
            // Reuses an existing quest reputation effect whose amount equals
            // CityOrderRewards.Reputation; First throws if no such effect exists.
            model.reputationReward = GameIntegration.Models.effects.OfType<ReputationEffectModel>().First(e => e.amount == CityOrderRewards.Reputation && e.source == ReputationChangeSource.Quest);
            Models[kind] = model;
        }
        OrdersManager.Tick(); EffectManager.Tick();
    }
}
/// <summary>
/// Progress is written into ObjectiveState from outside: InitState does nothing and IsCompleted
/// only reads state.completed, so this class just formats text and icons.
/// </summary>
[Serializable] public sealed class CityOrderLogic : OrderLogic {
    public CityOrder Kind; public int Component;
    /// <summary>
    /// Packs component 0 targets 50 and component 1 targets 100; every other kind takes its target
    /// from CityOrdersData.
    /// </summary>
    private double Target => Kind == CityOrder.Packs ? Component == 0 ? 50 : 100 : CityOrdersData.Target(Kind);
    private string Unit => Kind is CityOrder.Calm or CityOrder.Housing ? "%" : Kind == CityOrder.Rites ? " rites" : "";
    public override OrderLogicType Type => OrderLogicType.Count;
    public override bool Timed => CityOrdersData.Duration(Kind) > 0;
    public override UnityEngine.Sprite Icon => CityOrderIcons.For(Kind, Component); public override UnityEngine.Sprite? TypeIcon => null;
    public override string DisplayName => CityOrdersData.Name(Kind);
    public override string Description => Kind == CityOrder.Packs ? Component == 0 ? "Deliver 50 packs of luxury goods." : "Deliver 100 packs of trade goods." : CityOrdersData.Description(Kind);
    /// <summary>
    /// Without a state, a timed kind shows its duration in seconds, the standing kinds show "Level"
    /// plus the target, and the rest show target plus unit; a Rites target of 3 would read "3
    /// rites".
    /// </summary>
    public override string GetAmountText() => Timed ? CityOrdersData.Duration(Kind) + "s" : Kind is CityOrder.Standing4 or CityOrder.Standing6 ? "Level " + Target : Target + Unit;
    /// <summary>
    /// The "0" format rounds: a timed order at complyTime 12.4 of 60 shows "12/60s", and Packs
    /// component 0 at 20 shows "20/50". Hostility shows its amount against "&lt;100", Mysteries
    /// shows the amount left, and a completed state always reads "Done".
    /// </summary>
    public override string GetAmountText(ObjectiveState state) => !state.completed ? Timed ? String.Format("{0:0}/{1:0}s", state.complyTime, CityOrdersData.Duration(Kind)) : Kind == CityOrder.Hostility ? $"{state.floatAmount:0}/<100" : Kind == CityOrder.Mysteries ? $"{state.floatAmount:0} left" : $"{state.floatAmount:0}/{Target:0}{Unit}" : "Done";
    public override void InitState(ObjectiveState state) {}
    public override bool IsCompleted(ObjectiveState state) => state.completed;
    /// <summary>
    /// These objectives are never offered through the native picking flow.
    /// </summary>
    public override bool CanBePicked() => false;
    public override string GetObjectiveText(ObjectiveState state) => Description + "\nProgress: " + GetAmountText(state);
}
/// <summary>
/// One of the three reward parts for a kind; Spec is looked up again on every access, so changes to
/// CityOrderRewards show up immediately.
/// </summary>
public sealed class CityOrderReward : EffectModel {
    public CityOrder Kind; public int Part;
    private CityOrderRewardSpec Spec => CityOrderRewards.For(Kind)[Part];
    public override bool IsPerk => false; public override bool IsPositive => true;
    /// <summary>
    /// Amber paid when a choice cannot be granted: 75 for the kind whose integer value is 0, 150
    /// for tier 1 kinds, and 300 otherwise.
    /// </summary>
    private int Fallback => (int)Kind == 0 ? 75 : CityOrdersData.Tier(Kind) == 1 ? 150 : 300;
    internal Eremite.Model.LocaText RewardName => Spec.Choice is { } ? PostgameOrdersModels.Text("RewardNameV2" + Kind + "_" + Part, Title) : GameIntegration.Good(Spec.Good).displayName;
    /// <summary>
    /// Any choice other than blueprint or epic falls into the legendary case; a plain goods reward
    /// uses its good name.
    /// </summary>
    internal string Title => Spec.Choice switch { RewardKind.BlueprintChoice => "Normal blueprint choice", RewardKind.EpicCornerstoneChoice => "Epic relic choice", { } => "Legendary relic choice", _ => Spec.Good };
    /// <summary>
    /// A goods spec of 20 would read "Receive 20 " followed by the good name in lower case.
    /// </summary>
    internal string RewardDescription => Spec.Choice is { } ? "Choose one from a random selection. If none remain, receive " + Fallback + " amber instead." : $"Receive {Spec.Amount} {Title.ToLowerInvariant()}.";
    public override string GetAmountText() => Spec.Amount.ToString();
    protected override UnityEngine.Sprite GetDefaultIcon() => Spec.Choice is { } ? CityOrderIcons.Sprite(Spec.Choice == RewardKind.BlueprintChoice ? "Monitor_Icon_Blueprint" : "Icon_MetaReward_CornerstoneReroll") : GameIntegration.Good(Spec.Good).icon;
    protected override UnityEngine.Color GetTypeColor() => Spec.Choice == RewardKind.EpicCornerstoneChoice ? new UnityEngine.Color(.75f, .4f, 1f) : Spec.Choice == RewardKind.LegendaryCornerstoneChoice ? UnityEngine.Color.yellow : Spec.Choice == RewardKind.BlueprintChoice ? new UnityEngine.Color(.35f, .7f, 1f) : SO.Settings.RewardColorRawGood;
    public override bool HasImpactOn(BuildingModel building) => false;
    protected override void OnApply(EffectContextType contextType, string contextModel, int contextId) {
        // A goods reward is stored straight into storage and ends here.
        if (Spec.Choice is not { } choice) { GameIntegration.G.StorageService.Store(new Good(GameIntegration.Good(Spec.Good).Name, Spec.Amount), StorageOperationType.SetupGoods); return; }
        // && binds tighter than ||: a blueprint choice with no pickable wildcard pays the fallback
        // without calling Grant; in every other case Grant runs, and the fallback amber is paid
        // only if it returns false.
        if (choice == RewardKind.BlueprintChoice && !GameIntegration.G.BiomeService.Blueprints.wildcards.Any(b => new BuildingConditionChecker().CanBePicked(b.building)) || !OutpostActions.Grant(choice)) GameIntegration.G.StorageService.Store(new Good(GameIntegration.Good("Amber").Name, Fallback), StorageOperationType.SetupGoods);
    }
}

internal static class CityOrderIcons {
    /// <summary>
    /// A cache of sprites by asset name, so the costly FindObjectsOfTypeAll search runs once per
    /// name.
    /// </summary>
    private static readonly Dictionary<string, Sprite> icons = new();
    /// <summary>
    /// An entry that Unity has destroyed compares equal to null and is searched again; a name that
    /// matches nothing caches the outpost icon instead.
    /// </summary>
    internal static Sprite Sprite(string name) { if (!icons.TryGetValue(name, out Sprite sprite) || sprite == null) icons[name] = sprite = Resources.FindObjectsOfTypeAll<Sprite>().FirstOrDefault(s => s.name == name) ?? GameIntegration.Outpost.icon; return sprite; }
    /// <summary>
    /// Any kind not listed uses the convert-event icon.
    /// </summary>
    internal static Sprite For(CityOrder kind, int component) => kind switch { CityOrder.Outpost => GameIntegration.Outpost.icon, CityOrder.Packs => GameIntegration.Good(component == 0 ? "Pack of Luxury Goods" : "Pack of Trade Goods").icon, CityOrder.Calm or CityOrder.Hostility => Sprite("HUD_HostilityIcon"), CityOrder.Rites => Sprite("Icon_UI_OrderUpgradeBuilding"), CityOrder.Housing => Sprite("Housing"), CityOrder.Population => Sprite("Icon_UI_OrderWelcomePeople"), CityOrder.FoodNeeds => Sprite("Icon_UI_CategoryFood"), CityOrder.Standing4 or CityOrder.Standing6 => Sprite("Icon_UI_OrderStanding"), CityOrder.Sales => Sprite("Icon_UI_OrderTrade"), CityOrder.Shopping => Sprite("Monitor_Icon_Blueprint"), CityOrder.FoodStock => Sprite("Icon_UI_OrderKeepGoods"), CityOrder.Services => Sprite("Icon_UI_Services"), CityOrder.Clothing => Sprite("Icon_UI_OrderClothing"), CityOrder.Resolve => Sprite("Icon_UI_OrderResolve"), _ => Sprite("Icon_UI_OrderConvertEvent") };
}
// Our slots are injected into the native order list, so tracking, UI highlights
// and HUD warnings already know how to treat them.
internal sealed class PostgameOrdersUi : MonoBehaviour {
    private OrdersPopup popup = null!;
    private Button toggle = null!;
    private TMP_Text text = null!;
    private List<OrderSlot> slots = null!;
    /// <summary>
    /// Slot scales recorded at Bind so FinishLayout can restore them after either page has been
    /// laid out.
    /// </summary>
    private readonly Dictionary<OrderSlot, Vector3> scales = new();
    internal bool ShowingPostgame;
    /// <summary>
    /// Starts at -1 so the first comparison in Update differs until FinishLayout records the real
    /// revision.
    /// </summary>
    private int revision = -1;
    private bool wasActive;
    private RectTransform? ordersTab;
    /// <summary>
    /// Reads a field by name from the owner's runtime type; the patches below use it as well.
    /// </summary>
    internal static T Field<T>(object owner, string name) => (T)AccessTools.Field(owner.GetType(), name).GetValue(owner);
    internal void Bind(OrdersPopup owner) {
        popup = owner; slots = Field<List<OrderSlot>>(owner, "slots");
        // The switch is cloned from the complete button of the first slot, so the popup needs at
        // least one slot.
        Button original = Field<Button>(Field<OrderActiveSlot>(slots[0], "active"), "completeButton");
        RectTransform content = Field<RectTransform>(owner, "content");
        toggle = Instantiate(original, content);
        toggle.name = "Postgame orders switch";
        // A fresh event drops the cloned button's own listeners before the switch handler is
        // added.
        toggle.onClick = new Button.ButtonClickedEvent();
        // Flips the page and reruns SetUpSlots, which passes back through CityOrdersPagePatch and
        // Render.
        toggle.onClick.AddListener(() => { ShowingPostgame = !ShowingPostgame; GameIntegration.Call(popup, "SetUpSlots"); });
        RectTransform r = (RectTransform)toggle.transform;
        r.anchorMin = r.anchorMax = new Vector2(0f, 1f);
        // A provisional top-left placement; PlaceSwitch later reparents the switch under the
        // orders tab.
        r.pivot = new Vector2(0f, 1f); r.sizeDelta = new Vector2(180f, 28f); r.anchoredPosition = new Vector2(30f, -100f); r.localScale = Vector3.one;
        text = toggle.GetComponentInChildren<TMP_Text>(true);
        text.fontSize = 18; text.text = "Postgame orders";
        toggle.interactable = true;
        toggle.gameObject.SetActive(GameIntegration.Active);
        foreach (OrderSlot slot in slots) scales[slot] = slot.transform.localScale;
    }
    /// <summary>
    /// Returns true only when it has filled the slots, telling the prefix to skip the native
    /// SetUpSlots.
    /// </summary>
    internal bool Render() {
        if (!GameIntegration.Active || !ShowingPostgame) return false;
        // Refreshes PostgameOrders.Views before the slots read it.
        PostgameOrders.Tick(0);
        // Slots beyond the number of views are hidden, so at most slots.Count postgame orders
        // appear.
        for (int i = 0; i < slots.Count; i++) if (i < PostgameOrders.Views.Count) slots[i].SetUp(popup, PostgameOrders.Views[i]); else slots[i].gameObject.SetActive(false);
        Field<Eremite.View.GridLayout>(popup, "layout").Rebuild(slots);
        return true;
    }
    internal void FinishLayout() {
        if (toggle == null) return;
        bool active = GameIntegration.Active;
        toggle.gameObject.SetActive(active);
        text.text = ShowingPostgame ? "Vanilla orders" : "Postgame orders";
        // Slots not seen at Bind have their current scale recorded first, then every slot gets its
        // recorded scale back.
        foreach (OrderSlot slot in slots) { if (!scales.TryGetValue(slot, out Vector3 scale)) scales[slot] = scale = slot.transform.localScale; slot.transform.localScale = scale; }
        if (ShowingPostgame && active) PostgameOrders.Sync();
        // Recording the revision and the active flag lets Update detect later changes.
        PlaceSwitch(); toggle.transform.SetAsLastSibling(); revision = PostgameOrders.Revision; wasActive = active;
    }
    private void PlaceSwitch() {
        // The tab button is searched once and cached: first a child of this popup, otherwise the
        // active button under the same root that lies nearest the popup content.
        if (ordersTab == null) {
            SimpleOrdersPopupButton? entry = GetComponentsInChildren<SimpleOrdersPopupButton>(true).FirstOrDefault()
                ?? Resources.FindObjectsOfTypeAll<SimpleOrdersPopupButton>().Where(b => b.gameObject.activeInHierarchy && b.transform.root == transform.root).OrderBy(b => Vector3.Distance(b.transform.position, Field<RectTransform>(popup, "content").position)).FirstOrDefault();
            if (entry != null) ordersTab = (RectTransform)Field<Button>(entry, "button").transform;
        }
        if (ordersTab == null) return;
        RectTransform r = (RectTransform)toggle.transform;
        if (r.parent != ordersTab) r.SetParent(ordersTab, false);
        r.anchorMin = new Vector2(0f, 0f); r.anchorMax = new Vector2(1f, 0f);
        // Stretches across the bottom edge of the tab and hangs 40 units below it.
        r.pivot = new Vector2(.5f, 1f); r.sizeDelta = new Vector2(0f, 40f); r.anchoredPosition = new Vector2(0f, 0f); r.localScale = Vector3.one;
    }
    /// <summary>
    /// Reapplies the label every frame, after anything else that might have changed it.
    /// </summary>
    private void LateUpdate() { if (text != null) text.text = ShowingPostgame ? "Vanilla orders" : "Postgame orders"; }
    private void OnDisable() { if (toggle != null) toggle.gameObject.SetActive(false); }
    private void OnDestroy() { if (toggle != null) Destroy(toggle.gameObject); }
    /// <summary>
    /// While the popup is open, it reruns SetUpSlots when the mode switches on or off, or when the
    /// postgame data revision changes while that page is shown.
    /// </summary>
    private void Update() {
        if (popup == null || toggle == null) return;
        bool open = Field<RectTransform>(popup, "content").gameObject.activeInHierarchy;
        toggle.gameObject.SetActive(GameIntegration.Active & open);
        if (!open) return;
        // Repopulate only when data changes.
        if (wasActive != GameIntegration.Active || ShowingPostgame && revision != PostgameOrders.Revision) GameIntegration.Call(popup, "SetUpSlots");
    }
}
[HarmonyPatch(typeof(OrdersPopup), "SetUpSlots")]
internal static class CityOrdersPagePatch {
    /// <summary>
    /// Attaches the UI lazily, and only while the mode is active; returning false skips the native
    /// slot setup when Render has already filled the slots.
    /// </summary>
    private static bool Prefix(OrdersPopup __instance) {
        PostgameOrdersUi? ui = __instance.GetComponent<PostgameOrdersUi>();
        if (ui == null && GameIntegration.Active) {
            ui = __instance.gameObject.AddComponent<PostgameOrdersUi>();
            ui.Bind(__instance);
        }
        return ui == null || !ui.Render();
    }
    /// <summary>
    /// Harmony runs postfixes even when a prefix skipped the original, so layout is finished on
    /// both pages.
    /// </summary>
    private static void Postfix(OrdersPopup __instance) { __instance.GetComponent<PostgameOrdersUi>()?.FinishLayout(); }
}
[HarmonyPatch(typeof(OrderToPickSlot), "IsLocked")]
internal static class CityOrderPickLockPatch {
    /// <summary>
    /// Postgame states never show as locked; every other state keeps the native check.
    /// </summary>
    private static bool Prefix(OrderToPickSlot __instance, ref bool __result) {
        if (!PostgameOrders.Owns(PostgameOrdersUi.Field<OrderState>(__instance, "state"))) return true;
        __result = false; return false;
    }
}
[HarmonyPatch(typeof(OrderActiveSlot), "Show")]
internal static class CityOrderTrackingPatch {
    private static void Postfix(OrderActiveSlot __instance, OrderState state) {
        // Applies to every active slot, so the track toggle is always visible, for vanilla orders
        // as well.
        PostgameOrdersUi.Field<Toggle>(__instance, "trackToggle").gameObject.SetActive(true);
    }
}
[HarmonyPatch(typeof(OrdersService), "IsAnyOrderUnseen")]
internal static class CityOrderNoticePatch {
    /// <summary>
    /// Any started, unseen postgame order also lights the notice.
    /// </summary>
    private static void Postfix(ref bool __result) { if (GameIntegration.Active) __result |= PostgameOrders.Views.Any(o => o.started && !o.seen); }
}
[HarmonyPatch(typeof(OrdersPopup), "Show", new Type[] { typeof(bool) })]
internal static class OpenNewCityOrdersPatch {
    private static void Prefix(OrdersPopup __instance) {
        // HUD warnings read OrdersService.IsAnyOrderUnseen; update states here
        // so the light responds as soon as a prerequisite completes.
        if (!GameIntegration.Active) return;
        // Refreshes states first so HasNewOrders is current; when there are new orders, the popup
        // opens straight on the postgame page.
        PostgameOrders.Tick(0);
        if (!PostgameOrders.HasNewOrders) return;
        PostgameOrdersUi? ui = __instance.GetComponent<PostgameOrdersUi>();
        if (ui == null) { ui = __instance.gameObject.AddComponent<PostgameOrdersUi>(); ui.Bind(__instance); }
        ui.ShowingPostgame = true;
    }
}
[HarmonyPatch(typeof(OrderPickPopup), "PickFirst")]
internal static class SingleCityOrderChoicePatch {
    /// <summary>
    /// Routes a single postgame offer to the same Show(order) modal that multi-order popups use.
    /// </summary>
    private static bool Prefix(OrderPickPopup __instance, OrderState order) {
        // A single offered city order is assigned by simply ticking its checkbox.
        // Open the same modal as multi-order popups instead.
        if (!PostgameOrders.Owns(order)) return true;
        GameIntegration.Call(__instance, "Show", order); return false;
    }
}
[HarmonyPatch(typeof(OrdersPopupButton), "SelfUpdate")]
internal static class CityOrderLightPatch {
    // The base button animates only for its local OrderState. Reuse its own
    // animation switch with an aggregate of all order sources.
    private static void Postfix(OrdersPopupButton __instance) {
        // Runs on every SelfUpdate while the mode is active.
        if (GameIntegration.Active) GameIntegration.Call(__instance, "UpdateAnimator");
    }
}
[HarmonyPatch(typeof(OrdersHUD), "SetUpSlots")]
internal static class CityOrdersHudPatch {
    /// <summary>
    /// Distinct drops views that the native list already contains.
    /// </summary>
    private static void Prefix(ref List<OrderState> orders) {
        // The native HUD deliberately waits for the popup to initialize a state.
        // Until then the city page would stay hidden and the light could not know
        // that a unique order already exists.
        if (GameIntegration.Active) orders = orders.Concat(PostgameOrders.Views).Distinct().ToList();
    }
}
[HarmonyPatch(typeof(OrdersService), "SwitchOrderTracking")]
internal static class CityOrdersTrackSavePatch {
    /// <summary>
    /// Matches by reference against Views and writes to the entry at the same index in
    /// State.Orders, so both lists must stay aligned; states not found give -1 and are left alone,
    /// and the native method always runs.
    /// </summary>
    private static void Prefix(OrderState state, bool shouldTrack) {
        // The HUD, sound, animation and effects are native. Only the persistent
        // tracked list is redirected to this city's profile.
        int index = PostgameOrders.Views.IndexOf(state);
        if (index >= 0) PostgameOrders.State.Orders[index].Tracked = shouldTrack;
    }
}
[HarmonyPatch(typeof(GameContentService), "Unlock")]
internal static class OutpostUnlockGate {
    /// <summary>
    /// Skips the unlock only for the outpost building while the mode is inactive.
    /// </summary>
    private static bool Prefix(BuildingModel building) => building.Name != GameIntegration.OutpostName || GameIntegration.Active; // campaign cannot acquire/place it
}
[HarmonyPatch(typeof(GameResultPopup), "SetUpDynamicTexts")]
internal static class PostgameEntryText {
    internal static DecisionPopup? Entry;
    /// <summary>
    /// Acts only after a win in an eligible game. It relabels the continue button and description,
    /// keeps the decision popup in Entry for later use, and captures the result popup.
    /// </summary>
    private static void Postfix(GameResultPopup __instance, bool hasWon) {
        if (!hasWon || !GameIntegration.Eligible()) return;
        foreach (TMP_Text text in ((Button)AccessTools.Field(typeof(GameResultPopup),"continueButton").GetValue(__instance)).GetComponentsInChildren<TMP_Text>(true)) text.text = "POSTGAME SETTLEMENT";
        ((TMP_Text)AccessTools.Field(typeof(GameResultPopup),"descText").GetValue(__instance)).text = "Victory secured. Return to the world map, or enter postgame to build a lasting city and earn additional rewards.";
        Entry = (DecisionPopup)AccessTools.Field(typeof(GameResultPopup),"decisionPopup").GetValue(__instance);
        PostgameCompletion.Capture(__instance);
    }
}
}
