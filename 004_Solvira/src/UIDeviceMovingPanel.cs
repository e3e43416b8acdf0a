/*
 * Slides a side panel horizontally between an offset of its own width (closed) and anchored
 * position zero (open). Toggle runs a 0.3 s coroutine that moves _animationDelta from 0 to 1 or
 * back. That value drives both the panel position and the icon rotation. Whenever the number of
 * active tabs changes, the tab backgrounds are restyled as single, top or bottom. The close button
 * is shown only while the panel is open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UIDeviceMovingPanel : MonoBehaviour
{
    private RectTransform _rectTransform;
    public RectTransform tabsContainer;
    
    public GameObject closeButton;

    public Sprite bg_single, bg_top, bg_bottom;
    private int _childCount = 0;
    
    private bool isOpened = false;

    public RectTransform singleButtonIcon;
    
    private float _animationDelta;
    
    private Coroutine _coroutine;
    
    // Start is called before the first frame update
    void Start()
    {
        _rectTransform = GetComponent<RectTransform>();
        Refresh();

        // _animationDelta starts at 0, so the panel begins offset by its width with the icon at
        // 180°.
        _rectTransform.anchoredPosition = GetPosition(_animationDelta);
        singleButtonIcon.localEulerAngles = new Vector3(0, 0, 180 - 180 * _animationDelta);
    }

    // Update is called once per frame
    void Update()
    {
        if (tabsContainer.gameObject.activeSelf)
        {
            closeButton.SetActive(this.isOpened);
        
            // Only a change in the count of active tabs triggers a restyle, not a reordering of
            // the same count.
            if (_childCount != GetChild().Length)
                Refresh();
        }
    }

    private Vector2 GetPosition(float delta)
    {
        return Vector2.Lerp(new Vector2(_rectTransform.sizeDelta.x, 0), Vector2.zero, delta);
    }

    public void Toggle()
    {
        // Calls made while an animation runs are ignored.
        if(_coroutine is null)
            _coroutine = StartCoroutine(_Move());
    }

    private IEnumerator _Move()
    {
        float time = 0, duration = 0.3f;

        // Direction comes from the current position. With a width of 200, x below 100 counts as
        // open (origin 1) and moves toward closed.
        float origin = _rectTransform.anchoredPosition.x < _rectTransform.sizeDelta.x / 2 ? 1 : 0;
        float destination = 1 - origin;

        while (time < duration)
        {
            time += Time.deltaTime;
            // time can overshoot duration by one frame, but Lerp clamps the ratio at 1.
            _animationDelta = Mathf.Lerp(origin, destination, time / duration);
            _rectTransform.anchoredPosition = GetPosition(_animationDelta);
            singleButtonIcon.localEulerAngles = new Vector3(0, 0, 180 - 180 * _animationDelta);
            yield return new WaitForEndOfFrame();
        }

        // Snaps to the exact end value after the time-based loop.
        _animationDelta = destination;

        _rectTransform.anchoredPosition = GetPosition(_animationDelta);
        singleButtonIcon.localEulerAngles = new Vector3(0, 0, 180 - 180 * _animationDelta);
        // isOpened changes only at the end, so the close button switches after the slide finishes.
        this.isOpened = destination > 0;
        this._coroutine = null;
    }

    void Refresh()
    {
        Transform[] children = GetChild();

        List<Image> bgs = new List<Image>();
        foreach (Transform transform in children)
        {
            // Tabs without any Image are skipped, so indices count only tabs that have one.
            Image image = transform.GetComponentInChildren<Image>();
            if(image != null)
                bgs.Add(image);
        }

        for (int i = 0; i < bgs.Count; i++)
        {
            // One tab gets bg_single. With three tabs the sprites are top, null, bottom, so middle
            // tabs have no sprite.
            bgs[i].sprite = bgs.Count <= 1 ? bg_single : i == 0 ? bg_top : i == bgs.Count - 1 ? bg_bottom : null;
        }

        // Stores the active child count, not the image count, to match the check in Update.
        _childCount = children.Length;
    }

    private Transform[] GetChild()
    {
        List<Transform> children = new List<Transform>();
        
        foreach (Transform child in tabsContainer)
        {
            if (child.gameObject.activeSelf)
                children.Add(child);
        }

        return children.ToArray();
    }

    
}
