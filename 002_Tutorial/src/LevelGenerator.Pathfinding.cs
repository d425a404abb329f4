/*
 * Computes graph data for every room once the grid is final. A breadth-first search from each room
 * fills every reachable room's distance and next-hop tables, keyed by that source. InitRoom reads
 * those tables, and a Tarjan depth-first search marks articulation points. InitRooms then walks
 * the shortest path between every ordered pair of rooms to count how many paths pass through each
 * room.
 */
using System.Collections.Generic;

public partial class LevelGenerator
{
    private void InitRooms()
    {
        //bfs
        for (int i = 0; i < rooms.Count; i++)
        {
            BFS(rooms[i]);
        }

        //init
        for (int i = 0; i < rooms.Count; i++)
        {
            rooms[i].InitRoom();
        }

        //articulation pooints
        AP(rooms);

        //path graph
        List<List<RoomNode>> paths = ListPool<List<RoomNode>>.Claim(8);
        // Ordered pairs are used, so each route is walked in both directions; n rooms give n*(n-1)
        // paths.
        for (int i = 0; i < rooms.Count; i++)
        {
            for (int j = 0; j < rooms.Count; j++)
            {
                if (i == j)
                    continue;

                paths.Add(rooms[i].GetPath(rooms[j]));
            }
        }
        for (int i = 0; i < rooms.Count; i++)
        {
            // Resetting here replaces the counts BFS added, so the field ends as the number of
            // paths containing the room, endpoints included. In a line A-B-C the six paths give B
            // 6, and A and C 4 each.
            rooms[i].passThroughCount = 0;
            for (int j = 0; j < paths.Count; j++)
            {
                if (paths[j].Contains(rooms[i]))
                {
                    rooms[i].passThroughCount += 1;
                }
            }
        }

        //release
        for (int i = 0; i < paths.Count; i++)
        {
            // Each path was claimed from ListPool<RoomNode> in GetPath, so it goes back to that
            // pool rather than the outer one.
            ListPool<RoomNode>.Release(paths[i]);
        }
        ListPool<List<RoomNode>>.Release(paths);
    }

    #region Pathfinding

    private void BFS(RoomNode start)
    {
        start.distances.Add(start, 0);

        Queue<RoomNode> q = QueuePool<RoomNode>.Claim();
        q.Enqueue(start);

        HashSet<RoomNode> visited = HashSetPool<RoomNode>.Claim();
        visited.Add(start);

        while (q.Count > 0)
        {
            RoomNode cur = q.Dequeue();
            List<RoomNode> neighbors = cur.neighbors;

            for (int i = 0; i < neighbors.Count; i++)
            {
                RoomNode next = neighbors[i];

                if (visited.Contains(next))
                    continue;

                q.Enqueue(next);

                visited.Add(next);

                // cur is one step closer to start, so next's distance is cur's plus one, and
                // nexts[start] records that step back. In a line A-B-C, BFS(A) gives C distance 2
                // and C.nexts[A] = B.
                next.distances[start] = cur.distances[start] + 1;
                next.nexts[start] = cur;
                cur.passThroughCount += 1;
            }
        }

        QueuePool<RoomNode>.Release(q);
        HashSetPool<RoomNode>.Release(visited);
    }

    private void APUtil(RoomNode u, HashSet<RoomNode> visited, Dictionary<RoomNode, int> disc,
                        Dictionary<RoomNode, int> low, Dictionary<RoomNode, RoomNode> parent)
    {
        int children = 0;

        visited.Add(u);

        disc[u] = low[u] = ++time;

        for (int i = 0; i < u.neighbors.Count; i++)
        {
            RoomNode v = u.neighbors[i];

            if (!visited.Contains(v))
            {
                children += 1;
                parent[v] = u;
                APUtil(v, visited, disc, low, parent);

                low[u] = System.Math.Min(low[u], low[v]);

                // A node with no parent entry is a DFS root, and it splits the graph only when it
                // has more than one DFS child.
                if (!parent.ContainsKey(u) && children > 1)
                    u.articulationPoint = true;

                // A non-root u separates v's subtree when nothing in that subtree reaches above u
                // through a back edge.
                if (parent.ContainsKey(u) && low[v] >= disc[u])
                    u.articulationPoint = true;
            }
            else if (!parent.ContainsKey(u) || v != parent[u])
            {
                // A visited neighbour other than the parent is a back edge, which lets u's subtree
                // reach an earlier node.
                low[u] = System.Math.Min(low[u], disc[v]);
            }
        }
    }

    private void AP(List<RoomNode> nodes)
    {
        time = 0;

        HashSet<RoomNode> visited = HashSetPool<RoomNode>.Claim();
        Dictionary<RoomNode, int> disc = DictionaryPool<RoomNode, int>.Claim(nodes.Count);
        Dictionary<RoomNode, int> low = DictionaryPool<RoomNode, int>.Claim(nodes.Count);
        Dictionary<RoomNode, RoomNode> parent = DictionaryPool<RoomNode, RoomNode>.Claim(nodes.Count);

        for (int i = 0; i < nodes.Count; i++)
        {
            if (!visited.Contains(nodes[i]))
                APUtil(nodes[i], visited, disc, low, parent);
        }

        HashSetPool<RoomNode>.Release(visited);
        DictionaryPool<RoomNode, int>.Release(disc);
        DictionaryPool<RoomNode, int>.Release(low);
        DictionaryPool<RoomNode, RoomNode>.Release(parent);
    }

    #endregion
}
