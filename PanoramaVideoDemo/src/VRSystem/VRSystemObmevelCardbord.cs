/*
 * Cardboard system whose stereo view is not switched through this class, so it only sets a
 * profile, keeps the screen awake and forwards pause state as focus. Initialize subscribes to app
 * pause before running the base setup and prevents sleep under this class's name.
 */
using UnityEngine;
using UnityEngine.XR;

namespace PanoramaVideoDemo.VRSystem
{
    /// <summary>
    /// Google Cardboard internal support with Obmevel Cardboard Library
    /// </summary>
    public class VRSystemObmevelCardbord : VRSystemBase
    {
        private bool firstTimeLoad { get; set; }

        public override void Initialize()
        {
            AppManager.onAppPauseEvent += AppPaused;
            base.Initialize();
            AppManager.SetPreventSleep(true, nameof(VRSystemObmevelCardbord));
            firstTimeLoad = true;
        }

        protected override void Initialize_RuntimeInfo()
        {
            // Togglable and off by default, at low mobile quality; controllers are never reported
            // connected.
            vrRuntimeInfo = new AppVRRuntimeInfo(XRSystemType.obmevelCardboardVR, true, false, false, AppConstant.QUALITY_LEVEL_VR_MOBILE_LOW, false);
            vrRuntimeInfo.xrHeadDevice = XRHeadDeviceType.obmevelCardboardCam;
            vrRuntimeInfo.xrController = XRControllerDeviceType.None;
            vrRuntimeInfo.nativeTextInput = true;
        }

        /// <summary>
        /// A pause reports lost focus and a resume reports regained focus.
        /// </summary>
        private void AppPaused(bool _paused)
        {
            TriggerFocusChanged(!_paused);
        }

        public override bool IsControllerConnected(XRNode nodeType)
        {
            return false;
        }

        public override void SwitchStereoView(bool enableStereo)
        {
            // This system GameObject always alive, enabled
        }
    }
}
