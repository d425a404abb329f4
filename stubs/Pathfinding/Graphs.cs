// Stand-in for A* Pathfinding Project's graphs: NavGraph and GridGraph (a 2D grid in the XY plane, walkability from
// Physics2D colliders), nearest-node queries (NNConstraint, NNInfo) and GraphMask.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public abstract class NavGraph
    {
        public string name;
        public uint graphIndex { get; internal set; }
        public AstarPath active => AstarPath.active;

        public abstract void GetNodes(Action<GraphNode> action);

        public int CountNodes()
        {
            var count = 0;
            GetNodes(node => count++);
            return count;
        }

        protected internal abstract void ScanInternal();

        // Rechecks the walkability of the nodes that the bounds touch.
        protected internal abstract void UpdateArea(Bounds bounds);

        public NNInfo GetNearest(Vector3 position, NNConstraint constraint = null) => GetNearestForce(position, constraint);

        // The nearest node that the constraint accepts (no distance limit).
        public virtual NNInfo GetNearestForce(Vector3 position, NNConstraint constraint)
        {
            return new NNInfo(NearestNode(position, constraint == null ? null : constraint.Suitable, out _));
        }

        // The nearest node that accept takes (any node when null), and its squared distance (infinity when none).
        internal GraphNode NearestNode(Vector3 position, Func<GraphNode, bool> accept, out float sqrDistance)
        {
            GraphNode best = null;
            var bestDistance = float.PositiveInfinity;
            GetNodes(node =>
            {
                if (accept != null && !accept(node))
                    return;
                var d = ((Vector3)node.position - position).sqrMagnitude;
                if (d < bestDistance)
                {
                    bestDistance = d;
                    best = node;
                }
            });
            sqrDistance = bestDistance;
            return best;
        }
    }

    public enum NumNeighbours
    {
        Four,
        Eight,
        Six,
    }

    public enum ColliderType
    {
        Sphere,
        Capsule,
        Ray,
    }

    // How a grid graph decides walkability: a node is unwalkable when a 2D collider of the mask overlaps the circle of
    // diameter (in nodes) around its centre.
    public class GraphCollision
    {
        public bool collisionCheck = true;
        /// <summary>
        /// Check never reads type: every node is tested with a 2D circle, whereas in the library
        /// the collider type chooses the shape of the test.
        /// </summary>
        public ColliderType type = ColliderType.Sphere;
        public float diameter = 1f;
        public LayerMask mask = 1;

        public bool Check(Vector3 position, float nodeSize)
        {
            if (!collisionCheck)
                return true;
            return Physics2D.OverlapCircle(position, diameter * nodeSize * 0.5f, mask) == null;
        }
    }

    public class GridGraph : NavGraph
    {
        public int width;
        public int depth;
        public float nodeSize = 1f;
        public Vector3 center;
        public NumNeighbours neighbours = NumNeighbours.Eight;
        // A diagonal step is allowed when one of the two straight neighbours beside it is walkable (else both).
        public bool cutCorners = true;
        public GraphCollision collision = new GraphCollision();
        public GridNode[] nodes;

        public Vector2 size => new Vector2(width * nodeSize, depth * nodeSize);

        public void SetDimensions(int width, int depth, float nodeSize)
        {
            this.width = width;
            this.depth = depth;
            this.nodeSize = nodeSize;
        }

        public GridNodeBase GetNode(int x, int z)
        {
            if (nodes == null || x < 0 || z < 0 || x >= width || z >= depth)
                return null;
            return nodes[z * width + x];
        }

        public override void GetNodes(Action<GraphNode> action)
        {
            if (nodes == null)
                return;
            foreach (var node in nodes)
                action(node);
        }

        public Vector3 GridToWorld(float x, float z)
        {
            return center + new Vector3((x + 0.5f - width * 0.5f) * nodeSize, (z + 0.5f - depth * 0.5f) * nodeSize, 0f);
        }

        // Graph space: node (x, z) spans [x, x+1) x [z, z+1).
        Vector2 WorldToGrid(Vector3 position)
        {
            return new Vector2((position.x - center.x) / nodeSize + width * 0.5f, (position.y - center.y) / nodeSize + depth * 0.5f);
        }

        protected internal override void ScanInternal()
        {
            foreach (var old in nodes ?? Array.Empty<GridNode>())
                old.Destroyed = true;
            nodes = new GridNode[Math.Max(0, width * depth)];
            for (var z = 0; z < depth; z++)
            {
                for (var x = 0; x < width; x++)
                {
                    var node = new GridNode(this, z * width + x);
                    var world = GridToWorld(x, z);
                    node.position = (Int3)world;
                    node.Walkable = collision.Check(world, nodeSize);
                    nodes[z * width + x] = node;
                }
            }
            FloodFill();
        }

        protected internal override void UpdateArea(Bounds bounds)
        {
            if (nodes == null)
                return;
            bounds.Expand(collision.diameter * nodeSize);
            var rect = GetRectFromBounds(bounds);
            for (var z = rect.ymin; z <= rect.ymax; z++)
                for (var x = rect.xmin; x <= rect.xmax; x++)
                {
                    var node = nodes[z * width + x];
                    node.Walkable = collision.Check((Vector3)node.position, nodeSize);
                }
            FloodFill();
        }

        // The rectangle of node coordinates whose centres the bounds cover, clamped to the grid.
        public IntRect GetRectFromBounds(Bounds bounds)
        {
            var min = WorldToGrid(bounds.min);
            var max = WorldToGrid(bounds.max);
            var rect = new IntRect(Mathf.RoundToInt(min.x - 0.5f), Mathf.RoundToInt(min.y - 0.5f), Mathf.RoundToInt(max.x - 0.5f), Mathf.RoundToInt(max.y - 0.5f));
            return IntRect.Intersection(rect, new IntRect(0, 0, width - 1, depth - 1));
        }

        // Fills buffer with the nodes of the rectangle (row by row) and returns how many.
        public int GetNodesInRegion(IntRect rect, GridNodeBase[] buffer)
        {
            rect = IntRect.Intersection(rect, new IntRect(0, 0, width - 1, depth - 1));
            if (nodes == null || !rect.IsValid())
                return 0;
            if (rect.Area > buffer.Length)
                throw new ArgumentException($"Buffer is too small: {rect.Area} nodes, buffer of {buffer.Length}");
            var count = 0;
            for (var z = rect.ymin; z <= rect.ymax; z++)
                for (var x = rect.xmin; x <= rect.xmax; x++)
                    buffer[count++] = nodes[z * width + x];
            return count;
        }

        public override NNInfo GetNearestForce(Vector3 position, NNConstraint constraint)
        {
            if (nodes == null || nodes.Length == 0)
                return new NNInfo(null);
            var g = WorldToGrid(position);
            var direct = nodes[Mathf.Clamp((int)Math.Floor(g.y), 0, depth - 1) * width + Mathf.Clamp((int)Math.Floor(g.x), 0, width - 1)];
            if (constraint == null || constraint.Suitable(direct))
                return new NNInfo(direct);
            return base.GetNearestForce(position, constraint);
        }

        static readonly int[] dx = { 0, 1, 0, -1, 1, 1, -1, -1 };
        static readonly int[] dz = { -1, 0, 1, 0, -1, 1, 1, -1 };

        // Calls action(neighbour, step cost in Int3 units) for the walkable neighbours a walkable node connects to.
        public void GetNeighbours(GridNode node, Action<GridNode, int> action)
        {
            if (!node.Walkable || node.Destroyed)
                return;
            var x = node.XCoordinateInGrid;
            var z = node.ZCoordinateInGrid;
            var straight = (int)Math.Round(nodeSize * Int3.FloatPrecision);
            for (var i = 0; i < 4; i++)
            {
                var n = GetNode(x + dx[i], z + dz[i]);
                if (n != null && n.Walkable)
                    action((GridNode)n, straight);
            }
            // Any setting other than Four gives the eight square-grid neighbours, and this
            // includes Six; in the library Six means hexagonal connections.
            if (neighbours == NumNeighbours.Four)
                return;
            var diagonal = (int)Math.Round(nodeSize * Int3.FloatPrecision * 1.41421356);
            for (var i = 4; i < 8; i++)
            {
                var n = GetNode(x + dx[i], z + dz[i]);
                if (n == null || !n.Walkable)
                    continue;
                var a = GetNode(x + dx[i], z);
                var b = GetNode(x, z + dz[i]);
                var aOk = a != null && a.Walkable;
                var bOk = b != null && b.Walkable;
                if (cutCorners ? (aOk || bOk) : (aOk && bOk))
                    action((GridNode)n, diagonal);
            }
        }

        // Numbers the connected components of walkable nodes (Area), so unreachable targets fail at once.
        void FloodFill()
        {
            foreach (var node in nodes)
                node.Area = 0;
            uint area = 0;
            var stack = new Stack<GridNode>();
            foreach (var start in nodes)
            {
                if (!start.Walkable || start.Area != 0)
                    continue;
                area++;
                start.Area = area;
                stack.Push(start);
                while (stack.Count > 0)
                {
                    GetNeighbours(stack.Pop(), (n, cost) =>
                    {
                        if (n.Area != 0)
                            return;
                        n.Area = area;
                        stack.Push(n);
                    });
                }
            }
        }
    }

    public class NNConstraint
    {
        public GraphMask graphMask = GraphMask.everything;
        public bool constrainArea;
        public int area = -1;
        public bool constrainWalkability = true;
        public bool walkable = true;
        public bool constrainTags = true;
        public int tags = -1;
        public bool constrainDistance = true;

        public static NNConstraint Default => new NNConstraint();

        public static NNConstraint None => new NNConstraint
        {
            constrainWalkability = false,
            constrainArea = false,
            constrainTags = false,
            constrainDistance = false,
        };

        public virtual bool SuitableGraph(int graphIndex, NavGraph graph) => graphMask.Contains(graphIndex);

        public virtual bool Suitable(GraphNode node)
        {
            if (constrainWalkability && node.Walkable != walkable)
                return false;
            if (constrainArea && area >= 0 && node.Area != area)
                return false;
            if (constrainTags && ((tags >> (int)node.Tag) & 1) == 0)
                return false;
            return true;
        }
    }

    public struct NNInfo
    {
        public readonly GraphNode node;
        public readonly Vector3 position;

        public NNInfo(GraphNode node)
        {
            this.node = node;
            // position is always the node's centre here, or positive infinity when there is no
            // node, whereas the library's NNInfo.position is the closest point on the node to the
            // position queried.
            position = node != null ? (Vector3)node.position : Vector3.positiveInfinity;
        }
    }

    // A set of graph indices, as bits.
    public struct GraphMask
    {
        public int value;

        public GraphMask(int value)
        {
            this.value = value;
        }

        public static GraphMask everything => new GraphMask(-1);

        public bool Contains(int graphIndex) => ((value >> graphIndex) & 1) != 0;

        public static GraphMask FromGraph(NavGraph graph) => new GraphMask(1 << (int)graph.graphIndex);

        // The mask of the first graph of that name of AstarPath.active (empty when there is none).
        public static GraphMask FromGraphName(string graphName)
        {
            var graph = AstarPath.active?.data.FindGraph(g => g.name == graphName);
            return graph == null ? new GraphMask(0) : FromGraph(graph);
        }

        public override string ToString() => value.ToString();
    }
}
