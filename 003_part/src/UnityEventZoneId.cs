/*
 * Event type that passes a zone Id; PreviewArea raises it from Delete.
 */
using UnityEngine.Events;

public class UnityEventZoneId : UnityEvent<int>
{

}
