/// <summary>
/// Two environment choices as a plain enum: box or bedroom.
/// </summary>
public enum RFTEnvironment
{
    Box,
    Bedroom
}
