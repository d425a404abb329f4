/*
 * Grows the room grid and builds the room list. Generate seeds a room at the origin, then
 * repeatedly draws a weighted random open cell, which MaybeMakeRoom keeps only if the square
 * limits hold. Adjust and CloseLoops then reshape the grid, and CreateRooms turns every Yes cell
 * into a graph node with neighbour lists for InitRooms and PositionRooms. grid holds every known
 * cell and openPositions the candidate cells. weightedPositions is rebuilt after each change,
 * because weights depend on neighbour counts.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class LevelGenerator
{
    /// <summary>
    /// This order sets the order of each room's neighbors and neighborDirections lists.
    /// </summary>
    private static readonly Direction[] directions = new[]
    {
        Direction.Left, Direction.Up, Direction.Right, Direction.Down
    };

    /// <summary>
    /// Column labels for GetName, 52 in all.
    /// </summary>
    private static readonly string letters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";

    //generation params
    public int leftBorder, rightBorder, topBorder, bottomBorder;
    /// <summary>
    /// Largest Manhattan distance of any cell added through AddOpenPosition, read by
    /// RoomNode.weight.
    /// </summary>
    public int maxDistance;

    private WeightedList<Vector2Int> weightedPositions;
    public List<RoomNode> rooms;

    private int currentSquares;

    public Dictionary<Vector2Int, RoomNode> grid;
    private List<Vector2Int> openPositions;

    //generate
    //the dungeon is less square-ish near the origin (entry), to give it a more open feel
    public bool Generate()
    {
        //center
        RoomNode center = new RoomNode(Vector2Int.zero, Direction.Right, this)
        {
            state = MakeRoom.Yes
        };
        grid.Add(Vector2Int.zero, center);

        //not setting the center to ignore neighbors, the others can use it as a neighbor in their calcs
        for (int i = 0; i < directions.Length; i++)
        {
            AddOpenPosition(Utils.Neighbor(center.pos, directions[i]), directions[i]);
        }

        WeighPositions();

        int newNum = 1;
        // newNum counts the origin room, so this loop adds num - 1 more. A rejected cell is
        // dropped from the open list and the loop draws again.
        while (newNum < parameters.num)
        {
            Vector2Int ele = weightedPositions.GetRandomElement();

            bool valid = MaybeMakeRoom(ele);

            //start over if it's not a new room
            if (!valid)
                continue;

            newNum += 1;
        }

        Adjust();

        CloseLoops();

        CalculateBorders();

        // Must run before InitRooms, which fills the distances and nexts dictionaries claimed
        // here.
        CreateRooms();

        InitRooms();

        return PositionRooms();
    }

    //create rooms like nodes in a graph
    private void CreateRooms()
    {
        rooms = ListPool<RoomNode>.Claim(parameters.num);
        foreach (RoomNode f in grid.Values)
        {
            if (f.state != MakeRoom.Yes)
                continue;

            rooms.Add(f);

            f.neighbors = ListPool<RoomNode>.Claim(4);
            f.neighborDirections = ListPool<Direction>.Claim(4);
            f.nexts = DictionaryPool<RoomNode, RoomNode>.Claim(parameters.num);
            f.distances = DictionaryPool<RoomNode, int>.Claim(parameters.num);

            for (int i = 0; i < directions.Length; i++)
            {
                if (!grid.TryGetValue(Utils.Neighbor(f.pos, directions[i]), out RoomNode neighbor))
                    continue;

                if (neighbor.state != MakeRoom.Yes)
                    continue;

                f.neighbors.Add(neighbor);
                f.neighborDirections.Add(directions[i]);
            }
        }
    }

    private void Adjust()
    {
        do
        {
            //prune deadends
            List<Vector2Int> deadends = GetDeadends();
            if (deadends.Count <= parameters.maxDeadEnds)
                break;
            // Dead ends come sorted farthest from the origin first, so the farthest one is marked
            // Never.
            Vector2Int deadendPos = deadends[0];
            grid[deadendPos].state = MakeRoom.Never;
            grid[deadendPos].CalculateNeighbors();

            //remove all the nodes that don't have any neighbors
            List<Vector2Int> neighborless = ListPool<Vector2Int>.Claim(grid.Keys);
            // Cells left with no adjacent room are dropped from both grid and openPositions.
            for (int i = 0; i < neighborless.Count; i++)
            {
                if (grid[neighborless[i]].nCount == 0)
                {
                    grid.Remove(neighborless[i]);
                    openPositions.Remove(neighborless[i]);
                }
            }

            ListPool<Vector2Int>.Release(neighborless);

            //fill in new area
            Vector2Int randPosition;
            do
            {
                // With no open cells left, the removed dead end is restored, and both loops end
                // because the outer condition sees an empty list.
                if (openPositions.Count == 0)
                {
                    grid[deadendPos].state = MakeRoom.Yes;
                    grid[deadendPos].CalculateNeighbors();
                    break;
                }

                randPosition = Global.rnd.Element(openPositions);
            } while (!MaybeMakeRoom(randPosition));
        } while (openPositions.Count != 0);
    }

    private void CloseLoops()
    {
        int infBreaker = 0;
        bool cont;
        do
        {
            // The increment before the check allows at most nine passes.
            if (++infBreaker >= 10)
                break;

            cont = true;

            foreach (Vector2Int pos in grid.Keys)
            {
                if (HasRoom(Utils.Neighbor(pos, Direction.Right, Direction.Down)))
                    continue;

                Vector2Int moveToActuallyCloseLoop = Vector2Int.zero;
                int empty = 0;
                // The eight cells of the 3x3 block whose top-left is pos, leaving out its middle
                // (pos.x + 1, pos.y - 1).
                Vector2Int[] positions = new[]
                {
                    pos,
                    new Vector2Int(pos.x + 1, pos.y),
                    new Vector2Int(pos.x + 2, pos.y),
                    new Vector2Int(pos.x, pos.y - 1),
                    new Vector2Int(pos.x + 2, pos.y - 1),
                    new Vector2Int(pos.x, pos.y - 2),
                    new Vector2Int(pos.x + 1, pos.y - 2),
                    new Vector2Int(pos.x + 2, pos.y - 2)
                };
                foreach (Vector2Int p in positions)
                {
                    if (HasRoom(p))
                    {
                        empty += 1;
                    }
                    else
                    {
                        moveToActuallyCloseLoop = p;
                    }
                }

                // empty counts ring cells holding rooms, so 7 means exactly one gap, stored in
                // moveToActuallyCloseLoop. The farthest dead end's room moves into that gap to
                // close the ring, and cont = false requests another pass.
                if (empty == 7)
                {
                    List<Vector2Int> deadendPos = GetDeadends();

                    if (deadendPos.Count > 0)
                    {
                        cont = false;
                        grid[deadendPos[0]].state = MakeRoom.No;
                        grid[moveToActuallyCloseLoop].state = MakeRoom.Yes;
                        grid[deadendPos[0]].CalculateNeighbors();
                        grid[moveToActuallyCloseLoop].CalculateNeighbors();
                    }
                }
            }
        } while (!cont);
    }

    private List<Vector2Int> GetDeadends()
    {
        List<Vector2Int> deadends = new List<Vector2Int>();
        foreach ((Vector2Int key, RoomNode value) in grid)
        {
            // Side effect: every No cell becomes Maybe and rejoins openPositions, so each call
            // gives earlier rejections another chance.
            if (value.state == MakeRoom.No)
            {
                value.state = MakeRoom.Maybe;
                openPositions.Add(key);
            }

            if (value.state != MakeRoom.Yes)
                continue;

            if (value.nCount == 1)
                deadends.Add(key);
        }

        // Farthest from the origin first, so dead ends at distances 3 and 5 come back as [5, 3].
        deadends.Sort((v1, v2) =>
        {
            int v1d = grid[v1].distance;
            int v2d = grid[v2].distance;
            if (v1d > v2d)
                return -1;
            if (v1d < v2d)
                return 1;
            return 0;
        });
        return deadends;
    }

    private void AddOpenPosition(Vector2Int pos, Direction dir = Direction.Right)
    {
        if (grid.ContainsKey(pos))
            return;

        // state is left at its default, Maybe, the enum's first member.
        RoomNode room = new RoomNode(pos, dir, this);
        openPositions.Add(pos);
        grid.Add(pos, room);
        room.CalculateNeighbors();

        maxDistance = Mathf.Max(maxDistance, room.distance);
    }

    private bool MaybeMakeRoom(Vector2Int pos)
    {
        BeforeStep();

        //make the tile a room
        RoomNode node = grid[pos];
        // The cell is tentatively made a room and counts are recomputed, so the checks see it.
        node.state = MakeRoom.Yes;
        node.CalculateNeighbors();

        //check if it can stay that way
        if (MakeChecks())
        {
            //keep that way
            openPositions.Remove(pos);

            //add possible new open positions
            for (int i = 0; i < directions.Length; i++)
            {
                Vector2Int ele = Utils.Neighbor(pos, directions[i]);
                if (HasNode(ele))
                    continue;
                AddOpenPosition(ele, directions[i]);
            }

            node.CalculateNeighbors();
            WeighPositions();
            return true;
        }

        //can't stay that way
        openPositions.Remove(pos);
        // A rejected cell keeps its grid entry, so HasNode still finds it and later growth does
        // not recreate it as a new open cell.
        node.state = MakeRoom.No;
        node.CalculateNeighbors();
        WeighPositions();
        return false;
    }

    private bool MakeChecks()
    {
        if (!CheckSquares())
            return false;

        if (!CheckMultiSquares())
            return false;

        return true;
    }

    private bool CheckNeighborCount()
    {
        bool ret = true;
        foreach (RoomNode node in grid.Values)
        {
            if (node.state != MakeRoom.Yes)
                continue;

            if (node.nCount > 3)
                ret = false;
        }

        return ret;
    }

    private bool CheckSquares()
    {
        if (CalculateSquares() > parameters.maxSquares)
            return false;

        return true;
    }

    private int CalculateSquares()
    {
        int count = 0;

        foreach (RoomNode node in grid.Values)
        {
            if (node.state != MakeRoom.Yes)
                continue;

            // Each 2x2 block of rooms is counted once, from the room that has rooms to its Right,
            // Down and on the diagonal.
            if (HasRoom(Utils.Neighbor(node.pos, Direction.Right)) &&
                HasRoom(Utils.Neighbor(node.pos, Direction.Right, Direction.Down)) &&
                HasRoom(Utils.Neighbor(node.pos, Direction.Down)))
                count += 1;
        }

        return count;
    }

    private bool CheckMultiSquares()
    {
        bool ret = true;
        foreach (RoomNode node in grid.Values)
        {
            if (node.state != MakeRoom.Yes)
                continue;

            // The whole check fails when any room touches more 2x2 blocks than maxSquaresAtOnce.
            if (node.squares > parameters.maxSquaresAtOnce)
                ret = false;
        }

        return ret;
    }

    private void BeforeStep()
    {
        currentSquares = CalculateSquares();
    }

    private bool HasRoom(Vector2Int v)
    {
        return grid.TryGetValue(v, out RoomNode node) && node.state == MakeRoom.Yes;
    }

    private bool HasNode(Vector2Int v)
    {
        return grid.ContainsKey(v);
    }

    private void CalculateBorders()
    {
        foreach (KeyValuePair<Vector2Int, RoomNode> pair in grid)
        {
            if (pair.Value.state != MakeRoom.Yes)
                continue;

            Vector2Int v = pair.Key;

            // Bounds start from the field values, zero on a new generator, and only Yes cells
            // widen them.
            leftBorder = Mathf.Min(leftBorder, v.x);
            bottomBorder = Mathf.Min(bottomBorder, v.y);
            rightBorder = Mathf.Max(rightBorder, v.x);
            topBorder = Mathf.Max(topBorder, v.y);
        }
    }

    private void WeighPositions()
    {
        // Rebuilt from openPositions with each cell's current weight, so it must be redone after
        // every change to neighbour counts.
        weightedPositions = new WeightedList<Vector2Int>(openPositions, pos => grid[pos].weight);
    }

    public void Dispose()
    {
        // Needs CreateRooms to have run, since rooms and each room's collections are claimed
        // there; every pooled collection goes back to its pool.
        for (int i = rooms.Count - 1; i >= 0; i--)
        {
            ListPool<RoomNode>.Release(rooms[i].neighbors);
            ListPool<Direction>.Release(rooms[i].neighborDirections);
            DictionaryPool<RoomNode, RoomNode>.Release(rooms[i].nexts);
            DictionaryPool<RoomNode, int>.Release(rooms[i].distances);
        }

        ListPool<RoomNode>.Release(rooms);

        DictionaryPool<Vector2Int, RoomNode>.Release(grid);
        ListPool<Vector2Int>.Release(openPositions);
    }
}
