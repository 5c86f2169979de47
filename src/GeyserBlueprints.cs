/*
 * Adds three building models, for Drizzle, Clearance and Storm, cloned from the Biome Grass
 * Spawner and appended to Settings.Buildings. Each one carries a CreateGeyserEffect bound to the
 * one active spring whose water good name contains its season, and that effect asks the springs
 * service to check and create that spring on a field. SetUpPreview replaces the copied prefab's
 * visuals with a script-free copy of the spring and scales the scaffold to the spring's footprint.
 * Seasons already present are skipped, and the Settings building cache is cleared after each
 * addition and once more at the end.
 */
using System.Collections.Generic;
using System.Linq;
using ATS_API.Localization;
using ATS_API.SaveLoading;
using Eremite;
using Eremite.Buildings;
using Eremite.Model;
using Eremite.Model.Effects;
using Eremite.Model.State;
using Eremite.Services;
using HarmonyLib;
using UnityEngine;

namespace Obmevik.ExpandedPostgame {
    sealed class GeyserBlueprints : Serviceable {
        internal static readonly List<string> Names = new List<string>();

        /// <summary>
        /// Expects the construction prefab to have ToRotate/Content and the spring's first prefab
        /// to have Container, and throws InvalidOperationException when either is missing.
        /// </summary>
        static void SetUpPreview(SpawnerModel model, SpringModel spring) {
            var content = model.prefab.transform.Find("ToRotate/Content")
                ?? throw new System.InvalidOperationException("Geyser construction prefab has no visual content root.");
            foreach (Transform child in content) child.gameObject.SetActive(false);
            var source = spring.prefabs[0].transform.Find("Container")
                ?? throw new System.InvalidOperationException("Geyser prefab has no visual container: " + spring.Name);
            var preview = Object.Instantiate(source, content, false);
            preview.name = "Geyser Preview";
            preview.gameObject.SetActive(true);
            var rotate = preview.Find("ToRotate");
            if (rotate != null) rotate.gameObject.SetActive(true);
            // The spring visual uses runtime-only components; removing the scripts leaves only the visual geometry.
            foreach (var behaviour in preview.GetComponentsInChildren<MonoBehaviour>(true))
                Object.DestroyImmediate(behaviour);
            var uiParent = model.prefab.view.UIParent;
            // Centres the UI anchor over the footprint and keeps its height, so a 2x2 spring puts
            // it at local x 1, z 1.
            uiParent.localPosition = new Vector3(spring.size.x * 0.5f, uiParent.localPosition.y, spring.size.y * 0.5f);
            // The inherited builder scaffold is sized for the source spawner. Clone it and scale it to the geyser footprint.
            var animator = model.prefab.GetComponent<SimpleConstructionAnimator>();
            var field = AccessTools.Field(typeof(SimpleConstructionAnimator), "scaffoldingPrefab");
            // Reads the private scaffoldingPrefab by reflection, and when it is null the scaffold
            // step is skipped.
            var scaffolding = (GameObject)field.GetValue(animator);
            if (scaffolding != null) {
                var clone = Object.Instantiate(scaffolding, model.prefab.transform.parent, false);
                clone.name = spring.Name + " Construction Scaffolding";
                // Scales only x and z by the footprint, so a unit-scale scaffold on a 3x2 spring
                // becomes (3, 1, 2).
                clone.transform.localScale = Vector3.Scale(scaffolding.transform.localScale, new Vector3(spring.size.x, 1f, spring.size.y));
                field.SetValue(animator, clone);
            }
        }

        internal static void Register() {
            var source = (SpawnerModel)Settings.GetBuilding("Biome Grass Spawner");
            // New buildings get consecutive orders after the highest order in the source category:
            // if the highest is 12, the three geysers get 13, 14 and 15.
            int order = Settings.Buildings.Where(b => b.category == source.category).Max(b => b.Order) + 1;
            foreach (string season in new[] { "Drizzle", "Clearance", "Storm" }) {
                string name = "obmevik.expandedpostgame_" + season + "Geyser";
                bool exists = Settings.Buildings.Any(b => b.Name == name);
                if (exists) {
                    if (!Names.Contains(name)) Names.Add(name);
                    continue;
                }
                // Single throws unless exactly one active spring has a water good name that
                // contains the season, ignoring case.
                var spring = Settings.Springs.Single(s => s.isActive && s.water.good.Name.IndexOf(season, System.StringComparison.OrdinalIgnoreCase) >= 0);
                var building = Object.Instantiate(source);
                building.name = name;
                AccessTools.Field(typeof(BuildingModel), "order").SetValue(building, order++);
                building.initiallyEssential = false;
                building.canBePicked = false;
                building.dlc = DLCType.None;
                building.maxAmount = 0;
                // Costs a flat 15 Simple Tools, with required-goods scaling turned off.
                building.requiredGoods = new GoodRef[] { new GoodRef { good = GameIntegration.Good("Simple Tools"), amount = 15 } };
                building.blockRequiredGoodsScaling = true;
                building.constructionPerSec = 100f / 50f / 60f;
                building.maxBuilders = 1;
                // Native geyser springs may spawn on dry ground or through wild undergrowth.
                building.allowedTerrains = new[] { FieldType.DryGround, FieldType.WildBush };
                building.size = spring.size;
                // Holds one DryGround entry per footprint field, width times height, so a 2x2
                // spring gets 4.
                building.footprintMap = new FootprintMap { width = spring.size.x, height = spring.size.y, fields = Enumerable.Repeat(FieldType.DryGround, spring.size.x * spring.size.y).ToArray() };
                building.canRotate = false;
                building.canBeMirrored = false;
                building.traversable = false;
                building.repeatable = true;
                building.highlightFarms = false;
                building.icon = spring.Icon;
                building.displayName = LocalizationManager.ToLocaText(GameIntegration.Id, season + "Geyser", "displayName", season + " Geyser", SystemLanguage.English);
                // description is private, so it is set by reflection; both texts are keyed by the
                // season plus Geyser and have English defaults.
                AccessTools.Field(typeof(BuildingModel), "description").SetValue(building, LocalizationManager.ToLocaText(GameIntegration.Id, season + "Geyser", "description", "Create a permanent " + season.ToLowerInvariant() + " geyser. Build a Geyser Pump on it to collect rainwater.", SystemLanguage.English));
                var effect = ScriptableObject.CreateInstance<CreateGeyserEffect>();
                effect.name = name + "_Create";
                effect.Spring = spring;
                building.effects = new EffectModel[] { effect };
                var holder = new GameObject(season + " Geyser Construction Prefab");
                holder.transform.SetParent(Plugin.Instance.transform, false);
                // The holder is made inactive before the prefab is instantiated under it, so the
                // copy is not active in the scene while it is edited.
                holder.SetActive(false);
                building.prefab = Object.Instantiate(source.prefab, holder.transform);
                // Points the copied prefab back at the new model instead of the spawner it was
                // cloned from.
                building.prefab.model = building;
                SetUpPreview(building, spring);
                Settings.Buildings = Settings.Buildings.Concat(new[] { building }).ToArray();
                Names.Add(name);
                var cache = AccessTools.Field(typeof(Settings), "buildingsCache").GetValue(Settings);
                // Nulls the private cache inside buildingsCache so that it no longer holds entries
                // built from the earlier Buildings array.
                AccessTools.Field(cache.GetType(), "cache").SetValue(cache, null);
                Plugin.Instance.Log("Registered experimental " + season + " geyser: " + spring.Name + ", footprint " + spring.size);
            }
            var buildingsCache = AccessTools.Field(typeof(Settings), "buildingsCache").GetValue(Settings);
            // Cleared again after the loop, which also happens when all three geysers already
            // existed.
            AccessTools.Field(buildingsCache.GetType(), "cache").SetValue(buildingsCache, null);
        }
    }

    public sealed class CreateGeyserEffect : BaseSpawnOnEffectModel {
        public SpringModel Spring;
        protected override bool CanSpawnOn(Vector2Int field) { return GameIntegration.G.SpringsService.CanCreateNewSpring(Spring, field); }
        protected override void SpawnOn(Vector2Int field) { GameIntegration.G.SpringsService.CreateNewSpring(Spring, field); }
    }
}
