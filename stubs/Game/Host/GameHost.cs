// Stand-in for the game, host side: the application's start, a settlement's start, its frames, victory, save and reload.
using System.Collections.Generic;
using System.Linq;
using ATS_API.SaveLoading;
using Cysharp.Threading.Tasks;
using Eremite.Buildings;
using Eremite.Controller;
using Eremite.Map;
using Eremite.Model;
using Eremite.Model.State;
using Eremite.Services;
using Eremite.View.HUD.Result;
using UnityEngine;

namespace Eremite
{
    // What the game does around the plug-in; the example and the tests share it.
    public static partial class GameHost
    {
        public const int MapSize = 48, ReputationToWin = 20;
        private static HashSet<GameObject> appRoots;

        public static Settings Settings => MainController.Instance.Settings;
        public static GameServices Services => (GameServices)GameController.Instance.GameServices;

        // The application with its content; once.
        public static void LoadContent()
        {
            if (MainController.Instance != null) return;
            MainController.Instance = new MainController { Settings = BuildContent() };
            MainController.Instance.IronmanService.MetaConfig = metaConfig;
            MainController.Instance.MetaStateService.Level.targetExp = metaConfig.levels[0].expCeiling;
        }

        // A fresh settlement (the previous one left): new services and state, biome, difficulty, map, calendar.
        public static GameServices StartSettlement(bool ironman = false, bool tutorial = false, bool sealedBiome = false, int prestige = 0, int seed = 1)
        {
            LoadContent();
            Leave();
            var services = new GameServices();
            GameController.Instance = new GameController(services);
            MainController.Instance.IronmanService.Active = ironman;
            services.StateService.Conditions.seed = seed;
            services.StateService.Engine.startTime = Time.realtimeSinceStartup;
            services.GameSealService.sealedBiome = sealedBiome;
            var biome = services.BiomeService;
            biome.Biome = Settings.biomes.First(b => b.isTutorialBiome == tutorial);
            biome.Difficulty = Difficulty(prestige);
            biome.Blueprints.wildcards = Settings.Buildings.Where(b => b.canBePicked).Select(b => new WildcardBlueprint { building = b }).ToArray();
            biome.Hostility.levels = Enumerable.Range(0, 6).Select(_ => new HostilityLevel { pointsToLeave = 100 }).ToArray();
            for (int x = 0; x < MapSize; x++)
                for (int y = 0; y < MapSize; y++)
                    services.MapService.fields[new Vector2Int(x, y)] = new Field { Type = x < MapSize / 2 ? FieldType.Grass : FieldType.DryGround };
            services.CalendarService.durations = new Dictionary<Season, float> { [Season.Drizzle] = 120, [Season.Clearance] = 240, [Season.Storm] = 120 };
            services.ReputationService.ReputationToWin = ReputationToWin;
            UnlockStartingBuildings();
            ModdedSaveManager.BeginSettlement();
            foreach (var modifier in biome.Difficulty.modifiers.Take(prestige)) modifier.Apply();
            GenerateMap(services, seed);
            services.StateService.Conditions.rewards = Settings.metaCurrencies.Select(c => new MetaCurrency(c.Name, 40)).ToList();
            // The settlement's scene: normal speed, its HUD.
            Time.timeScale = 1f;
            ShowHud();
            CreateOrdersViews();
            CreateBuildingViews();
            CreateMapViews();
            services.Loaded = true;
            return services;
        }

        // Frames of the engine, each with the game's own per-frame work.
        public static void Frame(int frames = 1, float deltaTime = 0.1f)
        {
            for (int i = 0; i < frames; i++)
            {
                EngineHost.Frame(deltaTime);
                if (!GameController.IsGameActive) continue;
                Services.ReputationService.ResolveCalculator.Update();
                Services.ReputationRewardsService.Update();
                Services.TradeRoutesService.Update();
                CheckAlerts();
            }
        }

        // The game's victory: reputation reaches the win threshold.
        public static void Win()
        {
            var reputation = Services.ReputationService;
            reputation.AddReputationPoints(reputation.ReputationToWin - reputation.Reputation, ReputationChangeSource.Quest, "Victory");
        }

        // The game saves (and the modding API with it), then loads the save: a new game state, the saved mod data.
        public static void SaveAndReload()
        {
            Services.StateService.SaveState().Forget();
            ModdedSaveManager.SaveAll();
            Services.StateService.State = new GameState();
            ModdedSaveManager.ReloadSaved();
        }

        // Back to the world map: the settlement's scene goes (every root object made since the first settlement began).
        public static void Leave()
        {
            appRoots ??= Roots().ToHashSet();
            foreach (var root in Roots().Where(r => !appRoots.Contains(r))) Object.DestroyImmediate(root);
            if (GameController.Instance != null) Services.EffectsService.RemoveTrackers();
            GameController.Instance = null;
        }

        // Places a building of the model at the field through the game's own path (null where it can't stand).
        public static Building Place(string model, Vector2Int field, int rotation = 0)
        {
            if (!CanBuild(Settings.GetBuilding(model))) return null;
            var building = new BuildingCreator().CreateBuilding(Settings.GetBuilding(model), rotation);
            building.SetPosition(field.ToWorld());
            ShowPlanOverlays(building);
            if (building.CanBePlaced()) building.ManualPlacingFinished();
            else { Object.DestroyImmediate(building.gameObject); building = null; }
            HidePlanOverlays();
            return building;
        }

        private static IEnumerable<GameObject> Roots() => Object.FindObjectsOfType<GameObject>(true).Where(g => g.transform.parent == null);
    }
}
