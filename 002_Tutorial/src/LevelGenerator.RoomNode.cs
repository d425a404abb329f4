/*
 * Holds one grid cell's state during growth and, once the cell is a room, its graph data:
 * adjacency lists, per-source distances and next hops, and values derived from them.
 * CalculateNeighbors and weight feed the growth step, while InitRoom and GetPath run after the
 * grid is final.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class LevelGenerator
{
    public class RoomNode
    {
        private LevelGenerator gen;

        public MakeRoom state;
        /// <summary>
        /// nCount counts adjacent cells holding rooms, and snCount counts adjacent cells present in
        /// the grid in any state. InitRoom later overwrites nCount with the final neighbour count.
        /// </summary>
        public int nCount;
        public int snCount;
        public Vector2Int pos;
        public int distance;
        public Direction dir;
        public List<RoomNode> neighbors;
        public List<Direction> neighborDirections;

        //
        //pathfinding
        //
        public Dictionary<RoomNode, RoomNode> nexts;
        public Dictionary<RoomNode, int> distances;
        public int passThroughCount;
        public int maxDistance;
        public float averageDistance;
        public float tmpValue;

        public bool articulationPoint;
        public bool deadEnd;

        //
        //rooms
        //
        public RoomType type;

        public RoomNode(Vector2Int _pos, Direction _dir, LevelGenerator _gen)
        {
            pos = _pos;
            dir = _dir;
            gen = _gen;
            // Manhattan distance from the origin room, so (2, -3) gives 5.
            distance = Mathf.Abs(pos.x) + Mathf.Abs(pos.y);
        }

        public void CalculateNeighbors(bool propagate = true)
        {
            nCount = snCount = 0;

            for (int i = 0; i < LevelGenerator.directions.Length; i++)
            {
                Vector2Int next = Utils.Neighbor(pos, LevelGenerator.directions[i]);
                if (gen.HasNode(next))
                {
                    snCount += 1;

                    if (gen.HasRoom(next))
                    {
                        nCount += 1;
                    }

                    // Neighbours recompute without propagating, so their counts see this cell's
                    // new state and the recursion stops after one level.
                    if (propagate)
                        gen.grid[next].CalculateNeighbors(false);
                }
            }
        }

        public int squares
        {
            get
            {
                // Counts the 2x2 blocks of rooms at this cell's four corners, from 0 to 4, without
                // checking this cell's own state. For example, left, up-left and up all being
                // rooms adds one.
                int count = 0;
                if (gen.HasRoom(Utils.Neighbor(pos, Direction.Left)) &&
                    gen.HasRoom(Utils.Neighbor(pos, Direction.Left, Direction.Up)) &&
                    gen.HasRoom(Utils.Neighbor(pos, Direction.Up)))
                    count += 1;
                if (gen.HasRoom(Utils.Neighbor(pos, Direction.Up)) &&
                    gen.HasRoom(Utils.Neighbor(pos, Direction.Up, Direction.Right)) &&
                    gen.HasRoom(Utils.Neighbor(pos, Direction.Right)))
                    count += 1;
                if (gen.HasRoom(Utils.Neighbor(pos, Direction.Right)) &&
                    gen.HasRoom(Utils.Neighbor(pos, Direction.Right, Direction.Down)) &&
                    gen.HasRoom(Utils.Neighbor(pos, Direction.Down)))
                    count += 1;
                if (gen.HasRoom(Utils.Neighbor(pos, Direction.Down)) &&
                    gen.HasRoom(Utils.Neighbor(pos, Direction.Down, Direction.Left)) &&
                    gen.HasRoom(Utils.Neighbor(pos, Direction.Left)))
                    count += 1;

                return count;
            }
        }

        public void InitRoom()
        {
            foreach (int d in distances.Values)
            {
                // distances includes this room at 0. For A in a line A-B-C the sum is 3 over 3
                // entries, giving an average of 1 and a max of 2.
                averageDistance += d;
                maxDistance = Mathf.Max(maxDistance, d);
            }
            averageDistance /= distances.Count;
            nCount = neighbors.Count;
            deadEnd = nCount == 1;
        }

        public List<RoomNode> GetPath(RoomNode end)
        {
            List<RoomNode> path = ListPool<RoomNode>.Claim(8);

            path.Add(this);

            RoomNode next = this;
            // Each nexts[end] is a neighbour one step closer to end, so the walk follows a
            // shortest path and returns it with both ends. end must be reachable, or the
            // dictionary lookup throws.
            while (next != end)
            {
                next = next.nexts[end];
                path.Add(next);
            }

            return path;
        }

        #region Serializing

        public string name
        {
            get { return GetName(gen.leftBorder, gen.topBorder); }
        }

        public string GetName(int leftBorder, int topBorder)
        {
            // Column letters count from leftBorder, and row numbers count down from topBorder
            // starting at 1. With leftBorder -2, topBorder 3 and pos (0, 1) the name is "c3"; the
            // letter table covers 52 columns.
            return string.Format("{0}{1}", letters[pos.x - leftBorder], topBorder - pos.y + 1);
        }

        #endregion

        public float weight
        {
            get
            {
                int bonusDistance = gen.maxDistance - distance;

                // Cells nearer the origin than the farthest known cell get a positive bonus, but
                // nCount dominates. nCount 1, snCount 2 and bonus 3 give 1 + 32 + 24 + 2 = 59,
                // while nCount 2 alone contributes 1024.
                return Mathf.Pow(nCount, 10) + Mathf.Pow(snCount, 5) + bonusDistance * Mathf.Pow(2, bonusDistance) +
                       2;
            }
        }
    }

    public enum MakeRoom
    {
        /// <summary>
        /// Maybe marks an open candidate, No a rejected cell that GetDeadends turns back into
        /// Maybe, Yes a room, and Never a removed dead end that GetDeadends does not reopen.
        /// </summary>
        Maybe,
        No,
        Yes,
        Never
    }
}
