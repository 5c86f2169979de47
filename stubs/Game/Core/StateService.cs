// Stand-in for the game: the settlement's state and the service that holds it.
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Eremite.Model;
using Eremite.Model.State;

namespace Eremite.Services
{
    public partial class StateService : Serviceable
    {
        public GameState State = new GameState();
        public ConditionsState Conditions = new ConditionsState();
        public EngineState Engine = new EngineState();
        public GameObjectivesState GameObjectives = new GameObjectivesState();
        public EffectsState Effects = new EffectsState();
        public StatsState Stats = new StatsState();
        public TradeState Trade = new TradeState();
        public WorldState World = new WorldState();
        public HostilityState Hostility = new HostilityState();
        public CornerstonesState Cornerstones = new CornerstonesState();
        public SeasonalEffectsState SeasonalEffects = new SeasonalEffectsState();
        public ReputationRewardsState ReputationRewards = new ReputationRewardsState();
        public int SavesCount;

        /// <summary>
        /// In this stub, saving only adds one to SavesCount and writes nothing, whereas the game's
        /// service stores the settlement's state.
        /// </summary>
        public async UniTask SaveState()
        {
            SavesCount++;
        }
    }

    public partial class ConditionsState
    {
        public int seed;
        public bool isCustomGame;
        public List<MetaCurrency> rewards = new List<MetaCurrency>();
        public List<SeasonalEffect> seasonalEffects = new List<SeasonalEffect>();
    }

    public partial class EngineState
    {
        public float startTime;
    }

    public partial class GameObjectivesState
    {
        public bool hasWon;
        public bool finished;
    }

    public partial class EffectsState
    {
        public List<string> activeEffects = new List<string>();
        public Dictionary<string, float> buildingProductionBonus = new Dictionary<string, float>();
        public Dictionary<string, float> buildingPercentageExtraProductionBonus = new Dictionary<string, float>();
        public Dictionary<string, float> buildingProductionRate = new Dictionary<string, float>();
        public Dictionary<string, int> buildingRawStorageBonus = new Dictionary<string, int>();
        public Dictionary<string, List<string>> buildingsPerks = new Dictionary<string, List<string>>();
        public Dictionary<string, List<string>> workplacesPerks = new Dictionary<string, List<string>>();
        public Dictionary<ResourceSize, int> rawDepositsChargesBonus = new Dictionary<ResourceSize, int>();
        public int tradeRoutes;
        public int wildcardPicks;
    }

    public partial class StatsState
    {
        public int resourcesRemoved;
        public int depositsRemoved;
        public int depositsChargesUsed;
        public int lakesRemoved;
        public Dictionary<string, int> depositsDepleted = new Dictionary<string, int>();
        public List<GladeDiscoveryRecord> gladesDiscovered = new List<GladeDiscoveryRecord>();
        public List<RelicResolvedRecord> relicsResolved = new List<RelicResolvedRecord>();
    }

    public partial class GladeDiscoveryRecord
    {
        public DangerLevel level;
    }

    public partial class RelicResolvedRecord
    {
        public string model;
        public bool isGladeEvent;
    }

    public partial class TradeState
    {
        public List<TradeTownState> tradeTowns = new List<TradeTownState>();
    }

    public partial class WorldState
    {
        public List<GladeState> glades = new List<GladeState>();
        public List<GladeExplorationState> gladesExploration = new List<GladeExplorationState>();
    }

    public partial class GladeExplorationState
    {
        public GladeState glade;
    }

    public partial class HostilityState
    {
        public Dictionary<string, HostilitySourceState> sources = new Dictionary<string, HostilitySourceState>();
    }

    public partial class HostilitySourceState
    {
        public int points;
    }

    public partial class CornerstonesState
    {
        public int rerollsLeft;
        public int extendsLeft;
        public List<CornerstonePickState> currentPicks = new List<CornerstonePickState>();
    }

    public partial class CornerstonePickState
    {
        public int id;
        public int seed;
        public bool isExtra;
        public GameDate date;
        public List<string> options = new List<string>();
    }

    public partial class SeasonalEffectsState
    {
        public Dictionary<string, SeasonalEffectState> effects = new Dictionary<string, SeasonalEffectState>();
    }
}
