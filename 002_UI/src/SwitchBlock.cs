/*
 * A Toggle drawn as a sliding switch. The target graphic fills the left half of its parent in
 * ColorOn when on, and the right half in ColorOff when off. Start snaps to the current state.
 * Update notices isOn changes by comparing against _lastIsOn and restarts the slide animation.
 * Every value change is also raised inverted through OnInvertedValueChanged.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SwitchBlock : Toggle
{
    [System.Serializable]
    public class UnityEventBool : UnityEngine.Events.UnityEvent<bool>
    {
    
    }

    public UnityEventBool OnInvertedValueChanged;
    public Color ColorOn = Color.green;
    public Color ColorOff = Color.red;

    public float speed = 0.2f;

    private RectTransform targetGraphicRectTransform;

    /// <summary>
    /// Last isOn value handled by Update, used to start the animation only when the state changes.
    /// </summary>
    private bool _lastIsOn;
    protected override void Start()
    {
        base.Start();
        
        if (targetGraphic)
        {
            targetGraphicRectTransform = targetGraphic.GetComponent<RectTransform>();
        }

        _lastIsOn = isOn;

        if (targetGraphicRectTransform)
        {
            targetGraphicRectTransform.anchorMin = isOn ? Vector2.zero : new Vector2(0.5f, 0);
            targetGraphicRectTransform.anchorMax = isOn ? new Vector2(0.5f, 1) : Vector2.one;
        }

        if (targetGraphic)
        {
            targetGraphic.color = isOn ? ColorOn : ColorOff;
        }
        
        // Re-raises each change negated, so turning the switch on invokes the event with false.
        onValueChanged.AddListener(delegate(bool value)
        {
            OnInvertedValueChanged.Invoke(!value);
        });
    }

    private void Update()
    {
        // Fetched here as well, in case the graphic was missing at Start.
        if (!targetGraphicRectTransform && targetGraphic)
        {
            targetGraphicRectTransform = targetGraphic.GetComponent<RectTransform>();
        }

        if (_lastIsOn != isOn)
        {
            // Stops any slide in progress so that two animations never write the anchors at once.
            StopAllCoroutines();
            StartCoroutine(MoveSwitch());
            _lastIsOn = isOn;
        }
    }

    IEnumerator MoveSwitch()
    {
        // Time counts down from speed. Delta runs from 1 to 0 when switching on and from 0 to 1
        // when switching off; with speed 0.2, both reach 0.5 after 0.1 s. The final Move snaps
        // exactly to the end state.
        float maxTime = speed;
        float time = maxTime;
        while (time > 0)
        {
            time -= Time.deltaTime;
            Move((isOn) ? time / maxTime : 1f - time / maxTime);
            yield return new WaitForEndOfFrame();
        }

        Move((isOn) ? 0 : 1);
    }

    /// <summary>
    /// A delta of 0 gives the left half and ColorOn. A delta of 1 gives the right half and
    /// ColorOff.
    /// </summary>
    void Move(float delta)
    {
        if (targetGraphicRectTransform)
        {
            targetGraphicRectTransform.anchorMin = Vector2.Lerp(Vector2.zero, new Vector2(0.5f, 0), delta);
            targetGraphicRectTransform.anchorMax = Vector2.Lerp(new Vector2(0.5f, 1), Vector2.one, delta);
        }

        if (targetGraphic)
        {
            targetGraphic.color = Color.Lerp(ColorOn, ColorOff, delta);
        }
    }
}
