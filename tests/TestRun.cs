using System;
using System.IO;
using System.Runtime.CompilerServices;

// The whole test run is one process: one persistent data folder for all of it, set before any test
// starts (the game fixes its settings and save paths at their first use, as a real process does).
// A test that needs a setting (a language, tutorial progress) sets it itself.
static class TestRun
{
    [ModuleInitializer]
    internal static void SetPersistentDataFolder()
    {
        Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA", Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
    }
}
