/*
 * Marks the unwalkable nodes of the first A* graph, taken as a GridGraph, with prefab instances
 * parented under this transform. The graph is captured in OnSessionStart, which must run before
 * Create. Create(Vector2) adds a single marker without clearing the existing ones.
 */
using Pathfinding;
using UnityEngine;

public class V_AstarNodes : MonoBehaviour, ISessionStart {
    public GameObject prefab;

    private AstarPath astar;

    public void OnSessionStart(M_Session _session) {
        astar = AstarPath.active;
    }

    public void Clear() {
        foreach(Transform child in transform) {
            GameObject.Destroy(child.gameObject);
        }
    }

    public void Create() {
        // Old markers are removed before the nodes are scanned again.
        Clear();

        ((GridGraph)astar.graphs[0]).GetNodes(node => {
            if(!node.Walkable) {
                GameObject.Instantiate(prefab, (Vector3)node.position, Quaternion.identity, transform);
            }
        });
    }

    public void Create(Vector2 pos) {
        GameObject.Instantiate(prefab, pos, Quaternion.identity, transform);
    }
}
