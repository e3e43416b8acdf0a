/*
 * Holds one elliptical target zone, in meters, with its limb and its hit and miss counts, and
 * converts it to and from JSON. ToJsonArray writes numbers in invariant culture, and FromJson and
 * FromJsonArray read them back. Both readers set the ball counts to 0 when they are missing.
 * GeneratePosition picks a random point inside the ellipse given by the center, width and height,
 * and places it at a fixed depth relative to the main camera.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

public class CircleZone
{
    public int Id;
    public float Height;
    public float Width;
    public float CenterX;
    public float CenterY;
    public int Limb;
    public int MissedBalls;
    public int HitBalls;

    public CircleZone(int id)
    {
        this.Id = id;
    }

    /// <summary>
    /// Field-by-field copy, so a caller can edit the new zone without changing the one it came
    /// from.
    /// </summary>
    public CircleZone(CircleZone other)
    {
        this.Id = other.Id;
        this.Height = other.Height;
        this.Width = other.Width;
        this.CenterX = other.CenterX;
        this.CenterY = other.CenterY;
        this.Limb = other.Limb;
        this.MissedBalls = other.MissedBalls;
        this.HitBalls = other.HitBalls;
    }
    public override string ToString()
    {
        // Produces one JSON object with the same keys that ToJsonArray writes.
        return $"{{\"Id\":{Id},\"Height\":{Height},\"Width\":{Width},\"CenterX\":{CenterX},\"CenterY\":{CenterY},\"Limb\":{Limb},\"MissedBalls\":{MissedBalls},\"HitBalls\":{HitBalls}}}";
    }
    public static CircleZone FromJson(string json)
    {
        JToken parsed = JToken.Parse(json);
        // Id, size, center and Limb must be present. The two ball counts fall back to 0 when their
        // keys are absent, as in PreviewArea's default zones.
        return new CircleZone((int)parsed["Id"])
        {
            Height = (float)parsed["Height"],
            Width = (float)parsed["Width"],
            CenterX = (float)parsed["CenterX"],
            CenterY = (float)parsed["CenterY"],
            Limb = (int)parsed["Limb"],
            MissedBalls = parsed["MissedBalls"]?.Value<int>() ?? 0,
            HitBalls = parsed["HitBalls"]?.Value<int>() ?? 0
        };
    }
    public static string ToJsonArray(List<CircleZone> zones)
    {
        // Invariant culture keeps a dot as the decimal separator, so the output stays valid JSON
        // whatever the device's locale.
        CultureInfo ci = CultureInfo.InvariantCulture;

        StringBuilder json = new StringBuilder();
        json.Append("[");
        foreach (CircleZone zone in zones)
        {
            json.Append("{");
            json.AppendFormat("\"Id\":{0},\"Height\":{1},\"Width\":{2},\"CenterX\":{3},\"CenterY\":{4},\"Limb\":{5},\"MissedBalls\":{6},\"HitBalls\":{7}",
                zone.Id,
                zone.Height.ToString(ci),
                zone.Width.ToString(ci),
                zone.CenterX.ToString(ci),
                zone.CenterY.ToString(ci),
                zone.Limb,
                zone.MissedBalls,
                zone.HitBalls
            );
            json.Append("},");
        }
        // Drops the trailing comma after the last object; an empty list gives "[]".
        if (zones.Count > 0)
            json.Remove(json.Length - 1, 1);
        json.Append("]");
        return json.ToString();
    }
    public static List<CircleZone> FromJsonArray(string json)
    {
        List<CircleZone> zones = new List<CircleZone>();
        // Expects a JSON array; each element becomes one zone.
        foreach (JToken json_object in JToken.Parse(json))
        {
            CircleZone json_zone = new CircleZone((int)json_object["Id"])
            {
                Height = (float)json_object["Height"],
                Width = (float)json_object["Width"],
                CenterX = (float)json_object["CenterX"],
                CenterY = (float)json_object["CenterY"],
                Limb = (int)json_object["Limb"]
            };
            // TryParse on the token's text gives 0 when the key is missing or its value is not an
            // integer.
            if (int.TryParse(json_object["HitBalls"]?.ToString(), out var hitBalls))
            {
                json_zone.HitBalls = hitBalls;
            }
            else
            {
                json_zone.HitBalls = 0;
            }
            if (int.TryParse(json_object["MissedBalls"]?.ToString(), out var missedBalls))
            {
                json_zone.MissedBalls = missedBalls;
            }
            else
            {
                json_zone.MissedBalls = 0;
            }
            zones.Add(json_zone);
        }
        return zones;
    }

    public Vector3 GeneratePosition()
    {
        // Random angle over the full turn, in radians.
        float theta = Random.Range(0, 2 * Mathf.PI);
        float a = Width / 2;
        float b = Height / 2;
        // Distance from the center to the ellipse edge along theta, from the polar form of the
        // ellipse. Example: Width 2 and Height 1 give a 1 and b 0.5; theta 0 gives r 1 and theta
        // pi/2 gives r 0.5.
        float r = Mathf.Sqrt(Mathf.Pow(a * b, 2) / (Mathf.Pow(b * Mathf.Cos(theta), 2) + Mathf.Pow(a * Mathf.Sin(theta), 2)));
        // Drawing the radius uniformly between 0 and the edge keeps the point inside the ellipse,
        // with points denser toward the center.
        r = Random.Range(0, r);
        float posX = CenterX + r * Mathf.Cos(theta);
        float posY = CenterY + r * Mathf.Sin(theta);
        Vector3 cameraPosition = Camera.main.transform.position;
        // x and y are the zone's metric coordinates; z is 0.5 beyond the main camera's z.
        return new Vector3(posX, posY, cameraPosition.z + 0.5f);
    }
}
