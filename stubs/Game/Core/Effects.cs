// Stand-in for the game: effect bonuses, production and workplace perks.
using System.Collections.Generic;
using System.Linq;
using Eremite.Buildings;
using Eremite.Characters.Villagers;
using Eremite.Model;

namespace Eremite.Services
{
    public partial class EffectsService : Serviceable
    {
        EffectsState State => StateService.Effects;

        public float GetBuildingRawProductionRate(BuildingModel buildingModel, RecipeModel recipe)
        {
            return 1f + (State.buildingProductionRate.TryGetValue(buildingModel.Name, out var rate) ? rate : 0);
        }

        public float GetBuildingProductionTime(Building building, RecipeModel recipe, float productionTime)
        {
            return productionTime / GetBuildingRawProductionRate(building.BuildingModel, recipe);
        }

        public int GetBuildingStorageCapacity(string building)
        {
            return State.buildingRawStorageBonus.TryGetValue(building, out var bonus) ? bonus : 0;
        }

        public void GrantBuildingStorageCapacity(string building, int amount)
        {
            State.buildingRawStorageBonus[building] = GetBuildingStorageCapacity(building) + amount;
        }

        public List<string> GetPerksFor(BuildingModel building)
        {
            return State.buildingsPerks.TryGetValue(building.Name, out var perks) ? perks.ToList() : new List<string>();
        }

        public int GetRawDepositsChargesBonus(ResourceSize size)
        {
            return State.rawDepositsChargesBonus.TryGetValue(size, out var bonus) ? bonus : 0;
        }

        // The routes the trade config allows at once, and those effects added.
        public int GetTradeRoutesAmount()
        {
            return Settings.tradeRoutesConfig.routesAmount + State.tradeRoutes;
        }

        public void GrantWildcardPick(int amount)
        {
            State.wildcardPicks += amount;
        }

        // The player spends a wildcard pick on a blueprint of their choice.
        public void UseWildcardPick(BuildingModel building)
        {
            State.wildcardPicks--;
            GameContentService.Unlock(building);
        }
    }

    public partial class ProductionCalculator : Serviceable
    {
        // The good with the building's production bonuses added.
        public Good GetResult(Building building, Good good, RecipeModel recipe, bool includeExtraBonus)
        {
            float bonus = GetBuildingProductionBonus(building.ModelName) + GetBuildingExtraProductionBonus(building, includeExtraBonus);
            return new Good(good.name, good.amount + (int)(good.amount * bonus));
        }

        public float GetBuildingProductionBonus(string building)
        {
            return StateService.Effects.buildingProductionBonus.TryGetValue(building, out var bonus) ? bonus : 0;
        }

        public float GetBuildingExtraProductionBonus(Building building, bool isExtra)
        {
            return isExtra && StateService.Effects.buildingPercentageExtraProductionBonus.TryGetValue(building.ModelName, out var bonus) ? bonus : 0;
        }
    }

    public partial class WorkplacesService : Serviceable
    {
        public List<string> GetPerksFor(string building)
        {
            return StateService.Effects.workplacesPerks.TryGetValue(building, out var perks) ? perks.ToList() : new List<string>();
        }

        public void AddPerk(BuildingModel building, VillagerPerkModel perk)
        {
            var perks = StateService.Effects.workplacesPerks;
            if (!perks.ContainsKey(building.Name))
            {
                perks[building.Name] = new List<string>();
            }
            perks[building.Name].Add(perk.Name);
            foreach (var villager in WorkersOf(building))
            {
                ApplyVillagerPerk(villager, perk);
            }
        }

        public void RemovePerk(BuildingModel building, VillagerPerkModel perk)
        {
            if (StateService.Effects.workplacesPerks.TryGetValue(building.Name, out var perks))
            {
                perks.Remove(perk.Name);
            }
            foreach (var villager in WorkersOf(building))
            {
                RemoveVillagerPerk(villager, perk);
            }
        }

        // A new worker gets the perks of its workplace.
        public void ApplyPerksTo(Villager villager)
        {
            villager.perks.AddRange(GetPerksFor(villager.GetWorkplace().ModelName));
        }

        Villager[] WorkersOf(BuildingModel building)
        {
            return GameServices.VillagersService.Villagers.Values.Where(v => v.HasWorkplace() && v.GetWorkplace().ModelName == building.Name).ToArray();
        }

        private void ApplyVillagerPerk(Villager villager, VillagerPerkModel perk)
        {
            villager.perks.Add(perk.Name);
        }

        private void RemoveVillagerPerk(Villager villager, VillagerPerkModel perk)
        {
            villager.perks.Remove(perk.Name);
        }
    }
}
