// Stand-in for the game, host side: its content (Settings), the plainest models and prefabs, blank art.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Eremite.Buildings;
using Eremite.Characters;
using Eremite.Model;
using Eremite.Model.Configs;
using Eremite.Model.Generator;
using Eremite.Model.Meta;
using Eremite.Model.Orders;
using Eremite.Model.Sound;
using Eremite.Services;
using Eremite.WorldMap;
using UnityEngine;

namespace Eremite
{
    public static partial class GameHost
    {
        // UI sprites the game has and the plug-in looks up by name.
        public static readonly string[] SpriteNames =
        {
            "HUD_HostilityIcon", "Housing", "Icon_UI_CategoryFood", "Icon_UI_OrderClothing", "Icon_UI_OrderConvertEvent",
            "Icon_UI_OrderKeepGoods", "Icon_UI_OrderResolve", "Icon_UI_OrderStanding", "Icon_UI_OrderTrade",
            "Icon_UI_OrderUpgradeBuilding", "Icon_UI_OrderWelcomePeople", "Icon_UI_Services", "Monitor_Icon_Blueprint",
            "Icon_UI_Experience", "Icon_WorldMap_SealFragment", "Icon_MetaReward_EmbarkationPoints", "Icon_MetaReward_CornerstoneReroll",
            "Icon_MetaReward_BlueprintChoice", "Icon_MetaReward_MoreTradeRoutes", "Icon_TradeRoutesButton", "Icon_Lock",
            "Icon_PrestigeMod_PrestigiousExpedition", "Icon_Spec_Forest_64x64", "FRAME_Swap", "Indicator Arrow Up",
            "ForbiddenMark Icon", "Upgrade Frame Completed"
        };
        public static readonly string[] GoodNames =
        {
            "Wood", "Planks", "Bricks", "Fabric", "Dye", "Simple Tools", "Amber", "[Food Processed] Biscuits", "[Food Processed] Pie", "Flour", "Grain", "Coal", "Oil",
            "Stone", "Meat", "Fish", "Berries", "Herbs", "Reed", "Ale", "Wine", "Coats", "Boots", "Blight Fuel", "Parts", "Training Gear",
            "Pack of Provisions", "Pack of Trade Goods", "Pack of Luxury Goods", "Pack of Building Materials", "Pack of Crops", "Drizzle Water", "Clearance Water", "Storm Water"
        };
        // The gathering camps: name, what the camp gathers (also a large deposit in the biome).
        private static readonly (string camp, string good)[] camps =
            { ("Trapper's Camp", "Meat"), ("Forager's Camp", "Berries"), ("Herbalist's Camp", "Herbs"), ("Stonecutter's Camp", "Stone"), ("Harvester Camp", "Reed") };

        public static Texture2D Blank;
        public static Material BuildingMaterial;
        public static EffectModel[] PrestigeModifiers;
        private static Mesh mesh;
        private static MetaConfig metaConfig;
        private static Transform prefabs;
        private static Settings content;

        private static Settings BuildContent()
        {
            content = Model<Settings>("Settings");
            Blank = new Texture2D(4, 4) { name = "Placeholder" };
            BuildingMaterial = new Material(Shader.Find("Lit")) { name = "Building" };
            BuildingMaterial.SetTexture("_MainTex", Blank);
            BuildingMaterial.SetColor("_Color", Color.white);
            mesh = new Mesh { name = "Placeholder", vertices = new[] { Vector3.zero, Vector3.right, Vector3.forward }, triangles = new[] { 0, 1, 2 } };
            mesh.RecalculateBounds();
            var holder = new GameObject("Game Prefabs");
            holder.SetActive(false);
            prefabs = holder.transform;
            foreach (var name in SpriteNames) Icon(name);
            content.Goods = GoodNames.Select(name => Named<GoodModel>(name, m => { m.displayName = Text(name); m.icon = Icon("Icon_Good_" + name); m.canBeBurned = name is "Wood" or "Coal" or "Oil"; })).ToArray();
            var grade = Named<GradeModel>("Grade 1", g => g.level = 1);
            var category = Model<BuildingCategoryModel>("Production");

            var academy = Building<InstitutionModel, Institution>("Academy", category, "Bat Academy");
            content.Institutions = new[] { academy };
            var woodcutters = Building<CampModel, Camp>("Woodcutters Camp", category);
            woodcutters.recipes = new[] { Recipe<CampRecipeModel>("Wood", grade, (r, good) => r.refGood = good) };
            woodcutters.prefab.gameObject.AddComponent<Buildings.Scaffoldings.ScaffoldingConstructionAnimator>();
            var mine = Building<MineModel, Mine>("Mine", category);
            mine.recipes = new[] { "Coal", "Stone" }.Select(g => Recipe<MineRecipeModel>(g, grade, (r, good) => r.producedGood = good)).ToArray();
            var charges = Effect<MineChargesBuildingPerkModel>("Deeper Shafts");
            charges.amount = 10;
            var sturdier = Effect<CompositeBuildingPerkModel>("Sturdier Shafts");
            sturdier.nestedPerks = new[] { charges, Effect<BuildingPerkModel>("Better Picks") };
            mine.levels = new[] { new BuildingLevelModel { requiredGoods = new[] { Ref("Planks", 10) }, options = new BuildingPerkModel[] { charges, sturdier } } };
            foreach (var (camp, good) in camps)
                Building<GathererHutModel, GathererHut>(camp, category).recipes = new[] { Recipe<GathererHutRecipeModel>(good, grade, (r, g) => r.refGood = g) };
            // Only a source of recipes here, never built.
            content.Buildings = content.Buildings.Append(Named<FishingHutModel>("Fishing Hut", f =>
                { f.canBePicked = false; f.recipes = new[] { Recipe<FishingHutRecipeModel>("Fish", grade, (r, good) => r.refGood = good) }; })).ToArray();
            var grass = Building<SpawnerModel, Spawner>("Biome Grass Spawner", category);
            grass.canBePicked = false;
            var scaffolding = Art("Scaffolding", prefabs);
            Set(grass.prefab.gameObject.AddComponent<SimpleConstructionAnimator>(), "scaffoldingPrefab", scaffolding);
            content.Springs = new[] { "Drizzle", "Clearance", "Storm" }.Select(season => Named<SpringModel>(season + " Spring", s =>
            {
                s.displayName = Text(s.name); s.icon = Icon("Icon_" + s.name); s.water = Ref(season + " Water", 1); s.size = new Vector2Int(2, 2);
                var prefab = new GameObject(s.name);
                prefab.transform.SetParent(prefabs, false);
                Art("ToRotate", Art("Container", prefab.transform).transform);
                s.prefabs = new[] { prefab };
            })).ToArray();
            content.Automatons = new[] { Named<AutomatonModel>("Automaton", a => { a.behaviour = ActorTaskType.ExtractResources; a.occupiesWorkplace = true; a.icon = Icon("Icon_Automaton"); a.displayName = Text("Automaton"); }) };

            content.Races = new[] { Named<RaceModel>("Human"), Named<RaceModel>("Beaver", r => r.cutsTreesInBatches = true) };
            content.NaturalResources = new[] { "Common Tree", "Old Tree" }.Select(name => Resource<NaturalResourceModel>(name, "Wood", grade)).ToArray();
            content.Lakes = new[] { Resource<LakeModel>("Fish Lake", "Fish", grade) };
            content.ResourcesDeposits = camps.Select(c => Resource<ResourceDepositModel>("Large " + c.good + " Deposit", c.good, grade)).ToArray();
            AddProductionEffects();
            var forest = Named<BiomeModel>("Forest", b =>
            {
                b.mapResources.resourcesRules = content.NaturalResources.Select(t => new ResourceRuleModel { resource = t }).ToArray();
                b.gladesDeposits = new GladesDepositsModel { levels = new[] { new DepositsLevelModel { chances = content.ResourcesDeposits.Concat<ResourceModel>(content.Lakes).Select(d => new DepositChance { amount = 1, deposit = d }).ToArray() } } };
                var cornerstones = Model<EffectsTableModel>("Cornerstones");
                cornerstones.effects = new[] { EffectRarity.Rare, EffectRarity.Epic, EffectRarity.Legendary }.Select(Cornerstone).ToArray();
                b.seasons.SeasonRewards = new[] { new SeasonRewardModel { effectsTable = cornerstones } };
            });
            var tutorial = Object.Instantiate(forest);
            tutorial.name = "Tutorial";
            tutorial.isTutorialBiome = true;
            content.biomes = new[] { forest, tutorial };

            var sound = new SoundRef { sounds = new[] { new SoundModel("Relic Resolved") } };
            content.Relics = new[]
            {
                Relic("Dangerous Glade Event", DangerLevel.Dangerous, sound), Relic("Forbidden Glade Event", DangerLevel.Forbidden, sound), Relic("Ruins", DangerLevel.None, null)
            };
            Building<BuildingModel, Hearth>("Hearth", category).canBePicked = false;
            PlainBlueprints(category);
            content.simpleSeasonalEffects = new[] { ("Clear Skies", true), ("Heavy Rain", false), ("Warm Winds", true), ("Thick Fog", false), ("Gentle Breeze", true) }.Select(e => Named<SimpleSeasonalEffectModel>(e.Item1, s =>
                { s.displayName = Text(s.name); s.isPositive = e.Item2; s.isInCustomMode = true; s.effect = Effect<EffectModel>(s.name + " Effect"); })).ToArray();
            content.traders = new[] { Named<TraderModel>("Trader", t => t.merchandise = new[] { new TraderMerch { Chance = 1, reward = Effect<EffectModel>("Trader Perk", EffectRarity.Uncommon) } }) };
            content.altarEffects = new[] { Named<AltarEffectModel>("Altar Effect", a => a.upgradedEffect = Effect<EffectModel>("Stormforged Perk", EffectRarity.Legendary)) };
            content.hubsTiers = new[] { 1, 2 }.Select(tier => new HubTierModel { effect = Effect<EffectModel>("Hearth Tier " + tier) }).ToArray();
            content.ordersTiers = new[] { Model<OrderTierModel>("Order Tier 1") };
            content.tradeRoutesConfig = Named<TradeRoutesConfig>("Trade Routes", t => { t.offersAmount = 2; t.routesAmount = 2; t.routeTime = 60; t.standingPerRoute = 25;
                t.standingLevels = new[] { 10, 20, 30, 40, 50, 0 }.Select((value, level) => new TradeStandingLevel { valueToAdvance = value, label = "Standing " + level }).ToArray(); });
            Effect<GoodsEffectModel>("Goods Reward").label = Model<LabelModel>("Goods");
            Effect<ReputationEffectModel>("Order Reputation").amount = 1;
            PrestigeModifiers = Enumerable.Range(1, 20).Select(level => Effect<EffectModel>("Prestige Modifier " + level)).ToArray();
            content.metaCurrencies = new[] { "Coins", "Supplies" }.Select(name => Named<MetaCurrencyModel>(name, m => { m.displayName = Text(name); m.icon = Icon("Icon_" + name); })).ToArray();
            metaConfig = Named<MetaConfig>("Meta Config", m => { m.expPerReputationPoint = 10; m.expForVictory = 100; m.levels = Enumerable.Range(1, 10).Select(l => new LevelModel { expCeiling = 100 * l }).ToArray(); });
            VictoryContent();

            EssentialBuildings();
            content.recipes = content.Buildings.SelectMany(Recipes).ToArray();
            content.gatherersHutsRecipes = content.recipes.OfType<GathererHutRecipeModel>().ToArray();
            return content;
        }

        // The biome's cornerstones: the epic one pays for each tree cut down, the legendary one for each deposit used up.
        private static EffectModel Cornerstone(EffectRarity rarity)
        {
            var name = rarity + " Cornerstone";
            if (rarity == EffectRarity.Epic)
            {
                var trees = Effect<Model.Effects.NaturalResourceDepletedEffectModel>(name, rarity);
                trees.reward = Ref("Amber", 1);
                return trees;
            }
            if (rarity == EffectRarity.Legendary)
            {
                var deposits = Effect<Model.Effects.DepositDepletedEffectModel>(name, rarity);
                deposits.reward = Ref("Amber", 1);
                return deposits;
            }
            return Effect<EffectModel>(name, rarity);
        }

        // A glade event or ruin: a building villagers investigate, not a blueprint.
        private static RelicModel Relic(string name, DangerLevel level, SoundRef sound)
        {
            var relic = Building<RelicModel, Relic>(name, Model<BuildingCategoryModel>("Relics"));
            relic.canBePicked = false;
            relic.isGladeEvent = level != DangerLevel.None;
            relic.dangerLevel = level;
            relic.resolvedSound = sound;
            relic.investigationTime = 10;
            return relic;
        }

        private static DifficultyModel Difficulty(int prestige) => Named<DifficultyModel>(prestige > 0 ? "Prestige " + prestige : "Veteran", d =>
            { d.prestigeLevel = prestige; d.sealFramentsForWin = 1; d.modifiers = PrestigeModifiers; });

        private static T Model<T>(string name) where T : ScriptableObject
        {
            var model = ScriptableObject.CreateInstance<T>();
            model.name = name;
            return model;
        }

        private static T Named<T>(string name, System.Action<T> setUp = null) where T : ScriptableObject
        {
            var model = Model<T>(name);
            setUp?.Invoke(model);
            return model;
        }

        private static LocaText Text(string text) => new LocaText { key = text, Text = text };

        private static Sprite Icon(string name)
        {
            var sprite = Sprite.Create(Blank, new Rect(0, 0, Blank.width, Blank.height), new Vector2(.5f, .5f));
            sprite.name = name;
            return sprite;
        }

        private static GoodRef Ref(string good, int amount) => new GoodRef { good = content.Goods.First(g => g.Name == good), amount = amount };

        private static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

        private static T Effect<T>(string name, EffectRarity rarity = EffectRarity.None) where T : EffectModel
        {
            var effect = Model<T>(name);
            effect.rarity = rarity;
            effect.icon = Icon("Icon_" + name);
            var texts = typeof(EffectModel);
            texts.GetField("displayName", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(effect, Text(name));
            texts.GetField("description", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(effect, Text(name + "."));
            content.effects = content.effects.Append(effect).ToArray();
            return effect;
        }

        private static T Recipe<T>(string good, GradeModel grade, System.Action<T, GoodRef> produces) where T : RecipeModel => Named<T>(good + " Recipe", r =>
            { r.productionTime = 10; r.grade = grade; r.gradeDesc = Text("Grade 1"); produces(r, Ref(good, 1)); });

        private static T Resource<T>(string name, string good, GradeModel grade) where T : ResourceModel => Named<T>(name, r =>
        {
            r.displayName = Text(name); r.icon = Icon("Icon_" + name); r.type = ResourceSize.Large; r.size = r is NaturalResourceModel ? Vector2Int.one : new Vector2Int(2, 2);
            r.charges = 10; r.minGradeToCollect = grade; r.production = Ref(good, 1); r.prefabs = new[] { Art(name, prefabs) };
        });

        // A model with a prefab of the game's hierarchy: art (a mesh in the building material) under ToRotate/Content,
        // whose construction animator raises it from below.
        private static TModel Building<TModel, TBuilding>(string name, BuildingCategoryModel category, string art = null)
            where TModel : BuildingModel where TBuilding : Building
        {
            var model = Model<TModel>(name);
            model.displayName = Text(name);
            model.icon = Icon("Icon_" + name);
            model.category = category;
            model.size = new Vector2Int(2, 2);
            model.footprintMap = new FootprintMap { width = 2, height = 2, fields = Enumerable.Repeat(FieldType.BuildingOccupied, 4).ToArray() };
            model.allowedTerrains = new[] { FieldType.Grass, FieldType.DryGround };
            if (model is ProductionBuildingModel production) production.workplaces = new[] { new WorkplaceModel(), new WorkplaceModel() };
            var building = Buildings.Building.CreatePrefab<TBuilding>(model, prefabs);
            var visual = building.view.RotationParent.Find("Content");
            Art(art ?? name + " Model", visual);
            building.view.RotationParent.Find("Entrance").localPosition = new Vector3(1, 0, 0);
            var animator = building.gameObject.AddComponent<ConstructionAnimator>();
            Set(animator, "buildingParent", visual);
            Set(animator, "unconstructedPosition", -Vector3.up);
            content.Buildings = content.Buildings.Append(model).ToArray();
            return model;
        }

        private static IEnumerable<RecipeModel> Recipes(BuildingModel building) => building switch
        {
            CampModel camp => camp.recipes, GathererHutModel hut => hut.recipes, FishingHutModel fish => fish.recipes, MineModel mine => mine.recipes,
            _ => Enumerable.Empty<RecipeModel>()
        };

        // A child object showing the placeholder mesh in the building material.
        private static GameObject Art(string name, Transform parent)
        {
            var art = new GameObject(name);
            art.transform.SetParent(parent, false);
            art.AddComponent<MeshFilter>().sharedMesh = mesh;
            art.AddComponent<MeshRenderer>().sharedMaterial = BuildingMaterial;
            return art;
        }
    }
}
