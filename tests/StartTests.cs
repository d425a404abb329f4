using System;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using static TestRun;

// The start as the host does it (GameHost.Start, then frames), up to the main menu.
public class StartTests
{
    [Fact]
    public void StartEndsInMainMenu()
    {
        StartToMainMenu();

        Assert.Equal("Main Menu", Global.Root.uiState);
        Assert.Equal("Main Menu", Services.Navigator.fsm.currentStateName);
        Assert.True(Global.Root.uiScreens["mainmenu"].active);
        Assert.True(Global.Root.uiScreens["mainmenu"].enabled);
        Assert.False(Global.Root.uiScreens["gamemenu"].active);
        Assert.True(Global.Root.initialized);
        Assert.True(Loader.data.ContainsKey("Game"));
        Assert.True(Loader.csvData.ContainsKey("RoomLayouts"));
        Assert.Contains("de", Loader.languages.Keys);
        Assert.True(Loader.scenes["UI"].isLoaded && Loader.scenes["Fight"].isLoaded);

        // The settings screen opens over the main menu and closes back to it.
        Services.Navigator.Command("settings");
        Assert.Equal("Main Menu Settings", Global.Root.uiState);
        Assert.True(Global.Root.uiScreens["settings"].active);
        Services.Navigator.Command("back");
        Assert.Equal("Main Menu", Global.Root.uiState);
        Assert.False(Global.Root.uiScreens["settings"].active);
        Assert.True(Global.Root.uiScreens["mainmenu"].enabled);

        // Quit on the main menu ends the host's frame loop.
        GameObject.Find("Screen mainmenu/Inner/Quit").GetComponent<CButton>().OnPointerClick(CButton.dummyEvent);
        Assert.True(UnityPlayer.QuitRequested);
    }

    [Fact]
    public void LanguageAndSettingsAreKeptAcrossRestart()
    {
        // In English (the settings are kept for the whole test run).
        StartToMainMenu();
        Services.Settings.Set(M_Settings._twoLetterISOLanguageName, "en");
        UnityPlayer.Frame();

        // On the settings screen: Enter on the language control (the next language), move the
        // music slider, then click Apply.
        Services.Navigator.Command("settings");
        Keyboard.current.Press(Key.Enter);
        UnityPlayer.Frame();
        Keyboard.current.Release(Key.Enter);
        UnityPlayer.Frame();
        GameObject.Find("Screen settings/Controls/Music Volume").GetComponentInChildren<Slider>().value = 0.5f;
        GameObject.Find("Screen settings/Inner/Apply").GetComponent<CButton>().OnPointerClick(CButton.dummyEvent);
        Assert.Equal("Main Menu", Global.Root.uiState);
        Assert.Equal("de", Global.Root.settings.twoLetterISOLanguageName);
        Assert.Equal("Weiter", BaseServices.Language.Get("Dialog.Continue"));
        Services.Settings.Set(M_Settings._hpBars, true);
        UnityPlayer.RunFrames(2);
        UnityPlayer.Quit();

        StartToMainMenu();
        Assert.Equal("de", Global.Root.settings.twoLetterISOLanguageName);
        Assert.Equal("Weiter", BaseServices.Language.Get("Dialog.Continue"));
        Assert.Equal(0.5f, Global.Root.settings.musicVolume);
        Assert.True(Global.Root.settings.hpBars);
        Assert.False(Global.Root.settings.firstLaunch);

        // Back in English for the tests that follow.
        Services.Settings.Set(M_Settings._twoLetterISOLanguageName, "en");
        UnityPlayer.Frame();
        UnityPlayer.Quit();
    }
}
