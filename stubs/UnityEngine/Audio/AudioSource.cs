// Stand-in for Unity's UnityEngine.AudioSource and AudioClip: keep the values set on them; play nothing.
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; set; }
        public int frequency { get; set; } = 44100;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;

        // Playing is only a flag here: the clip never advances or ends by itself.
        public bool isPlaying { get; private set; }
        public float time { get; set; }

        public int timeSamples
        {
            get => clip != null ? (int)(time * clip.frequency) : 0;
            set => time = clip != null && clip.frequency > 0 ? (float)value / clip.frequency : 0f;
        }

        public void Play()
        {
            time = 0f;
            isPlaying = clip != null;
        }

        public void Stop()
        {
            isPlaying = false;
            time = 0f;
        }

        public void Pause() => isPlaying = false;
    }
}
