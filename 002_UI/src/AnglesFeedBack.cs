/*
 * Turns the head and rod pivots each frame to match GameManager's angles and draws a tolerance
 * wedge near the target head angle; Start caches the wedge's RectTransform and runs Update once so
 * the first frame is already posed.
 */
using Solvira;
using UnityEngine;
using UnityEngine.UI;

public class AnglesFeedBack : MonoBehaviour
{
    public RectTransform pivotHead;
    public RectTransform pivotRod;
    public Image headAreaImage;
    private RectTransform _headAreaTransfrom;

    void Start()
    {
        _headAreaTransfrom = headAreaImage.GetComponent<RectTransform>();
        Update();
    }

    void Update()
    {
        pivotHead.localEulerAngles = Vector3.forward * -Singleton<GameManager>.Instance.HeadAngle;
        // Horizontal exercises add 90° so the rod is drawn across the screen.
        pivotRod.localEulerAngles = Vector3.forward * (-Singleton<GameManager>.Instance.RodAngle + (Variables.ExerciseOrientation == Variables.Orientation.VERTICAL ? 0f : 90f));
        _headAreaTransfrom.localEulerAngles = -Vector3.forward * (Singleton<GameManager>.Instance.TargetHeadAngle + Variables.HandAngleTolerance / 2f);
        // The radial fill covers tolerance/360 of a circle, so a 20° tolerance gives about 0.056.
        headAreaImage.fillAmount = Variables.HandAngleTolerance / 360f;
    }
}
