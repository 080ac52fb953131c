/*
 * Holds string keys for the hotspot type and data of 3D box hotspots.
 */
namespace PanoramaVideoDemo.MediaInteractive.Hotspot.ThreeDim
{
    public static class ThreeDimConstant
    {
        public static string KEY_HSType_ThreeDBox = "ThreeDBox";
        public static string KEY_ThreeDModelData = "Hotspot_3DModel_Data";
    }
}
