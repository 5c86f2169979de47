// Stand-in for the game: production buildings (camps, gatherers' huts, mines), their jobs and storage.
using System;
using System.Collections.Generic;
using System.Linq;
using Eremite.Characters;
using Eremite.Characters.Behaviours;
using Eremite.Characters.Villagers;
using Eremite.MapObjects;
using Eremite.Model;
using Eremite.Services;
using UnityEngine;

namespace Eremite.Buildings
{
    public partial class RecipeState
    {
        public string model;
        public bool active;
    }

    // One worker's job in a camp or a gatherers' hut.
    public partial class CampProductionState
    {
        public int index;
        public int worker;
        public string recipe;
        public Good refGood;
        public string resourceModel;
        public Vector2Int resource;
        public Good mainProduct;
        public int multiplier = 1;
        public float time;
        public float progress;
        public bool started;

        public bool IsFinished => started && progress >= 1f;

        public void Advance(float deltaTime)
        {
            if (started && !IsFinished) progress = Math.Min(1f, progress + deltaTime / time);
        }
    }

    public partial class ProductionBuildingState : BuildingState
    {
        public int[] workers = new int[0];
        public List<RecipeState> recipes = new List<RecipeState>();
    }

    public partial class CampState : ProductionBuildingState
    {
        public List<CampProductionState> production = new List<CampProductionState>();
    }

    public partial class GathererHutState : ProductionBuildingState
    {
        public List<CampProductionState> production = new List<CampProductionState>();
    }

    public partial class MineState : ProductionBuildingState
    {
        public float progress;
    }

    public partial class ProductionBuildingModel : BuildingModel
    {
        public WorkplaceModel[] workplaces = new WorkplaceModel[0];
        public int storageCapacity = 10;
    }

    public partial class CampModel : ProductionBuildingModel
    {
        public CampRecipeModel[] recipes = new CampRecipeModel[0];
        public float maxDistance = 10f;
    }

    public partial class GathererHutModel : ProductionBuildingModel
    {
        public GathererHutRecipeModel[] recipes = new GathererHutRecipeModel[0];
        public float maxDistance = 10f;
    }

    public partial class FishingHutModel : ProductionBuildingModel
    {
        public FishingHutRecipeModel[] recipes = new FishingHutRecipeModel[0];
    }

    public partial class MineRecipeModel : RecipeModel
    {
        public GoodRef producedGood;
        public GoodRefChance[] extraProduction = new GoodRefChance[0];

        public override string GetProducedGood() => producedGood.Name;
    }

    public partial class MineModel : ProductionBuildingModel
    {
        public MineRecipeModel[] recipes = new MineRecipeModel[0];
        public BuildingLevelModel[] levels = new BuildingLevelModel[0];
    }

    // The goods a production building keeps until they are hauled away.
    public partial class BuildingStorage
    {
        private readonly ProductionBuilding building;
        public Dictionary<string, int> goods = new Dictionary<string, int>();
        public int capacity;

        public BuildingStorage(ProductionBuilding building)
        {
            this.building = building;
            RecalculateCapacity();
        }

        private void RecalculateCapacity()
        {
            capacity = ((ProductionBuildingModel)building.model).storageCapacity + Serviceable.EffectsService.GetBuildingStorageCapacity(building.ModelName);
        }

        public void Store(Good good)
        {
            if (!building.GetPossibleProducts().Contains(good.name)) return;
            goods.TryGetValue(good.name, out int amount);
            goods[good.name] = amount + good.amount;
        }
    }

    public abstract partial class ProductionBuilding : Building
    {
        public BuildingStorage ProductionStorage;
        private static readonly System.Random random = new System.Random();

        private ProductionBuildingState ProductionState => (ProductionBuildingState)BuildingState;

        public abstract IEnumerable<string> GetPossibleProducts();

        // The behaviour a worker of this building runs, or null when it has none.
        public virtual ActorBehaviour CreateWorkBehaviour() => null;

        protected void SetUpProduction(ProductionBuildingState state)
        {
            SetUpBase(state);
            ProductionStorage = new BuildingStorage(this);
        }

        protected ProductionBuildingState NewState(ProductionBuildingState state, IEnumerable<RecipeModel> recipes)
        {
            state.workers = new int[((ProductionBuildingModel)model).workplaces.Length];
            state.recipes = recipes.Select(r => new RecipeState { model = r.Name, active = true }).ToList();
            return state;
        }

        // Host side: puts the actor in the first free workplace.
        public void AddWorker(Actor actor)
        {
            ProductionState.workers[Array.IndexOf(ProductionState.workers, 0)] = actor.Id;
            actor.SetWorkplace(this);
            if (actor is Villager villager) Serviceable.GameServices.WorkplacesService.ApplyPerksTo(villager);
        }

        public int GetIndexOf(Actor actor) => Array.IndexOf(ProductionState.workers, actor.Id);

        protected bool InRange(Vector2Int field, float distance) =>
            (field.x - Field.x) * (field.x - Field.x) + (field.y - Field.y) * (field.y - Field.y) <= distance * distance;

        // Extra products come with the extra production bonus.
        protected void StoreExtra(IEnumerable<GoodRefChance> extraProduction, RecipeModel recipe)
        {
            foreach (var extra in extraProduction)
                if (random.NextDouble() < extra.chance) ProductionStorage.Store(Result(extra.ToGood(), recipe, true));
        }

        protected Good Result(Good good, RecipeModel recipe, bool extra = false) => Serviceable.GameServices.ProductionCalculator.GetResult(this, good, recipe, extra);

        protected float ProductionTime(RecipeModel recipe) => Serviceable.EffectsService.GetBuildingProductionTime(this, recipe, recipe.productionTime);
    }

    // Woodcutters: workers cut trees on the map around the camp.
    public partial class Camp : ProductionBuilding
    {
        public CampState state;
        public CampResourceFinder resourceFinder;

        public new CampModel model => (CampModel)base.model;
        public override BuildingState BuildingState => state;

        protected override BuildingState CreateState() => NewState(new CampState(), model.recipes);
        protected override void SetUpState(BuildingState state) => SetUp((CampState)state);

        public void SetUp(CampState state)
        {
            this.state = state;
            SetUpProduction(state);
            resourceFinder = new CampResourceFinder(this);
        }

        public override void OnFinished() { }

        public override ActorBehaviour CreateWorkBehaviour() => new CutTrees();

        public override IEnumerable<string> GetPossibleProducts() =>
            model.recipes.Select(r => r.RefGood).Concat(Serviceable.Settings.NaturalResources.SelectMany(t => t.extraProduction.Select(g => g.Name))).Distinct();

        public CampRecipeModel GetRecipeModel(RecipeState recipe) => model.recipes.First(r => r.Name == recipe.model);

        public void SwitchProductionOf(RecipeState recipe) => recipe.active = !recipe.active;

        public CampProductionState CreateNewProduction(Actor actor)
        {
            var recipe = resourceFinder.GetRandomPossibleRecipe();
            var production = new CampProductionState { index = GetIndexOf(actor), worker = actor.Id, recipe = recipe.Name, refGood = recipe.refGood.ToGood() };
            state.production.Add(production);
            return production;
        }

        public CampProductionState GetProductionFor(int worker) => state.production.FirstOrDefault(p => p.worker == worker);

        public bool HasProudction(CampProductionState production) => state.production.Contains(production);

        public void ProductionBreaked(CampProductionState production) => state.production.Remove(production);

        public void StartProduction(CampProductionState production, NaturalResourceModel resource)
        {
            var recipe = model.recipes.First(r => r.Name == production.recipe);
            production.resourceModel = resource.Name;
            production.mainProduct = Result(resource.production.ToGood(), recipe);
            production.time = ProductionTime(recipe);
            production.progress = 0f;
            production.started = true;
        }

        // The job is done: extra goods go to the camp's storage and the tree loses a charge.
        public void GatheringCompleted(CampProductionState production)
        {
            state.production.Remove(production);
            StoreExtra(Serviceable.Settings.GetNaturalResource(production.resourceModel).extraProduction, model.recipes.First(r => r.Name == production.recipe));
            var tree = UnityEngine.Object.FindObjectsOfType<NaturalResource>().FirstOrDefault(t => t.field == production.resource && t.charges > 0);
            if (tree != null) tree.Cut();
        }

        protected override void Update()
        {
            base.Update();
            if (state == null) return;
            foreach (var production in state.production) production.Advance(Serviceable.GameServices.GameTimeService.DeltaTime);
        }
    }

    // Finds the trees a camp's workers can cut.
    public partial class CampResourceFinder
    {
        private readonly Camp camp;
        private static readonly System.Random random = new System.Random();

        public CampResourceFinder(Camp camp)
        {
            this.camp = camp;
        }

        public bool AnyResourceAvailable() => camp.state.recipes.Any(r => r.active && FindResource(camp.GetRecipeModel(r)) != null);

        public CampRecipeModel GetRandomPossibleRecipe()
        {
            var recipes = camp.state.recipes.Where(r => r.active).Select(camp.GetRecipeModel).Where(r => FindResource(r) != null).ToArray();
            return recipes.Length == 0 ? null : recipes[random.Next(recipes.Length)];
        }

        public NaturalResource FindResource(CampRecipeModel recipe) =>
            UnityEngine.Object.FindObjectsOfType<NaturalResource>().FirstOrDefault(t => t.charges > 0 && t.model.RefGoodName == recipe.RefGood
                && (t.field.x - camp.Field.x) * (t.field.x - camp.Field.x) + (t.field.y - camp.Field.y) * (t.field.y - camp.Field.y) <= camp.model.maxDistance * camp.model.maxDistance);
    }

    public partial class CampView : MonoBehaviour
    {
        public Camp areaShownFor;

        public void ShowArea(Camp camp) => areaShownFor = camp;
    }

    // Gatherers: workers gather from deposits on the map around the hut.
    public partial class GathererHut : ProductionBuilding
    {
        public GathererHutState state;

        public new GathererHutModel model => (GathererHutModel)base.model;
        public override BuildingState BuildingState => state;

        protected override BuildingState CreateState() => NewState(new GathererHutState(), model.recipes);
        protected override void SetUpState(BuildingState state) => SetUp((GathererHutState)state);

        public void SetUp(GathererHutState state)
        {
            this.state = state;
            SetUpProduction(state);
        }

        public override void OnFinished() { }

        public override ActorBehaviour CreateWorkBehaviour() => new GatherDeposits();

        public override IEnumerable<string> GetPossibleProducts() =>
            model.recipes.Select(r => r.GetProducedGood()).Concat(Serviceable.Settings.ResourcesDeposits.SelectMany(d => d.extraProduction.Select(g => g.Name))).Distinct();

        public GathererHutRecipeModel GetRecipeModel(RecipeState recipe) => model.recipes.First(r => r.Name == recipe.model);

        public bool CanStartProduction() => state.recipes.Any(r => r.active && FindDeposit(GetRecipeModel(r).GetProducedGood()) != null);

        public ResourceDeposit FindDeposit(string good) =>
            UnityEngine.Object.FindObjectsOfType<ResourceDeposit>().FirstOrDefault(d => d.charges > 0 && d.model.GoodName == good && InRange(d.field, model.maxDistance));

        public CampProductionState CreateProduction(Actor actor)
        {
            var recipe = state.recipes.Where(r => r.active).Select(GetRecipeModel).First(r => FindDeposit(r.GetProducedGood()) != null);
            return new CampProductionState
            {
                index = GetIndexOf(actor),
                worker = actor.Id,
                recipe = recipe.Name,
                refGood = recipe.refGood.ToGood(),
                resourceModel = FindDeposit(recipe.GetProducedGood()).model.Name
            };
        }

        public CampProductionState CreateNewProduction(Actor actor)
        {
            var production = CreateProduction(actor);
            state.production.Add(production);
            return production;
        }

        public ResourceDepositModel GetDepositModel(CampProductionState production) => Serviceable.Settings.ResourcesDeposits.First(d => d.Name == production.resourceModel);

        public CampProductionState GetProductionFor(int worker) => state.production.FirstOrDefault(p => p.worker == worker);

        public bool HasProduction(CampProductionState production) => state.production.Contains(production);

        public void ProductionBreaked(CampProductionState production) => state.production.Remove(production);

        public void StartProduction(CampProductionState production, ResourceDepositModel deposit)
        {
            var recipe = model.recipes.First(r => r.Name == production.recipe);
            production.resourceModel = deposit.Name;
            production.mainProduct = Result(deposit.production.ToGood(), recipe);
            production.time = ProductionTime(recipe);
            production.progress = 0f;
            production.started = true;
        }

        // The job is done: extra goods go to the hut's storage and the deposit loses a charge.
        public void GatheringCompleted(CampProductionState production)
        {
            state.production.Remove(production);
            StoreExtra(GetDepositModel(production).extraProduction, model.recipes.First(r => r.Name == production.recipe));
            var deposit = UnityEngine.Object.FindObjectsOfType<ResourceDeposit>().FirstOrDefault(d => d.field == production.resource && d.charges > 0);
            if (deposit != null) deposit.RemoveCharge();
        }

        protected override void Update()
        {
            base.Update();
            if (state == null) return;
            foreach (var production in state.production) production.Advance(Serviceable.GameServices.GameTimeService.DeltaTime);
        }
    }

    public partial class GathererHutView : MonoBehaviour
    {
        public GathererHut areaRequestedFor;
        public GathererHut highlighted;

        public void RequestArea(GathererHut hut) => areaRequestedFor = hut;

        public void RequestHighlight(GathererHut hut) => highlighted = hut;
    }

    // Mines extract from the ore under them while they have charges and workers.
    public partial class Mine : ProductionBuilding
    {
        public MineState state;

        public new MineModel model => (MineModel)base.model;
        public override BuildingState BuildingState => state;

        protected override BuildingState CreateState() => NewState(new MineState(), model.recipes);
        protected override void SetUpState(BuildingState state) => SetUp((MineState)state);

        public void SetUp(MineState state)
        {
            this.state = state;
            SetUpProduction(state);
        }

        public MineRecipeModel GetRecipeModel(RecipeState recipe) => model.recipes.First(r => r.Name == recipe.model);

        // The goods of the recipes it runs.
        public override IEnumerable<string> GetPossibleProducts() => state.recipes.Where(r => r.active).Select(GetRecipeModel)
            .SelectMany(r => r.extraProduction.Select(g => g.Name).Prepend(r.producedGood.Name)).Distinct();

        public bool IsOnRequiredOre() => GetOreUnderMine().Length > 0;

        public Ore[] GetOreUnderMine() => UnityEngine.Object.FindObjectsOfType<Ore>().Where(o => Covers(o.field)).ToArray();

        public int GetChargesLeft() => GetOreUnderMine().Sum(o => o.charges);

        public int GetMaxCharges() => GetOreUnderMine().Sum(o => o.maxCharges);

        public void RemoveCharges(int amount)
        {
            foreach (var ore in GetOreUnderMine())
            {
                int taken = Math.Min(amount, ore.charges);
                ore.charges -= taken;
                amount -= taken;
            }
        }

        public bool CanGather(RecipeState recipe) => recipe.active && GetChargesLeft() > 0;

        public void SwitchProductionOf(RecipeState recipe) => recipe.active = !recipe.active;

        protected override void Update()
        {
            base.Update();
            if (state == null || !IsFinished() || state.workers.All(w => w == 0)) return;
            var recipe = state.recipes.FirstOrDefault(CanGather);
            if (recipe == null) return;
            var recipeModel = GetRecipeModel(recipe);
            state.progress += Serviceable.GameServices.GameTimeService.DeltaTime / ProductionTime(recipeModel);
            if (state.progress < 1f) return;
            state.progress = 0f;
            ProductionStorage.Store(Result(recipeModel.producedGood.ToGood(), recipeModel));
            StoreExtra(recipeModel.extraProduction, recipeModel);
            RemoveCharges(1);
        }
    }
}
