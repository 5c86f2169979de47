// Stand-in for the game: the meta config's experience rates, read by the result screen.
namespace Eremite.Model.Configs
{
    public partial class MetaConfig
    {
        public float expPerReputationPoint;
        public int expForVictory;
    }
}
