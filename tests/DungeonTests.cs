using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using Xunit;
using static TestRun;

// The dungeon through the host's setup: a new game's team arranges itself on its layout, walks
// through doors (a mouse click on the door), fights, uses the shrine and the pit, teleports from the
// minimap, and changes level through the pipes.
public class DungeonTests : IDisposable
{
    static M_Session session => Global.Root.session;
    static M_Room current => session.rooms.current;

    static IDisposable tutorialDone;

    // A new game of a player who has been through the tutorial (TestRun.TutorialDone until Dispose).
    static M_Session NewGame(GameMode? mode = GameMode.Default) => TestRun.NewGame(mode, () => tutorialDone = TutorialDone());

    public void Dispose()
    {
        tutorialDone?.Dispose();
        tutorialDone = null;
    }

    // A mouse click at a world point, as MouseInput reads it: the pointer moved there, pressed, released.
    internal static void Click(Vector3 world, MouseButton button = MouseButton.Left)
    {
        Mouse.current.MoveTo(MainCamera.Instance.camera.WorldToScreenPoint(world));
        UnityPlayer.Frame();
        Mouse.current.Press(button);
        UnityPlayer.Frame();
        Mouse.current.Release(button);
        UnityPlayer.Frame();
    }

    static string Describe(M_Team team) => string.Join(", ", team.units.Where(u => !u.disposed).Select(u => $"{u.classValue} L{u.level} {u.health:0}/{u.totalMaxHealth:0}"));

    static string Diagnose()
    {
        var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
        return $"block {typeof(C_Rooms).GetField("blockMove", flags).GetValue(Services.Rooms)} delay {typeof(C_Rooms).GetField("delayMove", flags).GetValue(Services.Rooms)} nav {Services.Navigator.currentState} dialog {session.data.dialogs.current?.title} tip {session.tutorial.activeTip?.controller} modal {Global.Root.gameTime.modal} timeScale {Time.timeScale} queue {string.Join("/", session.rooms.queue.Select(r => r.position))} "
            + string.Join(", ", session.team.units.Select(u => $"{u.classValue}@{u.view.tr.position}->{u.target}"));
    }

    internal static V_UnitLayout layout => current.unitLayout.view;

    internal static Vector2Int CellOf(M_Unit unit) => current.unitLayout.controller.GetCellByUnit(unit);

    static bool Settled() => session.stage == SessionStage.Dungeon && !C_UnitDungeon.HasMovingUnits();

    // Through the door on that side (a click on it) into the next room; then, if enemies wait
    // there, Fight (F) until the room is won and the team is back on its layout.
    // A door's key (I, K, J, L), as the navigator's door actions read it.
    static readonly Dictionary<Direction, Key> doorKeys = new Dictionary<Direction, Key>
        { [Direction.Up] = Key.I, [Direction.Down] = Key.K, [Direction.Left] = Key.J, [Direction.Right] = Key.L };

    internal static M_Room Enter(Direction dir, bool fight = true, bool byKey = false)
    {
        var prev = current;
        var next = current.controller.GetNeighbor(dir);
        int moves = session.food.movesLeft;
        if (byKey)
            Tap(doorKeys[dir]);
        else
            Click(current.doors[dir].view.transform.position);
        Assert.True(UnityPlayer.RunUntil(() => session.stage == SessionStage.Move, 60), $"no move to {next.position}; stage {session.stage}; " + Diagnose());
        Assert.True(UnityPlayer.RunUntil(() => current == next && Settled(), 60 * 30), $"room {next.position} not entered; stage {session.stage}, current {current.position}, moves left {session.food.movesLeft}; " + Diagnose());
        Assert.Equal(moves - 1, session.food.movesLeft);
        if (next.fightResult == 0 && fight)
        {
            Fight();
            // The last level's win opens the hill's start dialog at once: the team waits under it.
            if (session.result == SessionResult.Win)
                return next;
            Assert.True(UnityPlayer.RunUntil(Settled, 60 * 30), $"not back in formation; stage {session.stage}");
        }
        // The doors behind close, and the room left behind is put away.
        Assert.True(UnityPlayer.RunUntil(() => prev.doors[dir].view.isClosed && !prev.view.gameObject.activeSelf, 300), "the doors behind did not close");
        return next;
    }

    // Fight (F) in the current room until it is won.
    static void Fight()
    {
        Tap(Key.F);
        Assert.True(UnityPlayer.RunUntil(() => session.stage == SessionStage.Fight, 600), $"no fight in {current.position}; stage {session.stage}");
        // Harmless enemies (no damage, and stunned: their skills hurt too), so that every fight on the way is won.
        foreach (var enemy in session.fight.team2.units)
        {
            enemy.damage = 0f;
            enemy.traits |= Traits.Stunned;
        }
        Debug.Log($"[dungeon] fight in {current.position} ({current.type}): {Describe(session.fight.team1)} against {Describe(session.fight.team2)}");
        Assert.True(UnityPlayer.RunUntil(() => session.stage != SessionStage.Fight, 60 * 120), "fight not over");
        Assert.Equal(1, current.fightResult);
    }

    // The doors of a shortest way through the level's rooms from the current room to the target,
    // through no quest room on the way unless throughQuest (never through a quest's extra room, nor
    // a boss room not won yet); null: there is none.
    internal static List<Direction> Way(M_Room target, bool throughQuest = false) =>
        target == current ? new List<Direction>() : Way(room => room == target, throughQuest);

    // The same to the nearest other room that the goal names.
    internal static List<Direction> Way(Func<M_Room, bool> goal, bool throughQuest = false)
    {
        var from = new Dictionary<M_Room, (M_Room room, Direction dir)> { [current] = (null, default) };
        var queue = new Queue<M_Room>(new[] { current });
        while (queue.Count > 0)
        {
            var room = queue.Dequeue();
            if (room != current && goal(room))
            {
                var way = new List<Direction>();
                for (; room != current; room = from[room].room)
                    way.Insert(0, from[room].dir);
                return way;
            }
            foreach (var pair in room.neighbors)
                if (!from.ContainsKey(pair.Value) && (goal(pair.Value) || !pair.Value.type.HasAny(throughQuest ? RoomType.QuestExtra : RoomType.Quest | RoomType.QuestExtra)
                    && !(pair.Value.type.Has(RoomType.Boss) && pair.Value.fightResult == 0)))
                {
                    from[pair.Value] = (room, pair.Key);
                    queue.Enqueue(pair.Value);
                }
        }
        return null;
    }

    // Each open dialog answered with its first choice (key 1), and a fight it brings fought.
    internal static void AnswerDialogs()
    {
        var dialogs = session.data.dialogs;
        for (int i = 0; dialogs.current != null; i++)
        {
            Assert.True(i < 10, "the dialogs do not end");
            Debug.Log($"[dungeon] dialog {dialogs.current.title}: first choice");
            Tap(Key.Digit1);
            UnityPlayer.RunFrames(10);
        }
        // An ambush: the room is to be won again.
        if (current.fightResult == 0)
            Fight();
        Assert.True(UnityPlayer.RunUntil(Settled, 60 * 30), $"not back in the dungeon; stage {session.stage}");
    }

    static int Distance(M_Room from, M_Room to)
    {
        var saved = session.rooms.current;
        session.rooms.current = from;
        int distance = Way(to).Count;
        session.rooms.current = saved;
        return distance;
    }

    // The minimap's cell of a room: the shown cell at the room's grid position (null: not shown).
    internal static GameObject MinimapCell(M_Room room)
    {
        var map = GameObject.Find("Minimap/Map").transform;
        foreach (Transform child in map)
            if (child.gameObject.activeSelf && ((RectTransform)child).anchoredPosition == new Vector2(room.position.x * 10f, -room.position.y * 6f))
                return child.gameObject;
        return null;
    }

    // The current room's pipes, once open, clicked: the team in the next level's dungeon.
    internal static void ThroughThePipes()
    {
        int next = session.levels.currentLevel + 1;
        Assert.True(UnityPlayer.RunUntil(() => current.view.pipes.isOpen, 600), "the pipes did not open");
        Click(current.view.pipes.transform.position);
        Assert.True(UnityPlayer.RunUntil(() => session.levels.currentLevel == next && session.stage == SessionStage.Dungeon, 60 * 30), $"not in level {next}; stage {session.stage}");
    }

    internal static void WalkTo(M_Room target)
    {
        foreach (var dir in Way(target) ?? Way(target, throughQuest: true))
        {
            if (!session.food.canMove)
                UnityEngine.Object.FindObjectOfType<UIInput>().Feed();
            Enter(dir);
            // A quest room on the way: its quest declined (a click on its Decline bubble), as the team passes.
            if (current != target && current.type.Has(RoomType.Quest) && session.rooms.quest.status == QuestStatus.Uninitialized)
            {
                Assert.True(UnityPlayer.RunUntil(() => current.view.quest.transform.Find("Choices/Decline").gameObject.activeInHierarchy, 600), "no quest choices");
                DialogTests.ClickChoice(current.view.quest, "Decline");
                Assert.True(UnityPlayer.RunUntil(() => !Global.Root.disableUI, 120), "the quest did not close");
            }
        }
        Assert.Same(target, current);
    }

    [Fact]
    public void FromTheStartThroughTheFirstLevelIntoTheSecond()
    {
        NewGame();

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

        // The pit: a unit selected and sent there (a right click on the pit) is sacrificed for food.
        var victim = session.team.units.Last();
        float food = session.food.amount;
        Click(layout.CellToWorldCoords(CellOf(victim)));
        Assert.Same(victim, session.player.selected);
        Click(layout.SacrificialPit.transform.position, MouseButton.Right);
        Assert.True(victim.toBeSacrificed);
        Assert.True(UnityPlayer.RunUntil(() => victim.disposed || victim.corpse, 600), "the unit sent to the pit was not sacrificed");
        Assert.Equal(food + session.food.foodPerSacrifice, session.food.amount);
        Assert.DoesNotContain(victim, session.team.units);
        Assert.True(UnityPlayer.RunUntil(Settled, 600));

        // The shrine: its room won, the shrine opens; a click takes its mutation.
        var shrineRoom = session.rooms.rooms.Values.Single(r => r.type.Has(RoomType.Shrine));
        WalkTo(shrineRoom);
        var shrine = shrineRoom.view.shrine;
        var mutation = shrineRoom.shrine.mutation;
        Assert.NotNull(mutation);
        Assert.True(UnityPlayer.RunUntil(() => shrine.CanNavigateTo(), 600), "the shrine did not open");
        Click(shrine.transform.position);
        Assert.True(shrineRoom.shrine.isClicked);
        Assert.Contains(mutation, session.team.mutations.simpleMutations);
        Assert.False(shrineRoom.type.Has(RoomType.Shrine));

        // Portals: two portal rooms visited; with the minimap held open (Tab), a click on the first
        // one's cell teleports the team back there.
        var portals = session.rooms.rooms.Values.Where(r => r.type.Has(RoomType.Portal)).ToList();
        var (portalA, portalB) = portals.SelectMany(a => portals.Where(b => b != a).Select(b => (a, b)))
            .OrderBy(p => Way(p.a).Count + Distance(p.a, p.b)).First();
        WalkTo(portalA);
        WalkTo(portalB);
        Assert.True(portalA.controller.CanBeTeleportedTo());
        int movesLeft = session.food.movesLeft;
        Keyboard.current.Press(Key.Tab);
        Assert.True(UnityPlayer.RunUntil(() => V_Minimap.isMaximized, 60), "the minimap did not open");
        var cell = MinimapCell(portalA);
        Assert.True(cell.GetComponent<Button>().interactable);
        Click(cell.transform.position);
        Assert.True(UnityPlayer.RunUntil(() => current == portalA && Settled(), 600), $"not teleported; stage {session.stage}, current {current.position}");
        Assert.False(V_Minimap.isMaximized);
        Keyboard.current.Release(Key.Tab);
        UnityPlayer.Frame();
        Assert.Equal(movesLeft, session.food.movesLeft);
        Assert.All(session.team.units, u => Assert.True(portalA.view.walkableBounds.Contains(new Vector3(u.view.tr.position.x, u.view.tr.position.y, portalA.view.walkableBounds.center.z))));

        // The boss: its room won, the level is won and the pipes open; a click on them takes the
        // team into the next level.
        var boss = session.rooms.rooms.Values.Single(r => r.type.Has(RoomType.Boss));
        WalkTo(boss);
        Assert.True(session.levels.levelWon);
        var pipes = boss.view.pipes;
        Assert.True(UnityPlayer.RunUntil(() => pipes.isOpen, 600), "the pipes did not open");
        var level1 = session.rooms;
        var survivors = session.team.units.ToList();
        Click(pipes.transform.position);
        Assert.True(UnityPlayer.RunUntil(() => session.stage == SessionStage.LevelChange, 60), $"no level change; stage {session.stage}");
        Assert.True(UnityPlayer.RunUntil(() => session.levels.currentLevel == 2 && session.stage == SessionStage.Dungeon, 60 * 30), $"not in level 2; stage {session.stage}");
        Assert.True(level1.disposed);
        Assert.Equal(Biom.Veganite, session.levels.biom);
        Assert.True(current.type.Has(RoomType.Start));
        Assert.Equal(survivors, session.team.units);
        Assert.All(survivors, u => Assert.True(current.unitLayout.controller.TryGetCellByUnit(u, out _)));
        Assert.NotNull(session.data.dialogs.current);
        AnswerDialogs();
    }

    // The last level's boss won (the Prologue is one level): the session is won, saved, and the
    // hill's start dialog opens, and again after a quit and Continue.
    [Fact]
    public void TheLastLevelsWinStartsTheHill()
    {
        NewGame(GameMode.Prologue);
        AnswerDialogs();
        Assert.True(session.levels.controller.IsLastLevel());
        var boss = session.rooms.rooms.Values.Single(r => r.type.Has(RoomType.Boss));
        WalkTo(boss);
        Assert.Equal(SessionResult.Win, session.result);
        Assert.Equal(KOTHStage.Starting, session.kothStage);
        Assert.Equal("Dialog.KingOfTheHill_Start.Title", session.data.dialogs.current?.title);
        Assert.True(UnityPlayer.RunUntil(() => Savegame.IsSavegameAvailable(), 120), "not saved");
        var restored = QuitAndContinue();
        Assert.Equal((SessionResult.Win, KOTHStage.Starting), (restored.result, restored.kothStage));
        Assert.Equal("Dialog.KingOfTheHill_Start.Title", restored.data.dialogs.current?.title);
    }

    // Arranging with the mouse: a right click on another unit's cell swaps the two, with shift
    // held it moves no one out of the way; a cell outside the team's cells takes no one; a lasso
    // drag selects the units it spans, and they move together, keeping their shape.
    [Fact]
    public void ArrangingTheTeamOnItsLayout()
    {
        NewGame();
        var units = session.team.units.ToList();
        var (a, b) = (units[0], units[1]);
        var (cellA, cellB) = (CellOf(a), CellOf(b));
        Click(layout.CellToWorldCoords(cellA));
        Click(layout.CellToWorldCoords(cellB), MouseButton.Right);
        Assert.Equal(cellB, CellOf(a));
        Assert.Equal(cellA, CellOf(b));
        Assert.True(UnityPlayer.RunUntil(Settled, 600), "the units did not swap places");

        Keyboard.current.Press(Key.RightShift);
        Click(layout.CellToWorldCoords(cellB), MouseButton.Right);
        Keyboard.current.Release(Key.RightShift);
        UnityPlayer.Frame();
        Assert.Equal(cellB, CellOf(a));
        Assert.Equal(cellA, CellOf(b));

        var outside = Enumerable.Range(0, layout.Width).Select(x => new Vector2Int(x, 0))
            .First(c => !current.unitLayout.controller.IsCellValid(c) && c != layout.SacrificialPit.position);
        Click(layout.CellToWorldCoords(outside), MouseButton.Right);
        Assert.Equal(cellB, CellOf(a));

        // The lasso: over the two upper units of the leftmost column, from the corner before the
        // first one's cell to the corner after the second's.
        var cells = units.ToDictionary(u => u, CellOf);
        int column = cells.Values.Min(c => c.x), top = cells.Values.Where(c => c.x == column).Min(c => c.y);
        var spanned = units.Where(u => cells[u].x == column).OrderBy(u => cells[u].y).Take(2).ToList();
        var from = layout.CellToWorldCoords(new Vector2Int(column, top)) + new Vector2(-11f, 11f);
        var to = layout.CellToWorldCoords(new Vector2Int(column, spanned.Max(u => cells[u].y))) + new Vector2(11f, -11f);
        var screen = MainCamera.Instance.camera;
        Mouse.current.MoveTo(screen.WorldToScreenPoint(from));
        UnityPlayer.Frame();
        Mouse.current.Press(MouseButton.Left);
        UnityPlayer.Frame();
        for (int i = 1; i <= 5; i++)
        {
            Mouse.current.MoveTo(screen.WorldToScreenPoint(Vector2.Lerp(from, to, i / 5f)));
            UnityPlayer.Frame();
        }
        Mouse.current.Release(MouseButton.Left);
        UnityPlayer.Frame();
        Assert.Equal(spanned.OrderBy(u => cells[u].y), layout.selectedUnits.OrderBy(u => cells[u].y));
        var target = Enumerable.Range(0, layout.Width).Select(x => new Vector2Int(x, top))
            .First(c => c.x != column && spanned.All(u => current.unitLayout.controller.IsCellEmpty(cells[u].x + c.x - column, cells[u].y, 1)));
        var offset = target - new Vector2Int(column, top);
        Click(layout.CellToWorldCoords(target), MouseButton.Right);
        Assert.All(spanned, u => Assert.Equal(cells[u] + offset, CellOf(u)));
        Assert.True(UnityPlayer.RunUntil(Settled, 600), "the selected units did not move");
    }

    // Arranging from the keyboard, in a room the team has just walked into: an arrow picks the next
    // unit that way, W/A/S/D move the layout's cursor, and Enter sends the picked unit there.
    [Fact]
    public void ArrangingFromTheKeyboardInTheNextRoom()
    {
        NewGame();
        var room = Enter(current.doors.Keys.First(), fight: false);
        var first = session.player.selected;
        Tap(Key.DownArrow);
        var picked = session.player.selected;
        var cell = CellOf(picked);
        Assert.True(picked != first && cell.y > CellOf(first).y, "the arrow picked no unit below");
        Tap(Key.D);
        Tap(Key.D);
        Assert.Equal(cell + new Vector2Int(2, 0), layout.selectedPosition);
        Tap(Key.Enter);
        Assert.Equal(cell + new Vector2Int(2, 0), CellOf(picked));
        Assert.True(UnityPlayer.RunUntil(Settled, 600), "the unit did not walk to its cell");
        Assert.Same(room, current);
    }

    // A door lets the team through only from a won room and with moves left: before the room's
    // fight the door behind is shut, and with the moves used up a click on a door only warns of
    // hunger; fed, the team walks on (through the door's key this time).
    [Fact]
    public void DoorsLetTheTeamThroughFromAWonRoomWithMovesLeft()
    {
        NewGame();
        var start = current;
        var dir = start.doors.Keys.First(d => start.controller.GetNeighbor(d).fightResult == 0);
        session.food.movesLeft = 1;
        var room = Enter(dir, fight: false);
        Assert.Equal(0, session.food.movesLeft);
        Assert.False(session.food.canMove);

        var back = dir.Reverse();
        Assert.Equal(DoorState.Closed, room.doors[back].state);
        Click(room.doors[back].view.transform.position);
        UnityPlayer.RunFrames(60);
        Assert.Same(room, current);
        Assert.Equal(SessionStage.Dungeon, session.stage);

        Fight();
        Assert.True(UnityPlayer.RunUntil(Settled, 60 * 30), "not back in formation");
        Assert.Equal(DoorState.Open, room.doors[back].state);
        bool warned = false;
        var warning = Global.Root.triggers.Get(M_RootTriggers._foodWarning).Subscribe(_ => warned = true);
        Click(room.doors[back].view.transform.position);
        UnityPlayer.RunFrames(60);
        warning.Unsubscribe();
        Assert.True(warned);
        Assert.Same(room, current);

        UnityEngine.Object.FindObjectOfType<UIInput>().Feed();
        Assert.Equal(session.food.maxMoves, session.food.movesLeft);
        Enter(back, byKey: true);
        Assert.Same(start, current);
    }

    // Held open, the minimap offers (makes clickable) only the visited portal rooms, and only
    // while the team stands in a won portal room.
    [Fact]
    public void TheMinimapOffersVisitedPortalRoomsFromAWonPortalRoom()
    {
        NewGame();
        var portals = session.rooms.rooms.Values.Where(r => r.type.Has(RoomType.Portal) && !r.type.Has(RoomType.Start)).ToList();
        var (portalA, portalB) = portals.SelectMany(a => portals.Where(b => b != a).Select(b => (a, b)))
            .OrderBy(p => Way(p.a).Count + Distance(p.a, p.b)).First();
        WalkTo(portalA);
        var way = Way(portalB);
        foreach (var dir in way.Take(way.Count - 1))
            Enter(dir);
        Enter(way.Last(), fight: false);
        Assert.Same(portalB, current);
        var explored = session.rooms.rooms.Values.First(r => r.state == RoomState.Explored && !r.type.Has(RoomType.Portal));

        bool Offered(M_Room room)
        {
            Keyboard.current.Press(Key.Tab);
            Assert.True(UnityPlayer.RunUntil(() => V_Minimap.isMaximized, 60), "the minimap did not open");
            bool offered = MinimapCell(room).GetComponent<Button>().interactable;
            Keyboard.current.Release(Key.Tab);
            Assert.True(UnityPlayer.RunUntil(() => !V_Minimap.isMaximized, 60), "the minimap did not close");
            return offered;
        }

        Assert.False(Offered(portalA));
        Fight();
        Assert.True(UnityPlayer.RunUntil(Settled, 60 * 30), "not back in formation");
        Assert.True(Offered(portalA));
        Assert.False(Offered(explored));
        Assert.False(Offered(portalB));
        Assert.DoesNotContain(portals, p => p.state == RoomState.Unexplored && p.controller.CanBeTeleportedTo());
    }
}
