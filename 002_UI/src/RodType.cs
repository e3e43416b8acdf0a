/// <summary>
/// Two rod kinds as a plain enum: a rod or an image.
/// </summary>
public enum RodType
{
    Rod,
    Image
}
