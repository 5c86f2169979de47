// Stand-in for the game: institutions, relics, hearths, houses, spawners and springs.
using System.Collections.Generic;
using System.Linq;
using Eremite.Model;
using Eremite.Services;
using UnityEngine;

namespace Eremite.Buildings
{
    public partial class InstitutionEffectModel { }

    public partial class InstitutionModel : ProductionBuildingModel
    {
        public InstitutionRecipeModel[] recipes = new InstitutionRecipeModel[0];
        public InstitutionEffectModel[] activeEffects = new InstitutionEffectModel[0];
        public BuildingLevelModel[] levels = new BuildingLevelModel[0];
        private List<NeedModel> needsCache;
        private List<GoodModel> goodsCache;
    }

    public partial class InstitutionState : BuildingState { }

    public partial class Institution : Building
    {
        public InstitutionState state;

        public new InstitutionModel model => (InstitutionModel)base.model;
        public override BuildingState BuildingState => state;

        protected override BuildingState CreateState() => new InstitutionState();
        protected override void SetUpState(BuildingState state) => SetUp((InstitutionState)state);

        public void SetUp(InstitutionState state)
        {
            this.state = state;
            SetUpBase(state);
        }
    }

    public partial class RelicState : BuildingState
    {
        public bool investigationFinished;
        public bool investigationStarted;
        public float investigationProgress;
    }

    // A glade event or ruin that villagers investigate.
    public partial class Relic : Building
    {
        public RelicState state;

        public override BuildingState BuildingState => state;

        protected override BuildingState CreateState() => new RelicState();
        protected override void SetUpState(BuildingState state) => SetUp((RelicState)state);

        public void SetUp(RelicState state)
        {
            this.state = state;
            SetUpBase(state);
        }

        // The player sends villagers to investigate; they resolve it once the model's time has passed.
        public void StartInvestigation() => state.investigationStarted = true;

        protected override void Update()
        {
            base.Update();
            if (state == null || !state.investigationStarted || state.investigationFinished) return;
            state.investigationProgress += Serviceable.GameServices.GameTimeService.DeltaTime;
            if (state.investigationProgress >= Serviceable.Settings.GetRelic(ModelName).investigationTime) Resolve();
        }

        public void Resolve()
        {
            state.investigationFinished = true;
            var relic = Serviceable.Settings.GetRelic(ModelName);
            Serviceable.StateService.Stats.relicsResolved.Add(new RelicResolvedRecord { model = relic.Name, isGladeEvent = relic.isGladeEvent });
        }
    }

    public partial class HearthState : BuildingState
    {
        public int hubIndex;
    }

    public partial class Hearth : Building
    {
        public HearthState state;

        public override BuildingState BuildingState => state;

        protected override BuildingState CreateState() => new HearthState();
        protected override void SetUpState(BuildingState state) => SetUp((HearthState)state);

        // A burning hearth calms the forest by 10 hostility.
        public override void OnFinished() => Serviceable.GameServices.HostilityService.AddSourcePoints(HostilityService.HearthsSource, -10);

        // The player raises the hearth to the next hub tier, up to the last.
        public void UpgradeHub() => state.hubIndex = System.Math.Min(state.hubIndex + 1, Serviceable.Settings.hubsTiers.Length - 1);

        public void SetUp(HearthState state)
        {
            this.state = state;
            SetUpBase(state);
        }
    }

    public partial class HouseModel : BuildingModel
    {
        public NeedModel[] servedNeeds = new NeedModel[0];
    }

    public partial class House : Building
    {
        public BuildingState state;

        public new HouseModel model => (HouseModel)base.model;
        public override BuildingState BuildingState => state;

        protected override BuildingState CreateState() => new BuildingState();
        protected override void SetUpState(BuildingState state) => SetUp(state);

        public void SetUp(BuildingState state)
        {
            this.state = state;
            SetUpBase(state);
        }

        public bool HasRecipeFor(NeedModel need) => model.servedNeeds.Contains(need);
    }

    public partial class SpawnerModel : BuildingModel
    {
        public EffectModel[] effects = new EffectModel[0];
    }

    // Once built, frees its fields, applies its effects there and goes away.
    public partial class Spawner : Building
    {
        public BuildingState state;

        public new SpawnerModel model => (SpawnerModel)base.model;
        public override BuildingState BuildingState => state;

        protected override BuildingState CreateState() => new BuildingState();
        protected override void SetUpState(BuildingState state) => SetUp(state);

        public void SetUp(BuildingState state)
        {
            this.state = state;
            SetUpBase(state);
        }

        public override void OnFinished()
        {
            FreeFields();
            foreach (var effect in model.effects) effect.Apply(EffectContextType.Building, ModelName, Id);
            Remove();
        }
    }

    public partial class SpringModel : ScriptableObject
    {
        public LocaText displayName;
        public Sprite icon;
        public bool isActive = true;
        public GoodRef water;
        public Vector2Int size = Vector2Int.one;
        public GameObject[] prefabs = new GameObject[0];

        public string Name => name;
        public Sprite Icon => icon;
    }
}
