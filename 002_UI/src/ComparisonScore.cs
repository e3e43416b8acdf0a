/*
 * Plain data holder for six float scores, four named by direction and two by forward and backward
 * optical flow; the constructor copies each argument into the field of the same name.
 */
using UnityEngine;

public class ComparisonScore
{
    public float leftOpto;
    public float rightOpto;
    public float upOpto;
    public float downOpto;
    public float forwardOpticalFlow;
    public float backwardOpticalFlow;

    public ComparisonScore(float leftOpto, float rightOpto, float upOpto, float downOpto, float forwardOpticalFlow, float backwardOpticalFlow)
    {
        this.leftOpto = leftOpto;
        this.rightOpto = rightOpto;
        this.upOpto = upOpto;
        this.downOpto = downOpto;
        this.forwardOpticalFlow = forwardOpticalFlow;
        this.backwardOpticalFlow = backwardOpticalFlow;
    }
}
