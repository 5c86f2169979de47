// Stand-in for the game: effects, building perks and their application to a running settlement.
using System.Collections.Generic;
using System.Linq;
using Eremite.Buildings;
using Eremite.Characters.Villagers;
using Eremite.Services;
using UnityEngine;

namespace Eremite.Model
{
    public enum EffectRarity { None, Uncommon, Rare, Epic, Legendary, Mythic }

    public enum EffectContextType { None, Building, Quest }

    public enum ReputationChangeSource { Quest, Resolve }

    public partial class LabelModel : ScriptableObject
    {
        public string Name => name;
    }

    public partial class EffectModel : ScriptableObject
    {
        private LocaText displayName;
        private LocaText description;
        public bool formatDescription = true;
        public LabelModel label;
        public EffectRarity rarity;
        public Sprite icon;

        public string Name => name;
        public string DisplayName => displayName.Text;
        public string Description => description.Text;
        public virtual bool IsPerk => true;
        public virtual bool IsPositive => true;

        public virtual string GetAmountText() => string.Empty;
        public virtual bool HasImpactOn(BuildingModel building) => false;
        public Sprite GetIcon() => icon != null ? icon : GetDefaultIcon();
        protected virtual Sprite GetDefaultIcon() => null;
        protected virtual Color GetTypeColor() => Color.white;

        public bool HasAccessTo() => true;
        public bool IsUnlocked() => true;
        // An effect already active in the settlement isn't drawn again.
        public bool CanBeDrawn() => !Serviceable.StateService.Effects.activeEffects.Contains(Name);

        public void Apply() => Apply(EffectContextType.None, null, 0);
        public void Remove() => Remove(EffectContextType.None, null, 0);

        public virtual void Apply(EffectContextType contextType, string contextModel, int contextId)
        {
            Serviceable.StateService.Effects.activeEffects.Add(Name);
            OnApply(contextType, contextModel, contextId);
        }

        public virtual void Remove(EffectContextType contextType, string contextModel, int contextId)
        {
            Serviceable.StateService.Effects.activeEffects.Remove(Name);
            OnRemove(contextType, contextModel, contextId);
        }

        // A one-time reward: applied without being kept as an active effect.
        public void ConsumeAsNonPerk(EffectContextType contextType, string contextModel, int contextId)
        {
            OnApply(contextType, contextModel, contextId);
        }

        protected virtual void OnApply(EffectContextType contextType, string contextModel, int contextId) { }
        protected virtual void OnRemove(EffectContextType contextType, string contextModel, int contextId) { }
    }

    public partial class GoodsEffectModel : EffectModel
    {
        public override bool IsPerk => false;
    }

    public partial class ReputationEffectModel : EffectModel
    {
        public float amount;
        public ReputationChangeSource source;

        public override bool IsPerk => false;

        protected override void OnApply(EffectContextType contextType, string contextModel, int contextId)
        {
            Serviceable.ReputationService.AddReputationPoints(amount, source, contextModel);
        }
    }

    // A perk applied to single buildings (upgrades, global building perks).
    public partial class BuildingPerkModel : EffectModel
    {
        public virtual bool IsGlobal => false;

        public string GetDescription(Building building) => formatDescription ? GetFormatedDescription(building) : Description;
        protected virtual string GetFormatedDescription(Building building) => Description;

        // The building keeps the perks applied to it.
        public void Apply(Building building)
        {
            building.BuildingState.perks.Add(Name);
            OnApply(building);
        }

        public void Remove(Building building)
        {
            building.BuildingState.perks.Remove(Name);
            OnRemove(building);
        }

        protected virtual void OnApply(Building building) { }
        protected virtual void OnRemove(Building building) { }

        public virtual void PreviewStart(Building building) { }
        public virtual void PreviewEnd(Building building) { }
    }

    public partial class AutomatonBuildingPerkModel : BuildingPerkModel
    {
        public AutomatonModel model;
        public int amount;
    }

    public partial class MineChargesBuildingPerkModel : BuildingPerkModel
    {
        public int amount;
    }

    public partial class CompositeBuildingPerkModel : BuildingPerkModel
    {
        public BuildingPerkModel[] nestedPerks = new BuildingPerkModel[0];

        protected override void OnApply(Building building)
        {
            foreach (var perk in nestedPerks) perk.Apply(building);
        }

        protected override void OnRemove(Building building)
        {
            foreach (var perk in nestedPerks) perk.Remove(building);
        }
    }
}

namespace Eremite.Model.Effects
{
    // Spawns something on the field of the building whose effect this is.
    public abstract partial class BaseSpawnOnEffectModel : EffectModel
    {
        public override bool IsPerk => false;

        protected override void OnApply(EffectContextType contextType, string contextModel, int contextId)
        {
            Vector2Int field = Serviceable.BuildingsService.Buildings[contextId].Field;
            if (CanSpawnOn(field)) SpawnOn(field);
        }

        protected abstract bool CanSpawnOn(Vector2Int field);
        protected abstract void SpawnOn(Vector2Int field);
    }

    // Gives every building of a model a perk, the finished ones at once and later ones through
    // the effects state.
    public partial class BuildingPerkEffectModel : EffectModel
    {
        public BuildingModel building;
        public BuildingPerkModel perk;

        public override void Apply(EffectContextType contextType, string contextModel, int contextId)
        {
            base.Apply(contextType, contextModel, contextId);
            OnApply();
        }

        public override void Remove(EffectContextType contextType, string contextModel, int contextId)
        {
            base.Remove(contextType, contextModel, contextId);
            OnRemove();
        }

        public void OnApply()
        {
            Dictionary<string, List<string>> perks = Serviceable.StateService.Effects.buildingsPerks;
            if (!perks.ContainsKey(building.Name)) perks[building.Name] = new List<string>();
            perks[building.Name].Add(perk.Name);
            foreach (Building target in FinishedBuildings()) perk.Apply(target);
        }

        public void OnRemove()
        {
            Serviceable.StateService.Effects.buildingsPerks[building.Name].Remove(perk.Name);
            foreach (Building target in FinishedBuildings()) perk.Remove(target);
        }

        Building[] FinishedBuildings() => Serviceable.BuildingsService.Buildings.Values
            .Where(b => b.ModelName == building.Name && b.IsFinished()).ToArray();
    }

    // Raises a building model's yield, speed and extra products' yield (fractions) and its storage.
    public partial class BuildingBonusEffectModel : EffectModel
    {
        public BuildingModel building;
        public float yield;
        public float speed;
        public float extraYield;
        public int storage;

        protected override void OnApply(EffectContextType contextType, string contextModel, int contextId) => Change(1);
        protected override void OnRemove(EffectContextType contextType, string contextModel, int contextId) => Change(-1);

        void Change(int sign)
        {
            EffectsState state = Serviceable.StateService.Effects;
            Add(state.buildingProductionBonus, sign * yield);
            Add(state.buildingProductionRate, sign * speed);
            Add(state.buildingPercentageExtraProductionBonus, sign * extraYield);
            if (storage != 0) Serviceable.EffectsService.GrantBuildingStorageCapacity(building.Name, sign * storage);
        }

        void Add(Dictionary<string, float> bonuses, float amount)
        {
            if (amount != 0) bonuses[building.Name] = (bonuses.TryGetValue(building.Name, out float bonus) ? bonus : 0) + amount;
        }
    }

    // Gives the workers of every building of a model a perk, those hired later too.
    public partial class WorkplacePerkEffectModel : EffectModel
    {
        public BuildingModel building;
        public VillagerPerkModel perk;

        protected override void OnApply(EffectContextType contextType, string contextModel, int contextId) =>
            Serviceable.GameServices.WorkplacesService.AddPerk(building, perk);

        protected override void OnRemove(EffectContextType contextType, string contextModel, int contextId) =>
            Serviceable.GameServices.WorkplacesService.RemovePerk(building, perk);
    }

    public partial class SpawnFertileSoilOnEffectModel : BaseSpawnOnEffectModel
    {
        protected override bool CanSpawnOn(Vector2Int field) => Serviceable.MapService.GetField(field).Type == FieldType.Grass;
        protected override void SpawnOn(Vector2Int field) => Serviceable.MapService.GetField(field).fertileSoil = true;
    }
}
