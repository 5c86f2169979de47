// Stand-in for the game: goods, needs, resources, texts and other content models.
using System.Collections.Generic;
using Eremite.Characters;
using UnityEngine;

namespace Eremite.Model
{
    public partial class LocaText
    {
        public string key;
        public string Text { get; set; }
    }

    public partial struct Good
    {
        public static readonly Good None = new Good(null, 0);

        public string name;
        public int amount;

        public Good(string name, int amount)
        {
            this.name = name;
            this.amount = amount;
        }

        public static Good operator *(Good good, int multiplier) => new Good(good.name, good.amount * multiplier);
    }

    public enum StorageOperationType { Base, Construction, Consumption, SetupGoods, OrderCompleted, custom }

    public enum DLCType { None, Base }

    public enum DangerLevel { None, Dangerous, Forbidden }

    public enum ResourceSize { Medium, Large }

    public partial class ModelTag : ScriptableObject
    {
        public string Name => name;
    }

    public partial class GradeModel : ScriptableObject
    {
        public int level;
    }

    public partial class GoodModel : ScriptableObject
    {
        public string Name => name;
        public LocaText displayName;
        public Sprite icon;
        public bool isActive = true;
        public bool canBeBurned;
        public bool eatable;
    }

    public partial class GoodRef
    {
        public GoodModel good;
        public int amount;

        public string Name => good.Name;
        public string DisplayName => good.displayName.Text;

        public Good ToGood() => new Good(good.Name, amount);
    }

    public partial class GoodRefChance : GoodRef
    {
        public float chance;
    }

    public partial class NeedCategoryModel : ScriptableObject
    {
        public string Name => name;
    }

    public partial class NeedModel : ScriptableObject
    {
        public string Name => name;
        public NeedCategoryModel category;
        public bool requiresInstitution;
        public GoodModel referenceGood;
    }

    public partial class RaceModel : ScriptableObject
    {
        public string Name => name;
        public NeedModel[] needs = new NeedModel[0];
    }

    // A glade event or ruin is a building of the map.
    public partial class RelicModel : Eremite.Buildings.BuildingModel
    {
        public bool isGladeEvent;
        public DangerLevel dangerLevel;
        public Eremite.Model.Sound.SoundRef resolvedSound;
        public float investigationTime;
    }

    public partial class ResourceModel : ScriptableObject
    {
        public string Name => name;
        public LocaText displayName;
        public Sprite icon;
        public bool isActive = true;
        public ResourceSize type;
        public Vector2Int size;
        public int charges;
        public GradeModel minGradeToCollect;
        public GoodRef production;
        public GoodRefChance[] extraProduction = new GoodRefChance[0];
        public GameObject[] prefabs = new GameObject[0];

        public Sprite Icon => icon;
        public string GoodName => production.Name;
    }

    public partial class ResourceDepositModel : ResourceModel { }

    public partial class LakeModel : ResourceModel { }

    // Trees and other natural resources cut by camps.
    public partial class NaturalResourceModel : ResourceModel
    {
        public string RefGoodName => GoodName;
    }

    public partial class AutomatonModel : ScriptableObject
    {
        public string Name => name;
        public LocaText displayName;
        public LocaText description;
        public Sprite icon;
        public ActorTaskType behaviour;
        public bool occupiesWorkplace;
    }

    public partial class GoalModel : ScriptableObject
    {
        public string Name => name;
        public LocaText displayName;
        public Sprite icon;
    }

    public partial class MetaCurrency
    {
        public string name;
        public int amount;

        public MetaCurrency() { }

        public MetaCurrency(string name, int amount)
        {
            this.name = name;
            this.amount = amount;
        }
    }

    public partial class MetaCurrencyModel : ScriptableObject
    {
        public string Name => name;
        public LocaText displayName;
        public Sprite icon;

        public string DisplayName => displayName.Text;
        public Sprite Icon => icon;
    }

    public partial class DifficultyModel : ScriptableObject
    {
        public string Name => name;
        public int sealFramentsForWin;
        // 0 when the difficulty isn't a prestige one; modifiers[level - 1] is what prestige level adds.
        public int prestigeLevel;
        public EffectModel[] modifiers = new EffectModel[0];
    }

    public enum SeasonalEffectType { Simple, Conditional }

    public partial class SimpleSeasonalEffectModel : ScriptableObject
    {
        public string Name => name;
        public LocaText displayName;
        public bool isPositive;
        public bool isInCustomMode;
        public EffectModel effect;

        public bool IsPositive => isPositive;
        public string DisplayName => displayName.Text;
    }

    // A seasonal effect listed in the settlement's conditions.
    public partial class SeasonalEffect
    {
        public string name;
        public SeasonalEffectType type;

        public SeasonalEffect() { }

        public SeasonalEffect(string name, SeasonalEffectType type)
        {
            this.name = name;
            this.type = type;
        }
    }

    public partial class ReputationReward
    {
        public string building;
        public string set;
    }

    public partial class TraderMerch
    {
        public float Chance;
        public EffectModel reward;
    }

    public partial class TraderModel : ScriptableObject
    {
        public string Name => name;
        public bool isActive = true;
        public TraderMerch[] merchandise = new TraderMerch[0];
    }

    public partial class AltarEffectModel : ScriptableObject
    {
        public string Name => name;
        public bool isActive = true;
        public EffectModel upgradedEffect;

        public bool CanBeDrawn() => upgradedEffect.CanBeDrawn();
    }

    public partial class HubTierModel
    {
        public EffectModel effect;
    }

    public partial class EffectsTableModel : ScriptableObject
    {
        public EffectModel[] effects = new EffectModel[0];

        public IEnumerable<EffectModel> GetAllEffects() => effects;
    }
}
