/*
 * Drives the motion platform by hand for testing. On start it subscribes to the external device
 * manager's started event and logs the result. Each frame, once MotionVR reports started, it sends
 * a move command built from either keyboard axes or a sine wave.
 */
using UnityEngine;
using Solvira.Device.External;

public class DeviceManagerTest : MonoBehaviour
{
    public enum TestType
    {
        ManuallyControlled,
        Frequency
    }

    public TestType testType;
    public float frequency = 0.25f;
    
    
    // Start is called before the first frame update
    void Start()
    {
        // The first flag means every required device started, the second that at least one
        // used device started.
        ExternalDeviceManager.OnStarted.AddListener((allRequired, atLeastOne) =>
        {
            if(atLeastOne)
                Debug.Log("All devices started !" );
            else if(allRequired)
                Debug.Log("All required devices started !");
            else
                Debug.LogError("Not all required device started !");
        });
    }
    
    void Update()
    {
        // No move command is sent until the platform reports started.
        if(!MotionVR.IsStarted())
            return;
        
        switch (testType)
        {
            case TestType.ManuallyControlled:
                // Rotation is +1 while keypad plus is held, -1 for keypad minus, and 0 when both
                // or neither are held.
                float horizontal = Input.GetAxisRaw("Horizontal"),
                      vertical = Input.GetAxisRaw("Vertical"),
                    rotation = (Input.GetKey(KeyCode.KeypadPlus) ? 1 : 0) + (Input.GetKey(KeyCode.KeypadMinus) ? -1 : 0);
                MotionVR.Move(vertical, horizontal, rotation);
                break;
            case TestType.Frequency:
                // Sine of time at `frequency` Hz, ranging from -1 to 1 and sent in the same slot
                // as vertical input; at 0.25 one full cycle takes 4 seconds.
                MotionVR.Move(Mathf.Sin(Time.time * 2 * Mathf.PI * frequency), 0, 0);
                break;
            default:
                break;
        }
    }
}
