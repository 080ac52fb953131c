/*
 * VIVE Wave profile set through an object initializer after the constructors run: non-togglable,
 * on by default, high mobile quality, Wave head and controller, and unityVRSystem false, so
 * controller availability uses the joystick-name check alone.
 */
using UnityEngine;
using UnityEngine.XR;

namespace PanoramaVideoDemo.VRSystem
{
    /// <summary>
    /// SDK Asset: https://hub.vive.com/storePage/unified.html#/tools-and-sdk/unity-sdk
    ///  VIVE Focus (a host plugin )
    /// </summary>
    public class VRSystemWave : VRSystemBase
    {
        protected override void Initialize_RuntimeInfo()
        {
            vrRuntimeInfo = new AppVRRuntimeInfo(XRSystemType.WaveVR, false, true , true, AppConstant.QUALITY_LEVEL_VR_MOBILE_HIGH, false)
            {
                xrHeadDevice = XRHeadDeviceType.WaveVR,
                xrController = XRControllerDeviceType.WaveVRGenericController,
                unityVRSystem = false
            };
        }
    }
}
