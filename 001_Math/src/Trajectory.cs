/*
 * Builds a visible path between two world positions. The constructor derives start and end
 * tangents from a height value and a randomly drawn lateral angle, samples them with HermiteCurve,
 * then builds a thin tube mesh around the samples and places it in a new GameObject. GenerateMesh
 * needs the curve, and ShowMesh must run before EvaluateDistance, SetActive or Destroy, because
 * ShowMesh creates the object and assigns meshRenderer. EvaluateDistance returns positions along
 * the curve while fading the material's alpha with progress.
 */
using UnityEngine;
using TORLENIA;
using TORLENIA.Utilities.Math;
using Solvira;
using System;

public class Trajectory
{
    public HermiteCurve hermiteCurve;

    public Vector3 startPosition;
    public Vector3 endPosition;

    public Mesh mesh;
    MeshRenderer meshRenderer;

    public bool toLeft;

    public int stepsCount = 50;
    /// <summary>
    /// Vertices per ring around each sample; GenerateMesh and DrawGizmos both index vertices as
    /// sample times this count plus spoke.
    /// </summary>
    private int nbVerticesPerPoint = 10;
    /// <summary>
    /// Tube radius in world units.
    /// </summary>
    private float radius = 0.01f;

    public Color pointColor = Color.white;
    public Color centerColor = Color.red;

    private Material material;

    private GameObject instantiatedMeshObject;

    /// <summary>
    /// The lateral angle divided by 90, so 45° gives 0.5. It is negative when the zone is on the
    /// left and stays 0 when lateral curving is off.
    /// </summary>
    public float curveBallCoef;

    public float curveAngle;
    public float curveBallAngle;

    public Trajectory(Vector3 startPosition, Vector3 endPosition, Material material, float height, bool zoneIsLeft)
    {
        var trajectoryLateralAngle = PersistentSingleton<Variables>.Instance.TrajectoryLateralAngle;
        var trajectoryLateralDistrib = PersistentSingleton<Variables>.Instance.TrajectoryLateralDistrib;

        this.material = material;

        var dirA = (endPosition - startPosition).normalized;
        // dirB is passed to HermiteCurve as the end direction, which negates it, so before the
        // rotations below the curve arrives still moving from start toward end.
        var dirB = -dirA; // end position directed toward backside of player at end to ensure vertical movement

        var normHeight = height / 100f;

        // Height is read as a percentage, so 50 gives 15°; Mathf.Lerp clamps, so values outside
        // 0..100 give 0° or 30°.
        curveAngle = Mathf.Lerp(0, 30, normHeight);

        dirA = Quaternion.AngleAxis(curveAngle, Vector3.right) * dirA;
        // Rotating dirB about the opposite axis makes the curve leave rotated by +curveAngle and
        // arrive rotated by -curveAngle about the world X axis, which gives a mirrored bend.
        dirB = Quaternion.AngleAxis(curveAngle, Vector3.left) * dirB;

        if (trajectoryLateralAngle > 0 && trajectoryLateralDistrib > 0)
        {
            curveBallAngle = GetCurveAngle(trajectoryLateralAngle, trajectoryLateralDistrib, zoneIsLeft);

            // Both tangents twist by the same angle around the straight start-to-end line, which
            // pushes the whole arc to one side without moving the endpoints.
            var curveAxis = (endPosition - startPosition).normalized;

            dirA = Quaternion.AngleAxis(curveBallAngle, curveAxis) * dirA;
            dirB = Quaternion.AngleAxis(curveBallAngle, curveAxis) * dirB;

            curveBallCoef = curveBallAngle / 90;
        }

        // Tangent length grows with distance and height: a distance of 4 with height 50 gives 4 ×
        // 0.25 × (1 + 2.5) = 3.5, and height 0 gives 1.
        dirA *= Vector3.Distance(startPosition, endPosition) * 0.25f * (1f + Mathf.Lerp(0, 5, normHeight));
        dirB *= Vector3.Distance(startPosition, endPosition) * 0.25f * (1f + Mathf.Lerp(0, 5, normHeight));



        // The rotations keep the vectors at unit length before scaling, so direction and magnitude
        // are split back out here for a constructor that normalizes the direction and multiplies
        // it by the coefficient.
        hermiteCurve = new HermiteCurve(startPosition, dirA.normalized, dirA.magnitude, endPosition, dirB.normalized, dirB.magnitude, stepsCount);
        GenerateMesh();
        ShowMesh();
    }

    /// <summary>
    /// lateralDistrib is a percentage from 0 to 100. At 100 every trajectory gets the full angle;
    /// between 0 and 100 the angle is drawn at random and shaped by CurveValue.
    /// </summary>
    private float GetCurveAngle(float lateralAngle, float lateralDistrib, bool zoneIsLeft)
    {
        float angle;

        if (lateralDistrib <= 0)
        {
            angle = 0;
        }
        else if (lateralDistrib >= 100)
        {
            angle = lateralAngle;
        }
        else
        {
            angle = lateralAngle * CurveValue(UnityEngine.Random.value, lateralDistrib / 100, 8);
        }

        // The sign puts the bend toward the zone's side.
        return zoneIsLeft ? -angle : angle;
    }

    /// <summary>
    /// Maps a uniform x in 0..1 to a skewed value in 0..1; a distrib of 0.5 gives exponent 1 and y
    /// = 1 - x, which is evenly spread.
    /// </summary>
    static float CurveValue(float x, float distrib, int maxPow = 8)
    {
        bool yInverse = distrib >= 0.5f;

        // The distance of distrib from 0.5 sets the skew. Distrib 0.25 gives curvePow 0.5 and
        // exponent 4.5, so x = 0.5 yields about 0.044 and small angles dominate; at 0.75 the
        // result is 1 - x^4.5, so large angles dominate.
        var curvePow = Math.Abs(distrib * 2 - 1);
        var y = Mathf.Pow(x, Mathf.Lerp(1, maxPow, curvePow));
        return yInverse ? -y + 1 : y;
    }

    public Vector3 EvaluateDistance(float distance)
    {
        var col = meshRenderer.material.color;
        // Alpha is the fraction of the curve covered, so halfway gives 0.5.
        col.a = distance / hermiteCurve.GetLength();
        meshRenderer.material.color = col;
        return hermiteCurve.EvaluateDistance(distance);
    }

    public void DrawGizmos()
    {
        var points = hermiteCurve.GetPoints();
        // Requires the mesh from GenerateMesh, and uses the same ring layout; the extra cap-center
        // vertex at the end is not drawn.
        var vertices = mesh.vertices;
        for (int i = 0; i < points.Count; i++)
        {
            Gizmos.color = centerColor;
            Gizmos.DrawSphere(points[i], 0.01f);

            for (int j = 0; j < nbVerticesPerPoint; j++)
            {
                Gizmos.color = pointColor;
                Gizmos.DrawSphere(vertices[i * nbVerticesPerPoint + j], 0.005f);
            }
        }
    }

    public void GenerateMesh()
    {
        var points = hermiteCurve.GetPoints();
        mesh = new Mesh();

        Vector3 forwardV;
        Vector3 upV;
        Vector3 orthoV;
        float degrees = 360f / nbVerticesPerPoint;
        Quaternion angleAxis;

        var nbPoints = points.Count;
        var nbVertices = nbPoints * nbVerticesPerPoint;
        // Each pair of consecutive rings has one quad per spoke, made of two triangles of three
        // indices each. With 50 samples that is 49 × 10 × 6 = 2940 indices, plus 30 for the end
        // cap.
        var nbTriangles = (nbPoints - 1) * nbVerticesPerPoint * 2 * 3;
        var nbBottomTriangles = nbVerticesPerPoint * 3;

        // One extra vertex after all rings holds the cap center.
        Vector3[] vertices = new Vector3[nbVertices + 1];
        int[] triangles = new int[nbTriangles + nbBottomTriangles];
        for (int j = 0; j < points.Count; j++)
        {
            // The last sample has no successor, so it reuses the direction from its predecessor.
            if (j == points.Count - 1)
                forwardV = (points[j] - points[j - 1]).normalized;
            else
                forwardV = (points[j + 1] - points[j]).normalized;

            // Crossing a vector with itself gives zero, so when the path points straight up a
            // different reference axis is used to get a usable perpendicular.
            if (forwardV == Vector3.up)
                upV = Vector3.right;
            else
                upV = Vector3.up;

            // orthoV is perpendicular to the travel direction and serves as the first spoke; the
            // loop below rotates it around forwardV by multiples of 360/n, which is 36° apart with
            // 10 spokes.
            orthoV = Vector3.Cross(upV, forwardV);
            angleAxis = Quaternion.AngleAxis(degrees, orthoV);
            vertices[j * nbVerticesPerPoint] = points[j] + orthoV * radius;

            for (int i = 1; i < nbVerticesPerPoint; i++)
            {
                angleAxis = Quaternion.AngleAxis(i * degrees, forwardV);
                vertices[j * nbVerticesPerPoint + i] = points[j] + angleAxis * orthoV * radius;
            }

            if (j != points.Count - 1)
                for (int e = 0; e < nbVerticesPerPoint; e++)
                {
                    // L1 and R1 are adjacent spokes on this ring, and L2 and R2 are the same
                    // spokes on the next ring. The modulo wraps the last spoke back to spoke 0 to
                    // close the tube, so e = 9 gives R1 = j*10.
                    var L1 = j * nbVerticesPerPoint + e;
                    var R1 = j * nbVerticesPerPoint + (e + 1) % nbVerticesPerPoint;
                    var L2 = (j + 1) * nbVerticesPerPoint + e;
                    var R2 = (j + 1) * nbVerticesPerPoint + (e + 1) % nbVerticesPerPoint;
                    
                    // Each quad owns six slots starting at L1*6, and L1 covers every side quad
                    // exactly once, so the side indices fill 0 to nbTriangles-1 without gaps. The
                    // quad is split into (L1, R1, L2) and (R1, R2, L2).
                    triangles[L1 * 3 * 2] = L1;
                    triangles[L1 * 3 * 2 + 1] = R1;
                    triangles[L1 * 3 * 2 + 2] = L2;
                    triangles[L1 * 3 * 2 + 3] = R1;
                    triangles[L1 * 3 * 2 + 4] = R2;
                    triangles[L1 * 3 * 2 + 5] = L2;
                }
        }
        vertices[vertices.Length - 1] = points[points.Count - 1];
        // The cap fan begins right after the side triangles and joins the center vertex to each
        // edge of the last ring.
        var index = nbTriangles;
        for (int i = 0; i < nbVerticesPerPoint; i++)
        {
            triangles[index++] = vertices.Length - 1;
            triangles[index++] = (nbPoints - 1) * nbVerticesPerPoint + i;
            triangles[index++] = (nbPoints - 1) * nbVerticesPerPoint + (i + 1) % nbVerticesPerPoint;
        }

        mesh.vertices = vertices;
        mesh.triangles = triangles;
    }

    public void ShowMesh()
    {
        instantiatedMeshObject = new GameObject("Trajectory");
        var meshFilter = instantiatedMeshObject.AddComponent<MeshFilter>();
        meshRenderer = instantiatedMeshObject.AddComponent<MeshRenderer>();

        meshFilter.mesh = mesh;
        meshRenderer.material = material;

        // Vertices hold the curve positions as supplied, so the object stays at the origin to draw
        // them where they were computed.
        instantiatedMeshObject.transform.position = Vector3.zero; // Reset to ensure great position
    }

    public void Destroy()
    {
        // Requires ShowMesh to have run, since the object and meshRenderer are only assigned
        // there.
        MonoBehaviour.Destroy(instantiatedMeshObject);
        MonoBehaviour.Destroy(mesh);
        MonoBehaviour.Destroy(meshRenderer.material);
    }

    public void SetActive(bool active)
    {
        instantiatedMeshObject.SetActive(active);
    }

    /// <summary>
    /// Computes the same polyline sum as HermiteCurve.GetLength, but recomputes it on every call
    /// instead of caching it.
    /// </summary>
    public float GetTotalDistance()
    {
        var points = hermiteCurve.GetPoints();

        float totalDistance = 0;

        for (int i = 0; i < points.Count - 1; i++)
        {
            var a = points[i];
            var b = points[i + 1];

            totalDistance += Vector3.Distance(a, b);
        }

        return totalDistance;
    }
}
