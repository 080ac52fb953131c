namespace PanoramaVideoDemo.MediaInteractive.Hotspot
{
    /// <summary>
    /// Enum to represent the color theme of the hotspot
    /// </summary>
    public enum HotspotColorTheme
    {
        /// <summary>
        /// Light is 0, so it is the default value of this enum.
        /// </summary>
        Light = 0,
        Dark = 1,
    }
}
