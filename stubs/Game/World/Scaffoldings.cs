// Stand-in for the game: the scaffolding set up around a building under construction.
using System.Collections.Generic;
using UnityEngine;

namespace Eremite.Buildings.Scaffoldings
{
    public partial class ScaffoldingConstructionAnimator : MonoBehaviour
    {
        public List<Vector2Int> edges = new List<Vector2Int>();

        public void Prepare(Building building) => edges = new BuildingEdgesCalculator().Calculate(building);
    }

    // Collects the building's edge cells, up to the native limit of 20.
    public partial class BuildingEdgesCalculator
    {
        private readonly List<Vector2Int> edges = new List<Vector2Int>();

        public List<Vector2Int> Calculate(Building building)
        {
            for (int y = 0; y < building.Size.y; y++)
                for (int x = 0; x < building.Size.x; x++)
                {
                    if (!Continiue()) return edges;
                    if (Occupied(building, x, y) && (!Occupied(building, x - 1, y) || !Occupied(building, x + 1, y)
                        || !Occupied(building, x, y - 1) || !Occupied(building, x, y + 1)))
                        edges.Add(building.Field + new Vector2Int(x, y));
                }
            return edges;
        }

        public bool Continiue() => edges.Count < 20;

        private static bool Occupied(Building building, int x, int y) =>
            x >= 0 && y >= 0 && x < building.Size.x && y < building.Size.y && (building.BuildingModel.footprintMap == null
                || building.BuildingModel.footprintMap.Get(x, y, building.Rotation, building.IsMirrored) != FieldType.Null);
    }
}
