/*
 * Starts the game from command-line options, then drives its frames either for a fixed count or
 * paced in real time until the game or Ctrl+C quits. Two late-update hooks each log once: the
 * first when the main menu appears, which can also start a new game, and the second when a session
 * begins. A summary is printed before the player is shut down.
 */
using System;
using System.Threading;
using UnityEngine;

/// <summary>
/// dotnet run --project host [-- --frames N] [--assets PATH] [--new-game [MODE]]
/// Starts the game (GameHost.Start) and runs frames: N of them, or until the game quits (in real
/// time then; Ctrl+C quits as closing the window would). The game's log goes to the console.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        // A negative count means run in real time until quit rather than for a fixed number of
        // frames.
        int frames = -1;
        string assets = null;
        // Null means no new game; an empty string means a new game with no mode given.
        string newGame = null;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--frames" && i + 1 < args.Length)
                frames = int.Parse(args[++i]);
            else if (args[i] == "--assets" && i + 1 < args.Length)
                assets = args[++i];
            else if (args[i] == "--new-game")
                newGame = i + 1 < args.Length && !args[i + 1].StartsWith("--") ? args[++i] : "";
            else
            {
                // Unknown options, and --frames or --assets without a value, end here with exit
                // code 2.
                Console.Error.WriteLine("usage: Host [--frames N] [--assets PATH] [--new-game [MODE]]");
                return 2;
            }
        }

        GameHost.Start(assets);
        Debug.Log($"[host] first scene: {string.Join(", ", Array.ConvertAll(UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects(), go => go.name))}");
        bool inMainMenu = false;
        UnityPlayer.OnLateUpdate += () =>
        {
            // The flag makes this hook act only once, on the first late update where the main menu
            // is up.
            if (inMainMenu || !GameHost.InMainMenu)
                return;
            inMainMenu = true;
            Debug.Log($"[host] main menu after {Time.frameCount} frames: data {string.Join(", ", Loader.data.Keys)}; CSV {string.Join(", ", Loader.csvData.Keys)}; "
                + $"languages {string.Join(", ", Loader.languageNames.Values)} ({Global.Root.settings.twoLetterISOLanguageName}); screen mainmenu active; "
                + $"music {(Services.MusicFX.transform.childCount > 0 ? Services.MusicFX.transform.GetChild(0).name : "none")}");
            if (newGame != null)
                GameHost.NewGame(newGame.Length == 0 ? (GameMode?)null : EnumUtils.ToEnum<GameMode>(newGame));
        };
        bool began = false;
        UnityPlayer.OnLateUpdate += () =>
        {
            if (began || !GameHost.SessionBegan)
                return;
            began = true;
            Debug.Log("[host] " + GameHost.DescribeSession());
        };
        if (frames >= 0)
        {
            for (int i = 0; i < frames && !UnityPlayer.QuitRequested; i++)
                UnityPlayer.Frame();
        }
        else
        {
            bool interrupted = false;
            // Cancelling the event keeps the process alive, so the loop ends normally and
            // UnityPlayer.Quit still runs.
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; interrupted = true; };
            var step = TimeSpan.FromSeconds(UnityPlayer.FrameStep);
            // The deadline advances by whole steps from the start, so a slow frame skips its wait
            // and later frames catch up instead of drifting.
            var next = DateTime.UtcNow;
            while (!UnityPlayer.QuitRequested && !interrupted)
            {
                UnityPlayer.Frame();
                next += step;
                var wait = next - DateTime.UtcNow;
                if (wait > TimeSpan.Zero)
                    Thread.Sleep(wait);
            }
        }
        // Root may be null here, so "none" is printed instead.
        Console.WriteLine($"[host] {Time.frameCount} frames; ui state: {Global.Root?.uiState ?? "none"}; log service received {GameHost.LogListener.Received.Count} reports");
        UnityPlayer.Quit();
        return 0;
    }
}
