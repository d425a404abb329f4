using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static TestRun;

// The game's own reports, through the stand-in log service the host starts (GameHost.Start maps
// the game's fixed addresses to its servers).
public class KothServerTests
{
    [Fact]
    public void LogReportsReachTheLogService()
    {
        StartToMainMenu();
        var message = "koth-server test error " + Guid.NewGuid().ToString("N");
        Debug.LogError(message);
        Debug.LogWarning(message + " (warning)");
        Debug.Log(message + " (plain: not reported)");

        GameServer.LogListener.Report Find(string entry) =>
            GameHost.LogListener.Received.FirstOrDefault(r => JObject.Parse(r.Body).Value<string>("entry") == entry);
        Assert.True(RunUntilAnswered(() => Find(message) != null && Find(message + " (warning)") != null), "reports not received");
        var error = Find(message);
        Assert.Equal("Error", error.Type);
        var body = JObject.Parse(error.Body);
        Assert.Equal(Application.version, body.Value<string>("version"));
        Assert.Equal(Global.Root.settings.twoLetterISOLanguageName, body.Value<string>("lang"));
        Assert.Equal(-1, body.Value<int>("restoreCount"));   // no session in the main menu
        Assert.Equal("Warning", Find(message + " (warning)").Type);
        UnityPlayer.RunFrames(10);
        Assert.Null(Find(message + " (plain: not reported)"));
        UnityPlayer.Quit();
    }
}
