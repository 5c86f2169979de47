// Stand-in for the game: the services that outlive a settlement (meta progression, world cycle).
using System.Collections.Generic;
using Eremite.Model;
using Eremite.Model.Configs;
using Eremite.Model.State;

namespace Eremite.Services.Meta
{
    public partial class MetaStateService : Serviceable
    {
        public GameplayState Gameplay = new GameplayState();
        public LevelState Level = new LevelState();
        public EconomyState Economy = new EconomyState();
        public int SavesCount;

        /// <summary>
        /// In this stub saving only counts the calls and writes nothing, unlike the game, whose
        /// meta state service writes the meta progression to its save.
        /// </summary>
        public void SaveState()
        {
            SavesCount++;
        }
    }

    public partial class GameplayState
    {
        public bool hasActiveGame;
    }

    public partial class EconomyState
    {
        public int currentCycleExp;
        public Dictionary<string, int> currencies = new Dictionary<string, int>();
    }

    public partial class WorldStateService : Serviceable
    {
        public CycleState Cycle = new CycleState();
        public CycleEffectsState CycleEffects = new CycleEffectsState();
        public int SavesCount;

        /// <summary>
        /// In this stub saving only counts the calls and writes nothing, unlike the game, whose
        /// world state service writes the cycle state to its save.
        /// </summary>
        public void SaveState()
        {
            SavesCount++;
        }
    }

    public partial class CycleState
    {
        public int year;
        public int sealFragments;
        public int totalSealFragments;
    }

    public partial class CycleEffectsState
    {
        public int bonusPreparationPoints;
    }

    public partial class MetaEconomyService : Serviceable
    {
        public void Add(MetaCurrency currency)
        {
            var currencies = MetaStateService.Economy.currencies;
            currencies[currency.name] = (currencies.TryGetValue(currency.name, out var amount) ? amount : 0) + currency.amount;
        }

        public bool IsLastLevel(LevelState level)
        {
            return level.level >= IronmanService.MetaConfig.levels.Length - 1;
        }
    }
}

namespace Eremite.Services
{
    public partial class IronmanService
    {
        public MetaConfig MetaConfig;
        public bool Active;

        public bool IsIronman()
        {
            return Active;
        }
    }

    public partial class TutorialService : Serviceable
    {
        public bool IsAnyTutorial(WorldMap.BiomeModel biome)
        {
            return biome.isTutorialBiome;
        }
    }

    public partial class TwitchService : Serviceable
    {
        int lastId;

        public int GetUniqueTwitchId()
        {
            return ++lastId;
        }
    }

    public partial class TooltipsService : Serviceable
    {
        public T Get<T>() where T : UnityEngine.Object
        {
            return System.Linq.Enumerable.FirstOrDefault(UnityEngine.Object.FindObjectsOfType<T>(true));
        }
    }
}
