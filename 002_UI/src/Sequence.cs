/*
 * Runs six conditions one after another, each for TrialDuration seconds of frame time. While a
 * condition runs, FixedUpdate logs the elapsed time, the current input data and the condition
 * index. Conditions 0 to 3 rotate the optokinetic scene, horizontally or vertically and normal or
 * reversed, with scrolling stopped. Conditions 4 and 5 scroll forward or backward with rotation
 * stopped. After the last condition, everything stops and the application quits.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Sequence : MonoBehaviour
{
    private int currentCondition = 0;
    public static readonly int ConditionNumber = 6;
    public static readonly int TrialNumber = 1;
    public static readonly float TrialDuration = 2.0f;
    private bool conditionIsRunning = false;

    private float elapsedTime = 0f;

    // Start is called before the first frame update
    void Start()
    {
        this.currentCondition = 0;
        this.StartSequence();
    }

    public void StartSequence()
    {
        StartCoroutine(RunSequence());
    }

    private void FixedUpdate() {
        if (conditionIsRunning) {
            // FixedUpdate runs at the physics rate, so the number of logged samples per condition
            // depends on the fixed timestep, not the frame rate.
            DataOutputManager.instance.AddValue(elapsedTime, DataInputManager.instance.GetCurrentData(), this.currentCondition, 1);
        }
    }

    public IEnumerator RunSequence()
    {
        for (int i = 0; i < ConditionNumber; i++) {
            this.elapsedTime = 0f;
            while (this.elapsedTime < TrialDuration) {
                conditionIsRunning = true;
                // Called every frame of a trial. The repeated calls keep the same state because
                // StartRotation takes the absolute speed and StartScrolling sets the same scale
                // again.
                this.StartCondition();
                yield return new WaitForEndOfFrame();
                this.elapsedTime += Time.deltaTime;
            }
            // After the loop currentCondition equals ConditionNumber, for which StartCondition has
            // no case.
            this.currentCondition++;
            conditionIsRunning = false;
        }
        // After the sequence is finished, we stop the use
        StopCondition();
        // Application.Quit has no effect when running inside the Unity editor.
        Application.Quit();
    }

    public void StartCondition()
    {
        // Depending on the condition number, we will call the start condition callback of a different object
        switch (this.currentCondition) {
            case 0:
                Optokinetic.Instance.StartRotation(true, false);
                Flow.Instance.StopScrolling();
                break;
            case 1:
                Optokinetic.Instance.StartRotation(true, true);
                Flow.Instance.StopScrolling();
                break;
            case 2:
                Optokinetic.Instance.StartRotation(false, false);
                Flow.Instance.StopScrolling();
                break;
            case 3:
                Optokinetic.Instance.StartRotation(false, true);
                Flow.Instance.StopScrolling();
                break;
            case 4:
                Optokinetic.Instance.StopRotation();
                Flow.Instance.StartScrolling(true);
                break;
            case 5:
                Optokinetic.Instance.StopRotation();
                Flow.Instance.StartScrolling(false);
                break;
        }
    }

    public void StopCondition()
    {
        this.conditionIsRunning = false;
        Optokinetic.Instance.StopRotation();
        Flow.Instance.StopScrolling();
    }
}
