/*
 * Holds the scene's UI references behind a single static instance; Awake keeps the first instance
 * and destroys any later one. The angle helpers turn an angle into rich text coloured by how far
 * it is from zero or from a base value. The two public handlers write the control switch to
 * OldVariables and hand quitting to SubjectiveVerticalRotation.
 */
using UnityEngine;
using UnityEngine.UI;
using Solvira.Utility.UI;
using System.Collections.Generic;

public class OldUIManager : MonoBehaviour
{
    //Components
    public SubjectiveVerticalRotation subjectiveVerticalRotation;
    public Text Text_Measure;
    public Text Text_Inclinaison;

    public Text Text_HeadAngle;
    public Text Text_RodAngle;
    public Text Text_Mode;
    public Image Image_Vertical;
    public Image Image_Horizontal;

    public SliderBlock Slider_backgroundSize;
    public SliderBlock Slider_scrollSpeed;
    public SliderBlock Slider_tolerence;

    public GameObject panel_inclinaison;
    public GameObject panel_TiltError;
    public GameObject panel_TiltError_head;
    public GameObject text_TiltError_Left, text_TiltError_Right;

    public GameObject Image_TiltError_Left, Image_TiltError_Right;

    public SwitchBlock Switch_Asservissement;
    public GameObject finalResultPanel;

    /// <summary>
    /// Set by the first Awake. It stays null until some instance has woken.
    /// </summary>
    private static OldUIManager _instance;



    public static OldUIManager Instance
    {
        get { return _instance; }
    }


    void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
        }
        else
        {
            Destroy(transform.gameObject);
        }
    }

    void Start()
    {

    }

    System.Collections.IEnumerator LoadUIComponents()
    { 
        yield return new WaitForEndOfFrame();
    }

    void Update()
    {

    }

    /// <summary>
    /// For non-negative input this maps to [-180, 180): 270 gives -90 and 190 gives -170. A
    /// negative input keeps its sign through % in C#.
    /// </summary>
    float ParseAngle(float angle)
    {
        angle = angle % 360;
        return (angle < 180) ? angle : angle - 360;
    }

    string AngleToString(float angle, string format = "F1")
    {
        return ParseAngle(angle).ToString(format);
    }

    /// <summary>
    /// Red when the wrapped angle is more than acceptableDelta from zero, green otherwise. 358
    /// wraps to -2, and |-2| is not above 2, so it shows green.
    /// </summary>
    string ColoredAngleToString(float angle, float acceptableDelta = 2.0f, string format = "F1")
    {
        return Mathf.Abs(ParseAngle(angle)) > acceptableDelta ?
        ("<color=#ff0000>" + AngleToString(angle, format) + "</color>") :
        ("<color=#00ff00>" + AngleToString(angle, format) + "</color>");
    }

    /// <summary>
    /// Same colouring, but measured from baseValue: with base 10 and the default delta, 13 is red.
    /// </summary>
    string ColoredAngleToString(float angle, float baseValue, float acceptableDelta = 2.0f, string format = "F1")
    {
        return Mathf.Abs(ParseAngle(angle) - baseValue) > acceptableDelta ?
        ("<color=#ff0000>" + AngleToString(angle, format) + "</color>") :
        ("<color=#00ff00>" + AngleToString(angle, format) + "</color>");
    }

    /// <summary>
    /// Writes to the shared OldVariables instance, which SendParamsToGP later sends under
    /// "asservissement".
    /// </summary>
    public void ChangeAsservissement(bool value)
    {
        OldVariables.Instance.asservissement = value;
    }

    public void QuitButtonPressed()
    {
        Debug.Log("Quit button pressed");
        subjectiveVerticalRotation.CloseApplication();

    }
}
