// Stand-in for the game: time, calendar, content, biome, hostility, seasons and trade of a settlement.
using System;
using System.Collections.Generic;
using System.Linq;
using Eremite.Buildings;
using Eremite.Model;
using Eremite.Model.Configs;
using Eremite.Model.State;
using Eremite.WorldMap;
using UniRx;

namespace Eremite
{
    public enum Season
    {
        Drizzle,
        Clearance,
        Storm
    }

    public partial struct GameDate
    {
        public int year;
        public Season season;
    }
}

namespace Eremite.Services
{
    public partial class GameTimeService : Serviceable
    {
        public float Time => UnityEngine.Time.time;
        public float DeltaTime => UnityEngine.Time.deltaTime;
    }

    public partial class CalendarService : Serviceable
    {
        public Dictionary<Season, float> durations = new Dictionary<Season, float>();
        public int year = 1;
        public Season season;

        public GameDate GameDate => new GameDate { year = year, season = season };

        public float GetDuration(Season season)
        {
            return durations[season];
        }
    }

    // Time stands still while any owner holds a lock.
    public partial class TimeScaleService : Serviceable
    {
        public List<object> locks = new List<object>();
        float scaleBeforeLock = 1f;

        public void Lock(object owner, Action onForcedRelease, bool showPause)
        {
            if (locks.Count == 0)
            {
                scaleBeforeLock = UnityEngine.Time.timeScale;
                UnityEngine.Time.timeScale = 0;
            }
            locks.Add(owner);
        }

        public void Release(object owner, bool restoreSpeed)
        {
            if (locks.Remove(owner) && locks.Count == 0 && restoreSpeed)
            {
                UnityEngine.Time.timeScale = scaleBeforeLock;
            }
        }
    }

    public partial class StorageService : Serviceable
    {
        public Dictionary<string, int> goods = new Dictionary<string, int>();

        public int GetAmount(string good)
        {
            return goods.TryGetValue(good, out var amount) ? amount : 0;
        }

        public void Store(Good good, StorageOperationType type)
        {
            goods[good.name] = GetAmount(good.name) + good.amount;
        }

        public void Remove(Good good, StorageOperationType type)
        {
            goods[good.name] = Math.Max(0, GetAmount(good.name) - good.amount);
        }
    }

    public partial class GameContentService : Serviceable
    {
        public HashSet<string> unlockedBuildings = new HashSet<string>();

        public void Unlock(BuildingModel building)
        {
            unlockedBuildings.Add(building.Name);
        }

        public void Lock(BuildingModel building)
        {
            unlockedBuildings.Remove(building.Name);
        }

        public bool IsUnlocked(BuildingModel building)
        {
            return unlockedBuildings.Contains(building.Name);
        }
    }

    public partial class GameSealService : Serviceable
    {
        public bool sealedBiome;

        public bool IsSealedBiome()
        {
            return sealedBiome;
        }
    }

    public partial class ConditionsService : Serviceable
    {
        public bool IsNotRegularGame()
        {
            return StateService.Conditions.isCustomGame;
        }
    }

    public partial class BiomeService
    {
        public BiomeModel Biome;
        public DifficultyModel Difficulty;
        public BlueprintsConfig Blueprints = new BlueprintsConfig();
        public HostilityConfig Hostility = new HostilityConfig();
    }

    public partial class BlueprintsConfig
    {
        public WildcardBlueprint[] wildcards = new WildcardBlueprint[0];
    }

    public partial class WildcardBlueprint
    {
        public BuildingModel building;
    }

    public partial class HostilityConfig
    {
        public HostilityLevel[] levels = new HostilityLevel[0];
    }

    public partial class HostilityLevel
    {
        public int pointsToLeave;
        public EffectModel[] effects = new EffectModel[0];
    }

    // Points within the current level; passing a level's pointsToLeave moves to the next level.
    public partial class HostilityService : Serviceable
    {
        public ReactiveProperty<int> Points = new ReactiveProperty<int>();
        public ReactiveProperty<int> Level = new ReactiveProperty<int>();
        public const string GladesSource = "Glades", HearthsSource = "Hearths";
        public List<EffectModel> activeEffects = new List<EffectModel>();
        List<EffectModel>[] effectsCache;
        List<SeasonalEffectState>[] mysteriesCache;

        public void ChangePoints(int amount)
        {
            var levels = BiomeService.Hostility.levels;
            int points = Points.Value + amount;
            int level = Level.Value;
            while (level < levels.Length - 1 && points >= levels[level].pointsToLeave)
            {
                points -= levels[level].pointsToLeave;
                level++;
            }
            while (points < 0 && level > 0)
            {
                level--;
                points += levels[level].pointsToLeave;
            }
            Points.Value = Math.Max(0, points);
            if (level != Level.Value)
            {
                Level.Value = level;
                RecalculateEffectsFor(level);
            }
        }

        // A source of the settlement's hostility changes by the amount; the points follow to the sources' sum (never below 0).
        public void AddSourcePoints(string source, int amount)
        {
            var sources = StateService.Hostility.sources;
            if (!sources.TryGetValue(source, out var state))
            {
                sources[source] = state = new HostilitySourceState();
            }
            state.points += amount;
            int total = Points.Value;
            for (int i = 0; i < Level.Value; i++)
            {
                total += BiomeService.Hostility.levels[i].pointsToLeave;
            }
            ChangePoints(Math.Max(0, sources.Values.Sum(s => s.points)) - total);
        }

        // At the settlement's start: the levels' effects and mysteries of the current level switched on.
        public void SetUpEffects()
        {
            CacheAllEffects();
            RecalculateEffectsFor(Level.Value);
        }

        // Each level's own effects and the settlement's mysteries that belong to it: the positive ones to the first
        // level, the negative ones one level each, in the order the conditions list them.
        private void CacheAllEffects()
        {
            var levels = BiomeService.Hostility.levels;
            effectsCache = levels.Select(l => l.effects.ToList()).ToArray();
            mysteriesCache = levels.Select(_ => new List<SeasonalEffectState>()).ToArray();
            int negatives = 0;
            foreach (var mystery in StateService.Conditions.seasonalEffects)
            {
                if (StateService.SeasonalEffects.effects.TryGetValue(mystery.name, out var state))
                {
                    mysteriesCache[state.isPositive ? 0 : Math.Min(negatives++, levels.Length - 1)].Add(state);
                }
            }
        }

        // The effects of the levels reached; their mysteries switched on, those of higher levels off.
        private void RecalculateEffectsFor(int level)
        {
            if (effectsCache == null)
            {
                CacheAllEffects();
            }
            activeEffects = effectsCache.Take(level + 1).SelectMany(e => e).ToList();
            for (int i = 0; i < mysteriesCache.Length; i++)
            {
                foreach (var mystery in mysteriesCache[i])
                {
                    GameServices.SeasonEffectsService.Switch(mystery, i <= level);
                }
            }
        }
    }

    public partial class SeasonEffectsService : Serviceable
    {
        // A mystery switched on applies its effect; switched off, the effect is removed.
        public void Switch(SeasonalEffectState effect, bool active)
        {
            if (effect.isActive == active)
            {
                return;
            }
            if (active)
            {
                Settings.simpleSeasonalEffects.First(e => e.Name == effect.model).effect.Apply();
                effect.isActive = true;
            }
            else
            {
                Deactivate(effect);
            }
        }

        private void Deactivate(SeasonalEffectState effect)
        {
            Settings.simpleSeasonalEffects.First(e => e.Name == effect.model).effect.Remove();
            effect.isActive = false;
        }

        private SeasonalEffectState CreateEffectStateFromSimple(string model)
        {
            var effect = Settings.simpleSeasonalEffects.First(e => e.Name == model);
            return new SeasonalEffectState { model = model, isPositive = effect.IsPositive };
        }
    }

    public partial class TradeService : Serviceable
    {
        public Subject<int> OnWaresSold = new Subject<int>();
    }

    public partial class TradeRoutesService : Serviceable
    {
        public TradeRoutesConfig Config => Settings.tradeRoutesConfig;

        public string GetStandingLabelFor(TradeTownState state)
        {
            return Config.standingLevels[state.standingLevel].label;
        }

        // Fills the town's standing level by level up to the configured top.
        public void AddStanding(TradeTownState town, int amount)
        {
            var levels = Config.standingLevels;
            while (amount > 0 && !town.isMaxStanding)
            {
                int step = Math.Min(amount, town.valueForLevelUp);
                town.valueForLevelUp -= step;
                amount -= step;
                if (town.valueForLevelUp > 0)
                {
                    continue;
                }
                town.standingLevel++;
                town.isMaxStanding = town.standingLevel >= levels.Length - 1;
                town.valueForLevelUp = town.isMaxStanding ? 0 : levels[town.standingLevel].valueToAdvance;
            }
        }
    }

    public partial class TradeRoutesGenerator : Serviceable
    {
        public int GetOffersAmount()
        {
            return GameServices.TradeRoutesService.Config.offersAmount;
        }

        public void GenerateMissingOffersFor(TradeTownState town)
        {
            while (town.offers.Count < GetOffersAmount())
            {
                town.offers.Add(new TradeOfferState());
            }
        }
    }
}
