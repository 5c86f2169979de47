// Stand-in for the game: cornerstones that reward depleted trees and deposits through their trackers.
using System.Collections.Generic;
using Eremite.Controller.Effects;
using Eremite.Services;

namespace Eremite.Model.Effects
{
    // While active, its tracker counts the trees cut down; each one stores the reward.
    public partial class NaturalResourceDepletedEffectModel : EffectModel
    {
        public GoodRef reward;

        protected override void OnApply(EffectContextType contextType, string contextModel, int contextId)
        {
            var tracker = new NaturalResourceDepletedTracker { reward = reward };
            Serviceable.EffectsService.naturalResourceTrackers[Name] = tracker;
            Serviceable.EffectsService.NaturalResourceDepletedHooksMonitor.AddHandle(tracker);
        }

        protected override void OnRemove(EffectContextType contextType, string contextModel, int contextId)
        {
            if (Serviceable.EffectsService.naturalResourceTrackers.Remove(Name, out var tracker)) Serviceable.EffectsService.NaturalResourceDepletedHooksMonitor.RemoveHandle(tracker);
        }
    }

    // While active, its tracker counts the deposits used up; each one stores the reward.
    public partial class DepositDepletedEffectModel : EffectModel
    {
        public Eremite.Model.GoodRef reward;

        protected override void OnApply(EffectContextType contextType, string contextModel, int contextId)
        {
            var tracker = new DepositDepletedTracker { reward = reward };
            Serviceable.EffectsService.depositTrackers[Name] = tracker;
            Serviceable.EffectsService.DepositDepletedMonitor.AddHandle(tracker);
        }

        protected override void OnRemove(EffectContextType contextType, string contextModel, int contextId)
        {
            if (Serviceable.EffectsService.depositTrackers.Remove(Name, out var tracker)) Serviceable.EffectsService.DepositDepletedMonitor.RemoveHandle(tracker);
        }
    }
}

namespace Eremite.Controller.Effects
{
    public partial class NaturalResourceDepletedTracker
    {
        public Eremite.Model.GoodRef reward;
    }

    public partial class DepositDepletedTracker
    {
        public Eremite.Model.GoodRef reward;
    }
}

namespace Eremite.Services
{
    public partial class EffectsService
    {
        public readonly NaturalResourceDepletedHooksMonitor NaturalResourceDepletedHooksMonitor = new NaturalResourceDepletedHooksMonitor();
        public readonly DepositDepletedMonitor DepositDepletedMonitor = new DepositDepletedMonitor();
        // The trackers of the settlement's active effects, by effect.
        public readonly Dictionary<string, NaturalResourceDepletedTracker> naturalResourceTrackers = new Dictionary<string, NaturalResourceDepletedTracker>();
        public readonly Dictionary<string, DepositDepletedTracker> depositTrackers = new Dictionary<string, DepositDepletedTracker>();

        // The settlement ends: its trackers stop reacting.
        public void RemoveTrackers()
        {
            foreach (var tracker in naturalResourceTrackers.Values) NaturalResourceDepletedHooksMonitor.RemoveHandle(tracker);
            foreach (var tracker in depositTrackers.Values) DepositDepletedMonitor.RemoveHandle(tracker);
        }
    }
}
