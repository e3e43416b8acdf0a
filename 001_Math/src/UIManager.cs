/*
 * Drives the settings panel. Each listed button adds its limb to the preview area, the calibrate
 * button is hidden for good once the game starts, and the distribution slider and its description
 * appear only while the lateral trajectory angle exceeds 0.1. Both changes hide content or resize
 * it, so the scroll position is saved every FixedUpdate and restored right after a change and
 * again on the next FixedUpdate.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Solvira;
using Solvira.Utility.UI;


public class UIManager : MonoBehaviour
{
    [SerializeField] private PreviewAreaManager previewAreaManager;

    [System.Serializable]
    public class ButtonBlockLimb
    {
        [SerializeField]
        public ButtonBlock buttonBlock;
        [SerializeField]
        public Limb limb;
    }

    [SerializeField]
    public List<ButtonBlockLimb> buttonBlockLimbList;

    [SerializeField]
    public ScrollRect scrollRect;

    [Header("Calibrate Button")]
    [SerializeField]
    public GameObject calibrateButton;

    [Header("Distribution")]
    [SerializeField]
    public RectTransform advancedParamsContainer;
    [SerializeField]
    public GameObject distribSlider;
    [SerializeField]
    public GameObject distringDesc;
    [SerializeField]
    public float heightWithDistrib;
    [SerializeField]
    public float heightWithoutDistrib;
    private bool distribWasVisible;

    private float lastVerticalScroll;
    private bool askResetScrollToLast;

    private void Start()
    {
        foreach (var bbl in buttonBlockLimbList)
        {
            // Each iteration's bbl is a separate variable in C#, so every listener adds its own
            // limb.
            bbl.buttonBlock.OnClick.AddListener(() =>
            {
                previewAreaManager.addArea(bbl.limb);
            });
        }

        // Forced because distribWasVisible already starts false, and an unforced call would
        // neither hide the controls nor set the height.
        ChangeDistribVisibility(false, true);
    }

    private void FixedUpdate()
    {
        // While a restore is pending the saved position is not overwritten, so the next step
        // restores the value from before the change.
        if (askResetScrollToLast)
        {
            ResetScrollToLast(false);
        }
        else
        {
            lastVerticalScroll = scrollRect.verticalNormalizedPosition;
        }
    }

    private void Update()
    {
        var state = PersistentSingleton<GameState>.Instance;

        if (state.IsStarted())
        {
            // HideCalibrate only acts the first time, so calling it every frame repeats nothing.
            HideCalibrate();
        }

        ChangeDistribVisibility(PersistentSingleton<Variables>.Instance.TrajectoryLateralAngle > .1f);
    }

    /// <summary>
    /// Acts only when visibility changes or force is set, so the per-frame call from Update does
    /// nothing on most frames.
    /// </summary>
    private void ChangeDistribVisibility(bool visibility, bool force = false)
    {
        if (visibility != distribWasVisible || force)
        {
            distribWasVisible = visibility;
            distribSlider.SetActive(visibility);
            distringDesc.SetActive(visibility);
            advancedParamsContainer.sizeDelta = new Vector2(advancedParamsContainer.sizeDelta.x, visibility ? heightWithDistrib : heightWithoutDistrib);

            ResetScrollToLast();
        }
    }

    private bool calibrateWasVisible = true;
    public void HideCalibrate()
    {
        if (calibrateWasVisible)
        {
            calibrateWasVisible = false;
            calibrateButton.SetActive(false);
            scrollRect.verticalNormalizedPosition = lastVerticalScroll;
            ResetScrollToLast();
        }
    }

    /// <summary>
    /// With the default true, the saved position is applied now and once more on the next
    /// FixedUpdate, which calls back with false to clear the request.
    /// </summary>
    private void ResetScrollToLast(bool askNextFrame = true)
    {
        if (askNextFrame)
        {
            askResetScrollToLast = true;
        }
        else
        {
            askResetScrollToLast = false;
        }

        scrollRect.verticalNormalizedPosition = lastVerticalScroll;
    }
}
