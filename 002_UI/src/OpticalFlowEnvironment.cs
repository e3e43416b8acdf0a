/*
 * Eases the scroll speed of a Kvant.TunnelScroller in its children toward a target.
 * SetOpticalFlowSpeed takes the current speed as the new start and restarts the timer; each Update
 * blends from start to target with SmoothStep over transitionSpeed seconds and writes the result
 * to the scroller.
 */
using UnityEngine;

public class OpticalFlowEnvironment : MonoBehaviour
{
    [SerializeField]
    private float optokineticSpeed = 0;

    [SerializeField]
    private float transitionSpeed = 0;

    private float oldOptokineticSpeed = 0;

    [SerializeField]
    private float currentOptokineticSpeed = 0;

    private float timeTransitionSpeed = 0;

    /// <summary>
    /// Found among active children in Start, so SetTransitionDuration called before Start only
    /// stores the duration.
    /// </summary>
    public GameObjectFader fader { get; protected set; }

   

    public void Start()
    {
        oldOptokineticSpeed = optokineticSpeed;

        currentOptokineticSpeed = optokineticSpeed;

        fader = GetComponentInChildren<GameObjectFader>(false);
    }

    public void SetTransitionDuration(float transitionDuration)
    {
        this.transitionSpeed = transitionDuration;

        if(fader != null)
        {
            fader.displayDuration = transitionDuration;
        }
    }

    public float GetCurrentSpeed()
    {
        return currentOptokineticSpeed;
    }

    public void SetOpticalFlowSpeed(float speed)
    {
        optokineticSpeed = speed;

        oldOptokineticSpeed = currentOptokineticSpeed;

        timeTransitionSpeed = 0;
    }

    public void Reset()
    {
        transform.rotation = Quaternion.identity;
    }

    private void Update()
    {
        timeTransitionSpeed += Time.deltaTime;

        // A duration of 0 jumps straight to the target. Going from 0 to 20 over 2 s, after 1 s
        // SmoothStep gives 0.5, so the speed is 10.
        currentOptokineticSpeed = Mathf.Lerp(oldOptokineticSpeed, optokineticSpeed, Mathf.SmoothStep(0, 1, Mathf.Clamp01(transitionSpeed == 0 ? 1 : timeTransitionSpeed / transitionSpeed)));


        this.GetComponentInChildren<Kvant.TunnelScroller>(false).speed = currentOptokineticSpeed;
    }
}
