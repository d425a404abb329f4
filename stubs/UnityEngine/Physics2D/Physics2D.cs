// Stand-in for Unity's UnityEngine.Physics2D: overlap and ray queries answered from the enabled colliders on active objects, layer masks honoured.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        public static bool queriesStartInColliders = true;
        public static bool queriesHitTriggers = true;

        static readonly List<Collider2D> s_Candidates = new List<Collider2D>();
        static readonly List<Collider2D> s_Ordered = new List<Collider2D>();
        static readonly List<RaycastHit2D> s_Hits = new List<RaycastHit2D>();
        static int s_ScannedFrame = -1;

        // Positions are read from the Transforms at query time, so there is nothing to push.
        public static void SyncTransforms()
        {
        }

        // The enabled colliders on active objects whose layer is in the mask, in creation order.
        static List<Collider2D> Candidates(int layerMask)
        {
            if (s_ScannedFrame != Time.frameCount)
            {
                // Once a frame: drop destroyed colliders (every collider adds itself when it is made).
                s_ScannedFrame = Time.frameCount;
                Collider2D.s_Changed |= Collider2D.s_All.RemoveWhere(c => c == null) > 0;
            }
            if (Collider2D.s_Changed)
            {
                Collider2D.s_Changed = false;
                s_Ordered.Clear();
                s_Ordered.AddRange(Collider2D.s_All);
                s_Ordered.Sort((a, b) => b.GetInstanceID().CompareTo(a.GetInstanceID()));
            }
            s_Candidates.Clear();
            foreach (var c in s_Ordered)
            {
                if (c == null || !c.isActiveAndEnabled || (layerMask & (1 << c.gameObject.layer)) == 0)
                    continue;
                if (c.isTrigger && !queriesHitTriggers)
                    continue;
                s_Candidates.Add(c);
            }
            return s_Candidates;
        }

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            foreach (var c in Candidates(layerMask))
                if (c.OverlapCircle(point, radius))
                    return c;
            return null;
        }

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = DefaultRaycastLayers)
        {
            int count = 0;
            foreach (var c in Candidates(layerMask))
            {
                if (count >= results.Length)
                    break;
                if (c.OverlapCircle(point, radius))
                    results[count++] = c;
            }
            return count;
        }

        // Hits along the ray, nearest first.
        static List<RaycastHit2D> CastRay(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            s_Hits.Clear();
            Vector2 dir = direction.normalized;
            if (dir == Vector2.zero)
                return s_Hits;
            // Every collider is tested as if unrotated, in world axes, unlike Unity, where
            // collider shapes turn with their Transform's rotation, so results differ for rotated
            // objects.
            foreach (var c in Candidates(layerMask))
            {
                if (!c.Raycast(origin, dir, out float d, out Vector2 normal) || d > distance)
                    continue;
                if (d <= 0f)
                {
                    if (!queriesStartInColliders)
                        continue;
                    normal = -dir;
                }
                s_Hits.Add(new RaycastHit2D
                {
                    collider = c,
                    point = origin + dir * d,
                    centroid = origin + dir * d,
                    normal = normal,
                    distance = d,
                    fraction = float.IsInfinity(distance) ? 0f : d / distance,
                });
            }
            s_Hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return s_Hits;
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = CastRay(origin, direction, distance, layerMask);
            return hits.Count > 0 ? hits[0] : default;
        }

        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = CastRay(origin, direction, distance, layerMask);
            int count = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < count; i++)
                results[i] = hits[i];
            return count;
        }

        // A 3D ray (from a camera) against the colliders, each lying in the plane of its Transform's z; nearest first.
        public static int GetRayIntersectionNonAlloc(Ray ray, RaycastHit2D[] results, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            s_Hits.Clear();
            Vector3 dir = ray.direction;
            if (MathF.Abs(dir.z) > 1e-6f)
            {
                foreach (var c in Candidates(layerMask))
                {
                    float t = (c.transform.position.z - ray.origin.z) / dir.z;
                    if (t < 0f || t > distance)
                        continue;
                    Vector3 p = ray.GetPoint(t);
                    if (!c.OverlapPoint(p))
                        continue;
                    s_Hits.Add(new RaycastHit2D { collider = c, point = p, centroid = p, normal = -(Vector2)dir, distance = t });
                }
            }
            s_Hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            int count = Math.Min(s_Hits.Count, results.Length);
            for (int i = 0; i < count; i++)
                results[i] = s_Hits[i];
            return count;
        }
    }
}
