// Stand-in for the game: actors, villagers and the behaviours and tasks they run.
using System.Collections.Generic;
using System.Linq;
using Eremite.Buildings;
using Eremite.Characters.Behaviours;
using Eremite.Model;
using Eremite.Services;
using UnityEngine;

namespace Eremite.Characters
{
    public enum ActorTaskType { None, GoToWorkplace, CutTree, GatherDeposit, ReturnToStore, ExtractResources }

    // A worker on the map: it runs its workplace's behaviour over and over.
    public partial class Actor : MonoBehaviour
    {
        public int Id;
        private Building workplace;
        public Good carriedGood;
        public bool isHidden;
        public ActorBehaviour behaviour;

        public bool HasWorkplace() => workplace != null;
        public Building GetWorkplace() => workplace;
        public void SetWorkplace(Building building) => workplace = building;

        public void Hide() => isHidden = true;
        public void Show() => isHidden = false;

        protected virtual void Update()
        {
            if (behaviour == null || behaviour.IsFinished)
            {
                behaviour = workplace is ProductionBuilding building && building.IsFinished() ? CreateWorkBehaviour(building) : null;
                if (behaviour != null && !behaviour.Start(this)) behaviour = null;
            }
            behaviour?.Update();
        }
    }
}

namespace Eremite.Characters.Villagers
{
    public partial class VillagerPerkModel : ScriptableObject
    {
        public string Name => name;
    }

    public partial class Villager : Actor
    {
        public RaceModel raceModel;
        public List<string> perks = new List<string>();
        public List<string> fulfilledNeeds = new List<string>();
        public House house;
        public bool isDead;

        public string Race => raceModel.Name;

        public bool IsAlive() => !isDead;
        public House GetHouse() => house;
        public bool IsNeedFulfilled(NeedModel need) => fulfilledNeeds.Contains(need.Name);
    }
}

namespace Eremite.Characters.Behaviours
{
    public partial class TasksConfig
    {
        public Sprite productionIcon;
    }

    // One step of a behaviour: set up, started, updated until completed, or cancelled.
    public abstract partial class ActorTask
    {
        public static TasksConfig Config = new TasksConfig();
        protected Actor actor;

        public bool IsCompleted { get; private set; }
        public int Id => actor.Id;
        public abstract ActorTaskType Type { get; }

        public void SetUp(Actor actor)
        {
            this.actor = actor;
            IsCompleted = false;
            OnInitFields();
            OnSetUp();
        }

        public void Start() => OnStart();

        // A task loaded with its actor continues without being started again.
        public void Restore(Actor actor)
        {
            this.actor = actor;
            IsCompleted = false;
            OnInitFields();
            OnRestore();
        }

        public void Update() => OnUpdate();

        public void Cancel()
        {
            OnCancel();
            OnEnd();
        }

        protected void SetAsCompleted()
        {
            IsCompleted = true;
            OnComplete();
            OnEnd();
        }

        protected Building GetWorkplace() => actor.GetWorkplace();
        protected void HideActor() => actor.Hide();
        protected void ShowActor() => actor.Show();
        protected void SetCarriedGood(Good good) => actor.carriedGood = good;

        protected virtual void OnInitFields() { }
        protected virtual void OnSetUp() { }
        protected virtual void OnStart() { }
        protected virtual void OnRestore() { }
        protected virtual void OnUpdate() { }
        protected virtual void OnComplete() { }
        protected virtual void OnCancel() { }
        protected virtual void OnEnd() { }

        public virtual string GetDescription() => Type.ToString();
        public virtual Sprite GetIcon() => null;
        public virtual Good GetGoodToShow() => Good.None;
        public virtual float GetProgress() => 0f;
    }

    public partial class GoToWorkplace : ActorTask
    {
        public override ActorTaskType Type => ActorTaskType.GoToWorkplace;

        protected override void OnUpdate()
        {
            // In this stub the actor is placed on the workplace and the task completes in the same
            // update, unlike the game, where the villager walks there over time.
            actor.transform.position = GetWorkplace().transform.position;
            SetAsCompleted();
        }
    }

    // Hauls the carried good to the settlement's storage.
    public partial class ReturnToStore : ActorTask
    {
        public override ActorTaskType Type => ActorTaskType.ReturnToStore;

        protected override void OnUpdate()
        {
            // In this stub the carried good goes straight into storage and the task completes in
            // the same update, unlike the game, where the villager first walks to a storage
            // building.
            if (actor.carriedGood.name != null) Serviceable.StorageService.Store(actor.carriedGood, StorageOperationType.Base);
            actor.carriedGood = Good.None;
            SetAsCompleted();
        }
    }

    public partial class CutTree : ActorTask
    {
        private Camp camp;
        private CampProductionState production;

        public override ActorTaskType Type => ActorTaskType.CutTree;

        protected override void OnInitFields()
        {
            camp = (Camp)GetWorkplace();
            production = camp.GetProductionFor(Id);
        }

        protected override void OnStart() => camp.StartProduction(production, Serviceable.Settings.GetNaturalResource(production.resourceModel));

        protected override void OnUpdate()
        {
            if (production.IsFinished) SetAsCompleted();
        }

        protected override void OnComplete()
        {
            SetCarriedGood(production.mainProduct * production.multiplier);
            camp.GatheringCompleted(production);
        }

        protected override void OnCancel()
        {
            if (camp.HasProudction(production)) camp.ProductionBreaked(production);
        }

        public override float GetProgress() => production.progress;
    }

    public partial class GatherFromDeposit : ActorTask
    {
        private GathererHut hut;
        private CampProductionState production;

        public override ActorTaskType Type => ActorTaskType.GatherDeposit;

        protected override void OnInitFields()
        {
            hut = (GathererHut)GetWorkplace();
            production = hut.GetProductionFor(Id);
        }

        protected override void OnStart() => hut.StartProduction(production, hut.GetDepositModel(production));

        protected override void OnUpdate()
        {
            if (production.IsFinished) SetAsCompleted();
        }

        protected override void OnComplete()
        {
            SetCarriedGood(production.mainProduct * production.multiplier);
            hut.GatheringCompleted(production);
        }

        protected override void OnCancel()
        {
            if (hut.HasProduction(production)) hut.ProductionBreaked(production);
        }

        public override float GetProgress() => production.progress;
    }

    // Runs a behaviour's tasks one after another; goods still carried at the end stay in the workplace.
    public abstract partial class ActorBehaviour
    {
        private Actor owner;
        private ActorTask[] running;
        private int index;

        public bool IsFinished => running == null || index >= running.Length;

        // Starts the work for the actor; false when there is nothing to do.
        public abstract bool Start(Actor actor);

        protected abstract ActorTask[] GetTasks();

        protected void Run(Actor actor)
        {
            owner = actor;
            running = GetTasks();
            index = 0;
            StartCurrent();
        }

        public void Update()
        {
            if (IsFinished) return;
            running[index].Update();
            if (running[index].IsCompleted)
            {
                index++;
                StartCurrent();
            }
        }

        public void Cancel()
        {
            if (IsFinished) return;
            running[index].Cancel();
            running = null;
        }

        private void StartCurrent()
        {
            for (; !IsFinished; index++)
            {
                running[index].SetUp(owner);
                running[index].Start();
                if (!running[index].IsCompleted) return;
            }
            if (owner.carriedGood.name != null && owner.GetWorkplace() is ProductionBuilding building)
            {
                building.ProductionStorage.Store(owner.carriedGood);
                owner.carriedGood = Good.None;
            }
        }
    }

    public partial class CutTrees : ActorBehaviour
    {
        private Actor actor;
        private Camp camp;
        private CampProductionState production;
        private ActorTask[] tasks;

        public override bool Start(Actor actor)
        {
            this.actor = actor;
            camp = (Camp)actor.GetWorkplace();
            if (!camp.resourceFinder.AnyResourceAvailable()) return false;
            CreateProduction();
            Run(actor);
            return true;
        }

        private void CreateProduction()
        {
            production = camp.CreateNewProduction(actor);
            var tree = camp.resourceFinder.FindResource(camp.model.recipes.First(r => r.Name == production.recipe));
            production.resource = tree.field;
            production.resourceModel = tree.model.Name;
        }

        protected override ActorTask[] GetTasks() => tasks ??= new ActorTask[] { new GoToWorkplace(), new CutTree(), new ReturnToStore() };
    }

    // Cuts without hauling: the goods stay in the camp.
    public partial class CutTreesInBatches : CutTrees
    {
        private ActorTask[] batchTasks;

        protected override ActorTask[] GetTasks() => batchTasks ??= new ActorTask[] { new GoToWorkplace(), new CutTree() };
    }

    public partial class GatherDeposits : ActorBehaviour
    {
        private Actor actor;
        private GathererHut hut;
        private CampProductionState production;
        private ActorTask[] tasks;

        public override bool Start(Actor actor)
        {
            this.actor = actor;
            hut = (GathererHut)actor.GetWorkplace();
            if (!hut.CanStartProduction()) return false;
            CreateProduction();
            Run(actor);
            return true;
        }

        private void CreateProduction()
        {
            production = hut.CreateNewProduction(actor);
            production.resource = hut.FindDeposit(production.refGood.name).field;
        }

        protected override ActorTask[] GetTasks() => tasks ??= new ActorTask[] { new GoToWorkplace(), new GatherFromDeposit(), new ReturnToStore() };
    }
}


