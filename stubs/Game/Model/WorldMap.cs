// Stand-in for the game: biome models of the world map.
using Eremite.Model;
using Eremite.Model.Generator;
using UnityEngine;

namespace Eremite.WorldMap
{
    public partial class SeasonRewardModel
    {
        public EffectsTableModel effectsTable;
    }

    public partial class BiomeSeasonsModel
    {
        public SeasonRewardModel[] SeasonRewards = new SeasonRewardModel[0];
    }

    // A node of the biome's glades: a deposit or a lake.
    public partial class DepositChance
    {
        public int amount;
        public ResourceModel deposit;
    }

    public partial class DepositsLevelModel
    {
        public DepositChance[] chances = new DepositChance[0];
    }

    public partial class GladesDepositsModel
    {
        public DepositsLevelModel[] levels = new DepositsLevelModel[0];
    }

    public partial class BiomeModel : ScriptableObject
    {
        public string Name => name;
        public bool isTutorialBiome;
        public BiomeSeasonsModel seasons = new BiomeSeasonsModel();
        public GladesDepositsModel gladesDeposits;
        public MapResourcesModel mapResources = new MapResourcesModel();
    }
}
