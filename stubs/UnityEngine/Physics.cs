// Plain stand-in for Unity's physics queries: ray casts against the enabled colliders of active
// objects, and trigger enter/exit from overlapping world bounds. There is no simulation.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;

        public Transform transform => collider?.transform;
    }

    public abstract partial class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        internal bool isLive => enabled && !destroyed && gameObject.live;

        /// <summary>
        /// The world-space box around the collider.
        /// </summary>
        public abstract Bounds bounds { get; }

        /// <summary>
        /// The nearest hit along the ray, if any, in world space.
        /// </summary>
        internal abstract bool Cast(Ray ray, out RaycastHit hit);

        protected Bounds WorldBounds(IEnumerable<Vector3> localPoints)
        {
            Matrix4x4 m = transform.localToWorldMatrix;
            Vector3[] world = localPoints.Select(m.MultiplyPoint3x4).ToArray();
            return new Bounds { min = world.Aggregate(Vector3.Min), max = world.Aggregate(Vector3.Max) };
        }

        protected static IEnumerable<Vector3> Corners(Vector3 center, Vector3 half)
        {
            for (int i = 0; i < 8; i++)
            {
                yield return center + new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z);
            }
        }

        protected bool Hit(Ray ray, float distance, Vector3 normal, out RaycastHit hit)
        {
            hit = new RaycastHit { point = ray.GetPoint(distance), distance = distance, normal = normal.normalized, collider = this };
            return true;
        }

        /// <summary>
        /// Nearest positive distance to a sphere, or -1.
        /// </summary>
        protected static float CastSphere(Ray ray, Vector3 center, float radius)
        {
            Vector3 oc = ray.origin - center;
            float b = Vector3.Dot(oc, ray.direction);
            float c = oc.sqrMagnitude - radius * radius;
            float d = b * b - c;
            if (d < 0)
            {
                return -1;
            }
            float t = -b - (float)Math.Sqrt(d);
            return t >= 0 ? t : (c <= 0 ? 0 : -1);
        }
    }

    public partial class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        public bool convex;

        public override Bounds bounds => sharedMesh == null || sharedMesh.vertexCount == 0 ? default : WorldBounds(sharedMesh.vertices);

        /// <summary>
        /// Tests every triangle, from either side. A ray on an edge or vertex that triangles share
        /// hits within a small tolerance, so rounding can't let it fall between them.
        /// </summary>
        internal override bool Cast(Ray ray, out RaycastHit hit)
        {
            hit = default;
            if (sharedMesh == null)
            {
                return false;
            }
            Matrix4x4 m = transform.localToWorldMatrix;
            Vector3[] v = sharedMesh.vertices.Select(m.MultiplyPoint3x4).ToArray();
            int[] tris = sharedMesh.triangles;
            float best = float.MaxValue;
            Vector3 bestNormal = Vector3.up;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 a = v[tris[i]], e1 = v[tris[i + 1]] - a, e2 = v[tris[i + 2]] - a;
                Vector3 p = Vector3.Cross(ray.direction, e2);
                float det = Vector3.Dot(e1, p);
                if (Math.Abs(det) < 1e-9f)
                {
                    continue;
                }
                Vector3 s = ray.origin - a;
                float u = Vector3.Dot(s, p) / det;
                Vector3 q = Vector3.Cross(s, e1);
                float w = Vector3.Dot(ray.direction, q) / det;
                float t = Vector3.Dot(e2, q) / det;
                if (u >= -1e-5f && w >= -1e-5f && u + w <= 1 + 1e-5f && t >= 0 && t < best)
                {
                    best = t;
                    Vector3 n = Vector3.Cross(e1, e2);
                    bestNormal = Vector3.Dot(n, ray.direction) > 0 ? -n : n;
                }
            }
            return best < float.MaxValue && Hit(ray, best, bestNormal, out hit);
        }
    }

    public partial class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public override Bounds bounds => WorldBounds(Corners(center, size / 2));

        /// <summary>
        /// Slab test in the box's local space.
        /// </summary>
        internal override bool Cast(Ray ray, out RaycastHit hit)
        {
            hit = default;
            Matrix4x4 toLocal = transform.worldToLocalMatrix;
            Vector3 o = toLocal.MultiplyPoint3x4(ray.origin), d = toLocal.MultiplyVector(ray.direction);
            Vector3 min = center - size / 2, max = center + size / 2;
            float near = float.MinValue, far = float.MaxValue;
            int axis = 0;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < min[i] || o[i] > max[i])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
                if (Math.Min(t1, t2) > near)
                {
                    near = Math.Min(t1, t2);
                    axis = i;
                }
                far = Math.Min(far, Math.Max(t1, t2));
            }
            if (near > far || far < 0)
            {
                return false;
            }
            near = Math.Max(near, 0);
            Vector3 localNormal = Vector3.zero;
            localNormal[axis] = -Math.Sign(d[axis]);
            Vector3 worldPoint = transform.localToWorldMatrix.MultiplyPoint3x4(o + d * near);
            return Hit(ray, Vector3.Distance(ray.origin, worldPoint), transform.rotation * localNormal, out hit);
        }
    }

    public partial class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        private float worldRadius => radius * Math.Max(Math.Abs(transform.lossyScale.x), Math.Max(Math.Abs(transform.lossyScale.y), Math.Abs(transform.lossyScale.z)));

        public override Bounds bounds
        {
            get
            {
                Vector3 c = transform.TransformPoint(center);
                return new Bounds { min = c - Vector3.one * worldRadius, max = c + Vector3.one * worldRadius };
            }
        }

        internal override bool Cast(Ray ray, out RaycastHit hit)
        {
            hit = default;
            Vector3 c = transform.TransformPoint(center);
            float t = CastSphere(ray, c, worldRadius);
            return t >= 0 && Hit(ray, t, ray.GetPoint(t) - c, out hit);
        }
    }

    /// <summary>
    /// direction 0, 1, 2: the capsule's axis is local X, Y or Z.
    /// </summary>
    public partial class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2;
        public int direction = 1;

        public override Bounds bounds
        {
            get
            {
                Vector3 half = Vector3.one * radius;
                half[direction] = Math.Max(height / 2, radius);
                return WorldBounds(Corners(center, half));
            }
        }

        /// <summary>
        /// Samples the axis segment as spheres of the capsule's radius, close enough for picking.
        /// </summary>
        internal override bool Cast(Ray ray, out RaycastHit hit)
        {
            hit = default;
            Vector3 axis = Vector3.zero;
            axis[direction] = Math.Max(height / 2 - radius, 0);
            Vector3 a = transform.TransformPoint(center - axis), b = transform.TransformPoint(center + axis);
            Vector3 s = transform.lossyScale;
            float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            int steps = Math.Max(1, (int)(Vector3.Distance(a, b) / (r * 0.25f)));
            float best = float.MaxValue;
            Vector3 bestCenter = a;
            for (int i = 0; i <= steps; i++)
            {
                Vector3 c = a + (b - a) * ((float)i / steps);
                float t = CastSphere(ray, c, r);
                if (t >= 0 && t < best)
                {
                    best = t;
                    bestCenter = c;
                }
            }
            return best < float.MaxValue && Hit(ray, best, ray.GetPoint(best) - bestCenter, out hit);
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        private static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            return Raycast(ray, out hitInfo, Mathf.Infinity);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            float best = maxDistance;
            bool found = false;
            foreach (Collider collider in LiveColliders().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0))
            {
                if (collider.Cast(ray, out RaycastHit hit) && hit.distance <= best)
                {
                    best = hit.distance;
                    hitInfo = hit;
                    found = true;
                }
            }
            return found;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
        }

        private static IEnumerable<Collider> LiveColliders()
        {
            return Engine.objects.Where(o => o.live).SelectMany(o => o.GetComponents<Collider>()).Where(c => c.enabled);
        }

        /// <summary>
        /// An enabled trigger collider whose world bounds meet another enabled collider's sends
        /// OnTriggerEnter to both objects once, and OnTriggerExit when they part.
        /// </summary>
        internal static void UpdateTriggers()
        {
            List<Collider> colliders = LiveColliders().ToList();
            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
            foreach (Collider trigger in colliders.Where(c => c.isTrigger))
            {
                foreach (Collider other in colliders.Where(c => c.gameObject != trigger.gameObject && !now.Contains((c, trigger))))
                {
                    if (trigger.bounds.Intersects(other.bounds))
                    {
                        now.Add((trigger, other));
                    }
                }
            }
            foreach ((Collider a, Collider b) in now.Where(p => !touching.Contains(p)).ToList())
            {
                Send(a, b, "OnTriggerEnter");
            }
            foreach ((Collider a, Collider b) in touching.Where(p => !now.Contains(p)).ToList())
            {
                if (!a.destroyed && !b.destroyed)
                {
                    Send(a, b, "OnTriggerExit");
                }
            }
            touching = now;
        }

        private static void Send(Collider a, Collider b, string message)
        {
            foreach (MonoBehaviour behaviour in a.GetComponents<MonoBehaviour>().Where(m => m.isLive))
            {
                Engine.Send(behaviour, message, b);
            }
            foreach (MonoBehaviour behaviour in b.GetComponents<MonoBehaviour>().Where(m => m.isLive))
            {
                Engine.Send(behaviour, message, a);
            }
        }

        internal static void Reset()
        {
            touching.Clear();
        }
    }
}
