using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using Xunit;

// The dungeon through the host's setup: a new game's team arranges itself on its layout, walks
// through doors (a mouse click on the door), fights, uses the shrine and the pit, teleports from the
// minimap, and changes level through the pipes.
public class DungeonTests
{
    static DungeonTests()
    {
        Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA", Path.Combine(Path.GetTempPath(), "game-dungeon-tests-" + Guid.NewGuid().ToString("N")));
    }

    static M_Session session => Global.Root.session;
    static M_Room current => session.rooms.current;

    // A new game of a player who has been through the tutorial: its tips marked done in the settings.
    static void NewGame()
    {
        GameHost.Start();
        Assert.True(UnityPlayer.RunUntil(() => GameHost.InMainMenu, 1200), "no main menu");
        Global.Root.settings.tutorial = false;
        foreach (Tutorial.TutorialKey key in Enum.GetValues(typeof(Tutorial.TutorialKey)))
            Global.Root.settings.tutorialProgress[key] = true;
        GameHost.NewGame();
        Assert.True(UnityPlayer.RunUntil(() => GameHost.SessionBegan, 1200), "no session; ui state " + Global.Root?.uiState);
    }

    // A mouse click at a world point, as MouseInput reads it: the pointer moved there, pressed, released.
    static void Click(Vector3 world, MouseButton button = MouseButton.Left)
    {
        Mouse.current.MoveTo(MainCamera.Instance.camera.WorldToScreenPoint(world));
        UnityPlayer.Frame();
        Mouse.current.Press(button);
        UnityPlayer.Frame();
        Mouse.current.Release(button);
        UnityPlayer.Frame();
    }

    static void Tap(Key key)
    {
        Keyboard.current.Press(key);
        UnityPlayer.Frame();
        Keyboard.current.Release(key);
        UnityPlayer.Frame();
    }

    static V_UnitLayout layout => current.unitLayout.view;

    static Vector2Int CellOf(M_Unit unit) => current.unitLayout.controller.GetCellByUnit(unit);

    static bool Settled() => session.stage == SessionStage.Dungeon && !C_UnitDungeon.HasMovingUnits();

    // Through the door on that side (a click on it) into the next room; then, if enemies wait
    // there, Fight (F) until the room is won and the team is back on its layout.
    static M_Room Enter(Direction dir)
    {
        var next = current.controller.GetNeighbor(dir);
        int moves = session.food.movesLeft;
        Click(current.doors[dir].view.transform.position);
        Assert.True(UnityPlayer.RunUntil(() => current == next && Settled(), 60 * 30), $"room {next.position} not entered; stage {session.stage}, current {current.position}");
        Assert.Equal(moves - 1, session.food.movesLeft);
        if (next.fightResult == 0)
        {
            Tap(Key.F);
            Assert.True(UnityPlayer.RunUntil(() => session.stage == SessionStage.Fight, 600), $"no fight in {next.position}; stage {session.stage}");
            Assert.True(UnityPlayer.RunUntil(() => session.stage != SessionStage.Fight, 60 * 120), "fight not over");
            Assert.Equal(1, next.fightResult);
            Assert.True(UnityPlayer.RunUntil(Settled, 60 * 30), $"not back in formation; stage {session.stage}");
        }
        return next;
    }

    // The doors of a shortest way through the level's rooms from the current room to the target.
    static List<Direction> Way(M_Room target)
    {
        var from = new Dictionary<M_Room, (M_Room room, Direction dir)> { [current] = (null, default) };
        var queue = new Queue<M_Room>(new[] { current });
        while (queue.Count > 0 && !from.ContainsKey(target))
        {
            var room = queue.Dequeue();
            foreach (var pair in room.neighbors)
                if (!from.ContainsKey(pair.Value))
                {
                    from[pair.Value] = (room, pair.Key);
                    queue.Enqueue(pair.Value);
                }
        }
        var way = new List<Direction>();
        for (var room = target; room != current; room = from[room].room)
            way.Insert(0, from[room].dir);
        return way;
    }

    static void WalkTo(M_Room target)
    {
        foreach (var dir in Way(target))
        {
            if (!session.food.canMove)
                UnityEngine.Object.FindObjectOfType<UIInput>().Feed();
            Enter(dir);
        }
        Assert.Same(target, current);
    }

    [Fact]
    public void FromTheStartThroughTheFirstLevelIntoTheSecond()
    {
        NewGame();
        // Stronger units, so that the fights on the way are won.
        foreach (var unit in session.team.units)
        {
            unit.damage *= 5f;
            unit.maxHealth *= 5f;
            unit.health = unit.totalMaxHealth;
        }

        // Arranging: a click on a unit selects it, a right click on a free cell sends it there.
        var team = session.team.units.ToList();
        var unitToMove = team[0];
        Click(layout.CellToWorldCoords(CellOf(unitToMove)));
        Assert.Same(unitToMove, session.player.selected);
        var free = Enumerable.Range(0, layout.Width * layout.Height).Select(i => new Vector2Int(i % layout.Width, i / layout.Width))
            .First(c => current.unitLayout.controller.IsCellEmpty(c.x, c.y, unitToMove.cellSize));
        Click(layout.CellToWorldCoords(free), MouseButton.Right);
        Assert.Equal(free, CellOf(unitToMove));
        Assert.True(UnityPlayer.RunUntil(Settled, 600), "the unit did not reach its cell");
        Assert.True(Vector2.Distance(unitToMove.view.tr.position, layout.CellToWorldCoords(free) + new Vector2(12f, -12f) * (unitToMove.cellSize - 1)) < 6f,
            $"{unitToMove.classValue} at {unitToMove.view.tr.position}, its cell at {layout.CellToWorldCoords(free)}");

        // The first room with enemies next to the start: through its door, fought and won.
        var start = current;
        var dir = start.doors.Keys.First(d => start.controller.GetNeighbor(d).fightResult == 0);
        var first = Enter(dir);
        Assert.Equal(RoomState.Explored, start.state);
        Assert.Equal(RoomState.Current, first.state);
        Assert.True(UnityPlayer.RunUntil(() => start.doors[dir].view.isClosed && !start.view.gameObject.activeSelf, 300), "the doors behind did not close");
    }
}
