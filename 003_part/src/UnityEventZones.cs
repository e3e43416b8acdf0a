/*
 * Event type that passes a list of CircleZone objects.
 */
using UnityEngine.Events;
using System.Collections.Generic;

public class UnityEventZones : UnityEvent<List<CircleZone>>
{
}
