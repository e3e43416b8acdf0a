// Stand-in for the Unity engine: ParticleSystem, Animator, AudioSource and AudioClip as plain state
// (no particles, animation or sound).
using System;

namespace UnityEngine
{
    /// <summary>Emits particles; only the module settings are kept.</summary>
    public partial class ParticleSystem : Component
    {
        [NonSerialized]
        internal VelocityOverLifetimeState m_VelocityOverLifetime = new VelocityOverLifetimeState();

        /// <summary>A view on this system's settings: writes through it change the system, as in the engine.</summary>
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);

        internal sealed class VelocityOverLifetimeState
        {
            public bool enabled;
            public MinMaxCurve x;
            public MinMaxCurve y;
            public MinMaxCurve z;
        }

        public partial struct VelocityOverLifetimeModule
        {
            private readonly ParticleSystem m_ParticleSystem;

            internal VelocityOverLifetimeModule(ParticleSystem particleSystem)
            {
                m_ParticleSystem = particleSystem;
            }

            private VelocityOverLifetimeState State => m_ParticleSystem.m_VelocityOverLifetime ??= new VelocityOverLifetimeState();

            public bool enabled
            {
                get => State.enabled;
                set => State.enabled = value;
            }

            public MinMaxCurve x
            {
                get => State.x;
                set => State.x = value;
            }

            public MinMaxCurve y
            {
                get => State.y;
                set => State.y = value;
            }

            public MinMaxCurve z
            {
                get => State.z;
                set => State.z = value;
            }
        }

        /// <summary>A module value; here only its constant form.</summary>
        public partial struct MinMaxCurve
        {
            public float constant;

            public MinMaxCurve(float constant)
            {
                this.constant = constant;
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
    }

    /// <summary>Drives animations from parameters (nothing is animated).</summary>
    public partial class Animator : Behaviour
    {
        public void SetFloat(string name, float value)
        {
        }
    }

    /// <summary>A sound (placeholder: no samples).</summary>
    public partial class AudioClip : Object
    {
    }

    /// <summary>Plays clips: the playing state is kept, nothing is heard.</summary>
    public partial class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;

        [NonSerialized]
        private bool m_Playing;

        public bool isPlaying => m_Playing;

        public void Play()
        {
            m_Playing = clip != null;
        }

        public void Stop()
        {
            m_Playing = false;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
        }
    }
}
