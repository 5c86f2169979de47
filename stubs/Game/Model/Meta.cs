// Stand-in for the game: configs, meta rewards, sounds and map generation models.
using System.Collections.Generic;
using Eremite.Services;
using UnityEngine;

namespace Eremite.Model.Configs
{
    public partial class TradeStandingLevel
    {
        public int valueToAdvance;
        public string label;
    }

    public partial class TradeRoutesConfig : ScriptableObject
    {
        public int offersAmount;
        public TradeStandingLevel[] standingLevels = new TradeStandingLevel[0];
    }

    public partial class MetaConfig : ScriptableObject
    {
        public Eremite.Model.Meta.LevelModel[] levels = new Eremite.Model.Meta.LevelModel[0];
    }
}

namespace Eremite.Model.Meta
{
    public partial class MetaRewardModel : ScriptableObject
    {
        public string Name => name;
        public LocaText displayName;
        public Sprite icon;
        public bool showUnlocking;

        public string DisplayName => displayName.Text;
        public Sprite Icon => icon;

        public virtual void Consume() { }
    }

    public partial class LevelModel
    {
        public int expCeiling;
        public MetaRewardModel[] rewards = new MetaRewardModel[0];
    }
}

namespace Eremite.Model.Sound
{
    // A set of sounds played in turn.
    public partial class SoundRef
    {
        public SoundModel[] sounds = new SoundModel[0];
        private int next;

        public SoundModel GetNext() => sounds[next++ % sounds.Length];
    }
}

namespace Eremite.Model.Generator
{
    public partial class ResourceRuleModel
    {
        public NaturalResourceModel resource;
    }

    // The natural resources a biome's map is generated with.
    public partial class MapResourcesModel
    {
        public ResourceRuleModel[] resourcesRules = new ResourceRuleModel[0];
    }
}
