// Stand-in for the game: its content (Settings) and the name lookups into it.
using System.Collections.Generic;
using System.Linq;
using Eremite.Buildings;
using Eremite.Model.Configs;
using Eremite.Model.Meta;
using Eremite.Model.Orders;
using Eremite.WorldMap;
using UnityEngine;

namespace Eremite.Model
{
    // A by-name index over a content array, rebuilt on the next lookup once cleared.
    public partial class ModelCache<T> where T : Object
    {
        private Dictionary<string, T> cache;

        public T Get(string name, IEnumerable<T> models)
        {
            if (cache == null)
            {
                cache = new Dictionary<string, T>();
                foreach (T model in models)
                {
                    cache[model.name] = model;
                }
            }
            return cache[name];
        }
    }

    public partial class Settings : ScriptableObject
    {
        public BuildingModel[] Buildings = new BuildingModel[0];
        public InstitutionModel[] Institutions = new InstitutionModel[0];
        public SpringModel[] Springs = new SpringModel[0];
        public GoodModel[] Goods = new GoodModel[0];
        public RelicModel[] Relics = new RelicModel[0];
        public EffectModel[] effects = new EffectModel[0];
        public AutomatonModel[] Automatons = new AutomatonModel[0];
        public RecipeModel[] recipes = new RecipeModel[0];
        public GathererHutRecipeModel[] gatherersHutsRecipes = new GathererHutRecipeModel[0];
        public ResourceDepositModel[] ResourcesDeposits = new ResourceDepositModel[0];
        public LakeModel[] Lakes = new LakeModel[0];
        public NaturalResourceModel[] NaturalResources = new NaturalResourceModel[0];
        public BiomeModel[] biomes = new BiomeModel[0];
        public SimpleSeasonalEffectModel[] simpleSeasonalEffects = new SimpleSeasonalEffectModel[0];
        public OrderModel[] orders = new OrderModel[0];
        public OrderTierModel[] ordersTiers = new OrderTierModel[0];
        public TraderModel[] traders = new TraderModel[0];
        public AltarEffectModel[] altarEffects = new AltarEffectModel[0];
        public HubTierModel[] hubsTiers = new HubTierModel[0];
        public GoalModel[] goals = new GoalModel[0];
        public MetaCurrencyModel[] metaCurrencies = new MetaCurrencyModel[0];
        public MetaRewardModel[] metaRewards = new MetaRewardModel[0];
        public TradeRoutesConfig tradeRoutesConfig;
        public Color RewardColorRawGood = Color.white;

        private ModelCache<BuildingModel> buildingsCache = new ModelCache<BuildingModel>();
        private ModelCache<AutomatonModel> automatonsCache = new ModelCache<AutomatonModel>();
        private ModelCache<RecipeModel> recipesCache = new ModelCache<RecipeModel>();
        private ModelCache<GathererHutRecipeModel> gatherersHutsRecipesCache = new ModelCache<GathererHutRecipeModel>();

        public BuildingModel GetBuilding(string name) => buildingsCache.Get(name, Buildings);
        public AutomatonModel GetAutomaton(string name) => automatonsCache.Get(name, Automatons);
        public RecipeModel GetRecipe(string name) => recipesCache.Get(name, recipes);
        public GathererHutRecipeModel GetGathererHutRecipe(string name) => gatherersHutsRecipesCache.Get(name, gatherersHutsRecipes);

        public RelicModel GetRelic(string name) => Relics.First(m => m.Name == name);
        public EffectModel GetEffect(string name) => effects.First(m => m.Name == name);
        public NaturalResourceModel GetNaturalResource(string name) => NaturalResources.First(m => m.Name == name);
        public GoalModel GetGoal(string name) => goals.First(m => m.Name == name);
        public MetaCurrencyModel GetMetaCurrency(string name) => metaCurrencies.First(m => m.Name == name);
        public MetaRewardModel GetMetaReward(string name) => metaRewards.First(m => m.Name == name);
    }
}
