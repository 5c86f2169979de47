// Stand-in for the game: buildings, their models, state, placement and construction.
using System;
using System.Collections.Generic;
using System.Linq;
using Eremite.Buildings.Scaffoldings;
using Eremite.Controller;
using Eremite.Model;
using Eremite.Services;
using UniRx;
using UnityEngine;

namespace Eremite.Buildings
{
    public enum FieldType { Null, Empty, Terrain, Grass, DryGround, WildBush, BuildingOccupied }

    // Which cells of a building's size it occupies, row by row.
    public partial class FootprintMap
    {
        public int width;
        public int height;
        public FieldType[] fields;

        // The cell at (x, y) of the rotated (90 degrees per step) and mirrored footprint.
        public FieldType Get(int x, int y, int rotation, bool mirrored = false)
        {
            int w = rotation % 2 == 0 ? width : height, h = rotation % 2 == 0 ? height : width;
            if (mirrored) x = w - 1 - x;
            for (int i = 0; i < rotation % 4; i++)
            {
                (x, y) = (h - 1 - y, x);
                (w, h) = (h, w);
            }
            return fields[y * width + x];
        }
    }

    public static partial class FieldExtensions
    {
        public static Vector3 ToWorld(this Vector2Int field) => new Vector3(field.x, 0f, field.y);
    }

    public partial class BuildingCategoryModel : ScriptableObject
    {
        public string Name => name;
    }

    public partial class BuildingLevelModel
    {
        public GoodRef[] requiredGoods = new GoodRef[0];
        public BuildingPerkModel[] options = new BuildingPerkModel[0];
    }

    public partial class WorkplaceModel { }

    public partial class BuildingModel : ScriptableObject
    {
        public LocaText displayName;
        private LocaText description;
        public Sprite icon;
        public Building prefab;
        public BuildingCategoryModel category;
        private int order;
        public DLCType dlc;
        public ModelTag[] tags = new ModelTag[0];
        public bool initiallyEssential;
        public bool canBePicked = true;
        public bool canBeRuined = true;
        public int maxAmount;
        public BuildingModel replaces;
        public GoodRef[] requiredGoods = new GoodRef[0];
        public bool blockRequiredGoodsScaling;
        public float constructionPerSec = 1f;
        public int maxBuilders = 1;
        public FieldType[] allowedTerrains = new FieldType[0];
        public Vector2Int size = Vector2Int.one;
        public FootprintMap footprintMap;
        public bool canRotate = true;
        public bool canBeMirrored = true;
        public bool traversable;
        public bool repeatable;
        public bool highlightFarms;

        public string Name => name;
        public string Description => description?.Text;
        public int Order => order;

        // No content of the stand-in is behind a DLC.
        public bool HasAccessTo() => true;
    }

    public partial class BuildingState
    {
        public int id;
        public string model;
        public Vector2Int field;
        public int rotation;
        public bool mirrored;
        public bool placed;
        public float constructionProgress;
        public bool finished;
        public bool isSleeping;
        public List<string> perks = new List<string>();
    }

    public abstract partial class Building : MonoBehaviour
    {
        public BuildingModel model;
        public BuildingView view;
        private Transform entrance;
        public ReactiveProperty<bool> IsRemoved;
        public ReactiveProperty<bool> IsSleeping;

        public abstract BuildingState BuildingState { get; }
        public int Id => BuildingState.id;
        public string ModelName => model.Name;
        public BuildingModel BuildingModel => model;
        public Vector2Int Field => BuildingState.field;
        public int Rotation => BuildingState.rotation;
        public bool IsMirrored => BuildingState.mirrored;
        public Vector2Int Size => Rotation % 2 == 0 ? model.size : new Vector2Int(model.size.y, model.size.x);

        public bool IsFinished() => BuildingState.finished;

        // A new building of this prefab's model: its state is created and set up.
        public void SetUpNew(int id, int rotation)
        {
            var state = CreateState();
            state.id = id;
            state.model = model.Name;
            state.rotation = rotation;
            SetUpState(state);
        }

        protected abstract BuildingState CreateState();
        protected abstract void SetUpState(BuildingState state);

        protected void SetUpBase(BuildingState state)
        {
            IsRemoved = new ReactiveProperty<bool>();
            IsSleeping = new ReactiveProperty<bool> { Value = state.isSleeping };
            if (view != null) view.SetRotation(state.rotation);
        }

        public void SetPosition(Vector3 position)
        {
            transform.position = position;
            BuildingState.field = new Vector2Int((int)Math.Floor(position.x), (int)Math.Floor(position.z));
        }

        public bool CanBePlaced() => Serviceable.GameServices.ConstructionService.CanPlaceOnGrid(this);

        // Placed on the map: the fields are taken and the construction starts.
        public void ManualPlacingFinished()
        {
            BuildingState.placed = true;
            foreach (var field in OccupiedFields()) Serviceable.MapService.SetObjectOn(field, this);
            Serviceable.BuildingsService.AddBuilding(this);
            var scaffolding = GetComponentInChildren<ScaffoldingConstructionAnimator>(true);
            if (scaffolding != null) scaffolding.Prepare(this);
        }

        public void FinishConstruction()
        {
            BuildingState.finished = true;
            // Perks granted to the model reach the buildings finished later.
            foreach (var perk in Serviceable.EffectsService.GetPerksFor(model)) ((BuildingPerkModel)Serviceable.Settings.GetEffect(perk)).Apply(this);
            OnFinished();
        }

        public virtual void OnFinished() { }

        public void Remove()
        {
            IsRemoved.Value = true;
            FreeFields();
            Serviceable.BuildingsService.RemoveBuilding(this);
            Destroy(gameObject);
        }

        protected void FreeFields()
        {
            foreach (var field in OccupiedFields())
                if (ReferenceEquals(Serviceable.MapService.GetObjectOn(field), this)) Serviceable.MapService.SetObjectOn(field, null);
        }

        protected bool Covers(Vector2Int field) =>
            field.x >= Field.x && field.y >= Field.y && field.x < Field.x + Size.x && field.y < Field.y + Size.y;

        protected IEnumerable<Vector2Int> OccupiedFields()
        {
            for (int y = 0; y < Size.y; y++)
                for (int x = 0; x < Size.x; x++)
                    if (model.footprintMap == null || model.footprintMap.Get(x, y, Rotation, IsMirrored) != FieldType.Null)
                        yield return Field + new Vector2Int(x, y);
        }

        // Builders advance a placed building until it is finished.
        protected virtual void Update()
        {
            var state = BuildingState;
            if (state == null || !state.placed || state.finished) return;
            state.constructionProgress += model.constructionPerSec * Serviceable.GameServices.GameTimeService.DeltaTime;
            if (state.constructionProgress >= 1f) FinishConstruction();
        }

        // Host side: a prefab with the game's hierarchy (ToRotate/Content, an entrance, the view).
        public static T CreatePrefab<T>(BuildingModel model, Transform parent) where T : Building
        {
            var root = new GameObject(model.Name);
            root.transform.SetParent(parent, false);
            var building = root.AddComponent<T>();
            building.view = BuildingView.Create(root);
            building.entrance = new GameObject("Entrance").transform;
            building.entrance.SetParent(building.view.RotationParent, false);
            building.model = model;
            model.prefab = building;
            return building;
        }
    }

    public partial class BuildingView : MonoBehaviour
    {
        private Transform rotationParent;
        public Transform UIParent;

        public Transform RotationParent => rotationParent;

        public void SetRotation(int rotation) => rotationParent.localRotation = Quaternion.Euler(0f, rotation * 90f, 0f);

        public static BuildingView Create(GameObject root)
        {
            var view = root.AddComponent<BuildingView>();
            view.rotationParent = new GameObject("ToRotate").transform;
            view.rotationParent.SetParent(root.transform, false);
            new GameObject("Content").transform.SetParent(view.rotationParent, false);
            view.UIParent = new GameObject("UI").transform;
            view.UIParent.SetParent(root.transform, false);
            return view;
        }
    }

    // Moves the building's art from its unbuilt to its built position as construction goes on.
    public partial class ConstructionAnimator : MonoBehaviour
    {
        private Transform buildingParent;
        private Vector3 unconstructedPosition;
        private Vector3 constructedPosition;

        public void SetProgress(float progress) =>
            buildingParent.localPosition = unconstructedPosition + (constructedPosition - unconstructedPosition) * progress;
    }

    // Shows a scaffolding while the building is under construction.
    public partial class SimpleConstructionAnimator : MonoBehaviour
    {
        private GameObject scaffoldingPrefab;
        private GameObject scaffolding;

        public void Show() => scaffolding = Instantiate(scaffoldingPrefab, transform);

        public void Hide() => Destroy(scaffolding);
    }

    public partial class BuildingCreator
    {
        private static int lastId;

        public Building CreateBuilding(BuildingModel model, int rotation)
        {
            var building = UnityEngine.Object.Instantiate(model.prefab);
            building.model = model;
            building.SetUpNew(++lastId, rotation);
            return building;
        }
    }

    public partial interface IBuildingRequest
    {
        BuildingModel Model { get; }
        void Place(List<Vector2Int> fields);
    }

    // A request that places a building on each of several dragged fields.
    public partial class GroupRequest : Serviceable, IBuildingRequest
    {
        private readonly BuildingModel model;
        protected readonly RoadPlanner planner;
        private readonly Action finished;

        public GroupRequest(BuildingModel model, RoadPlanner planner, Action finished) : this(planner, finished)
        {
            this.model = model;
        }

        protected GroupRequest(RoadPlanner planner, Action finished)
        {
            this.planner = planner;
            this.finished = finished;
        }

        public virtual BuildingModel Model => model;

        public void Place(List<Vector2Int> fields)
        {
            Spawn(fields);
            finished();
        }

        protected virtual void Spawn(List<Vector2Int> positions)
        {
            var creator = new BuildingCreator();
            foreach (var position in positions)
            {
                var building = creator.CreateBuilding(Model, 0);
                building.SetPosition(position.ToWorld());
                if (building.CanBePlaced()) building.ManualPlacingFinished();
                else UnityEngine.Object.Destroy(building.gameObject);
            }
        }
    }
}
