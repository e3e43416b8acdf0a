/*
 * Moves every child chunk toward negative z at the inherited scroller speed and wraps chunks to
 * keep a looping tunnel.
 */
using Kvant;
using UnityEngine;

public class TunnelMover : TunnelScroller
{
    [SerializeField]
    private float chunkSize = 30.0f;

    [SerializeField]
    private float behindZValue;

    void Update()
    {
        foreach(Transform chunk in transform) {
            chunk.transform.position = chunk.transform.position.WithZ(chunk.transform.position.z - _speed * Time.deltaTime);
            if (chunk.transform.position.z < behindZValue) {
                chunk.transform.position = chunk.transform.position.WithZ(chunk.transform.position.z + (chunkSize * transform.childCount));
            }
            // With 5 chunks of size 30, a chunk past z 90 jumps back 150, and a chunk behind
            // behindZValue jumps forward 150.
            if (chunk.transform.position.z > (chunkSize * (transform.childCount - 2))) {
                chunk.transform.position = chunk.transform.position.WithZ(chunk.transform.position.z - (chunkSize * transform.childCount));
            }
        }
    }
}
