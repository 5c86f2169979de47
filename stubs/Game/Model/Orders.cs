// Stand-in for the game: order models, their objective logic and order state.
using System;
using System.Collections.Generic;
using Eremite.WorldMap;
using UnityEngine;

namespace Eremite.Model.Orders
{
    public enum OrderLogicType { Count }

    public enum OrderDifficulty { Hard }

    public partial class OrderTierModel : ScriptableObject
    {
        public string Name => name;
    }

    [Serializable]
    public abstract partial class OrderLogic
    {
        public abstract OrderLogicType Type { get; }
        public abstract bool Timed { get; }
        public abstract Sprite Icon { get; }
        public abstract Sprite TypeIcon { get; }
        public abstract string DisplayName { get; }
        public abstract string Description { get; }

        public abstract string GetAmountText();
        public abstract string GetAmountText(ObjectiveState state);
        public abstract void InitState(ObjectiveState state);
        public abstract bool IsCompleted(ObjectiveState state);
        public abstract bool CanBePicked();
        public abstract string GetObjectiveText(ObjectiveState state);
    }

    public partial class OrderLogicsSet
    {
        public OrderDifficulty difficulty;
        public OrderLogic[] logics = new OrderLogic[0];
    }

    public partial class OrderModel : ScriptableObject
    {
        public string Name => name;
        public LocaText displayName;
        public bool hasCustomDeliverText;
        public LocaText customDeliverText;
        public bool isActive = true;
        public OrderTierModel[] tiers = new OrderTierModel[0];
        public BiomeModel[] excludeOnBiomes = new BiomeModel[0];
        public OrderLogicsSet[] logicsSets = new OrderLogicsSet[0];
        public ReputationEffectModel reputationReward;

        public OrderLogic[] GetLogics(int setIndex) => logicsSets[setIndex].logics;
    }

    public partial class ObjectiveState
    {
        public int amount;
        public float floatAmount;
        public float complyTime;
        public bool completed;
    }

    public partial class OrderPickState
    {
        public string model;
        public int setIndex;
        public List<string> rewards = new List<string>();
    }

    public partial class OrderState
    {
        public int id;
        public string model;
        public string tierModel;
        public int setIndex;
        public float startTime;
        public bool started;
        public bool seen;
        public bool tracked;
        public bool picked;
        public bool completed;
        public ObjectiveState[] objectives = new ObjectiveState[0];
        public List<OrderPickState> picks = new List<OrderPickState>();
        public List<string> rewards = new List<string>();
    }
}
