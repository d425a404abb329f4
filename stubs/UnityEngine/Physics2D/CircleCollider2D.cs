// Stand-in for Unity's UnityEngine.CircleCollider2D: a circle of radius, scaled by the larger scale axis.
using System;

namespace UnityEngine
{
    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal float WorldRadius
        {
            get
            {
                Vector2 s = WorldScale;
                return radius * MathF.Max(s.x, s.y);
            }
        }

        internal override Vector2 HalfExtents()
        {
            float r = WorldRadius;
            return new Vector2(r, r);
        }

        public override bool OverlapPoint(Vector2 point) => ((Vector2)WorldCenter - point).sqrMagnitude <= WorldRadius * WorldRadius;

        internal override bool OverlapCircle(Vector2 center, float r)
        {
            float sum = WorldRadius + r;
            return ((Vector2)WorldCenter - center).sqrMagnitude <= sum * sum;
        }

        internal override bool Raycast(Vector2 origin, Vector2 direction, out float distance, out Vector2 normal)
        {
            // The center is the position plus the offset scaled by lossyScale but not rotated,
            // unlike Unity, where the offset turns with the Transform's rotation.
            Vector2 c = WorldCenter;
            float r = WorldRadius;
            Vector2 m = origin - c;
            float b = Vector2.Dot(m, direction);
            float cc = m.sqrMagnitude - r * r;
            distance = 0f;
            normal = Vector2.zero;
            if (cc > 0f && b > 0f)
                return false;
            float disc = b * b - cc;
            if (disc < 0f)
                return false;
            distance = MathF.Max(-b - MathF.Sqrt(disc), 0f);
            normal = (origin + direction * distance - c).normalized;
            return true;
        }
    }
}
