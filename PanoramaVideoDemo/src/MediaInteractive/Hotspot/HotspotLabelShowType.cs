using System;

namespace PanoramaVideoDemo.MediaInteractive.Hotspot
{
    /// <summary>
    /// Enum to represent when the label of the hotspot is shown.
    /// </summary>
    /// <remarks>Use tradional enum declaration cuz this type will use to parse the json.</remarks>
    public enum HotspotLabelShowType
    {
        /// <summary>
        /// No explicit numbers, so reordering these names changes their integer values.
        /// </summary>
        show,
        notShow,
        onHover,
    }
}
