// Stand-in for the game's content: what the modding API needs to register buildings.
namespace Eremite.Model
{
    public partial class Settings
    {
        public void ResetBuildingsCache() => buildingsCache = new ModelCache<Eremite.Buildings.BuildingModel>();
    }
}
