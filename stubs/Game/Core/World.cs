// Stand-in for the game: the map, glades, ores, springs, buildings and villagers of a settlement.
using System.Collections.Generic;
using System.Linq;
using Eremite.Buildings;
using Eremite.Characters.Villagers;
using Eremite.Map;
using Eremite.MapObjects;
using Eremite.Model.State;
using UnityEngine;

namespace Eremite.Services
{
    public partial class MapService : Serviceable
    {
        public Dictionary<Vector2Int, Field> fields = new Dictionary<Vector2Int, Field>();
        public Dictionary<Vector2Int, object> objects = new Dictionary<Vector2Int, object>();

        public bool InBounds(Vector2Int field)
        {
            return fields.ContainsKey(field);
        }

        public Field GetField(Vector2Int field)
        {
            return fields[field];
        }

        public bool IsFieldEmpty(Vector2Int field)
        {
            return !objects.ContainsKey(field);
        }

        public object GetObjectOn(Vector2Int field)
        {
            return objects.TryGetValue(field, out var mapObject) ? mapObject : null;
        }

        public bool IsTraversable(Vector2Int field)
        {
            var mapObject = GetObjectOn(field);
            return mapObject == null || mapObject is Building building && building.BuildingModel.traversable;
        }

        public void SetObjectOn(Vector2Int field, object mapObject)
        {
            if (mapObject == null)
            {
                objects.Remove(field);
            }
            else
            {
                objects[field] = mapObject;
            }
        }
    }

    public partial class GladesService : Serviceable
    {
        // Fields of a glade not yet revealed.
        public bool IsGlade(Vector2Int field)
        {
            return StateService.World.glades.Any(g => !g.wasDiscovered && g.fields.Contains(field));
        }

        public void RevealGlade(GladeState glade)
        {
            glade.wasDiscovered = true;
            StateService.Stats.gladesDiscovered.Add(new GladeDiscoveryRecord { level = glade.dangerLevel });
            // The forest grows hostile: 20 points for each danger level of the glade.
            GameServices.HostilityService.AddSourcePoints(HostilityService.GladesSource, 20 * (int)glade.dangerLevel);
        }
    }

    public partial class OreService : Serviceable
    {
        public bool HasOre(Vector2Int field)
        {
            return Object.FindObjectsOfType<Ore>().Any(o => o.field == field);
        }
    }

    public partial class SpringsService : Serviceable
    {
        public Dictionary<Vector2Int, SpringModel> springs = new Dictionary<Vector2Int, SpringModel>();

        public bool CanCreateNewSpring(SpringModel model, Vector2Int field)
        {
            return FieldsOf(model, field).All(f => MapService.InBounds(f) && MapService.IsFieldEmpty(f) && !GladesService.IsGlade(f));
        }

        public void CreateNewSpring(SpringModel model, Vector2Int field)
        {
            springs[field] = model;
            foreach (var f in FieldsOf(model, field))
            {
                MapService.SetObjectOn(f, model);
            }
        }

        static IEnumerable<Vector2Int> FieldsOf(SpringModel model, Vector2Int origin)
        {
            for (int x = 0; x < model.size.x; x++)
            {
                for (int y = 0; y < model.size.y; y++)
                {
                    yield return origin + new Vector2Int(x, y);
                }
            }
        }
    }

    public partial class ConstructionService : Serviceable
    {
        // Every field of the footprint is on the map, of an allowed terrain, free or its own, and
        // outside glades.
        public bool CanPlaceOnGrid(Building mapObject)
        {
            for (int x = 0; x < mapObject.Size.x; x++)
            {
                for (int y = 0; y < mapObject.Size.y; y++)
                {
                    var footprint = mapObject.BuildingModel.footprintMap;
                    if (footprint != null && footprint.Get(x, y, mapObject.Rotation, mapObject.IsMirrored) == FieldType.Null)
                    {
                        continue;
                    }
                    var field = mapObject.Field + new Vector2Int(x, y);
                    if (!MapService.InBounds(field) || !mapObject.BuildingModel.allowedTerrains.Contains(MapService.GetField(field).Type)
                        || GladesService.IsGlade(field) || !MapService.IsFieldEmpty(field) && !ReferenceEquals(MapService.GetObjectOn(field), mapObject))
                    {
                        return false;
                    }
                }
            }
            // A mine stands only over ore.
            return mapObject is not Mine mine || mine.IsOnRequiredOre();
        }
    }

    public partial class BuildingsService : Serviceable
    {
        public Dictionary<int, Building> Buildings = new Dictionary<int, Building>();
        public Dictionary<int, Camp> Camps = new Dictionary<int, Camp>();
        public Dictionary<int, GathererHut> GathererHuts = new Dictionary<int, GathererHut>();
        public Dictionary<int, Hearth> Hearths = new Dictionary<int, Hearth>();
        public Dictionary<int, Institution> Institutions = new Dictionary<int, Institution>();
        public Dictionary<int, Mine> Mines = new Dictionary<int, Mine>();
        public Dictionary<int, Relic> Relics = new Dictionary<int, Relic>();

        public void AddBuilding(Building building)
        {
            Buildings[building.Id] = building;
            switch (building)
            {
                case Camp camp: Camps[camp.Id] = camp; break;
                case GathererHut hut: GathererHuts[hut.Id] = hut; break;
                case Hearth hearth: Hearths[hearth.Id] = hearth; break;
                case Institution institution: Institutions[institution.Id] = institution; break;
                case Mine mine: Mines[mine.Id] = mine; break;
                case Relic relic: Relics[relic.Id] = relic; break;
            }
        }

        public void RemoveBuilding(Building building)
        {
            Buildings.Remove(building.Id);
            Camps.Remove(building.Id);
            GathererHuts.Remove(building.Id);
            Hearths.Remove(building.Id);
            Institutions.Remove(building.Id);
            Mines.Remove(building.Id);
            Relics.Remove(building.Id);
        }
    }

    public partial class VillagersService : Serviceable
    {
        public Dictionary<int, Villager> Villagers = new Dictionary<int, Villager>();
    }
}
