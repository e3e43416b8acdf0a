/*
 * Assigns hand models to active controllers and non-foot trackers, splitting them into left and
 * right by the value DistanceX returns. It then sets each glove's pose for its device type.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Solvira.Device.Tracker;

public class HandTrackersManager : LimbTrackerManager
{

	[SerializeField]
	private ControllerCollisionHandler leftController;
	[SerializeField]
	private ControllerCollisionHandler rightController;

	protected override void Calibrate()
	{
		Clear();

		// Controllers get the keys -2 for left and -1 for right, so they stay apart from tracker
		// indices, which start at 0.
		List<KeyValuePair<int, float>> indexesAndDistanceX = new List<KeyValuePair<int, float>>();
		if (leftController.ControllerActive()) {
			indexesAndDistanceX.Add(new KeyValuePair<int, float>(-2, DistanceX(leftController.transform)));
		}
		if (rightController.ControllerActive()) {
			indexesAndDistanceX.Add(new KeyValuePair<int, float>(-1, DistanceX(rightController.transform)));
		}
		for (int i = 0; i < TrackerManager.Count; i++) {
			Transform tracker = TrackerManager.GetTracker((uint)i);
			if (!IsFeet(tracker)) {
				indexesAndDistanceX.Add(new KeyValuePair<int, float>(i, DistanceX(tracker)));
			}
		}
		
		indexesAndDistanceX = indexesAndDistanceX.OrderByDescending(x => x.Value).ToList();
		
		for (int i = 0; i < indexesAndDistanceX.Count; i++) {
			// After sorting by descending DistanceX, the first half counts as left: the first 2 of
			// 4 devices, or only the first of 3. A single device is left when its value is above
			// 0.
			bool left = indexesAndDistanceX.Count > 1 ? i < indexesAndDistanceX.Count / 2 : indexesAndDistanceX[i].Value > 0;
			if (indexesAndDistanceX[i].Key >= 0) {
				CalibrateModel(indexesAndDistanceX[i].Key, left);
			} else {
				CalibrateController(indexesAndDistanceX[i].Key == -1 ? rightController : leftController, left);
			}
		}

		LimbsUpdated.Invoke();
	}

	protected override void AutoCalibrateModel(int index)
	{
		var tracker = TrackerManager.GetTracker((uint)index);
		var cameraPos = Camera.main.transform.position;
		// Skipped when the camera is exactly at the origin. Otherwise the tracker must be higher
		// than 40% of the camera height, e.g. above 0.68 with the camera at 1.7.
		if (cameraPos != Vector3.zero && cameraPos.y * 0.4 < tracker.position.y) {
			AutoAssign(tracker, out GameObject go);

			if (go.TryGetComponent(out GlovesTransformByTrackerType glovesType)) {
				glovesType.ChangeType(GlovesTransformByTrackerType.TrackerType.WristTracker);
			}
		}
	}

	protected override void CalibrateModel(int index, bool left)
	{
		var tracker = TrackerManager.GetTracker((uint)index);
		Assign(tracker, left, out GameObject go);

		if (go.TryGetComponent(out GlovesTransformByTrackerType glovesType)) {
			glovesType.ChangeType(GlovesTransformByTrackerType.TrackerType.WristTracker);
		}
	}

	protected void CalibrateController(ControllerCollisionHandler cch, bool left)
	{
		Assign(cch.transform, left, out GameObject go);
		// Controllers do not keep a TrackerCollisionHandler, and their glove pose is set to
		// Controller.
		Destroy(go.GetComponent<TrackerCollisionHandler>());

		if (go.TryGetComponent(out GlovesTransformByTrackerType glovesType)) {
			glovesType.ChangeType(GlovesTransformByTrackerType.TrackerType.Controller);
		}
	}

	protected void AutoCalibrateController(ControllerCollisionHandler cch)
	{
		if (cch.ControllerActive()) {
			AutoAssign(cch.transform, out GameObject go);
			Destroy(go.GetComponent<TrackerCollisionHandler>());

			if (go.TryGetComponent(out GlovesTransformByTrackerType glovesType)) {
				glovesType.ChangeType(GlovesTransformByTrackerType.TrackerType.Controller);
			}
		}
	}
}
