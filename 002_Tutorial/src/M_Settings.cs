using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Player settings model. Members marked JsonIgnore, including the controller and the per-device
/// flags, are left out when Newtonsoft.Json writes the model.
/// </summary>
public class M_Settings : Model
{
    [JsonIgnore]
    public C_Settings controller;
    /// <summary>
    /// Write-only trigger. Setting it fires the trigger and keeps no value to read back.
    /// </summary>
    public static TriggerProperty _applySettings = new();
    [JsonIgnore]
    public bool applySettings { set { _applySettings.Set(this, value); } }
    /// <summary>
    /// Write-only trigger like applySettings, and also left out of serialization.
    /// </summary>
    public static TriggerProperty _discardSettings = new();
    [JsonIgnore]
    public bool discardSettings { set { _discardSettings.Set(this, value); } }

    #region Properties
    /// <summary> True if the player is playing for the first time. </summary>
    public static ReactiveProperty<bool> _firstLaunch = new();
    public bool firstLaunch { get { return _firstLaunch.Get(this); } set { _firstLaunch.Set(this, value); } }


    /// <summary> The language used in parts of the game that do not require Steam data. </summary>
    public static ReactiveStringProperty _twoLetterISOLanguageName = new();
    public string twoLetterISOLanguageName { get { return _twoLetterISOLanguageName.Get(this); } set { _twoLetterISOLanguageName.Set(this, value); } }

    /// <summary> The user language used to select the language in-game. If none matching languages are found, English is used. </summary>
    public static ReactiveStringProperty _steamLanguageName = new();
    public string steamLanguageName { get { return _steamLanguageName.Get(this); } set { _steamLanguageName.Set(this, value); } }

    /// <summary> Enables or disables full screen mode. Overrides windowSize property. </summary>
    public static ReactiveProperty<bool> _fullScreen = new();
    public bool fullScreen { get { return _fullScreen.Get(this); } set { _fullScreen.Set(this, value); } }

    /// <summary> The game's windows size when not in full screen mode. </summary>
    public static ReactiveProperty<WindowSize> _windowSize = new();
    public WindowSize windowSize { get { return _windowSize.Get(this); } set { _windowSize.Set(this, value); } }

    /// <summary> An integer percentage from 0 to 100 for music volume. </summary>
    public static ReactiveProperty<float> _musicVolume = new();
    /// <summary>
    /// Stored as a float even though the value is a whole percentage, so for example 75 means 75
    /// percent, not 0.75.
    /// </summary>
    public float musicVolume { get { return _musicVolume.Get(this); } set { _musicVolume.Set(this, value); } }

    /// <summary> An integer percentage from 0 to 100 for effects volume. </summary>
    public static ReactiveProperty<float> _fxVolume = new();
    public float fxVolume { get { return _fxVolume.Get(this); } set { _fxVolume.Set(this, value); } }

    /// <summary> True when the player wishes to enable tutorials. </summary>
    public static ReactiveProperty<bool> _tutorial = new();
    public bool tutorial { get { return _tutorial.Get(this); } set { _tutorial.Set(this, value); } }

    /// <summary> True when the player has disabled hp bars in-game. </summary>
    public static ReactiveProperty<bool> _hpBars = new();
    public bool hpBars { get { return _hpBars.Get(this); } set { _hpBars.Set(this, value); } }
    
    /// <summary> True when the player wants to show the levels of the units. </summary>
    public static ReactiveProperty<bool> _showLevels = new();
    public bool showLevels { get { return _showLevels.Get(this); } set { _showLevels.Set(this, value); } }
    

    /// <summary> The player's chosen nickname in online games. Can be empty. </summary>
    public static ReactiveStringProperty _nickname = new();
    public string nickname { get { return _nickname.Get(this); } set { _nickname.Set(this, value); } }

    /// <summary> True if primarily using the keyboard and mouse. Automatically detected via Unity input system. </summary>
    public static ReactiveProperty<bool> _deviceIsMouse = new();
    /// <summary>
    /// Detected at runtime and left out of JSON, so a saved value never overrides the device in
    /// use.
    /// </summary>
    [JsonIgnore]
    public bool deviceIsMouse { get { return _deviceIsMouse.Get(this); } set { _deviceIsMouse.Set(this, value); } }

    /// <summary> If the unit flash will trigger. </summary>
    public static ReactiveProperty<bool> _flash = new();
    [JsonIgnore]
    public bool flash { get { return _flash.Get(this); } set { _flash.Set(this, value); } }

    /// <summary> If the units' numbers will be hidden. </summary>
    public static ReactiveProperty<bool> _hideClassNumbers = new();
    [JsonIgnore]
    public bool hideClassNumbers { get { return _hideClassNumbers.Get(this); } set { _hideClassNumbers.Set(this, value); } }



    /// <summary>
    /// Keyed by tutorial step. A step with no entry differs from one stored as false, so code that
    /// reads it must handle a missing key.
    /// </summary>
    public static ReactivePropertyDictionary<Tutorial.TutorialKey, bool> _tutorialProgress = new();
    public Dictionary<Tutorial.TutorialKey, bool> tutorialProgress { get { return _tutorialProgress.Get(this); } set { _tutorialProgress.Set(this, value); } }

    public static ReactiveProperty<bool> _alwaysTrue = new();
    public bool alwaysTrue { get { return _alwaysTrue.Get(this); } set { _alwaysTrue.Set(this, value); } }
    #endregion
}
