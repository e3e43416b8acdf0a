/*
 * Spins this object to produce optokinetic motion, easing both direction and speed toward targets
 * set by SetOptokineticDirection and SetOptokineticSpeed. Each setter takes the current value as
 * the start of a new blend and zeroes its timer; Update advances both timers, blends with
 * SmoothStep over the transition duration set by SetTransitionDuration, and rotates the object by
 * the blended values.
 */
using UnityEngine;

public class OptokineticEnvironment : MonoBehaviour
{
    [SerializeField]
    private Vector2 optokineticDirection = new Vector2(0, 0);

    [SerializeField]
    private float optokineticSpeed = 0;

    [SerializeField]
    private float transitionDirection = 0;

    [SerializeField]
    private float transitionSpeed = 0;

    private Vector2 oldOptokineticDirection = new Vector2(0, 0);

    private float oldOptokineticSpeed = 0;


    [SerializeField]
    private Vector2 currentOptokineticDirection = new Vector2(0, 0);

    [SerializeField]
    private float currentOptokineticSpeed = 0;

    private float timeTransitionDirection = 0;

    private float timeTransitionSpeed = 0;

    public GameObjectFader fader { get; protected set; }

   

    public void Start()
    {
        oldOptokineticDirection = optokineticDirection;
        currentOptokineticDirection = optokineticDirection;


        oldOptokineticSpeed = optokineticSpeed;
        currentOptokineticSpeed = optokineticSpeed;

        // Taken from this GameObject itself, whereas the optical flow environment searches its
        // children.
        fader = GetComponent<GameObjectFader>();

        // Current and target direction both become zero, so the object starts motionless whatever
        // direction the inspector holds; speed keeps its inspector value.
        currentOptokineticDirection = Vector2.zero;
        SetOptokineticDirection(Vector2.zero);
    }

    public void SetTransitionDuration(float transitionDuration)
    {
        this.transitionSpeed = transitionDuration;
        this.transitionDirection = transitionDuration;

        if(fader != null)
        {
            fader.displayDuration = transitionDuration;
        }
    }

    public void SetOptokineticDirection(Vector2 direction)
    {
        optokineticDirection = direction;

        oldOptokineticDirection = currentOptokineticDirection;

        timeTransitionDirection = 0;
    }

    public void SetOptokineticSpeed(float speed)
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
        timeTransitionDirection += Time.deltaTime;
        timeTransitionSpeed += Time.deltaTime;

        // Each blend starts from the value held when its setter was last called, so a change in
        // the middle of a transition continues smoothly from there.
        currentOptokineticDirection = Vector2.Lerp(oldOptokineticDirection, optokineticDirection, Mathf.SmoothStep(0, 1, Mathf.Clamp01(transitionDirection == 0 ? 1 : timeTransitionDirection / transitionDirection)));
        currentOptokineticSpeed = Mathf.Lerp(oldOptokineticSpeed, optokineticSpeed, Mathf.SmoothStep(0, 1, Mathf.Clamp01(transitionSpeed == 0 ? 1 : timeTransitionSpeed / transitionSpeed)));


        // The angle per second is speed times direction length, about the axis (y, x, 0):
        // direction (1, 0) at speed 20 turns 20 degrees per second around y, and (2, 0) doubles
        // that. Multiplying on the left applies each step in the parent's frame.
        transform.localRotation = Quaternion.AngleAxis(currentOptokineticSpeed * Time.deltaTime * currentOptokineticDirection.magnitude, new Vector3(currentOptokineticDirection.y, currentOptokineticDirection.x, 0.0f)) * transform.localRotation;
    }
}
