/*
 * Keeps the age, duration and exercise controls in step with parameters stored through
 * PatientManager.GPv3, and computes end-of-session statistics from the sums and sample lists
 * WeightController accumulates. While the session timer reads 0, each frame is counted. Once
 * timeLeft is also 0, averages, spread, deficits and pace are computed and shown, the circular
 * diagram is frozen, and the timer is moved off zero. SendAllResults publishes the results on the
 * next Update after AskSendAllResults, and EmptyResult clears the accumulators before another
 * session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Solvira;

public class StdVariationController : MonoBehaviour
{
    [HideInInspector]
    public float varianceRight;
    [HideInInspector]
    public float varianceRight95;
    [HideInInspector]
    public float x, a, leftPerAvg, rightPerAvg;

    public TMP_Text stdText;
    public TMP_Text averageTxt;
    public TMP_Text avgTxt;
    public TMP_Text paceTxt;
    public TMP_Text deficitVal;
    public GameObject deficitLeft;
    public GameObject deficitRight;

    public RectTransform stdField, stdField95;
    public RectTransform varianceSliderHandler, sliderBackground;

    private float leftWAvg, rightWAvg, totalWAvg;
    private float leftPerMax, rightPerMax, deficit, deficitAvg, pace;
    private bool deficitSide, deficitSideAvg;
    private int frameCounter;

    public TMP_InputField age_InputField;
    public TMP_InputField duration_InputField;
    public TMP_Dropdown dropdown;
    private bool askSendAll = false;

    /// <summary>
    /// Read from GPv3 with 30 when the parameter is missing; each set stores the value and pushes
    /// just that parameter.
    /// </summary>
    [HideInInspector]
    public int Age
    {
        get => PatientManager.GPv3.TryGetParameter("patient_age", 30);
        set
        {
            PatientManager.GPv3.TrySetParameter("patient_age", value);
            PatientManager.Communication.UpdateParameters("patient_age");
        }
    }
    public int Exercice
    {
        get => PatientManager.GPv3.TryGetParameter("exercise", 0);
        set
        {
            PatientManager.GPv3.TrySetParameter("exercise", value);
            PatientManager.Communication.UpdateParameters("exercise");
        }
    }
    public int Duration
    {
        // Session duration defaults to 20 when unset.
        get => PatientManager.GPv3.TryGetParameter("SESSION_DURATION", 20);
        set
        {
            PatientManager.GPv3.TrySetParameter("SESSION_DURATION", value);
            PatientManager.Communication.UpdateParameters("SESSION_DURATION");
        }
    }

    private void Awake()
    {
        // Automatic session generation at the end is turned off once communication initialises;
        // SendAllResults calls GenerateNewSession itself.
        PatientManager.Communication.OnInitialization.AddListener(() => PatientManager.Communication.SetGenerateSessionAtEnd(false));
    }

    void Update()
    {
        // References left empty or destroyed are found again by object name.
        if (!age_InputField)
        {
            age_InputField = GameObject.Find("Age_InputField").GetComponent<TMP_InputField>();
        }

        if (!duration_InputField)
        {
            duration_InputField = GameObject.Find("Duration_InputField").GetComponent<TMP_InputField>();
        }
        if (!dropdown)
        {
            dropdown = GameObject.Find("Dropdown (1)").GetComponent<TMP_Dropdown>();
        }

        // The WithoutNotify setters show the stored values without raising the controls' change
        // events.
        age_InputField.SetTextWithoutNotify(Age.ToString());
        duration_InputField.SetTextWithoutNotify(Duration.ToString());
        dropdown.SetValueWithoutNotify(Exercice);
        dropdown.RefreshShownValue();

        if (ScriptManager.sessionController.timer == 0f)
        {
            frameCounter += 1;

            if (ScriptManager.sessionController.timeLeft == 0)
            {
                // frameCounter was just incremented, so it is at least 1 here; each average
                // divides a WeightController total by the frames counted while the timer read 0.
                leftPerAvg = (ScriptManager.weightController.leftWeightAdd) / frameCounter;
                rightPerAvg = (ScriptManager.weightController.rightWeightAdd) / frameCounter;
                leftWAvg = (ScriptManager.weightController.totalLeftW) / frameCounter;
                rightWAvg = (ScriptManager.weightController.totalRightW) / frameCounter;
                totalWAvg = (ScriptManager.weightController.totalMixedW) / frameCounter;

                // Disabled so its Update does not overwrite the average share set below.
                ScriptManager.circularDiagramController.enabled = false;

                avgTxt.gameObject.SetActive(true);
                averageTxt.gameObject.SetActive(true);
                stdText.gameObject.SetActive(true);

                x = 0;
                // Population standard deviation of the right-share samples about rightPerAvg,
                // divided by frameCounter: samples 40, 50 and 60 with mean 50 over three frames
                // give √(200/3) ≈ 8.2.
                for (int i = 0; i < ScriptManager.weightController.allRightWeights.Count; i++)
                {
                    x += MathF.Pow(ScriptManager.weightController.allRightWeights[i] - rightPerAvg, 2);
                }
                varianceRight = MathF.Sqrt(x / frameCounter);
                stdText.text = "<b>: ± </b>" + varianceRight.ToString("F1");

                averageTxt.text = "<b>:</b> " + leftPerAvg.ToString("F1") + "% / " + rightPerAvg.ToString("F1") + "%";

                // Shares are percentages; the slider and the fill use 0..1.
                ScriptManager.circularDiagramController.varianceDiagram.value = rightPerAvg / 100;

                ScriptManager.circularDiagramController.rightSideDiagram.fillAmount = rightPerAvg / 100;

                // The band spans ±std in slider widths: std 8.2 on a 400-wide background gives
                // 16.4·400/100 = 65.6.
                float newStdSize = (varianceRight * 2.0f) * sliderBackground.rect.width / 100;

                stdField.gameObject.SetActive(true);
                stdField.localPosition = varianceSliderHandler.localPosition;
                stdField.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newStdSize);

                // This is the same list object as allRightWeights, so the sort reorders it in
                // place. GetRange then copies the samples closest to rightPerAvg, truncating the
                // count, so 99 becomes 94.
                List<float> stdCalc95 = ScriptManager.weightController.allRightWeights;
                stdCalc95.Sort((x, y) => Mathf.Abs(x - rightPerAvg).CompareTo(Mathf.Abs(y - rightPerAvg)));
                stdCalc95 = stdCalc95.GetRange(0, (int)(stdCalc95.Count * 0.95));

                a = 0;
                // Spread of the kept samples about their own mean, not about rightPerAvg.
                for (int i = 0; i < stdCalc95.Count; i++)
                {
                    a += MathF.Pow(stdCalc95[i] - stdCalc95.Average(), 2);
                }

                varianceRight95 = MathF.Sqrt(a / stdCalc95.Count);

                float newStd95Size = (varianceRight95 * 2.0f) * sliderBackground.rect.width / 100;

                stdField95.gameObject.SetActive(true);
                stdField95.localPosition = varianceSliderHandler.localPosition;
                stdField95.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newStd95Size);

                // Relative difference between the left and right peak shares, as a percentage of
                // the larger one; peaks of 60 % and 40 % give (60-40)/60·100 ≈ 33.3. With no weight
                // read at all it is 0 and both peak shares are 50 %, as in WeightController.
                deficit = ScriptManager.weightController.maxWeight == 0 ? 0 : ((ScriptManager.weightController.maxLeftWeight * 100 / ScriptManager.weightController.maxWeight)
                    - (ScriptManager.weightController.maxRightWeight * 100 / ScriptManager.weightController.maxWeight))
                    / Mathf.Max(ScriptManager.weightController.maxLeftWeight * 100 / ScriptManager.weightController.maxWeight
                    , ScriptManager.weightController.maxRightWeight * 100 / ScriptManager.weightController.maxWeight)
                    * 100;

                // A zero or positive deficit, where the left peak share is at least the right one,
                // shows deficitRight and is sent as "right".
                deficitSide = deficit >= 0 ? true : false;

                deficit = Math.Abs(deficit);
                deficitVal.text = deficit.ToString("F1") + " %";

                deficitLeft.SetActive(!deficitSide);
                deficitRight.SetActive(deficitSide);

                // Same measure on the average weights, through ComputeDeficit.
                deficitAvg = ComputeDeficit(leftWAvg, rightWAvg, totalWAvg);

                deficitSideAvg = deficitAvg >= 0 ? true : false;
                deficitAvg = Mathf.Abs(deficitAvg);

                // The largest left share is the complement of the lowest right share: a min of 0.3
                // gives 70.0 %, and a max of 0.8 gives 80.0 % right.
                ScriptManager.weightController.maxLeftPercentage.text = ((100 - ScriptManager.circularDiagramController.min * 100).ToString("F1") + "%");

                ScriptManager.weightController.maxRightPercentage.text = ((ScriptManager.circularDiagramController.max * 100).ToString("F1") + "%");

                ScriptManager.weightController.leftPercentageText.text = ((ScriptManager.weightController.maxWeight == 0 ? 50 : ScriptManager.weightController.maxLeftWeight * 100 / ScriptManager.weightController.maxWeight).ToString("F1") + "%");

                ScriptManager.weightController.rightPercentageText.text = ((ScriptManager.weightController.maxWeight == 0 ? 50 : ScriptManager.weightController.maxRightWeight * 100 / ScriptManager.weightController.maxWeight).ToString("F1") + "%");

                // Kept for SendAllResults; each is 50 when no weight was read.
                leftPerMax = ScriptManager.weightController.maxWeight == 0 ? 50 : ScriptManager.weightController.maxLeftWeight * 100 / ScriptManager.weightController.maxWeight;
                rightPerMax = ScriptManager.weightController.maxWeight == 0 ? 50 : ScriptManager.weightController.maxRightWeight * 100 / ScriptManager.weightController.maxWeight;

                ScriptManager.weightController.weightText.text = ScriptManager.weightController.maxWeight.ToString("F1") + " Kg";
                ScriptManager.weightController.leftText.text = ScriptManager.weightController.maxLeftWeight.ToString("F1") + " Kg";
                ScriptManager.weightController.rightText.text = ScriptManager.weightController.maxRightWeight.ToString("F1") + " Kg";

                // Repetitions per minute of saved duration: 12 reps over 20 gives 720 / 20 = 36.
                pace = 60*ScriptManager.graphController.numberOfReps / ScriptManager.sessionController.durationSave;
                paceTxt.text = (pace).ToString("F0") + " /min";

                ScriptManager.sessionController.durationTxt.text = ScriptManager.sessionController.duration.text;
                // While the timer stays nonzero, frames are not counted and this block does not
                // run again.
                ScriptManager.sessionController.timer = 3f;
            }
        }

        // Deferred so publishing runs inside Update, at most one frame after the request.
        if (askSendAll)
        {
            askSendAll = false;
            SendAllResults();
        }
    }

    /// <summary>
    /// Only raises the flag; the work happens in the next Update.
    /// </summary>
    public void AskSendAllResults()
    {
        this.askSendAll = true;
    }

    /// <summary>
    /// Sends the sample lists first, then averages, peaks, pace and reps, spread and deficits;
    /// UpdateAllResults pushes them before GenerateNewSession is called.
    /// </summary>
    private void SendAllResults()
    {
        PatientManager.GPv3.SetResult<object>("data_timestamp", ScriptManager.graphController.timeStamp);
        PatientManager.GPv3.SetResult<object>("data_left", ScriptManager.weightController.allLeftWeightsKg);
        PatientManager.GPv3.SetResult<object>("data_right", ScriptManager.weightController.allRightWeightsKg);
        PatientManager.GPv3.SetResult<object>("data_total", ScriptManager.weightController.allTotalWeightsKg);

        PatientManager.GPv3.SetResult("data_leftWeightAvg", leftWAvg);
        PatientManager.GPv3.SetResult("data_leftPerAvg", leftPerAvg);
        PatientManager.GPv3.SetResult("data_rightWeightAvg", rightWAvg);
        PatientManager.GPv3.SetResult("data_rightPerAvg", rightPerAvg);

        PatientManager.GPv3.SetResult("data_leftWeightMax", ScriptManager.weightController.maxLeftWeight);
        // Same complements of the circular diagram's extremes as shown on screen.
        PatientManager.GPv3.SetResult("data_maxLeftPer", (100 - ScriptManager.circularDiagramController.min * 100));
        PatientManager.GPv3.SetResult("data_rightWeightMax", ScriptManager.weightController.maxRightWeight);
        PatientManager.GPv3.SetResult("data_leftPerMax", leftPerMax);
        PatientManager.GPv3.SetResult("data_maxRightPer", (ScriptManager.circularDiagramController.max * 100));
        PatientManager.GPv3.SetResult("data_rightPerMax", rightPerMax);
        PatientManager.GPv3.SetResult("data_totalWeightMax", ScriptManager.weightController.maxWeight);

        PatientManager.GPv3.SetResult("data_pace", (int)pace);
        PatientManager.GPv3.SetResult("data_nbrOfReps", ScriptManager.graphController.numberOfReps);

        PatientManager.GPv3.SetResult("data_std", varianceRight);
        PatientManager.GPv3.SetResult("data_std_95", varianceRight95);

        PatientManager.GPv3.SetResult("data_deficit", deficit);
        // Sides are sent as text, "right" when the flag is true.
        PatientManager.GPv3.SetResult<object>("deficit_side", deficitSide == true ? "right" : "left");

        PatientManager.GPv3.SetResult("data_deficit_avg", deficitAvg);
        PatientManager.GPv3.SetResult<object>("deficit_side_avg", deficitSideAvg == true ? "right" : "left");

        PatientManager.Communication.UpdateAllResults();
        PatientManager.Communication.GenerateNewSession();
    }

    /// <summary>
    /// Shares of the total, so the result does not depend on the units; with left 30, right 20 and
    /// total 50 it gives (0.6-0.4)/0.6·100 ≈ 33.3. A zero total gives 0.
    /// </summary>
    float ComputeDeficit(float left, float right, float total)
    {
        return total == 0 ? 0 : ((left / total) - (right / total)) /
                   Mathf.Max(left / total, right / total) * 100f;
    }
        
    /// <summary>
    /// Zeroes sums, counters and statistics and clears the sample lists; min goes back to 1 and max
    /// to 0 so the next reading sets both. GraphController's points and scale are not touched.
    /// </summary>
    public void EmptyResult()
    {
        ScriptManager.graphController.timeStamp.Clear();
        ScriptManager.weightController.allLeftWeightsKg.Clear();
        ScriptManager.weightController.allRightWeightsKg.Clear();
        ScriptManager.weightController.allTotalWeightsKg.Clear();
        ScriptManager.weightController.allRightWeights.Clear();
        frameCounter = 0;
        ScriptManager.weightController.leftWeightAdd = 0;
        ScriptManager.weightController.rightWeightAdd = 0;
        ScriptManager.weightController.totalLeftW = 0;
        ScriptManager.weightController.totalRightW = 0;
        ScriptManager.weightController.totalMixedW = 0;
        leftPerAvg = 0;
        rightPerAvg = 0;
        totalWAvg = 0;
        leftWAvg = 0;
        rightWAvg = 0;
        ScriptManager.weightController.maxLeftWeight = 0;
        ScriptManager.weightController.maxRightWeight = 0;
        ScriptManager.weightController.maxWeight = 0;
        ScriptManager.circularDiagramController.min = 1;
        ScriptManager.circularDiagramController.max = 0;
        leftPerMax = 0;
        rightPerMax = 0;
        deficit = 0;
        deficitAvg = 0;
        pace = 0;
        ScriptManager.graphController.numberOfReps = 0;
        varianceRight = 0;
        varianceRight95 = 0;
    }

    /// <summary>
    /// A number is stored as given, empty text stores 0, and any other text is ignored.
    /// </summary>
    public void UpdateAge(string change)
    {
        if(int.TryParse(change, out int newAge))
        {
            Age = newAge;
        }else if(change.Length <= 0)
        {
            Age = 0;
        }
    }

    /// <summary>
    /// Numbers are clamped to 1..1800: "0" stores 1 and "5000" stores 1800. Empty text stores 1,
    /// and other text is ignored.
    /// </summary>
    public void UpdateDuration(string change)
    {
        if (int.TryParse(change, out int newDuration))
        {
            if(newDuration <= 0) Duration = 1;
            else Duration = (newDuration > 1_800) ? 1_800 : newDuration;
        }
        else if (change.Length <= 0)
        {
            Duration = 1;
        }
    }

    public void UpdateExercise(int change)
    {
        Exercice = change;
    }

    /// <summary>
    /// Disables editing of all three parameter controls; UnlockParameters restores it.
    /// </summary>
    public void LockParameters()
    {
        this.age_InputField.interactable = false;
        this.duration_InputField.interactable = false;
        this.dropdown.interactable = false;
    }

    public void UnlockParameters()
    {
        this.age_InputField.interactable = true;
        this.duration_InputField.interactable = true;
        this.dropdown.interactable = true;
    }
}
