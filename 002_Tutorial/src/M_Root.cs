/*
 * Root model of the game's state tree. It hangs settings, game time, session, user, visuals,
 * triggers and UI screens off one object, next to flags for initialization, active session,
 * available savegame, loading and disabled UI. Each instance property forwards to a static
 * descriptor and passes itself, so every M_Root shares one descriptor per property. The data field
 * and the steamUser view stand outside that scheme.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using Version = System.Version;

public class M_Root : Model
{
    //The static properties are here so that we can observe/bind the properties before the model instance exists. Useful when creating views.
    public static ReactiveRefProperty<Version> _version = new();
    public static ReactiveProperty<bool> _initialized = new();
    public static ReactiveProperty<bool> _hasActiveSession = new();
    public static ReactiveProperty<bool> _savegameIsAvailable = new();
    public static ReactiveProperty<bool> _isLoading = new();
	public static ModelProperty<M_Settings> _settings = new();
    public static ModelProperty<M_GameTime> _gameTime = new();
    public static ModelProperty<M_Session> _session = new();
    public static ModelProperty<M_KingOfTheHill> _kingOfTheHill = new();
    public static ModelPropertyDictionary<string, M_UIScreen> _uiScreens = new();
    public static ReactiveStringProperty _uiState = new();
    public static ReactiveProperty<bool> _disableUI = new();
    public static ModelProperty<M_RootTriggers> _triggers = new();
    public static ModelProperty<M_User> _user = new();
    public static ModelProperty<M_Visuals> _visuals = new();

    /// <summary>
    /// A plain field, not a descriptor-backed property, so assigning data writes straight to the
    /// instance without going through any static descriptor.
    /// </summary>
    public M_Data data;
    public Version version { get { return _version.Get(this); } set { _version.Set(this, value); } }
    public bool initialized { get { return _initialized.Get(this); } set { _initialized.Set(this, value); } }
    public bool hasActiveSession { get { return _hasActiveSession.Get(this); } set { _hasActiveSession.Set(this, value); } }
    public bool savegameIsAvailable { get { return _savegameIsAvailable.Get(this); } set { _savegameIsAvailable.Set(this, value); } }
    public bool isLoading { get { return _isLoading.Get(this); } set { _isLoading.Set(this, value); } }
    public M_Settings settings { get { return _settings.Get(this); } set { _settings.Set(this, value); } }
    public M_GameTime gameTime { get { return _gameTime.Get(this); } set { _gameTime.Set(this, value); } }
    public M_Session session { get { return _session.Get(this); } set { _session.Set(this, value); } }
    public M_KingOfTheHill kingOfTheHill { get { return _kingOfTheHill.Get(this); } set { _kingOfTheHill.Set(this, value); } }
    /// <summary>
    /// The whole dictionary is read and replaced through _uiScreens. Entries are keyed by string
    /// and can hold any M_UIScreen, including M_TooltipScreen and M_DialogScreen.
    /// </summary>
    public Dictionary<string, M_UIScreen> uiScreens { get { return _uiScreens.Get(this); } set { _uiScreens.Set(this, value); } }
    public string uiState { get { return _uiState.Get(this); } set { _uiState.Set(this, value); } }
    public bool disableUI { get { return _disableUI.Get(this); } set { _disableUI.Set(this, value); } }
    public M_RootTriggers triggers { get { return _triggers.Get(this); } set { _triggers.Set(this, value); } }
    public M_User user { get { return _user.Get(this); } set { _user.Set(this, value); } }
    /// <summary>
    /// A typed view over user with no state of its own. The getter uses as, so it yields null
    /// whenever user is not an M_SteamUser, and the setter writes through user and therefore
    /// through _user.
    /// </summary>
    public M_SteamUser steamUser { get { return user as M_SteamUser; } set { user = value; } }
    public M_Visuals visuals { get { return _visuals.Get(this); } set { _visuals.Set(this, value); } }

}
