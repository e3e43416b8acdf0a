/// <summary>
/// Three exercise modes; VVSDController shows its pivot only for VVSD.
/// </summary>
public enum Exercise
{
    VVS,
    VVSD,
    RFT
}
