using System;
using System.IO;
using System.Linq;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static TestRun;

// King of the Hill through the host's setup: a normal game won on its last level, the team placed
// and sent to the stand-in server (GameHost.KothServer), the save resumed after a quit, the leaderboard on the koth screen, the
// ladder fight and its end dialog; the no-connection dialog when the server is down.
public class KothTests
{
    static M_Session session => Global.Root.session;
    static M_KingOfTheHill koth => Global.Root.kingOfTheHill;

    static string State() => $"stage {session?.stage}, result {session?.result}, mode {session?.mode}, level {session?.levels.currentLevel}, "
        + $"room {session?.rooms.current?.type}, ui {Global.Root.uiState}, dialog {session?.data.dialogs.current?.title}, koth stage {session?.kothStage}, "
        + $"loading {koth.loading}, first entry {koth.firstEntry}, place {koth.place}, leaderboard {koth.leaderboard?.entries.Count}";

    // Frames until the condition holds, in real time: the stand-in servers answer from their own threads.
    static bool RunUntil(Func<bool> condition, int seconds = 30)
    {
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.UtcNow > deadline)
                return false;
            UnityPlayer.Frame();
        }
        return true;
    }

    static bool DialogOpen(string name) => session != null && session.data.dialogs.current == session.data.dialogs.dialogDictionary[name];

    // The level's boss room (reached through C_Rooms.TeleportTo) won by the team made strong enough to
    // win at once: F, the HUD's Fight.
    static void WinBoss()
    {
        var boss = session.rooms.rooms.Values.Single(r => r.type.Has(RoomType.Boss));
        Services.Rooms.TeleportTo(boss).Forget();
        Assert.True(RunUntil(() => session.rooms.current == boss && session.stage == SessionStage.Dungeon), "boss room not reached; " + State());
        foreach (var unit in session.team.units)
            unit.damage = 500f;
        Tap(Key.F);
        Assert.True(RunUntil(() => session.stage == SessionStage.Fight), "no boss fight; " + State());
        Assert.True(RunUntil(() => session.stage != SessionStage.Fight, 60), "boss fight not over; " + State());
        Assert.Equal(1, session.rooms.current.fightResult);
    }

    // A won normal game: the first level's boss, its pipes to the last level (whose opening dialogs
    // are answered with their first choice), the last level's boss; KingOfTheHill_Start opens.
    static void WinNormalGame()
    {
        WinBoss();
        var pipes = session.rooms.current.view.pipes;
        Assert.True(RunUntil(() => pipes.isOpen), "pipes not open; " + State());
        pipes.OnLeftClick(new InputState());
        Assert.True(RunUntil(() => session.levels.currentLevel == 2 && session.stage == SessionStage.Dungeon, 60), "last level not reached; " + State());
        Assert.True(session.levels.controller.IsLastLevel());
        for (int i = 0; i < 5 && RunUntil(() => session.data.dialogs.current != null, 1); i++)
            Tap(Key.Digit1);
        WinBoss();
        Assert.Equal(SessionResult.Win, session.result);
        Assert.True(RunUntil(() => DialogOpen("KingOfTheHill_Start")), "no King of the Hill dialog; " + State());
        Assert.Equal(KOTHStage.Starting, session.kothStage);
    }

    // KingOfTheHill_Start's Go (C_KingOfTheHill.Init), then KingOfTheHill_PlaceUnits' Done.
    static void PlaceUnits()
    {
        Tap(Key.Digit1);
        Assert.True(RunUntil(() => DialogOpen("KingOfTheHill_PlaceUnits")), "no place-units dialog; " + State());
        Assert.True(koth.inProgress);
        Tap(Key.Digit1);
        Assert.True(RunUntil(() => session.kothStage == KOTHStage.PlacingUnits && session.data.dialogs.current == null && session.stage == SessionStage.Dungeon), "not placing units; " + State());
    }

    // The koth screen's Fight: a King of the Hill game against the enemy's team, run to its result.
    static void LadderFight(Transform screen)
    {
        var ladderSession = session;
        DungeonTests.Click(screen.Find("Inner/Fight").position);
        Assert.True(RunUntil(() => session != ladderSession && session?.mode == GameMode.KingOfTheHill && session.fight != null), "no ladder fight; " + State());
    }

    [Fact]
    public void WonGamesEnterTheLadderAndFightUpToTheEnd()
    {
        // Game A enters its season's ladder: as its king when the season has no team yet (the end
        // dialog at once, whose New Game starts game B), else at the bottom, facing the team above.
        NewGame();
        WinNormalGame();
        PlaceUnits();
        var teamA = session.team.units.Select(u => u.classValue).OrderBy(c => c).ToList();
        Tap(Key.F);
        Assert.True(RunUntil(() => DialogOpen("KingOfTheHill_End") || koth.leaderboard != null && !koth.loading), "no answer; " + State());
        var guidA = koth.guid;
        if (koth.firstEntry)
        {
            // The run ends at the top: its end dialog deletes the save.
            Assert.Null(koth.leaderboard);
            Assert.True(DialogOpen("KingOfTheHill_End"));
            Assert.True(RunUntil(() => !Savegame.IsSavegameAvailable(), 1), "save kept after the end");
            Tap(Key.Digit1);
        }
        else
        {
            Loader.Restart(GameMode.Default);   // (Loader.NewGame restarts in ModeOnLaunch, the Prologue)
        }

        // Game B enters below A and meets it: the koth screen lists the season's teams in place
        // order, B last, A just above it and marked as the enemy.
        Assert.True(RunUntil(() => GameHost.SessionBegan && session.kothStage == KOTHStage.None), "no new game; " + State());
        WinNormalGame();
        PlaceUnits();
        Tap(Key.F);
        Assert.True(RunUntil(() => Global.Root.uiState == "KOTH" && koth.leaderboard != null && !koth.loading), "no leaderboard; " + State());
        Assert.False(koth.firstEntry);
        Assert.Equal(KOTHStage.GotGuid, session.kothStage);
        Assert.Equal(koth.guid, session.kothGuid);

        // FirstFight's save holds the server's guid (written into it after the answer): a quit and
        // Continue resume the hill with it, back on the koth screen.
        var guidB = koth.guid;
        var save = JObject.Parse(Savegame.Load());
        Assert.Equal(("GotGuid", guidB), (save.Value<string>("kothStage"), save.Value<string>("kothGuid")));
        QuitAndContinue();
        Assert.True(RunUntil(() => Global.Root.uiState == "KOTH" && koth.leaderboard != null && !koth.loading), "hill not resumed; " + State());
        Assert.True(koth.inProgress);
        Assert.Equal((KOTHStage.GotGuid, guidB, guidB), (session.kothStage, session.kothGuid, koth.guid));
        var entries = koth.leaderboard.entries;
        int b = entries.Count - 1;
        Assert.Equal(koth.guid, entries[b].guid);
        Assert.Same(entries[b - 1], koth.enemy);
        if (guidA != null)
            Assert.Equal(guidA, koth.enemy.guid);
        Assert.Equal(Global.Root.steamUser.nickname, entries[b].user.nickname);

        UnityPlayer.RunFrames(2);   // the rows just shown start their texts
        var screen = Services.Navigator.navDictionary["koth"].transform;
        Assert.True(Global.Root.uiScreens["koth"].active);
        Transform Row(int i) => screen.Find($"Inner/Leaderboard/Row {i}");
        Assert.True(Row(b - 1).gameObject.activeSelf && Row(b).gameObject.activeSelf);
        Assert.False(Row(b + 1)?.gameObject.activeSelf ?? false);
        Assert.Equal(entries[b - 1].user.nickname, Row(b - 1).Find("Name").GetComponent<TMPro.TextMeshProUGUI>().text);
        Assert.True(Row(b - 1).Find("Enemy").gameObject.activeSelf);
        Assert.False(Row(b).Find("Enemy").gameObject.activeSelf);

        // The screen's Fight: a King of the Hill game against A's team as the server sent it.
        LadderFight(screen);
        Assert.Equal(teamA, session.fight.team2.units.Select(u => u.classValue).OrderBy(c => c));
        Assert.Equal(GameMode.Default, koth.lastMode);

        // An error in the ladder fight reaches the log service with the two teams' guids.
        var message = "koth test error " + Guid.NewGuid().ToString("N");
        Debug.LogError(message);
        GameServer.LogListener.Report Report() => GameHost.LogListener.Received.FirstOrDefault(r => JObject.Parse(r.Body).Value<string>("entry") == message);
        Assert.True(RunUntil(() => Report() != null), "error not reported");
        var body = JObject.Parse(Report().Body);
        Assert.Equal("KingOfTheHill", body.Value<string>("mode"));
        Assert.Equal(koth.guid, body.Value<string>("teamID"));
        Assert.Equal(koth.enemy.guid, body.Value<string>("enemyID"));

        // Each result goes to the server (NextFight): a win below the top shows the next enemy on
        // the koth screen, whose Fight goes on; a win at the top ends first, a loss just below its enemy.
        while (true)
        {
            var enemy = koth.enemy;
            int enemyPlace = koth.leaderboard.entries.IndexOf(enemy) + 1;
            Assert.True(RunUntil(() => session.result != SessionResult.None, 120), "ladder fight not over; " + State());
            var result = session.result;
            Assert.True(RunUntil(() => DialogOpen("KingOfTheHill_End") || koth.enemy != enemy && !koth.loading && Global.Root.uiState == "KOTH"), "no answer; " + State());
            if (DialogOpen("KingOfTheHill_End"))
            {
                Assert.Equal(result == SessionResult.Win ? 1 : enemyPlace + 1, koth.place);
                break;
            }
            Assert.Equal(SessionResult.Win, result);
            Assert.Same(enemy, koth.prevEnemy);
            LadderFight(screen);
        }

        // The end dialog's New Game: a normal game again.
        Tap(Key.Digit1);
        Assert.True(RunUntil(() => GameHost.SessionBegan && session.mode == GameMode.Default), "no new game after the ladder; " + State());
        UnityPlayer.Quit();
    }

    [Fact]
    public void StoppedServerGivesTheNoConnectionDialog()
    {
        NewGame();
        WinNormalGame();
        PlaceUnits();
        GameHost.KothServer.Stop();
        try
        {
            // The last level's pipes send the team as Fight does; every retry fails.
            session.rooms.current.view.pipes.OnLeftClick(new InputState());
            Assert.True(RunUntil(() => DialogOpen("KingOfTheHill_NoConnection"), 60), "no no-connection dialog; " + State());
            Assert.False(koth.loading);
            Assert.Null(koth.leaderboard);
            Assert.Equal(KOTHStage.RequestedGuid, session.kothStage);
        }
        finally
        {
            GameHost.KothServer.Start(GameHost.KothServer.Port);
        }
        UnityPlayer.Quit();
    }


}
