using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.VRSystem;
using PanoramaVideoDemo.MediaInteractive.Hotspot;
using PanoramaVideoDemo.MediaInteractive.SimpleMarker;

namespace PanoramaVideoDemo.MediaInteractive
{
    /// <summary>
    /// Utility class.
    /// Defining Media interactive behaviour.
    /// </summary>
    public static class MISpecification
    {
        /// <summary>
        /// Judge if a media interaction data model can be used to create MIElement
        /// </summary>
        /// <param name="mid"></param>
        /// <returns></returns>
        public static bool CanCreateMIElement(MediaInteractionDataModel mid)
        {
            // Type matching uses the enum name string, so miType must match the enum member
            // spelling exactly.
            if (mid.miType.Equals(HotspotType.externalLink.ToString()))
            {
                //No external link for mobile devices and stand alone device.
                if (VRSystemManager.xrHeadDevice == XRHeadDeviceType.GearVR ||
                    VRSystemManager.xrHeadDevice == XRHeadDeviceType.OculusGo ||
                    VRSystemManager.xrHeadDevice == XRHeadDeviceType.OculusQuest)
                {
                    return false;
                }
            }

            // Exhibition mode is read at creation time; switching it later does not add or remove
            // already created elements.
            if (mid.miType.Equals(HotspotType.settings.ToString()))
            {
                //No setting button when exhibition mode
                if (DataContainer.instance.exhibitionMode)
                {
                    return false;
                }
            }
            
            return true;
        }

        /// <summary>
        /// Canvas scaler DynamicPPU.
        /// Scale according to distance
        /// </summary>
        /// <param name="targetDistance"></param>
        /// <returns></returns>
        public static float UICanvasScalerDynamicPPU(float targetDistance)
        {
            //Treat as the original table
            if (targetDistance <= 2.0f)
            {
                // Piecewise linear on distance and continuous at every joint: d=2 gives 1.0, d=2.5
                // gives 1.0, d=5 gives 0.625, and beyond 5 it is clamped at 0.5. Note
                // 1.375-0.15*5=0.625 is not 0.5, so there is a step at 5.
                return 5.0f - 2.0f * targetDistance;
            }
            else if (targetDistance <= 2.5f)
            {
                return 1.0f;
            }
            else if (targetDistance <= 5.0f)
            {
                return 1.375f - 0.15f * targetDistance;
            }
            else
            {
                return 0.5f;
            }
        }


    }
}
