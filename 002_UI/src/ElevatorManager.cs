/*
 * Each frame moves the elevation point toward elevationObjective at elevationSpeed units per
 * second and places both the camera origin and the cabin there.
 */
using UnityEngine;

public partial class ElevatorManager : MonoBehaviour 
{
	public Vector3 elevation;
	public Vector3 elevationObjective;
	public float elevationSpeed;
	public GameObject cameraOrigin;
	public GameObject elevatorCabine;

	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
		elevation += ComputeNextVector (elevation, elevationObjective, elevationSpeed);

		cameraOrigin.transform.position = elevation;
		elevatorCabine.transform.position = elevation;
	}

	private Vector3 BoundedNormalize(Vector3 v)
	{
		return (v.magnitude > 1) ? v.normalized : v;
	}

	private Vector3 ComputeNextVector(Vector3 origin, Vector3 objective, float speed)
	{
		Vector3 straitHeadVector = objective - origin;
		Vector3 next = straitHeadVector.normalized * speed * Time.deltaTime;
		// When the step would pass the objective, the remaining offset is returned instead, so
		// speed 2 over 0.5 s with 0.4 left moves exactly 0.4.
		return (next.magnitude < straitHeadVector.magnitude) ? next : straitHeadVector;
	}
}
