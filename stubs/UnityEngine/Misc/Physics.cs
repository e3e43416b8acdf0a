// Stand-in for the Unity engine: Physics scene queries (SphereCast against the enabled colliders of
// active objects), RaycastHit, LayerMask, QueryTriggerInteraction, and a simple rigidbody step.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Whether a query reports trigger colliders.</summary>
    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Ignore = 1,
        Collide = 2
    }

    /// <summary>What a query reports about the collider it hit.</summary>
    public partial struct RaycastHit
    {
        public Vector3 point { get; set; }

        public Vector3 normal { get; set; }

        public float distance { get; set; }

        public Collider collider { get; internal set; }

        public Transform transform => collider != null ? collider.transform : null;

        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
    }

    /// <summary>A set of layers, as a bit mask (bit n = layer n).</summary>
    [Serializable]
    public partial struct LayerMask
    {
        [SerializeField]
        private int m_Mask;

        /// <summary>Names of the 32 layers: the engine's built-in ones; the host may name the others.</summary>
        public static readonly string[] LayerNames = CreateLayerNames();

        public int value
        {
            get => m_Mask;
            set => m_Mask = value;
        }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;

        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(LayerNames, layerName);

        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? LayerNames[layer] ?? "" : "";

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string layerName in layerNames)
            {
                int layer = NameToLayer(layerName);
                if (layer >= 0)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }

        private static string[] CreateLayerNames()
        {
            string[] names = new string[32];
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            return names;
        }
    }

    /// <summary>Scene queries against the colliders of the scene, and the rigidbody step.</summary>
    public static partial class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        /// <summary>Whether queries with QueryTriggerInteraction.UseGlobal report triggers.</summary>
        public static bool queriesHitTriggers = true;

        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        /// <summary>
        /// Sweeps a sphere of <paramref name="radius"/> from <paramref name="origin"/> along
        /// <paramref name="direction"/> and reports the first collider it touches within
        /// <paramref name="maxDistance"/>. As in the engine, colliders that the sphere already
        /// overlaps at the origin are not reported.
        /// </summary>
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            float length = direction.magnitude;
            if (length < 1e-6f || radius < 0f)
            {
                return false;
            }
            Vector3 dir = direction / length;
            bool found = false;
            float best = maxDistance;
            foreach (Collider collider in QueryColliders(layerMask, queryTriggerInteraction))
            {
                if (collider.SweepSphere(origin, dir, radius, out float distance) && distance <= best)
                {
                    Vector3 center = origin + dir * distance;
                    Vector3 normal = collider.ContactNormal(center);
                    best = distance;
                    found = true;
                    hitInfo = new RaycastHit
                    {
                        distance = distance,
                        normal = normal,
                        point = center - normal * radius,
                        collider = collider
                    };
                }
            }
            return found;
        }

        /// <summary>Hooks the rigidbody step into the player loop (after each FixedUpdate pass).</summary>
#pragma warning disable CA2255 // The engine stand-in is loaded with the program; this registers the step once.
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void RegisterStep()
        {
            EngineHost.PhysicsStep += () => Simulate(Time.fixedDeltaTime);
        }
#pragma warning restore CA2255

        /// <summary>
        /// Moves every non-kinematic rigidbody of an active object by one step: gravity (when used)
        /// changes its velocity, then the velocity moves its transform and the angular velocity
        /// turns it. Colliders do not stop it.
        /// </summary>
        public static void Simulate(float step)
        {
            foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>())
            {
                if (body.isKinematic || !body.gameObject.activeInHierarchy)
                {
                    continue;
                }
                if (body.useGravity)
                {
                    body.velocity += gravity * step;
                }
                Transform t = body.transform;
                t.position += body.velocity * step;
                Vector3 w = body.angularVelocity;
                if (w.sqrMagnitude > 0f)
                {
                    t.rotation = Quaternion.AngleAxis(w.magnitude * step * Mathf.Rad2Deg, w.normalized) * t.rotation;
                }
            }
        }

        /// <summary>Enabled colliders of active objects, on a layer of the mask, triggers as asked.</summary>
        private static IEnumerable<Collider> QueryColliders(int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            bool hitTriggers = queryTriggerInteraction == QueryTriggerInteraction.Collide
                || (queryTriggerInteraction == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            foreach (Collider collider in Object.FindObjectsOfType<Collider>())
            {
                GameObject go = collider.gameObject;
                if (!collider.enabled || !go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0)
                {
                    continue;
                }
                if (collider.isTrigger && !hitTriggers)
                {
                    continue;
                }
                yield return collider;
            }
        }
    }
}
