/*
 * Builds room views from room models, placing each new room beside the current one in a given
 * direction, and resizes and rescans the pathfinding grids to cover either a run of rooms or only
 * the current room. Init must run before creating rooms or updating grids, because both read the
 * session and model it stores. SetAstarBetween and SetAstarFinal share prevQueue and astarRoom to
 * skip repeat scans, and each clears the other's cache so switching between them always rescans.
 * MoveCamera either pans the camera or hands control to the room's quest launch.
 */
using System;
using System.Collections.Generic;
using Pathfinding;
using System.Linq;
using UnityEngine;
using UnityEngine.U2D;
using Random = UnityEngine.Random;

using Cysharp.Threading.Tasks;
using MEC;
using Newtonsoft.Json;
using ParadoxNotion;

public class V_Rooms : MonoBehaviour, IRootLoaded {
    /// <summary>
    /// Cell size, in world units, of every pathfinding graph; grid cell counts are room bounds
    /// divided by this.
    /// </summary>
    public const int gridSize = 6;

    [SerializeField]
    private BiomV_RoomDictionary roomPrefabs;
    [SerializeField]
    private bool useFixedRoomPrefab;
    [SerializeField]
    private V_Room prefab;
    [SerializeField]
    private QuestV_RoomDictionary questRoomPrefabs;

    public GameObject corpsePrefab;

    private M_Rooms model;
    private M_Session session;
    private MainCamera mainCamera;

    private CoroutineHandle moveCoroutine;

    private int counter;
    private List<M_Room> prevQueue;
    private V_Room astarRoom;

    void Start() {
        mainCamera = MainCamera.Instance;
        useFixedRoomPrefab = false;
    }

    public void OnRootLoaded(M_Root root) {
        CS_Paths.Init();
    }

    public void Init(M_Session _session) {
        session = _session;
        model = session.rooms;
    }

    /// <summary>
    /// The fixed prefab overrides everything; otherwise non-quest rooms pick by the session's
    /// current biome and quest rooms by their quest type.
    /// </summary>
    private V_Room GetPrefab(M_Room room) {
        if (useFixedRoomPrefab) {
            return prefab;
        }
        if (!room.type.Has(RoomType.Quest)) {
            return roomPrefabs[session.levels.biom];
        }
        return questRoomPrefabs[room.questType];
    }

    public V_Room CreateRoom(M_Room room, Vector2 pos) {
        var recipe = GetPrefab(room);

        // With a fixed prefab, the session's biome is overwritten with that prefab's biome.
        if (useFixedRoomPrefab) {
            session.levels.Set(M_Levels._biom, recipe.biom);
        }

        var inst = Instantiate(recipe, pos, Quaternion.identity);
        // The incrementing counter gives each instance a distinct name.
        inst.name = inst.name + (++counter);
        inst.Init(room);
        room.pos = pos;

        return inst;
    }

    public V_Room CreateRoom(M_Room current, M_Room next, Direction dir) {
        var recipe = GetPrefab(next);

        if (useFixedRoomPrefab) {
            session.levels.Set(M_Levels._biom, recipe.biom);
        }

        // Spawned at a far position first, because its own width and height are needed to compute
        // where it goes; it is moved below.
        var inst = Instantiate(recipe, Vector3.one * 1000000, Quaternion.identity);

        inst.name = inst.name + (++counter);

        var view = current.view;
        var pos = (Vector2)view.transform.position;
        // Centers end up half of both sizes apart on the chosen axis, e.g. widths 20 and 30 going
        // Right shift the new room by 25 units.
        switch (dir) {
            case Direction.Left:
                pos += Vector2.left * (view.width + inst.width) / 2;
                break;
            case Direction.Right:
                pos += Vector2.right * (view.width + inst.width) / 2;
                break;
            case Direction.Up:
                pos += Vector2.up * (view.height + inst.height) / 2;
                break;
            case Direction.Down:
                pos += Vector2.down * (view.height + inst.height) / 2;
                break;
        }

        inst.transform.position = pos;

        inst.Init(next);

        next.pos = pos;

        return inst;
    }

    /// <summary>
    /// Compares by reference, element by element, against the last scanned queue; no previous queue
    /// counts as different.
    /// </summary>
    bool QueuesAreEqual(CList<M_Room> queue) {
        if (prevQueue == null) return false;
        if (queue.Count != prevQueue.Count) return false;
        for (int i = 0; i < prevQueue.Count; i++) {
            if (prevQueue[i] != queue[i]) return false;
        }

        return true;
    }

    /// <summary>
    /// Needs at least one room in the queue; grows from the first room's walkable bounds to cover
    /// every room.
    /// </summary>
    public Bounds Encapsulate(CList<M_Room> queue) {
        var first = queue[0].view.walkableBounds;
        var bounds = new Bounds(first.center, first.size);
        for (int i = 1; i < queue.Count; i++) {
            bounds.Encapsulate(queue[i].view.walkableBounds);
        }

        return bounds;
    }

    public async UniTask SetAstarBetween(CList<M_Room> queue) {
        // Waits one FixedUpdate and one more frame, so the model may be disposed by the time it
        // continues.
        await UniTask.Yield(PlayerLoopTiming.FixedUpdate);
        await UniTask.Yield();
        if (model.disposed) return;

        // Clearing this makes the next SetAstarFinal rescan even for the same room.
        astarRoom = null;

        if (QueuesAreEqual(queue)) return;

        if (prevQueue != null) ListPool<M_Room>.Release(prevQueue);
        prevQueue = ListPool<M_Room>.Claim(queue);

        var bounds = Encapsulate(queue);

        // Two extra cells beyond the rounded-up fit, e.g. 40 units wide gives ceil(6.67) + 2 = 9
        // cells, 54 units.
        var w = Mathf.CeilToInt(bounds.size.x / gridSize) + 2;
        var h = Mathf.CeilToInt(bounds.size.y / gridSize) + 2;

        foreach (var graph in CS_Paths.graphs) {
            graph.SetDimensions(w, h, gridSize);
            graph.center = bounds.center;
        }

        UnitMovement.constrainInsideGraphGlobal = false;
        CS_Paths.astar.Scan();
        await UniTask.Yield();
        UnitMovement.constrainInsideGraphGlobal = true;

        CS_Paths.ResetNodeSets();
    }

    public async UniTask SetAstarFinal() {
        await UniTask.Yield();
        if (model.disposed) return;

        var room = model.current.view;
        if (room == astarRoom) return;
        astarRoom = room;

        if (prevQueue != null) ListPool<M_Room>.Release(prevQueue);
        prevQueue = null;

        Bounds bounds = room.walkableBounds;
        var center = bounds.center;
        // Adding 2 before rounding up yields the same count as the queue case.
        var w = Mathf.CeilToInt(bounds.size.x / gridSize + 2);
        var h = Mathf.CeilToInt(bounds.size.y / gridSize + 2);

        foreach (var graph in CS_Paths.graphs) {
            graph.SetDimensions(w, h, gridSize);
            graph.center = center;
        }

        CS_Paths.astar.Scan();

        CS_Paths.ResetNodeSets();
    }

    /// <summary>
    /// Non-quest rooms pan the camera and wait 1010 ms; quest rooms, when instant, wait 250 ms and
    /// snap the camera, then await the quest launch.
    /// </summary>
    public async UniTask MoveCamera(M_Room room, bool instant = false) {
        if (!room.type.Has(RoomType.Quest)) {
            mainCamera.MoveToRoom(room.view, 1, instant);
            await UniTask.Delay(1010);

            return;
        }

        if (instant) {
            await UniTask.Delay(250);
            mainCamera.MoveToRoom(room.view, 1, true);
        }
        await room.view.quest.Launch(instant, instant);
    }
}
