/*
 * Runs a subjective-vertical measurement session driven by OldVariables.Instance. Each frame it
 * shows the rod variant for the current mode and type only while the head tilt is within half the
 * tolerance, or tilt mode is off. It also places the rod and backgrounds, spins the VVSD
 * background and turns input into rod rotation. The rod angle is stored only in RodPivot's Z euler
 * angle and is read back by GetRodAngle. On communication initialization a forced NextSequence
 * clears the results and shows the first target angle. Each later NextSequence records the rod
 * angle, advances through target angles and head tilts, and quits once every sequence is done.
 */
using System.Collections;
using System.Collections.Generic;
using Valve.VR;
using System.Linq;
using Solvira;
using PatientManager = Solvira.PatientManager;
using UnityEngine;
using UnityEngine.UI;

public class SubjectiveVerticalRotation : MonoBehaviour
{
    public Transform RodObjects;
    public RectTransform RodPivot;

    public RectTransform VVSDBackgroundPivot;
    public Transform RFTBackgroundPivot;

    public Transform RFT_Box;
    public Transform RFT_Room;

    public RectTransform verticalBar;
    public RectTransform horizontalBar;

    public RectTransform verticalImage;
    public RectTransform horizontalImage;

    public RectTransform arrowsPivot;
    
    public Image turnLeftArrow;
    public Image turnRightArrow;

    public Camera mainCamera;

    public Sprite[] rodImages;

    /// <summary>
    /// Set by EndOfExercise. Update hides RodObjects while it is true.
    /// </summary>
    public bool isTestEnded;

    public SteamVR_Action_Boolean triggerAction;
    public SteamVR_Action_Boolean trackpadAction;

    public SteamVR_Behaviour_Pose leftController;
    public SteamVR_Behaviour_Pose rightController;

    /// <summary>
    /// The instances need a Rigidbody, since input handling reads one to hold and then throw each
    /// ball.
    /// </summary>
    public Transform prefabBall;

    private Transform _leftBall;
    private Transform _rightBall;

    [Header("Settings")] 
    public float speedFast = 10f;
    public float speedLow = 1f;
    /// <summary>
    /// Set to ±1 by SetRodAngle for each new target. It sets the VVSD background's spin direction
    /// and which hint arrow is shown.
    /// </summary>
    public float rotationDirection = 1f;

    [System.Serializable]
    public class SubjectiveVerticalParameters
    {
        /// <summary>
        /// Matched against currentExercice by GetParameters. The list's last entry is also used for
        /// the RFT room.
        /// </summary>
        public OldVariables.Exercices exercice;
        public float rodLengths;

        public Color backgroundColor;

        public float rodDistance = 1.49f;
    }

    public List<SubjectiveVerticalParameters> parameters = new List<SubjectiveVerticalParameters>();

    [System.Serializable]
    public class Results
    {
        [System.Serializable]
        public class Result
        {
            public float headTilt;
            public int sequenceIndex;
            /// <summary>
            /// Rod angle folded into [-90, 90] and rounded to two decimals.
            /// </summary>
            public float rodAngle;
            public float headAngle;

            public Result(float headTilt,int sequenceIndex, float rodAngle, float headAngle)
            {
                this.headTilt = headTilt;
                this.sequenceIndex = sequenceIndex;
                this.rodAngle = rodAngle;
                this.headAngle = headAngle;
            }
        }

        public List<Result> results = new List<Result>();

        /// <summary>
        /// headTilt is the target head rotation, not the measured one. AddResult stores 0 in its
        /// place.
        /// </summary>
        public void AddResultTiltMode(float headTilt,int sequenceIndex, float rodAngle, float headAngle)
        {
            Debug.Log("Add new result : " + headTilt + " " + sequenceIndex + " " + rodAngle + " " + headAngle);
            results.Add(new Result(headTilt,sequenceIndex, rodAngle, headAngle));
        }
        public void AddResult(int sequenceIndex, float rodAngle, float headAngle)
        {
            Debug.Log("Add new result : " + sequenceIndex + " " + rodAngle + " " + headAngle);
            results.Add(new Result(0, sequenceIndex, rodAngle, headAngle));
        }

        public List<float> GetRodAngles()
        {
            return results.Select(x => x.rodAngle).ToList();
        }

        public List<float> GetHeadAngles()
        {
            return results.Select(x => x.headAngle).ToList();
        }
    }

    /// <summary>
    /// Index into angles of the target currently shown. At -1 the next NextSequence records nothing
    /// and clears the results instead.
    /// </summary>
    [HideInInspector] public int measureIndex = -1;
    /// <summary>
    /// Row index into headAngles and titledAngleResult. It advances each time measureIndex wraps
    /// past the end of angles.
    /// </summary>
    [HideInInspector] public int tiltIndex = -1;

    private float _vvsdRotationCoefficient = 1;

    public Results resultsContainer = new Results();

    private void Start()
    {
        turnLeftArrow.gameObject.SetActive(false);
        turnRightArrow.gameObject.SetActive(false);
        //Rotating rod to start angle
        measureIndex = -1;
        tiltIndex = 0;

        // The forced call skips the head-tilt check. With measureIndex at -1 it only clears the
        // results, then moves to the first target angle.
        PatientManager.Communication.OnInitialization.AddListener(() =>
        {
            SetRodAngle(OldVariables.Instance.angles[0]);
            NextSequence(true);
        });
    }

    private Coroutine C_ShowArrows;

    private void Update()
    {
        // The head must be within half the tolerance of the target. For example, tolerance 4 and
        // target 20 accept head angles strictly between 18 and 22. Outside tilt mode this is
        // always true.
        bool isHeadTiltCorrect = Mathf.Abs(GetHeadAngle() - GetWantedHeadRotation()) < OldVariables.Instance.headAngleTolerance / 2f || !OldVariables.Instance.modeInclinaison;

        verticalBar.gameObject.SetActive(OldVariables.Instance.currentMode == OldVariables.Modes.VERTICAL && OldVariables.Instance.currentType == OldVariables.Types.ROD && isHeadTiltCorrect);
        horizontalBar.gameObject.SetActive(OldVariables.Instance.currentMode == OldVariables.Modes.HORIZONTAL && OldVariables.Instance.currentType == OldVariables.Types.ROD && isHeadTiltCorrect);
        
        verticalImage.gameObject.SetActive(OldVariables.Instance.currentMode == OldVariables.Modes.VERTICAL && OldVariables.Instance.currentType == OldVariables.Types.IMAGE && isHeadTiltCorrect);
        horizontalImage.gameObject.SetActive(OldVariables.Instance.currentMode == OldVariables.Modes.HORIZONTAL && OldVariables.Instance.currentType == OldVariables.Types.IMAGE && isHeadTiltCorrect);
        
        // When asservissement is set, the rod follows the camera. Otherwise it sits at the world
        // origin. Local position and rotation are reset each frame so it sits on the parent's
        // origin.
        RodObjects.SetParent(OldVariables.Instance.asservissement ? mainCamera.transform : null);
        RodObjects.localPosition = Vector3.zero;
        RodObjects.localEulerAngles = Vector3.zero;
        VVSDBackgroundPivot.gameObject.SetActive(OldVariables.Instance.currentExercice == OldVariables.Exercices.VVSD);
        // The background sits 1.5 units ahead, plus the VVSD rod distance during VVSD.
        VVSDBackgroundPivot.localPosition = Vector3.forward * (1.5f + (OldVariables.Instance.currentExercice == OldVariables.Exercices.VVSD ? OldVariables.Instance.VVSDRodDistance : 0));

        // Accumulates Z rotation at rotationSpeed degrees per second. The direction is the product
        // of the I/F8 coefficient and the current rotationDirection.
        VVSDBackgroundPivot.transform.localEulerAngles = new Vector3(0, 0,
            VVSDBackgroundPivot.transform.localEulerAngles.z +
            _vvsdRotationCoefficient * OldVariables.Instance.rotationSpeed * rotationDirection * Time.deltaTime);

        RFTBackgroundPivot.transform.localEulerAngles = new Vector3(0, 0, OldVariables.Instance.RFTAngle);
        RFT_Box.gameObject.SetActive(OldVariables.Instance.currentExercice == OldVariables.Exercices.RFT &&
                                     OldVariables.Instance.currentRFTType == OldVariables.RFTTypes.BOX);
        RFT_Room.gameObject.SetActive(OldVariables.Instance.currentExercice == OldVariables.Exercices.RFT &&
                                      OldVariables.Instance.currentRFTType == OldVariables.RFTTypes.ROOM);

        // With the rod type and the BOX RFT type, the rod is halved across its width: X in
        // vertical mode, Y in horizontal mode.
        RodPivot.localScale = new Vector3(OldVariables.Instance.currentType == OldVariables.Types.ROD 
                                              && OldVariables.Instance.currentRFTType == OldVariables.RFTTypes.BOX
                                              && OldVariables.Instance.currentMode == OldVariables.Modes.VERTICAL
            ? 0.5f
            : 1,
            (OldVariables.Instance.currentType == OldVariables.Types.ROD 
             && OldVariables.Instance.currentRFTType == OldVariables.RFTTypes.BOX
             && OldVariables.Instance.currentMode == OldVariables.Modes.HORIZONTAL)
                ? 0.5f
                : 1,1);

        SetSpecialRodScale();
        // Input runs after layout, so rotation applied this frame is first drawn on the next
        // Update.
        InputsListener();
        RodObjects.gameObject.SetActive(!isTestEnded);
    }

    void InputsListener()
    {
        // A trackpad press replaces any existing ball with a new one held kinematically at the
        // controller.
        if (trackpadAction.GetStateDown(SteamVR_Input_Sources.LeftHand))
        {
            if (_leftBall != null) Destroy(_leftBall.gameObject);
            _leftBall = Instantiate(prefabBall, leftController.transform);
            _leftBall.localPosition = Vector3.zero;
            _leftBall.localRotation = Quaternion.identity;
            _leftBall.GetComponent<Rigidbody>().isKinematic = true;
        }

        if (trackpadAction.GetStateDown(SteamVR_Input_Sources.RightHand))
        {
            if (_rightBall != null) Destroy(_rightBall.gameObject);
            _rightBall = Instantiate(prefabBall, rightController.transform);
            _rightBall.localPosition = Vector3.zero;
            _rightBall.localRotation = Quaternion.identity;
            _rightBall.GetComponent<Rigidbody>().isKinematic = true;
        }

        // On release the ball is detached, given physics, and launched along its forward axis at 3
        // units per second.
        if (trackpadAction.GetStateUp(SteamVR_Input_Sources.LeftHand) && _leftBall != null)
        {
            _leftBall.SetParent(null);
            _leftBall.GetComponent<Rigidbody>().isKinematic = false;
            _leftBall.GetComponent<Rigidbody>().velocity = _leftBall.forward * 3;
        }

        if (trackpadAction.GetStateUp(SteamVR_Input_Sources.RightHand) && _rightBall != null)
        {
            _rightBall.SetParent(null);
            _rightBall.GetComponent<Rigidbody>().isKinematic = false;
            _rightBall.GetComponent<Rigidbody>().velocity = _rightBall.forward * 3;
        }


        bool moveLeftFast = triggerAction.GetState(SteamVR_Input_Sources.LeftHand);
        bool moveRightFast = triggerAction.GetState(SteamVR_Input_Sources.RightHand);
        // The left trigger gives -1 and the right gives +1, so holding both gives 0. The sum is
        // added to the MoveFast axis and clamped to [-1, 1].
        float triggersInput = (moveLeftFast ? -1 : 0) + (moveRightFast ? 1 : 0);
        float axisFast = Mathf.Clamp(Input.GetAxis("MoveFast") + triggersInput, -1, 1);
        float axisSlow = Mathf.Clamp(Input.GetAxis("MoveSlow"), -1, 1);
        // Degrees per second passed to RotateRod. For example, a full fast axis with no slow input
        // gives 10.
        float totalSpeed = ((speedFast * axisFast) + (speedLow * axisSlow));

        // Mirrors the RFT frame angle and reverses the VVSD spin together.
        if (Input.GetKeyDown(KeyCode.I) || Input.GetKeyDown(KeyCode.F8))
        {
            OldVariables.Instance.RFTAngle *= -1;
            _vvsdRotationCoefficient *= -1;
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Debug.Log("Escape button pressed");
            CloseApplication();
        }

        // Requests the next sequence. NextSequence ignores the request while the head tilt is
        // outside tolerance in tilt mode.
        if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.F1))
        {
            NextSequence();
        }

        RotateRod(totalSpeed);
    }

    /// <summary>
    /// Rounds to the given decimals by scaling: 12.3456 with 2 decimals becomes 1234.56, which
    /// rounds to 1235 and gives 12.35.
    /// </summary>
    float RoundedAngle(float angle, int decimals = 2)
    {
        float multiplier = Mathf.Pow(10, decimals);
        return Mathf.Round(angle * multiplier) / multiplier;
    }

    void NextSequence(bool forced = false)
    {
        if ((Mathf.Abs(GetHeadAngle() - GetWantedHeadRotation()) < OldVariables.Instance.headAngleTolerance / 2f ||
             !OldVariables.Instance.modeInclinaison) || forced
           )
        {
            // The first call after initialization only clears any earlier results.
            if ((measureIndex) < 0)
            {
                resultsContainer.results.Clear();
            }
            else
            {
                float rodAngle = GetRodAngle();
                // Folds the reading into [-90, 90], since a rod at 120 degrees lies on the same
                // line as one at -60. Likewise -100 becomes 80.
                if (rodAngle > 90) rodAngle -= 180;
                if (rodAngle < -90) rodAngle += 180;

                Debug.Log($"index angle : {measureIndex} , index head : {tiltIndex}");

                if (OldVariables.Instance.modeInclinaison)
                {
                    // Tilt mode records the target head tilt as well. It writes the rod angle into
                    // the cell for the current tilt and target before sending results.
                    resultsContainer.AddResultTiltMode(GetWantedHeadRotation(), measureIndex, RoundedAngle(rodAngle, 2),
                        RoundedAngle(GetHeadAngle(), 2));

                    OldVariables.Instance.titledAngleResult[tiltIndex][measureIndex] = RoundedAngle(rodAngle, 2);
                    OldVariables.Instance.SendResultsToGP();
                }
                else
                {
                    resultsContainer.AddResult(measureIndex, RoundedAngle(rodAngle, 2), RoundedAngle(GetHeadAngle(), 2));
                    // Outside tilt mode, each measure appends a pair of rod angle and head angle,
                    // both rounded.
                    OldVariables.Instance.angleResult.Add(new[]
                        {RoundedAngle(rodAngle, 2), RoundedAngle(GetHeadAngle(), 2)});

                    Debug.Log(string.Format("{0},{1} added to AngleResult {2}", rodAngle, GetHeadAngle(),
                        OldVariables.Instance.angleResult));
                    OldVariables.Instance.SendResultsToGP();
                }
            }


            // With three target angles, measureIndex runs 0, 1, 2, then wraps to 0 and tiltIndex
            // increases by one.
            measureIndex++;
            if (measureIndex >= OldVariables.Instance.angles.Count)
            {
                tiltIndex++;
                measureIndex = 0;
            }

            // Without tilt mode the session ends after one pass over the angles. With tilt mode it
            // ends after one pass per head angle.
            if ((!OldVariables.Instance.modeInclinaison && tiltIndex > 0) ||
                (OldVariables.Instance.modeInclinaison && tiltIndex >= OldVariables.Instance.headAngles.Count))
            {
                EndOfExercise();
            }

            if (measureIndex < OldVariables.Instance.angles.Count)
            {
                // Sets the rod to the next start angle. The returned sign chooses the spin
                // direction and the hint arrow.
                rotationDirection = SetRodAngle(OldVariables.Instance.angles[measureIndex]);
            }

            if (OldVariables.Instance.showArrows && measureIndex < OldVariables.Instance.angles.Count)
            {
                if (C_ShowArrows is not null) StopCoroutine(C_ShowArrows);
                C_ShowArrows = StartCoroutine(ShowArrows(OldVariables.Instance.angles[measureIndex]));
            }
        }
    }

    /// <summary>
    /// Same animation as the rod hint elsewhere. The arrows pivot is aimed at the negated start
    /// angle, plus 90 degrees in horizontal mode. A positive rotationDirection shows the left-turn
    /// arrow, and the arrow fades out over about two seconds before returning under RodPivot.
    /// </summary>
    private IEnumerator ShowArrows(float angle = 0)
    {
        arrowsPivot.transform.SetParent(RodObjects);
        arrowsPivot.localEulerAngles = Vector3.forward *
            (-angle + ((OldVariables.Instance.currentMode is OldVariables.Modes.VERTICAL) ? 0 : 90));

        (rotationDirection < 0 ? turnLeftArrow : turnRightArrow).gameObject.SetActive(false);
        var arrow = (rotationDirection > 0) ? turnLeftArrow : turnRightArrow;
        arrow.gameObject.SetActive(true);
            
        var arrowColor = new Color(0.83f, 0.49f, 0.03f);
        for (float time = 2; time > 0; time -= Time.deltaTime)
        {
            arrow.color = arrowColor * new Color(1, 1, 1, Mathf.Clamp01(time));
            yield return new WaitForEndOfFrame();
        }
        arrow.color = arrowColor;

        arrow.gameObject.SetActive(false);
        arrowsPivot.transform.SetParent(RodPivot.transform);
        arrowsPivot.transform.localPosition = Vector3.zero;
        arrowsPivot.transform.localEulerAngles = Vector3.zero;
        C_ShowArrows = null;
    }

    /// <summary>
    /// Sends results and parameters before quitting, so the last state reaches the receiver.
    /// </summary>
    public void CloseApplication()
    {
        Debug.Log("Application closing");
        RefreshGPValues();
        Application.Quit();
    }

    void EndOfExercise()
    {
        Debug.Log(
            $" index = {tiltIndex} head angle count {OldVariables.Instance.headAngles.Count}");
        Debug.Log("End of exercice called !");
        isTestEnded = true;
        RefreshGPValues();
        Application.Quit();
    }

    void RefreshGPValues()
    {
        OldVariables.Instance.SendResultsToGP();
        OldVariables.Instance.SendParamsToGP();
    }

    /// <summary>
    /// Returns the last entry for the RFT room. Otherwise it returns the first entry whose exercice
    /// matches the current one.
    /// </summary>
    private SubjectiveVerticalParameters GetParameters()
    {
        //case ROOM
        if (OldVariables.Instance.currentExercice == OldVariables.Exercices.RFT &&
            OldVariables.Instance.currentRFTType == OldVariables.RFTTypes.ROOM)
        {
            return parameters[parameters.Count - 1];
        }

        return parameters.Find(x => x.exercice == OldVariables.Instance.currentExercice);
    }

    void SetSpecialRodScale()
    {
        // Pushes the rod forward by the exercise's distance. The VVSD length follows 3·rodLengths
        // / (3 + 2·VVSDRodDistance), so rodLengths 1 at distance 1.5 gives 0.5.
        RodPivot.localPosition = new Vector3(0, 0, GetParameters().rodDistance);
        if (OldVariables.Instance.currentExercice == OldVariables.Exercices.VVSD)
        {
            float scale = (2 * (1.5f * GetParameters().rodLengths)) / (3 + 2 * OldVariables.Instance.VVSDRodDistance);
            verticalBar.localScale = new Vector3(1, scale, 1);
            horizontalBar.localScale = new Vector3(1, scale, 1);
        }
        else
        {
            verticalBar.localScale = new Vector3(1, GetParameters().rodLengths, 1);
            horizontalBar.localScale = new Vector3(1, GetParameters().rodLengths, 1);
        }
    }

    /// <summary>
    /// Stores the negated angle. It returns 1 for positive angles and -1 for zero or negative ones,
    /// so 0 gives -1.
    /// </summary>
    int SetRodAngle(float angle)
    {
        RodPivot.localEulerAngles = -Vector3.forward * angle;
        return (angle > 0) ? 1 : -1;
    }

    /// <summary>
    /// Reads the current angle, adds deltaAngle·deltaTime and stores it negated. For example, angle
    /// 10, delta 10 and frame time 0.1 give 11.
    /// </summary>
    void RotateRod(float deltaAngle)
    {
        RodPivot.localEulerAngles = new Vector3(0, 0, -GetRodAngle() - (deltaAngle * Time.deltaTime));
    }

    /// <summary>
    /// Brings an angle into (-180, 180]: 350 becomes -10, and -180 becomes 180.
    /// </summary>
    float EulerToAngle(float euler)
    {
        while (euler <= -180f)
        {
            euler += 360f;
        }

        while (euler > 180f)
        {
            euler -= 360f;
        }

        return euler;
    }

    /// <summary>
    /// Undoes the negation made by SetRodAngle. Setting 10 stores a Z of 350, and reading it gives
    /// -350, which normalizes back to 10.
    /// </summary>
    public float GetRodAngle()
    {
        return EulerToAngle(-RodPivot.localEulerAngles.z);
    }

    /// <summary>
    /// Uses the same sign convention as the rod, taken from the camera's local Z rotation.
    /// </summary>
    public float GetHeadAngle()
    {
        return EulerToAngle(-mainCamera.transform.localEulerAngles.z);
    }

    /// <summary>
    /// Outside tilt mode this returns a fixed 2.
    /// </summary>
    public float GetTolerance()
    {
        if (OldVariables.Instance.modeInclinaison)
        {
            return OldVariables.Instance.headAngleTolerance;
        }
        return 2;
    }
    
    /// <summary>
    /// Returns the head tilt the current sequence expects. It is 0 when there is no communication,
    /// outside tilt mode, or once tiltIndex has run past the head angles.
    /// </summary>
    public float GetWantedHeadRotation()
    {
        if (PatientManager.Communication.CommunicationEtablished &&
            tiltIndex < OldVariables.Instance.headAngles.Count)
        {
            if (!OldVariables.Instance.modeInclinaison)
            {
                return 0;
            }

            return OldVariables.Instance.headAngles[tiltIndex];
        }

        return 0;
    }
}
