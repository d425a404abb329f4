using System;
using System.Collections.Generic;
using Zenject;

/// <summary>
/// Holds the active translation table and tells subscribers when the selected language changes.
/// </summary>
public class C_Language : ILocalizationProvider
{
    // === Model ===
    private M_Settings settings;
    // =============

    public bool initialized { get; private set; }
    private HashSet<Action<string>> subscribers = new HashSet<Action<string>>();
    private Dictionary<string, string> currentLanguage;
    private string currentIso;

    public C_Language(M_Settings _settings)
    {
        // Set service
        BaseServices.Language = this;
        // Keep model
        this.settings = _settings;
        // Get language from Steam
        string steamLanguageName = Steam.GetSteamLanguage();
        // The stored choice is overridden only when the Steam language differs from the one last
        // seen, and only if the game has that locale; otherwise a language picked in game survives
        // restarts.
        if (settings.steamLanguageName != steamLanguageName)
        {
            settings.controller.Set(M_Settings._steamLanguageName, steamLanguageName);
            var iso = Steam.LanguageNameToLocale(steamLanguageName);
            if (Loader.languageNames.ContainsKey(iso))
                settings.controller.Set(M_Settings._twoLetterISOLanguageName, iso);
        }
        // Subscribe to language change requests
        settings.Get(M_Settings._twoLetterISOLanguageName).Subscribe(SetLanguage);
    }

    // Change language
    public void SetLanguage(string iso = null)
    {
        // Null means "use the stored setting".
        if (iso == null) iso = settings.twoLetterISOLanguageName;
        // The table is refreshed even when the language is unchanged. An iso missing from
        // Loader.languages throws.
        currentLanguage = Loader.languages[iso];
        if (iso == currentIso)
            return;
        // currentIso is set before the setting is written, so the subscription re-entering
        // SetLanguage with the same iso returns early.
        currentIso = iso;
        // Plural rules take only the first two letters, e.g. "pt-BR" gives "pt". TextUtils formats
        // without a provider, so the plural formatter reads the UI culture.
        System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = System.Globalization.CultureInfo.GetCultureInfo(iso.Substring(0, 2));
        settings.controller.Set(M_Settings._twoLetterISOLanguageName, iso);
        Trigger(iso);
        this.initialized = true;
    }

    // GET language text
    public string Get(string key)
    {
        // Missing or null entries return a visible marker instead of throwing.
        if (!currentLanguage.TryGetValue(key, out var result))
        {
            return "Unknown key: " + key;
        }
        if (result == null)
        {
            return "Null key: " + key;
        }
        return result;
    }

    public bool TryGet(string key, out string value)
    {
        return currentLanguage.TryGetValue(key, out value);
    }

    public bool HasKey(string key)
    {
        return currentLanguage.ContainsKey(key);
    }

    // Switch language
    public void Switch()
    {
        // "ru" toggles to "en"; any other language toggles to "ru".
        if (settings.twoLetterISOLanguageName == "ru")
            SetLanguage("en");
        else
            SetLanguage("ru");
    }

    // Subscribe to language changes
    public void Subscribe(Action<string> action)
    {
        subscribers.Add(action);
    }

    // Unsubscribe from language changes
    public void Unsubscribe(Action<string> action)
    {
        subscribers.Remove(action);
    }

    // Trigger subscibers to language changes
    private void Trigger(string iso)
    {
        // A HashSet calls a delegate subscribed twice only once.
        foreach (var subscriber in subscribers)
        {
            // Trigger changes for localization providers
            subscriber(iso);
        }
    }

    public Dictionary<string, string> GetLanguageNames()
    {
        return Loader.languageNames;
    }
}
