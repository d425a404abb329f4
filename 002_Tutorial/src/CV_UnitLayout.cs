/*
 * Turns mouse, hover, directional-navigation and interact input on a unit layout into unit
 * selection, lasso drag-selection, moving units to cells and buying dragged shop humans. Each
 * explicit interface method casts the sender to TModel and forwards it to a protected overload.
 * The navigation paths (NavigateTo, MultiSelect, MoveCursor, Interact) reuse those overloads by
 * writing a cell's world position into the shared MouseInput.state and calling the mouse handlers.
 * Drag and cursor state lives on the model, where -Vector2Int.one means "no position".
 */
using Cysharp.Threading.Tasks;
using MEC;
using UnityEngine;

/// <summary>
/// Closes the generic controller over V_UnitLayout.
/// </summary>
public class CV_UnitLayout : CV_UnitLayout<V_UnitLayout> {
    protected CV_UnitLayout() {
    }
}

public class CV_UnitLayout<TModel> : BaseController,
        IClickHandler,
        ILeftClickHandler,
        IRightClickHandler,
        IHoverHandler,
        IAltNavigator,
        IInteractor where TModel : V_UnitLayout {

    protected CV_UnitLayout() {
    }

    bool IClickHandler.OverridesUI { get => false; }

    bool ILeftClickHandler.OnLeftDown(IClickable clickable, InputState state) {
        return OnLeftDown((TModel) clickable, state);
    }

    /// <summary>
    /// Records where the press started, which is the reference point for the drag threshold.
    /// Returning true accepts the press.
    /// </summary>
    protected bool OnLeftDown(TModel model, InputState state) {
        model.dragStartPoint = state.point;

        return true;
    }

    bool ILeftClickHandler.OnLeftClick(IClickable clickable, InputState state) {
        return OnLeftClick((TModel) clickable, state);
    }

    /// <summary>
    /// A click that ends a drag is ignored. Outside the disposition stage it selects the unit
    /// nearest the point; during that stage it selects the unit at the cell.
    /// </summary>
    protected bool OnLeftClick(TModel model, InputState state) {
        if (model.dragging)
            return false;

        if (!model.IsDispositionStage) {
            return model.SelectUnitNearPoint(state.point);
        }

        model.SelectUnitAtCell(model.WorldCoordsToCell(state.point));

        return true;
    }

    void ILeftClickHandler.OnLeftDrag(IClickable clickable, InputState state) {
        OnLeftDrag((TModel) clickable, state);
    }

    protected void OnLeftDrag(TModel model, InputState state) {
        model.dragPoint = state.point;

        // The squared distance must exceed 100, that is, the pointer must move more than 10 units.
        // A move of (6, 8) is exactly 100 and does not start a drag. Once set, dragging stays true
        // until OnLeftDragEnd.
        if (Vector2.SqrMagnitude(model.dragPoint - model.dragStartPoint) > 100) {
            model.dragging = true;

            model.ActivateLasso(state.device == Device.Mouse);
            model.ResetCells();
        }

        if (model.dragging) {
            // The box is built from both corners whatever the drag direction. A start of (0,0) and
            // a point of (4,-2) give center (2,-1) and size (4,2). The selection is cleared and
            // rebuilt on each event, so shrinking the box deselects units.
            Vector2 center = (model.dragPoint + model.dragStartPoint) / 2;
            Vector2 size = new(Mathf.Abs(model.dragPoint.x - model.dragStartPoint.x), Mathf.Abs(model.dragPoint.y - model.dragStartPoint.y)); // Size is calculated from Abs value of difference between start point and end point
            Bounds boundingBox = new(center, new Vector3(size.x, size.y, 1));

            model.MoveLasso(center, size);
            model.ClearSelection();
            model.SelectBoundedUnits(boundingBox);
            model.HighlightSelectedUnits();
        }
    }

    void ILeftClickHandler.OnLeftDragEnd(IClickable clickable, bool success) {
        OnLeftDragEnd((TModel) clickable, success);
    }

    /// <summary>
    /// Always finishes by selecting a main unit, whether or not the drag succeeded.
    /// </summary>
    protected void OnLeftDragEnd(TModel model, bool success) {
        model.dragging = false;
        model.ActivateLasso(false);
        model.SelectMainUnit();
    }

    bool ILeftClickHandler.OnLeftDrop(IClickable sender, InputState state) {
        return OnLeftDrop((TModel) sender, state);
    }

    /// <summary>
    /// Acts only in the dungeon stage, and only when a V_ShopHuman is being dragged. The purchase
    /// targets the cell under the drop point, and the shop human learns whether a unit resulted.
    /// The drop counts as handled even without a shop controller.
    /// </summary>
    protected bool OnLeftDrop(TModel model, InputState state) {
        if (Global.Root.session.stage != SessionStage.Dungeon)
            return false;

        V_ShopHuman shopHumanView = state.captured as V_ShopHuman;

        if (shopHumanView == null)
            return false;

        C_ItemShop shopController = Global.Root.session.rooms.current.shop.controller as C_ItemShop;

        if (shopController != null) {
            shopController.BuyHuman(model.WorldCoordsToCell(state.point)).ContinueWith((unit) =>
                shopHumanView.OnLeftDragEnd(unit != null)).Forget();
        } else {
            shopHumanView.OnLeftDragEnd(false);
        }

        return true;
    }

    bool IRightClickHandler.OnRightDown(IClickable clickable, InputState state) {
        return OnRightDown((TModel) clickable, state);
    }

    /// <summary>
    /// A right press is accepted only when units can be repositioned.
    /// </summary>
    protected bool OnRightDown(TModel model, InputState state) {
        return model.IsDispositionStage && model.IsPositionChangeAllowed;
    }

    bool IRightClickHandler.OnRightClick(IClickable clickable, InputState state) {
        return OnRightClick((TModel) clickable, state);
    }

    /// <summary>
    /// Dead units are dropped from the selection first. An empty selection still consumes the
    /// click. Holding shift passes false as the second argument.
    /// </summary>
    protected bool OnRightClick(TModel model, InputState state) {
        if (!model.IsDispositionStage)
            return false;

        model.RemoveDeadUnitsFromSelection();

        if (model.selectedUnits.Count == 0)
            return true;

        Vector2Int point = model.WorldCoordsToCell(state.point);

        model.MoveUnitsToCell(point, !state.shift);

        return true;
    }

    bool IHoverHandler.OnOver(IClickable clickable, InputState state) {
        return OnOver((TModel) clickable, state);
    }

    /// <summary>
    /// Highlights are cleared before the session checks, so stale highlights disappear even when
    /// the method bails out.
    /// </summary>
    protected bool OnOver(TModel model, InputState state) {
        if (!model.IsDispositionStage || !model.IsPositionChangeAllowed)
            return false;

        model.ResetCells();

        if (Global.Root.session.disposed || (Global.Root.session.player?.disposed ?? true))
            return false;

        model.RemoveDeadUnitsFromSelection();

        if (model.selectedUnits.Count == 0)
            return false;

        Vector2Int point = model.WorldCoordsToCell(state.point);

        return model.HighlightProspectivePositions(point);
    }

    bool IHoverHandler.OnOverLeft(IClickable sender, InputState state) {
        return OnOverLeft((TModel) sender, state);
    }

    /// <summary>
    /// While a shop human is dragged, only the single cell under the pointer is highlighted.
    /// </summary>
    protected bool OnOverLeft(TModel model, InputState state) {
        if (Global.Root.session.stage != SessionStage.Dungeon)
            return false;

        if (!(state.captured is V_ShopHuman))
            return false;

        model.ResetCells();

        Vector2Int point = model.WorldCoordsToCell(state.point);

        return model.HighlightPosition(point);
    }

    bool IHoverHandler.OnOverMiddle(IClickable sender, InputState state) {
        return false;
    }

    bool IHoverHandler.OnOverRight(IClickable clickable, InputState state) {
        return OnOverRight((TModel) clickable, state);
    }

    /// <summary>
    /// Right-hover acts only when the captured object is this layout itself, then behaves like a
    /// normal hover.
    /// </summary>
    protected bool OnOverRight(TModel model, InputState state) {
        return ReferenceEquals(state.captured, model) && OnOver(model, state);
    }

    void IHoverHandler.OnEnter(IClickable sender, InputState state) {
    }

    void IHoverHandler.OnExit(IClickable clickable, InputState state) {
        OnExit((TModel) clickable, state);
    }

    /// <summary>
    /// Resetting selectedPosition to the sentinel makes the next cursor move restart from
    /// topLeftCell.
    /// </summary>
    protected void OnExit(TModel model, InputState state) {
        model.ResetCells();
        model.selectedPosition = -Vector2Int.one;
    }

    bool IAltNavigator.NavigateTo(IAltNavigable navigable, Direction dir) {
        return NavigateTo((TModel) navigable, dir);
    }

    /// <summary>
    /// Outside the dungeon stage the input is consumed without effect. An invalid, dead or enemy
    /// selection falls back to the team's first unit.
    /// </summary>
    protected bool NavigateTo(TModel model, Direction dir) {
        M_Session sess = Global.Root.session;

        if (sess.stage != SessionStage.Dungeon)
            return true;

        if (model.multiSelectMode) {
            MultiSelect(model, dir);
            return true;
        }

        M_Unit previous = sess.player.selected;

        if (previous == null || previous.disposed || previous.dead || previous.teamIdentity == Team.Enemy) {
            previous = sess.team.units[0];
            Services.Player.Select(previous);
            return true;
        }

        Vector2Int dirV = DirectionToVector(dir);
        Vector2Int head = DirectionToPerpendicularVector(dir);

        if (model.FindNextUnitInDirection(previous, dirV, head, out Vector2Int next)) {
            SelectUnit(model, next);
        }

        return true;
    }

    /// <summary>
    /// Simulates a click at the cell's world position. While in "Give Item", the selected unit
    /// stops awaiting the item around the click and resumes afterwards.
    /// </summary>
    private void SelectUnit(TModel model, Vector2Int cell) {
        Vector2 worldPosition = model.CellToWorldCoords(cell);

        MouseInput.state.point = worldPosition;

        if (Services.Navigator.currentState == "Give Item") {
            Global.Root.session.player.selected.dungeonController.StopAwaitItem();
        }

        OnLeftClick(model, MouseInput.state);

        if (Services.Navigator.currentState == "Give Item") {
            Global.Root.session.player.selected.dungeonController.AwaitItem();
        }

        model.selectedPosition = model.topLeftCell;
        model.ResetCells();
    }

    /// <summary>
    /// Entering multi-select records a press at the selected unit's cell as the drag origin.
    /// Leaving ends the drag, then clicks that same point.
    /// </summary>
    public void ToggleMultiSelect(TModel model) {
        model.multiSelectMode = !model.multiSelectMode;

        M_Unit selectedUnit = Global.Root.session.player.selected;
        Vector2Int cell = model.GetUnitCell(selectedUnit);
        Vector2 worldPosition = model.CellToWorldCoords(cell);

        MouseInput.state.point = worldPosition;

        if (model.multiSelectMode) {
            OnLeftDown(model, MouseInput.state);
            model.multiSelectedPos = cell;
        } else {
            OnLeftDragEnd(model, true);
            OnLeftClick(model, MouseInput.state);
            model.multiSelectedPos = -Vector2Int.one;
        }
    }

    /// <summary>
    /// The first step starts a drag from the selection's top-left cell to its bottom-right cell.
    /// Each step then moves the drag corner one cell, ignoring moves outside 0..Width-1 and
    /// 0..Height-1.
    /// </summary>
    private void MultiSelect(TModel model, Direction dir) {
        if (model.multiSelectedPos == -Vector2Int.one) {
            model.RefreshSelectionCornerPoints();
            model.selectedPosition = model.topLeftCell;

            Vector2 p = model.CellToWorldCoords(model.topLeftCell);

            MouseInput.state.point = p;
            OnLeftDown(model, MouseInput.state);

            p = model.CellToWorldCoords(model.bottomRightCell);
            MouseInput.state.point = p;
            OnLeftDrag(model, MouseInput.state);

            model.multiSelectedPos = model.bottomRightCell;
        }

        Vector2Int dirV = DirectionToVector(dir);
        Vector2Int cell = model.multiSelectedPos + dirV;

        if (cell.x >= 0 && cell.y >= 0 && cell.x < model.Width && cell.y < model.Height) {
            Vector2 p = model.CellToWorldCoords(cell);
            MouseInput.state.point = p;
            OnLeftDrag(model, MouseInput.state);
            model.multiSelectedPos = cell;
            model.RefreshSelectionCornerPoints();
            model.selectedPosition = model.topLeftCell;
            model.ResetCells();
        }
    }

    /// <summary>
    /// The sacrificial pit is a special cursor cell. Entering it calls the pit's OnEnter instead of
    /// a layout hover, and leaving it calls the pit's OnExit. A move that finds no new position is
    /// ignored.
    /// </summary>
    public void MoveCursor(TModel model, Direction dir) {
        if (!model.IsDispositionStage)
            return;

        if (model.selectedPosition == -Vector2Int.one) {
            model.RefreshSelectionCornerPoints();
            model.selectedPosition = model.topLeftCell;
        }

        Vector2Int next = model.FindNextPositionInDirection(model.selectedPosition, DirectionToVector(dir), DirectionToPerpendicularVector(dir));

        if (next == model.selectedPosition)
            return;

        if (next == model.SacrificialPit.position) {
            model.ResetCells();
            model.SacrificialPit.OnEnter(MouseInput.state);
        } else if (model.selectedPosition == model.SacrificialPit.position) {
            model.SacrificialPit.OnExit(MouseInput.state);
        }

        if (next != model.SacrificialPit.position) {
            Vector2 p = model.CellToWorldCoords(next);

            MouseInput.state.point = p;
            OnOver(model, MouseInput.state);
        }

        model.selectedPosition = next;
    }

    void IInteractor.Press(IInteractable interactable) {
    }

    void IInteractor.Release(IInteractable interactable) {
    }

    void IInteractor.Interact(IInteractable interactable) {
        Interact((TModel) interactable);
    }

    /// <summary>
    /// In "Give Item", the selected item goes to the selected living ally. On success the navigator
    /// goes back, and it is forced to default once no items remain. Otherwise any multi-select drag
    /// ends, and the selected cell or the pit receives a right click.
    /// </summary>
    protected void Interact(TModel model) {
        if (Services.Navigator.currentState == "Give Item") {
            M_Unit unit = Global.Root.session.player.selected;
            M_Item item = V_Item.selectedItem;

            if (item != null && !unit.disposed && !unit.dead && unit.teamIdentity == Team.Ally && Services.Items.GiveItem(item, unit)) {
                unit.dungeonController.StopAwaitItem();
                Services.Navigator.Command("back");
                V_Item.selectedItem = null;

                if (Global.Root.session.items.items.Count == 0) {
                    Services.Navigator.Command("force-default");
                    return;
                }
            }
        } else {
            if (model.multiSelectMode) {
                OnLeftDragEnd(model, true);
                model.multiSelectedPos = -Vector2Int.one;
            }

            if (model.selectedPosition == model.SacrificialPit.position) {
                model.SacrificialPit.OnRightDown(MouseInput.state);
                model.SacrificialPit.OnRightClick(MouseInput.state);
            } else {
                Vector2 p = model.CellToWorldCoords(model.selectedPosition);
                MouseInput.state.point = p;
                OnRightClick(model, MouseInput.state);
            }
        }
    }

    /// <summary>
    /// Up yields (0,-1) and Down yields (0,1). Unlisted directions give zero.
    /// </summary>
    private Vector2Int DirectionToVector(Direction dir) {
        switch (dir) {
            case Direction.Up: return Vector2Int.down;
            case Direction.Down: return Vector2Int.up;
            case Direction.Left: return Vector2Int.left;
            case Direction.Right: return Vector2Int.right;
        }

        return Vector2Int.zero;
    }

    /// <summary>
    /// Vertical directions yield left; horizontal directions yield down.
    /// </summary>
    private Vector2Int DirectionToPerpendicularVector(Direction dir) {
        switch (dir) {
            case Direction.Up: return Vector2Int.left;
            case Direction.Down: return Vector2Int.left;
            case Direction.Left: return Vector2Int.down;
            case Direction.Right: return Vector2Int.down;
        }

        return Vector2Int.zero;
    }
}
