namespace Solvira.PatientManager.Settings
{
    /// <summary>
    /// Devices named in the device settings file, parsed from their lower-case names.
    /// </summary>
    public enum ForcePlateDevice
    {
        NONE, KFORCE_PLATES
    }

    public enum DynamicPlatformDevice
    {
        NONE, MOTIONVR
    }

    public enum SteeringWheelDevice
    {
        NONE, THRUSTMASTER_T150
    }

    /// <summary>
    /// Units of the parameters and results, named after their UCUM codes.
    /// </summary>
    public enum Units
    {
        Custom, s, m, deg
    }
}
