/*
 * Shows a condition's progress as a horizontally scaled bar plus valid, invalid and transition
 * markers, with every reference optional and null-checked. SetPercentage is called each frame with
 * the elapsed fraction and clears the valid and invalid markers, so SetValid or SetInvalid only
 * stays visible once the per-frame updates stop. The bar colour comes from the flag last set by
 * SetTransitionning, and Update spins the transition animation 180 degrees per second about z.
 */
using UnityEngine;
using UnityEngine.UI;
using Solvira;
using Solvira.Device.External;
public class ConditionContainerUI : MonoBehaviour
{
    [SerializeField]
    private Image progress;

    [SerializeField]
    private Color validColor = new Color(0.2904855f, 0.8018868f, 0.2458615f, 1);

    [SerializeField]
    private Color invalidColor = new Color(0.8018868f, 0.2458615f, 0.2458615f, 1);

    [SerializeField]
    private Color basicColor = new Color(0.1098039f, 0.6431373f, 0.8705883f, 1);

    [SerializeField]
    private Color transitionColor = new Color(0.3500356f, 0.4059868f, 0.4339623f, 1);

    [SerializeField]
    private GameObject validGameobject;

    [SerializeField]
    private GameObject invalidGameobject;

    [SerializeField]
    private GameObject transitionGameobject;

    [SerializeField]
    private RectTransform transitionAnimationGameobject;

    private bool isTransitioning = false;
    void Start()
    {
        SetPercentage(0);
        if(validGameobject != null)
            validGameobject.SetActive(false);
        if(invalidGameobject != null)
            invalidGameobject.SetActive(false);
        if (transitionGameobject != null)
            transitionGameobject.SetActive(false);
    }

    public void SetPercentage(float value)
    {
        if (progress == null)
            return;

        // Values outside 0..1 are clamped, so 1.2 fills the bar and -0.1 empties it.
        progress.rectTransform.localScale = new Vector3(Mathf.Clamp01(value), 1, 1);
        // Conditions call this before SetTransitionning in the same frame, so the colour reflects
        // the flag from the previous frame.
        progress.color = isTransitioning ? transitionColor : basicColor;

        if (validGameobject != null)
            validGameobject.SetActive(false);

        if (invalidGameobject != null)
            invalidGameobject.SetActive(false);
    }

    public void SetValid()
    {
        if (validGameobject != null)
            validGameobject.SetActive(true);

        if (progress != null)
            progress.color = validColor;
    }

    public void SetInvalid()
    {
        if (invalidGameobject != null)
            invalidGameobject.SetActive(true);

        if (transitionGameobject != null)
            transitionGameobject.SetActive(false);

        if (progress != null)
            progress.color = invalidColor;
    }

    public void SetTransitionning(bool transitionning)
    {
        isTransitioning = transitionning;

        if (transitionGameobject != null)
            transitionGameobject.SetActive(transitionning);
    }

    public void Update()
    {
        if (transitionAnimationGameobject == null)
            return;

        transitionAnimationGameobject.Rotate(Vector3.forward * Time.deltaTime * 180);
    }
}
