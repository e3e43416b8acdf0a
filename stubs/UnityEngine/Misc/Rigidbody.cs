// Stand-in for the Unity engine: Rigidbody as state (velocity, kinematic, gravity); Physics.Simulate
// moves it.
using System;

namespace UnityEngine
{
    /// <summary>A body that Physics.Simulate moves by its velocity, under gravity unless kinematic.</summary>
    public partial class Rigidbody : Component
    {
        [SerializeField]
        private bool m_UseGravity = true;

        [SerializeField]
        private bool m_IsKinematic;

        [NonSerialized]
        private Vector3 m_Velocity;

        public Vector3 velocity
        {
            get => m_Velocity;
            set => m_Velocity = value;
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
    }
}
