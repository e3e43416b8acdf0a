/*
 * Samples the platform's total, right and left weight readings each frame while the session timer
 * is still zero, and shows them as kilogram and percentage labels. Each reading is clamped to zero
 * or above, appended to per-frame history lists and added to running sums. The highest value seen
 * for each reading is kept through CalculateMax. The session is read through ScriptManager's
 * static sessionController, so ScriptManager.Start must already have run and found a
 * SessionController before sampling works.
 */
using System.Collections.Generic;
using Solvira.Device.Platform.Internal;
using TMPro;
using UnityEngine;

namespace Solvira.Device.Platform.Internal.UI
{
    public class WeightController : MonoBehaviour
    {
        // <summary>
        /// Weight
        [HideInInspector] public float weight;
        /// <summary>
        /// Weight right
        [HideInInspector] public float rightWeight;
        /// <summary>
        /// Weight left
        [HideInInspector] public float leftWeight;
        /// <summary>
        /// Share of the total reading on each side, in percent; each is set to 50 when the total is
        /// zero.
        /// </summary>
        [HideInInspector] public float leftPercentage;
        [HideInInspector] public float rightPercentage;
        /// <summary>
        /// Max weight Right
        [HideInInspector] public float maxRightWeight;
        /// <summary>
        /// Max weight Left
        [HideInInspector] public float maxLeftWeight;
        /// <summary>
        /// Max weight
        [HideInInspector] public float maxWeight;
        /// <summary>
        /// Running sums of each sampled frame's side percentage, one term per frame, so the number
        /// of terms matches the length of allRightWeights.
        /// </summary>
        [HideInInspector] public float leftWeightAdd;
        [HideInInspector] public float rightWeightAdd;
        [HideInInspector] public float totalRightW;
        [HideInInspector] public float totalLeftW;
        [HideInInspector] public float totalMixedW;
        /// <summary>
        /// Each list gets one entry per sampled frame, holding the clamped readings in kilograms.
        /// </summary>
        [HideInInspector] public List<float> allLeftWeightsKg = new List<float>();
        [HideInInspector] public List<float> allRightWeightsKg = new List<float>();
        [HideInInspector] public List<float> allTotalWeightsKg = new List<float>();
        /// <summary>
        /// Holds the right-side percentage of each sampled frame, not a reading in kilograms.
        /// </summary>
        [HideInInspector] public List<float> allRightWeights = new List<float>();
        public TMP_Text weightText;
        public TMP_Text leftText;
        public TMP_Text rightText;
        public TMP_Text leftPercentageText;
        public TMP_Text rightPercentageText;
        public TMP_Text maxLeftPercentage;
        public TMP_Text maxRightPercentage;


        // Update is called once per frame
        private void Update()
        {
            // Sampling happens only while the session timer equals exactly zero; on any other
            // value, every field and label keeps its last value.
            bool initTime = (ScriptManager.sessionController.timer == 0);

            if (initTime)
            {
                weight = StaticVR_Manager.GetWeight();
                rightWeight = (float)StaticVR_Manager.GetRightWeight();
                leftWeight = (float)StaticVR_Manager.GetLeftWeight();

                // Negative readings are clamped to zero before they are stored, summed or shown.
                if (weight<0)
                {
                    weight = 0;
                }
                if (rightWeight<0)
                {
                    rightWeight = 0;
                }
                if (leftWeight<0)
                {
                    leftWeight = 0;
                }

                allLeftWeightsKg.Add(leftWeight);
                allRightWeightsKg.Add(rightWeight);
                allTotalWeightsKg.Add(weight);

                // For example, right 45 and left 30 with a total of 75 give 60% and 40%; a zero
                // total skips the division and gives an even 50/50 split.
                if (weight > 0)
                {
                    leftPercentage =  (leftWeight * 100) / weight;
                    rightPercentage =  (rightWeight * 100) / weight;
                }
                else
                {
                    leftPercentage = 50;
                    rightPercentage = 50;
                }
                allRightWeights.Add(rightPercentage);

                leftWeightAdd += leftPercentage;
                rightWeightAdd += rightPercentage;
                totalRightW += rightWeight;
                totalLeftW += leftWeight;
                totalMixedW += weight;

                weightText.text = weight.ToString("F1") + " Kg";
                leftText.text =  leftWeight.ToString("F1") + " Kg";
                rightText.text = rightWeight.ToString("F1") + " Kg";
                leftPercentageText.text = leftPercentage.ToString("F1") + "%";
                rightPercentageText.text = rightPercentage.ToString("F1") + "%";

                // The max labels receive the current percentage text, not a value derived from the
                // stored maxima.
                maxLeftPercentage.text = leftPercentageText.text;
                maxRightPercentage.text = rightPercentageText.text;

                maxWeight = CalculateMax(maxWeight, this.weight);
                maxLeftWeight =  CalculateMax(maxLeftWeight,leftWeight);
                maxRightWeight =  CalculateMax(maxRightWeight, rightWeight);

                // A zero total overwrites the percentage labels just written with 50%, including
                // both max labels.
                if (weight == 0)
                {
                    leftPercentageText.text = "50%";
                    rightPercentageText.text = "50%";

                    maxLeftPercentage.text = "50%";
                    maxRightPercentage.text = "50%";
                }
            }
        }

        /// <summary>
        /// Returns the larger of the two values, and on a tie the existing max is kept; because
        /// readings are clamped first and the fields start at 0, the stored maxima never go
        /// negative.
        /// </summary>
        public float CalculateMax(float max, float weight)
        {
            if (weight > max)
            {
                max = weight;
            }
            return max;
        }
       }
}
