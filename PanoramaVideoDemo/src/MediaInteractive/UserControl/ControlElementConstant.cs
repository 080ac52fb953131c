namespace PanoramaVideoDemo.MediaInteractive.UserControl
{
    /// <summary>
    /// A single key carries every controller message; its type string tells them apart.
    /// </summary>
    public static class ControlElementConstant
    {
        /* MIData 
         * MI Controller element just subscribe broadcast of this key
         * and publish in controller only
         */
        public const string MI_DATA_KEY = "Command";

        /* MIData types */
        public const string MI_TYPE_COMMAND = "Command";
        public const string MI_TYPE_COMMAND_PLAYPAUSE = "Command_PlayPause";
        public const string MI_TYPE_STREAM_STALL = "Stream_Stall";
    }//End of class
}
