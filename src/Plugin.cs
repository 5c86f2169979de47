/*
 * A BepInEx plugin binds the mod's settings, hooks save-load and init events, adds its runtime
 * components and applies Harmony patches. It then runs GameIntegration.Tick each frame until the
 * first exception. Settings are read through static helpers on the single Plugin instance, and
 * some reward and expedition values are fixed or derived in code rather than read from the config.
 * PostgameCompletion clones the first enabled result popup it finds and turns it into a postgame
 * summary whose two buttons leave or keep playing. When a request flag set elsewhere is seen, it
 * opens that screen, locks time scale until it closes, and reveals reward rows one by one in a
 * scrolling list.
 */
using BepInEx;
using BepInEx.Configuration;
using ATS_API.SaveLoading;
using Cysharp.Threading.Tasks;
using HarmonyLib;
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Obmevik.ExpandedPostgame;

/// <summary>
/// Awake binds every config entry before anything reads it, and Instance must be set before any
/// static helper below is called, since each one dereferences it.
/// </summary>
[BepInPlugin("obmevik.expandedpostgame", "Expanded Postgame", "1.0.0")]
[BepInDependency("API", "3.7.0")]
public sealed class Plugin : BaseUnityPlugin
{
    /// <summary>
    /// Assigned in Awake; the static accessors below all read config through it, so calling them
    /// earlier throws a null reference.
    /// </summary>
    internal static Plugin Instance;
    private Harmony harmony;
    /// <summary>
    /// Set on the first exception from Tick and never cleared here, so ticking stops for the rest
    /// of the session.
    /// </summary>
    private bool failed;
    internal bool Failed => failed;
    /// <summary>
    /// Incremented after every config change, once normalization has run, so a reader can compare a
    /// cached revision to detect new settings.
    /// </summary>
    internal static int OptionsRevision;
    private void LoadedSave(ModSaveData data, SaveFileState status) => GameIntegration.ResetBinding();
    internal void Error(Exception error) => Logger.LogError(error);
    internal void Log(string message) => Logger.LogInfo(message);
    /// <summary>
    /// Reads a float from the Multipliers section; the key must be one of the six bound in Awake,
    /// whose values are limited to 0.5 through 10.
    /// </summary>
    internal static float Multiplier(string key) => (float)Instance.Config[new("Multipliers", key)].BoxedValue;
    /// <summary>
    /// Example: StageCost(40) passes 40 and the hostility stage multiplier to Rules.ScaledCost.
    /// </summary>
    internal static int Scale(int amount, string key) => Rules.ScaledCost(amount, Multiplier(key));
    internal static int StageCost(int amount) => Scale(amount, "Hostility stage cost");
    /// <summary>
    /// Reward keys other than the enable switch, and all Expedition keys, never reach the config. T
    /// must match the boxed type exactly, because unboxing does not convert: float for the Citadel
    /// percentage and the duration, int for the rest.
    /// </summary>
    internal static T Setting<T>(string section, string key)
    {
        // Example: with Forest expedition time at 1.5 the duration is 300 × 1.5 = 450 seconds.
        // Purging fire cost scales a base of 20 and every other Expedition key a base of 50, both
        // by Forest expedition cost. Seal fragments yields 5 and any other reward key yields 2.
        object value = section == "Rewards" && key != "Enable extra rewards"
            ? key == "Additional Citadel rewards percentage" ? (object)50f
                : key == "Seal fragments" ? 5 : 2
            : section == "Expedition"
                ? key == "Duration in seconds" ? (object)(300f * Multiplier("Forest expedition time")) : Scale(key == "Purging fire cost" ? 20 : 50, "Forest expedition cost")
                : Instance.Config[new(section, key)].BoxedValue;
        return (T)value;
    }
    private void Awake()
    {
        Config.Bind("Cycle", "Postgame time percentage", 50f, new ConfigDescription("Percentage of postgame years added to the cycle when moving on. Rounded down to whole years per settlement; less than one year adds 0. Fractions do not carry over.", new AcceptableValueRange<float>(0, 100)));
        Config.Bind("Cycle", "Maximum added years", 3f, new ConfigDescription("Maximum additional cycle years per settlement. The final amount is rounded down to whole years.", new AcceptableValueRange<float>(0, 6)));
        Config.Bind("Rewards", "Enable extra rewards", true, "Grant additional Citadel and cycle rewards for postgame reputation.");
        // Each multiplier defaults to 1 within a 0.5 to 10 range; these six keys are the only
        // valid arguments to Multiplier.
        foreach (string key in new[] { "Hostility stage cost", "Forest expedition cost", "Forest expedition time", "Relic cost", "Blueprint cost", "Trade upgrade cost" })
            Config.Bind("Multipliers", key, 1f, new ConfigDescription("Multiplier of the normal " + key.ToLowerInvariant() + ". Resource amounts round up to whole goods.", new AcceptableValueRange<float>(.5f, 10)));
        // Assigned before Normalize runs and before components are added, so anything they reach
        // through the static helpers finds the config.
        Instance = this;
        SteppedOptions.Normalize();
        // Each change renormalizes first and then bumps the revision, so a reader that sees the
        // new revision also sees normalized values.
        Config.SettingChanged += (_, __) => { SteppedOptions.Normalize(); OptionsRevision++; };
        // Keyed by this plugin's GUID; the same handler is removed in OnDestroy.
        ModdedSaveManager.ListenForLoadedSaveData(Info.Metadata.GUID, LoadedSave);
        gameObject.AddComponent<OutpostWindow>();
        gameObject.AddComponent<PostgameCompletion>();
        ATS_API.Helpers.EventBus.OnInitReferences.AddListener(GameIntegration.RegisterOutpost);
        harmony = new(Info.Metadata.GUID);
        // Patches every Harmony-annotated class in this assembly under the plugin GUID, which
        // OnDestroy uses to remove only these patches.
        harmony.PatchAll(typeof(Plugin).Assembly);
        Logger.LogInfo(Info.Metadata.Name + " " + Info.Metadata.Version + " loaded.");
    }
    private void Update()
    {
        if (failed) return;
        // An exception marks the plugin failed, logs it and clears GameIntegration.WindowOpen.
        try { GameIntegration.Tick(); }
        catch (Exception error) { failed = true; Logger.LogError(error); GameIntegration.WindowOpen = false; }
    }
    private void OnDestroy()
    {
        ATS_API.Helpers.EventBus.OnInitReferences.RemoveListener(GameIntegration.RegisterOutpost);
        ModdedSaveManager.StopListeningForLoadedSaveData(Info.Metadata.GUID, LoadedSave);
        // The null check covers an Awake that threw before the Harmony instance was created.
        harmony?.UnpatchAll(harmony.Id);
    }
}

/// <summary>
/// Forces fixed captions onto two buttons, overwriting every TMP text under each one, inactive
/// children included. This runs in LateUpdate, so values written by other components during Update
/// are replaced before rendering.
/// </summary>
internal sealed class FixedPostgameLabels : MonoBehaviour
{
    private Button first, second; private string firstText, secondText;
    /// <summary>
    /// Writes immediately so the captions are correct before the first LateUpdate.
    /// </summary>
    internal void Set(Button one, string oneText, Button two, string twoText) { first=one; second=two; firstText=oneText; secondText=twoText; LateUpdate(); }
    private void LateUpdate() { Write(first,firstText); Write(second,secondText); }
    /// <summary>
    /// A null button is skipped.
    /// </summary>
    private static void Write(Button button,string value) { if (button!=null) foreach (var text in button.GetComponentsInChildren<TMPro.TMP_Text>(true)) text.text=value; }
}

/// <summary>
/// The static screen and instance let the popup captured once serve every later settlement, until
/// this component is destroyed.
/// </summary>
internal sealed class PostgameCompletion : MonoBehaviour
{
    /// <summary>
    /// Set by other code to ask for the screen. It is consumed only when the integration is ready
    /// and active and a screen exists, and it is dropped whenever the integration is not ready.
    /// </summary>
    internal static bool Requested;
    private static Eremite.View.HUD.Result.GameResultPopup screen;
    private static PostgameCompletion instance;
    private bool showing;
    private object game;
    /// <summary>
    /// Reused buffer for GetWorldCorners, so per-frame layout allocates no array.
    /// </summary>
    private readonly Vector3[] panelCorners = new Vector3[4];
    private RectTransform rewardContent, rewardArea;
    private ScrollRect rewardScroll;
    private Eremite.View.HUD.Result.ProgressionSlot rewardTemplate;
    /// <summary>
    /// Rows created by the last reveal, destroyed at the start of the next one.
    /// </summary>
    private readonly System.Collections.Generic.List<GameObject> rewardRows = new();
    private Coroutine reveal;
    private void Awake() => instance = this;
    /// <summary>
    /// Reads a private field by name through reflection; a name missing on the runtime type makes
    /// this throw.
    /// </summary>
    private static T Field<T>(object obj,string name) => (T)AccessTools.Field(obj.GetType(),name).GetValue(obj);
    internal static void Capture(Eremite.View.HUD.Result.GameResultPopup original)
    {
        // Runs at most once per captured screen and needs the live component, because the button
        // handlers and row template are stored on instance.
        if (screen!=null || instance==null) return;
        // Cloning under an inactive holder creates the copy inactive, so its scripts do not start
        // while it is configured; the holder is destroyed once the copy sits beside the original.
        var template=new GameObject("Postgame result template"); template.transform.SetParent(original.transform.parent,false); template.SetActive(false);
        screen=Instantiate(original,template.transform); screen.name="Postgame completion"; screen.enabled=false; screen.gameObject.SetActive(false);
        screen.transform.SetParent(original.transform.parent,false); Destroy(template);
        // Hide the Citadel progression panel of the cloned result screen.
        Field<Eremite.View.HUD.Result.GameProgressionPanel>(screen,"progressionPanel").gameObject.SetActive(false);
        var menu=Field<Button>(screen,"menuButton"); var continueButton=Field<Button>(screen,"continueButton");
        // New event objects drop every listener copied from the original, so the buttons only
        // depart or close.
        menu.onClick=new(); continueButton.onClick=new(); menu.onClick.AddListener(()=>instance.Depart()); continueButton.onClick.AddListener(()=>instance.Close());
        menu.interactable=true; continueButton.interactable=true; continueButton.gameObject.SetActive(true);
        screen.gameObject.AddComponent<FixedPostgameLabels>().Set(menu,"BACK TO WORLD MAP",continueButton,"KEEP PLAYING");
        Field<RectTransform>(screen,"rewardsRect").gameObject.SetActive(false);
        // A clipped, scrollable viewport holds the reward rows.
        var viewport=PostgameHud.NewRect("Postgame reward list",Field<RectTransform>(screen,"content"));
        instance.rewardArea=viewport;
        viewport.pivot=new Vector2(0,1);
        // A transparent raycast target lets the viewport receive the drag and scroll events the
        // ScrollRect needs, and RectMask2D clips rows that fall outside it.
        var mask=viewport.gameObject.AddComponent<Image>(); mask.color=Color.clear; mask.raycastTarget=true;
        viewport.gameObject.AddComponent<RectMask2D>();
        instance.rewardScroll=viewport.gameObject.AddComponent<ScrollRect>(); instance.rewardScroll.horizontal=false; instance.rewardScroll.movementType=ScrollRect.MovementType.Clamped; instance.rewardScroll.viewport=viewport;
        // Content stretches across the top of the viewport with a top pivot, so its height grows
        // downward as rows are added.
        instance.rewardContent=PostgameHud.NewRect("Rewards",viewport); instance.rewardContent.anchorMin=new Vector2(0,1); instance.rewardContent.anchorMax=Vector2.one; instance.rewardContent.pivot=new Vector2(.5f,1);
        instance.rewardContent.sizeDelta=Vector2.zero; instance.rewardScroll.content=instance.rewardContent;
        // Clone a real city-goal chip, disable its copied layout components and
        // rebuild it around only an icon and one label. The particle is scaled to
        // the new icon size while retaining the chip's own frame sprite.
        var goals=Field<System.Collections.Generic.List<Eremite.View.HUD.Result.GoalProgressionSlot>>(Field<Eremite.View.HUD.Result.GameProgressionPanel>(screen,"progressionPanel"),"goalsSlots");
        // Needs at least one goal slot on the popup; the clone is parented to the screen and kept
        // inactive as a template.
        var model=Instantiate(goals[0].gameObject,screen.transform,false);
        const float iconSize=42f;
        model.SetActive(false);
        var builderGoal=model.GetComponent<Eremite.View.HUD.Result.GoalProgressionSlot>(); var builderIcon=Field<Image>(builderGoal,"icon"); var builderAmountTemplate=Field<TMPro.TMP_Text>(builderGoal,"amountText");
        var builderParticle=(Component)AccessTools.Field(typeof(Eremite.View.HUD.Result.ProgressionSlot),"unlockParticle").GetValue(builderGoal);
        var builderParticleScale=builderParticle!=null?builderParticle.transform.localScale:Vector3.one;
        // Example: an 84 by 84 icon gives 42 / 84 = 0.5, which is applied to the particle scale;
        // the Max with 1 avoids dividing by zero on an empty rect.
        var builderScale=iconSize/Mathf.Max(1,Mathf.Max(builderIcon.rectTransform.rect.width,builderIcon.rectTransform.rect.height));
        // The frame is the first image other than the icon that carries a sprite.
        var builderFrame=model.GetComponentsInChildren<Image>(true).FirstOrDefault(i=>i!=builderIcon && i.sprite!=null)?.sprite;
        // Hiding the original children and disabling the copied layout groups and fitters leaves
        // only the rects added below, placed by their own anchors.
        foreach(Transform child in model.transform) child.gameObject.SetActive(false);
        foreach(var group in model.GetComponents<UnityEngine.UI.LayoutGroup>()) group.enabled=false;
        foreach(var fitter in model.GetComponents<UnityEngine.UI.ContentSizeFitter>()) fitter.enabled=false;
        var iconRect=PostgameHud.NewRect("Reward icon", model.transform); iconRect.anchorMin=iconRect.anchorMax=new Vector2(0,.5f); iconRect.pivot=new Vector2(0,.5f);
        iconRect.sizeDelta=new Vector2(iconSize,iconSize); iconRect.anchoredPosition=new Vector2(4,0); var icon=iconRect.gameObject.AddComponent<Image>();
        icon.preserveAspect=true; icon.raycastTarget=false;
        if (builderFrame!=null) { var iconFrame=PostgameHud.NewRect("Frame",iconRect); iconFrame.anchorMin=Vector2.zero; iconFrame.anchorMax=Vector2.one; iconFrame.offsetMin=new Vector2(-2,-2); iconFrame.offsetMax=new Vector2(2,2); var frameImage=iconFrame.gameObject.AddComponent<Image>(); frameImage.sprite=builderFrame; frameImage.raycastTarget=false; }
        // The label fills the row from 62 units, the icon width plus 20, to 8 units short of the
        // right edge.
        var labelRect=PostgameHud.NewRect("Reward label",model.transform); labelRect.anchorMin=Vector2.zero; labelRect.anchorMax=Vector2.one; labelRect.offsetMin=new Vector2(iconSize+20,0); labelRect.offsetMax=new Vector2(-8,0);
        var amount=labelRect.gameObject.AddComponent<TMPro.TextMeshProUGUI>(); amount.font=builderAmountTemplate.font; amount.fontSize=22; amount.enableAutoSizing=false; amount.alignment=TMPro.TextAlignmentOptions.MidlineLeft; amount.raycastTarget=false;
        if (builderParticle!=null) { builderParticle.transform.SetParent(iconRect,false); builderParticle.transform.localPosition=iconRect.rect.center; builderParticle.transform.localScale=builderParticleScale*builderScale; builderParticle.gameObject.SetActive(true); }
        // Removed immediately rather than at frame end, so the model holds only the plain slot
        // added next when it is later cloned.
        UnityEngine.Object.DestroyImmediate(builderGoal);
        instance.rewardTemplate=model.AddComponent<Eremite.View.HUD.Result.ProgressionSlot>();
        // The slot's icon, amount text and particle references are pointed at the rebuilt parts.
        AccessTools.Field(typeof(Eremite.View.HUD.Result.ProgressionSlot),"icon").SetValue(instance.rewardTemplate,icon);
        AccessTools.Field(typeof(Eremite.View.HUD.Result.ProgressionSlot),"amountText").SetValue(instance.rewardTemplate,amount);
        AccessTools.Field(typeof(Eremite.View.HUD.Result.ProgressionSlot),"unlockParticle").SetValue(instance.rewardTemplate,builderParticle);
    }
    private void Update()
    {
        // Close cannot release the time lock here, because it checks Ready first.
        if(!GameIntegration.Ready)
        {
            if(showing) Close();
            game=null;
            Requested=false;
            return;
        }
        if(game != GameIntegration.G)
        {
            // A new settlement starts with no presenter state.
            game=GameIntegration.G;
            showing=false;
        }
        // The popup is captured lazily from the first result popup whose component is enabled,
        // inactive objects included.
        if(screen==null)
        {
            var completed=FindObjectsOfType<Eremite.View.HUD.Result.GameResultPopup>(true).FirstOrDefault(p=>p.enabled);
            if(completed!=null) Capture(completed);
        }
        // A request stays pending while the integration is ready but not active, or while no
        // screen exists yet.
        if(Requested && GameIntegration.Active && screen!=null) { Requested=false; Open(); }
        if(showing) { SetTexts(); LayoutRewards(); }
    }
    private void Open()
    {
        showing=true; screen.gameObject.SetActive(true);
        // Calls the base Popup's show animation through reflection with false as its single
        // argument.
        AccessTools.Method(typeof(Eremite.View.Popups.Popup),"AnimateShow",[typeof(bool)]).Invoke(screen,[false]);
        // The lock is owned by this component and released in Close.
        GameIntegration.G.TimeScaleService.Lock(this,()=>{},false);
        // Canvases are rebuilt first so the panel corners that LayoutRewards reads are current.
        SetTexts(); Canvas.ForceUpdateCanvases(); LayoutRewards();
        // A reveal still running from an earlier opening is stopped before a new one rebuilds the
        // rows.
        GameIntegration.Call(screen,"PlayResultSound"); if(reveal!=null) StopCoroutine(reveal); reveal=StartCoroutine(RevealRewards());
    }
    /// <summary>
    /// Example: a panel spanning x 100 to 300 and y -200 to 200 gives width 370, height 384 and a
    /// top-left corner at (-300, 192). The list then ends 30 units left of the panel, with 8 units
    /// spare at top and bottom.
    /// </summary>
    private void LayoutRewards()
    {
        var panel=(RectTransform)Field<RectTransform>(screen,"content").Find("RightPanel"); panel.GetWorldCorners(panelCorners);
        var parent=(RectTransform)rewardArea.parent;
        // In Unity's order, corner 0 is bottom-left and corner 2 is top-right.
        var minimum=parent.InverseTransformPoint(panelCorners[0]); var maximum=parent.InverseTransformPoint(panelCorners[2]);
        // Widen the list to the left without changing the Keep Playing column.
        var width=(maximum.x-minimum.x)*1.85f;
        // Collapsing both anchors to one point makes sizeDelta the list's actual size.
        rewardArea.anchorMin=rewardArea.anchorMax=parent.pivot;
        rewardArea.sizeDelta=new Vector2(width,maximum.y-minimum.y-16);
        rewardArea.localPosition=new Vector3(minimum.x-width-30,maximum.y-8,0);
    }
    private void SetTexts()
    {
        Field<TMPro.TMP_Text>(screen,"headerText").text="POSTGAME COMPLETE";
        Field<TMPro.TMP_Text>(screen,"descText").text="Your city has earned its full postgame rewards. Move on to collect them, or keep playing.";
    }
    /// <summary>
    /// Collects all headings and rewards first, then adds one row every half second of real time,
    /// so the reveal continues while time scale is locked.
    /// </summary>
    private System.Collections.IEnumerator RevealRewards()
    {
        foreach(var old in rewardRows) Destroy(old); rewardRows.Clear();
        // Grow downward from a fixed origin.
        float offset=0;
        const float rowHeight=48f, rowGap=4f;
        var state=GameIntegration.State;
        var entries=new System.Collections.Generic.List<System.Tuple<string,Sprite,bool>>();
        void Header(string label) => entries.Add(Tuple.Create(label,(Sprite)null,true));
        void Reward(string label,Sprite icon) => entries.Add(Tuple.Create(label,icon,false));
        Header("SETTLEMENT REWARDS");
        Reward("Citadel XP: "+state.BaseXp,CityOrderIcons.Sprite("Icon_UI_Experience"));
        // Values captured at victory take precedence over the base currencies; rows with zero or
        // less are skipped.
        var settlementRewards=state.VictoryPresentationCaptured ? state.VictoryCurrencies : state.BaseCurrencies;
        foreach(var reward in settlementRewards)
        {
            var model=GameIntegration.Models.GetMetaCurrency(reward.Key);
            if(reward.Value>0) Reward(model.DisplayName+": "+reward.Value,model.Icon);
        }
        // The settlement's own victory reward is shown unmultiplied, above the
        // additional postgame payout.
        var ownFragments=state.VictoryPresentationCaptured ? state.VictorySealFragments
            : GameIntegration.G.ConditionsService.IsNotRegularGame() ? 0 : GameIntegration.G.BiomeService.Difficulty.sealFramentsForWin;
        // Without a captured victory, fragments are 0 for a non-regular game and the difficulty's
        // win amount otherwise; a row appears only when the amount is positive.
        if(ownFragments>0) Reward("Seal fragments: "+ownFragments,CityOrderIcons.Sprite("Icon_WorldMap_SealFragment"));
        // These are the settlement's own victory goals, not postgame progress.
        foreach(var goalId in state.VictoryGoals)
        {
            var goal=GameIntegration.Models.GetGoal(goalId);
            Reward(goal.displayName.Text,goal.icon);
        }
        foreach(var unlockId in state.VictoryUnlocks)
        {
            var unlock=GameIntegration.Models.GetMetaReward(unlockId);
            Reward(unlock.DisplayName,unlock.Icon);
        }
        Header("POSTGAME REWARDS");
        Reward("Citadel XP: +"+Progression.ExtraXp,CityOrderIcons.Sprite("Icon_UI_Experience"));
        foreach(var reward in state.BaseCurrencies)
        {
            // Example: 37 of a currency at the fixed 50 percent gives floor(18.5) = 18, which is
            // passed through Progression.Reward. Unlike the settlement section, every base
            // currency gets a row here.
            var amount=Progression.Reward((int)Math.Floor(reward.Value*Plugin.Setting<float>("Rewards","Additional Citadel rewards percentage")/100));
            var model=GameIntegration.Models.GetMetaCurrency(reward.Key);
            Reward(model.DisplayName+": +"+amount,model.Icon);
        }
        Reward("Seal fragments: +"+Progression.Fragments,CityOrderIcons.Sprite("Icon_WorldMap_SealFragment"));
        Reward("Reserve embarkation points: +"+Progression.Embarkation,CityOrderIcons.Sprite("Icon_MetaReward_EmbarkationPoints"));
        // The two closing lines use the heading style: whether extra rewards are enabled, and the
        // added cycle years.
        Header(Progression.RewardsEnabled ? "Postgame rewards collected when moving on." : "Extra rewards disabled.");
        Header("Additional cycle time: "+Progression.ExtraYears.ToString("0")+" years (rounded down)");
        yield return new WaitForSecondsRealtime(.5f);
        foreach(var reward in entries)
        {
            // Closing during the reveal ends the coroutine before it adds another row.
            if(!showing) yield break;
            RectTransform row;
            if(reward.Item3)
            {
                row=PostgameHud.NewRect("Reward heading",rewardContent);
                var text=row.gameObject.AddComponent<TMPro.TextMeshProUGUI>(); text.font=Field<TMPro.TMP_Text>(screen,"descText").font;
                text.fontSize=22; text.alignment=TMPro.TextAlignmentOptions.MidlineLeft; text.color=new Color(1,.81f,.43f); text.text=reward.Item1; text.raycastTarget=false;
            }
            else
            {
                // Reward rows are copies of the rebuilt chip template; headings are plain gold
                // text rows.
                var card=UnityEngine.Object.Instantiate(rewardTemplate,rewardContent,false);
                row=(RectTransform)card.transform;
                row.sizeDelta=new Vector2(0,rowHeight);
                card.Show(reward.Item2,reward.Item1);
            }
            row.anchorMin=new Vector2(0,1); row.anchorMax=new Vector2(1,1); row.pivot=new Vector2(.5f,1);
            row.sizeDelta=new Vector2(0,rowHeight); row.anchoredPosition=new Vector2(0,-offset);
            // Reset any scale the cloned slot may carry.
            row.localScale=Vector3.one;
            rewardRows.Add(row.gameObject);
            // Each row advances the offset by 52 units, so after three rows the content is 156
            // units tall.
            offset += rowHeight + rowGap; rewardContent.sizeDelta=new Vector2(0,offset);
            Canvas.ForceUpdateCanvases();
            // Scroll to the newest row once the new height exists, before yielding.
            rewardScroll.verticalNormalizedPosition=0;
            yield return new WaitForSecondsRealtime(.5f);
        }
        // Cleared on normal completion, so Open and Close find no running reveal.
        reveal=null;
    }
    /// <summary>
    /// Does nothing unless the screen is shown, so Update, Depart and OnDestroy can each call it.
    /// </summary>
    private void Close()
    {
        if(!showing) return;
        showing=false;
        if(reveal!=null) { StopCoroutine(reveal); reveal=null; }
        if(screen!=null) { screen.Hide(); screen.gameObject.SetActive(false); }
        // Release needs GameIntegration.G, so it runs only while the integration is ready.
        if(GameIntegration.Ready) GameIntegration.G.TimeScaleService.Release(this,true);
    }
    private void Depart()
    {
        // Leave runs as a fire-and-forget UniTask after the screen has closed.
        Close(); Progression.Leave().Forget();
    }
    /// <summary>
    /// Clears the statics so a recreated component can capture a new popup.
    /// </summary>
    private void OnDestroy() { Close(); if(screen!=null) Destroy(screen.gameObject); screen=null; instance=null; }
}
