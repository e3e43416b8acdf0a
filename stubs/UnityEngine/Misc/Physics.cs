// Stand-in for the Unity engine: Physics scene queries (SphereCast against the enabled colliders of
// active objects), RaycastHit, LayerMask, and a simple rigidbody step.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>What a query reports about the collider it hit.</summary>
    public partial struct RaycastHit
    {
        public Collider collider { get; internal set; }
    }

    /// <summary>A set of layers, as a bit mask (bit n = layer n).</summary>
    [Serializable]
    public partial struct LayerMask
    {
        [SerializeField]
        private int m_Mask;

        public static implicit operator int(LayerMask mask) => mask.m_Mask;

        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };
    }

    /// <summary>Scene queries against the colliders of the scene, and the rigidbody step.</summary>
    public static partial class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        /// <summary>
        /// Sweeps a sphere of <paramref name="radius"/> from <paramref name="origin"/> along
        /// <paramref name="direction"/> and reports the first collider it touches within
        /// <paramref name="maxDistance"/>. As in the engine, colliders that the sphere already
        /// overlaps at the origin are not reported.
        /// </summary>
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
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
            foreach (Collider collider in QueryColliders(layerMask))
            {
                if (collider.SweepSphere(origin, dir, radius, out float distance) && distance <= best)
                {
                    best = distance;
                    found = true;
                    hitInfo = new RaycastHit { collider = collider };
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
        /// changes its velocity, then the velocity moves its transform. Colliders do not stop it.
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
            }
        }

        /// <summary>Enabled colliders of active objects, on a layer of the mask.</summary>
        private static IEnumerable<Collider> QueryColliders(int layerMask)
        {
            foreach (Collider collider in Object.FindObjectsOfType<Collider>())
            {
                GameObject go = collider.gameObject;
                if (!collider.enabled || !go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0)
                {
                    continue;
                }
                yield return collider;
            }
        }
    }
}
