/*
 * Persistent singleton that holds the session's settings and results across scene loads, and with
 * ExecuteInEditMode it also runs in the editor. Awake picks the exercise from the project index
 * and registers a listener on Communication.OnInitialization. That listener reads every parameter
 * from GPv3, falling back to defaults on failure, allocates result storage for the chosen mode and
 * flags the waiting panel. Update hides the panel on the next frame after the flag is set.
 * SendParamsToGP and SendResultsToGP push values back, following each set with an update call for
 * the same key.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Solvira;
using Solvira.PatientManager;
using PatientManager = Solvira.PatientManager;
using static OldVariables;



[ExecuteInEditMode]
public class OldVariables : MonoBehaviour
{


    public enum Modes
    {
        VERTICAL,
        HORIZONTAL
    }


    public enum Exercices
    {
        VVS, VVSD, RFT
    }

    public enum RFTTypes
    {
        BOX, ROOM
    }
    public enum Types
    {
        ROD, IMAGE
    }

    /// <summary>
    /// JsonUtility cannot read a bare JSON array, so lists are parsed by wrapping them as this
    /// object's "array" field.
    /// </summary>
    private class ArrayObject
    {
        public float[] array;

        public override string ToString()
        {
            return "[" + string.Join(", ", array) + "]";
        }
    }


    /// <summary>
    /// These ranges only bound the inspector sliders. Values loaded from parameters are not
    /// clamped.
    /// </summary>
    [Range(0, 50f)] public float rotationSpeed = 25;
    [Range(0, 4)] public int VVSDRodDistance = 1;

    [Range(-90, 90)] public float RFTAngle = 18f;

    /// <summary>
    /// inputAngles and angles are read separately from the same "angles" parameter, so they start
    /// equal but are separate lists.
    /// </summary>
    public List<float> inputAngles = new List<float>();
    public List<float> angles = new List<float>();
    public List<float> headAngles = new List<float>();
    public float headAngleTolerance = 4;


    private static OldVariables _instance;


    public static OldVariables Instance
    {
        get { return _instance; }
    }

    public Exercices currentExercice;
    public Modes currentMode;
    public Types currentType;
    public RFTTypes currentRFTType;


    public bool asservissement;
    public bool showArrows;
    public bool modeInclinaison;

    public int imageIndex;
    /// <summary>
    /// In inclination mode this holds one row per head angle with one value per angle. In normal
    /// mode it stays null and angleResult is used instead.
    /// </summary>
    public float[][] titledAngleResult;
    public List<float[]> angleResult;


    public bool isFirstLoading = true;

    /// <summary>
    /// Set by the initialization listener and cleared by Update once the panel is hidden.
    /// </summary>
    [SerializeField]
    private GameObject WaitingPanel;

    [SerializeField]
    private bool needToRemovePanel;


    #region Monobehviour
    void Awake()
    {
        // The project index selects the exercise by enum order: 0 is VVS, 1 is VVSD, 2 is RFT.
        currentExercice = (Exercices)Solvira.Tools.Projects.GetProjectIndex();

        Debug.Log("Exercice set to : " + currentExercice.ToString());

        // The same instance may pass through Awake again, since it also runs in edit mode. Any
        // other instance is destroyed.
        if (_instance == null || _instance == this)
            _instance = this;
        else
            Destroy(this.gameObject);

        DontDestroyOnLoad(this.gameObject);

        PatientManager.Communication.OnInitialization.AddListener(() =>
        {
            if (currentExercice == Exercices.VVSD)
            {
                // Speed and rod distance are only loaded for VVSD, and the RFT type and angle only
                // for RFT. Other exercises keep their serialized values.
                rotationSpeed = TryGetParameter<float>("rotationSpeed");
                VVSDRodDistance = TryGetParameter<int>("VVSDRodDistance");
            }
            if (currentExercice == Exercices.RFT)
            {
                currentRFTType = (RFTTypes)TryGetParameter<int>("rftTypes");
                RFTAngle = TryGetParameter<float>("RFTAngle");
            }

            currentMode = (Modes)TryGetParameter<int>("modes");
            asservissement = TryGetParameter<bool>("asservissement");
            showArrows = TryGetParameter<bool>("showArrows");
            currentType = (Types)TryGetParameter<int>("type");
            imageIndex = TryGetParameter<int>("imageIndex");


            inputAngles = GetFloatListParameter("angles");
            angles = GetFloatListParameter("angles");
            headAngles = GetFloatListParameter("headAngles");
            modeInclinaison = TryGetParameter<bool>("inclinaisonMode");
            // Outside inclination mode, head angles become a single 0 entry, so the result tables
            // get exactly one row.
            if (!modeInclinaison) { headAngles = new List<float>(new float[1]); }
            headAngleTolerance = TryGetParameter<float>("headAngleTolerance");

            if (modeInclinaison)
            {
                // With 3 head angles and 12 angles, this gives 3 rows of 12 zeros.
                titledAngleResult = new float[headAngles.Count][];
                for (int i = 0; i < titledAngleResult.Length; i++)
                {
                    titledAngleResult[i] = new float[angles.Count];
                    for(int j=0; j<titledAngleResult[i].Length; j++)
                        titledAngleResult[i][j] = 0f;
                }
            }
            else
                angleResult = new List<float[]>();

            // Update hides the waiting panel on the next frame it runs.
            needToRemovePanel = true;
        });

        Debug.Log("Exercice is " + currentExercice.ToString());
    }


    /// <summary>
    /// Sends whichever result structure the mode allocated under the same "angleResult" key.
    /// </summary>
    public void SendResultsToGP()
    {
        if (modeInclinaison)
        {
            TrySetResult<object>("angleResult", titledAngleResult);
            Communication.UpdateResults("angleResult");
        }
        else
        {
            TrySetResult<object>("angleResult", angleResult);
            Communication.UpdateResults("angleResult");
        }
    }

    public void SendParamsToGP()
    {
        if (currentExercice == Exercices.VVSD)
        {
            TrySetParameter("rotationSpeed", rotationSpeed);
            PatientManager.Communication.UpdateParameters("rotationSpeed");
            TrySetParameter("type", (int)currentType);
            PatientManager.Communication.UpdateParameters("type");
            TrySetParameter("VVSDRodDistance", VVSDRodDistance);
            PatientManager.Communication.UpdateParameters("VVSDRodDistance");
        }
        // Modes are sent only when the exercise is not RFT, since this else belongs to the RFT
        // test and not the VVSD one.
        if (currentExercice == Exercices.RFT)
        {
            TrySetParameter("rftTypes", (int)currentRFTType);
            PatientManager.Communication.UpdateParameters("rftTypes");
            TrySetParameter("RFTAngle", RFTAngle);
            PatientManager.Communication.UpdateParameters("RFTAngle");
        }
        else
        {
            TrySetParameter("modes", (int)currentMode);
            PatientManager.Communication.UpdateParameters("modes");
        }
        TrySetParameter("asservissement", asservissement);
        PatientManager.Communication.UpdateParameters("asservissement");
        TrySetParameter("showArrows", showArrows);
        PatientManager.Communication.UpdateParameters("showArrows");
        // Lists are passed as object so the generic setter takes them without a list-specific
        // type.
        TrySetParameter<object>("angles", angles);
        PatientManager.Communication.UpdateParameters("angles");
        TrySetParameter<object>("headAngles", headAngles);
        PatientManager.Communication.UpdateParameters("headAngles");
        TrySetParameter("inclinaisonMode", modeInclinaison);
        PatientManager.Communication.UpdateParameters("inclinaisonMode");
        TrySetParameter("headAngleTolerance", headAngleTolerance);
        PatientManager.Communication.UpdateParameters("headAngleTolerance");
    }

    private void Update()
    {
        if (needToRemovePanel)
        {
            WaitingPanel.SetActive(false);
            needToRemovePanel = false;
        }
    }

    #endregion

    #region Functions

    /// <summary>
    /// "[1.5, -3]" becomes {"array":[1.5, -3]} and then a two-item list. A failed read yields "[]"
    /// and so an empty list.
    /// </summary>
    List<float> GetFloatListParameter(string name)
    {

        // A missing or unreadable parameter gives an empty list.
        string array = TryGetParameter<object>(name, "[]").ToString();
        return JsonUtility.FromJson<ArrayObject>("{\"array\":" + array + "}").array.ToList();
    }

    /// <summary>
    /// On failure this logs and returns the default: 0, false, or the first enum member once cast.
    /// </summary>
    private T TryGetParameter<T>(string name, T defaultValue = default)
    {
        try
        {
            return PatientManager.GPv3.GetParameter<T>(name);
        }
        catch(Exception e)
        {
            Debug.LogError("Can't get parameter " + name);
            Debug.LogException(e);
            return defaultValue;
        }
    }

    private void TrySetParameter<T>(string name, T value)
    {
        try
        {
            PatientManager.GPv3.SetParameter(name, value);
        }
        catch(Exception)
        {
            Debug.LogError("Can't set parameter " + name);
        }
    }

    /// <summary>
    /// Failures are only logged, so a result that fails to store is lost without stopping the
    /// session.
    /// </summary>
    private void TrySetResult<T>(string name, T value)
    {
        try
        {
            PatientManager.GPv3.SetResult(name, value);
        }
        catch (Exception)
        {
            Debug.LogError("Can't set parameter " + name);
        }
    }

    #endregion
}
