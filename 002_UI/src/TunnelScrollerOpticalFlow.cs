/*
 * Each frame, copies the optical flow environment's current speed into the tunnel scroller with
 * its sign inverted. It skips the frame if either reference is unset.
 */
using Kvant;
using UnityEngine;

public class TunnelScrollerOpticalFlow : MonoBehaviour
{
    [SerializeField] 
    private OpticalFlowEnvironment environment;
    [SerializeField] 
    private Kvant.TunnelScroller tunnelScroller;

    void Update() {
        if(environment == null || tunnelScroller == null) {
            return;
        }

        // Invert sign of speed
        tunnelScroller.speed = - environment.GetCurrentSpeed();
    }
}
