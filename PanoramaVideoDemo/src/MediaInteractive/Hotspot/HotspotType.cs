using System;

namespace PanoramaVideoDemo.MediaInteractive.Hotspot
{
    /// <summary>
    /// Enum to represent the type of hotspot
    /// </summary>
    /// <remarks>Use tradional enum declaration cuz this type will use to parse the json.</remarks>
    public enum HotspotType
    {
        /// <summary>
        /// unspecified is 0, so it is the default when no type is given.
        /// </summary>
        unspecified = 0,
        mediaLink = 1, //to jump to other media
        textBox = 2, //simple textBox
        imageBox = 3, //simple imageBox => usually use with textbox or overlay UI
        videoBox = 4, //simple videoBox => usually use with textbox or overlay UI
        audio = 5,
        externalLink = 6, //to jump to other website
        quiz = 7, //quiz (custom HTML/JS)
        menu = 8, //menu to choose button UI (usually use a texture2D hosted on server as UI)
        /// <summary>
        /// Numbers are fixed to match JSON values, so new kinds must take new numbers and never
        /// reuse old ones.
        /// </summary>
        settings = 9, //decoded from HotspotMenuModel , indicate it is menu setting that saved to local file - Not use now

    }
}
