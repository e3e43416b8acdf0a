/*
 * Moves a ball along a curved trajectory toward its target, one step per frame inside the Curve
 * coroutine that Start launches, and sweeps each step for a limb in the way. When the sweep finds
 * the limb the ball is meant for, OnCollison places the ball against that limb's surface, passes
 * it to the limb's LimbCollisionHandler and reports the hit to the GameManager through BallResult.
 * A ball that reaches the destruction depth without a hit destroys itself, and OnDestroy then
 * reports the miss, except for bombs. After a hit, a controller can hold the ball and throw it on
 * release using the hand's last velocity, and InvokeDestroy fades the ball out before removing it.
 */
using System.Collections;
using System.Collections.Generic;
using Solvira;
using UnityEngine;
using UnityEngine.Events;

public class Ball : MonoBehaviour
{
    public UnityEvent OnGrippedBallDestroy = new UnityEvent();

    /// <summary>
    /// Z coordinate at which Curve stops moving the ball. An unhit ball is destroyed there.
    /// </summary>
    private float _destructionDepth = -3f;

    /// <summary>
    /// Speed in km/h. Start divides it by 3.6 into speedMperS, so 50 km/h gives about 13.9 m/s.
    /// </summary>
    protected float _speedKmPerH = 50f;
    protected float speedMperS = 10f;
    protected Vector3 _targetPosition = new Vector3(0f, 0f, 1f);
    protected bool _rotation = true;

    protected List<Material> _materials = new List<Material>();
    /// <summary>
    /// Once the ball is hit, this field and _previousHandPosition hold the Controller position from
    /// the last two frames. GripReleased builds the throw velocity from them.
    /// </summary>
    protected Vector3 _handPositionTmp = Vector3.zero;
    protected Vector3 _lastDirection = Vector3.forward;
    /// <summary>
    /// Direction of the curve's last 0.2 m that was sampled. Once the ball runs past the end of the
    /// curve, Curve keeps it moving straight along this direction.
    /// </summary>
    Vector3 previousDir = Vector3.zero;

    public GameManager gameManager;
    protected LayerMask _mask;
    /// <summary>
    /// Layer index of limb colliders. Start turns it into the bit mask 1 &lt;&lt; 12 that the
    /// sphere cast uses.
    /// </summary>
    public static int LIMB_LAYER = 12;
    public static float RADIUS_HAND_COLLIDER = 0.12f;

    [SerializeField]
    private Material _trajectoryMaterial;

    protected bool _isHit;

    public bool IsHit
    {
        get { return _isHit; }
        set { _isHit = value; }
    }

    public float SpeedKmPerH
    {
        get { return _speedKmPerH; }
        set { _speedKmPerH = value; }
    }

    public Vector3 TargetPosition
    {
        get { return _targetPosition; }
        set { _targetPosition = value; }
    }

    protected bool _visualAid;
    public bool VisualAid
    {
        get => _visualAid;
        set => _visualAid = value;
    }

    /// <summary>
    /// Set on a hit so that Update stops turning the trajectory aid back on from the global
    /// setting.
    /// </summary>
    protected bool _forceVisualAidOff;

    protected bool _curveBall;

    public bool CurveBall 
    {
        get => _curveBall;
        set => _curveBall = value;
    }

    protected bool _releasedFromGrip;
    protected bool _zoneIsLeft;

    protected Limb _limb;
    public Limb Limb 
    {
        get { return _limb; }
        set { _limb=value;} 
    }

    public bool Rotation
    {
        get { return _rotation; }
        set { _rotation = value; } 
    }

    public bool ReleasedFromGrip 
    {
        get => _releasedFromGrip;
        set => _releasedFromGrip = value;
    }

    protected Transform _controller;
    public Transform Controller 
    {
        get { return _controller; }
        set { _controller = value; }
    }
    

    private CircleZone _zone;
    public CircleZone Zone 
    {
        get { return _zone; }
        set { _zone = value; }
    }

    protected Trajectory _trajectory;

    public bool ZoneIsLeft { 
        get { return _zoneIsLeft; }
        set { _zoneIsLeft = value; } 
    }

    protected Vector3 _previousHandPosition;
    /// <summary>
    /// Ball position at the previous step. Start seeds it at z = 40, so the first direction and the
    /// first sweep run from there toward the first curve point.
    /// </summary>
    protected Vector3 _previousBallPosition;
    public Vector3 LastDirection {
        get { return _lastDirection; } 
    }

    protected float _radius;

    [SerializeField() ]
    private GameObject shadowSphere;

    [SerializeField]
    private bool rotateAroundCurve;

    // Start is called before the first frame update
    void Start()
    {
        // The sweep looks for limb colliders only, with the ball collider's radius.
        _mask = 1 << LIMB_LAYER;
        _radius = GameManager.RADIUS_COLLIDER;
        // Faces the ball toward its target before the first step.
        transform.forward = (TargetPosition - transform.position).normalized;
        speedMperS = SpeedKmPerH / 3.6f;
        // The trajectory has to exist before Curve starts and before ToggleVisualAid runs. Curve
        // reads its length and evaluates points on it, and ToggleVisualAid switches it on or off.
        _trajectory = new Trajectory(transform.position, TargetPosition, _trajectoryMaterial, PersistentSingleton<Variables>.Instance.TrajectoryHeight, ZoneIsLeft);
        _previousBallPosition = new Vector3(0, 0, 40f);
        StartCoroutine(Curve(transform.position, TargetPosition));
        ToggleVisualAid(PersistentSingleton<Variables>.Instance.VisualAid);
    }

    protected void Update()
    {
        // Follows the global visual-aid setting every frame unless a hit has forced the aid off.
        if (VisualAid != PersistentSingleton<Variables>.Instance.VisualAid && !_forceVisualAidOff)
        {
            ToggleVisualAid(PersistentSingleton<Variables>.Instance.VisualAid);
        }

        // Only after a hit, keeps the Controller positions of the last two frames for the throw
        // velocity.
        if (_isHit)
        {
            _previousHandPosition = _handPositionTmp;
            _handPositionTmp = Controller.position;
        }
    }

    protected virtual void OnDestroy()
    {
        // A ball destroyed without a hit reports a miss here. Bombs are excluded, and a hit ball
        // has already reported in OnCollison.
        if(GetType() != typeof(Bomb) && !_isHit)
        {           
            BallResult();

        }

        _trajectory.Destroy();
    }

    public void InvokeDestroy()
    {
        // Fade length in seconds. The coroutine waits this long and SmoothlyFadeOutBall fades over
        // the same span.
        float duration = 3f;
        StartCoroutine(InvokeDestroy(duration));
    }

    /// <summary>
    /// Unity defers the object's destruction to the end of the frame, so listeners of the
    /// gripped-ball event still find the ball in the hierarchy. The event fires only if the ball
    /// was never thrown.
    /// </summary>
    private void Destroy()
    {
        Destroy(gameObject);

        if(!ReleasedFromGrip) {
            OnGrippedBallDestroy.Invoke();
        }
    }

    protected void ToggleVisualAid(bool active)
    {
        _visualAid = active;
        _trajectory.SetActive(_visualAid);
    }

    /// <summary>
    /// Unparents a ball that is still held and gives it the hand's displacement over the last frame
    /// divided by deltaTime as its velocity, with gravity on. For example, a 0.05 m move during a
    /// 0.011 s frame gives about 4.5 m/s. The flag turns any later call into a no-op.
    /// </summary>
    public void GripReleased()
    {
        
        if(!ReleasedFromGrip)
        {
            if(transform.parent != null) {
                transform.SetParent(null);
                Rigidbody rigidbody = gameObject.GetComponent<Rigidbody>();
                Vector3 velocity = Controller.position - _previousHandPosition;
                rigidbody.velocity = velocity/ Time.deltaTime;
                rigidbody.useGravity = true;
                ReleasedFromGrip = true;
            }
        }
    }

    /// <summary>
    /// Advances the ball by arc length: distance equals the elapsed unpaused time multiplied by
    /// speed, so 0.5 s at 13.9 m/s evaluates the point 6.95 m along the curve. Within 0.2 m of the
    /// curve's end, the ball continues straight along the last sampled direction. The loop ends on
    /// a hit or once z reaches the destruction depth.
    /// </summary>
    public IEnumerator Curve(Vector3 start, Vector3 target)
    {
        // Get curve distance
        float time = 0.0f;
        float trajectoryLength = _trajectory.hermiteCurve.GetLength();

        float speedOfRotation = 400f;

        Vector3 exterionRotation = Vector3.zero;
        float rotationSpeed;
        // There are two spin modes. The ball either spins about its flight direction at a random
        // 400 to 800 degrees per second, or tumbles about an axis tilted by the curve angle.
        if (rotateAroundCurve) {
            rotationSpeed = UnityEngine.Random.Range(400f, 800f);
        }
        else {
            if (PersistentSingleton<Variables>.Instance.BallRotation) {
                transform.rotation = Quaternion.Euler(UnityEngine.Random.Range(0f, 360f), UnityEngine.Random.Range(0f, 360f), 0f);
            }
            // The axis leans from x toward y as curveBallAngle goes from 0 to 90. Its length
            // scales from 1 to 4 as TrajectoryHeight goes from 0 to 100, and from 0.1 to 0.8 as
            // speed goes from 0 to 200 km/h. For example, angle 0, height 50 and 100 km/h give
            // (1,0,0) × 2.5 × 0.45.
            exterionRotation = new Vector3(1 - Mathf.Abs(_trajectory.curveBallAngle / 90), _trajectory.curveBallAngle / 90, 0f).normalized * Mathf.Lerp(1, 4f, PersistentSingleton<Variables>.Instance.TrajectoryHeight / 100) * Mathf.Lerp(0.1f, 0.8f, SpeedKmPerH / 200f);
            // A logistic curve centred on a TrajectoryHeight of 0.5. A height of 0.5 gives 200
            // degrees per second, a height of 1 about 397, and a height of 0 about 2.7.
            float sigmoid = 1f / (1f + Mathf.Exp(-10f * (PersistentSingleton<Variables>.Instance.TrajectoryHeight - 0.5f)));
            rotationSpeed = sigmoid * speedOfRotation;
        }

        float zRotation = rotateAroundCurve ? UnityEngine.Random.Range(0f, 360f) : 0f;

        while((transform.position.z > _destructionDepth) && !_isHit)
        {

            // On paused frames time does not advance and the ball does not move, but the loop
            // still yields each frame.
            if(!PersistentSingleton<GameState>.Instance.IsPaused()) 
            {
                float speed = speedMperS; 
                time += Time.deltaTime;
                float dist = time * speed;
                Vector3 nextPos;
                if (dist < trajectoryLength - 0.2f) {
                    nextPos = _trajectory.EvaluateDistance(dist);
                    Vector3 nextNextPos = _trajectory.EvaluateDistance(dist + 0.2f);
                    previousDir = (nextNextPos - nextPos).normalized;
                }
                else {
                    nextPos = transform.position + Time.deltaTime * previousDir * speed;
                }
                
                // Step direction, used to orient the spin and exposed through LastDirection.
                _lastDirection = (nextPos - _previousBallPosition).normalized;

                RaycastHit hit;     
                // The sweep runs before the move, so a fast ball cannot pass through a limb
                // between two frames. On a contact, OnCollison sets the position itself.
                if (CalculateTunneling(out hit, nextPos)) {
                    OnCollison(hit, nextPos, speed);
                } else {
                    transform.position = nextPos;
                }

                if(PersistentSingleton<Variables>.Instance.BallRotation && _rotation)
                {
                    if (rotateAroundCurve) {
                        zRotation += Time.deltaTime * rotationSpeed;
                        Quaternion lookRotation = Quaternion.LookRotation(_lastDirection);
                        transform.rotation = lookRotation;
                        transform.Rotate(0f, 0f, zRotation, Space.Self);
                    }
                    else {
                        transform.Rotate(exterionRotation * rotationSpeed * Time.deltaTime);
                    }
                }

                _previousBallPosition = nextPos;

            }
            yield return new WaitForEndOfFrame();
        }

        // A hit ball is left for its collision handler to fade and destroy.
        if(!_isHit)
        {
            Destroy(gameObject);
        }
    }

    // Coroutine to handle fading out
    IEnumerator InvokeDestroy(float duration)
    {
        float time = 0;

        _materials.Clear();
        MeshRenderer[] renderers = gameObject.GetComponentsInChildren<MeshRenderer>();

        foreach(MeshRenderer meshRenderer in renderers)
        {
            _materials.AddRange(meshRenderer.materials);
        }

        if(shadowSphere != null) {
            shadowSphere.SetActive(false);
        }

        StartCoroutine(SmoothlyFadeOutBall(duration));

        while (time < duration)
        {   
            // Increment the time by the time since the last frame
            time += Time.deltaTime;
            
            yield return new WaitForEndOfFrame();
        }

        Destroy();
        yield return null;
    }

    /// <summary>
    /// Lowers alpha linearly by game time; for example, 1.5 s into a 3 s fade, alpha is 0.5.
    /// </summary>
    protected IEnumerator SmoothlyFadeOutBall(float duration)
    {
        // Store the current time
        var startTime = Time.time;
        var endTime = startTime + duration;

        // Loop for the duration
        while (Time.time < endTime)
        {   
            // Calculate alpha
            float alpha = 1f - (Time.time - startTime) / duration;

            foreach(Material mat in _materials) {
                Color color = mat.color;
                color.a = alpha;
                mat.color = color;
            }
            
            // Wait
            yield return new WaitForEndOfFrame();
        }

        // Ensure final value after period ends
        foreach(Material mat in _materials) {
            Color color = mat.color;
            color.a = 0f;
            mat.color = color;
        }

        yield return null;
    }

    /// <summary>
    /// Registers a hit only when the collider belongs to the ball's limb, or is any hand or foot
    /// when the limb is AnyHand or AnyFoot. Otherwise the ball just moves on.
    /// </summary>
    protected virtual void OnCollison(RaycastHit hit, Vector3 pos, float speed) {
        // A collider without a LimbCollisionHandler leaves handler null. Reading its limb then
        // throws, and the empty catch leaves hasHit false.
        LimbCollisionHandler handler = hit.collider.gameObject.GetComponent<LimbCollisionHandler>();
        bool hasHit = false;
        try {
            // Check if collision concern the good limb
            hasHit = handler.limb == _limb || (_limb == Limb.AnyHand && handler.limb.IsHand()) || (_limb == Limb.AnyFoot && handler.limb.IsFoot());
        } catch {}
        
        if(hasHit)
        {
            Controller = hit.collider.gameObject.transform;
            _forceVisualAidOff = true;
            ToggleVisualAid(false);
            // BallResult reads this flag. It also ends the Curve loop and makes later sweeps
            // return false.
            _isHit = true;

            // Set the hit position exactly on the surface during collision
            Vector3 _direction = _previousBallPosition - pos;
            // Projects the limb's position onto the line of travel through pos. The next step then
            // moves the point one radius back toward where the ball came from, so the ball rests
            // against the limb instead of inside it.
            Vector3 _projPoint = Vector3.Project(Controller.position - pos, _direction) + pos;

            // Adjust the direction of collision by the radius of the ball
            _projPoint += _direction.normalized * _radius;
            transform.position = _projPoint;

            handler.Collision(this);

            Debug.Log("BALL HIT");
            BallResult();
        }
        else {
            transform.position = pos;
        }
    }

    /// <summary>
    /// Sweeps a sphere of _radius backward along the step. The sweep starts 3 radii past pos in the
    /// travel direction and runs the step length plus 4 radii, covering the whole step with a
    /// margin at both ends. For example, a 0.3 m step with a 0.12 m radius starts 0.36 m past pos
    /// and runs 0.78 m. Once the ball is hit, the method returns false.
    /// </summary>
    protected virtual bool CalculateTunneling(out RaycastHit hit, Vector3 pos)
    {
        Vector3 direction = (_previousBallPosition - pos).normalized;
        Vector3 scPosTmp = (pos - _previousBallPosition).normalized * (3 * _radius) + pos;
        float scDistanceTmp = (_previousBallPosition - pos).magnitude + 4 * _radius;

        // Stored so that OnDrawGizmos can draw the last sweep.
        scPos = scPosTmp;
        scDir = direction;
        scDistance = scDistanceTmp;

        return (Physics.SphereCast(scPosTmp, _radius, direction, out hit, scDistanceTmp, _mask) && !IsHit);
    }

    protected float scDistance;

    protected Vector3 scPos = Vector3.zero;

    protected Vector3 scDir = Vector3.zero;

    private void OnDrawGizmos() {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(scPos, _radius);

        Gizmos.DrawRay(scPos, scDir * scDistance);
    }


    /// <summary>
    /// Passes the zone, the hit flag, whether this is a bomb, and the limb of Controller's handler.
    /// When Controller is null, the limb argument is null.
    /// </summary>
    public void BallResult()
    {
        gameManager.BallResult(Zone, _isHit, GetType() == typeof(Bomb), Controller?.GetComponent<LimbCollisionHandler>().limb);
    }
}
