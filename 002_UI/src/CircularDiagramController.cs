/*
 * Eases a slider and a fill image toward the right-hand share of the total weight with SmoothDamp,
 * and keeps the lowest and highest eased share; StdVariationController reads, resets and finally
 * freezes these.
 */
using UnityEngine;
using UnityEngine.UI;

public class CircularDiagramController : MonoBehaviour
{
    public Slider varianceDiagram;
    public float smoothTime = 0.20f;
    public Image rightSideDiagram;
    /// <summary>
    /// min starts at 1 and max at 0, so the first eased share replaces both.
    /// </summary>
    public float min = 1;
    public float max = 0;
    public Slider maxSlider;
    public Slider minSlider;

    float velocity = 0.0f;

    private void Start()
    {
        rightSideDiagram.fillAmount = 0.5f;
        varianceDiagram.value = 0.5f;
    }
    // Update is called once per frame
    void Update()
    {
        if (ScriptManager.weightController.weight != 0)
        {
            float value = Mathf.SmoothDamp(varianceDiagram.value, ScriptManager.weightController.rightWeight / ScriptManager.weightController.weight, ref velocity, smoothTime);
            varianceDiagram.value = value;
            rightSideDiagram.fillAmount = value;

            if (varianceDiagram.value > max)
            {
                max = varianceDiagram.value;
            }
            if (varianceDiagram.value < min)
            {
                min = varianceDiagram.value;
            }

            

            // Distance of each extreme from an even split, doubled into 0..1: a max of 0.8 gives
            // 0.6, a min of 0.3 gives 0.4.
            maxSlider.value = ((max - (1f/2f)) * 2);
            minSlider.value = (((1f/2f) - min) * 2);
        } else
        {
            varianceDiagram.value = 0.5f;
            rightSideDiagram.fillAmount = 0.5f;
        }
    }
}
