/*
 * Exit pipes that carry the team from a cleared room to the next level. Open waits until no team
 * unit stands near the pipes, enables their collider, clears corpses and refreshes the pathfinding
 * graph, then triggers the open animation; the animator's state behaviour then sets isOpen. Move
 * waits for isOpen and switches the session to LevelChange. It then sends each non-temporary unit
 * to a random marker and hides the units one by one as they arrive, then changes level and unhides
 * the team. Clicks, interaction and navigation all lead to Move, except a click on the last level,
 * which starts the KingOfTheHill fight instead.
 */
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using UnityEngine;

public class V_Pipes : Clickable, IInteractable, IInteractor, INavigable
{
    /// <summary>
    /// Minimum seconds between two units entering the same marker.
    /// </summary>
    private const float interval = 0.25f;

    /// <summary>
    /// A unit must be within this distance of a marker to be taken in.
    /// </summary>
    private const float suckInDistance = 5f;

    /// <summary>
    /// One transfer effect per marker index, used by ReachedPipe.
    /// </summary>
    private static readonly string[] transferClips = {
        "Effects/Clips/pipes-transfer-1",
        "Effects/Clips/pipes-transfer-2",
        "Effects/Clips/pipes-transfer-3"
    };

    public GameObject hover;

    private Animator anim;

    private BoxCollider2D col;

    private M_Session session;

    [SerializeField]
    private Transform[] markers;

    /// <summary>
    /// One cooldown per marker, starting full so the first unit at each marker enters at once; the
    /// three slots match the three clips.
    /// </summary>
    private float[] cooldowns = { interval, interval, interval };

    private M_Room room;

    [System.NonSerialized]
    public bool isOpen;

    private bool isMoving;

    private void Awake()
    {
        anim = GetComponent<Animator>();
        col = GetComponent<BoxCollider2D>();
    }

    public void Init(M_Room _room)
    {
        session = Global.Root.session;
        room = _room;
        // When fightResult is 1, the opened clip is played at its end (normalized time 1), so the
        // pipes appear already open.
        if (room.fightResult == 1)
        {
            anim.Play("pipes-opened", 0, 1);
            col.enabled = true;
        }
    }

    private void OnEnable()
    {
        if (room == null)
            return;
        // Reapplies the opened pose whenever the object is re-enabled after Init.
        if (room.fightResult == 1)
        {
            anim.Play("pipes-opened", 0, 1);
        }
    }

    private void OnDisable()
    {
        // isOpen is set again only when the animator re-enters the open state.
        isOpen = false;
    }

    public async UniTaskVoid Open()
    {
        var current = session.rooms.current;
        col.enabled = true;
        var units = session.team.units;
        var bounds = col.bounds;
        // Expand grows the size by 16 on each axis, which puts 8 units of margin on every side.
        bounds.Expand(16);
        bool wait;
        // Polls once per frame until no team unit is inside the expanded bounds, and aborts if the
        // room is disposed meanwhile.
        do {
            wait = false;
            for (int i = units.Count - 1; i >= 0; i--)
            {
                if (bounds.Contains(units[i].view.tr.position))
                {   
                    wait = true;
                    break;
                }
            }
            if (wait)
                await UniTask.Yield(PlayerLoopTiming.Update);

            if (current.disposed)
                return;
        } while (wait);

        await UniTask.Yield(PlayerLoopTiming.Update);

        if (current.disposed)
            return;

        // Corpse removal starts now but is awaited only after the graph update. If the room is no
        // longer current, it runs without being awaited and no animation plays.
        var task = RemoveCorpses();
        if (current == session.rooms.current)
        {
            // The graph is rescanned over the collider area so pathfinding sees the now-enabled
            // collider. One frame later, each unit is teleported to its own position so its
            // pathfinder re-snaps to the updated graph.
            CS_Paths.astar.UpdateGraphs(col.bounds);
            await UniTask.Yield(PlayerLoopTiming.Update);

            if (current.disposed)
                return;

            var team = session.team.units;
            for (int i = team.Count - 1; i >= 0; i--)
                team[i].view.pathfinder.Teleport(team[i].view.tr.position, false, true);

            await task;

            if (current.disposed)
                return;

            // isOpen becomes true only when the animator enters the state whose behaviour sets it.
            anim.SetTrigger("open");
            Services.SoundFX.PlayOneShot("pipes_appear");
        }
    }

    public async UniTaskVoid Move()
    {
        // Avoid doing this if we're already moving, for example if we clicked or navigated here too many times.
        if (isMoving)
            return;

        isMoving = true;

        // Wait for pipes to open if they haven't already.
        while (!isOpen)
            await UniTask.Yield(PlayerLoopTiming.Update);

        if (session.disposed)
            return;

        var queue = session.rooms.queue;
        // During the Move stage, if the room at the end of the queue is not this one, the move is
        // dropped and isMoving is cleared so it can be tried again.
        if (session.stage == SessionStage.Move && queue.Count > 0 && queue[queue.Count - 1] != room)
        {
            isMoving = false;
            return;
        }

        session.Set(M_Session._stage, SessionStage.LevelChange);
        room.controller.CloseAll();

        var markerPositions = new Vector3[markers.Length];
        for (int i = 0; i < markers.Length; i++)
        {
            markerPositions[i] = markers[i].transform.position;
        }

        // A pooled copy of the team is made. Temporary units are dropped, and every other unit
        // heads for a marker picked uniformly from 0 to markers.Length - 1.
        var units = ListPool<M_Unit>.Claim(session.team.units);
        for (int i = units.Count - 1; i >= 0; i--)
        {
            if (units[i].traits.Has(Traits.Temporary))
            {
                units.RemoveAt(i);
            }
            else
            {
                var num = Global.rnd.Next(markerPositions.Length);
                units[i].dungeonController.SetTarget(markerPositions[num], false);
            }
        }

        // Await until all units have reached their target.
        while (units.Count > 0)
        {
            await UniTask.Yield(PlayerLoopTiming.Update);

            if (session.disposed)
                return;

            for (int i = 0; i < markerPositions.Length; i++)
            {
                // Each marker's cooldown builds up by frame time, capped at interval. With 0.1 s
                // frames, a marker that just took a unit skips two frames and can take the next on
                // the third.
                cooldowns[i] = Mathf.Min(cooldowns[i] + Time.deltaTime, interval);

                if (cooldowns[i] < interval)
                    continue;

                var _pos = markerPositions[i];
                var minDist = float.PositiveInfinity;
                M_Unit closestUnit = null;
                for (int j = units.Count - 1; j >= 0; j--)
                {
                    var select = default(M_Unit);
                    try {
                        select = units[j];
                    } catch {
                    }

                    // A null entry is dropped from the list rather than measured.
                    if (select == null)
                    {
                        units.RemoveAt(j);
                        continue;
                    }

                    var dist = DistanceUtils.Distance(_pos, select);
                    if (dist < minDist)
                    {
                        minDist = dist;
                        closestUnit = select;
                    }
                }

                // With no unit left, minDist stays infinite and nothing is taken. Because the
                // cooldown was capped at interval, subtracting interval resets it to 0.
                if (minDist <= suckInDistance)
                {
                    closestUnit.dungeonController.ReachedTarget();
                    ReachedPipe(closestUnit, i);
                    units.Remove(closestUnit);
                    cooldowns[i] = cooldowns[i] - interval;
                }
            }
        }
        ListPool<M_Unit>.Release(units);

        // Wait for units to play their animations.
        await UniTask.Delay(500, false, PlayerLoopTiming.Update, default);

        if (session.disposed)
            return;

        // The loading flag is raised and cleared at once, so its subscribers see a pulse before
        // the level change.
        Global.Root.Set(M_Root._isLoading, true);
        Global.Root.Set(M_Root._isLoading, false);

        // Go to new level.
        await session.levels.controller.ChangeLevel();

        if (session.disposed)
            return;

        // Unhide units.
        var team = session.team.units;
        for (int i = team.Count - 1; i >= 0; i--)
        {
            // Clears the Hidden trait from every team unit, including those that ReachedPipe hid.
            team[i].Set(M_Unit._traits, team[i].traits & ~Traits.Hidden);
        }
    }

    public void ReachedPipe(M_Unit unit, int num)
    {
        // The unit is hidden, and the transfer effect for marker num plays on the pipes.
        unit.Set(M_Unit._traits, unit.traits | Traits.Hidden);
        Services.SimpleEffectPool.Create(transferClips[num], transform, false, "World", 0);
        Services.SoundFX.PlayOneShot("pipes");
    }

    public async UniTask RemoveCorpses()
    {
        var bounds = col.bounds;
        bounds.Expand(16);

        var corpses = session.rooms.current.corpses;
        // Each corpse in the current room is removed from the list and disposed, but only corpses
        // inside the expanded bounds have their GameObject destroyed.
        for (int i = corpses.Count - 1; i >= 0; i--)
        {
            var corpse = corpses[i];
            if (bounds.Contains(corpse.pos))
                Destroy(corpse.view.gameObject);

            corpses.RemoveAt(i);
            corpse.Dispose();
        }

        await UniTask.Yield(PlayerLoopTiming.Update);
    }

    #region Clickable

    public override Cursor OverCursor => Cursor.DoorDownOpen;

    public override bool OnOver(InputState state)
    {
        return true;
    }

    public override bool OnLeftDown(InputState state)
    {
        return true;
    }

    public override bool OnLeftClick(InputState state)
    {
        // On the last level, a click switches the navigator to koth and starts the first fight
        // instead of moving.
        if (session.levels.controller.IsLastLevel())
        {
            Services.Navigator.Command("koth");
            Services.KingOfTheHill.FirstFight().Forget();
        }
        else
        {
            Move().Forget();
        }
        return true;
    }
    #endregion

    #region IInteractable

    public void Press(IInteractable interactable)
    {

    }

    public void Release(IInteractable interactable)
    {

    }

    public void Interact(IInteractable interactable)
    {
        // Starts the move and sends the navigator a back command for Shop.
        Move().Forget();
        Services.Navigator.Command("back", "Shop");
    }
    #endregion

    #region INavigable

    public bool CanNavigateTo()
    {
        // The pipes can be navigated to only while open and not already moving.
        return isOpen && !isMoving;
    }

    public void NavigateTo()
    {
        hover.SetActive(true);
    }

    public void NavigateFrom()
    {
        hover.SetActive(false);
    }
    #endregion
}
