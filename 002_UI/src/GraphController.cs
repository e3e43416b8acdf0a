/*
 * Records left, right and total weight against seconds elapsed while the session timer runs. It
 * draws them as three UILineRenderer curves whose x is divided by the saved session duration and y
 * by the largest weight seen, each passed through a trailing moving average. The raw total points
 * also drive a repetition counter: a rep is counted when the smoothed total climbs more than 4
 * above the initial average and then drops back under it. The vertical grid is built on the first
 * running frame, and the weight grid is rebuilt whenever the scale grows. StdVariationController
 * reads timeStamp and numberOfReps.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class GraphController : MonoBehaviour
{
    /// <summary>
    /// Raw points as (seconds since the first recorded frame, weight); normalised copies are
    /// rebuilt from them every frame for drawing.
    /// </summary>
    [HideInInspector]
    public List<Vector2> pntsLeft = new List<Vector2>();
    [HideInInspector]
    public List<Vector2>  pntsRight = new List<Vector2>();
    [HideInInspector]
    public List<Vector2> pntsTotal = new List<Vector2>();
    public List<float> timeStamp = new List<float>();

    /// <summary>
    /// Last total weight stored as a point; a new total point is added only when the weight differs
    /// from it.
    /// </summary>
    private float tempWeight = float.NaN;
    /// <summary>
    /// Vertical scale: the largest of the initial average and every left, right and total weight
    /// seen, so normalised y values stay within 0..1.
    /// </summary>
    private float maxW;
    private int frameCounter;
    private int framesBelow;
    int framesAbove;
    UILineRenderer uileft;
    UILineRenderer uiright;
    UILineRenderer uiTotal;
    float velocity = 0.0f;
    float smoothTime = 0.20f;
    float currentValue;
    float uiLineRendHeight;
    Vector3 curPos1;
    private Vector2[] uiComp;
    /// <summary>
    /// Starts true so the first running frame builds the vertical grid.
    /// </summary>
    private bool isCalculated = true;
    [HideInInspector]
    public int numberOfReps;
    [HideInInspector]
    public DateTime initRegTime;
    [HideInInspector]
    public DateTime regTime;

    public TMP_Text paceTxt;
    public TMP_Text initAVG;
    public GameObject leftCurve;
    public GameObject rightCurve;
    public GameObject totalCurve;
    public GameObject horizontalLineContainer;
    public GameObject verticalLineContainer;
    public GameObject horizontalLinePrefab;
    public GameObject verticalLinePrefab;
    public RectTransform gridContainer;
    public TMP_InputField duration;
    public Image counterReference;
    public Image yAxis;
    public bool horizontalDirty = false;

    private void Start()
    {
        uileft = leftCurve.GetComponent<UILineRenderer>();
        uiright = rightCurve.GetComponent<UILineRenderer>();
        uiTotal = totalCurve.GetComponent<UILineRenderer>();

        // A single point at the origin gives each renderer a valid array before data arrives.
        uileft.Points = new Vector2[]
        {
            new Vector2(0f, 0f),
        };

        uiright.Points = new Vector2[]
        {
            new Vector2(0, 0f),
        };
        uiTotal.Points = new Vector2[]
        {
            new Vector2(0f, 0f),
        };

        var uiLineRend = GameObject.Find("UI LineRenderer Total");
        uiLineRendHeight = uiLineRend.GetComponent<RectTransform>().rect.height;

    }
    /// <summary>
    /// Trailing moving average over both coordinates: output i is the mean of up to window inputs
    /// ending at i, so early points average fewer values. With window 3, y values 3, 6, 9, 12
    /// become 3, 4.5, 6, 9. An empty input gives an empty array.
    /// </summary>
    public Vector2[] WindowSmooth(Vector2[] curve, int window)
    {
        int len = curve.Length;
        Vector2[] smooth = new Vector2[len];
        for (int i = 0; i < len; i++)
        {
            Vector2 sum = new Vector2();
            int n = 0;
            for (int j = Math.Max(0, i - window + 1); j <= i; j++)
            {
                sum += curve[j];
                n++;
            }
            smooth[i] = sum / n;
        }
        return smooth;
    }

    public void ClearHorizontal()
    {
        foreach (Transform c in horizontalLineContainer.transform)
        {
            Destroy(c.gameObject);
        }

    }
    /// <summary>
    /// Skipped while maxW is 0. Old lines are removed, then four are placed at equal steps above
    /// the bottom edge, with positions measured from the centre: a 200-high grid gives -50, 0, 50,
    /// 100, and maxW 80 labels them 20, 40, 60, 80.
    /// </summary>
    public void GenerateHorizontalLines()
    {
        if (maxW > 0)
        {
            int numberOfLine = 4;
            float contentWeight = maxW / numberOfLine;
            float half = gridContainer.rect.height / 2;
            float pas = gridContainer.rect.height / (numberOfLine);
            float deplacementV = 0;
            ClearHorizontal();

            for (int i = 0; i < numberOfLine; i++)
            {
                deplacementV += pas;
                GameObject instHorizontalline = Instantiate(horizontalLinePrefab, horizontalLineContainer.transform, false);
                instHorizontalline.transform.localPosition = new Vector3(0, deplacementV - half, 0);
                instHorizontalline.GetComponentInChildren<TextMeshProUGUI>().text = ((contentWeight * (i + 1)).ToString("F0"));
            }
        }
    }

    /// <summary>
    /// Ten lines across the width, labelled with tenths of the saved duration: durationSave 20
    /// gives 2.0 to 20.0. Existing vertical lines are not cleared first.
    /// </summary>
    public void GenerateVerticalLines()
    {
        int numberOfLine = 10;
        float contentTime = ScriptManager.sessionController.durationSave / (numberOfLine);
        float half = gridContainer.rect.width / 2;
        float pas = gridContainer.rect.width / (numberOfLine);
        float deplacementV = 0;

        for (int i = 0; i < numberOfLine; i++)
        {
            deplacementV += pas;
            GameObject instVerticalLine = Instantiate(verticalLinePrefab, verticalLineContainer.transform, false);
            instVerticalLine.transform.localPosition = new Vector3(deplacementV - half, 0, 0);
            instVerticalLine.GetComponentInChildren<TextMeshProUGUI>().text = ((contentTime * (i + 1)).ToString("F1"));
        }

        initAVG.text = ScriptManager.sessionController.initialWeightAvg.ToString("F1") +" Kg";
        

        isCalculated = false;
    }




    // Update is called once per frame
    void Update()
    {
        if (ScriptManager.sessionController.sessionTimerOn == true)
        {
            if (isCalculated == true)
            {
                GenerateVerticalLines();
                isCalculated = false;
            } 

            curPos1 = counterReference.transform.localPosition;
            counterReference.gameObject.SetActive(true);

            if (maxW < ScriptManager.sessionController.initialWeightAvg)
            {
                maxW = ScriptManager.sessionController.initialWeightAvg;
            }
            frameCounter += 1;
            // The first running frame only fixes the start time; points are recorded from the
            // second frame on.
            if (frameCounter == 1)
            {
                initRegTime = DateTime.Now;
            }
            else
            {
                if (duration.text != null)
                {

                    // Kept so the end of the frame can tell whether the scale grew.
                    float maxWCopy = maxW;

                    regTime = DateTime.Now;
                    timeStamp.Add((float)(regTime - initRegTime).TotalSeconds);

                    float leftWeight = ScriptManager.weightController.leftWeight;
                    pntsLeft.Add(new Vector2((float)(regTime - initRegTime).TotalSeconds, leftWeight));
                    maxW = Math.Max(maxW, leftWeight);
                    // The whole list is re-normalised with the current maxW, so earlier points
                    // shrink when the scale grows; x reaches 1 at the saved duration.
                    uileft.Points = WindowSmooth(pntsLeft.Select(pt => new Vector2(pt.x/ ScriptManager.sessionController.durationSave, pt.y / maxW)).ToArray(), 6);

                    float rightWeight = ScriptManager.weightController.rightWeight;
                    pntsRight.Add(new Vector2((float)(regTime - initRegTime).TotalSeconds, rightWeight));
                    maxW = Math.Max(maxW, rightWeight);
                    uiright.Points = WindowSmooth(pntsRight.Select(pt => new Vector2(pt.x / ScriptManager.sessionController.durationSave, pt.y / maxW)).ToArray(), 6);


                    float fix = Mathf.SmoothDamp(currentValue, ScriptManager.weightController.weight, ref velocity, smoothTime);
                    currentValue = ScriptManager.weightController.weight;
                    if (ScriptManager.weightController.weight != tempWeight)
                    {
                        float totalWeight = ScriptManager.weightController.weight;
                        Vector2 newpoint = new Vector2((float)(regTime - initRegTime).TotalSeconds, totalWeight);
                        tempWeight = ScriptManager.weightController.weight;
                        pntsTotal.Add(newpoint);

                        maxW = Math.Max(maxW, totalWeight);
                        uiTotal.Points = WindowSmooth(pntsTotal.Select(pt => new Vector2(pt.x/ ScriptManager.sessionController.durationSave, pt.y / maxW)).ToArray(), 6);

                        // uiComp is only set here; tempWeight starts as NaN, so the first running
                        // frame records a total point even at zero weight.
                        uiComp = pntsTotal.ToArray();

                        // Reference line at the initial average as a fraction of the scale: an
                        // average of 60 with maxW 80 puts it at 0.75 of the height.
                        curPos1.y = (ScriptManager.sessionController.initialWeightAvg) / maxW;
                        counterReference.GetComponent<RectTransform>().anchorMin = new Vector2(0f, curPos1.y);
                        counterReference.GetComponent<RectTransform>().anchorMax = new Vector2(1f, curPos1.y);                    
                    }

                    // uiComp holds raw weights, so the last value of a 15-point moving average is
                    // compared in weight units. With an initial average of 60, a smoothed total
                    // above 64 counts frames above, and a later drop below 64 counts frames below.
                    if (WindowSmooth(uiComp, 15)[uiComp.Length - 1].y > ScriptManager.sessionController.initialWeightAvg + 4f)
                    {
                        framesAbove++;
                    }
                    if (WindowSmooth(uiComp, 15)[uiComp.Length - 1].y < ScriptManager.sessionController.initialWeightAvg + 4f && framesAbove != 0)
                    {
                        framesBelow++;
                    }

                    // One rise and fall counts one rep and resets both counters for the next.
                    if (framesAbove != 0 && framesBelow != 0)
                    {
                        framesAbove = 0;
                        framesBelow = 0;
                        numberOfReps += 1;
                        paceTxt.text = (numberOfReps).ToString();
                    }
  
                    // Labels depend on maxW, so the weight grid is rebuilt only when maxW changed
                    // this frame.
                    if (maxWCopy != maxW)
                    {

                        GenerateHorizontalLines();
                    }
                }
            }
        }
    }
}
