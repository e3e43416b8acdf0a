// Stand-in for the Unity engine: Collider, SphereCollider, BoxCollider, with their world pose taken
// from the Transform and the sphere sweep that Physics.SphereCast uses.
namespace UnityEngine
{
    /// <summary>Base of the colliders that Physics queries test.</summary>
    public abstract partial class Collider : Component
    {
        [SerializeField]
        private bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set => m_Enabled = value;
        }

        /// <summary>
        /// Distance along <paramref name="dir"/> (unit) at which a sphere starting at
        /// <paramref name="origin"/> first touches the collider; false if it starts overlapping
        /// or never touches.
        /// </summary>
        internal abstract bool SweepSphere(Vector3 origin, Vector3 dir, float radius, out float distance);

        /// <summary>Absolute world scale of the object.</summary>
        internal Vector3 AbsScale
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
            }
        }

        /// <summary>Entry distance of a ray into a sphere; false if the ray starts inside or misses.</summary>
        internal static bool RaySphere(Vector3 origin, Vector3 dir, Vector3 center, float radius, out float distance)
        {
            distance = 0f;
            Vector3 m = origin - center;
            float b = Vector3.Dot(m, dir);
            float c = Vector3.Dot(m, m) - radius * radius;
            if (c <= 0f)
            {
                return false;
            }
            float discriminant = b * b - c;
            if (b > 0f || discriminant < 0f)
            {
                return false;
            }
            distance = -b - Mathf.Sqrt(discriminant);
            return true;
        }

        /// <summary>Entry distance of a ray into a capsule (segment a-b, radius); the ray starts outside.</summary>
        internal static bool RayCapsule(Vector3 origin, Vector3 dir, Vector3 a, Vector3 b, float radius, out float distance)
        {
            distance = float.PositiveInfinity;
            Vector3 ba = b - a;
            Vector3 oa = origin - a;
            float baba = Vector3.Dot(ba, ba);
            if (baba > 1e-12f)
            {
                // Infinite cylinder around the axis, kept where the hit lies between the two ends.
                float bard = Vector3.Dot(ba, dir);
                float baoa = Vector3.Dot(ba, oa);
                float rdoa = Vector3.Dot(dir, oa);
                float oaoa = Vector3.Dot(oa, oa);
                float qa = baba - bard * bard;
                float qb = baba * rdoa - baoa * bard;
                float qc = baba * oaoa - baoa * baoa - radius * radius * baba;
                float h = qb * qb - qa * qc;
                if (qa > 1e-12f && h >= 0f)
                {
                    float t = (-qb - Mathf.Sqrt(h)) / qa;
                    float y = baoa + t * bard;
                    if (t >= 0f && y > 0f && y < baba)
                    {
                        distance = t;
                        return true;
                    }
                }
            }
            // End caps.
            if (RaySphere(origin, dir, a, radius, out float ta))
            {
                distance = ta;
            }
            if (RaySphere(origin, dir, b, radius, out float tb) && tb < distance)
            {
                distance = tb;
            }
            return !float.IsPositiveInfinity(distance);
        }
    }

    /// <summary>A sphere collider centred on its object, radius scaled by the largest axis of the world scale.</summary>
    public partial class SphereCollider : Collider
    {
        [SerializeField]
        private float m_Radius = 0.5f;

        public float radius
        {
            get => m_Radius;
            set => m_Radius = value;
        }

        internal float WorldRadius
        {
            get
            {
                Vector3 s = AbsScale;
                return Mathf.Abs(m_Radius) * Mathf.Max(s.x, Mathf.Max(s.y, s.z));
            }
        }

        internal override bool SweepSphere(Vector3 origin, Vector3 dir, float radius, out float distance)
        {
            return RaySphere(origin, dir, transform.position, WorldRadius + radius, out distance);
        }
    }

    /// <summary>A box collider centred on its object: size in local space, oriented and scaled by the Transform.</summary>
    public partial class BoxCollider : Collider
    {
        [SerializeField]
        private Vector3 m_Size = Vector3.one;

        public Vector3 size
        {
            get => m_Size;
            set => m_Size = value;
        }

        /// <summary>Half sizes along the box's own axes, in world units.</summary>
        internal Vector3 WorldExtents
        {
            get
            {
                Vector3 s = AbsScale;
                return new Vector3(Mathf.Abs(m_Size.x) * s.x, Mathf.Abs(m_Size.y) * s.y, Mathf.Abs(m_Size.z) * s.z) * 0.5f;
            }
        }

        /// <summary>A world point in the box's frame (origin at its centre, unscaled axes).</summary>
        private Vector3 ToBox(Vector3 world) => Quaternion.Inverse(transform.rotation) * (world - transform.position);

        private static Vector3 Clamp(Vector3 p, Vector3 e)
        {
            return new Vector3(Mathf.Clamp(p.x, -e.x, e.x), Mathf.Clamp(p.y, -e.y, e.y), Mathf.Clamp(p.z, -e.z, e.z));
        }

        internal override bool SweepSphere(Vector3 origin, Vector3 dir, float radius, out float distance)
        {
            distance = float.PositiveInfinity;
            Vector3 o = ToBox(origin);
            Vector3 d = Quaternion.Inverse(transform.rotation) * dir;
            Vector3 e = WorldExtents;
            if ((o - Clamp(o, e)).magnitude <= radius)
            {
                return false;
            }
            // The swept volume is the box grown by the radius: three boxes grown along one axis
            // each, plus a capsule along each of the twelve edges (their caps are the corners).
            for (int axis = 0; axis < 3; axis++)
            {
                Vector3 grown = e;
                grown[axis] += radius;
                if (RayBox(o, d, grown, out float t) && t < distance)
                {
                    distance = t;
                }
            }
            if (radius > 0f)
            {
                for (int axis = 0; axis < 3; axis++)
                {
                    int u = (axis + 1) % 3;
                    int v = (axis + 2) % 3;
                    for (int corner = 0; corner < 4; corner++)
                    {
                        Vector3 a = Vector3.zero;
                        a[u] = (corner & 1) == 0 ? -e[u] : e[u];
                        a[v] = (corner & 2) == 0 ? -e[v] : e[v];
                        Vector3 b = a;
                        a[axis] = -e[axis];
                        b[axis] = e[axis];
                        if (RayCapsule(o, d, a, b, radius, out float t) && t < distance)
                        {
                            distance = t;
                        }
                    }
                }
            }
            return !float.IsPositiveInfinity(distance);
        }

        /// <summary>Entry distance of a ray into a centred box of half sizes e (slab test).</summary>
        private static bool RayBox(Vector3 o, Vector3 d, Vector3 e, out float distance)
        {
            float tMin = 0f;
            float tMax = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < -e[i] || o[i] > e[i])
                    {
                        distance = 0f;
                        return false;
                    }
                    continue;
                }
                float t1 = (-e[i] - o[i]) / d[i];
                float t2 = (e[i] - o[i]) / d[i];
                tMin = Mathf.Max(tMin, Mathf.Min(t1, t2));
                tMax = Mathf.Min(tMax, Mathf.Max(t1, t2));
            }
            distance = tMin;
            return tMin <= tMax;
        }
    }
}
