/*
 * Sets up the local user model at startup and maps Steam language names to locale codes. When
 * Steam is initialized, the constructor fills an M_SteamUser with the Steam ID and persona name
 * and stores it in Global.Root.steamUser. It also attaches a C_SteamUser that keeps the name and
 * avatar up to date. Otherwise a plain M_User is stored in Global.Root.user. In both cases
 * Global.Root.user is committed at the end.
 */
using Steamworks;

public class Steam
{
    private M_SteamUser model;

    public Steam()
    {
        if ( SteamManager.Initialized )
        {
            model = Global.Root.steamUser = new M_SteamUser();

            model.steamID = (ulong)SteamUser.GetSteamID();
            // Savegame uses steamIDAsString as the name of the save folder.
            model.steamIDAsString = model.steamID.ToString();
            model.nickname = SteamFriends.GetPersonaName();

            new C_SteamUser( model );
        }
        else
        {
            Global.Root.user = new M_User();
        }

        Global.Root.user.Commit();
    }

    /// <summary>
    /// Returns null when Steam is not initialized, and LanguageNameToLocale maps that to "en".
    /// </summary>
    public static string GetSteamLanguage()
    {
        
        if( SteamManager.Initialized )
        {
            return SteamApps.GetCurrentGameLanguage();
        }

        return null;
    }

    //https://partner.steamgames.com/doc/store/localization/languages
    public static string LanguageNameToLocale( string lang )
    {
        // Regional variants share one code: both Chinese names give zh, portuguese and brazilian
        // give pt, and spanish and latam give es. Any name not listed, including null, falls
        // through to en.
        switch ( lang )
        {
            case "english":
                return "en";
            case "russian":
                return "ru";
            case "arabic":
                return "ar";
            case "bulgarian":
                return "bg";
            case "schinese":
                return "zh";
            case "tchinese":
                return "zh";
            case "czech":
                return "cs";
            case "danish":
                return "da";
            case "dutch":
                return "nl";
            case "finnish":
                return "fi";
            case "french":
                return "fr";
            case "german":
                return "de";
            case "greek":
                return "el";
            case "hungarian":
                return "hu";
            case "italian":
                return "it";
            case "japanese":
                return "ja";
            case "koreana":
                return "ko";
            case "norwegian":
                return "no";
            case "polish":
                return "pl";
            case "portuguese":
                return "pt";
            case "brazilian":
                return "pt";
            case "romanian":
                return "ro";
            case "spanish":
                return "es";
            case "latam":
                return "es";
            case "swedish":
                return "sv";
            case "thai":
                return "th";
            case "turkish":
                return "tr";
            case "ukrainian":
                return "uk";
            case "vietnamese":
                return "vn";
        }
        return "en";
    }
}
