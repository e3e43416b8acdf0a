using UnityEngine;

/// <summary>
/// The collider of one limb, on Ball.LIMB_LAYER: a ball of this limb that reaches it calls
/// Collision, which bounces the ball off with the limb's own motion, plays the scored sound and
/// fades the ball out.
/// </summary>
public class LimbCollisionHandler : MonoBehaviour
{
    public Limb limb;
    public SoundManager soundManager;
    /// <summary>
    /// Ball speed in m/s at which the scored sound plays at full volume.
    /// </summary>
    public float maxVelocity = 10f;
    public UnityEventLimb OnCollision = new UnityEventLimb();

    [SerializeField]
    protected LimbVisualElement _visualElement;

    /// <summary>
    /// Share of the ball's speed kept by a bounce.
    /// </summary>
    private const float BOUNCINESS = 0.5f;

    private Vector3 _velocity;
    private Vector3 _previousPosition;

    public LimbVisualElement VisualElement
    {
        get { return _visualElement; }
        set { _visualElement = value; }
    }

    private void Start()
    {
        // Models instantiated on trackers are not wired in the scene.
        if (soundManager == null)
        {
            soundManager = FindObjectOfType<SoundManager>();
        }
        _previousPosition = transform.position;
    }

    public virtual void Collision(Ball ball)
    {
        Rigidbody ballRigidBody = ball.gameObject.GetComponent<Rigidbody>();

        Bounce(ball, ballRigidBody);

        soundManager.PlayScoredSound(Mathf.Clamp(ballRigidBody.velocity.magnitude / maxVelocity, 0.3f, 1f));

        ball.InvokeDestroy();

        OnCollision.Invoke(ball.Limb);
    }

    /// <summary>
    /// Mirrors the ball's flight about the limb-to-ball direction, keeps BOUNCINESS of its speed,
    /// adds the limb's velocity and lets it fall.
    /// </summary>
    public void Bounce(Ball ball, Rigidbody ballRigidBody)
    {
        Vector3 normal = (ball.transform.position - transform.position).normalized;
        Vector3 ballVelocity = ball.LastDirection * ball.SpeedKmPerH / 3.6f;

        ballRigidBody.useGravity = true;
        Vector3 reflected = ballVelocity - 2f * Vector3.Dot(ballVelocity, normal) * normal;
        ballRigidBody.velocity = reflected * BOUNCINESS + _velocity;
    }

    /// <summary>
    /// Measures the limb's velocity, which Bounce passes on to the ball.
    /// </summary>
    protected virtual void Update()
    {
        if (Time.deltaTime > 0f)
        {
            _velocity = (transform.position - _previousPosition) / Time.deltaTime;
        }
        _previousPosition = transform.position;
    }

    /// <summary>
    /// How far the limb is closed on a ball, from 0 to 1; a limb that cannot grip returns 0.
    /// </summary>
    public virtual float GetGripValue()
    {
        return 0f;
    }
}
