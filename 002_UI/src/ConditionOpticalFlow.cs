/*
 * Condition that drives an OpticalFlowEnvironment at flowSpeed and records that speed in an
 * element typed "opticalflow". Starting sets the environment's target speed and fade timing before
 * the base class stamps the element; each frame the linked UI shows elapsed progress. Stopping
 * marks the run invalid and shortens the fade to 0.5 s, while ending marks it valid; both hide the
 * environment.
 */
using UnityEngine;
using Solvira;
using Solvira.Device.Platform;

public class ConditionOpticalFlow : Condition
{
    [Header("OpticalFlow settings")]
    [SerializeField]
    public float flowSpeed = 20.0f;

    [SerializeField]
    public OpticalFlowEnvironment environment;

    [Header("UI")]

    [SerializeField]
    private ConditionContainerUI containerUI;

    
    public class OpticalFlowConditionElement : IConditionElement
    {
        public float flowSpeed;
        
        public OpticalFlowConditionElement()
        {
            type = "opticalflow";
        }
    }

    public override object GetConditionResume()
    {
        // Creating an empty element here lets ParametersSequence read its type before the
        // condition has ever started.
        if (element == null)
        {
            element = new OpticalFlowConditionElement();
        }
        return element;
    }

    public override void ResetCondition()
    {
        if (containerUI != null)
            containerUI.SetPercentage(0);
    }
    public override void StartCondition(float startTime, OnFinish callbackFinish)
    {
        // A fresh element on each start, so a resumed run records from scratch; it must exist
        // before base.StartCondition writes its timing fields.
        element = new OpticalFlowConditionElement
        {
            flowSpeed = flowSpeed
        };

        if (environment)
        {
            environment.SetOpticalFlowSpeed(flowSpeed);
            environment.fader.Show();
            environment.SetTransitionDuration(conditionTransition);
        }

        base.StartCondition(startTime, callbackFinish);
    }

    public override void UpdateCondition()
    {
        if (containerUI != null)
        {
            // Progress spans transition plus duration: started at 5 s with duration 10 and
            // transition 2, Time.time 11 gives 6 / 12 = 0.5.
            containerUI.SetPercentage((Time.time - startedTime) / (conditionDuration + conditionTransition));
            containerUI.SetTransitionning(startedTime + conditionTransition > Time.time);
        }

        base.UpdateCondition();
    }

    public override void StopCondition()
    {
        if (environment != null)
        {
            environment.fader.Hide();
            environment.SetTransitionDuration(0.5f);
            environment.fader.delayDisplayDuration = 0;
        }

        if(containerUI != null)
            containerUI.SetInvalid();

        base.StopCondition();
    }

    public override void EndCondition()
    {
        if (containerUI != null)
            containerUI.SetValid();

        if (environment != null)
            environment.fader.Hide();

        base.EndCondition();    
    }
}
