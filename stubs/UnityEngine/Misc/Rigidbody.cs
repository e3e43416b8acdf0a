// Stand-in for the Unity engine: Rigidbody as state (velocity, angular velocity, kinematic, gravity,
// mass) and AddForce; Physics.Simulate moves it.
using System;

namespace UnityEngine
{
    /// <summary>How AddForce applies its vector.</summary>
    public enum ForceMode
    {
        Force = 0,
        Acceleration = 5,
        Impulse = 1,
        VelocityChange = 2
    }

    /// <summary>A body that Physics.Simulate moves by its velocity, under gravity unless kinematic.</summary>
    public partial class Rigidbody : Component
    {
        [SerializeField]
        private float m_Mass = 1f;

        [SerializeField]
        private bool m_UseGravity = true;

        [SerializeField]
        private bool m_IsKinematic;

        [NonSerialized]
        private Vector3 m_Velocity;

        [NonSerialized]
        private Vector3 m_AngularVelocity;

        public Vector3 velocity
        {
            get => m_Velocity;
            set => m_Velocity = value;
        }

        /// <summary>In radians per second, about the world axes.</summary>
        public Vector3 angularVelocity
        {
            get => m_AngularVelocity;
            set => m_AngularVelocity = value;
        }

        public float mass
        {
            get => m_Mass;
            set => m_Mass = value;
        }

        public bool useGravity
        {
            get => m_UseGravity;
            set => m_UseGravity = value;
        }

        public bool isKinematic
        {
            get => m_IsKinematic;
            set => m_IsKinematic = value;
        }

        /// <summary>Changes the velocity at once (a force over one fixed step, or an impulse).</summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (m_IsKinematic)
            {
                return;
            }
            switch (mode)
            {
                case ForceMode.Force:
                    m_Velocity += force / m_Mass * Time.fixedDeltaTime;
                    break;
                case ForceMode.Acceleration:
                    m_Velocity += force * Time.fixedDeltaTime;
                    break;
                case ForceMode.Impulse:
                    m_Velocity += force / m_Mass;
                    break;
                default:
                    m_Velocity += force;
                    break;
            }
        }
    }
}
