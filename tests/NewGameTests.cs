/*
 * Starts games through the host and checks each began session against the game data files: gold,
 * food, team size and classes, the start room's layout and doors, and that session time advances.
 * Another mode is checked against its own data file. A New Game during a session replaces the
 * first session, and the MainMenu event returns to the menu. Generated levels are checked against
 * the first Levels row. Each test ends with UnityPlayer.Quit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static TestRun;

// A new game as the host starts it (GameHost.Start, the main menu's New Game), up to a began session.
public class NewGameTests
{
    /// <summary>
    /// Reads and parses the named file from the GameData folder under GameHost.FindAssets on every
    /// call, so the expectations come from the same data the game loads.
    /// </summary>
    static JToken GameData(string file) => JToken.Parse(File.ReadAllText(Path.Combine(GameHost.FindAssets(), "GameData", file)));

    /// <summary>
    /// The count is the expected team size. Each unit must also hold a cell in the start room's
    /// layout, have an active view and stand inside the walkable bounds.
    /// </summary>
    static void AssertTeamInStartRoom(M_Session session, int count)
    {
        var start = session.rooms.current;
        Assert.True(start.type.Has(RoomType.Start));
        Assert.Equal(count, session.team.units.Count);
        foreach (var unit in session.team.units)
        {
            Assert.True(start.unitLayout.controller.TryGetCellByUnit(unit, out _), unit.classValue + " has no cell in the start room's layout");
            Assert.True(unit.view.gameObject.activeInHierarchy);
            // The point takes the unit's x and y but the bounds' own centre z, so only the unit's
            // 2D position can fail the check.
            Assert.True(start.view.walkableBounds.Contains(new Vector3(unit.view.tr.position.x, unit.view.tr.position.y, start.view.walkableBounds.center.z)),
                unit.classValue + " stands outside the start room at " + unit.view.tr.position);
        }
    }

    [Fact]
    public void NewGameReachesABeganSession()
    {
        var session = NewGame();
        var game = GameData("Game.json");

        Assert.Equal(GameMode.Default, session.mode);
        Assert.True(session.began && Global.Root.hasActiveSession && !Global.Root.isLoading);
        Assert.False(Global.Root.uiScreens["mainmenu"].active);
        Assert.Equal(SessionStage.Dungeon, session.stage);
        Assert.Equal(game.Value<int>("Gold"), (int)session.gold);
        Assert.Equal(game["Food"].Value<float>("amount"), session.food.amount);
        AssertTeamInStartRoom(session, game["Team"].Value<int>("Humans"));
        // The classes are sorted by their enum names, not their values, so the expected array is
        // alphabetical: Novice, Novice, Shooter, Warrior.
        Assert.Equal(new[] { Class.Novice, Class.Novice, Class.Shooter, Class.Warrior }, session.team.units.Select(u => u.classValue).OrderBy(c => c.ToString()));
        Assert.Equal(1, session.levels.currentLevel);
        Assert.NotNull(session.rooms.current.view);
        Assert.Equal(1, session.rooms.current.fightResult);
        Assert.True(CS_Paths.graphs[0].CountNodes() > 0);

        // The start room's doors: one per neighbour, open after the start room's won "fight".
        var start = session.rooms.current;
        Assert.NotEmpty(start.neighbors);
        // Both sides are sorted lists of directions, so each neighbour needs exactly one V_Door; a
        // missing or doubled door makes the lists differ.
        Assert.Equal(start.neighbors.Keys.OrderBy(d => d), start.view.GetComponentsInChildren<V_Door>().Select(d => d.direction).OrderBy(d => d));
        // Only the door towards the first neighbour key is checked for Open.
        Assert.Equal(DoorState.Open, start.doors[start.neighbors.Keys.First()].state);

        // The dungeon tick runs.
        float time = session.time;
        UnityPlayer.RunFrames(10);
        Assert.True(session.time > time);
        UnityPlayer.Quit();
    }

    // The default mode: NewGameReachesABeganSession; the Prologue: TutorialTests.
    [Theory]
    [InlineData(GameMode.KingOfTheHill, "Game_KingOfTheHill.json")]
    public void NewGameInEachMode(GameMode mode, string gameFile)
    {
        var session = NewGame(mode);
        var game = GameData(gameFile);
        Assert.Equal(mode, session.mode);
        Assert.Equal(game.Value<int>("Gold"), (int)session.gold);
        Assert.Equal(game["Food"].Value<float>("amount"), session.food.amount);
        // With a layout the team size is the sum of the packs' Number fields, and a pack without
        // Number counts as one: packs with Number 3 and with none give 4. Without a layout it is
        // Humans.
        int team = game["Team"].Value<bool>("UseLayout")
            ? game["Team"]["Packs"].Sum(p => p.Value<int?>("Number") ?? 1)
            : game["Team"].Value<int>("Humans");
        AssertTeamInStartRoom(session, team);
        Assert.False(Global.Root.uiScreens["mainmenu"].active);
        if (mode == GameMode.KingOfTheHill)
        {
            // The hill's one room fights at once (FightInFirst), the whole team against the data's enemies.
            Assert.True(UnityPlayer.RunUntil(() => session.fight != null, 600), "no fight in the hill's room");
            Assert.Same(session.team, session.fight.team1);
            // Expects one enemy unit per EnemyTeam pack; any Number field in those packs is not
            // counted here.
            Assert.Equal(game["EnemyTeam"]["Packs"].Count(), session.fight.team2.units.Count);
        }
        UnityPlayer.Quit();
    }

    [Fact]
    public void NewGameDuringASessionRestartsItAndFinishGameReturnsToTheMainMenu()
    {
        var first = NewGame();
        Loader.NewGame();
        // The new session must be a different object from the first, so the first session alone
        // can never end this wait.
        Assert.True(UnityPlayer.RunUntil(() => GameHost.SessionBegan && Global.Root.session != first, 1200), "no restarted session");
        Assert.True(first.disposed);
        // Four, as in the Default game whose four units are checked in
        // NewGameReachesABeganSession.
        AssertTeamInStartRoom(Global.Root.session, 4);

        // Back to the main menu as the MainMenu dialog event does it: the navigator's commands, then Loader.FinishGame.
        new Dialogs.Events.MainMenu().Apply();
        Assert.True(UnityPlayer.RunUntil(() => GameHost.InMainMenu && !Global.Root.hasActiveSession, 1200), "main menu not reached; ui state: " + Global.Root.uiState);
        Assert.Null(Global.Root.session);
        Assert.True(Global.Root.uiScreens["mainmenu"].active);
        UnityPlayer.Quit();
    }

    // The generated level follows its Levels row: room count, one start and one boss, the shops and
    // shrines asked for, portals in twos or more, doors both ways between grid neighbours, all rooms
    // reachable from the start. Checked on the session's level and on more levels generated from the row.
    [Fact]
    public void GeneratedLevelsFollowTheirLevelsRow()
    {
        var session = NewGame();
        var row = GameData("Levels.json")[0];
        var style = session.levels.styles[0];
        CheckLevel(session.rooms, row);
        // Each of the twenty passes fills a fresh M_Rooms through the C_Rooms constructor for
        // level 1 with the session's first style, so layouts beyond the session's own level are
        // checked too.
        for (int i = 0; i < 20; i++)
        {
            var rooms = new M_Rooms();
            new C_Rooms(rooms, 1, style);
            CheckLevel(rooms, row);
        }
        UnityPlayer.Quit();
    }

    static void CheckLevel(M_Rooms rooms, JToken row)
    {
        var all = rooms.rooms.Values.ToList();
        Assert.InRange(all.Count, row.Value<int>("MinRooms"), row.Value<int>("MaxRooms"));
        int Count(RoomType type) => all.Count(r => r.type.Has(type));
        Assert.Equal(1, Count(RoomType.Start));
        Assert.Equal(1, Count(RoomType.Boss));
        Assert.Equal(row.Value<int>("ItemShops") + 1, Count(RoomType.ItemShop));   // the start room is an item shop too
        Assert.Equal(row.Value<int>("FoodShops"), Count(RoomType.FoodShop));
        Assert.Equal(row.Value<int>("Shrines"), Count(RoomType.Shrine));
        Assert.Equal(row.Value<int>("RerollShrines"), Count(RoomType.MutationShop));
        Assert.NotEqual(1, Count(RoomType.Portal));
        // No two rooms may share a grid position.
        Assert.Equal(all.Count, all.Select(r => r.position).Distinct().Count());

        // Up maps to Vector2Int.down and Down to Vector2Int.up, so grid y grows downward: a room
        // at (2,3) expects its Up neighbour at (2,2).
        var steps = new Dictionary<Direction, Vector2Int> { [Direction.Left] = Vector2Int.left, [Direction.Right] = Vector2Int.right, [Direction.Up] = Vector2Int.down, [Direction.Down] = Vector2Int.up };
        var reverse = new Dictionary<Direction, Direction> { [Direction.Left] = Direction.Right, [Direction.Right] = Direction.Left, [Direction.Up] = Direction.Down, [Direction.Down] = Direction.Up };
        foreach (var room in all)
            foreach (var pair in room.neighbors)
            {
                Assert.Equal(room.position + steps[pair.Key], pair.Value.position);
                // The neighbour must link back through the reverse direction, which makes every
                // link two-way.
                Assert.Same(room, pair.Value.neighbors[reverse[pair.Key]]);
                Assert.True(room.doors.ContainsKey(pair.Key));
            }

        var start = all.Single(r => r.type.Has(RoomType.Start));
        // A breadth-first walk from the start room over neighbour links. HashSet.Add returns false
        // for a room already seen, so cycles in the grid are not walked twice. Every room is
        // reachable when the seen count equals the room count.
        var seen = new HashSet<M_Room> { start };
        var queue = new Queue<M_Room>(seen);
        while (queue.Count > 0)
            foreach (var next in queue.Dequeue().neighbors.Values)
                if (seen.Add(next))
                    queue.Enqueue(next);
        Assert.Equal(all.Count, seen.Count);
    }
}
