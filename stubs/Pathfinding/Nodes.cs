// Stand-in for A* Pathfinding Project's graph nodes: GraphNode, GridNodeBase, GridNode.
using System;

namespace Pathfinding
{
    public abstract class GraphNode
    {
        static int nextNodeIndex;

        public Int3 position;

        protected GraphNode(NavGraph graph)
        {
            Graph = graph;
            // Indices come from one static counter and are never reused, whereas the library's
            // AstarPath recycles the indices of destroyed nodes.
            NodeIndex = ++nextNodeIndex;
            Walkable = true;
        }

        public NavGraph Graph { get; }
        public int NodeIndex { get; }
        public bool Walkable { get; set; }
        public uint Tag { get; set; }
        public uint Penalty { get; set; }
        // The connected component of walkable nodes this node belongs to (0: unwalkable).
        public uint Area { get; internal set; }
        public bool Destroyed { get; internal set; }

        public override string ToString() => $"{GetType().Name} {NodeIndex} {(UnityEngine.Vector3)position}";
    }

    public abstract class GridNodeBase : GraphNode
    {
        protected GridNodeBase(GridGraph graph, int indexInGrid) : base(graph)
        {
            NodeInGridIndex = indexInGrid;
        }

        public int NodeInGridIndex { get; }
        public int XCoordinateInGrid => NodeInGridIndex % ((GridGraph)Graph).width;
        public int ZCoordinateInGrid => NodeInGridIndex / ((GridGraph)Graph).width;
    }

    public class GridNode : GridNodeBase
    {
        public GridNode(GridGraph graph, int indexInGrid) : base(graph, indexInGrid)
        {
        }
    }
}
