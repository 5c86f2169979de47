// Stand-in for the game: workshops, buildings that make goods from goods.
using Eremite.Model;

namespace Eremite.Buildings
{
    public partial class WorkshopModel : ProductionBuildingModel { }

    public partial class Workshop : Building
    {
        public BuildingState state;

        public override BuildingState BuildingState => state;

        protected override BuildingState CreateState() => new BuildingState();
        protected override void SetUpState(BuildingState state) => SetUp(state);

        public void SetUp(BuildingState state)
        {
            this.state = state;
            SetUpBase(state);
        }
    }
}
