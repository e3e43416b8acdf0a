/*
 * Event type that passes a single bool to its listeners.
 */
using UnityEngine.Events;

public class UnityEventBool : UnityEvent<bool>
{

}
