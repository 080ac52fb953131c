/*
 * Holds a parameter name and default watermark text for simple markers.
 */
namespace PanoramaVideoDemo.MediaInteractive.SimpleMarker
{
    public static class SimpleMarkerConstant
    {
        public const string PARAM_NAME_SHOWTEXT = "showText";
        public const string PARAM_VALUE_WATERMARKTEXT = "VR STUDIO";
    }//End of class
}
