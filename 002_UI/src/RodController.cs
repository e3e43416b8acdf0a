/*
 * Draws the rod every frame, including in edit mode, from the shared Variables state. The rod
 * pivot is shown only while communication is established, the RFT rod is not hidden, and the head
 * is not out of bounds in tilt mode with pausing enabled. Update picks the bar or image variant
 * from the rod type and orientation, and applies the stored angle to the pivot. The angle changes
 * only through the Angle setter or RotateRod. ScaleRod places and sizes the rod from a
 * per-exercise parameter entry. ShowArrows plays a two-second fading hint arrow, then puts the
 * arrows pivot back under the rod pivot.
 */
using Solvira;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[ExecuteAlways]
public class RodController : MonoBehaviour
{
    public Transform rod_objects;

    public RectTransform rod_pivot;

    public GameObject rod_vertical_bar;

    public GameObject rod_horizontal_bar;

    public Image rod_vertical_image;

    public Image rod_horizontal_image;

    public RectTransform arrowsPivot;

    public Image turnLeftArrow;
    public Image turnRightArrow;

    public float rod_speed_fast = 10f;
    public float rod_speed_low = 1f;

    /// <summary>
    /// GetParameters looks entries up by the integer value of Exercise, so list order must follow
    /// the enum order. The last entry is also used for the RFT bedroom.
    /// </summary>
    [Serializable]
    public class RodParameters
    {
        public Exercise exercise;

        public float rodLengths;

        public Color backgroundColor;

        /// <summary>
        /// Local z offset given to rod_pivot by ScaleRod.
        /// </summary>
        public float rodDistance = 1.49f;
    }

    public List<RodParameters> parameters = new List<RodParameters>();

    /// <summary>
    /// Indexed by Variables.RodImageIndex modulo the array length, so large indices wrap: index 5
    /// with 3 sprites uses sprite 2.
    /// </summary>
    public Sprite[] rodImages = new Sprite[0];

    /// <summary>
    /// Holds the running arrow animation so that a new ShowArrows call can stop the previous one
    /// before starting another.
    /// </summary>
    private Coroutine _coroutine;

    private float _angle;

    /// <summary>
    /// Starts at -1 so the sprite is assigned on the first Update whenever RodImageIndex differs
    /// from it. After that it is reassigned only when the index changes.
    /// </summary>
    private int _previous_sprite_index = -1;

    public float Angle
    {
        get => _angle;
        set => _angle = value;
    }

    private void Start()
    {
        turnLeftArrow.gameObject.SetActive(false);
        turnRightArrow.gameObject.SetActive(false);
    }

    private void Update()
    {
        var isHeadTiltChoiceIncorrect = false;
        var isHeadTiltIncorrect = Variables.InclinaisonMode && GameManager.Instance.IsHeadOutOfBounds() && Variables.PauseWhenHeadOutOfBounds;
        // The container stays visible whenever communication is established, even when the pivot
        // below is hidden for a hidden rod or a bad head tilt.
        rod_objects.gameObject.SetActiveIfNeeded(PatientManager.Communication.CommunicationEtablished | isHeadTiltChoiceIncorrect);
        rod_pivot.gameObject.SetActiveIfNeeded((PatientManager.Communication.CommunicationEtablished && !Variables.RFT.HideRod && !isHeadTiltIncorrect) | isHeadTiltChoiceIncorrect);
        // The angle is applied as a negated Z rotation, so a positive _angle turns the rod
        // opposite to Unity's positive Z rotation.
        rod_pivot.localEulerAngles = -Vector3.forward * _angle;
        rod_vertical_bar.SetActiveIfNeeded(Variables.RodType == RodType.Rod && Variables.ExerciseOrientation == Orientation.Vertical);
        rod_horizontal_bar.SetActiveIfNeeded(Variables.RodType == RodType.Rod && Variables.ExerciseOrientation == Orientation.Horizontal);
        rod_vertical_image.gameObject.SetActiveIfNeeded(Variables.RodType == RodType.Image && Variables.ExerciseOrientation == Orientation.Vertical);
        rod_horizontal_image.gameObject.SetActiveIfNeeded(Variables.RodType == RodType.Image && Variables.ExerciseOrientation == Orientation.Horizontal);
        if (_previous_sprite_index != Variables.RodImageIndex)
        {
            // Both image variants share one sprite, so switching orientation needs no
            // reassignment.
            rod_vertical_image.sprite = rod_horizontal_image.sprite = rodImages[Variables.RodImageIndex % rodImages.Length];
            _previous_sprite_index = Variables.RodImageIndex;
        }
        ScaleRod();
    }

    /// <summary>
    /// Speed is in degrees per second and is integrated over frame time: speed 10 at 0.02 s per
    /// frame adds 0.2 degrees. While the head is out of bounds in tilt mode with pausing enabled,
    /// the angle does not change.
    /// </summary>
    public void RotateRod(float speed)
    {
        var isHeadTiltIncorrect = Variables.InclinaisonMode && GameManager.Instance.IsHeadOutOfBounds() && Variables.PauseWhenHeadOutOfBounds;
        if (isHeadTiltIncorrect) return;
        Angle += speed * Time.deltaTime;
    }

    public void RotateRod(float moveFastAxis, float moveSlowAxis)
    {
        // Blends the two input axes. With the defaults, a fast axis of 1 and a slow axis of 0.5
        // give 10·1 + 1·0.5 = 10.5 degrees per second.
        var totalSpeed = rod_speed_fast * moveFastAxis + rod_speed_low * moveSlowAxis;
        RotateRod(totalSpeed);
    }

    private void ScaleRod()
    {
        var parameters = GetParameters();
        rod_pivot.localPosition = new Vector3(0, 0, parameters.rodDistance);

        // For VVSD the length shrinks as the VVSD rod distance grows, since scale = 3·rodLengths /
        // (3 + 2·RodDistance). For example, rodLengths 1 gives scale 1 at distance 0 and 3/6 = 0.5
        // at distance 1.5. Only Y is scaled, so the bar's thickness is kept.
        if (Variables.Exercise is Exercise.VVSD)
        {
            float scale = (2 * (1.5f * parameters.rodLengths)) /
                          (3 + 2 * Variables.VVSD.RodDistance);
            rod_vertical_bar.transform.localScale = new Vector3(1, scale, 1);
            rod_horizontal_bar.transform.localScale = new Vector3(1, scale, 1);
        }
        else
        {
            rod_vertical_bar.transform.localScale = new Vector3(1, parameters.rodLengths, 1);
            rod_horizontal_bar.transform.localScale = new Vector3(1, parameters.rodLengths, 1);
        }
    }

    private RodParameters GetParameters()
    {
        // The RFT bedroom uses the last list entry. Every other case indexes the list by the
        // Exercise value.
        if (Variables.Exercise is Exercise.RFT && Variables.RFT.Environment is RFTEnvironment.Bedroom)
        {
            return parameters[parameters.Count - 1];
        }

        return parameters[(int) Variables.Exercise];
    }

    public void ShowArrows()
    {
        // Does nothing when arrows are disabled, and leaves any running animation alone.
        if (!Variables.ShowArrows) return;
        if (_coroutine is not null) StopCoroutine(_coroutine);
        _coroutine = StartCoroutine(ShowArrowsAnimation());
    }

    private IEnumerator ShowArrowsAnimation()
    {
        // The arrows pivot is moved under rod_objects so it no longer follows the rod's rotation
        // while shown. It is aimed at the negated start angle, plus 90 degrees in horizontal
        // orientation.
        arrowsPivot.transform.SetParent(rod_objects);
        arrowsPivot.localEulerAngles = Vector3.forward *
                                       (-GameManager.Instance.AngleFrom + (Variables.ExerciseOrientation is Orientation.Vertical ? 0 : 90));
        
        // An AngleFrom of zero counts as positive.
        var direction = (GameManager.Instance.AngleFrom < 0) ? -1 : 1;

        (direction < 0 ? turnLeftArrow : turnRightArrow).gameObject.SetActive(false);
        // The other arrow is hidden first. A positive start angle shows the left-turn arrow, and a
        // negative one shows the right-turn arrow.
        var arrow = (direction > 0) ? turnLeftArrow : turnRightArrow;
        arrow.gameObject.SetActive(true);

        var arrowColor = new Color(0.83f, 0.49f, 0.03f);
        // Alpha is Clamp01 of the remaining time, so the arrow stays opaque for about the first
        // second and fades to zero over the second one.
        for (float time = 2; time > 0; time -= Time.deltaTime)
        {
            arrow.color = arrowColor * new Color(1, 1, 1, Mathf.Clamp01(time));
            yield return new WaitForEndOfFrame();
        }

        // Restores full alpha so the next showing starts opaque.
        arrow.color = arrowColor;

        arrow.gameObject.SetActive(false);
        // Puts the pivot back under rod_pivot with a zeroed local transform, so it follows the rod
        // again.
        arrowsPivot.transform.SetParent(rod_pivot.transform);
        arrowsPivot.transform.localPosition = Vector3.zero;
        arrowsPivot.transform.localEulerAngles = Vector3.zero;
        _coroutine = null;
    }
}
