// Stand-in for Unity's UnityEngine.Collider2D: a 2D shape placed by its Transform (position + offset * lossyScale), queried by Physics2D.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        // Every collider created (AddComponent, cloning); Physics2D filters the live, enabled ones.
        internal static readonly HashSet<Collider2D> s_All = new HashSet<Collider2D>(ReferenceEqualityComparer.Instance);
        internal static bool s_Changed;

        public bool isTrigger;
        public Vector2 offset;

        protected Collider2D()
        {
            s_All.Add(this);
            s_Changed = true;
        }

        // The collider's center in world space; z is the Transform's z.
        internal virtual Vector3 WorldCenter
        {
            get
            {
                Transform t = transform;
                Vector3 scale = t.lossyScale;
                return t.position + new Vector3(offset.x * scale.x, offset.y * scale.y, 0f);
            }
        }

        internal Vector2 WorldScale
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Vector2(MathF.Abs(s.x), MathF.Abs(s.y));
            }
        }

        public Bounds bounds
        {
            get
            {
                Vector2 half = HalfExtents();
                return new Bounds(WorldCenter, new Vector3(half.x * 2f, half.y * 2f, 0f));
            }
        }

        // Half size of the world axis-aligned box around the shape.
        internal abstract Vector2 HalfExtents();

        public virtual bool OverlapPoint(Vector2 point)
        {
            Vector2 c = WorldCenter;
            Vector2 h = HalfExtents();
            return MathF.Abs(point.x - c.x) <= h.x && MathF.Abs(point.y - c.y) <= h.y;
        }

        // The point of the shape nearest to position (position itself when inside); here the box around the shape.
        public Vector2 ClosestPoint(Vector2 position)
        {
            Vector2 c = WorldCenter;
            Vector2 h = HalfExtents();
            return new Vector2(Math.Clamp(position.x, c.x - h.x, c.x + h.x), Math.Clamp(position.y, c.y - h.y, c.y + h.y));
        }

        // Whether a circle touches the shape.
        internal virtual bool OverlapCircle(Vector2 center, float radius)
        {
            Vector2 c = WorldCenter;
            Vector2 h = HalfExtents();
            float dx = MathF.Max(MathF.Abs(center.x - c.x) - h.x, 0f);
            float dy = MathF.Max(MathF.Abs(center.y - c.y) - h.y, 0f);
            return dx * dx + dy * dy <= radius * radius;
        }

        // Entry distance of a ray (direction normalized) into the shape, with the surface normal.
        internal virtual bool Raycast(Vector2 origin, Vector2 direction, out float distance, out Vector2 normal)
        {
            Vector2 c = WorldCenter;
            Vector2 h = HalfExtents();
            Vector2 min = c - h, max = c + h;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            normal = Vector2.zero;
            distance = 0f;
            for (int axis = 0; axis < 2; axis++)
            {
                float o = origin[axis], d = direction[axis];
                if (MathF.Abs(d) < 1e-9f)
                {
                    if (o < min[axis] || o > max[axis])
                        return false;
                    continue;
                }
                float t1 = (min[axis] - o) / d, t2 = (max[axis] - o) / d;
                Vector2 n = Vector2.zero;
                n[axis] = -1f;
                if (t1 > t2)
                {
                    (t1, t2) = (t2, t1);
                    n[axis] = 1f;
                }
                if (t1 > tMin)
                {
                    tMin = t1;
                    normal = n;
                }
                tMax = MathF.Min(tMax, t2);
                if (tMin > tMax)
                    return false;
            }
            if (tMax < 0f)
                return false;
            distance = MathF.Max(tMin, 0f);
            return true;
        }
    }
}
