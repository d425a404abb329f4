using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static TestRun;

// The menus, settings and keys as a player uses them, through the host's setup: Escape and the game
// menu's Restart, Continue with and without a save or a running game, the labels in German, the window sizes, Backspace,
// the speed key, the help screen and the help tooltips.
public class MenuTests
{
    static Transform Find(string path) => GameObject.Find(path).transform;

    static CButton Button(string path) => Find(path).GetComponent<CButton>();

    static void Click(string path) => Button(path).OnPointerClick(CButton.dummyEvent);

    static string Text(string path) => Find(path).GetComponent<TMP_Text>().text;

    // A key held for the given seconds of frames, then released.
    static void Hold(Key key, float seconds)
    {
        Keyboard.current.Press(key);
        UnityPlayer.RunFrames((int)(seconds / UnityPlayer.FrameStep) + 1);
        Keyboard.current.Release(key);
        UnityPlayer.Frame();
    }

    [Fact]
    public void EscapeOpensAndClosesTheGameMenuAndRestartStartsANewSession()
    {
        NewGame();
        var first = Global.Root.session;
        Tap(Key.Escape);
        Assert.Equal("Game Menu", Global.Root.uiState);
        Assert.True(Global.Root.uiScreens["gamemenu"].active);
        Tap(Key.Escape);
        Assert.Equal("Default", Global.Root.uiState);
        Assert.False(Global.Root.uiScreens["gamemenu"].active);

        Tap(Key.Escape);
        Click("Screen gamemenu/Inner/Restart");
        Assert.True(UnityPlayer.RunUntil(() => GameHost.SessionBegan && Global.Root.session != first, 1200), "no restarted session");
        Assert.True(first.disposed);
        Assert.Equal("Default", Global.Root.uiState);
        Assert.False(Global.Root.uiScreens["gamemenu"].active);
        UnityPlayer.Quit();
    }

    [Fact]
    public void ContinueIsClickableOnlyWithASaveOrARunningGame()
    {
        // A start with no save: Continue takes no click.
        StartToMainMenu();
        Savegame.Delete();
        StartToMainMenu();
        Assert.False(Button("Screen mainmenu/Inner/Continue").interactable);
        // The arrows pass it by: down from New Game is Settings.
        Tap(Key.DownArrow);
        Tap(Key.Enter);
        Assert.Equal("Main Menu Settings", Global.Root.uiState);
        Tap(Key.Backspace);
        Assert.True(Global.Root.uiScreens["mainmenu"].enabled);
        Assert.False(Button("Screen mainmenu/Inner/Continue").interactable);
        Click("Screen mainmenu/Inner/Continue");
        UnityPlayer.RunFrames(5);
        Assert.True(GameHost.InMainMenu);

        // A game quit is saved: on the next start Continue restores it.
        Click("Screen mainmenu/Inner/New Game");
        Assert.True(UnityPlayer.RunUntil(() => GameHost.SessionBegan, 1200), "no session");
        UnityPlayer.Quit();
        StartToMainMenu();
        Assert.True(Button("Screen mainmenu/Inner/Continue").interactable);
        Click("Screen mainmenu/Inner/Continue");
        Assert.True(UnityPlayer.RunUntil(() => GameHost.SessionBegan, 1200), "no restored session");
        UnityPlayer.Quit();

        // A running game (no save left): by mouse, Game menu -> Main Menu -> Continue goes back to it.
        var session = NewGame();
        Tap(Key.Escape);
        DungeonTests.Click(Find("Screen gamemenu/Inner/Main Menu").position);
        Assert.True(GameHost.InMainMenu, "no main menu; ui state " + Global.Root.uiState);
        DungeonTests.Click(Find("Screen mainmenu/Inner/Continue").position);
        Assert.Equal("Default", Global.Root.uiState);
        Assert.Same(session, Global.Root.session);
        UnityPlayer.Quit();
    }

    [Fact]
    public void InGermanTheMenusSettingsAndHudReadGerman()
    {
        StartToMainMenu();
        Services.Settings.Set(M_Settings._twoLetterISOLanguageName, "en");
        UnityPlayer.Frame();
        Assert.Equal("New game", Text("Screen mainmenu/Inner/New Game"));

        // Settings, Enter on the language control (the next language), Apply.
        Click("Screen mainmenu/Inner/Settings");
        Tap(Key.Enter);
        Click("Screen settings/Inner/Apply");
        Assert.Equal("de", Global.Root.settings.twoLetterISOLanguageName);
        Assert.Equal("Neues Spiel", Text("Screen mainmenu/Inner/New Game"));
        Assert.Equal("Optionen", Text("Screen mainmenu/Inner/Settings"));
        Click("Screen mainmenu/Inner/Settings");
        Assert.Equal("Sprache", Text("Screen settings/Controls/Language/Label"));
        Assert.Equal("Übernehmen", Text("Screen settings/Inner/Apply"));
        Click("Screen settings/Inner/Cancel");
        Assert.Equal("Kämpfen", Text("Navigator/Fight"));
        Assert.Equal("Schneller", Text("Navigator/Speed Up"));
        // In a game, the start room's item shop: Reroll and Upgrade, and H on Upgrade (B, right to the row's end).
        GameHost.NewGame(GameMode.Default);
        Assert.True(UnityPlayer.RunUntil(() => GameHost.SessionBegan, 1200));
        UnityPlayer.Frame();   // the shop shows itself, its labels start
        Assert.Equal(("Neu würfeln", "Verbessern"), (Text("UI/HUD/Item Shop(Clone)/Reroll/Label"), Text("UI/HUD/Item Shop(Clone)/Upgrade/Label")));
        Tap(Key.B);
        for (int i = 0; i < 8; i++)
            Tap(Key.RightArrow);
        Tap(Key.H);
        UnityPlayer.RunFrames(3);
        Assert.Equal($"Laden verbessern für {Global.Root.session.itemShop.upgradeCost} Gold", ((M_TooltipScreen)Global.Root.uiScreens["tooltip"]).tooltip.text);

        Services.Settings.Set(M_Settings._twoLetterISOLanguageName, "en");
        UnityPlayer.Frame();
        Assert.Equal("Fight", Text("Navigator/Fight"));
        UnityPlayer.Quit();
    }

    [Fact]
    public void WindowSizeReadsAsIsAndBackspaceLeavesTheSettings()
    {
        StartToMainMenu();
        Click("Screen mainmenu/Inner/Settings");
        Assert.Equal("Main Menu Settings", Global.Root.uiState);
        Tap(Key.DownArrow);
        Tap(Key.DownArrow);
        Tap(Key.Enter);
        Assert.Equal("640x360", Text("Screen settings/Controls/Window Size/Value"));

        Tap(Key.Backspace);
        Assert.Equal("Main Menu", Global.Root.uiState);
        Assert.False(Global.Root.uiScreens["settings"].active);
        UnityPlayer.Quit();
    }

    [Fact]
    public void BackspaceLeavesTheShopModeTheSettingsAndTheItemsPanel()
    {
        NewGame();
        Tap(Key.B);
        Assert.Equal("Shop", Global.Root.uiState);
        Tap(Key.Backspace);
        Assert.Equal("Default", Global.Root.uiState);

        // Held for 0.4 s on the game menu's settings: not back to the game menu but to the game (the force-default).
        Tap(Key.Escape);
        Click("Screen gamemenu/Inner/Settings");
        Assert.Equal("Settings", Global.Root.uiState);
        Hold(Key.Backspace, 0.5f);
        Assert.Equal("Default", Global.Root.uiState);
        Assert.False(Global.Root.uiScreens["settings"].active || Global.Root.uiScreens["gamemenu"].active);
        Assert.False(Global.Root.gameTime.modal);

        // After a buy (Enter on the first offer, into the items panel) too; then the items panel.
        Tap(Key.B);
        Tap(Key.Enter);
        Assert.NotEmpty(Global.Root.session.items.items);
        Tap(Key.Backspace);
        Assert.Equal("Default", Global.Root.uiState);
        Tap(Key.E);
        Assert.Equal("Top Panel", Global.Root.uiState);
        // H: the item's tooltip as its help tooltip.
        Tap(Key.H);
        UnityPlayer.RunFrames(3);
        Assert.Same(Global.Root.session.items.items[0].tooltip, ((M_TooltipScreen)Global.Root.uiScreens["tooltip"]).tooltip);
        Tap(Key.Backspace);
        Assert.Equal("Default", Global.Root.uiState);

        // Enter on the item: giving it to a unit (the Give Item state), left too.
        Tap(Key.E);
        Tap(Key.Enter);
        Assert.Equal("Give Item", Global.Root.uiState);
        Tap(Key.Backspace);
        Assert.Equal("Default", Global.Root.uiState);
        UnityPlayer.Quit();
    }

    [Fact]
    public void HoldingTheSpeedKeyDoublesThenHalvesTheGameSpeed()
    {
        NewGame();
        var gameTime = Global.Root.gameTime;
        Assert.Equal(1f, gameTime.timeScale);
        Tap(Key.Equals);
        Assert.Equal(1f, gameTime.timeScale);
        Hold(Key.Equals, 0.5f);
        Assert.Equal(2f, gameTime.timeScale);
        Assert.Equal(2f, Time.timeScale);
        Hold(Key.Equals, 0.5f);
        Assert.Equal(1f, gameTime.timeScale);
        UnityPlayer.Quit();
    }

    [Fact]
    public void NewGameStartsThePrologueWhoseIntroductionCanStartTheDefaultGame()
    {
        StartToMainMenu();
        Click("Screen mainmenu/Inner/New Game");
        Assert.True(UnityPlayer.RunUntil(() => GameHost.SessionBegan && Global.Root.uiState == "Dialog", 1200), "no prologue; ui state " + Global.Root.uiState);
        var prologue = Global.Root.session;
        Assert.Equal(GameMode.Prologue, prologue.mode);

        // The introduction's third choice: Skip the prologue.
        Tap(Key.Digit3);
        Assert.True(UnityPlayer.RunUntil(() => GameHost.SessionBegan && Global.Root.session != prologue, 1200), "no default game; ui state " + Global.Root.uiState);
        Assert.Equal(GameMode.Default, Global.Root.session.mode);
        Assert.Equal("Default", Global.Root.uiState);
        UnityPlayer.Quit();
    }

    [Fact]
    public void TheHelpButtonOpensTheHelpScreenAndHShowsTheHelpTooltip()
    {
        StartToMainMenu();
        Click("Screen mainmenu/Inner/Help");
        UnityPlayer.RunFrames(3);
        Assert.True(Global.Root.uiScreens["help"].shown);
        Assert.Equal("How to play", Text("Screen help/Inner/Title"));
        Click("Screen help/Inner/Back");
        Assert.False(Global.Root.uiScreens["help"].active);
        Assert.True(Global.Root.uiScreens["mainmenu"].enabled);

        // On the Help button (down to Quit, the last, and up once), H shows its help tooltip.
        for (int i = 0; i < 5; i++)
            Tap(Key.DownArrow);
        Tap(Key.UpArrow);
        Tap(Key.H);
        UnityPlayer.RunFrames(3);
        Assert.True(Global.Root.uiScreens["tooltip"].active);
        Assert.Equal(BaseServices.Language.Get("Help.Body"), ((M_TooltipScreen)Global.Root.uiScreens["tooltip"]).tooltip.text);
        UnityPlayer.Quit();
    }
}
