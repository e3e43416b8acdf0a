namespace Solvira.Device.External.Platform
{
    /// <summary>
    /// How much a project needs a platform. None, NotUsed and Disabled are one value, off;
    /// Required is the highest value.
    /// </summary>
    public enum Usage
    {
        Disabled,
        Optionnal,
        Required,
        NotUsed = Disabled,
        None = Disabled
    }

    /// <summary>
    /// Movement asked of the dynamic platform, each axis a share of its amplitude.
    /// </summary>
    public class LogicalModifiers
    {
        public float Pitch { get; set; }
        public float Roll { get; set; }
        public float Heave { get; set; }

        public LogicalModifiers(float pitch, float roll, float heave)
        {
            Pitch = pitch;
            Roll = roll;
            Heave = heave;
        }
    }
}
