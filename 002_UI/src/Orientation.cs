/// <summary>
/// Two orientation choices as a plain enum: vertical or horizontal.
/// </summary>
public enum Orientation
{
    Vertical,
    Horizontal
}
