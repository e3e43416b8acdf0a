// Stand-in for the Unity engine: SystemInfo (the machine's name).
using System;

namespace UnityEngine
{
    public static partial class SystemInfo
    {
        public static string deviceName => Environment.MachineName;
    }
}
