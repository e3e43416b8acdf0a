/// <summary>
/// Names what a zone targets, stored in CircleZone as an int.
/// </summary>
[System.Serializable]
public enum Limb
{
    LeftHand,
    RightHand,
    LeftFoot,
    RightFoot,
    AnyHand,
    AnyFoot,
    Bomb
}
