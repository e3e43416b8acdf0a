using UnityEngine;

/// <summary>
/// Gives the target positions of one limb's balls.
/// </summary>
public abstract class TargetPositionGenerator
{
    public Limb limb;

    /// <summary>
    /// The zone that holds the last position generated, which the ball's result is counted for.
    /// </summary>
    public CircleZone Zone { get; protected set; }

    public abstract Vector3 GenerateTargetPosition();
}
