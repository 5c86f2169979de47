// Stand-in for the game: the races of the content and how their villagers go about their work.
using Eremite.Buildings;
using Eremite.Characters.Behaviours;

namespace Eremite.Model
{
    public partial class RaceModel
    {
        // Its woodcutters cut in batches and leave the wood in the camp.
        public bool cutsTreesInBatches;
    }

    public partial class Settings
    {
        public RaceModel[] Races = new RaceModel[0];
    }
}

namespace Eremite.Characters
{
    public partial class Actor
    {
        // The behaviour this actor runs at the building.
        protected virtual ActorBehaviour CreateWorkBehaviour(ProductionBuilding building) => building.CreateWorkBehaviour();
    }
}

namespace Eremite.Characters.Villagers
{
    public partial class Villager
    {
        protected override ActorBehaviour CreateWorkBehaviour(ProductionBuilding building) =>
            building is Camp && raceModel != null && raceModel.cutsTreesInBatches ? new CutTreesInBatches() : base.CreateWorkBehaviour(building);
    }
}
