/*
 * Turns and moves the camera rig so that the tracked camera's horizontal facing and position match
 * a base pose. The base pose comes from an override transform if one is set, else from the parent
 * transform or from stored values in the project's package data. A recenter runs in Start, on an
 * external recenter event, on a configured key or joystick button 7, and once in Update when the
 * camera's local position first leaves zero outside screen mode. Each recenter that goes through
 * stores the camera's local height and raises OnRecentered.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.XR;

namespace Solvira.Tools
{
	/////<summary> Allow to recenter the user as in his institution, based on the tracking's user center </summary>
	public class SteamVR_Recenter : Singleton<SteamVR_Recenter>
	{
		public UnityEvent OnRecentered = new UnityEvent();

		/// <summary>
		/// When set, this takes priority over both package-data sources for position and forward.
		/// </summary>
		internal UnityEngine.Transform overrideBaseTransform;

		protected UnityEngine.KeyCode RecenterKey => Projects.GetProject().PackageData.recenter_KeyCode;

		protected virtual Vector3 BasePosition
		{
			get
			{
				if(overrideBaseTransform != null)
				{
					return overrideBaseTransform.position;
				}
				else if (Projects.GetProject().PackageData.recenter_FromParentTransform)
				{
					// Falls back to the world origin when there is no parent.
					return this.transform.parent?.position ?? Vector3.zero;
				}
				else
				{
					return Projects.GetProject().PackageData.recenter_BasePosition;
				}
			}
		}

		protected virtual Vector3 BaseForward
		{
			get
			{
				if (overrideBaseTransform != null)
				{
					return overrideBaseTransform.forward;
				}
				else if (Projects.GetProject().PackageData.recenter_FromParentTransform)
				{
					return this.transform.parent?.forward ?? Vector3.forward;
				}
				else
				{
					// Turns the stored Euler angles into a facing, e.g. (0, 90, 0) gives world +X.
					return Quaternion.Euler(Projects.GetProject().PackageData.recenter_BaseRotation) * Vector3.forward;
				}
			}
		}

		protected UnityEngine.Camera _mainCamera;
		protected UnityEngine.Camera MainCamera => _mainCamera ? _mainCamera : (_mainCamera = UnityEngine.Camera.main);

		protected UnityEngine.Transform _cameraRig;
		protected UnityEngine.Transform CameraRig => _cameraRig ?? (_cameraRig = this.transform);

		
		public static float CurrentRecenteredHeight { get; protected set; }

		protected bool SCREEN_MODE => Solvira.PatientManager.GPv3.TryGetParameter("SCREEN_MODE", false);

		protected bool _initialized = false;

		protected virtual void Start()
		{
			// Zeroing this lets Update treat the first non-zero local position as tracking having
			// started.
			MainCamera.transform.localPosition = Vector3.zero;

			Solvira.PatientManager.Communication.OnRecenter.AddListener(Recenter);

			Recenter();
		}

		protected virtual void Update()
		{
			// Runs at most once per instance, so the rig is aligned again once real tracking data
			// arrives.
			if (!SCREEN_MODE && !_initialized && MainCamera.transform.localPosition != Vector3.zero)
			{
				_initialized = true;
				Recenter();
			}

			if (Input.GetKeyDown(RecenterKey) || Input.GetKeyDown("joystick button 7"))
			{
				Recenter();
			}
		}

		public static void Recenter()
		{
			Singleton<SteamVR_Recenter>.Instance.Recenter(false);
		}

		protected virtual bool CanPerformRecenter(bool forced, out string error_message)
		{
			error_message = string.Empty;
			
			// A disabled component skips unless forced, with an empty message, so nothing is
			// logged.
			if(!forced && !enabled)
			{
				return false;
			}
			
			if (MainCamera == null)
			{
				error_message = "[Recenter] Can't find main camera";
				return false;
			}

			if (CameraRig == null)
			{
				error_message = "[Recenter] Can't find camera rig";
				return false;
			}

			return true;
		}

		public virtual void Recenter(bool forced)
		{
			if (!CanPerformRecenter(forced,out string error_message))
			{
				if(!string.IsNullOrEmpty(error_message))
				{
					Debug.LogError(error_message);
				}
				return;
			}

			RecenterBehaviour();
		}

		protected virtual void RecenterBehaviour()
		{
			// Signed angle on the XZ plane from camera facing to base facing, e.g. camera toward
			// +X and base toward +Z gives 90, so the rig yaw drops by 90.
			float deltaAngle = Vector2.SignedAngle(
				new Vector2(MainCamera.transform.forward.x, MainCamera.transform.forward.z),
				new Vector2(BaseForward.x, BaseForward.z)
				);

			// Only yaw is kept, and pitch and roll are reset to zero.
			CameraRig.localEulerAngles = new Vector3(0, CameraRig.localEulerAngles.y - deltaAngle, 0);

			// Subtracts the camera's offset from the rig after the rotation, so the camera lands
			// on BasePosition.
			Vector3 posOffset = BasePosition - (MainCamera.transform.position - CameraRig.position);

			if (Projects.GetProject().PackageData.recenter_ForcedHeight)
			{
				CameraRig.position = posOffset;
			}
			else
			{
				// Puts the rig itself at the base height, so the tracked head height stays above
				// it.
				CameraRig.position = new Vector3(posOffset.x, BasePosition.y, posOffset.z);
			}

			CurrentRecenteredHeight = MainCamera.transform.localPosition.y;

			OnRecentered.Invoke();
		}
	}
}
