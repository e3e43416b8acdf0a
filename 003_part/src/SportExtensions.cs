/*
 * Maps each Sport to a prefab folder path and a lowercase term with underscores, and supplies ball
 * rotation vectors. None of the rotation helpers look at the sport they are called on; each
 * returns a fixed direction, one of them scaled by an angle.
 */
using System;
using UnityEngine;


public enum Sport
{
    Football, //Soccer
    Handball,
    Basketball,
    Baseball,
    AmericanFootball,
    Biking,
    Fencing,
    Cricket,
    TableTennis,
    FootVolleyball,
    BeachVolley,
    Volleyball
}
public static class SportExtensions
{
    public const string PREFABS_FOLDER = "Prefabs";
    public static string GetSportFolder(this Sport sport)
    {
        // For example, Sport.TableTennis gives "Prefabs/TableTennis"; an undefined value makes
        // GetName return null, which leaves "Prefabs/".
        return PREFABS_FOLDER + "/" + Enum.GetName(typeof(Sport), sport);
    }

    public static Vector3 GetSportBallRotation(this Sport sport)
    {
        // The same unit vector along negative X is returned for every sport.
        return new Vector3(-1,0, 0);
    }
    
    public static Vector3 GetSportBallCurvedRotation(this Sport sport)
    {
        return new Vector3(0, -1f, 0f);
    }
    
    public static Vector3 GetSportBallCurvedRotation(this Sport sport, float curveBallAngle)
    {
        // A non-zero angle scales the Y axis by angle/60, so 30 gives (0, 0.5, 0) and -60 gives
        // (0, -1, 0). Exactly zero falls back to (-1, 0, 0), the same as GetSportBallRotation.
        return (curveBallAngle != 0f ) ?  new Vector3(0, 1, 0) * curveBallAngle/60  : new Vector3(-1, 0, 0);
    }


    public static Vector3 GetSportBallCurvedRotation(this Sport sport, bool toLeft)
    {
        // toLeft gives negative Y; otherwise the result is positive Y.
        return !toLeft ? new Vector3(0, 1, 0) : new Vector3(0,-1,0);
    }

    public static String GetSportTerm(this Sport sport)
    {
        // "sport" is returned for any value the switch does not list, such as an out-of-range cast
        // int.
        var term = "sport";
        switch (sport)
        {
            case Sport.Football:
                term = "football";
                break;
            case Sport.Handball:
                term = "handball";
                break;
            case Sport.Baseball:
                term = "baseball";
                break;
            case Sport.Basketball:
                term = "basketball";
                break;
            case Sport.AmericanFootball:
                term = "american_football";
                break;
            case Sport.Biking:
                term = "biking";
                break;
            case Sport.Fencing:
                term = "fencing";
                break;
            case Sport.Cricket:
                term = "cricket";
                break;
            case Sport.TableTennis:
                term = "table_tennis";
                break;
            case Sport.FootVolleyball:
                term = "foot_volleyball";
                break;
            case Sport.BeachVolley:
                term = "beach_volley";
                break;
            case Sport.Volleyball:
                term = "volleyball";
                break;
        }

        return term;
    }
}
