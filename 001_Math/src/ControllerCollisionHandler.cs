/*
 * Handles balls that meet a VR controller and drives the hand's grip. On a new ball, Collision
 * grabs it at once if the grip is pressed and the hand is not fully closed. Otherwise it bounces
 * the ball and keeps it for 0.3 s, so a grip pressed just after the hit can still grab it.
 * FixedUpdate reads the squeeze axis or grip button and animates the hand toward closed or open.
 * On release it fires OnGripRelease, which throws every ball held through Grab, while Update
 * periodically matches the controller model's visibility to pose validity.
 */
using UnityEngine;
using UnityEngine.Events;
using Solvira;
using Valve.VR;

public class ControllerCollisionHandler : LimbCollisionHandler
{
    public SteamVR_Behaviour_Pose pose;

    public SteamVR_Action_Vibration hapticAction;
    public SteamVR_Action_Boolean gripAction;
    public SteamVR_Action_Single squeezeAction;

    public SteamVR_Input_Sources inputSource; // assigned in the inspector

    public UnityEvent OnGripRelease = new UnityEvent();
    public float gripAnimationTriggerValue = 0.5f;
    public float animationSpeed = 2f;

    /// <summary>
    /// _gripping means the grip is past the trigger value, and _gripped means a ball is held.
    /// _closed means the hand animation reached fully closed, after which no new grab happens until
    /// release.
    /// </summary>
    private bool _gripping;
    private bool _closed;
    private bool _gripped;
    private const float POST_HIT_GRIP_LISTEN_DURATION = 0.3f;

    private float gripValue;

    /// <summary>
    /// The pose check runs once every 31 frames: the counter counts down from 30, and the check
    /// fires when it drops below zero.
    /// </summary>
    private int checkVisibilityEachNFrames = 30;

    private int checkVisibilityValue;

    /// <summary>
    /// Calls for the same ball as the previous one are ignored, so a ball touching the hand on
    /// several frames is handled once.
    /// </summary>
    private Ball lastBall;

    /// <summary>
    /// A ball that bounced off the hand and can still be grabbed while the listen time runs.
    /// </summary>
    private Ball postHitBall;

    private float stateValue;

    private float postHitGripListenDurationValue = POST_HIT_GRIP_LISTEN_DURATION;

    public override void Collision(Ball ball) 
    {         
        if(ball != lastBall)
        {
            postHitBall = null;
            lastBall = ball;
            ball.Controller = transform;

            Rigidbody ballRigidBody = ball.gameObject.GetComponent<Rigidbody>();

            // A fully closed hand cannot grab, so the ball bounces instead.
            if(_gripping && !_closed)
            {
                Grab(ball, ballRigidBody);
            }   
            else {
                Bounce(ball, ballRigidBody);
                postHitGripListenDurationValue = POST_HIT_GRIP_LISTEN_DURATION;
                postHitBall = ball;
            }

            // Volume is the hit speed relative to maxVelocity, clamped to between 0.3 and 1. For
            // example, 2 m/s against a maximum of 10 gives 0.3. Grab zeroes the velocity, so a
            // grabbed ball always plays at 0.3.
            soundManager.PlayScoredSound(Mathf.Clamp(ballRigidBody.velocity.magnitude / maxVelocity, POST_HIT_GRIP_LISTEN_DURATION, 1f));

            // Every handled ball starts its fade here, whether it is held, thrown or bounced.
            ball.InvokeDestroy();

            OnCollision.Invoke(ball.Limb);

            hapticAction.Execute(0, 0, 1, 1, inputSource);
            
        }
    }

    /// <summary>
    /// Holds the ball under the controller: it stops the ball's physics and spin and links
    /// GripReleased to this hand's release event. The destroy listener runs while the dying ball is
    /// still a child, so a count of 1 means no other ball is held.
    /// </summary>
    public void Grab(Ball ball, Rigidbody ballRigidBody = null) {
        if(ballRigidBody == null) {
            ballRigidBody = ball.gameObject.GetComponent<Rigidbody>();
        }

        _gripped = true;

        OnGripRelease.AddListener(ball.GripReleased);
        ball.OnGrippedBallDestroy.AddListener(() => {
            if(gameObject.GetComponentsInChildren<Ball>().Length == 1) {
                _gripped = false;
            }
            OnGripRelease.RemoveListener(ball.GripReleased);
        });

        ballRigidBody.velocity = Vector3.zero;
        ballRigidBody.useGravity = false;
        ball.Rotation = false;

        // With worldPositionStays false, the ball keeps its local values relative to the hand
        // until the sport's grabbed pose replaces them.
        ball.transform.SetParent(transform, false);

        if(_visualElement != null) {
            LimbVisualElement.VisualElementBySport element = _visualElement.CurrentVisualElementBySport;

            if(element != null) {
                ball.transform.localPosition = element.grabbedPosition;
                if(element.grabbedForceRotation) {
                    ball.transform.rotation = Quaternion.Euler(0f, 0f, 0f);
                    ball.transform.localRotation = Quaternion.Euler(element.grabbedRotation);
                }
            }
        }
    }

    /// <summary>
    /// The grip state is updated before the post-hit window is checked in the same physics step, so
    /// a grip pressed within 0.3 s of a bounce grabs the bounced ball.
    /// </summary>
    void FixedUpdate() {
        CheckControllerGrab(Time.fixedDeltaTime);
        CheckPostGrab(Time.fixedDeltaTime);
    }

    void Update()
    {
        base.Update();

        // Backup system to force controller model visibility according to pose validity
        checkVisibilityValue--;
        if(checkVisibilityValue < 0 && _visualElement != null) {
            checkVisibilityValue = checkVisibilityEachNFrames;

            LimbVisualElement.VisualElementBySport element = _visualElement.CurrentVisualElementBySport;

            if(element != null) {
                // The model is toggled only when its shown state differs from pose validity.
                bool displayed = (element.elementTransform).gameObject.activeInHierarchy;
                bool isActive = ControllerActive();

                if(displayed && !isActive)
                {
                    element.elementTransform.gameObject.SetActive(false);
                }
                if(!displayed && isActive)
                {
                    element.elementTransform.gameObject.SetActive(true);
                }
            }   
        }
    }

    void CheckControllerGrab(float delta) {

        if(VisualElement != null) {
            LimbVisualElement.VisualElementBySport element = VisualElement.CurrentVisualElementBySport;

            if(element != null) 
            {

                // Saved so that the animator is updated only when the hand value changed.
                float savedState = stateValue;

                gripValue = squeezeAction.GetAxis(inputSource);
                // The grip button counts as a full press and overrides the analog squeeze.
                if(gripAction.GetState(inputSource))
                {
                    gripValue = 1f;
                }

                if(gripValue > gripAnimationTriggerValue) 
                {
                    _gripping = true;

                    // The hand closes at animationSpeed per second, so a speed of 2 takes 0.5 s
                    // from open to closed. While a ball is held, the hand stops at the sport's
                    // gripAnimationLimit, so it never sets _closed when that limit is below 1.
                    stateValue += delta * animationSpeed;
                    
                    if(_gripped && stateValue > element.gripAnimationLimit) 
                    {
                        stateValue = element.gripAnimationLimit;
                    }

                    if(stateValue > 1f) {
                        stateValue = 1f;
                        _closed = true;
                    }
                }
                else {
                    // The release handling runs only on the first step in which the grip falls to
                    // or below the trigger value.
                    if(_gripping)
                    {
                        _gripping = false;
                        _gripped = false;
                        _closed = false;
                        // Releasing the grip throws every ball registered through Grab, then forgets them.
                        OnGripRelease.Invoke();
                        OnGripRelease.RemoveAllListeners();
                    }

                    stateValue -= delta * animationSpeed;

                    if(stateValue < 0) {
                        stateValue = 0;
                    }

                }

                if(savedState != stateValue && element.GetAnimator() != null) 
                {
                    element.GetAnimator().SetFloat("MotionTime", stateValue);
                }
            }
        }
    }

    void CheckPostGrab(float delta) 
    {
        if(postHitBall != null)
        {
            postHitGripListenDurationValue -= delta;

            // After a grab, _gripped blocks any repeat, even though the ball stays stored until
            // the window ends.
            if(_gripping && !_gripped && !_closed)
            {
               Grab(postHitBall);
               
            }
                
            // When the window expires, the ball is forgotten and the timer is reset for the next
            // bounce.
            if(postHitGripListenDurationValue < 0f) {
                postHitBall = null;
                postHitGripListenDurationValue = POST_HIT_GRIP_LISTEN_DURATION;

            }
        }
    }

    /// <summary>
    /// Same reading as in CheckControllerGrab, without changing any state.
    /// </summary>
    public override float GetGripValue()
    {
        float value = squeezeAction.GetAxis(inputSource);
        if(gripAction.GetState(inputSource)) 
        {
            value = 1f;
        }
        
        return value;
    }

    /**
    *   Get controller pose validity, if pose is lost, you should not use controller as collider target, as it should not have visual representation
    */
    public bool ControllerActive() 
    {
        return pose.GetDeviceIndex() != -1 && pose.isValid;
    }

}
