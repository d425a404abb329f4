// Stand-in for Steamworks.NET's SteamAPI: always initialized; RunCallbacks delivers the callbacks posted before it.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamAPI
    {
        static readonly Queue<Action> pending = new Queue<Action>();

        public static bool Init() => true;

        public static void Shutdown()
        {
            pending.Clear();
        }

        public static void RunCallbacks()
        {
            // Callbacks posted while these run wait for the next call.
            for (int count = pending.Count; count > 0; count--)
                pending.Dequeue()();
        }

        internal static void Post(Action dispatch) => pending.Enqueue(dispatch);
    }
}
