/*
 * Writes and reads the game session as a file under the application's persistent data folder, in a
 * subfolder named after the Steam ID. Saving exports the session to a string with PrepareData,
 * zips it, encrypts it with a fixed passphrase and stores it. Load reverses these steps.
 * GetSavedLevel streams the decrypted data to pull out one number without rebuilding the session.
 * The last string written or loaded is kept in lastData, so UpdateLastSave can rewrite it under
 * another name.
 */
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using System.IO;
using UnityEngine;

public static class Savegame
{
    #region FilePath

    private const string FILENAME = "savegame";
    private const string EXTENSION = ".bin";

    private static string _FILEPATH;
    private static string _DIRPATH;

    /// <summary>
    /// The default file is DIRPATH/savegame.bin.
    /// </summary>
    private static string FILEPATH
    {
        get
        {
            _FILEPATH ??= Path.Combine( DIRPATH, FILENAME ) + EXTENSION;
            return _FILEPATH;
        }
    }

    private static string DIRPATH
    {
        get
        {
            // For Steam ID 42 the folder is persistentDataPath/42/savegame. Global.Root.steamUser
            // must be set when this is first read, and the result is cached for the rest of the
            // run.
            _DIRPATH ??= Path.Combine( Application.persistentDataPath, Global.Root.steamUser.steamIDAsString, FILENAME );
            return _DIRPATH;
        }
    }

    #endregion FilePath

    private const string PASSPHRASE = "<SAVEGAME_PASSPHRASE>";

    private static string lastData;
    /// <summary>
    /// True while a deferred save waits for the end of the frame. Deferred saves requested during
    /// that time are dropped, not queued.
    /// </summary>
    private static bool saving;

    /// <summary>
    /// With instant, the file is written before this returns. Otherwise the write waits for
    /// PostLateUpdate, and if another deferred save is already waiting, this call is ignored
    /// together with its path.
    /// </summary>
    public static void Save( M_Session session, string name = null, bool instant = false )
    {
        if ( instant )
        {
            SaveSync( session, GetPath( name ) );
        }
        else
        {
            SaveOnEndOfFrame( session, GetPath( name ) ).Forget();
        }
    }

    /// <summary>
    /// Passes the last saved or loaded string through action and writes the result to the named
    /// path. action receives null if nothing has been saved or loaded yet, and a null result writes
    /// no file.
    /// </summary>
    public static void UpdateLastSave( string name, System.Func<string, string> action )
    {
        Save( action( lastData ), GetPath( name ) );
    }

    private static async UniTaskVoid SaveOnEndOfFrame( M_Session session, string path )
    {
        if ( saving )
            return;

        saving = true;
        try
        {
            await UniTask.Yield( PlayerLoopTiming.PostLateUpdate );

            SaveSync( session, path );
        }
        finally
        {
            saving = false;
        }
    }

    private static void SaveSync( M_Session session, string path )
    {
        Save( PrepareData( session ), path);
    }

    /// <summary>
    /// lastData is updated even when data is null, so a failed export clears it. Write errors are
    /// only logged, so the caller is not told that the file was not written.
    /// </summary>
    private static void Save( string data, string path )
    {
        lastData = data;
        if ( data != null )
        {
            try
            {
                FS.Save( path, StringCipher.Encrypt( FS.Zip( data ), PASSPHRASE ) );
            }
            catch ( System.Exception ex )
            {
                Debug.LogException( ex );
            }
        }
    }

    /// <summary>
    /// Cleans the session before export: dead units are removed from the standard layout and from
    /// each room's layout, a disposed selection is cleared, and proxies are emptied. If export
    /// throws, it logs CustomTraceWriter.lastMessage and returns null, which Save treats as nothing
    /// to write.
    /// </summary>
    public static string PrepareData( M_Session session )
    {
        // remove empty units cores in case of error, so listing units doesn't cause crash, when iterating over them
        session.standardUnitLayout.controller.RemoveDeadUnits();

        foreach ( var r in session.rooms.rooms.Values )
        {
            r.unitLayout?.controller?.RemoveDeadUnits();
        }

        if ( session.player.selected != null && session.player.selected.disposed )
        {
            session.player.selected = null;
        }

        session.proxies.Clear();

        try
        {
            // The flag is on only while Export runs, and finally turns it off even when Export
            // throws.
            CustomTraceWriter.isSerializing = true;

            return session.Export();
        }
        catch ( System.Exception ex )
        {
            Debug.LogWarning( CustomTraceWriter.lastMessage );
            Debug.LogException( ex );
            return null;
        }
        finally
        {
            CustomTraceWriter.isSerializing = false;
        }
    }

    /// <summary>
    /// The decoded text also replaces lastData, so a later UpdateLastSave starts from it.
    /// </summary>
    public static string Load( string name = null )
    {
        return lastData = FS.Unzip( StringCipher.Decrypt( FS.LoadBytes( GetPath(name) ), PASSPHRASE ) );
    }

    /// <summary>
    /// Returns 0 when no file exists or no level is found.
    /// </summary>
    public static int GetSavedLevel( string name = null )
    {
        if (!IsSavegameAvailable(name))
        {
            return 0;
        }

        return FS.Unzip( StringCipher.Decrypt( FS.LoadBytes( GetPath( name ) ), PASSPHRASE ), _FindCurrentLevelNumber );
    }

    /// <summary>
    /// Reads tokens until the first property named levels at any depth, then walks its value with a
    /// depth counter and returns the currentLevel that sits directly inside it. For
    /// {"levels":{"x":{"currentLevel":3},"currentLevel":7}}, the 3 is at depth 2 and skipped, and 7
    /// is returned. If levels is not an object, depth stays 0 after the first token and the method
    /// returns 0.
    /// </summary>
    private static int _FindCurrentLevelNumber(StreamReader reader)
    {
        using ( var textReader = new JsonTextReader( reader ) )
        {
            textReader.SupportMultipleContent = true;
            // Keeps the StreamReader open when textReader is disposed, since it was passed in by
            // the caller.
            textReader.CloseInput = false;

            // Look for {"levels"
            bool found = false;
            while ( textReader.Read() )
            {
                if ( textReader.TokenType == JsonToken.PropertyName && (string)textReader.Value == "levels" )
                {
                    found = true;
                    break;
                }
            }

            if ( !found )
            {
                return 0;
            }

            // Expect {"levels":{"currentLevel":\d+}}
            int depth = 0;
            do
            {
                if ( !textReader.Read() )
                {
                    return 0;
                }

                switch ( textReader.TokenType )
                {
                    case JsonToken.StartObject:
                        depth++;
                        break;
                    case JsonToken.EndObject:
                        depth--;
                        break;
                    case JsonToken.PropertyName:
                        if ( depth == 1 && (string)textReader.Value == "currentLevel" )
                        {
                            textReader.Read();
                            if ( textReader.TokenType != JsonToken.Integer )
                            {
                                throw new System.NotSupportedException( "Integer level number was expected." );
                            }

                            // Json.NET reports integers as a boxed long, so the value is unboxed
                            // to long before it is narrowed to int.
                            return (int)(long)textReader.Value;
                        }

                        break;
                }
            }
            while ( depth > 0 );
        }

        return 0;
    }

    public static bool IsSavegameAvailable( string name = null )
    {
        return FS.Exists( GetPath(name) );
    }

    public static void Delete( string name = null )
    {
        FS.Delete( GetPath( name ) );
    }

    /// <summary>
    /// A named save sits next to the default one: "slot1" gives DIRPATH/slot1.bin, and null gives
    /// the default file.
    /// </summary>
    private static string GetPath( string name )
    {
        if ( name != null )
        {
            return Path.Combine( DIRPATH, name ) + EXTENSION;
        }

        return FILEPATH;
    }
}
