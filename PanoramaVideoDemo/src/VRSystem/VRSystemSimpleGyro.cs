/*
 * Mono gyro profile for phones without stereo: never togglable or enabled by default, quality
 * level 2, with a gyro head on mobile and in the editor and no head device elsewhere. Initialize
 * forwards app pause as focus and clears the watched node set, so no XR node callback reaches the
 * manager's node list.
 */
using UnityEngine;

namespace PanoramaVideoDemo.VRSystem
{
    /// <summary>
    /// no yet support for Simple Gyro on mono stereo mode
    /// </summary>
    public class VRSystemSimpleGyro : VRSystemBase {

        public override void Initialize()
        {
            AppManager.onAppPauseEvent += AppPaused;
            base.Initialize();
            m_DetectNodeChange.Clear();
        }

        protected override void Initialize_RuntimeInfo()
        {
            vrRuntimeInfo = new AppVRRuntimeInfo(XRSystemType.SimpleGyroMono, false, false, false, 2, false);
            if (Application.isMobilePlatform || Application.isEditor)
            {
                vrRuntimeInfo.xrHeadDevice = XRHeadDeviceType.smartphoneGyro;
            }
            else
            {
                vrRuntimeInfo.xrHeadDevice = XRHeadDeviceType.None;
            }
            vrRuntimeInfo.xrController = XRControllerDeviceType.None;
        }

        private void AppPaused(bool _paused)
        {
            TriggerFocusChanged(!_paused);
        }
    }
}
