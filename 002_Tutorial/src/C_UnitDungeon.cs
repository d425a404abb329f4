/*
 * Moves one unit across the dungeon toward a target point using ground pathfinding, and handles a
 * Novice waiting for, receiving and upgrading with an item. Two static sets are shared by every
 * instance: units currently moving and units in the middle of a change. Other code queries them
 * through HasMovingUnits and HasChangingUnits. A move starts with SetTarget, then Search requests
 * a path with this object as requester, PathFound marks hasNewPath, Move hands the path to the
 * view, and ReachedTarget or PathFailed clears the state. AssignItem starts a change that
 * FinishChangeUnit ends.
 */
using System.Collections.Generic;
using UnityEngine;

public class C_UnitDungeon : IGroundPathRequester {
    protected M_Session session;
    protected M_Unit model;
    protected V_Unit view;
    private bool shouldAwait;

    /// <summary>
    /// These sets are static, so they outlive any single controller and must be emptied with Reset
    /// or ClearMovingUnits when a session ends.
    /// </summary>
    private static HashSet<M_Unit> movingUnits = new HashSet<M_Unit>();
    private static HashSet<M_Unit> changingUnits = new HashSet<M_Unit>();

    public static bool IsUnitMoving(M_Unit unit) {
        return movingUnits.Contains(unit);
    }

    public static void Reset() {
        movingUnits.Clear();
        changingUnits.Clear();
    }



    public bool IsHighlighted {
        get { return view.IsSelected; }
    }

    public C_UnitDungeon(M_Unit _unit, V_Unit _view) {
        model = _unit;
        view = _view;
        session = Global.Root.session;
        model.dungeonController = this;
    }

    public void ReachedTarget() {
        model.target = null;
        model.path = null;
        model.hasNewPath = false;
        model.searching = false;
        movingUnits.Remove(model);

        // A unit moving to be sacrificed is handed to the player service and dies when it arrives.
        // Otherwise it stops and, if AwaitItem was requested earlier, starts waiting.
        if (model.toBeSacrificed) {
            Services.Player.Sacrifice(model);
            view.Die();
        } else {
            view.Stop();
            if (shouldAwait) AwaitItem();
        }
    }

    public void SetTarget(Vector3 _target, bool _sacrifice = false) {
        if (model.target == _target) return;
        model.target = _target;
        // Setting the next search time to negative infinity makes a new path search due at once. A
        // call with the same target returns early and keeps the current search.
        model.nextSearchTime = float.NegativeInfinity;
        model.searching = false;
        movingUnits.Add(model);
        model.toBeSacrificed = _sacrifice;
    }

    public void PathFound(Pathfinding.Path path, M_Unit a) {
        model.searching = false;
        model.hasNewPath = true;
        model.path = (Pathfinding.ABPath)path;
    }

    public void PathFailed() {
        model.target = null;
        model.path = null;
        model.hasNewPath = false;
        model.searching = false;
        movingUnits.Remove(model);
        view.Stop();
    }

    public void Move() {
        model.hasNewPath = false;
        // The second argument is true during a fight or when the unit is more than 12 units from
        // its target.
        view.Move(model.path, session.stage == SessionStage.Fight || Vector3.Distance(view.tr.position, model.target.Value) > 12f);
    }

    public void Search() {
        CS_Paths.RequestGroundPath(model, model.target.Value, this, 3f);
        // Searches repeat after a random 0.4–0.6 delay, so units that asked at the same moment do
        // not all search again together.
        model.nextSearchTime = C_Session.time + Global.rnd.Next(0.4f, 0.6f);
        model.searching = true;
    }

    public void AwaitItem() {
        // Only a Novice with no item that is not about to be sacrificed can wait for an item.
        if (model.item != null || model.toBeSacrificed || model.classValue != Class.Novice) return;
        shouldAwait = true;
        model.isAwaiting = true;
    }

    public void StopAwaitItem() {
        shouldAwait = false;
        model.isAwaiting = false;
    }

    public void AssignItem(M_Item item) {
        shouldAwait = false;
        // The unit stays in changingUnits until FinishChangeUnit, so HasChangingUnits reports true
        // for the whole upgrade.
        changingUnits.Add(model);
        model.item = item;
        model.isUpgrading = true;
        model.Commit(M_Unit._item);
        view.StartUpgrade();
    }

    public void ReceiveItem() {
        Services.Player.UpgradeUnit(model).Forget();
    }

    public void FinishChangeUnit() {
        view.FinishUpgrade();
        changingUnits.Remove(model);
    }

    public void Highlight() {
        view.Select();
    }

    public void ResetHighlight() {
        view.Deselect();
    }

    public static bool HasMovingUnits() {
        return movingUnits.Count > 0;
    }

    public static bool HasChangingUnits() {
        return changingUnits.Count > 0;
    }

    public static void ClearMovingUnits() {
        movingUnits.Clear();
    }
}
