using System;
using System.IO;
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

    // A key pressed for a frame and released.
    internal static void Tap(Key key)
    {
        Keyboard.current.Press(key);
        UnityPlayer.Frame();
        Keyboard.current.Release(key);
        UnityPlayer.Frame();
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
