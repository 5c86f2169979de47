// Stand-in for the game: its controllers.
using Cysharp.Threading.Tasks;
using Eremite.Model;
using Eremite.Services;
using Eremite.Services.Meta;

namespace Eremite.Controller
{
    // The running settlement; Instance is null on the world map.
    public partial class GameController
    {
        public static GameController Instance;
        public static bool IsGameActive => Instance != null;
        public IGameServices GameServices;

        public GameController(IGameServices services)
        {
            GameServices = services;
        }
    }

    // The application: content, prefabs and the services that outlive a settlement.
    public partial class MainController
    {
        public static MainController Instance;
        public Settings Settings;
        public AppPrefabs Prefabs = new AppPrefabs();
        public MetaStateService MetaStateService = new MetaStateService();
        public WorldStateService WorldStateService = new WorldStateService();
        public MetaEconomyService MetaEconomyService = new MetaEconomyService();
        public IronmanService IronmanService = new IronmanService();
        public TutorialService TutorialService = new TutorialService();
        public TwitchService TwitchService = new TwitchService();
        public TooltipsService TooltipsService = new TooltipsService();
        public bool IsWorldMapLoaded;

        // Leaves the settlement for the world map.
        public async UniTask LoadWorldMap()
        {
            GameHost.Leave();
            IsWorldMapLoaded = true;
        }
    }

    public partial class AppPrefabs
    {
        public UnityEngine.Material UIGreyscaleMaterial;
    }

    public partial class RoadPlanner { }
}
