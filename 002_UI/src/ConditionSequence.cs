/*
 * Runs the conditions array in order and gathers their results for PatientManager. StartSequence
 * clears the shared result lists, stores the force plate size, resets every condition and starts
 * index 0; each condition reports through OnSequenceFinish, which derives speeds, normalizes the
 * samples, stores them as JSON in Variables.Instance.conditions and starts the next index. Running
 * past the end hides the control buttons, pushes parameters and results, and quits after five
 * transition durations. OnApplicationQuit sends the stored JSON once as the "condition" result.
 * The alpha of blackScreen covers the view while idle or paused.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Solvira;
using Solvira.Tools;
using Solvira.Device.Platform.Internal;
using System;
using System.Linq;

public class ConditionSequence : MonoBehaviour
{
    [SerializeField]
    public Condition[] conditions;

    [SerializeField]
    private int sequenceIndex = 0;

    private static string[] equilibriumOutputNames = new string[] {
        "optokinetic_motionless_equilibrium",
        "optokinetic_left_equilibrium",
        "optokinetic_right_equilibrium",
        "optokinetic_up_equilibrium",
        "optokinetic_down_equilibrium",
        "optical_flow_motionless_equilibrium",
        "optical_flow_forward_equilibrium",
        "optical_flow_backward_equilibrium"
    };

    private bool hasSentResult = false;

    [Header("UI Actions")]

    [SerializeField]
    private Button PauseButton;

    [SerializeField]
    private Button ResumeButton;

    [SerializeField]
    private Button StartButton;

    [SerializeField]
    private Button QuitButton;

    [SerializeField]
    private Button RestartButton;

    private Vector2 platformSize;

    void Start()
    {
        // Alpha 1 keeps the view covered until StartSequence clears it.
        blackScreen.color = new Color(blackScreen.color.r, blackScreen.color.g, blackScreen.color.b, 1);
    }

    public void StartSequence()
    {
        Variables.Instance.scores.Clear();
        Variables.Instance.conditions.Clear();

        // A placeholder so the "condition" result exists; OnApplicationQuit replaces it with the
        // collected JSON array.
        PatientManager.GPv3.SetResult<object>("condition", new object());

        SolviraPackageDebug.Log("Cleared the results", "Every list should be empty now");

        // Get the size of the force plate
        var size = Solvira.Device.Platform.Internal.StaticVR_Manager.CurrentForcePlateDevice.GetSize();

        // Kept for OnSequenceFinish, which divides every sample by it, so StartSequence must run
        // before any condition finishes.
        platformSize = size;

        // Replace(',', '.') keeps the JSON valid under locales with a comma decimal separator: 0,5
        // becomes 0.5, giving { "x" :0.5, "y":... }.
        PatientManager.GPv3.SetResult<object>("platform_size", " { \"x\" :" + size.x.ToString().Replace(',', '.') + ", \"y\":" + size.y.ToString().Replace(',', '.') + "}");

        // Reset all conditions
        for (int i = 0; i < conditions.Length; i++)
        {
            if (conditions[i] != null)
                conditions[i].ResetCondition();
        }

        StartIndexSequence(0);
        blackScreen.color = new Color(blackScreen.color.r, blackScreen.color.g, blackScreen.color.b, 0);
    }

    private void StartIndexSequence(int index)
    {
        Debug.Log($"Start sequence : {index}");

        sequenceIndex = index;

        // Indexes outside the array end the sequence, which also covers an empty array.
        if (sequenceIndex >= conditions.Length || sequenceIndex < 0)
        {
            EndOfSequence();
            return;
        }

        Condition CurrentCondition = conditions[sequenceIndex];
        // An empty slot is skipped, as in StartSequence, PauseSequence and ResumeSequence.
        if (CurrentCondition == null)
            StartIndexSequence(sequenceIndex + 1);
        else
            CurrentCondition.StartCondition(Time.time, OnSequenceFinish);
    }

    /// <summary>
    /// Starts at 2 and is overwritten by the TTransition of each finished condition; the last value
    /// sets both the speed cut-off and the quit delay.
    /// </summary>
    float transition_duration = 2;

    void OnSequenceFinish(object result)
    {
        // A result that is not an IConditionElement records nothing but still advances the
        // sequence.
        Condition.IConditionElement conditionElement = result as Condition.IConditionElement;

        int length = 0;

        // Normalize the cop and calculate speed
        if (conditionElement != null)
        {
            length = conditionElement.staticvr_x.Count;

            for (int i = 0; i < length; i++)
            {
                float current_x = conditionElement.staticvr_x[i];
                float current_y = conditionElement.staticvr_y[i];
                float current_timestamp = conditionElement.timestamp[i];

                transition_duration = conditionElement.TTransition;

                // We don't care about the first timestamps because it's during the transition
                if (current_timestamp <= transition_duration || i == 0)
                {
                    continue;
                }

                // Calculate speed 
                float diffCOP = Vector2.Distance(new Vector2(current_x, current_y), new Vector2(conditionElement.staticvr_x[i - 1], conditionElement.staticvr_y[i - 1]));
                float diffTime = conditionElement.timestamp[i] - conditionElement.timestamp[i - 1];

                // Distance over time in raw CoP units, so it must come before the normalization
                // below: from (0, 0) at 2.0 s to (0.03, 0.04) at 2.1 s gives 0.05 / 0.1 = 0.5.
                float speed = diffCOP / diffTime;

                conditionElement.speeds.Add(speed);
            }

            // Every sample, transition ones included, is divided by the plate size, so stored
            // positions are fractions of the plate.
            for (int i = 0; i < length; i++)
            {
                conditionElement.staticvr_x[i] /= platformSize.x;
                conditionElement.staticvr_y[i] /= platformSize.y;
            }

            Variables.Instance.conditions.Add(JsonUtility.ToJson(conditionElement));
        }

        // The next condition is started from inside the finishing one's EndCondition, chaining the
        // whole run through callbacks.
        StartIndexSequence(sequenceIndex + 1);
    }

    public void PauseSequence()
    {
        blackScreen.color = new Color(blackScreen.color.r, blackScreen.color.g, blackScreen.color.b, 1);

        if (sequenceIndex < 0 || sequenceIndex >= conditions.Length)
        {
            Debug.LogError("Invalid sequence index");
            return;
        }

        if (conditions[sequenceIndex] == null)
            return;

        // StopCondition delivers no result, so the index stays on this condition for
        // ResumeSequence.
        conditions[sequenceIndex].StopCondition();
    }

    public void ResumeSequence()
    {
        blackScreen.color = new Color(blackScreen.color.r, blackScreen.color.g, blackScreen.color.b, 0);

        if (sequenceIndex < 0 || sequenceIndex >= conditions.Length)
        {
            Debug.LogError("Invalid sequence index");
            return;
        }
        if (conditions[sequenceIndex] == null)
            return;

        // Restarts the paused condition from the beginning with a new element; the interrupted
        // samples are not kept.
        conditions[sequenceIndex].StartCondition(Time.time, OnSequenceFinish);
    }

    public void SkipCurrentCondition()
    {
        // EndCondition fires the finish callback, so the partial recording is stored and the next
        // condition starts.
        conditions[sequenceIndex].EndCondition();
    }

    public void StopSequence()
    {
        blackScreen.color = new Color(blackScreen.color.r, blackScreen.color.g, blackScreen.color.b, 1);
    }

    [Header("Transition Fade to Black")]
    [SerializeField]
    private Material blackScreen;
    private void EndOfSequence()
    {
        // disable buttons to prevent experiment from being stopped when finished
        PauseButton.gameObject.SetActive(false);
        ResumeButton.gameObject.SetActive(false);
        StartButton.gameObject.SetActive(false);
        QuitButton.gameObject.SetActive(false);
        RestartButton.gameObject.SetActive(false);


        // Results are pushed here and again in OnApplicationQuit; QuitAfterSec then waits 5 ×
        // transition_duration, which is 10 s with a 2 s transition.
        PatientManager.Communication.UpdateAllParameters();
        PatientManager.Communication.UpdateAllResults();

        // Call the coroutine QuitAfterSec
        StartCoroutine(QuitAfterSec(5 * transition_duration));
    }

    public void ExitSequence()
    {
        Application.Quit();
    }

    private IEnumerator QuitAfterSec(float delay)
    {
        yield return new WaitForSeconds(delay);
        Application.Quit();
    }

    private void OnApplicationQuit()
    {

        // Sends at most once per run.
        if (hasSentResult)
            return;

        string[] conditionJsons;
        int length = Variables.Instance.conditions.Count;

        // With no finished condition nothing is sent, leaving the placeholder set by
        // StartSequence.
        if (length == 0)
            return;

        conditionJsons = new string[length];

        for (int i = 0; i < length; i++)
        {
            conditionJsons[i] = Variables.Instance.conditions[i];
            Debug.Log(conditionJsons[i]);
        }

        Debug.Log(conditionJsons);

        // Replaces the placeholder object with an array of one JSON string per finished condition,
        // in completion order.
        PatientManager.GPv3.SetResult<object>("condition", conditionJsons);

        PatientManager.Communication.UpdateAllParameters();
        PatientManager.Communication.UpdateAllResults();

        Debug.Log("Generate");

        hasSentResult = true;
    }

    /// <summary>
    /// Runs each frame, so a new SteamVR_Recenter.CurrentRecenteredHeight takes effect on the next
    /// frame; x and z of the camera's parent are kept, and Camera.main must exist and have a
    /// parent.
    /// </summary>
    private void Update()
    {
        // keep the camera rig at the recentered height
        Camera.main.transform.parent.position = new Vector3(Camera.main.transform.parent.position.x,
            -SteamVR_Recenter.CurrentRecenteredHeight,
            Camera.main.transform.parent.position.z);
    }
}
