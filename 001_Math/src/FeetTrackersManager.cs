/*
 * Finds the trackers worn on the feet, decides which one is left or right, and aligns a foot model
 * with each. Calibrate sorts foot trackers by DistanceX, calibrates each with a side, then raises
 * LimbsUpdated. Both model methods move the foot to a fixed height and turn it about x from the
 * tracker's pitch, mirroring it when the tracker's up axis faces forward.
 */
using UnityEngine;
using Solvira.Device.Tracker;
using Solvira;
using System.Linq;

public class FeetTrackersManager : LimbTrackerManager
{
    /// <summary>
    /// World y that each foot model is moved to, whatever height the tracker has.
    /// </summary>
    private float _estimatedTrackerHeight = 0.07f;

    protected override void Calibrate()
    {
        Clear();

        System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, float>> feet = new();

        for (uint index = 0; index < TrackerManager.Count; ++index)
        {
            UnityEngine.Transform tracker = TrackerManager.GetTracker(index);
            if (IsFeet(tracker))
                feet.Add(new System.Collections.Generic.KeyValuePair<int, float>((int)index, DistanceX(tracker)));
        }
        
        // Sort by X distance
        feet = feet.OrderByDescending(x => x.Value).ToList();

        // For each foot processed
        for (int i = 0; i < feet.Count; ++i)
        {
            // Check if left or right
            CalibrateModel(feet[i].Key, (feet.Count > 1) ?  i < (feet.Count / 2) : feet[i].Value > 0);
        }

        LimbsUpdated.Invoke();
    }

    protected override void AutoCalibrateModel(int index)
    {
        UnityEngine.Transform tracker = TrackerManager.GetTracker((uint)index);

        if (IsFeet(tracker))
        {
            // Assign feet model
            AutoAssign(tracker, out GameObject foot);

            // Compute rotation and position offset
            foot.transform.position += new Vector3(0f, _estimatedTrackerHeight - foot.transform.position.y, 0f);
            Vector3 rotationTrackerEuler = tracker.rotation.eulerAngles;
            
            // When the tracker's up axis has a forward component, the pitch is mirrored and the
            // model turned 180° about y. Otherwise, only the negated pitch is applied.
            if (Vector3.Dot(tracker.up, Vector3.forward) > 0)
            {
                foot.transform.localRotation = Quaternion.Euler(-rotationTrackerEuler.x + 180f, 180f, 0);
            }
            else
            {
                foot.transform.localRotation = Quaternion.Euler(-rotationTrackerEuler.x, 0, 0);
            }
        }
    }

    protected override void CalibrateModel(int index, bool left)
    {
        UnityEngine.Transform tracker = TrackerManager.GetTracker((uint)index);

        // Assign feet model
        Assign(tracker, left, out GameObject foot);

        // Compute rotation and position offset
        foot.transform.position += new Vector3(0f, _estimatedTrackerHeight - foot.transform.position.y, 0f);
        Vector3 rotationTrackerEuler = tracker.rotation.eulerAngles;
        
        if (Vector3.Dot(tracker.up, Vector3.forward) > 0)
        {
            foot.transform.localRotation = Quaternion.Euler(-rotationTrackerEuler.x + 180f, 180f, 0);
        }
        else 
        {
            foot.transform.localRotation = Quaternion.Euler(-rotationTrackerEuler.x, 0, 0);
        }
    }
}
