/*
 * Holds application-wide settings as a persistent singleton. Most properties are thin wrappers
 * that read and write named parameters through PatientManager.GPv3 by string key, converting to
 * and from int where the stored type differs; Init, AdvancedSettings and the circle zone list live
 * in fields instead. Awake waits for the communication layer's initialization, loads the advanced
 * flag and the zones, then sets Init and raises OnInitialization. From then on, assigning
 * CircleZones notifies listeners and writes the zones back as JSON.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Solvira;
using PatientManager = Solvira.PatientManager;

/// <summary>
/// Permet de stocker les variables a l'echelle de l'application.
/// </summary>
public class Variables : PersistentSingleton<Variables>  
{
    #region Fields

    /// <summary>
    /// Raised after the initial parameters have been loaded in the Awake handler.
    /// </summary>
    public UnityEvent OnInitialization = new UnityEvent();
    /// <summary>
    /// Raised with the new list on every CircleZones assignment made after initialization.
    /// </summary>
    public UnityEventZones OnZonesUpdate = new UnityEventZones();

    /// <summary>
    /// Gates the CircleZones side effects and makes the initialization handler run its body only
    /// once.
    /// </summary>
    private bool _init;

    private List<CircleZone> _circleZones;

    private bool _advancedSettings;

    #endregion

    #region Properties

    public bool Init
    {
        get { return _init; }
        set { _init = value; }
    }

    public float TrajectoryHeight
    {
        get { return PatientManager.GPv3.GetParameter<float>("trajectory_height"); }
        set { 
            PatientManager.GPv3.TrySetParameter("trajectory_height", value); 
		}
    }
    
	public int BallSpeed
	{
		get { return PatientManager.GPv3.GetParameter<int>("ball_speed"); }
        set { 
            PatientManager.GPv3.TrySetParameter("ball_speed", value);
        }
	}

    public void BallSpeedFloat(float value)
    {
        // The cast truncates toward zero, so 7.9 stores 7.
        BallSpeed = (int)value;
    }

    public float SpawnRate
    {
        get { return PatientManager.GPv3.GetParameter<float>("spawn_rate"); }
        set
        {
            PatientManager.GPv3.TrySetParameter("spawn_rate", value);
        }
    }

    public float BombPercent
    {
        get { return PatientManager.GPv3.GetParameter<float>("bomb_percent"); }
        set
        {
            PatientManager.GPv3.TrySetParameter("bomb_percent", value);
        }
    }

    public List<CircleZone> CircleZones
	{
        get { return _circleZones; }
        set {
            _circleZones = value;
            
		    if(Init)
		    {
                OnZonesUpdate.Invoke(value);
                // The zones are stored as one JSON array under circle_zone_params, the same key
                // Awake reads them back from.
                PatientManager.GPv3.TrySetParameter("circle_zone_params", (object)CircleZone.ToJsonArray(value));
            }
		}
	}

	public bool VisualAid
	{
        get { return PatientManager.GPv3.GetParameter<bool>("visual_aid"); }
        set { 
            PatientManager.GPv3.TrySetParameter("visual_aid", value);
		}
	}


	public float LaunchDistance
	{
        // Stored as an integer, so the setter drops the fraction and 2.7 becomes 2.
        get { return (float)PatientManager.GPv3.GetParameter<int>("launch_distance"); }
        set { 
            PatientManager.GPv3.TrySetParameter("launch_distance", (int)value);
        }
	}

    public int LaunchSidewaysAngle
    {
        get { return PatientManager.GPv3.GetParameter<int>("launch_sideways_angle"); }
        set
        {
            PatientManager.GPv3.TrySetParameter("launch_sideways_angle", value);
        }
    }

    public void LaunchSidewaysAngleFloat(float value)
    {
        LaunchSidewaysAngle = (int)value;
    }

    public bool BallRotation
    {
        get { return PatientManager.GPv3.GetParameter<bool>("ball_rotation"); }
        set
        {
            PatientManager.GPv3.TrySetParameter("ball_rotation", value);
        }
    }

    public Sport Sport
	{
        // The enum is stored as its integer value.
        get { return (Sport)PatientManager.GPv3.GetParameter<int>("sport"); }
        set { 
            PatientManager.GPv3.TrySetParameter("sport", (int)value);
        }
	}

    public bool AdvancedSettings
    {
        get { return _advancedSettings; }
        set { _advancedSettings = value; }
    }

    public int SessionDuration
    {
        get { return PatientManager.GPv3.GetParameter<int>("SESSION_DURATION"); }
    }

    public float PatientHeight
    {
        get { return PatientManager.GPv3.GetParameter<float>("patient_height"); }
    }


    /// <summary>
    /// Trajectory uses this as the largest sideways twist in degrees, and UIManager shows the
    /// distribution controls only above 0.1.
    /// </summary>
    public float TrajectoryLateralAngle
    {
        get { return PatientManager.GPv3.GetParameter<float>("trajectory_lateral_angle"); }
        set
        {
            PatientManager.GPv3.TrySetParameter("trajectory_lateral_angle", value);
        }
    }

    /// <summary>
    /// Read by Trajectory as a percentage from 0 to 100 that skews how the random lateral angle is
    /// spread.
    /// </summary>
    public float TrajectoryLateralDistrib
    {
        get { return PatientManager.GPv3.GetParameter<float>("trajectory_lateral_distribution"); }
        set
        {
            PatientManager.GPv3.TrySetParameter("trajectory_lateral_distribution", value);
        }
    }


    #endregion

    protected override void Awake()
    {
        Init = false;
        PatientManager.Communication.OnInitialization.AddListener(() =>
        {
            // Keeps a repeated initialization event from reloading the settings.
            if (!Init)
            {
                AdvancedSettings = PatientManager.GPv3.GetParameter<bool>("advanced_settings");
                var json = PatientManager.GPv3.GetParameter<object>("circle_zone_params").ToString();
                // Init is still false here, so this assignment neither raises OnZonesUpdate nor
                // writes the zones back; Init is set only on the next line.
                CircleZones = CircleZone.FromJsonArray(json);
                Init = true;

                OnInitialization.Invoke();
            }
        });
    }
}
