// Stand-in for MasterAudio's PlaylistController: a playlist player whose instances are listed; it plays nothing.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class PlaylistController : MonoBehaviour
    {
        static readonly List<PlaylistController> instances = new List<PlaylistController>();

        public static List<PlaylistController> Instances => instances;

        public MasterAudio.Playlist CurrentPlaylist { get; set; }

        public AudioSource ActiveAudioSource { get; set; }

        public AudioSource FadingSource { get; set; }

        void Awake()
        {
            instances.Add(this);
        }

        void OnDestroy()
        {
            instances.Remove(this);
        }
    }
}
