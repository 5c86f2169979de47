// Stand-in for the game's building model: what the modding API's builder needs.
using Eremite.Model;

namespace Eremite.Buildings
{
    public partial class BuildingModel
    {
        public void SetDescriptionText(LocaText text) => description = text;
    }
}
