// Stand-in for Steamworks.NET's SteamUser, SteamFriends, SteamUtils and SteamApps: one local signed-in user
// (fixed id, the OS user name as persona name), a blank 4x4 avatar, the English game language.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamUser
    {
        // The first individual account id of the public universe.
        internal static readonly CSteamID LocalID = new CSteamID(76561197960265729UL);

        public static CSteamID GetSteamID() => LocalID;
    }

    public static class SteamFriends
    {
        internal const int AvatarHandle = 1;

        static readonly HashSet<ulong> requested = new HashSet<ulong>();

        public static string GetPersonaName() => string.IsNullOrEmpty(Environment.UserName) ? "Player" : Environment.UserName;

        // Other users stay unknown, as Steam answers for accounts it has no data on.
        public static string GetFriendPersonaName(CSteamID steamIDFriend) =>
            steamIDFriend == SteamUser.LocalID ? GetPersonaName() : "[unknown]";

        public static int GetSmallFriendAvatar(CSteamID steamIDFriend) => AvatarHandle;

        // True while the data is being fetched: the first request for a user is answered by a
        // PersonaStateChange_t on a later frame; after that the data counts as cached (false).
        public static bool RequestUserInformation(CSteamID steamIDUser, bool bRequireNameOnly)
        {
            if (!requested.Add(steamIDUser.m_SteamID))
                return false;
            var flags = EPersonaChange.k_EPersonaChangeName | EPersonaChange.k_EPersonaChangeNameFirstSet;
            if (!bRequireNameOnly)
                flags |= EPersonaChange.k_EPersonaChangeAvatar;
            Callback<PersonaStateChange_t>.Post(new PersonaStateChange_t { m_ulSteamID = steamIDUser.m_SteamID, m_nChangeFlags = flags });
            return true;
        }
    }

    public static class SteamUtils
    {
        const uint AvatarSize = 4;

        public static bool GetImageSize(int iImage, out uint pnWidth, out uint pnHeight)
        {
            bool known = iImage == SteamFriends.AvatarHandle;
            pnWidth = known ? AvatarSize : 0;
            pnHeight = known ? AvatarSize : 0;
            return known;
        }

        // The avatar is blank: transparent black.
        public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize)
        {
            int size = (int)(AvatarSize * AvatarSize * 4);
            if (iImage != SteamFriends.AvatarHandle || nDestBufferSize < size || pubDest.Length < size)
                return false;
            Array.Clear(pubDest, 0, size);
            return true;
        }
    }

    public static class SteamApps
    {
        public static string GetCurrentGameLanguage() => "english";
    }
}
