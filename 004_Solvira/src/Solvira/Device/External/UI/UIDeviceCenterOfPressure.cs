/*
 * Places centre-of-pressure cursors over a platform-shaped area using force plate data, once per
 * frame. The area takes the plate's width-to-height ratio, or 1.3 when the plate isn't started.
 * The main cursor is always positioned. The left and right foot cursors are shown and placed only
 * on a started dual-plate system. Whenever the weight reading isn't consistent, every cursor is
 * parked at the centre.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Solvira.Device.External.UI
{
    public class UIDeviceCenterOfPressure : MonoBehaviour
    {
        public AspectRatioFitter platformSpaceFitter;
        public RectTransform cursor;

        public RectTransform dualfoot_cursor_left;
        public RectTransform dualfoot_cursor_right;

        void Update()
        {
            if (StaticVR.IsStarted())
                platformSpaceFitter.aspectRatio = StaticVR.GetExtendedData().size.x / StaticVR.GetExtendedData().size.y;
            else
                platformSpaceFitter.aspectRatio = 1.3f;

            bool consistentWeight = StaticVR.HasConsistentWeight();

            {
                // A zero CoP maps to anchor (0.5, 0.5), the centre of the area.
                Vector2 cop = consistentWeight ? StaticVR.GetCoP() : Vector2.zero;
                cursor.anchorMax = cursor.anchorMin = GetAnchor(cop);
            }

            // IsStarted is checked first, so a stopped plate never shows foot cursors.
            bool isDual = StaticVR.IsStarted() && StaticVR.IsADualPlateSystem();

            dualfoot_cursor_left.gameObject.SetActive(isDual);
            dualfoot_cursor_right.gameObject.SetActive(isDual);

            if (isDual)
            {
                {
                    Vector2 cop = consistentWeight ? StaticVR.GetExtendedData().additionnalData.leftFoot.cop : Vector2.zero;
                    dualfoot_cursor_left.anchorMin = dualfoot_cursor_left.anchorMax = GetAnchor(cop);
                }

                {
                    Vector2 cop = consistentWeight ? StaticVR.GetExtendedData().additionnalData.rightFoot.cop : Vector2.zero;
                    dualfoot_cursor_right.anchorMin = dualfoot_cursor_right.anchorMax = GetAnchor(cop);
                }
            }
        }

        /// <summary>
        /// Maps each CoP axis from -1..1 to the 0..1 anchor range and clamps it, e.g. x = -0.5
        /// gives 0.25 and x = 1.4 gives 1.2, clamped to 1.
        /// </summary>
        Vector2 GetAnchor(Vector2 cop) => new Vector2(Mathf.Clamp01((cop.x + 1) / 2f), Mathf.Clamp01((cop.y + 1) / 2f));
    }
}
