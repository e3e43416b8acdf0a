// Stand-in for the Unity engine: Collider, SphereCollider, BoxCollider, CapsuleCollider, with their
// world pose taken from the Transform and the sphere sweep that Physics.SphereCast uses.
namespace UnityEngine
{
    /// <summary>Base of the colliders that Physics queries test.</summary>
    public abstract partial class Collider : Component
    {
        [SerializeField]
        private bool m_Enabled = true;

        [SerializeField]
        private bool m_IsTrigger;

        public bool enabled
        {
            get => m_Enabled;
            set => m_Enabled = value;
        }

        public bool isTrigger
        {
            get => m_IsTrigger;
            set => m_IsTrigger = value;
        }

        /// <summary>The rigidbody on this object or the nearest parent that has one.</summary>
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody body = t.GetComponent<Rigidbody>();
                    if (body != null)
                    {
                        return body;
                    }
                }
                return null;
            }
        }

        /// <summary>World-space axis-aligned box around the collider.</summary>
        public abstract Bounds bounds { get; }

        /// <summary>Closest point of the collider (surface or inside) to a world point.</summary>
        public abstract Vector3 ClosestPoint(Vector3 position);

        /// <summary>
        /// Distance along <paramref name="dir"/> (unit) at which a sphere starting at
        /// <paramref name="origin"/> first touches the collider; false if it starts overlapping
        /// or never touches.
        /// </summary>
        internal abstract bool SweepSphere(Vector3 origin, Vector3 dir, float radius, out float distance);

        /// <summary>Outward surface normal for a sphere whose centre touches the collider at <paramref name="center"/>.</summary>
        internal abstract Vector3 ContactNormal(Vector3 center);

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

        /// <summary>Closest point of segment a-b to p.</summary>
        internal static Vector3 ClosestOnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float lengthSq = Vector3.Dot(ab, ab);
            if (lengthSq < 1e-12f)
            {
                return a;
            }
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / lengthSq);
        }
    }

    /// <summary>A sphere collider: centre in local space, radius scaled by the largest axis of the world scale.</summary>
    public partial class SphereCollider : Collider
    {
        [SerializeField]
        private Vector3 m_Center;

        [SerializeField]
        private float m_Radius = 0.5f;

        public Vector3 center
        {
            get => m_Center;
            set => m_Center = value;
        }

        public float radius
        {
            get => m_Radius;
            set => m_Radius = value;
        }

        internal Vector3 WorldCenter => transform.TransformPoint(m_Center);

        internal float WorldRadius
        {
            get
            {
                Vector3 s = AbsScale;
                return Mathf.Abs(m_Radius) * Mathf.Max(s.x, Mathf.Max(s.y, s.z));
            }
        }

        public override Bounds bounds
        {
            get
            {
                float r = WorldRadius;
                return new Bounds(WorldCenter, new Vector3(2f * r, 2f * r, 2f * r));
            }
        }

        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 c = WorldCenter;
            Vector3 offset = position - c;
            float r = WorldRadius;
            return offset.magnitude <= r ? position : c + offset.normalized * r;
        }

        internal override bool SweepSphere(Vector3 origin, Vector3 dir, float radius, out float distance)
        {
            return RaySphere(origin, dir, WorldCenter, WorldRadius + radius, out distance);
        }

        internal override Vector3 ContactNormal(Vector3 center) => (center - WorldCenter).normalized;
    }

    /// <summary>A box collider: centre and size in local space, oriented and scaled by the Transform.</summary>
    public partial class BoxCollider : Collider
    {
        [SerializeField]
        private Vector3 m_Center;

        [SerializeField]
        private Vector3 m_Size = Vector3.one;

        public Vector3 center
        {
            get => m_Center;
            set => m_Center = value;
        }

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
        private Vector3 ToBox(Vector3 world) => Quaternion.Inverse(transform.rotation) * (world - transform.TransformPoint(m_Center));

        private Vector3 FromBox(Vector3 local) => transform.TransformPoint(m_Center) + transform.rotation * local;

        private static Vector3 Clamp(Vector3 p, Vector3 e)
        {
            return new Vector3(Mathf.Clamp(p.x, -e.x, e.x), Mathf.Clamp(p.y, -e.y, e.y), Mathf.Clamp(p.z, -e.z, e.z));
        }

        public override Bounds bounds
        {
            get
            {
                Vector3 e = WorldExtents;
                Quaternion q = transform.rotation;
                Vector3 x = q * new Vector3(e.x, 0f, 0f);
                Vector3 y = q * new Vector3(0f, e.y, 0f);
                Vector3 z = q * new Vector3(0f, 0f, e.z);
                Vector3 half = new Vector3(
                    Mathf.Abs(x.x) + Mathf.Abs(y.x) + Mathf.Abs(z.x),
                    Mathf.Abs(x.y) + Mathf.Abs(y.y) + Mathf.Abs(z.y),
                    Mathf.Abs(x.z) + Mathf.Abs(y.z) + Mathf.Abs(z.z));
                return new Bounds(transform.TransformPoint(m_Center), half * 2f);
            }
        }

        public override Vector3 ClosestPoint(Vector3 position) => FromBox(Clamp(ToBox(position), WorldExtents));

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

        internal override Vector3 ContactNormal(Vector3 center)
        {
            Vector3 local = ToBox(center);
            Vector3 e = WorldExtents;
            Vector3 outside = local - Clamp(local, e);
            if (outside.sqrMagnitude > 1e-10f)
            {
                return (transform.rotation * outside).normalized;
            }
            // On the surface (a ray hit): the face whose plane is nearest.
            int face = 0;
            float best = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float gap = e[i] - Mathf.Abs(local[i]);
                if (gap < best)
                {
                    best = gap;
                    face = i;
                }
            }
            Vector3 n = Vector3.zero;
            n[face] = local[face] < 0f ? -1f : 1f;
            return transform.rotation * n;
        }
    }

    /// <summary>A capsule collider: centre, radius, height and axis (0 = X, 1 = Y, 2 = Z) in local space.</summary>
    public partial class CapsuleCollider : Collider
    {
        [SerializeField]
        private Vector3 m_Center;

        [SerializeField]
        private float m_Radius = 0.5f;

        [SerializeField]
        private float m_Height = 2f;

        [SerializeField]
        private int m_Direction = 1;

        public Vector3 center
        {
            get => m_Center;
            set => m_Center = value;
        }

        public float radius
        {
            get => m_Radius;
            set => m_Radius = value;
        }

        public float height
        {
            get => m_Height;
            set => m_Height = value;
        }

        public int direction
        {
            get => m_Direction;
            set => m_Direction = value;
        }

        /// <summary>World end points of the axis segment, and the world radius.</summary>
        private void WorldShape(out Vector3 a, out Vector3 b, out float r)
        {
            Vector3 s = AbsScale;
            int axis = Mathf.Clamp(m_Direction, 0, 2);
            r = Mathf.Abs(m_Radius) * Mathf.Max(s[(axis + 1) % 3], s[(axis + 2) % 3]);
            float half = Mathf.Max(0f, Mathf.Abs(m_Height) * s[axis] * 0.5f - r);
            Vector3 local = Vector3.zero;
            local[axis] = 1f;
            Vector3 up = transform.rotation * local;
            Vector3 c = transform.TransformPoint(m_Center);
            a = c - up * half;
            b = c + up * half;
        }

        public override Bounds bounds
        {
            get
            {
                WorldShape(out Vector3 a, out Vector3 b, out float r);
                Vector3 min = new Vector3(Mathf.Min(a.x, b.x) - r, Mathf.Min(a.y, b.y) - r, Mathf.Min(a.z, b.z) - r);
                Vector3 max = new Vector3(Mathf.Max(a.x, b.x) + r, Mathf.Max(a.y, b.y) + r, Mathf.Max(a.z, b.z) + r);
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }

        public override Vector3 ClosestPoint(Vector3 position)
        {
            WorldShape(out Vector3 a, out Vector3 b, out float r);
            Vector3 q = ClosestOnSegment(position, a, b);
            Vector3 offset = position - q;
            return offset.magnitude <= r ? position : q + offset.normalized * r;
        }

        internal override bool SweepSphere(Vector3 origin, Vector3 dir, float radius, out float distance)
        {
            WorldShape(out Vector3 a, out Vector3 b, out float r);
            distance = 0f;
            if ((origin - ClosestOnSegment(origin, a, b)).magnitude <= r + radius)
            {
                return false;
            }
            return RayCapsule(origin, dir, a, b, r + radius, out distance);
        }

        internal override Vector3 ContactNormal(Vector3 center)
        {
            WorldShape(out Vector3 a, out Vector3 b, out float r);
            return (center - ClosestOnSegment(center, a, b)).normalized;
        }
    }
}
