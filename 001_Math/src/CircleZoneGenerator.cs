/*
 * Picks a random target point inside an ellipse drawn from CircleZones, records that zone, and
 * sets the point's z to the main camera's z plus 0.5.
 */
using System.Collections.Generic;
using UnityEngine;

public class CircleZoneGenerator : TargetPositionGenerator
{
    private List<CircleZone> _circleZones;

    public List<CircleZone> CircleZones 
    {
        get { return _circleZones; }
        set { _circleZones = value; }
    }

    public override Vector3 GenerateTargetPosition()
    {
        CircleZone circle = CircleZones[Random.Range(0, CircleZones.Count)];
        Zone = circle;

        float theta = Random.Range(0, 2 * Mathf.PI);

        float a = circle.Width / 2f;
        float b = circle.Height / 2f;

        // Distance from the centre to the ellipse edge at theta, ab / sqrt((b cos θ)² + (a sin
        // θ)²). For example, a = 2 and b = 1 give 2 at θ = 0 and 1 at θ = π/2. Drawing a uniform
        // radius up to it puts more points near the centre.
        float rho = Mathf.Sqrt(Mathf.Pow(a * b, 2) / (Mathf.Pow(b * Mathf.Cos(theta), 2) + Mathf.Pow(a * Mathf.Sin(theta), 2)));
        rho = Random.Range(0, rho);

        float rY = circle.CenterY + rho * Mathf.Sin(theta);
        float rX = circle.CenterX + rho * Mathf.Cos(theta);

        Vector3 cameraPosition = Camera.main.transform.position;

        return new Vector3(rX, rY, cameraPosition.z + 0.5f);
    }
}
