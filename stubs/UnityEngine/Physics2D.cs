// Stand-in for UnityEngine.LayerMask, Physics2D, Collider2D, BoxCollider2D, CircleCollider2D, PolygonCollider2D,
// ContactFilter2D and RaycastHit2D (Unity engine 2D physics queries). No simulation: colliders are world shapes
// computed from their Transform (position, rotation, lossyScale) and queried by point, circle and ray.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Each query scans the enabled colliders that Object.FindObjectsOfType returns at the time of
    /// the call, and tests each one's world shape, rebuilt from its Transform every time, so
    /// results follow the latest Transform with no physics step in between; layer names come from
    /// the fixed table below rather than from the project's layer settings as in Unity.
    /// </summary>
    public struct LayerMask
    {
        // The project's layer table (Unity's built-in layers, then the game's own).
        private static readonly string[] Names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "Cell", "Ally", "Enemy", "Neutral", "Clickable"
        };

        [SerializeField] private int m_Mask;

        public int value => m_Mask;

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int mask) => new() { m_Mask = mask };

        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(Names, layerName);

        public static int GetMask(params string[] layerNames)
        {
            var mask = 0;
            foreach (var n in layerNames)
            {
                var layer = NameToLayer(n);
                if (layer >= 0)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }
    }

    /// <summary>
    /// Only the trigger and layer-mask settings filter anything here; the depth and normal-angle
    /// filtering of Unity's ContactFilter2D does not exist in this stub.
    /// </summary>
    public struct ContactFilter2D
    {
        public bool useTriggers;
        public bool useLayerMask;
        public LayerMask layerMask;

        internal bool Accepts(Collider2D c) =>
            (useTriggers || !c.isTrigger) && (!useLayerMask || (layerMask.value & (1 << c.gameObject.layer)) != 0);
    }

    /// <summary>
    /// Unity's RaycastHit2D also carries point, normal and fraction and converts to bool (true on a
    /// hit); this stub has only collider and distance, so a miss shows as a null collider.
    /// </summary>
    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        // Enabled colliders on active scene objects.
        private static IEnumerable<Collider2D> Live(Func<Collider2D, bool> accept)
        {
            foreach (var c in Object.FindObjectsOfType<Collider2D>())
            {
                if (c.enabled && accept(c))
                {
                    yield return c;
                }
            }
        }

        private static Func<Collider2D, bool> ByMask(int layerMask) => c => (layerMask & (1 << c.gameObject.layer)) != 0;

        // Live colliders that accept and contain the point.
        private static IEnumerable<Collider2D> At(Vector2 point, Func<Collider2D, bool> accept) =>
            Live(c => accept(c) && c.OverlapPoint(point));

        public static Collider2D OverlapPoint(Vector2 point, int layerMask) => At(point, ByMask(layerMask)).FirstOrDefault();

        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = DefaultRaycastLayers) => At(point, ByMask(layerMask)).ToArray();

        /// <summary>Clears results, adds every collider under the point and returns how many.</summary>
        public static int OverlapPoint(Vector2 point, ContactFilter2D contactFilter, List<Collider2D> results)
        {
            results.Clear();
            results.AddRange(At(point, contactFilter.Accepts));
            return results.Count;
        }

        /// <summary>Fills results (up to its length) with colliders touching the circle and returns how many.</summary>
        public static int OverlapCircle(Vector2 point, float radius, ContactFilter2D contactFilter, Collider2D[] results)
        {
            var n = 0;
            foreach (var c in Live(x => contactFilter.Accepts(x) && x.OverlapCircle(point, radius)).Take(results.Length))
            {
                results[n++] = c;
            }
            return n;
        }

        /// <summary>The nearest collider along the ray; one the ray starts in is hit at distance 0.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            var dir = direction.normalized;
            var best = new RaycastHit2D();
            var bestT = float.PositiveInfinity;
            foreach (var c in Live(ByMask(layerMask)))
            {
                var t = c.RayDistance(origin, dir);
                if (t <= distance && t < bestT)
                {
                    bestT = t;
                    best = new RaycastHit2D { collider = c, distance = t };
                }
            }
            return best;
        }
    }

    public abstract class Collider2D : Behaviour
    {
        public Vector2 offset;
        public bool isTrigger;

        /// <summary>Shape point from collider space to world space.</summary>
        internal Vector2 ToWorld(Vector2 local)
        {
            var t = transform;
            return (Vector2)(t.position + t.rotation * Vector3.Scale(t.lossyScale, local + offset));
        }

        /// <summary>World polygon of the shape, or null for a circle.</summary>
        internal abstract Vector2[] WorldPolygon();

        internal virtual void WorldCircle(out Vector2 center, out float radius) => throw new NotSupportedException();

        public Bounds bounds
        {
            get
            {
                var z = transform.position.z;
                var poly = WorldPolygon();
                if (poly == null)
                {
                    WorldCircle(out var c, out var r);
                    return new Bounds(new Vector3(c.x, c.y, z), new Vector3(2f * r, 2f * r, 0f));
                }
                if (poly.Length == 0)
                {
                    return new Bounds(transform.position, Vector3.zero);
                }
                var b = new Bounds(new Vector3(poly[0].x, poly[0].y, z), Vector3.zero);
                foreach (var p in poly)
                {
                    b.Encapsulate(new Vector3(p.x, p.y, z));
                }
                return b;
            }
        }

        public bool OverlapPoint(Vector2 point)
        {
            var poly = WorldPolygon();
            if (poly == null)
            {
                WorldCircle(out var c, out var r);
                return (point - c).sqrMagnitude <= r * r;
            }
            // Even-odd rule.
            var inside = false;
            for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
            {
                var a = poly[i];
                var b = poly[j];
                if ((a.y > point.y) != (b.y > point.y) && point.x < (b.x - a.x) * (point.y - a.y) / (b.y - a.y) + a.x)
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        internal bool OverlapCircle(Vector2 center, float radius)
        {
            var poly = WorldPolygon();
            if (poly == null)
            {
                WorldCircle(out var c, out var r);
                return (center - c).magnitude <= r + radius;
            }
            if (OverlapPoint(center))
            {
                return true;
            }
            for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
            {
                var a = poly[j];
                var ab = poly[i] - a;
                var len2 = ab.sqrMagnitude;
                var t = len2 > 0f ? Mathf.Clamp01(Vector2.Dot(center - a, ab) / len2) : 0f;
                if ((a + ab * t - center).sqrMagnitude <= radius * radius)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Distance along the unit direction to the shape (0 when the origin is inside), or infinity.</summary>
        internal float RayDistance(Vector2 origin, Vector2 dir)
        {
            if (OverlapPoint(origin))
            {
                return 0f;
            }
            var best = float.PositiveInfinity;
            var poly = WorldPolygon();
            if (poly == null)
            {
                WorldCircle(out var c, out var r);
                var m = origin - c;
                var b = Vector2.Dot(m, dir);
                var disc = b * b - (m.sqrMagnitude - r * r);
                var t = -b - MathF.Sqrt(Math.Max(disc, 0f));
                return disc >= 0f && t >= 0f ? t : best;
            }
            for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
            {
                var a = poly[j];
                var e = poly[i] - a;
                var den = dir.x * e.y - dir.y * e.x;
                if (den == 0f)
                {
                    continue;
                }
                var d = a - origin;
                var t = (d.x * e.y - d.y * e.x) / den;
                var u = (d.x * dir.y - d.y * dir.x) / den;
                if (t >= 0f && u >= 0f && u <= 1f && t < best)
                {
                    best = t;
                }
            }
            return best;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override Vector2[] WorldPolygon()
        {
            var h = size * 0.5f;
            return new[] { ToWorld(new Vector2(-h.x, -h.y)), ToWorld(new Vector2(h.x, -h.y)), ToWorld(h), ToWorld(new Vector2(-h.x, h.y)) };
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override Vector2[] WorldPolygon() => null;

        // Unity scales the radius by the larger of the x and y scales.
        internal override void WorldCircle(out Vector2 center, out float r)
        {
            center = ToWorld(Vector2.zero);
            var s = transform.lossyScale;
            r = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
        }
    }

    /// <summary>
    /// Holds a single outline, while Unity's PolygonCollider2D can hold several paths (pathCount,
    /// SetPath).
    /// </summary>
    public class PolygonCollider2D : Collider2D
    {
        public Vector2[] points = Array.Empty<Vector2>();

        internal override Vector2[] WorldPolygon() => Array.ConvertAll(points ?? Array.Empty<Vector2>(), ToWorld);
    }
}
