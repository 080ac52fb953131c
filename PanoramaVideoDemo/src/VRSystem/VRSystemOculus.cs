using UnityEngine;
using GalvaRio;
using UnityEngine.XR;
using PanoramaVideoDemo.Service;



namespace PanoramaVideoDemo.VRSystem
{
    /// <summary>
    /// Oculus Go / Rift / Quest
    ///  Oculus Go      - Oculus VR Plugin, Oculus Remote and Tracked Remote
    ///  Oculus Quest   - Oculus VR Plugin, Oculus Touch
    ///  Oculus Rift    - Oculus VR Plugin, Valve OpenVR Plugin (SteamVR Plugin), Oculus Touch / HTC Vive Wand
    /// </summary>
    public class VRSystemOculus : VRSystemBase
    {
        public const string VR_CONTROLLER_OCULUS_TOUCH = "Oculus Touch";
        public const string VR_CONTROLLER_OCULUS_GO = "Oculus Tracked Remote";
        public const string VR_CONTROLLER_OCULUS_REMOTE = "Oculus Remote";

        /// <summary>
        /// Not togglable, always on and high quality. Android gets quality level 3 with no mirror
        /// screen; other platforms get level 4 with the mirror screen.
        /// </summary>
        protected override void Initialize_RuntimeInfo()
        {
            // oculus rift config required to be true
            // however no graphic defend pre compilation....
            // isHighQuality parameter turn off graphic defined AntiAliasing etc...
            vrRuntimeInfo = new AppVRRuntimeInfo(XRSystemType.Oculus, false, true,
                true, PlatformSpec.IsAndroid() ? AppConstant.QUALITY_LEVEL_VR_MOBILE_HIGH : AppConstant.QUALITY_LEVEL_VR_DESKTOP, !PlatformSpec.IsAndroid() );
            // quest can not use mirror mode due to performance issue
        }

        /// <summary>
        /// Touch controllers need both the product keyword and the hand side in the joystick name,
        /// such as "Left" for XRNode.LeftHand. Any other controller type matches on the tracked
        /// remote name alone, whichever hand is asked.
        /// </summary>
        protected override string[] GetControllerNameKeyword(XRNode nodeType)
        {
            if (vrRuntimeInfo.xrController == XRControllerDeviceType.OculusTouch)
                return new string[] { VR_CONTROLLER_OCULUS_TOUCH, 
                    (nodeType == XRNode.LeftHand ? "Left": "Right")};
            else
                return new string[] { VR_CONTROLLER_OCULUS_GO };
        }
    }
}
