// Stand-in for the game: map fields, ores, deposits, trees, glade markers and the depletion trackers.
using Eremite.Buildings;
using Eremite.MapObjects;
using Eremite.Model;
using Eremite.Services;
using UniRx;
using UnityEngine;

namespace Eremite.Map
{
    public partial class Field
    {
        public FieldType Type;
    }
}

namespace Eremite.MapObjects
{
    public partial class Ore : MonoBehaviour
    {
        public Vector2Int field;
        public int charges;
        public int maxCharges;
    }

    public partial class ResourceDeposit : MonoBehaviour
    {
        public static readonly Subject<ResourceDeposit> OnDepleted = new Subject<ResourceDeposit>();
        public ResourceDepositModel model;
        public Vector2Int field;
        public int charges;

        public void RemoveCharge()
        {
            var stats = Serviceable.StateService.Stats;
            stats.depositsChargesUsed++;
            if (--charges > 0) return;
            stats.depositsRemoved++;
            stats.depositsDepleted.TryGetValue(model.Name, out int amount);
            stats.depositsDepleted[model.Name] = amount + 1;
            OnDepleted.OnNext(this);
            Destroy(gameObject);
        }
    }

    // A tree or other natural resource that camps cut.
    public partial class NaturalResource : MonoBehaviour
    {
        public static readonly Subject<NaturalResource> OnDepleted = new Subject<NaturalResource>();
        public NaturalResourceModel model;
        public Vector2Int field;
        public int charges;

        public void Cut()
        {
            if (--charges > 0) return;
            Serviceable.StateService.Stats.resourcesRemoved++;
            OnDepleted.OnNext(this);
            Destroy(gameObject);
        }
    }
}

namespace Eremite.Glades.Controller
{
    public partial class GladeMarker : MonoBehaviour
    {
        private Sprite dangerousSprite;
        private Sprite forbiddenSprite;

        public Sprite GetIcon(DangerLevel level) => level == DangerLevel.Forbidden ? forbiddenSprite : dangerousSprite;
    }
}

namespace Eremite.Controller.Effects
{
    // Counts depleted deposits for an effect that reacts to them.
    public partial class DepositDepletedTracker
    {
        public CompositeDisposable handle = new CompositeDisposable();
        public int amount;

        public void Update(ResourceDeposit deposit)
        {
            amount++;
            if (reward != null) Serviceable.StorageService.Store(reward.ToGood(), StorageOperationType.Base);
        }
    }

    public partial class DepositDepletedMonitor
    {
        public void AddHandle(DepositDepletedTracker tracker) => tracker.handle.Add(ResourceDeposit.OnDepleted.Subscribe(tracker.Update));

        public void RemoveHandle(DepositDepletedTracker tracker) => tracker.handle.Dispose();
    }

    // Counts cut-down trees for an effect that reacts to them.
    public partial class NaturalResourceDepletedTracker
    {
        public CompositeDisposable handle = new CompositeDisposable();
        public int amount;

        public void Update(NaturalResource resource)
        {
            amount++;
            if (reward != null) Serviceable.StorageService.Store(reward.ToGood(), StorageOperationType.Base);
        }
    }

    public partial class NaturalResourceDepletedHooksMonitor
    {
        public void AddHandle(NaturalResourceDepletedTracker tracker) => tracker.handle.Add(NaturalResource.OnDepleted.Subscribe(tracker.Update));

        public void RemoveHandle(NaturalResourceDepletedTracker tracker) => tracker.handle.Dispose();
    }
}


