// Stand-in for Unity's UnityEngine.PolygonCollider2D: paths of local points; point tests use the paths, other queries its bounds.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class PolygonCollider2D : Collider2D
    {
        List<Vector2[]> m_Paths = new List<Vector2[]>();

        bool m_Traced;

        // Unity traces the outline of the object's sprite when the collider is added: here the
        // sprite's rectangle, or a default pentagon without a sprite.
        List<Vector2[]> Paths
        {
            get
            {
                if (!m_Traced)
                {
                    m_Traced = true;
                    // Here the outline is taken on the first read of the paths rather than when
                    // the collider is added, so a sprite set after AddComponent but before any
                    // query still shapes it.
                    var sr = gameObject != null ? GetComponent<SpriteRenderer>() : null;
                    if (sr != null && sr.sprite != null)
                    {
                        Bounds b = sr.sprite.bounds;
                        Vector3 lo = b.min, hi = b.max;
                        m_Paths.Add(new[] { new Vector2(lo.x, lo.y), new Vector2(hi.x, lo.y), new Vector2(hi.x, hi.y), new Vector2(lo.x, hi.y) });
                    }
                    else
                    {
                        m_Paths.Add(new[] { new Vector2(0f, 0.5f), new Vector2(-0.48f, 0.15f), new Vector2(-0.29f, -0.4f), new Vector2(0.29f, -0.4f), new Vector2(0.48f, 0.15f) });
                    }
                }
                return m_Paths;
            }
        }

        public int pathCount
        {
            get => Paths.Count;
            set
            {
                while (Paths.Count > value)
                    Paths.RemoveAt(Paths.Count - 1);
                while (Paths.Count < value)
                    Paths.Add(new Vector2[0]);
            }
        }

        public Vector2[] GetPath(int index) => (Vector2[])Paths[index].Clone();
        public void SetPath(int index, Vector2[] points) => Paths[index] = (Vector2[])points.Clone();

        Vector2 ToWorld(Vector2 local)
        {
            Vector3 s = transform.lossyScale;
            Vector3 p = transform.position;
            // Local points are offset, scaled and moved but never rotated, unlike Unity, which
            // applies the Transform's rotation to the path points.
            return new Vector2(p.x + (local.x + offset.x) * s.x, p.y + (local.y + offset.y) * s.y);
        }

        internal override Vector2 HalfExtents()
        {
            Bounds b = WorldPathBounds(out bool any);
            return any ? (Vector2)b.extents : Vector2.zero;
        }

        Bounds WorldPathBounds(out bool any)
        {
            any = false;
            var b = new Bounds();
            foreach (var path in Paths)
                foreach (var local in path)
                {
                    Vector2 w = ToWorld(local);
                    if (!any)
                    {
                        b = new Bounds(w, Vector3.zero);
                        any = true;
                    }
                    else
                        b.Encapsulate(w);
                }
            return b;
        }

        internal override Vector3 WorldCenter
        {
            get
            {
                Bounds b = WorldPathBounds(out bool any);
                return any ? new Vector3(b.center.x, b.center.y, transform.position.z) : transform.position;
            }
        }

        // Even-odd rule over every path.
        public override bool OverlapPoint(Vector2 point)
        {
            bool inside = false;
            foreach (var path in Paths)
            {
                for (int i = 0, j = path.Length - 1; i < path.Length; j = i++)
                {
                    Vector2 a = ToWorld(path[i]), b = ToWorld(path[j]);
                    if ((a.y > point.y) != (b.y > point.y) && point.x < (b.x - a.x) * (point.y - a.y) / (b.y - a.y) + a.x)
                        inside = !inside;
                }
            }
            return inside;
        }
    }
}
