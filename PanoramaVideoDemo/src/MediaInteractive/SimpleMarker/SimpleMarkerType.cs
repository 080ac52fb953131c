using System;
namespace PanoramaVideoDemo.MediaInteractive.SimpleMarker
{
    /// <summary>
    /// Enum to represent the type of simple marker
    /// </summary>
    /// <remarks>Use tradional enum declaration cuz this type will use to parse the json.</remarks>
    public enum SimpleMarkerType
    {
        /// <summary>
        /// Numbers are fixed to match JSON values.
        /// </summary>
        watermarkText = 0,
        watermarkSprite = 1,
        markerImage = 2,
    }
}
