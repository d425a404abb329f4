/*
 * Turns a JSON array of leaderboard rows into M_KothEntry models and adds them to an
 * M_Leaderboard. Entries and users are reused from static caches keyed by guid, nickname and Steam
 * ID. Rows with a Steam ID get an M_SteamUser, and its C_SteamUser controller asks the Steam
 * client for the persona name and small avatar. The controller writes them into the model either
 * at once or later, through a shared persona-change callback. The row whose guid matches the enemy
 * guid is also set as the king-of-the-hill enemy.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using UnityEngine;

public class C_LeaderBoard
{
    /// <summary>
    /// The caches are static, so every later leaderboard reuses the entries and users made for an
    /// earlier one. The same guid always maps to the same M_KothEntry, and its user is reassigned
    /// on each load.
    /// </summary>
    private static Dictionary<string, M_KothEntry> entryCache = new Dictionary<string, M_KothEntry>();
    private static Dictionary<string, M_User> simpleUserCache = new Dictionary<string, M_User>();
    private static Dictionary<ulong, M_SteamUser> steamUserCache = new Dictionary<ulong, M_SteamUser>();

    private M_Leaderboard model;

    public C_LeaderBoard( M_Leaderboard model, JArray tokens, string enemyGuid )
    {
        this.model = model;
        for ( int i = 0; i < tokens.Count; i++ )
        {
            // Every row needs a guid, because it is the cache key for the entry.
            string guid = tokens[i].Value<string>( "guid" );
            if ( !entryCache.TryGetValue( guid, out M_KothEntry entry ) )
            {
                entryCache[guid] = entry = new M_KothEntry
                {
                    guid = guid
                };
            }

            ulong steamID = SerializationUtils.Get<ulong>( tokens[i], "steamID", 0 );
            string nickname = SerializationUtils.Get<string>( tokens[i], "nickname", null );
            // A missing or zero steamID means the row has no Steam account. Such a row gets an
            // M_User shared by everyone with that nickname, or a fresh unnamed M_User when the
            // nickname is also missing.
            if ( steamID == 0 )
            {
                entry.user = nickname == null ? new M_User() : GetSimpleUser( nickname );
            }
            else
            {
                entry.user = GetSteamUser( steamID, nickname );
            }

            // Entries are appended without clearing the list, so earlier entries stay in it. A
            // guid repeated in tokens adds the same object twice.
            model.entries.Add( entry );
            if ( guid == enemyGuid )
            {
                Global.Root.kingOfTheHill.Set( M_KingOfTheHill._enemy, entry );
            }
        }

        model.Commit();
    }

    /// <summary>
    /// Creates one M_SteamUser and one C_SteamUser per Steam ID. The row's nickname is used only
    /// when the user is first created, so a later row with another nickname for that ID does not
    /// change it. The C_SteamUser can later replace the nickname with the Steam persona name.
    /// </summary>
    private M_SteamUser GetSteamUser( ulong id, string nickname )
    {
        if ( !steamUserCache.TryGetValue( id, out var steamUser ) )
        {
            steamUserCache[id] = steamUser = new M_SteamUser
            {
                steamID = id,
                steamIDAsString = id.ToString(),
                nickname = nickname,
            };

            new C_SteamUser( steamUser );
        }

        return steamUser;
    }

    private M_User GetSimpleUser( string nickname )
    {
        if ( !simpleUserCache.TryGetValue( nickname, out var user ) )
        {
            simpleUserCache[nickname] = user = new M_User
            {
                nickname = nickname
            };
        }

        return user;
    }
}

public class C_SteamUser
{
    /// <summary>
    /// Created once, on the first RequestUserInfo, and shared by every controller. It reaches the
    /// right controller through the static controllers map.
    /// </summary>
    protected static Steamworks.Callback<Steamworks.PersonaStateChange_t> personaStateChangedCallback;
    private static Dictionary<int, Sprite> spriteCache = new Dictionary<int, Sprite>();
    /// <summary>
    /// One shared pixel buffer of 4096 bytes (32 x 32 pixels times 4 RGBA bytes), reused for every
    /// avatar read.
    /// </summary>
    private static readonly byte[] bytes = new byte[32 * 32 * 4];
    /// <summary>
    /// A later controller for the same Steam ID replaces the earlier one here, so only the newest
    /// one receives callbacks.
    /// </summary>
    private static Dictionary<ulong, C_SteamUser> controllers = new Dictionary<ulong, C_SteamUser>();

    private M_SteamUser model;

    /// <summary>
    /// Handle of the avatar last applied; 0 means none has been applied yet.
    /// </summary>
    private int imageHandle = 0;

    public C_SteamUser(M_SteamUser model)
    {
        controllers[model.steamID] = this;
        this.model = model;
        // Without Steam no request is made, so the model keeps the nickname it was given and gets
        // no avatar.
        if ( SteamManager.Initialized )
        {
            RequestUserInfo();
        }
    }

    private void RequestUserInfo()
    {
        if( personaStateChangedCallback == null )
        {
            personaStateChangedCallback = Steamworks.Callback<Steamworks.PersonaStateChange_t>.Create( OnPersonaStateChanged );
        }

        // A false result is treated as the data already being at hand, so the name and avatar are
        // applied at once. Otherwise OnPersonaStateChanged applies them when Steam reports the
        // change.
        if ( !Steamworks.SteamFriends.RequestUserInformation( new Steamworks.CSteamID( model.steamID ), false ) )
        {
            UpdateName();
            UpdateAvatar();
        }
    }

    private static void OnPersonaStateChanged( Steamworks.PersonaStateChange_t callback )
    {
        // Name and avatar flags are checked separately, so one event can update both. Steam IDs
        // with no controller are ignored.
        if(callback.m_nChangeFlags.HasFlag( Steamworks.EPersonaChange.k_EPersonaChangeName ) ||
           callback.m_nChangeFlags.HasFlag( Steamworks.EPersonaChange.k_EPersonaChangeNameFirstSet ) )
        {
            if( controllers.TryGetValue( callback.m_ulSteamID, out var c ) )
            {
                c.UpdateName();
            }
        }

        if ( callback.m_nChangeFlags.HasFlag( Steamworks.EPersonaChange.k_EPersonaChangeAvatar ) )
        {
            if ( controllers.TryGetValue( callback.m_ulSteamID, out var c ) )
            {
                c.UpdateAvatar();
            }
        }
    }

    private void UpdateName()
    {
        string name = Steamworks.SteamFriends.GetFriendPersonaName( new Steamworks.CSteamID( model.steamID ) );

        // A placeholder or empty name leaves the current nickname in place.
        if( name != "[unknown]" && name != string.Empty )
        {
            model.Set( M_User._nickname, name );
        }
    }

    private void UpdateAvatar()
    {
        var lastImageHandle = Steamworks.SteamFriends.GetSmallFriendAvatar( new Steamworks.CSteamID( model.steamID ) );
        // A handle of 0 means no avatar is available, and an unchanged handle skips the rebuild.
        if ( lastImageHandle != 0 && lastImageHandle != imageHandle)
        {
            imageHandle = lastImageHandle;

            // Sprites are cached by image handle, so users with the same handle share one Sprite.
            if ( !spriteCache.TryGetValue( imageHandle, out var sprite ) )
            {
                Steamworks.SteamUtils.GetImageSize( imageHandle, out var width, out var height );

                // If the read fails, sprite stays null and the model's avatar is left as it was.
                if ( Steamworks.SteamUtils.GetImageRGBA( imageHandle, bytes, (int)( width * height * 4 ) ) )
                {
                    var texture = new Texture2D( (int)width, (int)height, TextureFormat.RGBA32, false, false );

                    texture.filterMode = FilterMode.Point;
                    
                    // Source row j is written to texture row height - 1 - j, because Unity counts
                    // texture y from the bottom. With height 32, source row 0 lands at y 31.
                    for ( int i = 0; i < width; i++ )
                    {
                        for ( int j = (int)height - 1; j >= 0; j-- )
                        {
                            var color = new Color32( bytes[(j * width + i) * 4 + 0], bytes[(j * width + i) * 4 + 1], bytes[(j * width + i) * 4 + 2], bytes[(j * width + i) * 4 + 3] );
                            texture.SetPixel( i, (int)height - 1 - j, color );
                        }
                    }

                    texture.Apply();

                    // The pivot is at the centre with 1 pixel per unit, so a 32 x 32 avatar spans
                    // 32 world units.
                    sprite = Sprite.Create( texture, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f), 1.0f, 0, SpriteMeshType.Tight);
                    spriteCache[imageHandle] = sprite;
                }
            }

            if ( sprite != null )
            {
                model.Set( M_User._avatar, sprite );
            }
        }
    }
}
