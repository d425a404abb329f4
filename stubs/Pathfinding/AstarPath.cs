// Stand-in for A* Pathfinding Project's AstarPath (the scene's pathfinding object) and AstarData (its graphs).
// Path requests are queued and answered from UnityPlayer.OnUpdate on the frame after the request (BlockUntilCalculated
// answers at once); graph updates (UpdateGraphs) are applied there first. Scan() is immediate.
// Graphs: add them in code (data.AddGraph(typeof(GridGraph))) or from a JSON file named by graphsFile (a path under
// Assets/, read in Awake when no graph was added), e.g. Assets/Graphs/AstarPath.json:
//   [ { "type": "GridGraph", "name": "1x1", "nodeSize": 6, "neighbours": "Eight", "cutCorners": true,
//       "collision": { "diameter": 1, "mask": ["Default"], "collisionCheck": true } }, ... ]
// A grid graph lies in the XY plane around its center; SetDimensions + center + Scan() lay it over a room.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Pathfinding;
using UnityEngine;

public class AstarPath : MonoBehaviour
{
    public static AstarPath active;

    static readonly List<Path> queue = new List<Path>();
    static bool hooked;

    public AstarData data = new AstarData();
    public string graphsFile;

    readonly List<Bounds> pendingUpdates = new List<Bounds>();

    public NavGraph[] graphs => data.graphs;
    public bool isScanning { get; private set; }

    protected void Awake()
    {
        active = this;
        if (data.graphs.Length == 0 && !string.IsNullOrEmpty(graphsFile))
        {
            data.DeserializeGraphs(System.IO.File.ReadAllText(UnityPlayer.AssetFile(graphsFile)));
        }
        Hook();
    }

    protected void OnDestroy()
    {
        if (active == this)
        {
            active = null;
            queue.Clear();
        }
    }

    public void Scan() => Scan(data.graphs);

    public void Scan(NavGraph[] graphsToScan)
    {
        isScanning = true;
        pendingUpdates.Clear();
        foreach (var graph in graphsToScan)
            graph?.ScanInternal();
        isScanning = false;
    }

    // Rechecks walkability inside the bounds on the next update (before paths are calculated).
    public void UpdateGraphs(Bounds bounds)
    {
        pendingUpdates.Add(bounds);
        Hook();
    }

    public void FlushGraphUpdates()
    {
        if (pendingUpdates.Count == 0)
            return;
        var updates = pendingUpdates.ToArray();
        pendingUpdates.Clear();
        foreach (var bounds in updates)
            foreach (var graph in data.graphs)
                graph?.UpdateArea(bounds);
    }

    public static void StartPath(Path path, bool pushToFront = false)
    {
        path.PipelineState = PathState.PathQueue;
        path.queuedFrame = Time.frameCount;
        if (pushToFront)
            queue.Insert(0, path);
        else
            queue.Add(path);
        Hook();
    }

    static void Hook()
    {
        if (hooked)
            return;
        hooked = true;
        UnityPlayer.OnUpdate += ProcessQueue;
    }

    // Graph updates first, then every path requested on an earlier frame.
    static void ProcessQueue()
    {
        active?.FlushGraphUpdates();
        if (queue.Count == 0)
            return;
        var frame = Time.frameCount;
        var ready = queue.FindAll(p => p.queuedFrame != frame);
        queue.RemoveAll(p => p.queuedFrame != frame);
        foreach (var path in ready)
        {
            try
            {
                path.Process();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}

namespace Pathfinding
{
    public class AstarData
    {
        public NavGraph[] graphs = new NavGraph[0];

        public NavGraph AddGraph(Type type)
        {
            var graph = (NavGraph)Activator.CreateInstance(type);
            var list = new List<NavGraph>(graphs) { graph };
            graph.graphIndex = (uint)(list.Count - 1);
            graphs = list.ToArray();
            return graph;
        }

        public NavGraph FindGraph(Func<NavGraph, bool> predicate)
        {
            foreach (var graph in graphs)
                if (graph != null && predicate(graph))
                    return graph;
            return null;
        }

        // Adds the graphs of the JSON form described in AstarPath.cs.
        public void DeserializeGraphs(string json)
        {
            foreach (JObject g in JArray.Parse(json))
            {
                var typeName = (string)g["type"] ?? "GridGraph";
                if (typeName != "GridGraph")
                    throw new FormatException($"AstarData: unsupported graph type '{typeName}'");
                var grid = (GridGraph)AddGraph(typeof(GridGraph));
                grid.name = (string)g["name"];
                grid.nodeSize = (float?)g["nodeSize"] ?? 1f;
                grid.width = (int?)g["width"] ?? 0;
                grid.depth = (int?)g["depth"] ?? 0;
                if (g["neighbours"] != null)
                    grid.neighbours = Enum.Parse<NumNeighbours>((string)g["neighbours"]);
                grid.cutCorners = (bool?)g["cutCorners"] ?? true;
                if (g["collision"] is JObject c)
                {
                    grid.collision.diameter = (float?)c["diameter"] ?? 1f;
                    grid.collision.collisionCheck = (bool?)c["collisionCheck"] ?? true;
                    if (c["mask"] is JArray layers)
                        grid.collision.mask = LayerMask.GetMask(layers.ToObject<string[]>());
                    else if (c["mask"] != null)
                        grid.collision.mask = (int)c["mask"];
                }
            }
        }
    }
}
