using UnityEngine;

namespace PanoramaVideoDemo.VRSystem
{
    /// <summary>
    /// turn VR off if none of known VR system detected
    /// Desktop Mode or Smart Phone Mode (touch screen)
    /// </summary>
    public class VRSystemNone : VRSystemBase
    {
        public override void Initialize()
        {
            base.Initialize();
            // Playback keeps running when the window loses focus in desktop mode.
            Application.runInBackground = true;
        }
        protected override void Initialize_RuntimeInfo()
        {
            // Not togglable and off by default, so the view stays mono. Quality level is 1.
            vrRuntimeInfo = new AppVRRuntimeInfo(XRSystemType.NoneVR, false, false, false, 1, false);
            vrRuntimeInfo.xrHeadDevice = XRHeadDeviceType.None;
            vrRuntimeInfo.xrController = XRControllerDeviceType.None;
            vrRuntimeInfo.nativeTextInput = true;
        }
    }
}
