using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// The whole test run is one process: one persistent data folder for all of it, set before any test
// starts (the game fixes its settings and save paths at their first use, as a real process does).
// A test that needs a setting (a language, tutorial progress) sets it itself. Below, the steps
// several test classes take (each file has `using static TestRun;`).
static class TestRun
{
    [ModuleInitializer]
    internal static void SetPersistentDataFolder()
    {
        Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA", Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
    }

    // The host's start (GameHost.Start, then frames) up to the main menu.
    internal static void StartToMainMenu()
    {
        GameHost.Start();
        Assert.True(UnityPlayer.RunUntil(() => GameHost.InMainMenu, 600), "main menu not reached; ui state: " + Global.Root?.uiState);
    }

    // A new game from the host's start up to its began session (mode null: the main menu's New Game
    // button, which starts the Prologue, else Loader.NewGame(mode)), in English; onMainMenu changes
    // the settings first.
    internal static M_Session NewGame(GameMode? mode = GameMode.Default, Action onMainMenu = null)
    {
        StartToMainMenu();
        Services.Settings.Set(M_Settings._twoLetterISOLanguageName, "en");
        onMainMenu?.Invoke();
        GameHost.NewGame(mode);
        Assert.True(UnityPlayer.RunUntil(() => GameHost.SessionBegan, 1200), $"no began session; ui state: {Global.Root?.uiState}, session {Global.Root?.session != null}, "
            + $"began {Global.Root?.session?.began}, active {Global.Root?.hasActiveSession}, loading {Global.Root?.isLoading}, team {Global.Root?.session?.team?.units.Count}");
        return Global.Root.session;
    }

    // A new Default game whose team holds these items (the game's team data changed before it is read);
    // onMainMenu changes the settings first.
    internal static void NewGameWithTeamItems(Newtonsoft.Json.Linq.JObject items, Action onMainMenu = null)
    {
        StartToMainMenu();
        onMainMenu?.Invoke();
        Loader.NewGame(GameMode.Default, () =>
        {
            var game = (Newtonsoft.Json.Linq.JObject)Loader.data["Game"].DeepClone();
            game["Team"]["Items"] = items;
            Loader.data["Game"] = game;
        });
        Assert.True(UnityPlayer.RunUntil(() => GameHost.SessionBegan, 1200), "no session");
    }

    // The exceptions logged (their messages) while run runs.
    internal static System.Collections.Generic.List<string> ExceptionsLoggedDuring(Action run)
    {
        var exceptions = new System.Collections.Generic.List<string>();
        Application.LogCallback log = (condition, stackTrace, type) => { if (type == LogType.Exception) exceptions.Add(condition); };
        Application.logMessageReceived += log;
        try
        {
            run();
        }
        finally
        {
            Application.logMessageReceived -= log;
        }
        return exceptions;
    }

    // A player who has been through the tutorial: its tips marked done in the settings (which the
    // whole test run shares) until the returned scope ends, which puts them back.
    internal static IDisposable TutorialDone()
    {
        var settings = Global.Root.settings;
        var keptProgress = new System.Collections.Generic.Dictionary<Tutorial.TutorialKey, bool>(settings.tutorialProgress);
        var keptTutorial = settings.tutorial;
        settings.tutorial = false;
        foreach (Tutorial.TutorialKey key in Enum.GetValues(typeof(Tutorial.TutorialKey)))
            settings.tutorialProgress[key] = true;
        return new Scope(() =>
        {
            settings = Global.Root.settings;
            settings.tutorialProgress.Clear();
            foreach (var pair in keptProgress)
                settings.tutorialProgress[pair.Key] = pair.Value;
            settings.tutorial = keptTutorial;
            settings.controller.Save();
            UnityPlayer.Frame();
        });
    }

    sealed class Scope : IDisposable
    {
        readonly Action end;
        public Scope(Action end) => this.end = end;
        public void Dispose() => end();
    }

    internal static void ClickMainMenu(string button) => GameObject.Find("Screen mainmenu/Inner/" + button).GetComponent<CButton>().OnPointerClick(CButton.dummyEvent);

    // Quit (Loader.OnApplicationQuit saves), start the host again and click Continue on its main
    // menu, up to the restored session.
    internal static M_Session QuitAndContinue()
    {
        UnityPlayer.Quit();
        Assert.True(Savegame.IsSavegameAvailable(), "no save file");
        StartToMainMenu();
        Assert.True(Global.Root.savegameIsAvailable);
        ClickMainMenu("Continue");
        Assert.True(UnityPlayer.RunUntil(() => GameHost.SessionBegan, 1200), "no restored session; ui state " + Global.Root.uiState);
        Assert.False(Global.Root.savegameIsAvailable);
        return Global.Root.session;
    }

    // A key pressed for a frame and released.
    internal static void Tap(Key key)
    {
        Keyboard.current.Press(key);
        UnityPlayer.Frame();
        Keyboard.current.Release(key);
        UnityPlayer.Frame();
    }

    // The pointer moved onto a world point (where the camera shows it), for a frame.
    internal static void MoveTo(Vector3 world)
    {
        Mouse.current.MoveTo(MainCamera.Instance.camera.WorldToScreenPoint(world));
        UnityPlayer.Frame();
    }

    internal static M_Tooltip Hover(Transform target) => Hover(target, out _);

    // The tooltip that the tooltip screen shows while the pointer rests on the target, and the texts
    // the screen shows then; the pointer leaves and the screen closes.
    internal static M_Tooltip Hover(Transform target, out string[] texts)
    {
        var screen = (M_TooltipScreen)Global.Root.uiScreens["tooltip"];
        MoveTo(target.position);
        Assert.True(UnityPlayer.RunUntil(() => screen.active, 120), "no tooltip over " + target.name);
        UnityPlayer.Frame();
        var shown = screen.tooltip;
        texts = GameObject.Find("Screen tooltip").GetComponentsInChildren<TMPro.TMP_Text>().Select(t => t.text).Where(t => t != "").ToArray();
        Mouse.current.MoveTo(new Vector2(Screen.width / 2, Screen.height - 1));
        UnityPlayer.Frame();
        Assert.True(UnityPlayer.RunUntil(() => !screen.active, 10), "the tooltip stayed after leaving " + target.name);
        return shown;
    }

    // Frames until the condition holds, giving the loopback servers real time to answer (frames alone
    // can outrun them, the more so on the process's first request); false after 20 s.
    internal static bool RunUntilAnswered(Func<bool> condition)
    {
        var deadline = DateTime.UtcNow.AddSeconds(20);
        while (!condition())
        {
            if (DateTime.UtcNow > deadline)
                return false;
            UnityPlayer.Frame();
            Thread.Sleep(1);
        }
        return true;
    }
}
