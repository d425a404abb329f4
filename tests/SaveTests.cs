using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static TestRun;

// Saving and continuing as the host runs it: play, quit (Loader.OnApplicationQuit saves), start the
// host again (GameHost.Start in the same process, the persistent data folder kept), the main menu's
// Continue. Then the rules the save rests on: which sessions are saved, the save file, a missing or
// broken file.
public class SaveTests
{
    static M_Session session => Global.Root.session;

    // The file Savegame writes: fixed at its first use in the process (persistentDataPath/<steamID>/savegame/savegame.bin).
    static string SaveFile => (string)typeof(Savegame).GetProperty("FILEPATH", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

    static M_Room EnterRoomWithEnemies()
    {
        var start = session.rooms.current;
        var dir = start.doors.Keys.First(d => start.controller.GetNeighbor(d).fightResult == 0);
        var room = start.controller.GetNeighbor(dir);
        Services.Rooms.Move(dir).Forget();
        Assert.True(UnityPlayer.RunUntil(() => session.rooms.current == room && session.stage == SessionStage.Dungeon, 1200), $"room not entered; stage {session.stage}");
        return room;
    }

    static string Describe(M_Unit u) => $"{u.classValue} L{u.level} {u.name} {u.health:0.#}/{u.totalMaxHealth:0.#} xp {u.experience:0.#} item {u.item?.name}";

    // What the player sees of a session: its room, money, food, team, items, mutations, level and rooms.
    static string Snapshot(M_Session s)
    {
        var room = s.rooms.current;
        var cells = s.team.units.Select(u => room.unitLayout.controller.TryGetCellByUnit(u, out var cell) ? cell.ToString() : "-");
        return string.Join("\n", new[]
        {
            $"mode {s.mode}, stage {s.stage}, result {s.result}, koth {s.kothStage}",
            $"level {s.levels.currentLevel} {s.levels.biom}, room {room.position} {room.type} fight {room.fightResult}",
            $"rooms {string.Join(" ", s.rooms.rooms.Values.OrderBy(r => r.position.x).ThenBy(r => r.position.y).Select(r => $"{r.position}:{r.type}:{r.state}:{r.fightResult}"))}",
            $"gold {s.gold:0.##}, food {s.food.amount:0.##} moves {s.food.movesLeft}/{s.food.maxMoves} hunger {s.food.hungerLevel}",
            $"team {string.Join("; ", s.team.units.Select(Describe))}",
            $"cells {string.Join(" ", cells)}",
            $"items {string.Join(", ", s.items.items.Select(i => i.name))}",
            $"shop {string.Join(", ", s.itemShop.items.Select(i => $"{i.name}{(i.bought ? " bought" : "")}"))}",
            $"mutations {string.Join(", ", s.team.mutations.upgradableMutations.Select(m => $"{m.name}:{m.level}"))}",
        });
    }

    [Fact]
    public void QuitSavesTheGameAndContinueRestoresItAfterARestart()
    {
        NewGame();
        // Buy in the start room's item shop (a shop slot's click), go through a door into the
        // next room, then feed the team (the HUD's food button).
        var start = session.rooms.current;
        var bought = ((C_ItemShop)start.shop.controller).Buy(0, true);
        Assert.NotNull(bought);
        var room = EnterRoomWithEnemies();
        GameObject.FindObjectOfType<UIInput>().Feed();
        Assert.True(session.food.amount < Loader.data["Game"]["Food"].Value<float>("amount"), "no food spent");
        Assert.Contains(session.items.items, i => i.name == bought.name);
        UnityPlayer.RunFrames(10);
        var before = Snapshot(session);

        var restored = QuitAndContinue();
        Assert.Equal(before, Snapshot(restored));
        Assert.Equal(SessionStage.Dungeon, restored.stage);
        Assert.False(Global.Root.uiScreens["mainmenu"].active);
        Assert.All(restored.team.units, u => Assert.True(u.view != null && u.view.gameObject.activeInHierarchy, u.classValue + " has no view"));
        Assert.NotNull(restored.rooms.current.view);

        // Play goes on: the room's fight, to its end.
        Tap(Key.F);
        Assert.True(UnityPlayer.RunUntil(() => restored.stage == SessionStage.Fight, 600), $"no fight; stage {restored.stage}");
        Assert.True(UnityPlayer.RunUntil(() => restored.stage != SessionStage.Fight, 60 * 120), "fight not over");
        Assert.NotEqual(0, restored.rooms.current.fightResult);
        UnityPlayer.Quit();
    }

    // A fight in progress comes back with both teams as they were, the units walking on their paths,
    // and goes on to its end (a dialog open at the quit: DialogTests).
    [Fact]
    public void AFightInProgressIsRestored()
    {
        NewGame();
        var room = EnterRoomWithEnemies().position;
        Tap(Key.F);
        Assert.True(UnityPlayer.RunUntil(() => session.stage == SessionStage.Fight, 600), $"no fight; stage {session.stage}");
        // Quit while the units walk towards each other.
        Assert.True(UnityPlayer.RunUntil(() => session.team.units.Any(u => u.isRunning), 600), "nobody walks");
        UnityPlayer.RunFrames(10);
        var fight = session.fight;
        var teams = new[] { fight.team1, fight.team2 }.Select(t => string.Join("; ", t.units.Select(Describe))).ToArray();
        var walking = fight.team1.units.Concat(fight.team2.units).Where(u => u.path != null && u.isRunning).ToDictionary(u => u.ID, u => u.path.vectorPath.Last());
        Assert.NotEmpty(walking);
        float time = C_Fight.time;

        var restored = QuitAndContinue();
        fight = restored.fight;
        Assert.NotNull(fight);
        Assert.Equal(SessionStage.Fight, restored.stage);
        Assert.Equal(room, restored.rooms.current.position);
        Assert.Equal(teams, new[] { fight.team1, fight.team2 }.Select(t => string.Join("; ", t.units.Select(Describe))).ToArray());
        Assert.Same(restored.team, fight.team1);
        var positions = fight.team1.units.Concat(fight.team2.units).Where(u => walking.ContainsKey(u.ID)).ToDictionary(u => u.ID, u => u.view.tr.position);
        foreach (var unit in fight.team1.units.Concat(fight.team2.units).Where(u => walking.ContainsKey(u.ID)))
        {
            Assert.True(unit.isRunning, unit.classValue + " stands still");
            Assert.Equal(walking[unit.ID], unit.path.vectorPath.Last());
        }
        UnityPlayer.RunFrames(2);
        Assert.Contains(fight.team1.units.Concat(fight.team2.units), u => positions.TryGetValue(u.ID, out var p) && u.view.tr.position != p);
        Assert.True(C_Fight.time >= time);
        Assert.True(UnityPlayer.RunUntil(() => restored.stage != SessionStage.Fight, 60 * 120), "fight not over");
        Assert.NotEqual(0, restored.rooms.current.fightResult);
        UnityPlayer.Quit();
    }

    // Continue with a broken save file (a missing one takes the same catch): the error is in the
    // log, no session starts, and the main menu's New Game still starts a game.
    [Fact]
    public void AMissingOrBrokenSaveIsReportedAndTheMainMenuStaysUsable()
    {
        StartToMainMenu();
        Directory.CreateDirectory(Path.GetDirectoryName(SaveFile));
        File.WriteAllText(SaveFile, "not a save");
        StartToMainMenu();
        var errors = ExceptionsLoggedDuring(() =>
        {
            ClickMainMenu("Continue");
            UnityPlayer.RunFrames(30);
        });
        Assert.Single(errors);
        Assert.Null(session);
        Assert.False(Global.Root.hasActiveSession);
        Assert.True(GameHost.InMainMenu, "not on the main menu; ui state " + Global.Root.uiState);

        ClickMainMenu("New Game");
        Assert.True(UnityPlayer.RunUntil(() => GameHost.SessionBegan, 1200), "no new game after the failed Continue; ui state " + Global.Root.uiState);
        UnityPlayer.Quit();
    }

    // The save file: the session's JSON zipped and encrypted in the user's folder; read back it is
    // the JSON the session exported, its level is read without the rest, a named save sits beside
    // the default one, and UpdateLastSave rewrites the last save from its JSON.
    [Fact]
    public void TheSaveFileHoldsTheSessionAsExported()
    {
        NewGame();
        Assert.EndsWith(Path.Combine(Global.Root.steamUser.steamIDAsString, "savegame", "savegame.bin"), SaveFile);
        var named = Path.Combine(Path.GetDirectoryName(SaveFile), "named.bin");
        var json = Savegame.PrepareData(session);
        Savegame.Save(session, "named", instant: true);
        Assert.True(Savegame.IsSavegameAvailable("named"));
        Assert.True(File.Exists(named));
        Assert.DoesNotContain("\"levels\"", System.Text.Encoding.UTF8.GetString(File.ReadAllBytes(named)));
        // Salt and IV (32 bytes each), then whole 256-bit blocks.
        Assert.Equal(0, (File.ReadAllBytes(named).Length - 64) % 32);
        Assert.Equal(json, Savegame.Load("named"));
        Assert.Equal(session.levels.currentLevel, Savegame.GetSavedLevel("named"));
        Assert.Equal(0, Savegame.GetSavedLevel("none"));

        Savegame.UpdateLastSave("named", data => data.Replace("\"currentLevel\":1", "\"currentLevel\":2"));
        Assert.Equal(2, Savegame.GetSavedLevel("named"));
        Assert.Equal(2, JObject.Parse(Savegame.Load("named"))["levels"].Value<int>("currentLevel"));

        Savegame.Delete("named");
        Assert.False(Savegame.IsSavegameAvailable("named"));
        UnityPlayer.Quit();
    }

    // A quit saves a normal session that is not lost; a King of the Hill session is never saved;
    // a new normal game deletes the old save (a won game: DungeonTests.TheLastLevelsWinStartsTheHill).
    [Fact]
    public void WhichSessionsAreSaved()
    {
        NewGame();
        UnityPlayer.Quit();
        var saved = File.ReadAllBytes(SaveFile);

        NewGame(GameMode.KingOfTheHill);
        Assert.Equal(saved, File.ReadAllBytes(SaveFile));
        UnityPlayer.Quit();
        Assert.Equal(saved, File.ReadAllBytes(SaveFile));

        NewGame();
        Assert.False(File.Exists(SaveFile));
        Assert.False(Global.Root.savegameIsAvailable);
        session.controller.Lose();
        Assert.Equal(SessionResult.Loss, session.result);
        UnityPlayer.Quit();
        Assert.False(File.Exists(SaveFile));
    }
}
