/*
 * When the Communication initialization event fires, checks the advanced optical flow setting. If
 * it is set, deactivates the simple environment, activates the advanced one and points every
 * listed condition at it. Otherwise the scene is left as it was.
 */
using System.Collections.Generic;
using UnityEngine;

public class OpticalFlowSelector : MonoBehaviour
{
    [SerializeField]
    private OpticalFlowEnvironment simple;
    [SerializeField]
    private OpticalFlowEnvironment advanced;

    [SerializeField]
    private List<ConditionOpticalFlow> conditions;

    private void Awake() {
        Solvira.PatientManager.Communication.OnInitialization.AddListener(() => {
            if(Variables.Instance.AdvancedOpticalFlow) {
                simple.gameObject.SetActive(false);
                advanced.gameObject.SetActive(true);
                foreach(ConditionOpticalFlow condition in conditions) {
                    condition.environment = advanced;
                }
            }
        });
    }
}
