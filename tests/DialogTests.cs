using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using Cysharp.Threading.Tasks;

// Dialogs and quests through the host's setup.
public class DialogTests
{
    static DialogTests()
    {
        Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA", Path.Combine(Path.GetTempPath(), "game-dialog-tests-" + Guid.NewGuid().ToString("N")));
    }

    static M_Session session => Global.Root.session;
    static M_Dialogs dialogs => session.data.dialogs;
    static M_DialogScreen screen => (M_DialogScreen)Global.Root.uiScreens["dialog"];

    static void NewGame() => Assert.True(GameHost.StartNewGame(), "no session; ui state " + Global.Root?.uiState);

    static void Tap(Key key)
    {
        Keyboard.current.Press(key);
        UnityPlayer.Frame();
        Keyboard.current.Release(key);
        UnityPlayer.Frame();
    }

    static string[] Rows() => GameObject.Find("Screen dialog/Inner/Choices").GetComponentsInChildren<V_DialogChoice>()
        .Select(r => r.GetComponent<TMPro.TextMeshProUGUI>().text).ToArray();
    static string Title => GameObject.Find("Screen dialog/Inner/Title").GetComponent<TMPro.TextMeshProUGUI>().text;
    static string Text => GameObject.Find("Screen dialog/Inner/Text").GetComponent<TMPro.TextMeshProUGUI>().text;
    static bool Shown(string title) => dialogs.current?.title == title && screen.shown && Global.Root.uiState == RootNavigator.STATES.DIALOG_STATE;

    [Fact]
    public void Explore()
    {
        NewGame();
        session.levels.randomDialogs.Remove("Gamble");
        session.levels.randomDialogs.Insert(0, "Gamble");
        session.levels.levelWon = true;
        session.levels.controller.ChangeLevel().Forget();
        Assert.True(UnityPlayer.RunUntil(() => Shown("Dialog.Gamble.Title"), 600), $"no dialog; current {dialogs.current?.title} shown {screen.shown} state {Global.Root.uiState}");
        Debug.Log($"[dialog] {Title}: {Text} | {string.Join(" | ", Rows())} gold {session.gold}");
        Tap(Key.Digit2);
        UnityPlayer.RunFrames(5);
        Debug.Log($"[dialog] {dialogs.current?.text} {Title}: {Text} | {string.Join(" | ", Rows())} gold {session.gold} shown {screen.shown} state {Global.Root.uiState}");
        Tap(Key.Digit1);
        UnityPlayer.RunFrames(5);
        Debug.Log($"[dialog] {dialogs.current?.text} {Title}: {Text} | {string.Join(" | ", Rows())} gold {session.gold} shown {screen.shown} state {Global.Root.uiState}");
        Tap(Key.Digit1);
        UnityPlayer.RunFrames(5);
        Debug.Log($"[dialog] {dialogs.current?.text} gold {session.gold} shown {screen.shown} state {Global.Root.uiState}");
    }
}
