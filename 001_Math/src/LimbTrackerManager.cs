using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Solvira.Device.Tracker;

/// <summary>
/// Puts the left or right limb model on tracked devices. GameManager.onCalibrate assigns every
/// device again; a tracker without a model gets one by itself when AutoCalibrateModel accepts it.
/// Sides: DistanceX is positive to the headset's left (the player faces +z).
/// </summary>
public abstract class LimbTrackerManager : MonoBehaviour
{
    /// <summary>
    /// Model prefabs; the limb of their LimbCollisionHandler is given to a device's own handler.
    /// </summary>
    [SerializeField]
    protected GameObject leftModel;
    [SerializeField]
    protected GameObject rightModel;

    public UnityEvent LimbsUpdated = new UnityEvent();

    /// <summary>
    /// Trackers below this share of the headset's height are on the feet.
    /// </summary>
    private const float FEET_HEIGHT_RATIO = 0.4f;

    private Dictionary<Transform, GameObject> _models = new Dictionary<Transform, GameObject>();

    private void Start()
    {
        FindObjectOfType<GameManager>().onCalibrate.AddListener(Calibrate);
    }

    private void Update()
    {
        for (int i = 0; i < TrackerManager.Count; i++)
        {
            Transform tracker = TrackerManager.GetTracker((uint)i);
            if (tracker != null && !_models.ContainsKey(tracker))
            {
                AutoCalibrateModel(i);
            }
        }
    }

    protected abstract void Calibrate();

    protected abstract void AutoCalibrateModel(int index);

    protected abstract void CalibrateModel(int index, bool left);

    /// <summary>
    /// Removes every model this manager assigned.
    /// </summary>
    protected void Clear()
    {
        foreach (GameObject model in _models.Values)
        {
            if (model != null)
            {
                Destroy(model);
            }
        }
        _models.Clear();
    }

    protected bool IsFeet(Transform tracker)
    {
        return tracker.position.y < Camera.main.transform.position.y * FEET_HEIGHT_RATIO;
    }

    protected float DistanceX(Transform device)
    {
        Transform head = Camera.main.transform;
        Vector3 right = Vector3.ProjectOnPlane(head.right, Vector3.up).normalized;
        return Vector3.Dot(head.position - device.position, right);
    }

    /// <summary>
    /// Puts the side's model on the device (replacing its former one). A device with its own
    /// LimbCollisionHandler (a controller) takes the model's limb and look and keeps its own
    /// collider, so the model's colliders are turned off.
    /// </summary>
    protected void Assign(Transform device, bool left, out GameObject model)
    {
        if (_models.TryGetValue(device, out GameObject former) && former != null)
        {
            Destroy(former);
        }
        model = Instantiate(left ? leftModel : rightModel, device);
        model.transform.localPosition = Vector3.zero;
        model.transform.localRotation = Quaternion.identity;
        _models[device] = model;

        if (device.TryGetComponent(out LimbCollisionHandler handler))
        {
            LimbCollisionHandler modelHandler = model.GetComponent<LimbCollisionHandler>();
            if (modelHandler != null)
            {
                handler.limb = modelHandler.limb;
            }
            handler.VisualElement = model.GetComponent<LimbVisualElement>();
            foreach (Collider collider in model.GetComponentsInChildren<Collider>())
            {
                collider.enabled = false;
            }
        }
    }

    /// <summary>
    /// Assign with the side the device is on.
    /// </summary>
    protected void AutoAssign(Transform device, out GameObject model)
    {
        Assign(device, DistanceX(device) > 0, out model);
    }
}
