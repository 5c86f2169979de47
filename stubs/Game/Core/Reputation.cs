// Stand-in for the game: reputation, resolve, blueprint and cornerstone picks, orders.
using System;
using System.Collections.Generic;
using System.Linq;
using Eremite.Buildings;
using Eremite.Model;
using Eremite.Model.Effects;
using Eremite.Model.Orders;
using Eremite.Model.State;
using UniRx;

namespace Eremite.Services
{
    public partial class ReputationService : Serviceable
    {
        public float Reputation;
        public int ReputationToWin;
        public ResolveReputationCalculator ResolveCalculator = new ResolveReputationCalculator();

        public int GetReputationToWin()
        {
            return ReputationToWin;
        }

        public bool IsGameFinished()
        {
            return StateService.GameObjectives.finished;
        }

        public bool IsValidReputationGain(float amount)
        {
            return amount > 0 && !IsGameFinished();
        }

        public void AddReputationPoints(float amount, ReputationChangeSource type, string reason)
        {
            if (!IsValidReputationGain(amount))
            {
                return;
            }
            Reputation = Math.Min(ReputationToWin, Reputation + amount);
            if (Reputation >= ReputationToWin)
            {
                GameWon();
            }
        }

        public void GameWon()
        {
            StateService.GameObjectives.hasWon = true;
            StateService.GameObjectives.finished = true;
            GrantVictoryRewards();
            UnityEngine.Object.FindObjectOfType<Eremite.View.HUD.Result.GameResultPopup>(true)?.Show(true);
        }
    }

    // Turns each species' resolve above its threshold into reputation over time.
    public partial class ResolveReputationCalculator : Serviceable
    {
        public float reputationPerResolvePoint = 0.01f;

        public void Update()
        {
            float change = GetDisplayableReputationChange() * GameServices.GameTimeService.DeltaTime;
            if (GameServices.ReputationService.IsValidReputationGain(change))
            {
                GameServices.ReputationService.AddReputationPoints(change, ReputationChangeSource.Resolve, "Resolve");
            }
        }

        // Reputation per second from resolve.
        public float GetDisplayableReputationChange()
        {
            if (GameServices.ReputationService.IsGameFinished())
            {
                return 0;
            }
            var resolve = ResolveService;
            return resolve.resolve.Sum(r => Math.Max(0, r.Value - resolve.GetThresholdFor(r.Key))) * reputationPerResolvePoint;
        }
    }

    public partial class ResolveService : Serviceable
    {
        public Dictionary<string, float> resolve = new Dictionary<string, float>();
        public Dictionary<string, float> thresholds = new Dictionary<string, float>();

        public float GetResolveFor(string race)
        {
            return resolve.TryGetValue(race, out var value) ? value : 0;
        }

        public int GetRoundedResolveFor(string race)
        {
            return (int)Math.Round(GetResolveFor(race));
        }

        public float GetThresholdFor(string race)
        {
            return thresholds.TryGetValue(race, out var value) ? value : 0;
        }
    }

    public partial class BuildingConditionChecker : Serviceable
    {
        public bool CanBePicked(BuildingModel building)
        {
            return building.HasAccessTo() && !GameContentService.IsUnlocked(building);
        }
    }

    // Blueprint picks granted by reputation (regular) or by effects and purchases (wild).
    public partial class ReputationRewardsService : Serviceable
    {
        public int regularRewardsToCollect;
        public int rerollsLeft;
        public int extendsLeft;
        readonly Random random = new Random();

        ReputationRewardsState State => StateService.ReputationRewards;

        public void GrantWildPick()
        {
            State.wildPicksLeft++;
            if (State.currentPick == null)
            {
                State.currentPick = CreateNextPicks();
            }
        }

        public ReputationPickState CreateNextPicks()
        {
            if (CountRegularRewardsToCollect() > 0)
            {
                return CreatePickWith(Draw(3, new List<ReputationReward>()), false);
            }
            return State.wildPicksLeft > 0 ? CreatePickWith(Draw(3, new List<ReputationReward>()), true) : null;
        }

        private int CountRegularRewardsToCollect()
        {
            return regularRewardsToCollect;
        }

        private ReputationPickState CreatePickWith(List<ReputationReward> options, bool isWild)
        {
            return new ReputationPickState { options = options, isWild = isWild };
        }

        List<ReputationReward> Draw(int count, List<ReputationReward> except)
        {
            var checker = new BuildingConditionChecker();
            return BiomeService.Blueprints.wildcards.Select(w => w.building)
                .Where(b => checker.CanBePicked(b) && except.All(r => r.building != b.Name))
                .OrderBy(_ => random.Next()).Take(count)
                .Select(b => new ReputationReward { building = b.Name }).ToList();
        }

        public void SetRewardAsPicked(ReputationReward reward)
        {
            GameContentService.Unlock(Settings.GetBuilding(reward.building));
            if (State.currentPick.isWild)
            {
                State.wildPicksLeft--;
            }
            else
            {
                regularRewardsToCollect--;
            }
            State.currentPick = null;
        }

        // Each frame: the next pick is drawn once the previous one was taken; an open pick loses what was unlocked meanwhile.
        public void Update()
        {
            if (State.currentPick == null) State.currentPick = CreateNextPicks();
            else ValidateCurrentOptions();
        }

        public bool CanAffordReroll()
        {
            return rerollsLeft > 0;
        }

        public void Reroll()
        {
            rerollsLeft--;
            State.currentPick.options = Draw(State.currentPick.options.Count, State.currentPick.options);
        }

        public bool CanExtend()
        {
            return extendsLeft > 0;
        }

        public void Extend()
        {
            extendsLeft--;
            State.currentPick.options.AddRange(Draw(1, State.currentPick.options));
        }

        // Drops options that were unlocked meanwhile and draws again when none is left.
        public void ValidateCurrentOptions()
        {
            var pick = State.currentPick;
            if (pick == null)
            {
                return;
            }
            pick.options.RemoveAll(r => GameContentService.IsUnlocked(Settings.GetBuilding(r.building)));
            if (pick.options.Count == 0)
            {
                pick.options = Draw(3, pick.options);
            }
        }
    }

    public partial class CornerstonesService : Serviceable
    {
        public Subject<Unit> OnPicksChanged = new Subject<Unit>();
        readonly Random random = new Random();

        CornerstonesState State => StateService.Cornerstones;

        public CornerstonePickState GetCurrentPick()
        {
            return State.currentPicks.FirstOrDefault();
        }

        public int GetRerollsLeft()
        {
            return State.rerollsLeft;
        }

        public bool CanExtend()
        {
            return State.extendsLeft > 0 && GetCurrentPick() != null;
        }

        public void Reroll()
        {
            var pick = GetCurrentPick();
            State.rerollsLeft--;
            pick.seed = random.Next();
            pick.options = Draw(pick.options.Count, pick.options);
            OnPicksChanged.OnNext(Unit.Default);
        }

        // The player takes one option of a pick: its effect applies and the pick is gone.
        public void RewardPicked(CornerstonePickState pick, string option)
        {
            Settings.GetEffect(option).Apply();
            State.currentPicks.Remove(pick);
            OnPicksChanged.OnNext(Unit.Default);
        }

        public void Extend()
        {
            var pick = GetCurrentPick();
            State.extendsLeft--;
            pick.options.AddRange(Draw(1, pick.options));
            OnPicksChanged.OnNext(Unit.Default);
        }

        // The season rewards of the biome are the cornerstone pool.
        List<string> Draw(int count, List<string> except)
        {
            return Biome.seasons.SeasonRewards.Where(t => t.effectsTable != null)
                .SelectMany(t => t.effectsTable.GetAllEffects()).Select(e => e.Name).Distinct()
                .Where(e => !except.Contains(e)).OrderBy(_ => random.Next()).Take(count).ToList();
        }
    }

    public partial class OrdersService : Serviceable
    {
        public List<OrderState> Orders = new List<OrderState>();

        public void OrderPicked(OrderState order, OrderPickState pick)
        {
            order.picked = true;
            order.model = pick.model;
            order.setIndex = pick.setIndex;
            order.rewards = pick.rewards;
        }

        public void CompleteOrder(OrderState state)
        {
            state.completed = true;
            foreach (string reward in state.rewards)
            {
                Settings.GetEffect(reward).ConsumeAsNonPerk(EffectContextType.Quest, state.model, state.id);
            }
        }

        public bool IsAnyOrderUnseen()
        {
            return Orders.Any(o => o.started && !o.seen);
        }

        public void SwitchOrderTracking(OrderState state, bool shouldTrack)
        {
            state.tracked = shouldTrack;
        }
    }
}
