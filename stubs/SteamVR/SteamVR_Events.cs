// Stand-in for the SteamVR plug-in: SteamVR_Events, the static events SteamVR raises (here raised by
// the simulated CVRSystem when the host or a test changes a device).
using System.Collections.Generic;
using UnityEngine.Events;

namespace Valve.VR
{
    public static partial class SteamVR_Events
    {
        /// <summary>An event with listeners. As in the engine's events, a listener whose target object was destroyed is skipped.</summary>
        public partial class Event<T>
        {
            private readonly List<UnityAction<T>> m_Listeners = new List<UnityAction<T>>();

            public void Listen(UnityAction<T> action) => m_Listeners.Add(action);

            public void Remove(UnityAction<T> action) => m_Listeners.Remove(action);

            public void Send(T arg0)
            {
                foreach (UnityAction<T> listener in m_Listeners.ToArray())
                {
                    if (IsAlive(listener.Target))
                    {
                        listener(arg0);
                    }
                }
            }
        }

        public partial class Event<T0, T1>
        {
            private readonly List<UnityAction<T0, T1>> m_Listeners = new List<UnityAction<T0, T1>>();

            public void Listen(UnityAction<T0, T1> action) => m_Listeners.Add(action);

            public void Send(T0 arg0, T1 arg1)
            {
                foreach (UnityAction<T0, T1> listener in m_Listeners.ToArray())
                {
                    if (IsAlive(listener.Target))
                    {
                        listener(arg0, arg1);
                    }
                }
            }
        }

        private static bool IsAlive(object target) => !(target is UnityEngine.Object o) || o != null;

        /// <summary>A device index was connected (true) or disconnected (false).</summary>
        public static Event<int, bool> DeviceConnected = new Event<int, bool>();

        /// <summary>New poses of all device indices.</summary>
        public static Event<TrackedDevicePose_t[]> NewPoses = new Event<TrackedDevicePose_t[]>();
    }
}
