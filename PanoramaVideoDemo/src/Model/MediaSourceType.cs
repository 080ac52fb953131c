using System;

namespace PanoramaVideoDemo.Model
{
    /// <summary>
    /// Native Media Type
    /// </summary>
    public enum MediaSourceType
    {
        /// <summary>
        /// audio is 0, so it is the default value, not other.
        /// </summary>
        audio = 0,
        video = 1,
        image = 2,
        other = 3, //no need - just for check
    }

    /// <summary>
    /// Stereo Type for Video or Image
    /// </summary>
    /// <remarks>For 3D option</remarks>
    public enum MediaStereoType
    {
        /// <summary>
        /// none is 0, so plain mono is the default.
        /// </summary>
        none = 0,
        topBottom = 1, //u+400
        leftRight = 2, //v+400
    }

    /// <summary>
    /// View Type for Video or Image
    /// </summary>
    public enum MediaViewType
    {
        none = 0,
        sphere = 1,
        cube = 2,
    }

    /// <summary>
    /// Sphere parameters are 0 and 1; cube uses 2.
    /// </summary>
    public enum MediaViewTypeParameter
    {
        //sphere - 360 degree
        xAngle = 0,
        yAngle = 1,

        //cube
        cubeLayout = 2,
    }
}
