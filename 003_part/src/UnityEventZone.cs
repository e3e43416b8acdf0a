/*
 * Event type that passes one CircleZone to its listeners.
 */
using UnityEngine.Events;

public class UnityEventZone : UnityEvent<CircleZone>
{

}
