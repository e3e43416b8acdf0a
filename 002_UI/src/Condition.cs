/*
 * Abstract MonoBehaviour that runs one timed trial and records centre-of-pressure samples.
 * StartCondition stamps timing into element, which subclasses must create first, builds a
 * Resampler once whose callback appends each resampled point to element's lists, and sets the
 * running flags. While started and not ended, Update, FixedUpdate and LateUpdate forward to
 * virtual hooks: LateUpdateCondition feeds StaticVR.GetRealCoP() with the time since start, and
 * UpdateCondition calls EndCondition once transition plus duration have passed. EndCondition hands
 * GetConditionResume() to the finish callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Solvira;
using Solvira.Device.External;

/// <summary>
/// Base class for a Condition
/// 
/// A Condition is the fundamental unit of the experiment.
/// 
/// Its actions begin when StartCondition is called.
/// </summary>
public abstract class Condition : MonoBehaviour
{
    [Header("Condition settings")]
    [SerializeField]
    public float conditionDuration = 10f;
    [SerializeField]
    public float conditionTransition = 2f;

    // State of the condition
    protected bool started;
    protected bool ended;
    protected float startedTime;

    /// <summary>
    /// Serializable record of one run; the three sample lists grow together from the resampler
    /// callback, and speeds is filled afterwards by ConditionSequence.
    /// </summary>
    [Serializable]
    public abstract class IConditionElement
    {
        public string type;

        public float TStart;
        public float TEnd;
        public float TDuration;
        public float TTransition;

        public List<float> timestamp = new List<float>();
        public List<float> staticvr_x = new List<float>();
        public List<float> staticvr_y = new List<float>();

        public List<float> speeds = new List<float>();
    };

    protected IConditionElement element;

    protected Resampler<Vector2> resampler;

    public delegate void OnFinish(object result);
    protected OnFinish callbackOnFinish;

    public virtual object GetConditionResume()
    {
        return element;
    }

    public virtual void ResetCondition() { }

    public virtual void StartCondition(float startTime, OnFinish callbackFinish)
    {
        // Timing uses Time.time, not startTime; startTime is only stored as TStart.
        startedTime = Time.time;

        element.TStart = startTime;
        element.TDuration = conditionDuration;
        element.TTransition = conditionTransition;

        if (resampler == null)
        {
            // Created once and reused; the lambda reads the element field at each call, so samples
            // go to whichever element the latest StartCondition set.
            resampler = new Resampler<Vector2>(90, (timestamp, sample) =>
            {
                element.timestamp.Add(timestamp);
                element.staticvr_x.Add(sample.x);
                element.staticvr_y.Add(sample.y);
            });
        }

        resampler.Reset();

        callbackOnFinish = callbackFinish;

        started = true;
        ended = false;
    }

    /// <summary>
    /// Called every frame while the condition is running.
    /// Ends the condition once transition and duration have elapsed.
    /// </summary>
    public virtual void UpdateCondition()
    {
        // Strict comparison: started at 5 s with transition 2 and duration 10, the condition ends
        // on the first frame after 17 s.
        if (startedTime + conditionTransition + conditionDuration < Time.time)
        {
            EndCondition();
        }
    }

    public virtual void StopCondition()
    {
        // Only started is cleared: the hooks stop running and no result reaches the finish
        // callback, so running again needs StartCondition.
        started = false;
    }

    public void Update()
    {
        if (!started || ended)
            return;

        UpdateCondition();
    }

    public virtual void FixedUpdateCondition()
    {
    }

    public void FixedUpdate()
    {
        if (!started || ended)
            return;

        FixedUpdateCondition();
    }

    private float time;
    private float recordTime;
    private Vector2 cop;

  
    public virtual void LateUpdateCondition()
    {
        time = Time.time;

        // Seconds since startedTime, so the transition period is part of the recorded timeline.
        recordTime = time - startedTime;
        resampler.Append(StaticVR.GetRealCoP(), recordTime);
    }

    public void LateUpdate()
    {
        if (!started || ended)
            return;

        LateUpdateCondition();
    }

    public virtual void EndCondition()
    {
        ended = true;
        element.TEnd = Time.time;

        // Send the results once finished
        if (callbackOnFinish != null)
            callbackOnFinish(GetConditionResume());
    }
}
