/*
 * Pico profile: non-togglable, on by default, high mobile quality, with the Pico head and
 * controller. Setting unityVRSystem to false makes controller availability skip the XR node list
 * and rely on the base joystick-name check.
 */
using UnityEngine;
using UnityEngine.XR;
using PanoramaVideoDemo.Service;

namespace PanoramaVideoDemo.VRSystem
{
    /// <summary>
    ///   Pico VR and Controller
    /// </summary>
    public class VRSystemPicoVR : VRSystemBase
    {

        protected override void Initialize_RuntimeInfo()
        {
            vrRuntimeInfo = new AppVRRuntimeInfo(XRSystemType.PicoVR, false, true, 
                true, AppConstant.QUALITY_LEVEL_VR_MOBILE_HIGH, false);
            vrRuntimeInfo.xrHeadDevice = XRHeadDeviceType.PicoHead;
            vrRuntimeInfo.xrController = XRControllerDeviceType.PicoController;

            vrRuntimeInfo.unityVRSystem = false;
            vrRuntimeInfo.nativeTextInput = true;
        }
    }
}
