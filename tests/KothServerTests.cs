using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static TestRun;

// The game's own reports and King of the Hill requests, through the stand-in servers the host
// starts (GameHost.Start maps the game's fixed addresses to them).
public class KothServerTests
{
    static T Wait<T>(UniTask<T> task)
    {
        var awaiter = task.GetAwaiter();
        Assert.True(RunUntilAnswered(() => awaiter.IsCompleted), "no answer");
        return awaiter.GetResult();
    }

    // One of C_KingOfTheHill's private request methods (SendTeam, SendFightResult, ResumeFromSave ...).
    static T Call<T>(string method, params object[] arguments)
    {
        return (T)typeof(C_KingOfTheHill).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, arguments);
    }

    static JToken Send(string method, params object[] arguments) => Wait(Call<UniTask<JToken>>(method, arguments));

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

    [Fact]
    public void PingAnswersTheServersSeason()
    {
        StartToMainMenu();
        Assert.True(Wait(Services.KingOfTheHill.Ping()));
        Assert.Equal(Global.Root.version.Season(), Global.Root.kingOfTheHill.serverSeason);
        Assert.False(Global.Root.kingOfTheHill.loading);
        UnityPlayer.Quit();
    }

    [Fact]
    public void LadderRequestsAsTheGameSendsThem()
    {
        StartToMainMenu();
        // A season of its own (older than the game's: the server's current season stays the game's).
        var version = new Version(0, 1000 + new System.Random().Next(100000), 3);
        var season = version.Season();
        JArray Team(string firstClass) => new JArray
        {
            new JObject { ["Class"] = firstClass, ["Item"] = "Sword", ["Level"] = 2, ["Zone"] = 1, ["Health"] = 30, ["Name"] = "Name.Male.1", ["Surname"] = "Surname.Warrior.1", ["Gender"] = true },
            new JObject { ["Class"] = "Medic", ["Zone"] = 2, ["Health"] = 20, ["Name"] = "Name.Female.1", ["Surname"] = "Surname.Medic.1", ["Gender"] = false },
        };
        var layout = new JArray(",,,,,,", ",1,,2,,,", ",,,,,,", ",,,,,,", ",,,,,,", ",,,,,,", ",,,,,,");
        JToken Enter(M_User user, string firstClass) =>
            Send("SendTeam", version, Call<JObject>("FillUserParams", user), Team(firstClass), layout, null, new JArray("{}"));

        // The first team of the season is its king at once.
        var first = Enter(Global.Root.user, "Warrior");
        Assert.Equal("FIRST_ENTRY", first.Value<string>("error"));
        Assert.Equal(Global.Root.version.Season(), first.Value<string>("currentSeason"));

        // The next one fights the king: the enemy is the first team as it was sent.
        var second = Enter(new M_User { nickname = "Rival" }, "Tank");
        Assert.Null(second["error"]);
        Assert.Null(second["place"]);
        var guid = second["team"].Value<string>("guid");
        Assert.Equal("Rival", second["team"].Value<string>("nickname"));
        Assert.Equal("Tank", second["team"]["units"][0].Value<string>("Class"));
        Assert.Equal(layout, second["team"]["layout"]);
        var enemy = second["enemyTeam"];
        Assert.Equal(Global.Root.user.nickname, enemy.Value<string>("nickname"));
        Assert.Equal("Warrior", enemy["units"][0].Value<string>("Class"));
        var leaderboard = (JArray)second["leaderboard"];
        Assert.Equal(new[] { enemy.Value<string>("guid"), guid }, leaderboard.Select(e => e.Value<string>("guid")));

        // The game reads the leaderboard and finds its enemy in it.
        var model = new M_Leaderboard();
        new C_LeaderBoard(model, leaderboard, enemy.Value<string>("guid"));
        Assert.Equal(2, model.entries.Count);
        Assert.Equal(enemy.Value<string>("guid"), Global.Root.kingOfTheHill.enemy.guid);
        Assert.Equal(Global.Root.steamUser.steamIDAsString, ((M_SteamUser)model.entries[0].user).steamIDAsString);
        Assert.Equal("Rival", model.entries[1].user.nickname);

        // Resume answers the same state; a win over the king ends the run at the top.
        var resumed = Send("ResumeFromSave", version, guid);
        Assert.Equal(enemy.Value<string>("guid"), resumed["enemyTeam"].Value<string>("guid"));
        var won = Send("SendFightResult", season, guid, enemy.Value<string>("guid"), true);
        Assert.Equal(1, won.Value<int>("place"));
        Assert.Equal(1, Send("ResumeFromSave", version, guid).Value<int>("place"));

        // A third team meets the old king, now second, and loses: its run ends third.
        var third = Enter(new M_User { nickname = "Third" }, "Mage");
        Assert.Equal(enemy.Value<string>("guid"), third["enemyTeam"].Value<string>("guid"));
        Assert.Equal(new[] { guid, enemy.Value<string>("guid"), third["team"].Value<string>("guid") }, third["leaderboard"].Select(e => e.Value<string>("guid")));
        var lost = Send("SendFightResult", season, third["team"].Value<string>("guid"), enemy.Value<string>("guid"), false);
        Assert.Equal(3, lost.Value<int>("place"));

        // An unknown team is an error the game turns into its no-connection dialog.
        Assert.Equal("UNKNOWN_TEAM", Send("ResumeFromSave", version, "nobody").Value<string>("error"));
        UnityPlayer.Quit();
    }
}
