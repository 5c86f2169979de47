// Stand-in for the game, host side: villagers of a race taking a workplace.
using System.Linq;
using Eremite.Buildings;
using Eremite.Characters.Villagers;

namespace Eremite
{
    public static partial class GameHost
    {
        // A villager of the race who takes the building's first free workplace.
        public static Villager Hire(ProductionBuilding building, string race)
        {
            var villager = Hire(building);
            villager.raceModel = Settings.Races.First(r => r.Name == race);
            return villager;
        }
    }
}
