// Stand-in for the game: its services and the base class that reaches them.
using Eremite.Controller;
using Eremite.Model;
using Eremite.Services.Meta;
using Eremite.WorldMap;

namespace Eremite
{
    // Content access for the game's models.
    public static partial class SO
    {
        public static Settings Settings => MainController.Instance.Settings;
    }
}

namespace Eremite.Services
{
    public partial class Serviceable
    {
        public static IGameServices GameServices => GameController.Instance.GameServices;
        public static MainController Controller => MainController.Instance;
        public static Settings Settings => MainController.Instance.Settings;
        public static AppPrefabs Prefabs => MainController.Instance.Prefabs;
        public static MetaStateService MetaStateService => MainController.Instance.MetaStateService;
        public static WorldStateService WorldStateService => MainController.Instance.WorldStateService;
        public static MetaEconomyService MetaEconomyService => MainController.Instance.MetaEconomyService;
        public static IronmanService IronmanService => MainController.Instance.IronmanService;
        public static TutorialService TutorialService => MainController.Instance.TutorialService;
        public static TwitchService TwitchService => MainController.Instance.TwitchService;
        public static TooltipsService TooltipsService => MainController.Instance.TooltipsService;
        public static bool IsIronman => IronmanService.IsIronman();
        public static BiomeModel Biome => GameServices.BiomeService.Biome;
        public static float GameTime => GameServices.GameTimeService.Time;
        public static StateService StateService => GameServices.StateService;
        public static EffectsService EffectsService => GameServices.EffectsService;
        public static StorageService StorageService => GameServices.StorageService;
        public static ReputationService ReputationService => GameServices.ReputationService;
        public static GameContentService GameContentService => GameServices.GameContentService;
        public static BuildingsService BuildingsService => GameServices.BuildingsService;
        public static ResolveService ResolveService => GameServices.ResolveService;
        public static BiomeService BiomeService => GameServices.BiomeService;
        public static MapService MapService => GameServices.MapService;
        public static GladesService GladesService => GameServices.GladesService;
        public static OreService OreService => GameServices.OreService;
    }

    public partial interface IGameServices
    {
        bool Loaded { get; }
        StateService StateService { get; }
        BuildingsService BuildingsService { get; }
        VillagersService VillagersService { get; }
        StorageService StorageService { get; }
        ReputationService ReputationService { get; }
        ReputationRewardsService ReputationRewardsService { get; }
        ResolveService ResolveService { get; }
        GameTimeService GameTimeService { get; }
        CalendarService CalendarService { get; }
        TimeScaleService TimeScaleService { get; }
        GameContentService GameContentService { get; }
        GameSealService GameSealService { get; }
        ConditionsService ConditionsService { get; }
        BiomeService BiomeService { get; }
        HostilityService HostilityService { get; }
        TradeService TradeService { get; }
        TradeRoutesService TradeRoutesService { get; }
        EffectsService EffectsService { get; }
        ProductionCalculator ProductionCalculator { get; }
        WorkplacesService WorkplacesService { get; }
        CornerstonesService CornerstonesService { get; }
        GladesService GladesService { get; }
        OrdersService OrdersService { get; }
        SeasonEffectsService SeasonEffectsService { get; }
        ConstructionService ConstructionService { get; }
        SpringsService SpringsService { get; }
        MapService MapService { get; }
        OreService OreService { get; }
    }

    // One instance of each service of a running settlement.
    public partial class GameServices : IGameServices
    {
        public bool Loaded { get; set; }
        public StateService StateService { get; set; } = new StateService();
        public BuildingsService BuildingsService { get; set; } = new BuildingsService();
        public VillagersService VillagersService { get; set; } = new VillagersService();
        public StorageService StorageService { get; set; } = new StorageService();
        public ReputationService ReputationService { get; set; } = new ReputationService();
        public ReputationRewardsService ReputationRewardsService { get; set; } = new ReputationRewardsService();
        public ResolveService ResolveService { get; set; } = new ResolveService();
        public GameTimeService GameTimeService { get; set; } = new GameTimeService();
        public CalendarService CalendarService { get; set; } = new CalendarService();
        public TimeScaleService TimeScaleService { get; set; } = new TimeScaleService();
        public GameContentService GameContentService { get; set; } = new GameContentService();
        public GameSealService GameSealService { get; set; } = new GameSealService();
        public ConditionsService ConditionsService { get; set; } = new ConditionsService();
        public BiomeService BiomeService { get; set; } = new BiomeService();
        public HostilityService HostilityService { get; set; } = new HostilityService();
        public TradeService TradeService { get; set; } = new TradeService();
        public TradeRoutesService TradeRoutesService { get; set; } = new TradeRoutesService();
        public EffectsService EffectsService { get; set; } = new EffectsService();
        public ProductionCalculator ProductionCalculator { get; set; } = new ProductionCalculator();
        public WorkplacesService WorkplacesService { get; set; } = new WorkplacesService();
        public CornerstonesService CornerstonesService { get; set; } = new CornerstonesService();
        public GladesService GladesService { get; set; } = new GladesService();
        public OrdersService OrdersService { get; set; } = new OrdersService();
        public SeasonEffectsService SeasonEffectsService { get; set; } = new SeasonEffectsService();
        public ConstructionService ConstructionService { get; set; } = new ConstructionService();
        public SpringsService SpringsService { get; set; } = new SpringsService();
        public MapService MapService { get; set; } = new MapService();
        public OreService OreService { get; set; } = new OreService();
    }
}
