/*
 * Each frame, in the editor too, shows the VVSD pivot only during the VVSD exercise, sets its
 * forward distance and spins it about Z.
 */
using UnityEngine;

[ExecuteAlways]
public class VVSDController : MonoBehaviour
{
    public Transform VVSDPivot;
    float _rotationDirectionCoefficient = 1;
    void Update()
    {
        float directionCoefficient = GameManager.Instance.AngleFrom < 0 ? -1 : 1;

        VVSDPivot.gameObject.SetActiveIfNeeded(Variables.Exercise == Exercise.VVSD);
        
        VVSDPivot.localPosition = Vector3.forward * (1.5f + Variables.VVSD.RodDistance);
        // Speed is per second; a negative AngleFrom and each InvertRotation call each reverse the
        // spin.
        VVSDPivot.localEulerAngles = new Vector3(0, 0, VVSDPivot.localEulerAngles.z + _rotationDirectionCoefficient * Variables.VVSD.RotationSpeed * directionCoefficient * Time.deltaTime);
    }
    
    public void InvertRotation()
    {
        _rotationDirectionCoefficient *= -1;
    }
}
