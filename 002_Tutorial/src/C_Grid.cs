/*
 * Keeps a grid of cell centres over the current room's walkable area and finds the nearest free
 * spot for a unit. Get caches one grid per name and cell size in the session and calls Init, which
 * rebuilds the grid's size and position only when the current room has changed. GetFreePosition
 * clears the grid, then marks a circle around each other unit in the given lists that is not dead
 * or hidden, using Occupy. GetClosestCell then searches outward from the desired cell in
 * diamond-shaped rings. Free only removes a recorded circle and sets dirty, so occupancy is
 * rebuilt from the remaining circles at the next search.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Newtonsoft.Json;

public class C_Grid
{
    [JsonProperty] int cellSize;
    [JsonProperty] bool[] occupied;
    [JsonProperty] Vector3 first;
    /// <summary>
    /// Sits half a cell below and left of first, so that GetCell's truncating division maps each
    /// position to the cell whose centre is nearest.
    /// </summary>
    [JsonProperty] Vector3 corner;
    [JsonProperty] int width;
    [JsonProperty] int height;
    /// <summary>
    /// Has no JsonProperty, so it starts null after loading and the first Init always recomputes
    /// the geometry.
    /// </summary>
    M_Room currentRoom;
    /// <summary>
    /// Set by Free and cleared by Recreate or Clear; while it is true, occupied is out of date with
    /// set.
    /// </summary>
    [JsonProperty] bool dirty = false;

    /// <summary>
    /// The session holds a dictionary per name keyed by cell size, so two callers that ask for the
    /// same name and size share one instance and its occupancy.
    /// </summary>
    public static C_Grid Get(string name, int cellSize)
    {
        if (!Global.Root.session.grids.TryGetValue(name, out var cache))
        {
            cache = new Dictionary<int, C_Grid>();
            Global.Root.session.grids.Add(name, cache);
        }

        if (!cache.TryGetValue(cellSize, out var grid))
        {
            grid = new C_Grid(cellSize);
            cache.Add(cellSize, grid);
        }

        // Runs on every lookup, including a cache hit, so a grid fetched after a room change
        // always matches the new room.
        grid.Init();

        return grid;
    }

    public C_Grid(int _cellSize)
    {
        cellSize = _cellSize;
    }

    public void Init()
    {
        var room = Global.Root.session.rooms.current;

        if (currentRoom == room)
        {
            return;
        }

        currentRoom = room;

		// Both corners of the room's walkable bounds are snapped to the nearest node of the first
		// pathfinding graph, so the grid starts and ends on walkable nodes.
		var min = CS_Paths.graphs[0].GetNearestForce(room.view.walkableBounds.min, Pathfinding.NNConstraint.Default);
        var max = CS_Paths.graphs[0].GetNearestForce(room.view.walkableBounds.max, Pathfinding.NNConstraint.Default);
        var start = (Vector3)min.node.position;
        var end = (Vector3)max.node.position;

        // The cast through Vector2 drops z, so every cell centre lies at z = 0.
        first = (Vector2)start;
        corner = first - new Vector3(cellSize / 2f, cellSize / 2f);

        var wh = end - start;
        // Counts cells including both ends, e.g. a span of 95 with cellSize 10 gives (int)9.5 + 1
        // = 10 columns.
        width = (int)(wh.x / cellSize) + 1;
        height = (int)(wh.y / cellSize) + 1;

        // The old array is reused when the cell count is unchanged, and replaced only when it
        // differs.
        if (occupied == null || occupied.Length != width * height)
        {
            occupied = new bool[width * height];
        }
    }

    /// <summary>
    /// Holds every circle passed to Occupy as (x, y, z, radius), so Recreate can replay them after
    /// Free.
    /// </summary>
    [JsonConverter(typeof(HashSetConverter<Vector4>))]
    [JsonProperty] HashSet<Vector4> set = new HashSet<Vector4>();

    /// <summary>
    /// A static two-slot buffer shared by every grid, only large enough to tell the unit's own
    /// collider from one other hit.
    /// </summary>
    static Collider2D[] overlaps = new Collider2D[2];

    /// <summary>
    /// sizeFunc(other, unit) supplies the clearance radius for each pair, in place of the summed
    /// pixel sizes used by the other overload.
    /// </summary>
    public Vector3 GetFreePosition(M_Unit unit, Vector3 desiredPosition, Func<M_Unit, M_Unit, float> sizeFunc, params IList<M_Unit>[] lists)
    {
        Clear();

        for (int i = 0; i < lists.Length; i++)
        {
            for (int j = lists[i].Count - 1; j >= 0; j--)
            {
                var other = lists[i][j];

                if (other == unit || other.dead || other.hidden)
                {
                    continue;
                }

                Occupy(other.view.tr.position, sizeFunc(other, unit));
            }
        }

        // If no cell is found, Item1 is desiredPosition unchanged.
        return GetClosestCell(desiredPosition).Item1;
    }

    public Vector3 GetFreePosition(M_Unit unit, Vector3 desiredPosition, params IList<M_Unit>[] lists)
    {
        // Fast path: when the circle at the desired spot overlaps fewer than two colliders and
        // slot 0 is the unit's own collider or empty, the spot is used as is and the grid is not
        // touched.
        if (Physics2D.OverlapCircleNonAlloc(desiredPosition, unit.pixelSize, overlaps, V_Unit.defaultWithUnitsMask) < 2)
        {
            if (overlaps[0] == unit.view.col || overlaps[0] == null)
            {
                return desiredPosition;
            }
        }

        Clear();

        for (int i = 0; i < lists.Length; i++)
        {
            for (int j = lists[i].Count - 1; j >= 0; j--)
            {
                var other = lists[i][j];

                if (other == unit || other.dead || other.hidden)
                {
                    continue;
                }

                // Each blocker's circle has a radius of both units' sizes added, so any cell
                // centre outside it can hold the unit without touching that blocker.
                Occupy(other.view.tr.position, unit.pixelSize + other.pixelSize);
            }
        }

        return GetClosestCell(desiredPosition).Item1;
    }

	/// <summary>
	/// Returns the point and whether it is usable; with emptyOnly false the occupancy is ignored
	/// and only the margin applies.
	/// </summary>
	public (Vector3, bool) GetClosestCell(Vector3 position, int radius = 0, bool emptyOnly = true)
    {
        if (dirty)
        {
            Recreate();
        }

        var (ix, iy) = GetCell(position);

        // The world-space margin becomes whole cells; radius 25 with cellSize 10 gives 2, so only
        // columns 2 to width-3 and rows 2 to height-3 count as valid.
        radius /= cellSize;

        // A free starting cell returns the exact input position, not the cell centre.
        if (IsCellValid(ix, iy, radius) && !IsCellOccupied(ix, iy))
        {
            return (position, true);
        }

        int dim = Mathf.Max(width, height);

        // Each pass checks the cells at Manhattan distance rad, so the nearest free cell is chosen
        // by |dx| + |dy|, not by straight-line distance. Going up to width + height rings covers
        // the whole grid from any start.
        for (int rad = 1; rad <= dim + Mathf.Min(width, height); rad++)
        {
            // For rad 3, edge is 1, and the passes produce offsets (2,1), (1,2), (3,0) and (0,3),
            // each with all four sign pairs; this covers the whole ring from near the diagonal out
            // to the axes.
            int edge = (rad / 2);
            for (int dimr = 0; dimr <= rad - edge; dimr++)
            {
                for (int s1 = 1; s1 >= -1; s1 -= 2)
                {
                    for (int s2 = 1; s2 >= -1; s2 -= 2)
                    {
                        if (dimr > 0 && edge + dimr <= rad)
                        {
                            int _ix = ix + (rad - edge - dimr) * s1;
                            int _iy = iy + (edge + dimr) * s2;
                            if (IsCellValid(_ix, _iy, radius) && (!emptyOnly || !IsCellOccupied(_ix, _iy)))
                            {
                                // A found cell is returned as its centre, snapped to the grid.
                                return (first + new Vector3(_ix * cellSize, _iy * cellSize), true);
                            }
                        }

                        int __ix = ix + (rad - edge + dimr) * s1;
                        int __iy = iy + (edge - dimr) * s2;
                        if (dimr <= edge && IsCellValid(__ix, __iy, radius) && (!emptyOnly || !IsCellOccupied(__ix, __iy)))
                        {
                            return (first + new Vector3(__ix * cellSize, __iy * cellSize), true);
                        }
                    }
                }
            }
        }

		// No valid cell exists in the grid, so the caller gets its own position back with false.
		return (position, false);
    }

    /// <summary>
    /// Records the circle, then walks a square spiral of cells around the centre cell and marks
    /// those whose centres lie inside the circle.
    /// </summary>
    public void Occupy(Vector3 position, float radius)
    {
        set.Add(new Vector4(position.x, position.y, position.z, radius));

        var (ix, iy) = GetCell(position);

        // The side length is rounded up to an odd number so the square is centred on the cell:
        // radius 15 with cellSize 10 gives 3, so 9 cells; radius 20 gives 4 | 1 = 5, so 25 cells.
        int count = Mathf.CeilToInt(radius * 2f / cellSize) | 1;
        count *= count;

		int dx = 1;
        int dy = 0;
        int segmentLength = 1;

        // Starting one step back means the first step lands on offset (0,0), the centre cell
        // itself.
        int x = 0 - dx;
        int y = 0 - dy;

        int segmentPassed = -1;

        for (int i = 0; i < count; ++i) {
            x += dx;
            y += dy;
            ++segmentPassed;

            if (segmentPassed == segmentLength)
            {
                segmentPassed = 0;

                // 'rotate' directions
                var buffer = dx;
                dx = -dy;
                dy = buffer;

                // increase segment length if necessary
                if (dy == 0)
                {
                    ++segmentLength;
                }
            }

            int _ix = ix + x;
            int _iy = iy + y;

            if (!IsCellValid(_ix, _iy))
            {
                continue;
            }

            var fx = first.x + _ix * cellSize;
            var fy = first.y + _iy * cellSize;
            var dx2 = fx - position.x;
            var dy2 = fy - position.y;
            var mag = Mathf.Sqrt(dx2 * dx2 + dy2 * dy2);

            // The square is only a bound; this distance test trims it to the circle.
            if (mag > radius)
            {
                continue;
            }

            occupied[_iy * width + _ix] = true;
        }
    }

    /// <summary>
    /// Removal needs exactly the values given to Occupy; otherwise nothing is removed, but the grid
    /// is still marked dirty.
    /// </summary>
    public void Free(Vector3 position, float radius)
    {
        set.Remove(new Vector4(position.x, position.y, position.z, radius));
        dirty = true;
    }

    /// <summary>
    /// Clears every cell and replays each recorded circle.
    /// </summary>
    void Recreate()
    {
        Array.Clear(occupied, 0, occupied.Length);

        foreach (var row in set)
        {
            Occupy(new Vector3(row.x, row.y, row.z), row.w);
        }

        dirty = false;
    }

    /// <summary>
    /// Centres of the four outermost cells, not the edges of the area they cover.
    /// </summary>
    public (Vector3 BottomLeftCorner, Vector3 TopLeftCorner, Vector3 BottomRightCorner, Vector3 TopRightCorner) GetCorners()
    {
        return (first, first + new Vector3(0, (height - 1) * cellSize), first + new Vector3((width - 1) * cellSize, 0), first + new Vector3((width - 1) * cellSize, (height - 1) * cellSize));
    }

    public Vector3[] GetCornersAsArray()
    {
        return new Vector3[] { first, first + new Vector3(0, (height - 1) * cellSize), first + new Vector3((width - 1) * cellSize, 0), first + new Vector3((width - 1) * cellSize, (height - 1) * cellSize) };
    }

    bool IsCellValid(int ix, int iy)
    {
        return ix >= 0 && ix < width && iy >= 0 && iy < height;
    }

    bool IsCellValid(int ix, int iy, int radius)
    {
        return ix >= radius && ix < width - radius && iy >= radius && iy < height - radius;
    }

    bool IsCellOccupied(int ix, int iy)
    {
        // Cells are stored row by row; callers check IsCellValid first because this does no bounds
        // check.
        return occupied[iy * width + ix];
    }

    (int, int) GetCell(Vector3 position)
    {
        float dx = position.x - corner.x;
        float dy = position.y - corner.y;

        // Casting to int truncates toward zero rather than flooring.
        return ((int)(dx / cellSize), (int)(dy / cellSize));
    }

    /// <summary>
    /// Unlike Free, this drops every recorded circle as well as the occupancy.
    /// </summary>
    public void Clear()
    {
        Array.Clear(occupied, 0, occupied.Length);
        set.Clear();
        dirty = false;
    }
}
