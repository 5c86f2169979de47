/*
 * Makes mines that DeepMine.Is accepts into deep mines: they need no ore deposit, never run out of
 * charges and mine one chosen recipe at a time. Harmony prefixes that return false skip the game's
 * method and supply __result themselves. Each patch first tests for a deep mine, by DeepMine.Is or
 * by name, so regular mines keep their normal behaviour. Bonuses, storage and perks that the game
 * keys to the regular mine are forwarded to deep mines, both when values are queried and when
 * perks change live. Art helpers shift warm hues to violet, and a UI component swaps the recipe
 * toggle for a resource switch.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Eremite;
using Eremite.Buildings;
using Eremite.Buildings.UI;
using Eremite.Model;
using Eremite.Model.Effects;
using Eremite.Characters.Villagers;
using Eremite.MapObjects;
using Eremite.Services;
using Eremite.Services.Monitors;
using Eremite.View.HUD;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Obmevik.ExpandedPostgame
{
    /// <summary>
    /// Groups several building perks and applies them as one.
    /// </summary>
    public sealed class DeepMineUpgrade : BuildingPerkModel
    {
        public override bool IsPositive => true;
        /// <summary>
        /// Counts as global when any child perk is global.
        /// </summary>
        public override bool IsGlobal => Perks.Any(p => p.IsGlobal);

        /// <summary>
        /// Children are applied, removed and previewed in array order; an empty array makes the
        /// group do nothing and gives a null amount text.
        /// </summary>
        public BuildingPerkModel[] Perks;

        /// <summary>
        /// Each child's description takes its own line, so two perks give "A\nB".
        /// </summary>
        protected override string GetFormatedDescription(Building building) => string.Join("\n", Perks.Select(p => p.GetDescription(building)));
        public override string GetAmountText() => Perks.FirstOrDefault()?.GetAmountText();

        protected override void OnApply(Building building) { foreach (var perk in Perks) perk.Apply(building); }
        protected override void OnRemove(Building building) { foreach (var perk in Perks) perk.Remove(building); }
        public override void PreviewStart(Building building) { foreach (var perk in Perks) perk.PreviewStart(building); }
        public override void PreviewEnd(Building building) { foreach (var perk in Perks) perk.PreviewEnd(building); }
    }

    /// <summary>
    /// After the mine's own setup, a deep mine's recipe selection is normalized.
    /// </summary>
    [HarmonyPatch(typeof(Mine), "SetUp")]
    static class DeepMineSelection { static void Postfix(Mine __instance) { if (DeepMine.Is(__instance)) DeepMine.Normalize(__instance); } }

    /// <summary>
    /// A deep mine counts as standing on valid ore anywhere.
    /// </summary>
    [HarmonyPatch(typeof(Mine), "IsOnRequiredOre")]
    static class DeepMinePlacement { static bool Prefix(Mine __instance,ref bool __result){if(!DeepMine.Is(__instance))return true;__result=true;return false;} }

    /// <summary>
    /// No ore is reported under a deep mine, so no deposit is tied to it.
    /// </summary>
    [HarmonyPatch(typeof(Mine), "GetOreUnderMine")]
    static class DeepMineNoDeposits { static bool Prefix(Mine __instance,ref Ore[] __result){if(!DeepMine.Is(__instance))return true;__result=Array.Empty<Ore>();return false;} }

    /// <summary>
    /// Skipping the original for deep mines means charges are never removed.
    /// </summary>
    [HarmonyPatch(typeof(Mine), "RemoveCharges")]
    static class DeepMineRenewable { static bool Prefix(Mine __instance){ return !DeepMine.Is(__instance); } }

    [HarmonyPatch]
    static class DeepMineCharges
    {
        static System.Collections.Generic.IEnumerable<System.Reflection.MethodBase> TargetMethods()
        { yield return AccessTools.Method(typeof(Mine),"GetChargesLeft"); yield return AccessTools.Method(typeof(Mine),"GetMaxCharges"); }
        /// <summary>
        /// Both remaining and maximum charges return int.MaxValue for deep mines, so every charge
        /// check sees a full mine.
        /// </summary>
        static bool Prefix(Mine __instance,ref int __result){ if(!DeepMine.Is(__instance))return true; __result=int.MaxValue; return false; }
    }

    /// <summary>
    /// Only the recipe state that is the selected one, compared by reference, can be gathered;
    /// every other recipe of a deep mine stays idle.
    /// </summary>
    [HarmonyPatch(typeof(Mine), "CanGather", new[] { typeof(RecipeState) })]
    static class DeepMineVisibleRecipe { static bool Prefix(Mine __instance,RecipeState recipe,ref bool __result){ if(!DeepMine.Is(__instance))return true; __result = ReferenceEquals(recipe, DeepMine.Selected(__instance)); return false; } }

    /// <summary>
    /// The game's switch is replaced by moving the deep mine to its next resource.
    /// </summary>
    [HarmonyPatch(typeof(Mine), "SwitchProductionOf")]
    static class DeepMineSwitch { static bool Prefix(Mine __instance){if(!DeepMine.Is(__instance))return true;DeepMine.Next(__instance);return false;} }

    [HarmonyPatch(typeof(Mine), "GetPossibleProducts")]
    static class DeepMineStoredProducts
    {
        static bool Prefix(Mine __instance,ref IEnumerable<string> __result)
        {
            if(!DeepMine.Is(__instance))return true;
            // Per recipe, the main product comes first and its extra products follow, then repeats
            // are dropped; recipes A with extra B and C with extra B give A, B, C.
            __result=__instance.model.recipes.SelectMany(r=>r.extraProduction.Select(g=>g.Name).Prepend(r.producedGood.Name)).Distinct();
            return false;
        }
    }

    [HarmonyPatch(typeof(MinesMonitor), "HasNoOres")]
    static class DeepMineNoMissingOreAlert { static bool Prefix(Mine mine,ref bool __result){if(!DeepMine.Is(mine))return true;__result=false;return false;} }

    /// <summary>
    /// ___mine is the overlay's private mine field; while placing a deep mine no field is
    /// highlighted as free ore.
    /// </summary>
    [HarmonyPatch(typeof(MinePlanOverlay), "IsCorrectFreeOre", new Type[]{typeof(Eremite.View.Field)})]
    static class DeepMineNoOreHighlight { static bool Prefix(Mine ___mine,ref bool __result){if(!DeepMine.Is(___mine))return true;__result=false;return false;} }

    /// <summary>
    /// Recolours the mine's native materials and their texture maps instead of substituting a flat colour.
    /// </summary>
    internal static class DeepMineArt
    {
        /// <summary>
        /// Maps each original material to its recoloured clone, so renderers sharing a material
        /// share one clone and repeated calls build no new materials.
        /// </summary>
        static readonly Dictionary<Material, Material> materials=new Dictionary<Material, Material>();

        /// <summary>Shifts only strongly saturated red/orange hues to violet.</summary>
        static Color Violet(Color color)
        {
            Color.RGBToHSV(color, out float hue, out float saturation, out float value);
            // Warm means hue below 0.17 or above 0.97 on the 0–1 wheel, saturation above 0.38 and
            // value above 0.28; greys, dark and cool colours pass unchanged.
            bool warm=(hue<0.17f || hue>0.97f) && saturation>0.38f && value>0.28f;
            if(!warm)return color;
            // Hue becomes 0.72 and saturation drops by a fifth while brightness stays: hue 0.05,
            // saturation 0.6, value 0.5 becomes 0.72, 0.48, 0.5.
            var violet=Color.HSVToRGB(0.72f, saturation*0.8f, value);
            violet.a=color.a;
            return violet;
        }

        static Texture RecolorTexture(Texture original)
        {
            return PackagedTextures.Get(original, "DeepMineViolet-v1");
        }

        internal static void Recolor(GameObject root)
        {
            // Inactive children are included, so parts shown later are recoloured too.
            foreach(var renderer in root.GetComponentsInChildren<MeshRenderer>(true))
            {
                // The sharedMaterials getter returns a copy, so slots are replaced in it and the
                // array is written back after the loop.
                var shared=renderer.sharedMaterials;
                for(int i=0;i<shared.Length;i++)
                {
                    var original=shared[i];
                    if(original==null)continue;
                    if(!materials.TryGetValue(original, out var clone))
                    {
                        clone=new Material(original);
                        clone.name=original.name+" Deep Mine Cyan";
                        foreach(string property in original.GetTexturePropertyNames())
                        {
                            string lowered=property.ToLowerInvariant();
                            // Only base colour maps are swapped, matched by names containing
                            // albedo or diffuse or by _MainTex and _BaseMap, and only when a
                            // texture is set; other maps stay.
                            if((lowered.Contains("albedo") || property=="_MainTex" || property=="_BaseMap" || lowered.Contains("diffuse")) && original.GetTexture(property)!=null)
                                clone.SetTexture(property, RecolorTexture(original.GetTexture(property)));
                        }
                        // Whichever tint property the shader has goes through Violet, so a warm
                        // tint turns violet even without a texture.
                        foreach(string colorProperty in new[]{"_Color","_BaseColor"})
                            if(clone.HasProperty(colorProperty))clone.SetColor(colorProperty, Violet(clone.GetColor(colorProperty)));
                        materials[original]=clone;
                    }
                    shared[i]=clone;
                }
                renderer.sharedMaterials=shared;
            }
        }

        internal static Sprite VioletIcon(Sprite source)
        {
            if(source==null)return null;
            // The active render target is saved so the finally block can restore it on every path.
            var oldTarget=RenderTexture.active;
            RenderTexture temporary=null;
            try
            {
                var rect=source.textureRect;
                temporary=RenderTexture.GetTemporary(source.texture.width,source.texture.height,0,RenderTextureFormat.ARGB32);
                // The whole sprite texture is drawn into a temporary render target so its pixels
                // can be read even when the texture itself is not readable.
                Graphics.Blit(source.texture,temporary);
                RenderTexture.active=temporary;
                // The new texture takes the sprite rect's size, and ReadPixels copies just that
                // rect from the active target.
                var copy=new Texture2D((int)rect.width,(int)rect.height,TextureFormat.RGBA32,mipChain:false);
                copy.ReadPixels(rect,0,0);
                var pixels=copy.GetPixels();
                for(int i=0;i<pixels.Length;i++)pixels[i]=Violet(pixels[i]);
                copy.SetPixels(pixels);copy.Apply();
                return Sprite.Create(copy,new Rect(0,0,copy.width,copy.height),new Vector2(.5f,.5f),source.pixelsPerUnit);
            }
            catch(Exception ex)
            {
                // Any failure falls back to the unchanged sprite after logging.
                Plugin.Instance.Log("Deep Mine icon uses the original sprite: "+ex.Message);
                return source;
            }
            finally
            {
                RenderTexture.active=oldTarget;
                if(temporary!=null)RenderTexture.ReleaseTemporary(temporary);
            }
        }

    }

    /// <summary>Gives the deep mine the production bonus of the regular mine.</summary>
    [HarmonyPatch(typeof(ProductionCalculator), "GetBuildingProductionBonus")]
    static class DeepMineYieldBonus
    { static void Postfix(ProductionCalculator __instance,string building,ref float __result){ if(building==DeepMine.Name) __result+=__instance.GetBuildingProductionBonus(DeepMine.Original); } }

    /// <summary>Gives the deep mine the regular mine's extra production bonus.</summary>
    [HarmonyPatch(typeof(ProductionCalculator), "GetBuildingExtraProductionBonus")]
    static class DeepMineSecondaryYieldBonus
    {
        static void Postfix(Building building,bool isExtra,ref float __result)
        {
            // Only for extra products of a deep mine, the regular mine's percentage bonus is added
            // when one is recorded; without an entry the result is unchanged.
            if(isExtra && DeepMine.Is(building) && GameIntegration.G.StateService.Effects.buildingPercentageExtraProductionBonus.TryGetValue(DeepMine.Original,out float bonus))
                __result+=bonus;
        }
    }

    [HarmonyPatch(typeof(EffectsService), "GetBuildingRawProductionRate")]
    static class DeepMineSpeedBonus
    {
        /// <summary>
        /// Swapping the model before the game's method runs makes a deep mine's raw rate come from
        /// the regular mine's model.
        /// </summary>
        static void Prefix(ref BuildingModel buildingModel)
        { if(buildingModel.Name==DeepMine.Name) buildingModel=GameIntegration.Models.GetBuilding(DeepMine.Original); }
    }

    [HarmonyPatch(typeof(EffectsService), "GetBuildingStorageCapacity")]
    static class DeepMineStorageBonus
    { static void Postfix(string building,ref int __result){ if(building==DeepMine.Name&&GameIntegration.G.StateService.Effects.buildingRawStorageBonus.TryGetValue(DeepMine.Original,out int bonus)) __result+=bonus; } }

    /// <summary>
    /// When the regular mine gains storage, each deep mine recalculates its production storage, so
    /// the bonus added by the storage patch applies at once.
    /// </summary>
    [HarmonyPatch(typeof(EffectsService), "GrantBuildingStorageCapacity")]
    static class DeepMineRefreshStorage
    { static void Postfix(string building){ if(building==DeepMine.Original) foreach(var mine in GameIntegration.G.BuildingsService.Mines.Values.Where(DeepMine.Is)) GameIntegration.Call(mine.ProductionStorage,"RecalculateCapacity"); } }

    /// <summary>Adds the regular mine's perks to the deep mine model.</summary>
    [HarmonyPatch(typeof(EffectsService), "GetPerksFor")]
    static class DeepMineBuildingPerks
    { static void Postfix(EffectsService __instance,BuildingModel building,ref List<string> __result){ if(building.Name!=DeepMine.Name)return; __result=(__result??new List<string>()).Concat(__instance.GetPerksFor(GameIntegration.Models.GetBuilding(DeepMine.Original))??new List<string>()).ToList(); } }

    /// <summary>Applies or removes perks of the regular mine on finished deep mines too.</summary>
    [HarmonyPatch]
    static class DeepMineLiveBuildingPerks
    {
        static IEnumerable<System.Reflection.MethodBase> TargetMethods()
        {
            yield return AccessTools.Method(typeof(BuildingPerkEffectModel),"OnApply");
            yield return AccessTools.Method(typeof(BuildingPerkEffectModel),"OnRemove");
        }
        /// <summary>
        /// One postfix serves both targets; __originalMethod tells apply from remove.
        /// </summary>
        static void Postfix(BuildingPerkEffectModel __instance,System.Reflection.MethodBase __originalMethod)
        {
            if(__instance.building.Name!=DeepMine.Original)return;
            // Only finished deep mines receive the perk, iterating an array snapshot rather than
            // the live dictionary.
            foreach(var mine in GameIntegration.G.BuildingsService.Mines.Values.Where(c=>DeepMine.Is(c)&&c.IsFinished()).ToArray())
            {
                if(__originalMethod.Name=="OnApply")__instance.perk.Apply(mine); else __instance.perk.Remove(mine);
            }
        }
    }

    /// <summary>Adds the regular mine's workplace perks to the deep mine.</summary>
    [HarmonyPatch(typeof(WorkplacesService), "GetPerksFor", new Type[]{typeof(string)})]
    static class DeepMineWorkplacePerks
    { static void Postfix(WorkplacesService __instance,string building,ref List<string> __result){ if(building==DeepMine.Name) __result=__result.Concat(__instance.GetPerksFor(DeepMine.Original)).ToList(); } }

    [HarmonyPatch]
    static class DeepMineLiveWorkplacePerks
    {
        static IEnumerable<System.Reflection.MethodBase> TargetMethods()
        {
            yield return AccessTools.Method(typeof(WorkplacesService),"AddPerk",new[]{typeof(BuildingModel),typeof(VillagerPerkModel)});
            yield return AccessTools.Method(typeof(WorkplacesService),"RemovePerk",new[]{typeof(BuildingModel),typeof(VillagerPerkModel)});
        }
        /// <summary>
        /// Mirrors a workplace perk added to or removed from the regular mine onto each villager
        /// that DeepMine.Is accepts, calling the service's apply or remove method picked by the
        /// patched method's name.
        /// </summary>
        static void Postfix(WorkplacesService __instance,BuildingModel building,VillagerPerkModel perk,System.Reflection.MethodBase __originalMethod)
        {
            if(building.Name!=DeepMine.Original)return;
            foreach(var villager in GameIntegration.G.VillagersService.Villagers.Values.Where(DeepMine.Is).ToArray())
                GameIntegration.Call(__instance,__originalMethod.Name=="AddPerk"?"ApplyVillagerPerk":"RemoveVillagerPerk",villager,perk);
        }
    }

    /// <summary>Replaces a deep mine's recipe toggle with a button that switches the mined resource.</summary>
    internal sealed class DeepMineRecipeSelector:MonoBehaviour
    {
        RectTransform choice;Image symbol;Mine mine;
        /// <summary>
        /// Runs on every slot setup; for regular mines it restores the native toggle and hides the
        /// switch button.
        /// </summary>
        internal void Show(Mine value,Button nativeToggle)
        {
            mine=value;
            bool active=DeepMine.Is(mine);
            nativeToggle.gameObject.SetActive(!active);
            if(!active){if(choice!=null)choice.gameObject.SetActive(false);return;}
            // The button is built once per selector and reused, copying the native toggle's
            // anchors, pivot and position so it takes its place.
            if(choice==null)
            {
                var layout=(RectTransform)nativeToggle.transform;
                choice=new GameObject("Deep Mine Resource",typeof(RectTransform),typeof(Image),typeof(Button)).GetComponent<RectTransform>();
                choice.SetParent(layout.parent,false);choice.anchorMin=layout.anchorMin;choice.anchorMax=layout.anchorMax;choice.pivot=layout.pivot;
                choice.anchoredPosition=layout.anchoredPosition;choice.sizeDelta=new Vector2(40,40);
                choice.GetComponent<Image>().color=Color.clear;
                // Inset -20 makes the resource icon 20 units smaller than the 40-unit button, 10
                // per side, while the swap frame fills it.
                symbol=Image("Resource",choice,-20);symbol.preserveAspect=true;
                var swapIcon=Image("Change resource",choice,0);
                swapIcon.sprite=Resources.FindObjectsOfTypeAll<Sprite>().FirstOrDefault(s=>s.name=="FRAME_Swap");swapIcon.preserveAspect=true;
                var switchButton=choice.GetComponent<Button>();switchButton.targetGraphic=swapIcon;
                var colors=switchButton.colors;colors.highlightedColor=new Color(1f,.88f,.55f);colors.pressedColor=new Color(.6f,.48f,.3f);colors.fadeDuration=.08f;switchButton.colors=colors;
                // The listener reads the mine field when clicked, so it acts on whichever mine the
                // slot last showed.
                switchButton.onClick.AddListener(()=>DeepMine.Next(mine));
                choice.gameObject.AddComponent<SimpleTooltipRemoteTrigger>().SetUp(()=>"Choose resource",()=>"Choose which resource to mine. Current jobs finish before switching.");
            }
            // The icon is refreshed on each call from the selected recipe's main product.
            choice.gameObject.SetActive(true);symbol.sprite=mine.GetRecipeModel(DeepMine.Selected(mine)).producedGood.good.icon;
        }
        /// <summary>
        /// Stretches a child image over its parent minus the inset; raycasts are off so clicks
        /// reach the clear root image, the button's hit area.
        /// </summary>
        static Image Image(string name,Transform parent,float inset){var image=new GameObject(name,typeof(RectTransform),typeof(Image)).GetComponent<Image>();var rect=image.rectTransform;rect.SetParent(parent,false);rect.anchorMin=Vector2.zero;rect.anchorMax=Vector2.one;rect.sizeDelta=new Vector2(inset,inset);image.raycastTarget=false;return image;}
    }

    [HarmonyPatch(typeof(MineRecipeSlot), "SetUp", new Type[] { typeof(Mine), typeof(RecipeState) })]
    static class DeepMineRecipePresentation
    {
        static void Postfix(MineRecipeSlot __instance,Mine mine,Button ___toggleButton,TMP_Text ___progressText,Slider ___progressBar)
        {
            (__instance.GetComponent<DeepMineRecipeSelector>()??__instance.gameObject.AddComponent<DeepMineRecipeSelector>()).Show(mine,___toggleButton);
            if(!DeepMine.Is(mine))return;
            // A deep mine has no depletion to show, so the bar is full and labelled "Unlimited".
            ___progressBar.value=___progressBar.maxValue;___progressText.text="Unlimited";
        }
    }
}
