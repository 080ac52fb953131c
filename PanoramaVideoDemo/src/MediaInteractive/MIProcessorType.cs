using System;

namespace PanoramaVideoDemo.MediaInteractive
{
    /// <summary>
    /// Enum to represent the type of Media Interactive
    /// </summary>
    /// <remarks>Use tradional enum declaration cuz this type will use to parse the json.</remarks>
    public enum MIProcessorType
    {
        /// <summary>
        /// Names are lowercase to match the JSON text exactly, and the numbers are set for the same
        /// reason.
        /// </summary>
        still = 0, //each hotspot activation state based on each other only
        simpleTimer = 1, //follow a general timer when media time (video()||(audio(lengthSec<=aboveTenMin))||image) is passed
        /// <summary>
        /// Runs on its own clock apart from media time, and each hotspot or state may have its own
        /// timer.
        /// </summary>
        advancedTimer = 2, //do not follow media time - independent timer - each hotspot or state might have difference timer
    }
}
