// Stand-in for the game: the result screen's sounds.
namespace Eremite.Services
{
    public static partial class Sounds
    {
        public static readonly SoundModel GameWon = new SoundModel("GameWon");
        public static readonly SoundModel GameLost = new SoundModel("GameLost");
    }
}
