namespace PanoramaVideoDemo.Model
{
    /// <summary>
    /// Command for controlling MediaInteractive and Scene
    /// </summary>
    public enum CommandType
    {
        /// <summary>
        /// Values 1 to 7 go through MediaInteractive's own calls; 9 to 16 are sent as MI commands.
        /// </summary>
        none = 0,

        /*No MI_Command - Need to use MediaInteractive's "Apis"*/
        clearWatchCount = 1,
        reStart = 2,
        backToLibrary = 3,
        previous = 4,
        forward = 5,
        back = 6,
        home = 7,

        /*HotspotMenu*/
        audioVolume = 8,

        /*MI_Command*/
        playPause = 9,
        play = 10,
        pause = 11,
        playContinue = 12,
        fastForward = 13,
        fastBackward = 14,
        playbackSpeed = 15,
        playbackPosition = 16,
    }
}
