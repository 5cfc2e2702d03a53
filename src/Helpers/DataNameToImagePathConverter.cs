namespace alraBex.Helpers
{
    /// <summary>
    /// Maps a sensor data group key to its icon, the same way as the parameter groups.
    /// </summary>
    public class DataNameToImagePathConverter : CategoryNameToImagePathConverter
    {
    }
}
