/*
 * Coordinates starting and ending a recording session from the UI. Start caches the scene's
 * controllers in static properties so that other scripts, such as WeightController, can reach
 * them. StartRecord either runs the weight-gated first start or clears results and calls
 * ExerciceLoading for a restart. A weight-gated start locks parameters and then either records at
 * once or sets a waiting flag that Update polls each frame until IsWeight holds. EndRecord reopens
 * the start button and unlocks parameters.
 */
using UnityEngine;
using UnityEngine.UI;
using Solvira.Device.Platform.Internal.UI;

public class ScriptManager : MonoBehaviour
{
    public static WeightController weightController { get; private set; }
    private static bool commonWeightControl = false;
    public static SessionController sessionController { get; private set; }
    public static StdVariationController stdVariationController { get; private set; }
    public static CircularDiagramController circularDiagramController { get; private set; }
    public static GraphController graphController { get; private set; }
    /// <summary>
    /// Static, so it keeps its value across instances of this component; StartWithWeightControl
    /// clears it, which sends later StartRecord calls down the restart path.
    /// </summary>
    private static bool firstStart = true;
    public static bool forceShowWaitWeight = false;

    [SerializeField]
    public Button startButton;
    public GameObject noWeightMessage;
    private bool waitingForWeight;
    private bool startSupposedInteractable = true;


    void Start()
    {
        weightController = FindObjectOfType<WeightController>();
        sessionController = FindObjectOfType<SessionController>();
        stdVariationController = FindObjectOfType<StdVariationController>();
        circularDiagramController = FindObjectOfType<CircularDiagramController>();
        graphController = FindObjectOfType<GraphController>();
        // A false flag here means a weighted start already ran before this instance started, so
        // this instance begins another one at once; StartWithWeightControl clears the flag again
        // right after it is raised.
        if (!firstStart)
        {
            firstStart = true;
            StartWithWeightControl();
        }   
    }

    // Update is called once per frame
    void Update()
    {
        


        // Setting forceShowWaitWeight from elsewhere forces the message on; the message is hidden
        // only when nothing is waiting and nothing forces it.
        if (forceShowWaitWeight && !noWeightMessage.activeSelf)
        {
            noWeightMessage.SetActive(true);
        }
        else if (!waitingForWeight && !forceShowWaitWeight && noWeightMessage.activeSelf)
        {
            noWeightMessage.SetActive(false);
        }

        // Polled each frame while a weighted start is pending; recording begins on the first frame
        // that IsWeight passes.
        if(waitingForWeight && IsWeight())
        {
            waitingForWeight = false;
            Debug.Log("Start");
            sessionController.StartRecord();
            if (noWeightMessage != null) noWeightMessage.SetActive(false);
        }

        // The start button stays disabled from StartWithWeightControl until EndRecord; outside
        // that span it follows the platform's consistent-weight and ready checks each frame.
        if (startSupposedInteractable)
        {
            startButton.interactable = Solvira.Device.Platform.StaticVR.HasConsistentWeight() && Solvira.Device.Platform.StaticVR.IsReady();
        }
        else
        {
            startButton.interactable = false;
        }
    }

    public void EndRecord()
    {
        Debug.Log("End");
        stdVariationController.AskSendAllResults();
        stdVariationController.UnlockParameters();
        startSupposedInteractable = true;
    }

    public static bool IsWeight()
    {
        // Without common control, each side must read above 2 on its own, so readings of 3 and 1.5
        // fail even though they total 4.5; with common control, the combined reading must exceed
        // 4.
        if (!commonWeightControl)
        {
            return Solvira.Device.Platform.Internal.StaticVR_Manager.GetRightWeight() > 2 &&
            Solvira.Device.Platform.Internal.StaticVR_Manager.GetLeftWeight() > 2;   
        }
        else
        {
            return Solvira.Device.Platform.StaticVR.GetWeight() > 4f;
        }
        
    }

    public void StartWithWeightControl()
    {
        firstStart = false;
        startSupposedInteractable = false;
        stdVariationController.LockParameters();
        if (IsWeight())
        {
            Debug.Log("Start");
            if (noWeightMessage != null) noWeightMessage.SetActive(false);
            waitingForWeight = false;
            sessionController.StartRecord();
        }
        else
        {
            Debug.Log("Wait for weight");
            if (noWeightMessage != null) noWeightMessage.SetActive(true);
            waitingForWeight = true;
        }
    }

    public void StartRecord()
    {
        if (firstStart) { StartWithWeightControl(); return; }
        Debug.Log("Restart");
        stdVariationController.EmptyResult();
        ExerciceLoading.Instance.Load(true);
         
    }

    public void Exit()
    {
        Application.Quit();
    }
}
