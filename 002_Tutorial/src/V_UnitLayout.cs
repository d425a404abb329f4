/*
 * Builds the grid view for one room's units: cell and corner sprites, the sacrificial pit, a
 * multi-unit selection with green/red move previews, and moves applied through the room's
 * C_UnitLayout controller. Init must run first; it links the model to this view, stores the world
 * offset, builds the grid, subscribes to the player's selection and the session stage, and applies
 * both once. The selection lives in selectedUnits, and topLeftCell/bottomRightCell bound it. Move
 * offsets are measured from topLeftCell. Cells are CELL_SIZE units square, with x growing right
 * and y growing down in local space.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using System;

public class V_UnitLayout : MonoBehaviour, IClickable, IAltNavigable, IMonoBehaviour, IInteractable {
    public const int CELL_SIZE = 24;
    public const int CELL_WIDTH = 24;
    public const int CELL_HEIGHT = 24;

    /// <summary>
    /// Static, so every layout shares one lasso; it is looked up by tag only while still unset.
    /// </summary>
    static SpriteRenderer _srLasso;

    [FormerlySerializedAs("cellPrefab")]
    [SerializeField] SpriteRenderer _cellPrefab;
    [FormerlySerializedAs("cornerPrefab")]
    [SerializeField] SpriteRenderer _cornerPrefab;
    [FormerlySerializedAs("greenSprite")]
    [SerializeField] Sprite _greenSprite;
    [FormerlySerializedAs("redSprite")]
    [SerializeField] Sprite _redSprite;
    [FormerlySerializedAs("cornerSprites")]
    [SerializeField] Sprite[] _cornerSprites;
    [FormerlySerializedAs("sacrificialPitPrefab")]
    [SerializeField] GameObject _sacrificialPitPrefab;

    public bool IsDispositionStage { get; private set; }

    // Selection-related
    [NonSerialized] public bool dragging;
    [NonSerialized] public Vector2 dragStartPoint;
    [NonSerialized] public Vector2 dragPoint;
    [NonSerialized] public bool multiSelectMode;
    /// <summary>
    /// -Vector2Int.one marks "no cell", the same value GetUnitCell returns for units not on the
    /// grid.
    /// </summary>
    [NonSerialized] public Vector2Int selectedPosition = -Vector2Int.one;
    [NonSerialized] public Vector2Int topLeftCell;
    [NonSerialized] public Vector2Int bottomRightCell;
    [NonSerialized] public Vector2Int multiSelectedPos = -Vector2Int.one;
    /// <summary>
    /// Target cells of the whole selection for the current offset; rebuilt by
    /// FindOffsetToProspectivePositions and read by IsMoveAllowed.
    /// </summary>
    HashSet<Vector2Int> _prospectivePositions = new HashSet<Vector2Int>();
    public List<M_Unit> selectedUnits = new List<M_Unit>();

    [NonSerialized] public Navigator navigator;

    public bool IsPositionChangeAllowed {
        // Moving units is blocked in King of the Hill mode and while the tutorial sets
        // blockUnitMovement.
        get => session.mode != GameMode.KingOfTheHill && !session.tutorial.blockUnitMovement;
    }

    public int Height { get; private set; }
    public int Width { get; private set; }

    public V_SacrificialPit SacrificialPit { get; private set; }

    C_UnitLayout modelController;
    M_Player player;
    M_Team team;
    M_Session session;
    SubscriptionToken _selectedSub, _stageSub;
    SpriteRenderer[] _cells;
    /// <summary>
    /// Shared overlap buffer, so SelectUnitNearPoint considers at most 16 colliders.
    /// </summary>
    static Collider2D[] hits = new Collider2D[16];

    Vector2 _trPos;
    /// <summary>
    /// Set by SelectMainUnit around the player controller's Select so the resulting OnSelect
    /// callback does not rebuild the selection.
    /// </summary>
    bool _isSelecting;

    Transform IMonoBehaviour.transform => transform;
    GameObject IMonoBehaviour.gameObject => gameObject;

    bool IClickable.ProvidesCursor => true;
    Cursor IClickable.OverCursor => Cursor.Default;
    Cursor IClickable.OverLeftCursor => Cursor.Default;
    Cursor IClickable.CapturedCursor => Cursor.Default;

    void Awake() {
        _srLasso = !_srLasso ? GameObject.FindWithTag("lasso")?.GetComponent<SpriteRenderer>() : _srLasso;
        // The lasso starts hidden until ActivateLasso(true).
        _srLasso?.gameObject.SetActive(false);
        navigator = GetComponent<Navigator>();
    }
    void OnDestroy() {
        IsDispositionStage = false;
        _selectedSub.Unsubscribe();
        _stageSub.Unsubscribe();
    }

    public void Init(M_Room room) {
        session = Global.Root.session;
        player = session.player;
        team = session.team;
        var model = room.unitLayout;
        model.view = this;
        modelController = model.controller;
        var roomLayout = room.roomLayout;
        Width = roomLayout.width;
        Height = roomLayout.height;

        _trPos = transform.position;
        // The model gets the same offset that WorldCoordsToCell and CellToWorldCoords use here.
        model.worldOffset = _trPos;
        CreateCells();
        CreateCorners(roomLayout.corners);

        // Dropping the old subscriptions first keeps a repeated Init from handling each change
        // twice.
        _selectedSub.Unsubscribe();
        _selectedSub = player.Get(M_Player._selected).Subscribe(OnSelect);
        _stageSub.Unsubscribe();
        _stageSub = session.Get(M_Session._stage).Subscribe(OnStageChange);
        // Both handlers are run once by hand so the current stage and selection apply immediately,
        // then all cell tints are cleared.
        OnStageChange(session.stage);
        OnSelect(player.selected);
        ResetCells();

        Transform sacrificialTransform;
        // The pit is instantiated only on the first Init and reused on later ones.
        if(!SacrificialPit) {
            sacrificialTransform = Instantiate(_sacrificialPitPrefab, transform).GetComponent<Transform>();
            SacrificialPit = sacrificialTransform.GetComponent<V_SacrificialPit>();
        } else {
            sacrificialTransform = SacrificialPit.GetComponent<Transform>();
        }
        // Centre of the pit cell plus the prefab's offset, with y negated because rows go down,
        // and z of -1. Example: pit (2,1), zero offset gives (60, -36, -1).
        sacrificialTransform.localPosition = Vector3.right * (CELL_SIZE * (roomLayout.sacrificialPit.x + 0.5f) + SacrificialPit.offset.x) +
            Vector3.down * (CELL_SIZE * (roomLayout.sacrificialPit.y + 0.5f) + SacrificialPit.offset.y) + Vector3.back;
        SacrificialPit.position = roomLayout.sacrificialPit;
    }

    public void CopyFromLayout(V_UnitLayout previousLayout) {
        // The list is shared with the previous layout, not copied.
        selectedUnits = previousLayout.selectedUnits;
        HighlightSelectedUnits();
        RemoveSacrificedUnitsFromSelection();
    }

    #region Selection
    void OnSelect(M_Unit selected) {
        if(!gameObject.activeInHierarchy) return;
        if(_isSelecting) {
            // don't readjust anything; someone is selecting a unit and we don't want the cycle to repeat
            return;
        }
        // SelectMainUnit keeps any existing selection or falls back to the player's selected
        // living ally.
        if(selected == null || selected.disposed) {
            SelectMainUnit();
            return;
        }
        ClearSelection();
        if(selected != null) {
            selectedUnits.Add(selected);
        }

        // Bounds are refreshed only for a unit that sits on this grid.
        if(modelController.TryGetCellByUnit(selected, out var position)) {
            RefreshSelectionCornerPoints();
        }
        HighlightSelectedUnits();
    }

    void OnStageChange(SessionStage _stage) {
        if(!gameObject.activeInHierarchy) return;

        // Child colliders are enabled only in the Dungeon stage; the layout's own BoxCollider2D is
        // left as it is.
        IsDispositionStage = _stage == SessionStage.Dungeon;
        var currentCollider = GetComponent<BoxCollider2D>();
        foreach(var collider in GetComponentsInChildren<BoxCollider2D>()) {
            if(collider == currentCollider) continue;
            collider.enabled = IsDispositionStage;
        }
        if(!IsDispositionStage) {
            // a little cleanup in case we are moving heroes around the sacrificial pit
            ResetCells();
            return;
        }

        if(selectedUnits.Count > 0) {
            // Only the first selected unit is checked; if it is disposed or an enemy, the whole
            // selection is dropped.
            if(selectedUnits[0].disposed || selectedUnits[0].teamIdentity == Team.Enemy) {
                ClearSelection();
            }
        }
    }

    public void ActivateLasso(bool activate) {
        _srLasso.gameObject.SetActive(activate);
    }
    public void MoveLasso(Vector2 center, Vector2 size) {
        _srLasso.transform.position = center;
        _srLasso.size = size;
    }

    public void HighlightSelectedUnits() {
        // Dead or disposed units are dropped, and also removed from the grid, before the rest are
        // highlighted.
        ClearHighlighting();
        RemoveDeadUnitsFromSelection();

        for(int i = selectedUnits.Count - 1; i >= 0; i--) {
            selectedUnits[i].dungeonController.Highlight();
        }
    }

    public void ClearHighlighting() {
        // Outside the Dungeon stage, selected non-ally units that are not disposed also get their
        // highlight reset; every team unit is reset in all stages.
        if(session.stage != SessionStage.Dungeon) {
            for(int i = selectedUnits.Count - 1; i >= 0; i--) {
                var unit = selectedUnits[i];
                if(unit.disposed || unit.teamIdentity == Team.Ally) continue;
                unit.dungeonController.ResetHighlight();
            }
        }
        for(int i = session.team.unitCount - 1; i >= 0; i--) {
            session.team.units[i].dungeonController.ResetHighlight();
        }
    }

    void CreateCells() {
        // Requires a child named "Cells"; old cell objects are destroyed before new ones are made.
        var cellsTransform = transform.Find("Cells");
        foreach(Transform child in cellsTransform) {
            Destroy(child.gameObject);
        }

        // Row-major array with index = y * Width + x; invalid cells stay null. Example: Width 5, i
        // = 7 gives cell (2,1) at local (60, -36).
        _cells = new SpriteRenderer[Width * Height];
        for(int i = 0; i < Width * Height; i++) {
            var cell = new Vector2Int(i % Width, i / Width);
            if(!modelController.IsCellValid(cell))
                continue;
            _cells[i] = Instantiate(_cellPrefab, cellsTransform);
            _cells[i].transform.localPosition = new Vector3(CELL_SIZE * (i % Width + 0.5f), -CELL_SIZE * (i / Width + 0.5f), 0);
            _cells[i].sprite = null;
        }
    }
    void CreateCorners(List<Vector3Int> corners) {
        var cornersTransform = transform.Find("Corners");
        foreach(Transform child in cornersTransform) {
            Destroy(child.gameObject);
        }

        for(int i = 0; i < corners.Count; i++) {
            var corner = Instantiate(_cornerPrefab, cornersTransform);
            // Each corner's z picks the sprite and x,y give its cell.
            corner.sprite = _cornerSprites[corners[i].z];
            corner.transform.localPosition = new Vector3(CELL_SIZE * (corners[i].x + 0.5f), -CELL_SIZE * (corners[i].y + 0.5f), 0);
        }
    }
    /// <summary>
    /// Paints a size-by-size square starting at origin; indexes outside the array and null
    /// (invalid) cells are skipped.
    /// </summary>
    void HighlightCells(Vector2Int origin, int size, Sprite sprite) {
        for(int x = origin.x; x < origin.x + size; x++) {
            for(int y = origin.y; y < origin.y + size; y++) {
                var index = y * Width + x;
                if(index >= 0 && index < _cells.Length && _cells[index] != null) {
                    _cells[index].sprite = sprite;
                }
            }
        }
    }

    /// <summary>
    /// Returns false only for an invalid target. It returns true without painting when the offset
    /// is zero, which happens when nothing is selected or the target is already the top-left cell.
    /// It does not clear earlier tints.
    /// </summary>
    public bool HighlightProspectivePositions(Vector2Int topLeftCell) {
        if(!modelController.IsCellValid(topLeftCell)) {
            return false;
        }
        var offset = FindOffsetToProspectivePositions(topLeftCell);
        if(offset == Vector2Int.zero) {
            return true;
        }
        for(int i = 0; i < selectedUnits.Count; i++) {
            var unit = selectedUnits[i];
            // Each unit's footprint at its target is painted green if the controller allows the
            // move, red otherwise.
            var isMoveAllowed = modelController.IsMoveAllowed(unit, offset, selectedUnits, _prospectivePositions, out var unitOrigin);
            HighlightCells(unitOrigin, unit.cellSize, isMoveAllowed ? _greenSprite : _redSprite);
        }
        return true;
    }
    public bool HighlightPosition(Vector2Int cell) {
        if(!modelController.IsCellValid(cell)) {
            return false;
        }
        // A free cell shows green and an occupied one shows red.
        var isAvailable = !modelController.TryGetUnitByCell(cell, out _);
        HighlightCells(cell, 1, isAvailable ? _greenSprite : _redSprite);
        return true;
    }

    public void ResetCells() {
        for(int i = 0; i < _cells.Length; i++) {
            if(_cells[i] != null) {
                _cells[i].sprite = null;
            }
        }
    }

    public Vector2Int GetUnitCell(M_Unit unit) {
        if(!modelController.TryGetCellByUnit(unit, out var cell)) {
            return -Vector2Int.one;
        }
        return cell;
    }

    public bool FindNextUnitInDirection(M_Unit currentUnit, Vector2Int direction, Vector2Int normal, out Vector2Int nextCell) {
        nextCell = modelController.GetCellByUnit(currentUnit);
        // The predicate accepts cells holding a unit other than currentUnit. A result equal to the
        // start cell means none was found, and the method returns false.
        var foundCell = modelController.FindCellInDirection(nextCell, direction, normal, new Vector2Int(Width, Height),
            _currentPosition => modelController.TryGetUnitByCell(_currentPosition, out var otherUnit) && otherUnit != currentUnit);
        if(foundCell == nextCell) {
            return false;
        }
        else {
            nextCell = foundCell;
            return true;
        }
    }

    public Vector2Int FindNextPositionInDirection(Vector2Int fromCell, Vector2Int direction, Vector2Int normal) {
        // An angle of zero means the pit lies straight ahead along direction, at any distance.
        if(Vector2.Angle(SacrificialPit.position - fromCell, direction) == 0) {
            // Pit is in direction; pre-jump and then perform the second check
            var candidateSelected = modelController.FindCellInDirection(fromCell, direction, new Vector2Int(Width, Height));
            if(candidateSelected != fromCell) {
                return candidateSelected;
            }
            // Pit is next cell, return it
            return SacrificialPit.position;
        }
        return modelController.FindCellInDirection(fromCell, direction, normal, new Vector2Int(Width, Height));
    }

    Vector2Int FindOffsetToProspectivePositions(Vector2Int targetCell) {
        // Refreshing first makes topLeftCell current. Example: top-left (1,2) and target (3,2)
        // give offset (2,0); the prospective set is only rebuilt for a non-zero offset.
        RefreshSelectionCornerPoints();
        if(selectedUnits.Count == 0) {
            return Vector2Int.zero;
        }
        var offset = targetCell - topLeftCell;
        if(offset != Vector2Int.zero) {
            _prospectivePositions.Clear();
            _prospectivePositions.UnionWith(modelController.GetProspectivePositions(selectedUnits, offset));
        }
        return offset;
    }

    bool DetermineOverlappingPoints(Vector2Int offset) {
        // Selection bounds before and after the offset; width and height are inclusive, hence +1.
        // Example: bounds (1,1)-(2,2) shifted by (1,0) overlap.
        var srcBounds = new RectInt(topLeftCell.x, topLeftCell.y, bottomRightCell.x - topLeftCell.x + 1, bottomRightCell.y - topLeftCell.y + 1);
        var dstBounds = new RectInt(topLeftCell.x + offset.x, topLeftCell.y + offset.y, bottomRightCell.x - topLeftCell.x + 1, bottomRightCell.y - topLeftCell.y + 1);
        return srcBounds.Overlaps(dstBounds);
    }

    public void MoveUnitsToCell(Vector2Int targetCell, bool replace) {
        // Dropping on the pit moves every selected unit into the pit cell, skipping the validity
        // and offset checks below.
        if(targetCell == SacrificialPit.position) {
            for(int i = 0; i < selectedUnits.Count; i++) {
                modelController.MoveUnit(selectedUnits[i].view, targetCell.x, targetCell.y, true);
            }
            Services.SoundFX.PlayOneShot("move_unit");
            return;
        }
        if(!modelController.IsCellValid(targetCell)) {
            return;
        }
        var offset = FindOffsetToProspectivePositions(targetCell);
        if(offset == Vector2Int.zero) {
            return;
        }
        // Both pooled dictionaries are released below on every path past this point.
        var unitsAndTargets = DictionaryPool<M_Unit, Vector2Int>.Claim();
        var unitsAndOrigins = DictionaryPool<M_Unit, Vector2Int>.Claim();

        // Snapshot of each living team unit's current cell, used to put units back if the move
        // fails.
        for(int i = 0; i < team.unitCount; i++) {
            var unit = team.units[i];
            if(unit.disposed || unit.dead) continue;
            if(modelController.TryGetCellByUnit(unit, out var origin)) {
                unitsAndOrigins[unit] = origin;
            }
            else {
                Debug.LogError($"A unit was not present in unitOrigins dictionary: {unit.classValue}, {unit.item?.name}, {unit.teamIdentity}, {unit.traits}");
            }
        }

        var selectedBackup = ListPool<M_Unit>.Claim(selectedUnits);
        // Iterates backwards so RemoveAt keeps the remaining indexes valid. Units that may not
        // move are dropped from the selection and deselected; the rest are mapped to their target
        // cell.
        for(int i = selectedUnits.Count - 1; i >= 0; i--) {
            var unit = selectedUnits[i];
            if(!modelController.IsMoveAllowed(unit, offset, selectedUnits, _prospectivePositions, out var unitOrigin)) {
                selectedUnits.RemoveAt(i);
                unit.view.Deselect();
                continue;
            }
            unitsAndTargets[unit] = unitOrigin;
        }

        var overlappingPoints = DetermineOverlappingPoints(offset);
        // MoveUnits receives selectedUnits by ref and may change it.
        bool moveSuccess = modelController.MoveUnits(ref selectedUnits, unitsAndTargets, replace, overlappingPoints);
        if(!moveSuccess) {
            // On failure every team unit is taken off the grid first, so restoring origins cannot
            // collide with stale entries.
            for(int i = team.units.Count - 1; i >= 0; i--) {
                modelController.RemoveUnit(team.units[i]);
            }
            for(int i = team.units.Count - 1; i >= 0; i--) {
                var unit = team.units[i];
                if(unit.disposed || unit.dead || !unitsAndOrigins.ContainsKey(unit)) continue;
                // Every living unit found in the loop above is re-registered at its recorded
                // origin.
                modelController.RegisterUnit(unit, unitsAndOrigins[unit], unit.cellSize, true);
                modelController.MoveUnit(unit.view, unitsAndOrigins[unit].x, unitsAndOrigins[unit].y);
            }
        }
        DictionaryPool<M_Unit, Vector2Int>.Release(unitsAndOrigins);
        DictionaryPool<M_Unit, Vector2Int>.Release(unitsAndTargets);
        // The sound and the movedUnit trigger fire only for a successful move that kept at least
        // one unit.
        if(moveSuccess && selectedUnits.Count > 0) {
            Services.SoundFX.PlayOneShot("move_unit");
            session.triggers.Set(M_SessionTriggers._movedUnit, true);
        }
        // If every unit was dropped, the pre-move selection is restored so the player does not
        // lose it.
        if(selectedUnits.Count == 0) {
            for(int i = 0; i < selectedBackup.Count; i++) {
                selectedUnits.Add(selectedBackup[i]);
            }
        }
        ListPool<M_Unit>.Release(selectedBackup);

        RefreshSelectionCornerPoints();
        HighlightSelectedUnits();
    }

    M_Unit FindTopLeftSelectedUnit() {
        // find top left of all selections
        M_Unit topLeftUnit = null;

        // Starts at MaxValue so the first unit found on the grid always becomes the candidate.
        topLeftCell = new Vector2Int(int.MaxValue, int.MaxValue);
        for(int i = 0; i < selectedUnits.Count; i++) {
            var unit = selectedUnits[i];
            if(unit.disposed) continue;

            if(IsDispositionStage) {
                // discern based on dungeon disposition
                if(!modelController.TryGetCellByUnit(unit, out var cell)) {
                    continue;
                }
                // A cell replaces the candidate unless it is at or beyond it on both axes, so the
                // result depends on order. Example: (3,0) then (0,3) ends on (0,3).
                if(cell.x >= topLeftCell.x && cell.y >= topLeftCell.y) {
                    continue;
                }
                topLeftCell = cell;
                topLeftUnit = unit;
            }
            else {
                // discern based on world coordinates
                if(topLeftUnit == null) {
                    topLeftUnit = unit;
                    continue;
                }
                var candidatePos = unit.view.tr.position;
                var chosenPos = topLeftUnit.view.tr.position;
                // World y is flipped to distance from the grid's top edge. The unit with the
                // smallest x + y wins, and ties keep the earlier unit.
                candidatePos = new Vector3(candidatePos.x, Height * CELL_SIZE - candidatePos.y, 0);
                chosenPos = new Vector3(chosenPos.x, Height * CELL_SIZE - chosenPos.y, 0);
                // now vectors start at top left
                if(candidatePos.x + candidatePos.y >= chosenPos.x + chosenPos.y) {
                    continue;
                }
                topLeftUnit = unit;
            }
        }
        return topLeftUnit;
    }
    public void RefreshSelectionCornerPoints() {
        // Extreme starting values let the first kept unit set both corners. An empty selection
        // leaves them at these values.
        topLeftCell = new Vector2Int(int.MaxValue, int.MaxValue);
        bottomRightCell = new Vector2Int(int.MinValue, int.MinValue);

        for(int i = selectedUnits.Count - 1; i >= 0; i--) {
            var unit = selectedUnits[i];
            Vector2Int topLeft = default;
            // Disposed units are always removed. In the disposition stage, enemies and units not
            // on the grid are also removed and their highlight is reset. In other stages the
            // lookup is skipped, so topLeft stays (0,0).
            if(unit.disposed || (IsDispositionStage && (unit.teamIdentity == Team.Enemy || !modelController.TryGetCellByUnit(unit, out topLeft)))) {
                unit.dungeonController.ResetHighlight();
                selectedUnits.RemoveAt(i);
                continue;
            }
            // A unit covers a cellSize square. Example: cellSize 2 at (4,1) gives bottom-right
            // (5,2).
            var size = Vector2Int.one * (unit.cellSize - 1);

            topLeftCell = Vector2Int.Min(topLeftCell, topLeft);
            bottomRightCell = Vector2Int.Max(bottomRightCell, topLeft + size);
        }
    }

    public void SelectUnitAtCell(Vector2Int cell) {
        ClearSelection();
        // If the cell is empty, the selection stays empty and SelectMainUnit falls back to the
        // player's current unit.
        if(modelController.TryGetUnitByCell(cell, out var unit)) {
            selectedUnits.Add(unit);
        }
        SelectMainUnit();
    }

    public bool SelectUnitNearPoint(Vector3 point) {
        // Search radius is 8 world units. The hit whose nearest edge point is closest wins, and
        // the result is whatever that selector's left-click handler returns.
        var hitCount = Physics2D.OverlapCircleNonAlloc(point, CELL_SIZE / 3f, hits, V_Unit.unitSelectorsMask);
        if(hitCount == 0) {
            return false;
        }

        int closest = 0;
        float bestDistance = float.PositiveInfinity;
        for(int i = 0; i < hitCount; i++) {
            var distance = ((Vector2)point - hits[i].ClosestPoint(point)).sqrMagnitude;
            if(distance < bestDistance) {
                bestDistance = distance;
                closest = i;
            }
        }

        return hits[closest].GetComponent<V_UnitSelector>().OnLeftClick(null);
    }

    public void SelectMainUnit() {
        if(selectedUnits.Count == 0) {
            // An empty selection adopts the player's selected unit only if it is a living,
            // undisposed ally; otherwise nothing changes.
            if(player.selected != null && !player.selected.disposed && player.selected.teamIdentity == Team.Ally && !player.selected.dead) {
                selectedUnits.Add(player.selected);
            }
            else {
                return;
            }
        }

        _isSelecting = true;
        C_Player delegateController = player.controller;
        // A single unit is passed as is; a group passes its top-left unit.
        delegateController.Select(selectedUnits.Count == 1 ? selectedUnits[0] : FindTopLeftSelectedUnit());
        _isSelecting = false;

        HighlightSelectedUnits();
        RefreshSelectionCornerPoints();
    }

    public void SelectBoundedUnits(Bounds bounds) {
        selectedUnits.Clear();
        if(IsDispositionStage) {
            // In the disposition stage the world bounds are shifted into the layout's local space;
            // other stages pass world bounds unchanged.
            bounds.center = bounds.center - (Vector3)_trPos;
            modelController.GetBoundedUnits(bounds, selectedUnits);
        }
        else {
            modelController.GetBoundedUnitPositions(bounds, selectedUnits);
        }
    }

    public void RemoveSacrificedUnitsFromSelection() {
        for(int i = selectedUnits.Count - 1; i >= 0; i--) {
            var unit = selectedUnits[i];
            // Only the selection changes here; unlike RemoveDeadUnitsFromSelection, the grid keeps
            // these units.
            if(unit.disposed || unit.toBeSacrificed) {
                selectedUnits.RemoveAt(i);
            }
        }
    }
    public void RemoveDeadUnitsFromSelection() {
        for(int i = selectedUnits.Count - 1; i >= 0; i--) {
            var unit = selectedUnits[i];
            if(unit.disposed || unit.dead) {
                modelController.RemoveUnit(unit);
                selectedUnits.RemoveAt(i);
            }
        }
    }

    public void ClearSelection() {
        ClearHighlighting();
        selectedUnits.Clear();
    }

    public void SelectFirstInClass(Class @class) {
        var session = Global.Root.session;
        // Nothing happens if the player's current unit is already of this class; otherwise the
        // first team unit of the class is selected through Services.Player.
        if(session.player.selected != null && session.player.selected.classValue == @class) {
            return;
        }
        var units = session.team.units;
        for(int i = 0; i < units.Count; i++) {
            if(units[i].classValue == @class) {
                Services.Player.Select(units[i]);
                break;
            }
        }
    }

    public void HighlightClass(Class @class, bool alsoSelect = false) {
        var unitsByClass = ListPool<M_Unit>.Claim();
        Global.Root.session.team.GetUnitsByClass(@class, unitsByClass);
        // When selecting, an empty class leaves the current selection untouched; without
        // alsoSelect, highlights are still cleared.
        if(unitsByClass.Count == 0 & alsoSelect) {
            ListPool<M_Unit>.Release(unitsByClass);
            return;
        }

        if(alsoSelect) {
            ClearSelection();
        }

        // Should reset highlight of all previously selected units
        ClearHighlighting();

        for(int i = 0; i < unitsByClass.Count; i++) {
            if(alsoSelect) {
                selectedUnits.Add(unitsByClass[i]);
            }
            unitsByClass[i].dungeonController.Highlight();
        }

        if(alsoSelect) {
            // The class's units become the selection, and their top-left unit becomes the player's
            // selected unit.
            SelectMainUnit();
        }
        ListPool<M_Unit>.Release(unitsByClass);
    }
    #endregion

    #region Coordinates
    public Vector2Int WorldCoordsToCell(Vector2 point) {
        var localCoords = point - _trPos;
        // Casting before dividing truncates toward zero. Example: offset (0,0), point (50,-30)
        // gives (2,1); an x of -10 also yields 0.
        var x = (int)localCoords.x / CELL_SIZE;
        var y = -((int)localCoords.y) / CELL_SIZE;
        return new Vector2Int(x, y);
    }
    public Vector2 CellToWorldCoords(Vector2Int cell) {
        return (Vector2)CellToLocalCoords(cell) + _trPos;
    }
    public Vector3 CellToLocalCoords(Vector2Int cell) {
        // Returns the cell's centre, the inverse of WorldCoordsToCell for points inside the grid.
        return new Vector3((cell.x + 0.5f) * CELL_SIZE, -(cell.y + 0.5f) * CELL_SIZE, 0);
    }
    #endregion
}
