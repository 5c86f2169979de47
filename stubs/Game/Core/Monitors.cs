// Stand-in for the game: the monitors that raise alerts about buildings.
using System.Linq;
using Eremite.Buildings;
using Eremite.MapObjects;

namespace Eremite.Services.Monitors
{
    public partial class MinesMonitor : Serviceable
    {
        public bool IsActive()
        {
            return BuildingsService.Mines.Values.Any(m => m.IsFinished() && HasNoOres(m));
        }

        public bool HasNoOres(Mine mine)
        {
            return !mine.IsOnRequiredOre();
        }
    }

    public partial class CampsMonitor : Serviceable
    {
        public bool IsActive()
        {
            return BuildingsService.Camps.Values.Any(c => c.IsFinished() && HasNoResources(c));
        }

        public bool HasNoResources(Camp camp)
        {
            return !new CampResourceFinder(camp).AnyResourceAvailable();
        }
    }

    public partial class GathererHutsMonitor : Serviceable
    {
        public bool IsActive()
        {
            return BuildingsService.GathererHuts.Values.Any(h => h.IsFinished() && HasNoDeposits(h));
        }

        public bool HasNoDeposits(GathererHut hut)
        {
            return !hut.CanStartProduction();
        }
    }

    // Finished camps with no tree left to cut.
    public partial class NoTreesMarkedMonitor : Serviceable
    {
        public bool IsActive()
        {
            return HaveAnyCamps() && !UnityEngine.Object.FindObjectsOfType<NaturalResource>().Any(t => t.charges > 0);
        }

        public bool HaveAnyCamps()
        {
            return BuildingsService.Camps.Values.Any(c => c.IsFinished());
        }
    }
}
