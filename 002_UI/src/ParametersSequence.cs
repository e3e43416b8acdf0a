/*
 * Loads experiment settings from PatientManager.GPv3 and writes them into every condition of
 * conditionSequence. Awake registers a listener on the communication's initialization event that
 * reads five float parameters into static fields and raises needChange; the next Update then runs
 * EditConditionFromParameters once and clears the flag. Values reach a condition at its next
 * StartCondition, which copies them into its element.
 */
using UnityEngine;
using Solvira;
using Solvira.AnyDataInterface.API;

public class ParametersSequence : MonoBehaviour
{
    [SerializeField]
    private ConditionSequence conditionSequence;
    /// <summary>
    /// Statics shared by all instances, holding these defaults until parameters arrive;
    /// transitions_duration and patient_height are public for other code.
    /// </summary>
    private static float conditions_duration = 10f;
    public static float transitions_duration = 2f;
    private static float optokinetic_speed = 20f;
    private static float opticalflow_speed = 20f;
    public static float patient_height = 150f;
    private static bool needChange = false;

    // force execution in the editor mode
    [ContextMenu("Force GetParameters")]
    private void ForceGetParameters()
    {
        // Same reads as the initialization listener, without asking for a session to be generated
        // at the end.
        try
        {
            conditions_duration = PatientManager.GPv3.GetParameter<float>("conditions_duration");
            transitions_duration = PatientManager.GPv3.GetParameter<float>("transitions_duration");
            optokinetic_speed = PatientManager.GPv3.GetParameter<float>("optokinetic_speed");
            opticalflow_speed = PatientManager.GPv3.GetParameter<float>("opticalflow_speed");
            patient_height = PatientManager.GPv3.GetParameter<float>("Patient height");
            needChange = true;
        }
        catch (System.Exception e)
        {
            Debug.Log(e);
        }
    }

    private void Awake()
    {
        PatientManager.Communication.OnInitialization.AddListener(() =>
        {
            try
            {
                // If any read throws, the earlier fields keep their new values, the later ones
                // keep the old, and needChange stays false, so nothing is applied to the
                // conditions.
                conditions_duration = PatientManager.GPv3.GetParameter<float>("conditions_duration");
                transitions_duration = PatientManager.GPv3.GetParameter<float>("transitions_duration");
                optokinetic_speed = PatientManager.GPv3.GetParameter<float>("optokinetic_speed");
                opticalflow_speed = PatientManager.GPv3.GetParameter<float>("opticalflow_speed");
                patient_height = PatientManager.GPv3.GetParameter<float>("Patient height");
                needChange = true;
                PatientManager.Communication.SetGenerateSessionAtEnd(true);
            }
            catch (System.Exception e)
            {
                Debug.Log(e);
            }
        });
    }

    // modify every condition based on the parameters value
    private void EditConditionFromParameters()
    {
        if (conditionSequence == null)
            return;
        for (int i = 0; i < conditionSequence.conditions.Length; i++)
        {
            if (conditionSequence.conditions[i] == null)
                continue;
            // get the condition as optokinetic or opticalflow
            Condition.IConditionElement conditionElement = (Condition.IConditionElement)conditionSequence.conditions[i].GetConditionResume();
            // The type check works even on a condition that never started, because
            // GetConditionResume creates a blank element. Every optokinetic condition gets the
            // parameter speed; an optical flow speed of 0 stays 0, while a non-zero one keeps its
            // sign, so -20 with a parameter of 35 becomes -35.
            if (conditionElement.type == "optokinetic")
            {
                ((ConditionOptokinetic)conditionSequence.conditions[i]).optoSpeed = optokinetic_speed;
            }
            else if (conditionElement.type == "opticalflow")
            {
                // keep the sign for the direction
                if (((ConditionOpticalFlow)conditionSequence.conditions[i]).flowSpeed != 0)
                {
                    ((ConditionOpticalFlow)conditionSequence.conditions[i]).flowSpeed = opticalflow_speed * Mathf.Sign(((ConditionOpticalFlow)conditionSequence.conditions[i]).flowSpeed);
                }
            }

            // Duration and transition are set on every non-null condition whatever its type.
            conditionSequence.conditions[i].conditionDuration = conditions_duration;
            conditionSequence.conditions[i].conditionTransition = transitions_duration;
        }
    }


    void Start()
    {
    }

    void Update()
    {
        // Applied on the frame after the parameters arrive, then the flag is cleared so it runs
        // only once per load.
        if (needChange)
        {
            EditConditionFromParameters();
            needChange = false;
        }
    }
}
