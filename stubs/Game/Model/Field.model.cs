// Stand-in for the game: the fertile soil a map field can be enriched with.
namespace Eremite.Map
{
    public partial class Field
    {
        public bool fertileSoil;
    }
}
