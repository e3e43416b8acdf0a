/*
 * Exposes trackers through a static facade whose Count and Get(index) forward to TrackerManager,
 * while TrackerBehaviour only stores an index on a GameObject.
 */
using Valve.VR;
using UnityEngine;
using Solvira.PatientManager;

namespace Solvira.Device.Tracker
{
    public class TrackerBehaviour : MonoBehaviour
    {
        public uint index;
    }

    public static class Trackers
    {

        #region properties

        public static int Count => TrackerManager.Count;

        #endregion


        #region public methods

        public static Transform Get(uint index)
        {
            return TrackerManager.GetTracker(index);
        }


        #endregion
    }
}
