// Stand-in for Steamworks.NET's callback structs and Callback<T>: handlers registered with Create get the
// callbacks that the stand-in posts, when SteamAPI.RunCallbacks runs (each frame, from SteamManager).
using System;
using System.Collections.Generic;

namespace Steamworks
{
    [Flags]
    public enum EPersonaChange
    {
        k_EPersonaChangeName = 0x0001,
        k_EPersonaChangeStatus = 0x0002,
        k_EPersonaChangeComeOnline = 0x0004,
        k_EPersonaChangeGoneOffline = 0x0008,
        k_EPersonaChangeGamePlayed = 0x0010,
        k_EPersonaChangeGameServer = 0x0020,
        k_EPersonaChangeAvatar = 0x0040,
        k_EPersonaChangeJoinedSource = 0x0080,
        k_EPersonaChangeLeftSource = 0x0100,
        k_EPersonaChangeRelationshipChanged = 0x0200,
        k_EPersonaChangeNameFirstSet = 0x0400,
        k_EPersonaChangeBroadcast = 0x0800,
        k_EPersonaChangeNickname = 0x1000,
        k_EPersonaChangeSteamLevel = 0x2000,
        k_EPersonaChangeRichPresence = 0x4000,
    }

    public struct PersonaStateChange_t
    {
        public ulong m_ulSteamID;
        public EPersonaChange m_nChangeFlags;
    }

    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        /// <summary>
        /// Handlers stay registered for good, since this stub has no Unregister or Dispose, unlike
        /// Steamworks.NET, whose Callback&lt;T&gt; unregisters when disposed or garbage collected.
        /// </summary>
        static readonly List<Callback<T>> registered = new List<Callback<T>>();

        readonly DispatchDelegate func;

        Callback(DispatchDelegate func)
        {
            this.func = func;
        }

        public static Callback<T> Create(DispatchDelegate func)
        {
            var callback = new Callback<T>(func);
            registered.Add(callback);
            return callback;
        }

        // Queues the callback for the next SteamAPI.RunCallbacks.
        internal static void Post(T param)
        {
            SteamAPI.Post(() =>
            {
                foreach (var callback in registered.ToArray())
                    callback.func(param);
            });
        }
    }
}
