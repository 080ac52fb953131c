using System;

namespace PanoramaVideoDemo.MediaInteractive.Hotspot
{
    /// <summary>
    /// Enum to represent the interation type on the hotspot.
    /// </summary>
    /// <remarks>Use tradional enum declaration cuz this type will use to parse the json.</remarks>
    public enum HotspotTriggerType
    {
        /// <summary>
        /// Names must match the JSON text exactly; instant is the default value.
        /// </summary>
        instant,
        gazeDelay,
    }
}
