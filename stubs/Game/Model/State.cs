// Stand-in for the game: settlement and meta state kept by the game's state services.
using System.Collections.Generic;
using UnityEngine;

namespace Eremite.Model.State
{
    // The whole state of one running settlement; a new object for every new or loaded game.
    public partial class GameState { }

    public partial class GladeRelicState
    {
        public string name;
        public Vector2Int field;
        public bool blocked;
    }

    public partial class GladeState
    {
        public string model;
        public DangerLevel dangerLevel;
        public bool wasDiscovered;
        public List<Vector2Int> fields = new List<Vector2Int>();
        public List<GladeRelicState> relics = new List<GladeRelicState>();
    }

    public partial class ReputationPickState
    {
        public bool isWild;
        public List<ReputationReward> options = new List<ReputationReward>();
    }

    public partial class ReputationRewardsState
    {
        public int wildPicksLeft;
        public ReputationPickState currentPick;
    }

    public partial class SeasonalEffectState
    {
        public string model;
        public SeasonalEffectType type;
        public bool isPositive;
        public bool isActive;
    }

    public partial class TradeOfferState { }

    public partial class TradeTownState
    {
        public int standingLevel;
        public bool isMaxStanding;
        public int valueForLevelUp;
        public List<TradeOfferState> offers = new List<TradeOfferState>();
    }

    // The player's meta level and experience.
    public partial class LevelState
    {
        public int level;
        public int exp;
        public int targetExp;
    }
}
