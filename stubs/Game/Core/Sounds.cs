// Stand-in for the game: the sound manager and its named sounds.
using System.Collections.Generic;

namespace Eremite.Services
{
    public partial class SoundModel
    {
        public string name;

        public SoundModel(string name)
        {
            this.name = name;
        }
    }

    public static partial class Sounds
    {
        public static readonly SoundModel Button = new SoundModel("Button");
        public static readonly SoundModel OrderStarted = new SoundModel("OrderStarted");
        public static readonly SoundModel OrderCompleted = new SoundModel("OrderCompleted");
        public static readonly SoundModel TraderTransactionCompleted = new SoundModel("TraderTransactionCompleted");
        public static readonly SoundModel RelicStartWithWorkingEffects = new SoundModel("RelicStartWithWorkingEffects");
    }

    // Keeps every sound played, in order.
    public static partial class SoundsManager
    {
        public static readonly List<SoundModel> Played = new List<SoundModel>();

        /// <summary>
        /// In this stub, the sound is only added to Played and never heard, whereas the game's
        /// manager plays it.
        /// </summary>
        public static void PlaySoundEffect(SoundModel sound)
        {
            Played.Add(sound);
        }

        public static void PlayButtonSound()
        {
            PlaySoundEffect(Sounds.Button);
        }
    }
}
