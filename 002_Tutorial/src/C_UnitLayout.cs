/*
 * Places team units on the cell grid of a room layout and moves them between cells. Two maps stay
 * in step: _model.unitOrigins holds each unit's top-left cell, and _model.units holds every cell a
 * unit's square covers. RegisterUnit and RemoveUnit are the only methods that change these maps
 * together. Cell y grows downward and maps to negative world y. Positioning and teleporting set
 * the view's transform at once, while MoveUnit only gives the dungeon controller a target to walk
 * to. MoveUnits performs drag-style moves of several units, either swapping them with neighbours
 * or pushing displaced units to nearby free squares.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;

public class C_UnitLayout : BaseController {
    protected M_UnitLayout _model;
    private M_RoomLayout layout;

    protected C_UnitLayout() { }

    public C_UnitLayout(M_UnitLayout _layout, M_RoomLayout _roomLayout) {
        _model = _layout;
        _model.controller = this;
        layout = _roomLayout;
    }

    /// <summary>
    /// Rebuilds the cell map from saved origins. allowModifyCollection is false because unitOrigins
    /// is being enumerated here and already holds these values.
    /// </summary>
    public C_UnitLayout(M_UnitLayout _layout, M_RoomLayout _roomLayout, bool fromSave) : this(_layout, _roomLayout) {
        foreach (var kvp in _model.unitOrigins) RegisterUnit(kvp.Key, kvp.Value, kvp.Key.cellSize, false);
    }

    public Vector2Int GetCellByUnit(M_Unit unit) {
        // This reads unitOrigins directly, so the unit must be registered; TryGetCellByUnit is the
        // lookup for units that may not be.
        return _model.unitOrigins[unit];
    }

    public bool TryGetCellByUnit(M_Unit unit, out Vector2Int cell) {
        return _model.unitOrigins.TryGetValue(unit, out cell);
    }

    public Vector2Int? GetEmptyCell(int size) {
        // Guaranteed positions are tried in array order before any grid scan.
        if (_model.guaranteedPositions != null) {
            for (int i = 0; i < _model.guaranteedPositions.Length; i++) {
                if (IsCellEmpty(_model.guaranteedPositions[i], size)) return _model.guaranteedPositions[i];
            }
        }
        Direction dirH = _model.horizontalPriority;
        Direction dirV = _model.verticalPriority;
        // Left priority scans columns from x = 0 upward and Right from width - 1 downward. Down
        // priority scans rows from height - 1 up to 0 and Up from 0 downward. With width 4 and
        // Left, x runs 0,1,2,3; each column is fully scanned before the next one.
        int xFrom = dirH == Direction.Left ? 0 : layout.width - 1;
        int xTo = dirH == Direction.Left ? layout.width : -1;
        int xStep = dirH == Direction.Left ? 1 : -1;
        int yFrom = dirV == Direction.Down ? layout.height - 1 : 0;
        int yTo = dirV == Direction.Down ? -1 : layout.height;
        int yStep = dirV == Direction.Down ? -1 : 1;
        for (int ix = xFrom; ix != xTo; ix += xStep) {
            for (int iy = yFrom; iy != yTo; iy += yStep) {
                if (IsCellEmpty(ix, iy, size)) return new Vector2Int(ix, iy);
            }
        }
        // No square of this size fits anywhere.
        return null;
    }

    private bool IsCellEmpty(Vector2Int cell, int size) {
        return IsCellEmpty(cell.x, cell.y, size);
    }

    public bool IsCellEmpty(int ix, int iy, int size) {
        // Only the far edges are checked here; a cell outside the layout on the near side fails
        // the playerCells test below. With width 5, ix 3 and size 3, 3 + 3 = 6 > 5, so the square
        // is rejected.
        if (ix + size > layout.width || iy + size > layout.height) return false;
        for (int i = ix; i < ix + size; i++) {
            for (int j = iy; j < iy + size; j++) {
                var cell = new Vector2Int(i, j);
                // A cell counts as free only if it belongs to the player area, is not reserved and
                // has no non-null unit mapped to it.
                if (!layout.playerCells.Contains(cell) || _model.reservedCells.Contains(cell) || (_model.units.TryGetValue(cell, out var u) && u != null)) {
                    return false;
                }
            }
        }
        return true;
    }

    public bool IsCellValid(Vector2Int coords, int size = 1) {
        return IsCellValid(coords.x, coords.y, size);
    }

    public bool IsCellValid(int ix, int iy, int size = 1) {
        // Validity only means every covered cell is a player cell; occupancy and reservations are
        // not checked.
        if (size == 1) {
            return layout.playerCells.Contains(new(ix, iy));
        } else {
            for (int i = ix; i < ix + size; i++) {
                for (int j = iy; j < iy + size; j++) {
                    if (!layout.playerCells.Contains(new(i, j))) {
                        return false;
                    }
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Adds or removes a reservation for every cell of the size×size square, which makes
    /// IsCellEmpty reject those cells.
    /// </summary>
    public void ReserveCell(Vector2Int cell, int size, bool reserve = true) {
        for (int i = cell.x; i < cell.x + size; i++) {
            for (int j = cell.y; j < cell.y + size; j++) {
                if (reserve) {
                    _model.reservedCells.Add(new Vector2Int(i, j));
                } else {
                    _model.reservedCells.Remove(new Vector2Int(i, j));
                }
            }
        }
    }

    public bool TryGetUnitByCell(Vector2Int cell, out M_Unit unit) {
        return _model.units.TryGetValue(cell, out unit);
    }

    /// <summary>
    /// Uses layout cells rather than on-screen positions. Only team units with a registered origin
    /// are considered, and all of their covered cell centers must lie inside bounds.
    /// </summary>
    public void GetBoundedUnits(Bounds bounds, List<M_Unit> toFill) {
        var team = Global.Root.session.team;
        for (int i = 0; i < team.unitCount; i++) {
            var unit = team.units[i];
            if (_model.unitOrigins.TryGetValue(team.units[i], out var cell)) {
                bool allCellsInside = true;
                // The allCellsInside test in both loop conditions stops the scan at the first cell
                // outside.
                for (int j = cell.x; allCellsInside && j < cell.x + unit.cellSize; j++) {
                    for (int k = cell.y; allCellsInside && k < cell.y + unit.cellSize; k++) {
                        if (!bounds.Contains(CellToLocalCoords(new Vector2Int(j, k)))) {
                            // If at least one cell is not contained, the unit does not count
                            allCellsInside = false;
                        }
                    }
                }
                if (allCellsInside) {
                    toFill.Add(unit);
                }
            }
        }
    }

    /// <summary>
    /// Uses each unit's current view position instead of its cell, includes enemy units and skips
    /// disposed or dead ones.
    /// </summary>
    public void GetBoundedUnitPositions(Bounds bounds, List<M_Unit> toFill) {
        var team = Global.Root.session.team;
        List<M_Unit> list = ListPool<M_Unit>.Claim(team.unitCount + (team.enemy?.unitCount ?? 0));
        list.AddRange(team.units);
        if (team.enemy != null) list.AddRange(team.enemy.units);

        for (int i = 0; i < list.Count; i++) {
            var unit = list[i];
            if (unit.disposed || unit.dead) continue;
            // The box around the transform reaches 0.4 × CELL_SIZE × cellSize to each side, 0.64 ×
            // CELL_SIZE × cellSize up and 0.16 × CELL_SIZE × cellSize down. Both corners must be
            // inside bounds.
            var topLeft = unit.view.tr.position + .8f * new Vector3(-V_UnitLayout.CELL_SIZE * .5f * unit.cellSize, V_UnitLayout.CELL_SIZE * .8f * unit.cellSize, 0f);
            var bottomRight = unit.view.tr.position + .8f * new Vector3(V_UnitLayout.CELL_SIZE * .5f * unit.cellSize, -V_UnitLayout.CELL_SIZE * .2f * unit.cellSize, 0f);
            if (bounds.Contains(topLeft) && bounds.Contains(bottomRight)) {
                toFill.Add(unit);
            }
        }
        ListPool<M_Unit>.Release(list);
    }

    public void AddUnit(M_Unit unit, Vector2Int cell) {
        // The view is snapped into place at once, then the square is written into both maps.
        PositionUnit(unit.view, cell, unit.cellSize);
        RegisterUnit(unit, cell, unit.cellSize);
    }

    /// <summary>
    /// Writes the unit into every cell of its square. Cells from an earlier origin are not cleared,
    /// so moves call RemoveUnit first.
    /// </summary>
    public void RegisterUnit(M_Unit unit, Vector2Int cell, int size, bool allowModifyCollection = true) {
        if (allowModifyCollection) _model.unitOrigins[unit] = cell;
        for (int i = cell.x; i < cell.x + size; i++) {
            for (int j = cell.y; j < cell.y + size; j++) {
                _model.units[new(i, j)] = unit;
            }
        }
    }

    public void RemoveUnit(M_Unit unit) {
        if (!_model.unitOrigins.TryGetValue(unit, out var pos)) return;
        // A disposed unit is cleared over a 3×3 square instead of its cellSize.
        int size = unit.disposed ? 3 : unit.cellSize;
        for (int i = pos.x; i < pos.x + size; i++) {
            for (int j = pos.y; j < pos.y + size; j++) {
                Vector2Int cell = new(i, j);
                // Only cells still mapped to this unit are cleared, so a cell another unit has
                // taken since then keeps its entry.
                if (_model.units.TryGetValue(cell, out var u) && u == unit) {
                    _model.units.Remove(cell);
                }
            }
        }
        _model.unitOrigins.Remove(unit);
    }

    public void RemoveDeadUnits() {
        // The keys are copied into a pooled list because RemoveUnit removes entries from
        // unitOrigins during the loop.
        List<M_Unit> units = ListPool<M_Unit>.Claim(_model.unitOrigins.Keys);
        for (int i = 0; i < units.Count; i++) {
            if (units[i].disposed || units[i].dead) {
                RemoveUnit(units[i]);
            }
        }
        ListPool<M_Unit>.Release(units);
    }

    public void MoveUnitToLayoutPosition(M_Unit unit) {
        // The unit walks to its stored origin through the dungeon controller instead of being
        // placed there.
        MoveUnit(unit.view, _model.unitOrigins[unit].x, _model.unitOrigins[unit].y);
    }

    public void MoveUnitsToLayoutPositions() {
        foreach (var kvp in _model.unitOrigins) {
            if (!kvp.Key.dead) this.MoveUnit(kvp.Key.view, kvp.Value.x, kvp.Value.y);
        }
    }

    public async UniTask TeleportUnitsToLayoutPosition(bool showTeleportAnimation = false) {
        // Waits one Update frame. If the layout was disposed in the meantime, it stops.
        await UniTask.Yield(PlayerLoopTiming.Update);
        if (_model.disposed) return;

        if (showTeleportAnimation) {
            //prepare healthbars
            Services.HealthBars.Enable(false);

            //play animation
            foreach (var kvp in _model.unitOrigins) {
                var effect = M_Effect.Get();
                effect.unit = kvp.Key;
                var addon = (HideUnitAddon)HideUnitAddon.Get(effect.unit, effect);
                // The addon hides the unit while the teleport-origin effect plays; FinishTeleport
                // later shows it again.
                addon.hidden = true;
                effect.addons.Add(addon);
                Services.PrefabEffectPool.Create(effect, "Effects/Prefabs/teleport-origin");
            }
            await UniTask.Delay(200);
        }

        foreach (var kvp in _model.unitOrigins) {
            TeleportUnit(kvp.Key.view, kvp.Value.x, kvp.Value.y);
            // The target is set to the new position and the path is cleared, so the unit does not
            // walk back toward an old target.
            kvp.Key.target = kvp.Key.view.tr.position;
            kvp.Key.path = null;
        }
    }

    /// <summary>
    /// Second half of an animated teleport: it shows the units again with the destination effect
    /// and turns health bars back on after 280 ms. Call it after
    /// TeleportUnitsToLayoutPosition(true), which turned them off.
    /// </summary>
    public async UniTask FinishTeleport() {
        foreach (var kvp in _model.unitOrigins) {
            var effect = M_Effect.Get();
            effect.unit = kvp.Key;
            var addon = (HideUnitAddon)HideUnitAddon.Get(effect.unit, effect);
            addon.hidden = false;
            effect.addons.Add(addon);
            Services.PrefabEffectPool.Create(effect, "Effects/Prefabs/teleport-destination");
        }
        await UniTask.Delay(280);
        Services.HealthBars.Enable(true);
    }

    public void PositionUnit(V_Unit view, Vector2Int cell, int size) {
        // The position is the center of the square. Cell (2,1) with size 2 gives x = CELL_SIZE × 3
        // and y = -CELL_SIZE × 2 from worldOffset. size / 2f keeps the half cell for odd sizes.
        var localPos = (Vector3)_model.worldOffset + new Vector3(V_UnitLayout.CELL_SIZE * (cell.x + size / 2f), -V_UnitLayout.CELL_SIZE * (cell.y + size / 2f), 0);
        view.transform.position = localPos;
    }

    public void MoveUnit(V_Unit view, int ix, int iy, bool sacrifice = false) {
        var localPos = (Vector3)_model.worldOffset + new Vector3(V_UnitLayout.CELL_SIZE * (ix + view.model.cellSize / 2f), -V_UnitLayout.CELL_SIZE * (iy + view.model.cellSize / 2f), 0);
        // Only sets a walking target; the unit reaches the cell later through pathfinding.
        view.model.dungeonController.SetTarget(localPos, sacrifice);
    }

    public void TeleportUnit(V_Unit view, int ix, int iy) {
        var localPos = (Vector3)_model.worldOffset + new Vector3(V_UnitLayout.CELL_SIZE * (ix + view.model.cellSize / 2f), -V_UnitLayout.CELL_SIZE * (iy + view.model.cellSize / 2f), 0);
        view.transform.position = localPos;
        view.OccupyCurrentPosition(true);
    }

    /// <summary>
    /// Lazily yields each cell every listed unit would cover after the offset; cells can repeat
    /// when shifted squares overlap. Every unit must be registered.
    /// </summary>
    public IEnumerable<Vector2Int> GetProspectivePositions(List<M_Unit> units, Vector2Int offset) {
        for (int i = 0; i < units.Count; i++) {
            M_Unit unit = units[i];
            Vector2Int oldPos = _model.unitOrigins[unit];
            for (int ix = oldPos.x + offset.x; ix < oldPos.x + offset.x + unit.cellSize; ix++) {
                for (int iy = oldPos.y + offset.y; iy < oldPos.y + offset.y + unit.cellSize; iy++) {
                    yield return new Vector2Int(ix, iy);
                }
            }
        }
    }

    /// <summary>
    /// A covered cell held by another unit is acceptable if that unit is also moving and can itself
    /// move by the same offset (checked recursively), or if all its current cells are in
    /// assumedPositions.
    /// </summary>
    public bool IsMoveAllowed(M_Unit unit, Vector2Int offset, List<M_Unit> movingUnits, ICollection<Vector2Int> assumedPositions, out Vector2Int newPos) {
        newPos = _model.unitOrigins[unit] + offset;
        if (!IsCellValid(newPos, unit.cellSize)) {
            return false;
        }

        for (int ix = newPos.x; ix < newPos.x + unit.cellSize; ix++) {
            for (int iy = newPos.y; iy < newPos.y + unit.cellSize; iy++) {
                Vector2Int cell = new Vector2Int(ix, iy);
                if (_model.units.TryGetValue(cell, out var neighbour) && unit != neighbour) {
                    if (!movingUnits.Contains(neighbour) || !IsMoveAllowed(neighbour, offset, movingUnits, assumedPositions, out var newNeighPos)) {
                        Vector2Int originalXY = _model.unitOrigins[neighbour];
                        for (int nx = originalXY.x; nx < originalXY.x + neighbour.cellSize; nx++) {
                            for (int ny = originalXY.y; ny < originalXY.y + neighbour.cellSize; ny++) {
                                if (!assumedPositions.Contains(new Vector2Int(nx, ny))) return false;
                            }
                        }
                    }
                }
            }
        }
        return true;
    }

    /// <summary>
    /// First searches straight along direction. If that finds nothing, it steps 1, 2, … cells along
    /// direction and at each step searches along +normal and then -normal. It stops when the
    /// stepped cell leaves the layout and then returns fromCell. From (2,2) with direction (1,0)
    /// and normal (0,1), it checks row (3, y&gt;2), then (3, y&lt;2), then column 4.
    /// </summary>
    public Vector2Int FindCellInDirection(Vector2Int fromCell, Vector2Int direction, Vector2Int normal, Vector2Int layoutSize, System.Predicate<Vector2Int> filter = null) {
        if (direction == Vector2Int.zero) {
            return fromCell;
        }
        Vector2Int result = FindCellInDirection(fromCell, direction, layoutSize, filter);
        if (result != fromCell) { // found something: fromCell +1, +2 etc.
            return result;
        }
        if (normal == Vector2Int.zero) {
            return fromCell;
        }

        //if result == fromCell, no issues so try checking other cells aligned in the normal direction
        int i = 1;
        while (result.x >= 0 && result.y >= 0 && result.x < layoutSize.x && result.y < layoutSize.y) {
            Vector2Int newCell = fromCell + direction * i++;
            result = FindCellInDirection(newCell, normal, layoutSize, filter);
            if (result != newCell) {
                return result;
            }
            result = FindCellInDirection(newCell, -normal, layoutSize, filter);
            if (result != newCell) {
                return result;
            }
        }

        return fromCell;
    }

    public Vector2Int FindCellInDirection(Vector2Int fromCell, Vector2Int direction, Vector2Int layoutSize, System.Predicate<Vector2Int> filter = null) {
        if (direction == Vector2Int.zero) {
            return fromCell;
        }
        // The search starts one step past fromCell and stops at the layout edge.
        for (Vector2Int cell = fromCell + direction; cell.x >= 0 && cell.y >= 0 && cell.x < layoutSize.x && cell.y < layoutSize.y; cell += direction) {
            if (IsCellValid(cell)) {
                // Without a filter, Invoke yields null, and null != false holds, so every valid
                // cell is accepted.
                if (filter?.Invoke(cell) != false) {
                    return cell;
                }
            }
        }
        // fromCell signals that nothing was found; callers test for it by equality.
        return fromCell;
    }

    /// <summary>
    /// Moves the given unit set to their new positions, which must contain all the keys to <paramref name="movingUnits"/> (values may vary).
    /// </summary>
    /// <param name="movingUnits">The list of units to be moved.</param>
    /// <param name="newPositions">Dictionary of new cell locations for each of the units.</param>
    /// <param name="replace">True -> replaces positions of units occupying newly occupied positions. False -> Only moves if no units would be affected.</param>
    /// <param name="overlap">True -> Swaps <paramref name="movingUnits"/> and occupied cells. False -> Moves units back.</param>
    /// <returns>True if succeeded, may or may not have been corrupted. False if failed.</returns>
    public bool MoveUnits(ref List<M_Unit> movingUnits, Dictionary<M_Unit, Vector2Int> newPositions, bool replace, bool overlap) {
        if (movingUnits.Count == 0) return true;

        // Origins are saved first because RemoveUnit deletes them from unitOrigins.
        Dictionary<M_Unit, Vector2Int> oldPositions = DictionaryPool<M_Unit, Vector2Int>.Claim(movingUnits.Count);

        Vector2Int min = new Vector2Int(int.MaxValue, int.MaxValue);
        Vector2Int max = new Vector2Int(int.MinValue, int.MinValue);

        for (int i = movingUnits.Count - 1; i >= 0; i--) {
            var unit = movingUnits[i];
            var pos = _model.unitOrigins[unit];
            oldPositions[unit] = pos;
            // All moving units leave the grid before any is placed, so they never collide with
            // each other's old cells.
            RemoveUnit(unit);
            // Only overlap together with replace needs the bounding box of the old squares.
            if (overlap && replace) {
                Vector2Int extents = Vector2Int.one * (unit.cellSize - 1);
                min = Vector2Int.Min(min, pos);
                max = Vector2Int.Max(max, pos + extents);
            }
        }

        // Displaced units are placed again only inside this rectangle. A size-2 unit at (1,1) and
        // a size-1 unit at (4,2) give min (1,1), max (4,2) and a 4×2 rectangle.
        RectInt cellsPool = new(min.x, min.y, max.x - min.x + 1, max.y - min.y + 1);

        // Copy of the original selection, returned to the caller if every unit ends up bounced
        // back.
        var keepUnits = ListPool<M_Unit>.Claim(movingUnits);

        // List of units that will be overlapped
        // Dictionary with the new positions of the units; only to be used with the overlapped list
        List<M_Unit> overlappedUnits = overlap ? ListPool<M_Unit>.Claim(8) : null;
        Dictionary<M_Unit, Vector2Int> overlappedUnitNewPositions = overlap ? DictionaryPool<M_Unit, Vector2Int>.Claim(4) : null;

        // for each dragged unit, from last to first (order does not matter this time)
        for (int i = movingUnits.Count - 1; i >= 0; i--) {
            var unit = movingUnits[i];
            var newPos = newPositions[unit];
            var moveOffset = newPos - oldPositions[unit];

            bool anyCollision = false;
            for (int ix = newPos.x; ix < newPos.x + unit.cellSize; ix++) {
                for (int iy = newPos.y; iy < newPos.y + unit.cellSize; iy++) {
                    var coords = new Vector2Int(ix, iy);
                    // neighbour unit (which could also be moving)
                    if (_model.units.TryGetValue(coords, out var neighbour)) {
                        anyCollision = !overlap || !overlappedUnits.Contains(neighbour);
                        if (anyCollision && replace) {
                            // Swap mode: the neighbour shifts by the opposite offset. A unit
                            // moving from (2,2) to (3,2) sends the occupant of (3,2) to (2,2), and
                            // it walks there.
                            if (!overlap) {
                                var otherNewOrigin = _model.unitOrigins[neighbour] - moveOffset;
                                RemoveUnit(neighbour);
                                RegisterUnit(neighbour, otherNewOrigin, neighbour.cellSize);
                                MoveUnit(neighbour.view, otherNewOrigin.x, otherNewOrigin.y);
                            } else {
                                // Overlap mode: the neighbour is lifted off the grid with a
                                // tentative spot at its origin minus the offset; it gets its final
                                // cell in the pass below.
                                overlappedUnits.Add(neighbour);
                                overlappedUnitNewPositions[neighbour] = _model.unitOrigins[neighbour] - moveOffset;
                                RemoveUnit(neighbour);
                            }
                        }
                    }
                }
            }

            // move unit if it actually needs to be moved or cells are free
            if (replace || !anyCollision) {
                RegisterUnit(unit, newPos, unit.cellSize);
                MoveUnit(unit.view, newPos.x, newPos.y);
            } else {
                RegisterUnit(unit, oldPositions[unit], unit.cellSize);
                movingUnits.RemoveAt(i);
                unit.view.Deselect();
            }
        }

        if (overlap & replace) {
            // Displaced units are placed largest first, sizes 3 down to 1, so big squares claim
            // room before small ones.
            for (int size = 3; size >= 1; size--) {
                for (int i = overlappedUnits.Count - 1; i >= 0; i--) {
                    var unit = overlappedUnits[i];
                    if (unit.cellSize == size) {
                        List<Vector2Int> usedCellList = ListPool<Vector2Int>.Claim(8);
                        Vector2Int newPos = overlappedUnitNewPositions[unit];
                        usedCellList.Add(newPos);
                        int listIndex = 0;
                        bool freeSpot = false;
                        while (!freeSpot) {
                            freeSpot = true;
                            // When every candidate so far has been tried, the list grows by one
                            // ring of neighbours inside cellsPool.
                            if (listIndex >= usedCellList.Count) EnlargeList(cellsPool, usedCellList);
                            // No growth means every reachable cell was tried. Units moved earlier
                            // stay where they are, and false is returned after the pools are
                            // released.
                            if (listIndex >= usedCellList.Count) {
                                //cannot find anymore spots.
                                ListPool<Vector2Int>.Release(usedCellList);
                                DictionaryPool<M_Unit, Vector2Int>.Release(overlappedUnitNewPositions);
                                ListPool<M_Unit>.Release(overlappedUnits);
                                ListPool<M_Unit>.Release(keepUnits);
                                DictionaryPool<M_Unit, Vector2Int>.Release(oldPositions);
                                return false;
                            }
                            newPos = usedCellList[listIndex];
                            for (int ix = newPos.x; freeSpot && ix < newPos.x + unit.cellSize; ix++) {
                                for (int iy = newPos.y; freeSpot && iy < newPos.y + unit.cellSize; iy++) {
                                    Vector2Int cellCoords = new Vector2Int(ix, iy);
                                    // A candidate is rejected if any cell of its square is mapped
                                    // to a unit; the first candidate with a free square wins.
                                    if (_model.units.ContainsKey(cellCoords)) {
                                        freeSpot = false;
                                    }
                                }
                            }
                            listIndex++;
                        }

                        // Found a spot for the other unit
                        RegisterUnit(unit, newPos, unit.cellSize);
                        MoveUnit(unit.view, newPos.x, newPos.y);
                        ListPool<Vector2Int>.Release(usedCellList);
                    }
                }
            }
        }
        if (overlap) {
            DictionaryPool<M_Unit, Vector2Int>.Release(overlappedUnitNewPositions);
            ListPool<M_Unit>.Release(overlappedUnits);
        }

        // error occurred: back to original spots.
        if (movingUnits.Count == 0) {
            // The caller's list is replaced by the copy of the original selection.
            movingUnits = keepUnits;
        } else {
            ListPool<M_Unit>.Release(keepUnits);
        }
        DictionaryPool<M_Unit, Vector2Int>.Release(oldPositions);
        return true;
    }

    /// <summary>
    /// Only the entries present at the call are expanded, because new cells go to the end while i
    /// counts down. Each gets its four neighbours that are inside cellsPool and not listed yet.
    /// When x &gt; y the vertical neighbours come first, otherwise the horizontal ones. (3,1) adds
    /// (3,2), (3,0), (4,1), (2,1) in that order.
    /// </summary>
    private void EnlargeList(RectInt cellsPool, List<Vector2Int> usedCellList) {
        for (int i = usedCellList.Count - 1; i >= 0; i--) {
            Vector2Int current = usedCellList[i];
            Vector2Int currUp = new Vector2Int(current.x, current.y + 1);
            Vector2Int currDown = new Vector2Int(current.x, current.y - 1);
            Vector2Int currRight = new Vector2Int(current.x + 1, current.y);
            Vector2Int currLeft = new Vector2Int(current.x - 1, current.y);
            if (current.x > current.y) {
                if (!usedCellList.Contains(currUp) && cellsPool.Contains(currUp)) {
                    usedCellList.Add(currUp);
                }
                if (!usedCellList.Contains(currDown) && cellsPool.Contains(currDown)) {
                    usedCellList.Add(currDown);
                }
                if (!usedCellList.Contains(currRight) && cellsPool.Contains(currRight)) {
                    usedCellList.Add(currRight);
                }
                if (!usedCellList.Contains(currLeft) && cellsPool.Contains(currLeft)) {
                    usedCellList.Add(currLeft);
                }
            } else {
                if (!usedCellList.Contains(currRight) && cellsPool.Contains(currRight)) {
                    usedCellList.Add(currRight);
                }
                if (!usedCellList.Contains(currLeft) && cellsPool.Contains(currLeft)) {
                    usedCellList.Add(currLeft);
                }
                if (!usedCellList.Contains(currUp) && cellsPool.Contains(currUp)) {
                    usedCellList.Add(currUp);
                }
                if (!usedCellList.Contains(currDown) && cellsPool.Contains(currDown)) {
                    usedCellList.Add(currDown);
                }
            }
        }
    }

    /// <summary>
    /// Center of a single cell without worldOffset: (0,0) maps to (0.5 × CELL_SIZE, -0.5 ×
    /// CELL_SIZE).
    /// </summary>
    public Vector3 CellToLocalCoords(Vector2Int coords) {
        return new(((coords.x + .5f) * V_UnitLayout.CELL_SIZE), -((coords.y + .5f) * V_UnitLayout.CELL_SIZE), 0);
    }
}
