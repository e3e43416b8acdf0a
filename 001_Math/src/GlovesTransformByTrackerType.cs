/*
 * Places this glove model at the local position and rotation set for the device it follows: a
 * controller, a wrist tracker or none.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GlovesTransformByTrackerType : MonoBehaviour
{
	[Serializable]
	public enum TrackerType
	{
		None,
		Controller,
		WristTracker
	}

	[Serializable]
	public class GloveTransformByType
	{
		[SerializeField]
		public TrackerType type;
		[SerializeField]
		public Vector3 position = Vector3.zero;
		[SerializeField]
		public Vector3 rotation = Vector3.zero;
	}

	private TrackerType _type;
	private TrackerCollisionHandler _collisionHandler;

	[SerializeField]
	public List<GloveTransformByType> glovesTransforms;

	// Start is called before the first frame update
	void Start()
	{
		_collisionHandler = GetComponent<TrackerCollisionHandler>();
	}

	// Update is called once per frame
	void Update()
	{
		// A destroyed handler compares equal to null, so removing it switches to the controller
		// pose. With a handler, only a Controller pose is switched to WristTracker, and a None
		// pose stays as it is.
		if (_collisionHandler == null) {
			if (_type != TrackerType.Controller) {
				ChangeType(TrackerType.Controller);
			}
		} else {
			if (_type == TrackerType.Controller) {
				ChangeType(TrackerType.WristTracker);
			}
		}
	}

	public void ChangeType(TrackerType type)
	{
		_type = type;

		GloveTransformByType checkType = null;
		for (int i = 0; i < glovesTransforms.Count && checkType == null; ++i) {
			if (glovesTransforms[i].type == type) {
				checkType = glovesTransforms[i];
			}
		}

		// Without a matching entry, the pose falls back to zero position and rotation.
		if (checkType == null) {
			Debug.LogWarning("[GlovesTransformByTrackerType] - No GlovesTransformByTracker found for " + type + ", assign default value.");
			checkType = new GloveTransformByType();
		}


		transform.localPosition = checkType.position;
		transform.localRotation = Quaternion.Euler(checkType.rotation);


	}
}
