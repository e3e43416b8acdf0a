/// <summary>
/// The collision handler of a limb model worn on a tracker: balls bounce off it. A model put on a
/// controller loses it, since the controller's own handler takes over.
/// </summary>
public class TrackerCollisionHandler : LimbCollisionHandler
{
}
