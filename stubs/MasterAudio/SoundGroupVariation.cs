// Stand-in for MasterAudio's SoundGroupVariation: one playing variation of a sound group; stopping it raises SoundFinished.
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class SoundGroupVariation : MonoBehaviour
    {
        public delegate void SoundFinishedEventHandler(SoundGroupVariation sender);

        public event SoundFinishedEventHandler SoundFinished;

        public float VarVolume { get; private set; } = 1f;

        public void Stop(bool stopEndDetection = false, bool skipLinked = false)
        {
            SoundFinished?.Invoke(this);
        }

        public void AdjustVolume(float volumePercentage)
        {
            VarVolume = volumePercentage;
        }
    }
}
