// Stand-in for Dark Tonic's MasterAudio: no audio device; it keeps the volumes and playlists set on it, and
// custom events fired with FireCustomEvent reach the registered receivers that subscribe to them.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public static class MasterAudio
    {
        public class Playlist
        {
            public string playlistName;
            public float crossFadeTime = 1f;
        }

        static readonly List<ICustomEventReceiver> receivers = new List<ICustomEventReceiver>();
        static readonly List<Playlist> playlists = new List<Playlist>();

        public static bool LogOutOfVoices { get; set; } = true;

        public static float PlaylistMasterVolume { get; set; } = 1f;

        public static void AddCustomEventReceiver(ICustomEventReceiver receiver, Transform receiverTrans)
        {
            if (!receivers.Contains(receiver))
                receivers.Add(receiver);
        }

        public static void RemoveCustomEventReceiver(ICustomEventReceiver receiver)
        {
            receivers.Remove(receiver);
        }

        // Delivers the event to every registered receiver that subscribes to it, with the origin's
        // position; `global` only widens the range of the real one's receivers.
        public static void FireCustomEvent(string customEventName, Transform originObject, bool global = false)
        {
            var origin = originObject != null ? originObject.position : Vector3.zero;
            foreach (var receiver in receivers.ToArray())
            {
                if (receivers.Contains(receiver) && receiver.SubscribesToEvent(customEventName))
                    receiver.ReceiveEvent(customEventName, origin);
            }
        }

        public static Playlist GrabPlaylist(string playlistName, bool logErrorIfNotFound = true, bool createAndGrab = false)
        {
            var playlist = playlists.Find(p => p.playlistName == playlistName);
            if (playlist == null && createAndGrab)
            {
                playlist = new Playlist { playlistName = playlistName };
                playlists.Add(playlist);
            }
            return playlist;
        }

        // Nothing plays, so a bus has nothing to pause.
        public static void PauseBus(string busName) { }

        public static void UnpauseBus(string busName) { }
    }
}
