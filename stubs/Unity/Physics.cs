// Stand-in for the Unity engine's physics queries against the colliders in the scene: box, sphere
// and capsule, axis-aligned. Raycast, SphereCast(All) and OverlapSphere, with layer masks.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
    }

    public class Collider : Behaviour
    {
        public bool isTrigger;
        // The world box that bounds it: the casts test against it, grown by the cast's radius.
        internal virtual Bounds WorldBox => new Bounds(transform.position, Vector3.zero);
        // How far a point is from its surface, 0 inside.
        internal virtual float DistanceTo(Vector3 p)
        {
            var b = WorldBox;
            return (Vector3.Max(b.min - p, Vector3.Max(Vector3.zero, p - b.max))).magnitude;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
        /// <summary>
        /// The box is always axis-aligned and ignores the transform's rotation, unlike Unity, where
        /// a box collider turns with its transform.
        /// </summary>
        internal override Bounds WorldBox => new Bounds(transform.TransformPoint(center), Vector3.Scale(size, Abs(transform.lossyScale)));
        internal static Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        float WorldRadius { get { var s = BoxCollider.Abs(transform.lossyScale); return radius * Math.Max(s.x, Math.Max(s.y, s.z)); } }
        internal override Bounds WorldBox => new Bounds(transform.TransformPoint(center), Vector3.one * 2f * WorldRadius);
        internal override float DistanceTo(Vector3 p) => Math.Max(0f, Vector3.Distance(p, transform.TransformPoint(center)) - WorldRadius);
    }

    // Upright along its direction axis (0 x, 1 y, 2 z).
    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f, height = 2f;
        public int direction = 1;
        internal override Bounds WorldBox
        {
            get
            {
                var s = BoxCollider.Abs(transform.lossyScale);
                var size = Vector3.one * 2f * radius;
                size[direction] = Math.Max(height, 2f * radius);
                return new Bounds(transform.TransformPoint(center), Vector3.Scale(size, s));
            }
        }
        internal override float DistanceTo(Vector3 p)
        {
            var b = WorldBox;
            float r = Math.Min(b.extents.x, b.extents.z);
            float half = Math.Max(0f, b.extents.y - r);
            var c = b.center;
            var onAxis = new Vector3(c.x, Mathf.Clamp(p.y, c.y - half, c.y + half), c.z);
            return Math.Max(0f, Vector3.Distance(p, onAxis) - r);
        }
    }

    public static class Physics
    {
        internal static readonly List<Collider> colliders = new List<Collider>();

        static IEnumerable<Collider> Live(int mask, QueryTriggerInteraction q)
        {
            colliders.RemoveAll(c => !c);
            return colliders.Where(c => c.enabled && c.gameObject.activeInHierarchy && (mask & 1 << c.gameObject.layer) != 0
                && !(c.isTrigger && q == QueryTriggerInteraction.Ignore)).ToList();
        }

        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask) =>
            SphereCast(ray.origin, 0f, ray.direction, out hit, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            SphereCast(origin, 0f, direction, out hit, maxDistance, layerMask, q);

        // The nearest hit of a sphere moved along the direction.
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var hits = SphereCastAll(origin, radius, direction, maxDistance, layerMask, q);
            hit = hits.FirstOrDefault();
            return hits.Length > 0;
        }

        // Every hit of a sphere moved along the direction, nearest first: a ray against each box grown by the radius.
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var hits = new List<RaycastHit>();
            direction = direction.normalized;
            foreach (var c in Live(layerMask, q))
            {
                var b = c.WorldBox;
                // The box is grown by the full radius on every side, so its corners and edges stay
                // square. A sphere cast can therefore hit near a corner where Unity's rounded
                // sweep would miss.
                Vector3 min = b.min - Vector3.one * radius, max = b.max + Vector3.one * radius;
                // A cast that starts inside a collider does not hit it, as in Unity.
                if (c.DistanceTo(origin) <= radius) continue;
                float tNear = 0f, tFar = maxDistance; int axis = -1; float sign = 0;
                bool miss = false;
                for (int i = 0; i < 3 && !miss; i++)
                {
                    if (Math.Abs(direction[i]) < 1e-8f) { if (origin[i] < min[i] || origin[i] > max[i]) miss = true; continue; }
                    float t1 = (min[i] - origin[i]) / direction[i], t2 = (max[i] - origin[i]) / direction[i];
                    float s = -1f;
                    if (t1 > t2) { (t1, t2) = (t2, t1); s = 1f; }
                    if (t1 > tNear) { tNear = t1; axis = i; sign = s; }
                    tFar = Math.Min(tFar, t2);
                    if (tNear > tFar) miss = true;
                }
                if (miss || axis < 0) continue;
                var n = Vector3.zero; n[axis] = sign;
                Vector3 centre = origin + direction * tNear;
                hits.Add(new RaycastHit { distance = tNear, normal = n, point = centre - n * radius, collider = c });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Live(layerMask, q).Where(c => c.DistanceTo(position) <= radius).ToArray();
    }
}
