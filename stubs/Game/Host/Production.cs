// Stand-in for the game, host side: the extra products of trees, deposits and ores, and the production buildings' bonuses and perks.
using System.Collections.Generic;
using System.Linq;
using Eremite.Buildings;
using Eremite.Characters.Villagers;
using Eremite.Model;
using Eremite.Model.Effects;

namespace Eremite
{
    public static partial class GameHost
    {
        // What gathering or mining a good brings besides it.
        private static readonly Dictionary<string, string> extraProducts = new Dictionary<string, string>
        {
            ["Wood"] = "Herbs", ["Meat"] = "Fabric", ["Berries"] = "Dye", ["Herbs"] = "Berries", ["Stone"] = "Oil", ["Reed"] = "Fabric", ["Coal"] = "Oil"
        };

        // Each production building gets effects that raise its yield, speed and extra yield, its storage,
        // and give it a building perk and its workers a perk.
        private static void AddProductionEffects()
        {
            foreach (var resource in content.NaturalResources.Concat<ResourceModel>(content.ResourcesDeposits)) resource.extraProduction = new[] { Extra(resource.GoodName) };
            foreach (var recipe in content.Buildings.OfType<MineModel>().SelectMany(m => m.recipes)) recipe.extraProduction = new[] { Extra(recipe.GetProducedGood()) };
            foreach (var building in content.Buildings.OfType<ProductionBuildingModel>().Where(b => b.canBePicked))
            {
                var bonus = Effect<BuildingBonusEffectModel>(building.Name + " Bonus");
                bonus.building = building;
                bonus.yield = bonus.speed = bonus.extraYield = 1f;
                var storage = Effect<BuildingBonusEffectModel>(building.Name + " Storage");
                storage.building = building;
                storage.storage = 5;
                var perk = Effect<BuildingPerkEffectModel>(building.Name + " Perk");
                perk.building = building;
                perk.perk = Effect<BuildingPerkModel>(building.Name + " Tools");
                var workers = Effect<WorkplacePerkEffectModel>(building.Name + " Workers' Perk");
                workers.building = building;
                workers.perk = Named<VillagerPerkModel>(building.Name + " Know-how");
            }
        }

        private static GoodRefChance Extra(string good) =>
            new GoodRefChance { good = content.Goods.First(g => g.Name == extraProducts[good]), amount = 1, chance = 1f };
    }
}
