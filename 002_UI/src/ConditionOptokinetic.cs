/*
 * Condition that rotates an OptokineticEnvironment with optoSpeed and optoDirection and records
 * both in an element typed "optokinetic". Starting pushes the direction and speed as new targets
 * and sets the fade length to conditionTransition, then lets the base class stamp timing into the
 * element. Each frame the linked UI shows progress over transition plus duration and whether the
 * transition is still running. Stopping marks the run invalid with a 0.5 s fade, ending marks it
 * valid, and both hide the environment.
 */
using UnityEngine;
using UnityEngine.UI;
using Solvira;
using Solvira.Device.External;


public class ConditionOptokinetic : Condition
{
    [Header("Optokinetic settings")]
    [SerializeField]
    public float optoSpeed = 20.0f;

    [SerializeField] 
    public Vector2 optoDirection = new Vector2(1, 0);

    [SerializeField]
    private OptokineticEnvironment environment;

    [Header("UI")]

    [SerializeField]
    private ConditionContainerUI containerUI;

    
    public class OptokineticConditionElement : IConditionElement
    {
        public float optokineticSpeed;
        public Vector2 optokineticDirection;
        
        public OptokineticConditionElement()
        {
            type = "optokinetic";
        }
    }
    
    /// <summary>
    /// Returning a blank element when none exists lets callers check type on a condition that has
    /// not run yet.
    /// </summary>
    public override object GetConditionResume()
    {
        if (element == null)
        {
            element = new OptokineticConditionElement();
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
        // Replaced on every start, including a resume after StopCondition, so samples from an
        // interrupted run are not carried over.
        element = new OptokineticConditionElement
        {
            optokineticSpeed = optoSpeed,
            optokineticDirection = optoDirection
        };

        // Unity's object test, so a destroyed environment is skipped like a missing one.
        if (environment)
        {
            environment.SetOptokineticDirection(optoDirection);
            environment.SetOptokineticSpeed(optoSpeed);
            environment.fader.Show();
            environment.SetTransitionDuration(conditionTransition);
        }

        base.StartCondition(startTime, callbackFinish);
    }

    public override void UpdateCondition()
    {
        if (containerUI != null)
        {
            containerUI.SetPercentage((Time.time - startedTime) / (conditionDuration + conditionTransition));
            // True for the first conditionTransition seconds after the start.
            containerUI.SetTransitionning(startedTime + conditionTransition > Time.time);
        }

        base.UpdateCondition();
    }

    public override void StopCondition()
    {
        if(environment != null)
        {
            environment.fader.Hide();
            environment.SetTransitionDuration(0.5f);
        }

        if (containerUI != null)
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
