// Stand-in for A* Pathfinding Project's Seeker: starts paths for its game object and calls back with the current one.
// Starting a path while the previous one is pending cancels the previous one (its callbacks from this Seeker are
// not called); CancelCurrentPathRequest fails the pending path with "Canceled by script", and the callback gets it.
using System;
using UnityEngine;

namespace Pathfinding
{
    public class Seeker : MonoBehaviour
    {
        public OnPathDelegate pathCallback;
        [NonSerialized] public ITraversalProvider traversalProvider;
        public int traversableTags = -1;

        [NonSerialized] Path path;
        [NonSerialized] OnPathDelegate tmpPathCallback;

        public bool IsDone() => path == null || path.IsDone();

        public void CancelCurrentPathRequest(bool pool = true)
        {
            if (!IsDone())
                path.FailWithError("Canceled by script (Seeker.CancelCurrentPathRequest)");
        }

        public Path StartPath(Path p, OnPathDelegate callback, GraphMask mask)
        {
            if (path != null && !path.IsDone())
                path.FailWithError("Canceled path because a new one was requested.");
            p.graphMask = mask;
            p.enabledTags = traversableTags;
            if (p.traversalProvider == null)
                p.traversalProvider = traversalProvider;
            p.seeker = this;
            path = p;
            tmpPathCallback = callback;
            AstarPath.StartPath(p);
            return p;
        }

        internal void OnPathComplete(Path p)
        {
            if (p != path || this == null)
                return;
            var callback = tmpPathCallback;
            tmpPathCallback = null;
            callback?.Invoke(p);
            pathCallback?.Invoke(p);
        }

        protected void OnDestroy()
        {
            CancelCurrentPathRequest();
            tmpPathCallback = null;
            pathCallback = null;
        }
    }
}
